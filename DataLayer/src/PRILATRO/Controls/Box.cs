using System.Windows.Forms;
using System.Drawing;

namespace PRILATRO.Controls
{
    /// <summary>
    /// A control that fills with BackColor and draws a rectangular border of BorderColor and
    /// BorderWidth.
    /// </summary>
    public class Box : Control
    {
        private Color _borderColor = Color.Black;
        private float _borderWidth = 1.0f;

        /// <summary>
        /// Initializes a new instance of the box class.
        /// </summary>
        public Box()
        {
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Draw the box...
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            // The rectangle is shrunk by the truncated pen width so the right and bottom edges
            // stay inside the client area; a width of 2.5 subtracts 2.
            Pen pen = new Pen( new SolidBrush(_borderColor), _borderWidth);
            graphics.DrawRectangle(pen, new Rectangle(0, 0, Width - (int)_borderWidth, Height - (int)_borderWidth));
            // Disposes the pen created for this paint; the Graphics stays owned by the
            // PaintEventArgs.
            pen.Dispose();
        }

        /// <summary>
        /// Indicates the border color of the Box.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return this._borderColor;
            }

            // The setter does not call Invalidate, so a new color shows only after the next
            // repaint.
            set
            {
                this._borderColor = value;
            }
        }

        /// <summary>
        /// Indicates the border width of the Box.
        /// </summary>
        public float BorderWidth
        {
            get
            {
                return this._borderWidth;
            }

            set
            {
                this._borderWidth = value;
            }
        }
    }
}
