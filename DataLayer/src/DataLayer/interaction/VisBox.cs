/*
 * A rectangular shape whose Create stores both the corner points and Rec. Its hit tests use Rec
 * instead of Path. Left-button mouse moves raise Drag in place of the base handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DataLayer.interaction
{
    public class VisBox : ContainedShape
    {        
        public Rectangle Rec;

        public VisBox()
        {
            this.Width = 10;
            this.Height = 10;                        
        }
        
        /// <summary>
        /// Height and Width come before X and Y, and the corners run clockwise from the top-left.
        /// </summary>
        public override void Create(int Height, int Width, int X, int Y)
        {            
            if (this.Path != null) this.Path.Dispose();
            if (this.points != null) this.points = null;
                        
            points = new Point[4];
            this.points[0] = new Point(X, Y);
            this.points[1] = new Point(X + Width, Y);
            this.points[2] = new Point(X + Width, Y + Height);
            this.points[3] = new Point(X, Y + Height);

            this.Path = new GraphicsPath();
            this.Rec = new Rectangle(X, Y, Width, Height);
            this.Path.AddRectangle(Rec);
            
        }

        
               

        #region IContainedShape Members

        public override bool IsVisible(int x, int y)
        {
            // Rectangle.Contains excludes the right and bottom edges, so a 10x10 box at (0,0)
            // contains (9,9) but not (10,10).
            return this.Rec.Contains(new Point(x,y));
        }
        public override bool IsVisible(Point point)
        {
            return this.Rec.Contains(point);
        }

        #endregion

        #region Paint

        public override void Paint(PaintEventArgs e)
        {
            base.Paint(e);
        }
        #endregion

        protected override void onMouseMove(object sender, MouseEventArgs e)
        {
            // The base handler is not called here, so only Drag reacts to mouse moves.
            if (e.Button == MouseButtons.Left && Drag != null) Drag(this, e);
        }

        public event EventHandler Drag;
    }
}
