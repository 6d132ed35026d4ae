/*
 * Lists four positions a point can take: left, top, right and bottom.
 */
using VisTool;

namespace uVisStudio.VisDatamap
   {
	public enum PointPosition
    {
		Left, Top, Right, Bottom
    }
}
