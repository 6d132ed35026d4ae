/*
 * Canvas whose desired size is the extent of its children. Each child is measured, and its right
 * and bottom edges come from its attached Left and Top plus its desired size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WinStudio.VisDatamap
{
    public class DesignerCanvas : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();

            foreach (UIElement uiElement in Children)
            {
                double left = Canvas.GetLeft(uiElement);
                double top = Canvas.GetTop(uiElement);
                // A child with no attached Left or Top yields NaN here, and that child is counted
                // from 0.
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                uiElement.Measure(constraint);
                Size desiredSize = uiElement.DesiredSize;
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    size.Width = Math.Max(size.Width, left + desiredSize.Width);
                    size.Height = Math.Max(size.Height, top + desiredSize.Height);
                }
            }

            // A 10-unit margin is added past the furthest edge; for example, a child at left 30
            // with desired width 70 gives a width of 110.
            size.Width = size.Width + 10;
            size.Height = size.Height + 10;
            return size;
        }
    }
}
