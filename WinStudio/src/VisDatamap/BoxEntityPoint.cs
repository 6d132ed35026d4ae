/*
 * Pairs a connection point's coordinates with the side of the box it sits on; the side is fixed at
 * construction, but the point can change.
 */
using System.Windows;

namespace WinStudio.VisDatamap
{
    public class BoxEntityPoint
    {
        public Point Point
        {
            get;
            set;
        }

        public PointPosition PointPosition
        {
            get;
            private set;
        }

        public BoxEntityPoint(Point point, PointPosition pointPosition)
        {
            Point = point;
            PointPosition = pointPosition;
        }
    }
}
