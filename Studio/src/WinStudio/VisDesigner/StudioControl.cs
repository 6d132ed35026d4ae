/*
 * Declares resize directions for a hook and a contract for handling left-button press, move and
 * release at a point.
 */
using System.Drawing;
using System.Windows.Forms;
using VisTool;
using WinStudio.Properties;
using WinStudio.VisPropertyBox;
using WinStudio.VisProject;

namespace WinStudio.VisDesigner
{
    public enum HookResizeMode { Nothing, West, East, North, South }

    /// <summary>
    /// Receives one mouse gesture as three calls, all in the same Point type: press, any number of
    /// moves, then release.
    /// </summary>
    internal interface HookState
    {
        void MouseLeftButtonDown(Point point);
        void MouseMove(Point point);
        void MouseLeftButtonUp(Point point);
    }
}
