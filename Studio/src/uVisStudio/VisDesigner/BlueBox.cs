using System;
using System.Drawing;
using System.Windows.Forms;

namespace uVisStudio.VisDesigner
{
    /// <summary>
    /// A blue frame on the screen, above every window: where a selected component is dragged or
    /// resized to, or the rectangle of a component being drawn. It shows once it is moved or
    /// resized, and clicks go through it to the window below.
    /// </summary>
    public class BlueBox : Form
    {
        /// <summary>
        /// The frame's margin around the component it stands for.
        /// </summary>
        public int Htrim, Vtrim;
        bool placed;

        public BlueBox(Point location, Size size)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = TransparencyKey = Color.Magenta;
            Location = location;
            Size = size;
            placed = true;
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;   // WS_EX_TRANSPARENT
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.Blue, 2))
                e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            if (placed && !Visible && !(Hook.State is HookNeutralState)) Show();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
            if (placed && !Visible && !(Hook.State is HookNeutralState)) Show();
        }
    }
}
