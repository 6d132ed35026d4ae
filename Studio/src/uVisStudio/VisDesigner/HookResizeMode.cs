/*
 * Which edge a resize acts on, West, East, North or South, or Nothing.
 */
using System.Windows.Forms;

using VisTool;

namespace uVisStudio.VisDesigner
{
    public enum HookResizeMode
    {
        Nothing,
        West,
        East,
        North,
        South
    }
}
