using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace VisTool
{
    /// <summary>
    /// Base class for shapes drawn on a ShapeCanvas. Subclasses build Path and points in Create;
    /// this class handles the pen, fill color and event routing.
    /// </summary>
    public class Shape
    {
        public event MouseEventHandler MouseMove;//raised when the mouse is over the object - need to compute to see if mouse is "on" object
        public event EventHandler Click;//raised after the mouse is clicked)
        public event MouseEventHandler MouseDown;//raised when the mouse is down
        public event MouseEventHandler MouseLeave;//raised when the mouse leaves the objects
        public event MouseEventHandler MouseUp;//raised when the mouse is up.
        public event EventHandler BackColorChange;//raased when the back color changes (use to refresh the display)
        public event EventHandler LocationChange;
        public event MouseEventHandler MouseClick;
        public event EventHandler DoubleClick;

        public object Tag = null;

        //Essential
        protected Pen pen;//can be shared between multiple shapes
        /// <summary>
        /// Cleared when Weight changes, because a widened outline depends on the pen width.
        /// </summary>
        protected bool pathWidened;
        protected Point[] points;//the points that make up the shape
        public GraphicsPath Path;
        protected bool init;
        protected Color drawingColor;
        private Color backColor;

        protected ShapeCanvas canvas;//the canvass the shape will be added to

        //Common
        private bool visible = false;
        private Color borderColor;
        public Color HoverColor;//the color change when the mouse is "over" the object
        private int weight;
        private int alpha = 255;

        private string borderStyleString;
        protected DashStyle borderStyle = DashStyle.Solid;

        //Layout
        private Point location;
        private int left;
        private int top;
        private int height;
        private int width;

 
        /// <summary>
        /// Whether or not the shape is drawn
        /// </summary>
        public virtual bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        /// <summary>
        /// The points (of the polygon) that make up the shape
        /// </summary>
        public Point[] Points
        {
            get { return points; }
        }

        /// <summary>
        /// Sets/Gets the Canvass the shape is added to - if changed - make sure to unhook first (calls removeShape())
        /// </summary>
        public ShapeCanvas Canvas
        {
            get { return canvas; }
            set
            {
                // Detaches from the old canvas before attaching to the new one, so the shape is
                // never listed on two canvases.
                if (canvas != null && value != canvas)
                    canvas.RemoveShape(this);

                // Assigning null detaches from the old canvas and clears the field.
                if (value != canvas)
                    if (value != null)//if null - allow setter to remove from old canvass
                    {
                        canvas = value;
                        value.AddShape(this);
                        value.Invalidate();//refresh display
                    }
                    else
                        canvas = null;
            }
        }
        public int Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }
        /// <summary>
        /// Gets/Sets the shapes' background colors
        /// </summary>
        public virtual Color BackColor
        {
            get { return backColor; }
            set { backColor = value;
                drawingColor = backColor;
                triggerBackColorChange();
            }
        }
        /// <summary>
        /// Gets/Sets the shapes' border colors
        /// </summary>
        public virtual Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value;
            // Setting pen to null makes Paint rebuild the pen with the new color. The old pen is
            // not disposed here.
            pen = null;}
        }

        /// <summary>
        /// Gets/Sets the width in pixels of the border.
        /// </summary>
        public int Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                pen = null;
                pathWidened = false;
            }
        }

        public string BorderStyle
        {
            get { return borderStyleString; }
            set { borderStyleString = value;
            // Matching ignores case, and any unrecognised name falls back to Solid. A null value
            // throws here after the string has already been stored.
            string styleUpper = value.ToUpper();

                switch (styleUpper)
                {
                    case "DOT":
                        borderStyle = DashStyle.Dot;
                        break;
                    case "DASH":
                        borderStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        break;
                    case "DASHDOT":
                        borderStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                        break;
                    case "DASHDOTDOT":
                        borderStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                        break;
                    default:
                        borderStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                        break;
                }
                pen = null;
            }
        }
        /// <summary>
        /// Sets/Gets the Point location (top/left) of the shape - when told to paint, the shape;s position is adjusted accordingly.
        /// </summary>
        public virtual Point Location
        {
            get { return location; }
            set { location = value;
                left = value.X;
                top = value.Y;
                // Arguments go in the order Create(height, width, x, y).
                Create(height,width,value.X,value.Y);
            // The constructor always subscribes LocationChange, so this call never meets a null
            // event.
            LocationChange(this, new EventArgs());
            }
        }

        public virtual int Left
        {
            get { return left; }
            set
            {
                left = value;
                // Updates left, then routes through Location so the shape is rebuilt and
                // LocationChange fires.
                Location = new Point(value,top);
            }
        }
        public virtual int Right { get { return Location.X + Width; } }
        public virtual int Top
        {
            get { return top; }
            set { top = value;
            Location = new Point(left,value);            
            }
        }
        public virtual int Bottom { get { return Location.Y + Height; } }

        /// <summary>
        /// Gets/Sets the height of the Shape and recreates it.
        /// </summary>
        public virtual int Height
        {
            get { return height; }
            set
            {
                if (canvas != null && height != value) canvas.Invalidate();
                height = value;
                // Rebuilds the shape at the current location. Height comes first in Create's
                // parameters.
                Create(value,width,location.X,location.Y);
          }
        }
        /// <summary>
        /// Gets/Sets the width of the Shape and recreates it.
        /// </summary>
        public virtual int Width
        {
            get { return width; }
            set
            {
                if (canvas != null && width != value) canvas.Invalidate();
                width = value;
                Create(height,value,location.X,location.Y);
            }
        }

        public Shape()
        {
            Visible =   true;

            // Weight is always 0 at this point, so every shape starts with a 1-pixel border and a
            // null pen.
            if(!(Weight>0))
                Weight = 1;

            // Self-subscribing every event ensures Trigger* calls never invoke a null delegate.
            MouseMove += onMouseMove;
            MouseLeave += onMouseLeave;
            MouseDown +=onMouseDown;
            MouseUp += onMouseUp;
            BackColorChange += onBackColorChanged;
            LocationChange += onLocationChanged;
            Click += onClick;
            DoubleClick += onDoubleClick;
        }

        /// <summary>
        /// Dispose the pen
        /// </summary>
        public void Dispose()
        {
            if (pen != null)
                pen.Dispose();
        }
        virtual protected void onLocationChanged(object sender, EventArgs e)
        {
        }

        virtual protected void onMouseDown(object sender, MouseEventArgs e)
        {
        }

        virtual protected void onMouseUp(object sender, MouseEventArgs e)
        {
        }

        virtual protected void onSizeChanged(object sender, EventArgs e)
        {
        }
        virtual protected void onClick(object sender, EventArgs e)
        {
        }
        virtual protected void onDoubleClick(object sender, EventArgs e)
        {
        }


        virtual protected void onMouseLeave(object sender, EventArgs e)
        {
            // Restores the fill from hover color back to BackColor when the pointer leaves.
            drawingColor = BackColor;
        }

        virtual protected void onBackColorChanged(object sender, EventArgs e)
        {
        }
        virtual protected void onMouseMove(object sender,MouseEventArgs e)
        { 
        }

        /// <summary>
        /// Paints the shape's border and fill if it is visible
        /// </summary>
        /// <param name="e">the paint arguments of the canvas</param>
        public virtual void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                if (pen == null)
                {
                    // The pen is built lazily and cached until BorderColor, Weight or BorderStyle
                    // clears it.
                    pen = new Pen(BorderColor, 1f);
                    pen.DashStyle = borderStyle;
                    pen.Width = (float)Weight;
                }
                // Alpha is reapplied on every paint. For example, with Alpha 128 a red fill
                // becomes half transparent while keeping its RGB values.
                drawingColor = Color.FromArgb(Alpha, (int)drawingColor.R, (int)drawingColor.G, (int)drawingColor.B);
                Brush brush = new SolidBrush(drawingColor);

                if (points != null)
                    if (points.Length > 0)
                    {
                        // The outline is drawn before the fill, so the fill covers the inner half
                        // of the border stroke.
                        e.Graphics.DrawPath(pen, Path);
                        e.Graphics.FillPath(brush, Path);
                    }
                brush.Dispose();
            }
        }

        public void TriggerMouseMove(MouseEventArgs e)
        {
            MouseMove(this, e);
        }
        public void TriggerMouseDown(MouseEventArgs e)
        {
            MouseDown(this,e);
        }
        public void TriggerMouseUp(MouseEventArgs e)
        {
            MouseUp(this, e);   
        }
        public void TriggerMouseLeave(MouseEventArgs e)
        {
            MouseLeave(this, e);
        }
        public void TriggerMouseClick(MouseEventArgs e)
        {
            if (MouseClick != null) MouseClick(this, e);
        }
        public void TriggerClick(EventArgs e)
        {
            Click(this, e);
            
        }
        public void TriggerDoubleClick(EventArgs e)
        {
            DoubleClick(this, e);
        }
        /// <summary>
        /// Checks to see whether a point is contained within the shape.
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <returns>boolean result</returns>
        public virtual bool IsVisible(int x, int y)
        {
            return IsVisible(new Point(x,y));
        }

        protected void triggerBackColorChange()
        {
            BackColorChange(this, new EventArgs());
        }

        protected void triggerLocationChanged()
        {
            LocationChange(this, new EventArgs());
        }
        /// <summary>
        /// Checks to see whether a point is contained within the shape.
        /// </summary>
        /// <param name="point">a point</param>
        /// <returns>boolean result</returns>
        public virtual bool IsVisible(Point point)
        {
            // Both Path and pen must exist, so shapes are not hit-testable until their first
            // paint.
            if (Path != null && pen != null)
            {
                // Points on the border stroke count as inside, even where they fall outside the
                // filled area.
                if (Path.IsVisible(point)|| Path.IsOutlineVisible(point,pen))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create the shape with custom height, width and location.
        /// </summary>
        /// <param name="Height">height of the shape</param>
        /// <param name="Width">width of the shape</param>
        /// <param name="X">left of the shape</param>
        /// <param name="Y">top of the shape</param>
        virtual public void Create(int Height, int Width, int X, int Y)
        {
        }

        /// <summary>
        /// create the shape
        /// </summary>
        virtual public void Create()
        {
        }
    }


}
