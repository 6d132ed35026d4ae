/*
 * Draws a text label inside a bordered rectangle that can be centred, auto-sized, rotated about
 * its top-left corner and dragged with the mouse. Path is the border rectangle, shifted right by
 * Radius. The text area rec lies inside it, shrunk by the paddings and shifted by Radius and
 * TopShift. Both are rebuilt when the location or size changes. The created flag defers measuring
 * the text until the next Paint, which has a Graphics to measure with. The font style properties
 * rebuild the font from the current one, so the constructor's font must exist before any of them
 * is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DataLayer.interaction
{
    public class ShapeLabel : ContainedShape
    {

        public double Angle //it works with screen coordinates, thus it is measured 
            //clockwise (it is reversed from the tools circle)
        {
            get { return angle; }
            set { angle = value;
            }
        }
        private double angle;
        private bool rotateOption;
        public bool Rotate
        {
            get { return rotateOption; }
            set
            {
                rotateOption = value;
            }
        }
        private string text;
        public string Text 
        {
            get { return text; }
            set 
            {
                 text = value; 
            }
        }


        public bool Centered
        {
            get { return centered; }
            set { centered = value; }
        }
        private int topShift;
        public int TopShift
        {
            get { return topShift; }
            set { topShift = value; }
        }

        
        private bool centered;
        private int radius = 0;
        public int Radius
        {
            get { return radius; }
            set { radius = value; }
        }
        private Color foreColor = Color.Black;
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }
        private int paddingLeft = 2;
        public int PaddingLeft
        {            
            get { return paddingLeft; }
            set { paddingLeft = value; this.updateRec(); }
        }
        private int paddingTop = 4;
        public int PaddingTop
        {
            get { return paddingTop; }
            set { paddingTop = value; this.updateRec(); }
        }
        private void updateRec()
        {
            // Location (10,20), paddings 2 and 4, Radius 0, TopShift 0 and size 50x20 give a text
            // area at (12,24) sized 48x16.
            this.rec = new Rectangle(this.Location.X + paddingLeft +this.Radius, this.Location.Y + paddingTop + this.TopShift, this.Width - paddingLeft, 
                this.Height - paddingTop);
        }
        private bool autoSize;
        public bool AutoSize
        {
            get
            {
                return autoSize;
            }
            set
            {
                autoSize = value;
            }
        }

        private string fontName = "Microsoft Sans Serif";
        public string FontName
        {
            get { return fontName; }
            set
            {
                fontName = value;
                // Size and style are taken from the current font, so only the family changes.
                font = new Font(value, font.Size, font.Style);
            }
        }
        private int fontSize=8;       
        public int FontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;
                font = new Font(font.FontFamily , value , font.Style);
            }
        }
        private bool bold;

        public bool Bold
        {
            get { return bold; }
            set 
                {                 
                    bold = value;
                    // Clearing the flag removes the style bit; setting it adds the bit.
                    if (value)
                        font = new Font(font, font.Style | FontStyle.Bold);
                    else
                        font = new Font(font, font.Style & ~FontStyle.Bold);
                }
        }
        private bool italic;

        public bool Italic
        {
            get { return italic; }
            set
            {
                italic = value;
                if (value)
                    font = new Font(font, font.Style | FontStyle.Italic);
                else
                    font = new Font(font, font.Style & ~FontStyle.Italic);
            }
        }
        private bool underline;

        public bool Underline
        {
            get { return underline; }
            set
            {
                underline = value;
                if (value)
                    font = new Font(font, font.Style | FontStyle.Underline);
                else
                    font = new Font(font, font.Style & ~FontStyle.Underline);
            }
        }
        private Font font;        

        public Font Font
        {
            get { return font; }
            set {
                font = value;
                // Clearing created makes the next Paint measure the text again with the new font.
                this.created = false;
            }
        }        

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                // Any change of visibility cancels a drag in progress.
                this.readyToMove = false;
                if (value && this.Canvas != null)
                    this.Canvas.Invalidate();
            }
        }

        public ShapeLabel()
        {
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        }
        #region Movement        
        protected override void onMouseMove(object sender, MouseEventArgs e)
        {
            base.onMouseMove(sender, e);
            int deltaX = 0;
            int deltaY = 0;

            // Dragging needs both a prior mouse-down and Moveble. For example, a press at (100,50)
            // and a move to (104,47) shift the label 4 right and 3 up, and (104,47) becomes the
            // new reference point.
            if (this.readyToMove && this.Moveble)
            {
                deltaX = e.X - oldX;
                deltaY = e.Y - oldY;
                oldX = e.X;
                oldY = e.Y;
                this.Left = this.Left + deltaX;
                this.Top = this.Top + deltaY;
                this.Canvas.Invalidate();
            }

        }
        private int oldX;
        private int oldY;
        private bool readyToMove;


        protected override void onMouseDown(object sender, MouseEventArgs e)
        {
            base.onMouseDown(sender, e);
            oldX = e.X;
            oldY = e.Y;
            // Mouse up, click and double-click all clear this flag again.
            this.readyToMove = true;
        }

        protected override void onMouseUp(object sender, MouseEventArgs e)
        {
            base.onMouseUp(sender, e);
            this.readyToMove = false;
        }


        protected override void onClick(object sender, EventArgs e)
        {
            base.onClick(sender, e);
            this.readyToMove = false;
        }
        protected override void onDoubleClick(object sender, EventArgs e)
        {
            base.onDoubleClick(sender, e);
            this.readyToMove = false;
        }
        private bool moveble;
        public bool Moveble
        {
            get { return moveble; }
            set { moveble = value; }
        }
        #endregion Movement

        private bool created;
        private Rectangle rec;

        private void center(PaintEventArgs e)
        {
            // The measured size is truncated and increased by one pixel; for example, a width of
            // 39.4 becomes 40, which in a label 60 wide gives a left padding of 10.
            SizeF size = e.Graphics.MeasureString(this.Text, this.Font);
            int textHeight = (int)size.Height + 1;
            int textWidth = (int)size.Width + 1;
            this.paddingLeft = (this.Width - textWidth) / 2;
            // This test holds only for a negative padding, that is, text wider than the label,
            // which is then placed at the left edge; the top is handled the same way.
            if (this.paddingLeft + this.Left < this.Left) this.paddingLeft = 0;
            this.paddingTop = (this.Height - textHeight) / 2;
            if (this.paddingTop + this.Top < this.Top) this.paddingTop = 0;
            this.updateRec();
        }       

        private void rotate(PaintEventArgs e)
        {
            // After this call, drawing coordinates are relative to the label's top-left corner and
            // rotated by Angle degrees.
            e.Graphics.TranslateTransform(this.Left , this.Top );
            e.Graphics.RotateTransform((float)this.Angle);
        }
        private void resetRotate(PaintEventArgs e)
        {
            // This clears every transform on the Graphics, not only the one set by rotate.
            e.Graphics.ResetTransform();
        }
        private void create(PaintEventArgs e)
        {
            // Measuring happens once until created is cleared. Auto-size then makes the box one
            // pixel larger than the text in each direction and drops the paddings.
            if (!created)
            {
                SizeF size = e.Graphics.MeasureString(this.Text, this.Font);
                if (autoSize)
                {
                    this.Height = (int)size.Height+1;
                    this.Width = (int)size.Width+1;
                    paddingLeft = 0;
                    paddingTop = 0;
                }
                create();
                created = true;
            }
        }
        private void create()
        {
            this.Path = new GraphicsPath();            
            // The border spans the full size, and updateRec then places the padded text area
            // inside it.
            rec = new Rectangle(this.Location.X+this.Radius, this.Location.Y, this.Width, this.Height);
            this.Path.AddRectangle(rec);
            this.updateRec();
        }
        /// <summary>
        /// The arguments are ignored; the rectangle comes from the current Location, size and
        /// Radius.
        /// </summary>
        public override void Create(int Height, int Width, int X, int Y)
        {
            this.create();
        }
        protected override void onSizeChanged(object sender, EventArgs e)
        {
            this.create();
        }

        protected override void onLocationChanged(object sender, EventArgs e)
        {
            base.onLocationChanged(sender, e);
            this.create();
        }

        #region "Paint"

        public override void Paint(PaintEventArgs e)
        {
                        
            // Smoothing is set even when the label is hidden.
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            if (this.Visible)
            {
                if (this.pen == null)
                {
                    this.pen = new Pen(this.BorderColor, 1);
                    this.pen.DashStyle = this.borderStyle;
                    this.pen.Width = this.Weight;
                }
                // In auto-size mode the text is measured on every paint, so any change of text or
                // font resizes the box.
                if (this.autoSize) created = false;
                this.create(e);
                Brush brush = new SolidBrush(this.drawingColor);
                e.Graphics.DrawPath(pen, this.Path);
                brush.Dispose();
                brush = new SolidBrush(this.BackColor);
                // The fill is painted after the outline and uses BackColor.
                e.Graphics.FillPath(brush, this.Path);
                brush.Dispose();
                brush = new SolidBrush(this.ForeColor);
                // Paint expects Tag to hold a VisTool.ControlInstance with a Bundle; otherwise
                // this line or the next throws.
                VisTool.ControlInstance ci = (VisTool.ControlInstance)this.Tag;
                VisTool.Template t = ci.Bundle.template;
                // Centring recomputes the paddings from the measured text on each paint; in
                // auto-size mode the box already fits the text.
                if (this.Centered && !this.autoSize)
                    this.center(e);
                if (this.Rotate)
                {
                    this.rotate(e);
                    // In the rotated frame the text starts at (Radius, TopShift) from the top-left
                    // corner, and neither the paddings nor rec are used.
                    e.Graphics.DrawString(this.Text, this.Font, brush, this.Radius, this.topShift);
                }
                else
                    e.Graphics.DrawString(this.Text, this.Font, brush, this.rec);
                
                if (this.Rotate) this.resetRotate(e);
                brush.Dispose();
            }


        }        
        #endregion
    }
}
