/*
 * Draws a tick mark as two collinear segments starting at Location. The main part of length Length
 * is drawn in Color, followed by an extension of ExtendingTickLength drawn in ExtendingTickColor.
 * Horizontal ticks run to the right and vertical ticks run upward. Width reports the pen weight
 * rather than a box size.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DataLayer.interaction
{
    public class TickMark : VisTool.Shape
    {
       
        #region Properties
        public Color ExtendingTickColor;        
        public Color Color;        
        public int Length;
        public int ExtendingTickLength;     

        public int Width
        {
            get { return this.Weight; }
        }
        public int Height
        {
            get { return base.Height; }
        }
        public DirectionType Direction;
        

        #endregion

        #region Constructor
        public TickMark()
        {            
            Direction = DirectionType.Horizontal;
           
        }
        #endregion
        #region Paint
        public override void Paint(PaintEventArgs e)
        {
            if (this.Visible)
            {
                if (this.pen == null)
                {
                    pen = new Pen(this.Color, 1);
                    pen.Width = this.Weight;
                    pen.DashStyle = this.borderStyle;
                }
                // The colour is reset on each paint because the previous paint left the pen in the
                // extension colour.
                this.pen.Color = this.Color;
                
                if (Direction == DirectionType.Horizontal)
                {
                    // Location (10,50), Length 5 and an extension of 3 give (10,50)-(15,50), then
                    // (15,50)-(18,50).
                    e.Graphics.DrawLine(this.pen, this.Location,
                        new Point(Location.X + Length, Location.Y));
                    this.pen.Color = this.ExtendingTickColor;
                    e.Graphics.DrawLine(this.pen,
                        new Point(Location.X + Length, Location.Y),
                        new Point(Location.X + Length + ExtendingTickLength, Location.Y));
                }
                if (Direction == DirectionType.Vertical)
                {
                    // Vertical ticks go toward smaller Y values, which is upward on screen.
                    e.Graphics.DrawLine(this.pen, this.Location,
                        new Point(Location.X, Location.Y - Length));
                    this.pen.Color = this.ExtendingTickColor;
                    e.Graphics.DrawLine(this.pen,
                        new Point(Location.X, Location.Y - Length),
                        new Point(Location.X, Location.Y - Length - ExtendingTickLength));
                }
            }
        }
        #endregion
    }
}
