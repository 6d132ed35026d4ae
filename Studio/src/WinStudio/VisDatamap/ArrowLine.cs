/*
 * Declares enums for relationship multiplicity between two items and for the side of a shape a
 * point lies on.
 */
using System.Windows.Threading;
using WinStudio.VisDesigner;
using WinStudio.VisPropertyBox;
using System.Windows.Forms;
using WinStudio.VisDatamap;
using VisTool;

namespace WinStudio.VisDatamap 
{
    public enum RelationType { oneone, manymany, onemany, manyone, unknown }
    public enum PointPosition { Left, Top, Right, Bottom }
}
