/*
 * Holds a polyline given as two parallel lists of X and Y values. Path is rebuilt only when
 * assigning a list actually changes its values. Paint first runs the base paint, then draws the
 * segments itself, offset by the canvas scroll position.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    public class uVisLine : ContainedShape
    {
        public List<int> XPoints
        {
            get { return xPoints; }
            set 
            {
                bool equals=true;
                // A null value is accepted only while the current list is null. Re-assigning the
                // same list object after editing it compares equal to itself, so Path is not
                // rebuilt.
                if (xPoints != null && xPoints.Count == value.Count)
                {
                    for (int i = 0; i < xPoints.Count; i++)
                        if (xPoints[i] != value[i]) { equals = false; break; }
                }
                else equals = false;
                if (!equals)
                {
                    xPoints = value;
                    this.Create();
                }
            }
        }
        public List<int> YPoints
        {
            get { return yPoints; }
            set
            {
                bool equals = true;
                if (yPoints != null && yPoints.Count == value.Count)
                {
                    for (int i = 0; i < yPoints.Count; i++)
                        if (yPoints[i] != value[i]) { equals = false; break; }
                }
                else equals = false;
                if (!equals)
                {
                    yPoints= value;
                    this.Create();
                }                
            }
        }

        /// <summary>
        /// Path joins the point pairs, so hit tests find the line; a missing Y counts as 0.
        /// </summary>
        public override void Create()
        {
            if (this.Path != null) this.Path.Dispose();

            this.Path = new GraphicsPath();


            int y1 = 0;
            int y2 = 0;
            int x1 = 0;
            int x2 = 0;

            if (this.xPoints != null && this.yPoints != null)
            {

                // XPoints [0,10,20] with YPoints [5] give the segments (0,5)-(10,0) and
                // (10,0)-(20,0).
                for (int i = 0; i < this.XPoints.Count - 1; i++)
                {
                    if (this.YPoints.Count > i) y1 = this.YPoints[i]; else y1 = 0;
                    x1 = this.XPoints[i];

                    if (this.YPoints.Count > i + 1) y2 = this.YPoints[i + 1]; else y2 = 0;
                    x2 = this.XPoints[i + 1];
                    this.Path.AddLine(x1, y1, x2, y2);
                }
            }
        }
        
        #region Paint
        public override void Paint(PaintEventArgs e)
        {
            base.Paint(e);
            if (this.Visible)
            {
                if (this.pen == null)
                {
                    this.pen = new Pen(this.BorderColor, 1);
                    this.pen.DashStyle = this.borderStyle;
                    this.pen.Width = this.Weight;
                }
                Brush brush = new SolidBrush(this.drawingColor);
                // Unlike Create, this loop indexes YPoints directly, so it needs at least as many
                // Y values as X values.
                if (this.XPoints != null && this.YPoints != null)
                {
                    // The scroll offset is added only when drawing; Path keeps the unscrolled
                    // coordinates.
                    for (int i = 0; i < this.XPoints.Count - 1; i++)
                        e.Graphics.DrawLine(this.pen,
                            this.XPoints[i]+this.Canvas.AutoScrollPosition.X,
                            this.YPoints[i]+this.Canvas.AutoScrollPosition.Y,
                            this.XPoints[i + 1]+this.Canvas.AutoScrollPosition.X, 
                            this.YPoints[i+1]+this.Canvas.AutoScrollPosition.Y);
                }


                
                brush.Dispose();
            }
            e.Graphics.Clip.Dispose();
        }
        #endregion
        private List<int> xPoints;
        private List<int> yPoints;

        public uVisLine() { }
    }
}
