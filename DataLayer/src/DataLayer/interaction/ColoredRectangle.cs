/*
 * Pairs a rectangle with the color to fill it, both public fields set at construction.
 */
using System.Drawing;

namespace DataLayer.interaction
{
    public class ColoredRectangle
    {
        public Rectangle Rectangle;
        public Color BackColor;

        public ColoredRectangle(Rectangle Rectangle, Color BackColor)
        {
            this.Rectangle = Rectangle;
            this.BackColor = BackColor;
        }
    }
}
