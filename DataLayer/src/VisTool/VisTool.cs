/*
 * Declares two enums, Orientation and Direction, in the VisTool namespace.
 */
using System.Windows.Forms;

namespace VisTool
{
    public enum Orientation { Circle, Arc, Rotate };
    public enum Direction { Clockwise, AntiClockwise };
}
