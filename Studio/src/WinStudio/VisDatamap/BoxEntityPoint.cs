/*
 * Pairs an edge point of a BoxEntity with the side it lies on, so a link can attach there.
 */
using System.Windows;

namespace uVisStudio.VisDatamap
{
    public class BoxEntityPoint
    {
        public Point Point { get; set; }
        public PointPosition PointPosition { get; private set; }

        public BoxEntityPoint(Point point, PointPosition pointPosition)
        {
            Point = point;
            PointPosition = pointPosition;
        }
    }

}
