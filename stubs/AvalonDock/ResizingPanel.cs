// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// Lays its visible children out in a row or a column, each taking an equal share of the room
    /// (there are no splitters to drag). Collapsed children take no room.
    /// </summary>
    public class ResizingPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(ResizingPanel),
            new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private int VisibleCount()
        {
            int n = 0;
            foreach (UIElement child in InternalChildren)
                if (child != null && child.Visibility != Visibility.Collapsed)
                    n++;
            return n;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            int n = VisibleCount();
            double along = vertical ? availableSize.Height : availableSize.Width;
            double share = (n == 0 || double.IsInfinity(along)) ? along : along / n;
            double sumAlong = 0, maxAcross = 0;
            foreach (UIElement child in InternalChildren) {
                if (child == null)
                    continue;
                child.Measure(vertical ? new Size(availableSize.Width, share) : new Size(share, availableSize.Height));
                Size d = child.DesiredSize;
                sumAlong += vertical ? d.Height : d.Width;
                maxAcross = Math.Max(maxAcross, vertical ? d.Width : d.Height);
            }
            return vertical ? new Size(maxAcross, sumAlong) : new Size(sumAlong, maxAcross);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            int n = VisibleCount();
            // Each visible child gets an equal share of the room here. The library's ResizingPanel
            // instead sizes its children by their ResizeWidth and ResizeHeight attached properties
            // and puts splitters between them.
            double share = n == 0 ? 0 : (vertical ? finalSize.Height : finalSize.Width) / n;
            double offset = 0;
            foreach (UIElement child in InternalChildren) {
                if (child == null)
                    continue;
                if (child.Visibility == Visibility.Collapsed) {
                    child.Arrange(new Rect());
                    continue;
                }
                child.Arrange(vertical ? new Rect(0, offset, finalSize.Width, share)
                                       : new Rect(offset, 0, share, finalSize.Height));
                offset += share;
            }
            return finalSize;
        }
    }
}
