/*
 * Builds an upward-pointing triangle path with corners at the bottom-left, top-centre and
 * bottom-right of the given box; Create takes height and width before X and Y.
 */
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    public class Triangle : ContainedShape
    {
        public override void Create(int Height, int Width, int X, int Y)
        {
            this.points = new Point[3];
            this.points[0] = new Point(X, Y + Height);
            this.points[1] = new Point(X +Width / 2, Y);
            this.points[2] = new Point(X + Width, Y + Height);

            this.Path = new GraphicsPath();
            this.Path.AddPolygon(this.points);
        }
    }
}
