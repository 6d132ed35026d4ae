using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace uVisStudio.VisDatamap
{
    public class DesignerCanvas : Canvas
    {
        /// <summary>
        /// Sizes the canvas to the furthest right and bottom edge of any child, so a scroll viewer
        /// around it can reach every item; a plain Canvas would report zero.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();

            // dx, dy will be our measurements for each child
            // we start at 0, 0 and move downward with each measurement
            double dx = 0;
            double dy = 0;

            // measure each of the children (graphic symbols)
            // computing the cumulative desired size as we go
            foreach (UIElement element in Children)
            {
                dx = GetLeft(element);
                dy = GetTop(element);
                // Children with no Canvas.Left or Canvas.Top set return NaN and are placed at 0,
                // so they count from the origin.
                dx = double.IsNaN(dx) ? 0 : dx;
                dy = double.IsNaN(dy) ? 0 : dy;

                // Each child must be measured before DesiredSize is read, or the size from the
                // last layout pass is used.
                element.Measure(constraint);
                Size desiredSize = element.DesiredSize;
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    // Example: a child at left 100 that is 50 wide pushes the width to at least
                    // 150, then 160 after the margin below.
                    size.Width = Math.Max(size.Width, dx + desiredSize.Width);
                    size.Height = Math.Max(size.Height, dy + desiredSize.Height);
                }
            }

            // Add a little extra space on the right and bottom for edge scrolling.
            size.Width += 10;
            size.Height += 10;

            return size;
        }
    }

    
}
