/*
 * Draws a straight connector between a start point and an end point, with configurable caps, dash
 * style and width. The start point is the base shape's Location, while the end point is kept in
 * this class. Changing either point rebuilds Path as a single segment and raises the
 * location-changed notification. Every style setter discards the cached pen, so the next Paint
 * builds a new one from the current settings. Paint draws the line directly between the two points
 * rather than from Path.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    public class Arrow : VisTool.Shape 
    {
        private LineCap startType;
        private LineCap endType;

        public LineCap StartType
        {
            get { return startType; }
            set
            {
                startType = value;                
                // Dropping the pen forces Paint to rebuild it with the new cap; the other style
                // setters below clear it for the same reason.
                this.pen = null;
            }
        }

        public LineCap EndType
        {
            get { return endType; }
            set
            {
                endType = value;
                this.pen = null;
            }
        }

        private Color BorderColor;
        private int BorderThickness;
        private DashStyle BorderStyle;
        private Color backColor;
        private int weight;
        private DashStyle dashStyle;


        public override Color BackColor
        {
            get { return backColor; }
            set 
            { 
                backColor = value;
                this.pen = null;
                // Only the first assignment also sets drawingColor; later BackColor changes leave
                // the drawing colour as it is.
                if (!this.init) { this.drawingColor = value ; this.init = true;} 
            }
        }
        public int Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                this.pen = null;
            }
        }
        public DashStyle DashStyle
        {
            get { return dashStyle; }
            set
            {
                dashStyle = value;
                this.pen = null;
            }
        }

        public Point StartLocation
        {
            get 
            { 
                return this.Location ; 
            }
            set
            {
                this.Location = value;
                // EndLocation is read back here, so the end point stays fixed while the start
                // moves.
                this.Create(value.X, value.Y, EndLocation.X, EndLocation.Y);
                this.triggerLocationChanged();
            }
        }

        private Point endLocation;

        
        public Point EndLocation
        {
            get 
            { 
                return this.endLocation ; 
            }
            set 
            {
                endLocation = value;
                this.Create(StartLocation.X, StartLocation.Y, value.X , value.Y);
                this.triggerLocationChanged();
            }
        }
        public Arrow()
        {
            // By default the start has a round anchor and the end has an arrowhead.
            this.startType = LineCap.RoundAnchor;
            this.endType = LineCap.ArrowAnchor;
        }
       
        public override void Create(int X1, int Y1, int X2, int Y2)
        {
            this.Path = new GraphicsPath();
            this.Path.AddLine(X1,Y1,X2,Y2);
        }
        
        #region Paint       

        
        public override void Paint(PaintEventArgs e)
        {
            if (this.Visible)
            {
                if (this.pen == null)
                {
                    this.pen = new Pen(this.drawingColor, 1);
                    this.pen.DashStyle = this.DashStyle;
                    this.pen.Width = this.Weight;
                    this.pen.StartCap = this.StartType;
                    this.pen.EndCap = this.EndType;
                }
                // The colour is synced on every paint without rebuilding the pen, because
                // drawingColor can change without the pen being cleared.
                if (this.pen.Color != this.drawingColor)
                    this.pen.Color = this.drawingColor;
                e.Graphics.DrawLine(pen,this.StartLocation.X,this.StartLocation.Y,this.EndLocation.X,this.EndLocation.Y);
            }
        }
        #endregion
    }
}
