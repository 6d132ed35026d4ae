/*
 * A Form base whose constructor turns on optimized double buffering, so repaints flicker less.
 */
namespace VisTool
{
    using System.Windows.Forms;

    public class FormEnhance : Form
    {
        public FormEnhance()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
