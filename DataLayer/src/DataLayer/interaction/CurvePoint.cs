/*
 * Represents a small marker shape (an ellipse, a diamond or a rectangle) that can be attached to a
 * curve and exposes its centre as Point. Setting Location, Width, Height or Type recomputes the
 * centre and rebuilds Path through Create. Assigning the Curve property unregisters the point from
 * its previous curve. It then registers the point with the new instance's shape when that shape is
 * a Curve. Paint outlines and fills the path, applying Alpha to the fill colour each time.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    public class CurvePoint : ContainedShape
    {
        public CurvePointType Type
        {
            get { return type; }
            set
            {
                type = value; this.Create(this.Location.X,this.Location.Y,this.Width, this.Height);
            }
        }
        private CurvePointType type;
        private Point location;
        public override Point Location
        {
            get { return location; }
            set
            {
                location = value;
                // Point is the centre of the box whose top-left corner is Location; for example,
                // Location (10,20) with size 8x6 gives (14,23).
                this.point = new PointF(location.X + Width / 2f,location.Y + Height / 2f);
                this.Create(Left, Top, Width, Height);
                this.triggerLocationChanged();
            }
        }
        /// <summary>
        /// Unlike the ellipse and rectangle, the diamond is centred on Location itself: Location
        /// (10,20) with size 8x6 gives vertices (10,17), (6,20), (10,23) and (14,20).
        /// </summary>
        private void defineDiamondPoints()
        {
            int x1 = location.X;
            int y1 = location.Y;
            this.points = new Point[4];
            this.points[0] = new Point(x1,y1 - Height / 2);
            this.points[1] = new Point(x1 - Width / 2,y1);
            this.points[2] = new Point(x1, y1 + Height / 2);
            this.points[3] = new Point(x1 + Width / 2, y1);
        }
        public override void Create(int X1, int Y1, int X2, int Y2)
        {
            this.Path = new GraphicsPath();
            switch (Type)
            {
                case CurvePointType.Ellipse:
                    // For the ellipse, X2 and Y2 are used as width and height, not as a second
                    // corner.
                    this.Path.AddEllipse(X1, Y1, X2, Y2);
                    break;
                case CurvePointType.Diamond :
                    this.defineDiamondPoints();
                    this.Path.AddPolygon(points);
                    break;
                case CurvePointType.Rectangle:
                    // The rectangle uses the stored location and size and ignores the arguments.
                    this.Path.AddRectangle(new Rectangle(this.location.X, this.location.Y, this.Width, this.Height));
                    break;
            }
        }
        public CurvePoint()
        {
            // This goes through the Type setter, so a path is built straight away while the size
            // is still zero.
            this.Type = CurvePointType.Ellipse;
        }
        private Curve curve;
        
        private VisTool.ControlInstance curveInstance;
        public VisTool.ControlInstance Curve
        {
            get
            {
                return this.curveInstance;
            }
            set
            {
                // Leaving the old curve first keeps the point registered with at most one curve at
                // a time; assigning the same instance again changes nothing.
                if (this.curveInstance != null && value != this.curveInstance)
                {
                    this.curve = (Curve)this.curveInstance.Shape;
                    this.curve.RemovePoint(this);
                }
                
                if (value != this.curveInstance)
                {
                    // A null value leaves the point without a curve; a non-Curve shape
                    // is stored without registering.
                    if (value != null && value.Shape is Curve)
                    {
                        this.curve = (Curve)value.Shape;
                        this.curve.AddPoint(this);
                    }
                    this.curveInstance = value;
                }           
            }
        }
        private int width;
        public override int Width
        {
            get { return width; }
            set 
            { 
                width = value;
                this.point = new PointF(location.X + Width / 2f, location.Y + Height / 2f);
                this.Create(Location.X, Location.Y, Width, Height);
            }
        }
        private int height;
        public override int Height
        {
            get { return height; }
            set 
            { 
                height = value;
                // Like the Width setter, this sets Point to the centre of the box.
                this.point = new PointF(location.X + Width / 2f, location.Y + Height / 2f);
                this.Create(this.Location.X, this.Location.Y, this.Width, this.Height);
            }
        }
        private PointF point;
        public PointF Point
        {
            get
            {
                return this.point;
            }
        }
        #region Paint
        public override void Paint(PaintEventArgs e)
        {
            if (this.Visible)
            {
                if (this.pen == null)
                {
                    this.pen = new Pen(this.BorderColor, 1);
                    this.pen.DashStyle = this.borderStyle;
                    this.pen.Width = this.Weight;
                }
                // Alpha is reapplied to the fill colour on every paint, and the RGB values are
                // kept.
                this.drawingColor = Color.FromArgb(this.Alpha, this.drawingColor.R, this.drawingColor.G, this.drawingColor.B);
                Brush brush = new SolidBrush(drawingColor);
                // The outline is drawn before the fill, so the fill paints over the inner half of
                // a wide border.
                e.Graphics.DrawPath(pen, this.Path);
                e.Graphics.FillPath(brush, this.Path);
                brush.Dispose();
            }
        }
        #endregion Paint
    }
}
