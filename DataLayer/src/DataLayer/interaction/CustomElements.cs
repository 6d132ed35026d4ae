/*
 * Windows Forms controls for dragging split borders and drawing a resize outline. DraggableBar
 * tracks each press, move and release on itself. It raises Dragging on every move with the
 * previous and current points, and Dragged on release with the press point and the release point.
 * ColumnBorder and RowBorder inherit this and paint a two-pixel frame; ColumnBorder also paints
 * over its side edges at listed heights. Resizer paints a filled box with a dashed outline only
 * while Drawn is set.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace DataLayer.interaction
{
    public class DraggableBar : Control   
    {
        public delegate void DraggingEventHandler(object sender, DraggingEventArgs d);

        public event DraggingEventHandler Dragging;
        public event DraggingEventHandler Dragged;

        public Color BorderColor { get; set; }

        /// <summary>
        /// True only between a mouse press on this control and its release; it gates both events.
        /// </summary>
        protected bool readyToDrag;
        /// <summary>
        /// oldX/oldY hold the last move point, so Dragging reports step-by-step movement;
        /// draggedOldX/draggedOldY hold the press point, so Dragged spans the whole gesture.
        /// </summary>
        protected int oldX, oldY, draggedOldX, draggedOldY;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            readyToDrag = true;
            oldX = e.X;
            oldY = e.Y;
            draggedOldX = e.X;
            draggedOldY = e.Y;

            base.OnMouseDown(e);
        }

        /// <summary>
        /// During a drag base OnMouseMove is skipped, so ordinary MouseMove handlers see nothing.
        /// Example: press at x=10, moves to 14 then 20 raise Dragging with 10→14, then 14→20.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (readyToDrag)
            {
                DraggingEventArgs args = new DraggingEventArgs(e.Button,
                                                              e.Clicks,
                                                              oldX,
                                                              oldY,
                                                              e.X,
                                                              e.Y,
                                                              e.Delta);

                if (Dragging != null)
                {
                    Dragging(this, args);
                }

                // Updated only after the handlers run, so each handler receives the previous
                // point.
                oldX = e.X;
                oldY = e.Y;
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Example: press at x=10 and release at x=25 passes 10 and 25 to Dragged. readyToDrag is
        /// cleared and base OnMouseUp runs even when no press started a drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (readyToDrag)
            {
                DraggingEventArgs args = new DraggingEventArgs(e.Button,
                                                              e.Clicks,
                                                              draggedOldX,
                                                              draggedOldY,
                                                              e.X,
                                                              e.Y,
                                                              e.Delta);
                if (Dragged != null)
                {
                    Dragged(this, args);
                }

                draggedOldX = e.X;
                draggedOldY = e.Y;
            }

            readyToDrag = false;
            base.OnMouseUp(e);
        }
    }

    public class ColumnBorder : DraggableBar
    {
        public ColumnBorderPosition Position;
        /// <summary>
        /// Vertical offsets within this control where a gap RowBorderHeight tall is painted over.
        /// </summary>
        public List<int> IntersectionHPoints;
        public int RightColumnWidthIndex;
        public int LeftColumnWidthIndex;
        public int RowBorderHeight;

        public ColumnBorder()
        {
            IntersectionHPoints = new List<int>();

            BorderColor = Color.Gray;
            BackColor = Color.LightGray;
            Cursor = Cursors.VSplit;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Draws a 2 px frame in BorderColor, then reuses the pen in BackColor to overdraw the
        /// frame's side edges at each intersection. Example: hpoint 40 and RowBorderHeight 6 cover
        /// y 41 to 45.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = new Rectangle();
            rect.Size = this.Size;
            rect.Location = new Point(0, 0);
            SolidBrush b = new SolidBrush(BorderColor);
            Pen p = new Pen(b);
            p.Width = 2;
            e.Graphics.DrawRectangle(p, rect);


            p.Color = BackColor;
            int y;
            // LEFT covers only the right edge, RIGHT only the left edge, MIDDLE both; any other
            // Position leaves the frame whole.
            if (Position == ColumnBorderPosition.LEFT)
            {
                foreach (int hpoint in IntersectionHPoints)
                {
                    y = hpoint;
                    e.Graphics.DrawLine(p, Width - 1, y + 1, Width - 1, y + RowBorderHeight - 1);
                }
            }
            else if (Position == ColumnBorderPosition.MIDDLE)
            {
                foreach (int hpoint in IntersectionHPoints)
                {
                    y = hpoint;
                    e.Graphics.DrawLine(p, 1, y + 1, 1, y + RowBorderHeight - 1);
                    e.Graphics.DrawLine(p, Width - 1, y + 1, Width - 1, y + RowBorderHeight - 1);
                }
            }
            else if (Position == ColumnBorderPosition.RIGHT)
            {
                foreach (int hpoint in IntersectionHPoints)
                {
                    y = hpoint;
                    e.Graphics.DrawLine(p, 1, y + 1, 1, y + RowBorderHeight - 1);
                }
            }

            // A new brush and pen are made on every paint, so both are disposed here.
            b.Dispose();
            p.Dispose();
            base.OnPaint(e);
        }
    }

    public class RowBorder : DraggableBar
    {
        public int TopRowHeightIndex;
        public int BottomRowHeightIndex;
        public RowBorderPosition Position;

        public RowBorder()
        {
            Cursor = Cursors.HSplit;
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Paints only the 2 px frame, without the intersection gaps that ColumnBorder adds.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = new Rectangle();
            rect.Size = this.Size;
            rect.Location = new Point(0, 0);
            SolidBrush b = new SolidBrush(BorderColor);
            Pen p = new Pen(b);
            p.Width = 2;
            e.Graphics.DrawRectangle(p, rect);

            b.Dispose();
            p.Dispose();
            base.OnPaint(e);
        }
    }

    public class Resizer : Control
    {
        public Color BorderColor;
        public System.Drawing.Drawing2D.DashStyle DashStyle;
        public bool Drawn;
        public Resizer()
        {
            this.DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // While Drawn is false only base painting happens, so the control shows nothing of its
            // own.
            if (Drawn)
            {
                SolidBrush brush = new SolidBrush(BackColor);
                Pen pen = new Pen(BorderColor);
                pen.DashStyle = DashStyle;
                // Width - 1 and Height - 1 keep the outline's right and bottom edges inside the
                // client area.
                Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);

                e.Graphics.FillRectangle(brush, rect);
                e.Graphics.DrawRectangle(pen, rect);

                pen.Dispose();
                brush.Dispose();
            }
            base.OnPaint(e);
        }

        
    }
}
