/*
 * Lets a panel be resized by dragging thin bars placed on its four edges. The bars and two preview
 * bars are added to the panel's parent on its first paint, because the parent is not known in the
 * constructor. Every later paint snaps the bars back to the panel's edges. Each bar turns a mouse
 * press, moves and release into two events, both carrying DraggingEventArgs. Dragging fires on
 * each mouse step and moves a preview bar. Dragged fires once on release; it changes the panel's
 * bounds, resizes the other bars and repaints the parent. An internal panel is kept behind every
 * other child of the cell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DataLayer.interaction
{
    /// <summary>
    /// The cell and all of its bars are children of the same parent, so the cell's Top, Left, Right
    /// and Bottom can be copied straight onto them.
    /// </summary>
    public class PanelCell : Panel
    {

        private int canvasWidth;
        /// <summary>
        /// This returns the canvas width 
        /// </summary>
        public int CanvasWidth
        {
            get { return canvasWidth; }
            set
            {
                canvasWidth = value;
                // Also resizes the internal panel, so that panel's width follows every assignment.
                internalPanel.Width = canvasWidth;
            }
        }
        private int canvasHeight;
        /// <summary>
        /// This returns the canvas height
        /// </summary>
        public int CanvasHeight
        {
            get { return canvasHeight; }
            set
            {
                canvasHeight = value;
            }
        }
        #region Splitter pictures
        /// <summary>
        /// Edge bars the user drags. They live in the parent's control collection once the first
        /// paint has run, not in this panel's.
        /// </summary>
        HorizontalVerticalSplitter southSplitter;
        HorizontalVerticalSplitter northSplitter;
        HorizontalVerticalSplitter eastSplitter;
        HorizontalVerticalSplitter westSplitter;

        /// <summary>
        /// Preview bars that follow the mouse during a drag. HSplitterResizer serves the north and
        /// south edges and VSplitterResizer serves west and east. Both are hidden until a Dragging
        /// event arrives.
        /// </summary>
        SplitterResizer HSplitterResizer;
        SplitterResizer VSplitterResizer;
        #endregion
        public PanelCell()
        {
            #region HSplitterResizer = new SplitterResizer();
            HSplitterResizer = new SplitterResizer();
            HSplitterResizer.BackColor = Color.LightGray;
            HSplitterResizer.BorderColor = Color.Gray;
            HSplitterResizer.DashStyle = DashStyle.Solid;
            HSplitterResizer.Height = 5;
            // Width, Height and Location are read in the constructor, before the cell has been
            // placed. adjustSplitterResizer and the drag handlers set them again later.
            HSplitterResizer.Width = this.Width;
            HSplitterResizer.Location = this.Location;
            HSplitterResizer.Visible = false;
            #endregion
            #region VSplitterResizer = new SplitterResizer();
            VSplitterResizer = new SplitterResizer();
            VSplitterResizer.BackColor = Color.LightGray;
            VSplitterResizer.BorderColor = Color.Gray;
            VSplitterResizer.DashStyle = DashStyle.Solid;
            VSplitterResizer.Height = this.Height;
            VSplitterResizer.Width = 4;
            VSplitterResizer.Location = this.Location;
            VSplitterResizer.Visible = false;
            #endregion
            internalPanel = new Panel();
            internalPanel.Location = new Point(0, 0);
            internalPanel.Size = this.Size;
            internalPanel.BackColor = Color.Transparent;
            internalPanel.AutoScroll = false;
            this.Controls.Add(internalPanel);
            // In WinForms the last index is the back of the z-order, so controls added later draw
            // over the internal panel. OnControlAdded keeps it at the back afterwards.
            this.Controls.SetChildIndex(internalPanel, this.Controls.Count - 1);
            #region HorizontalVerticalSplitter southSplitter = new HorizontalVerticalSplitter();
            southSplitter = new HorizontalVerticalSplitter();
            southSplitter.BackColor = Color.White;
            southSplitter.BorderColor = Color.LightGray;
            // Dragging moves the preview bar while the mouse moves, and Dragged applies the size
            // change on release. Each edge has its own pair of handlers because the arithmetic
            // differs per side.
            southSplitter.Dragging += new HorizontalVerticalSplitter.EventHandler(onSouthDragging);
            southSplitter.Dragged += new HorizontalVerticalSplitter.EventHandler(onSouthDrag);
            southSplitter.Type = SplitterType.South;
            southSplitter.Height = 4;
            #endregion
            #region northSplitter = new HorizontalVerticalSplitter();
            northSplitter = new HorizontalVerticalSplitter();
            northSplitter.BackColor = Color.White;
            northSplitter.BorderColor = Color.LightGray;
            northSplitter.Dragging += new HorizontalVerticalSplitter.EventHandler(onNorthDragging);
            northSplitter.Dragged += new HorizontalVerticalSplitter.EventHandler(onNorthDrag);
            northSplitter.Type = SplitterType.North;
            northSplitter.Height = 4;
            #endregion
            #region westSplitter = new HorizontalVerticalSplitter();
            westSplitter = new HorizontalVerticalSplitter();
            westSplitter.BackColor = Color.White;
            westSplitter.BorderColor = Color.LightGray;
            westSplitter.Dragging += new HorizontalVerticalSplitter.EventHandler(onWestDragging);
            westSplitter.Dragged += new HorizontalVerticalSplitter.EventHandler(onWestDrag);
            westSplitter.Type = SplitterType.West;
            westSplitter.Width = 4;
            // North and south bars are given the west bar's width so they can paint over their
            // border where the side bars overlap them at the corners.
            northSplitter.LeftTransperentLength = westSplitter.Width;
            southSplitter.LeftTransperentLength = westSplitter.Width;
            #endregion
            #region eastSplitter = new HorizontalVerticalSplitter();
            eastSplitter = new HorizontalVerticalSplitter();
            eastSplitter.BackColor = Color.White;
            eastSplitter.BorderColor = Color.LightGray;
            eastSplitter.Dragging += new HorizontalVerticalSplitter.EventHandler(onEastDragging);
            eastSplitter.Dragged += new HorizontalVerticalSplitter.EventHandler(onEastDrag);
            eastSplitter.Type = SplitterType.East;
            eastSplitter.Width = 4;
            #endregion
        }
        /// <summary>
        /// First-paint flag: the edge bars are sized and added to the parent only once.
        /// </summary>
        private bool sliderAdded = false;
        private bool splitterAdded = false;
        /// <summary>
        /// First-paint flag for the two preview bars.
        /// </summary>
        private bool splitterReizerAdded = false;
        /// <summary>
        /// This method is called at the paint to adjust the positions in case there is any change
        /// in the control.
        /// </summary>
        private void adjustSliders()
        {
            // Runs on every paint and snaps each bar to its edge of the cell, so the bars follow
            // the cell if it moved. Sizes are not changed here; the drag handlers keep them
            // matched.
            southSplitter.Top = this.Bottom - southSplitter.Height;
            northSplitter.Top = this.Top;
            westSplitter.Left = this.Left;
            eastSplitter.Left = this.Right - eastSplitter.Width;
            if (!sliderAdded)
            {
                #region Resizing Sliders
                southSplitter.Width = this.Width;
                southSplitter.Left = this.Left;
                northSplitter.Left = this.Left;
                northSplitter.Width = this.Width;
                westSplitter.Height = this.Height;
                westSplitter.Left = this.Left;
                westSplitter.Top = this.Top;
                eastSplitter.Height = this.Height;
                eastSplitter.Left = this.Right - eastSplitter.Width;
                eastSplitter.Top = this.Top;
                if (this.Parent != null)
                {
                    if (!this.Parent.Controls.Contains(southSplitter))
                        this.Parent.Controls.Add(southSplitter);
                    // Moving a bar to the cell's index puts the bar just in front of the cell and
                    // pushes the cell one slot back, so the index is read again before each
                    // insert. Example: cell at 2; south goes to 2 and the cell to 3; north then
                    // goes to 3 and the cell to 4.
                    int i = this.Parent.Controls.GetChildIndex(this);
                    this.Parent.Controls.SetChildIndex(southSplitter, i);
                    i = this.Parent.Controls.GetChildIndex(this);
                    if (!this.Parent.Controls.Contains(northSplitter))
                        this.Parent.Controls.Add(northSplitter);
                    this.Parent.Controls.SetChildIndex(northSplitter, i);
                    i = this.Parent.Controls.GetChildIndex(this);
                    if (!this.Parent.Controls.Contains(westSplitter))
                        this.Parent.Controls.Add(westSplitter);
                    this.Parent.Controls.SetChildIndex(westSplitter, i);
                    i = this.Parent.Controls.GetChildIndex(this);
                    if (!this.Parent.Controls.Contains(eastSplitter))
                        this.Parent.Controls.Add(eastSplitter);
                    this.Parent.Controls.SetChildIndex(eastSplitter, i);
                }
                // Set after the first pass, so the sizing and adding happen on one paint only.
                sliderAdded = true;
                #endregion
            }
        }
        /// <summary>
        /// This method is called to adjust the positions while painting
        /// </summary>
        private void adjustSplitterResizer()
        {
            if (!splitterReizerAdded)
            {
                if (this.Parent != null)
                    this.Parent.Controls.Add(HSplitterResizer);
                // Index 0 is the front of the parent's z-order, so the preview bars draw over the
                // cell and its edge bars.
                this.Parent.Controls.SetChildIndex(HSplitterResizer, 0);
                HSplitterResizer.Width = this.Width;
                HSplitterResizer.Location = this.Location;
                if (this.Parent != null)
                    this.Parent.Controls.Add(VSplitterResizer);
                this.Parent.Controls.SetChildIndex(VSplitterResizer, 0);
                VSplitterResizer.Height = this.Height;
                VSplitterResizer.Location = this.Location;
                splitterReizerAdded = true;
            }
        }
        /// <summary>
        /// This method is called to adjust the canvas width and height
        /// while painting
        /// </summary>
        private void adjustCanvasSize()
        {
            if (this.PreferredSize.Width > CanvasWidth)
                CanvasWidth = this.PreferredSize.Width;
            if (this.PreferredSize.Height > CanvasHeight)
                CanvasHeight = this.PreferredSize.Height;
        }
        //Dragging methods
        //ResizingMethods
        void onSouthDrag(object sender, DraggingEventArgs d)
        {
            // NewY is the release point in the south bar's own coordinates, taken from Dragged, so
            // it is the distance below the bar's top. Example: Height 200 and a release 30 px
            // below gives Height 230. Releasing above the bar gives a negative value and shrinks
            // the cell.
            this.Height += d.NewY;
            // The side bars and the vertical preview must follow the new height. The south bar
            // itself is re-snapped by adjustSliders on the repaint.
            eastSplitter.Height = this.Height;
            westSplitter.Height = this.Height;
            VSplitterResizer.Height = this.Height;
            VSplitterResizer.Top = this.Top;
            if (HSplitterResizer.Visible)
                HSplitterResizer.Visible = false;
            // Invalidate(true) repaints the parent and its children, which runs this cell's
            // OnPaint and re-snaps the bars.
            this.Parent.Invalidate(true);
        }
        void onNorthDrag(object sender, DraggingEventArgs d)
        {
            // Keeps the bottom edge fixed while the top moves. Example: Top 100, Height 200
            // (Bottom 300) and NewY -20 give Top 80 and Height 220.
            int prevBottom = this.Bottom;
            this.Top += d.NewY;
            this.Height = prevBottom - Top;
            westSplitter.Top = this.Top;
            westSplitter.Height = this.Height;
            eastSplitter.Height = this.Height;
            eastSplitter.Top = this.Top;
            VSplitterResizer.Height = this.Height;
            VSplitterResizer.Top = this.Top;
            if (HSplitterResizer.Visible)
                HSplitterResizer.Visible = false;
            this.Parent.Invalidate(true);
        }
        void onWestDrag(object sender, DraggingEventArgs d)
        {
            // Dragged carries the mouse-down point as OldX, so dif is the whole horizontal travel
            // of the gesture.
            int dif = d.NewX - d.OldX;
            // Moving Left by dif and shrinking Width by the same amount keeps the right edge
            // fixed. Example: Left 50, Width 300 and dif 10 give Left 60 and Width 290.
            this.Left += dif;
            this.Width -= dif;
            northSplitter.Width = this.Width;
            southSplitter.Width = this.Width;
            northSplitter.Left = this.Left;
            southSplitter.Left = this.Left;
            HSplitterResizer.Width = this.Width;
            HSplitterResizer.Left = this.Left;
            if (VSplitterResizer.Visible)
                VSplitterResizer.Visible = false;
            this.Parent.Invalidate(true);
        }
        void onEastDrag(object sender, DraggingEventArgs d)
        {
            int dif = d.NewX - d.OldX;
            // Only the width changes, so the left edge stays put. The north and south Left values
            // are reassigned anyway, so all bars line up.
            this.Width += dif;
            northSplitter.Width = this.Width;
            southSplitter.Width = this.Width;
            northSplitter.Left = this.Left;
            southSplitter.Left = this.Left;
            HSplitterResizer.Width = this.Width;
            HSplitterResizer.Left = this.Left;
            if (VSplitterResizer.Visible)
                VSplitterResizer.Visible = false;
            this.Parent.Invalidate(true);

        }
        void onSouthDragging(object sender, DraggingEventArgs d)
        {
            if (!HSplitterResizer.Visible)
                HSplitterResizer.Visible = true;
            // The south bar's top is at Top + Height minus its own height, and NewY is the mouse y
            // inside it. Example: Top 100, Height 200, NewY 30 and preview height 5 give 325.
            HSplitterResizer.Top = this.Top + this.Height + d.NewY - HSplitterResizer.Height;
        }
        void onNorthDragging(object sender, DraggingEventArgs d)
        {
            if (!HSplitterResizer.Visible)
                HSplitterResizer.Visible = true;
            // NewY is measured inside the north bar, whose top equals the cell's Top.
            HSplitterResizer.Top = this.Top + d.NewY - HSplitterResizer.Height;
        }
        void onWestDragging(object sender, DraggingEventArgs d)
        {
            if (!VSplitterResizer.Visible)
                VSplitterResizer.Visible = true;
            // The west bar's left equals the cell's Left, so NewX is an offset from there, less
            // the preview's width.
            VSplitterResizer.Left = this.Left + d.NewX - VSplitterResizer.Width;
        }
        void onEastDragging(object sender, DraggingEventArgs d)
        {
            if (!VSplitterResizer.Visible)
                VSplitterResizer.Visible = true;
            // The mouse x inside the east bar is added to the cell's Right edge, less the
            // preview's width.
            VSplitterResizer.Left = this.Right + d.NewX - VSplitterResizer.Width;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Bars are placed before base painting. Both helpers add controls to Parent, so the
            // placement only takes effect once the cell sits in a container.
            adjustSliders();
            adjustSplitterResizer();
            base.OnPaint(e);
        }
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Each other control added is kept in front of the internal panel by sending the panel
            // to the back. The check skips the panel's own addition in the constructor.
            if (internalPanel != null && e.Control != internalPanel)
                internalPanel.SendToBack();
        }
        private Panel internalPanel;
    }
    public class HorizontalVerticalSplitter : Control
    {
        /// <summary>
        /// Number of pixels at each end of the inner edge that a north or south bar paints over in
        /// BackColor. PanelCell sets it to the side bars' width.
        /// </summary>
        public int LeftTransperentLength = 0;
        public delegate void EventHandler(object sender, DraggingEventArgs d);
        public event EventHandler Dragging;
        public event EventHandler Dragged;
        public SplitterType Type;
        /// <summary>
        /// True between a mouse-down and the next mouse-up on this bar.
        /// </summary>
        private bool readyToDrag = false;
        /// <summary>
        /// oldX/oldY hold the previous move position for the step-wise Dragging events;
        /// draggedOldX/draggedOldY hold the press position for the single Dragged event.
        /// </summary>
        private int oldX, oldY;
        private int draggedOldX, draggedOldY;
        private Color borderColor;
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
        public HorizontalVerticalSplitter()
        {
            BorderColor = Color.Gray;
            BackColor = Color.LightGray;
            Cursor = System.Windows.Forms.Cursors.HSplit;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // The cursor is chosen from Type at paint time, because Type is a public field set
            // after construction. The constructor's HSplit is only a default.
            if (Type == SplitterType.North || Type == SplitterType.South)
                Cursor = System.Windows.Forms.Cursors.HSplit;
            else if (Type == SplitterType.West || Type == SplitterType.East)
                Cursor = System.Windows.Forms.Cursors.VSplit;
            System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
            rect.Size = this.Size;
            rect.Location = new System.Drawing.Point(0, 0);
            System.Drawing.SolidBrush sb = new System.Drawing.SolidBrush(BorderColor);
            System.Drawing.Pen p = new Pen(sb);
            p.Width = 2f;
            // The outline is drawn in BorderColor, then the same pen is recoloured to BackColor to
            // paint over parts of it.
            e.Graphics.DrawRectangle(p, rect);
            p.Color = BackColor;
            // North bars blank their bottom border at both ends and south bars their top border,
            // each over LeftTransperentLength pixels from the corner. West and east bars keep the
            // full outline.
            if (Type == SplitterType.North)
            {
                e.Graphics.DrawLine(p, 1, Height - 1, LeftTransperentLength - 1, Height - 1);
                e.Graphics.DrawLine(p, Width - 1, Height - 1, Width - LeftTransperentLength + 1, Height - 1);
            }
            if (Type == SplitterType.South)
            {
                e.Graphics.DrawLine(p, 1, 1, LeftTransperentLength - 1, 1);
                e.Graphics.DrawLine(p, Width - 1, 1, Width - LeftTransperentLength + 1, 1);
            }
            sb.Dispose();
            p.Dispose();
            base.OnPaint(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            readyToDrag = true;
            oldX = e.X;
            oldY = e.Y;
            draggedOldX = e.X;
            draggedOldY = e.Y;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a drag is under way, base.OnMouseMove is skipped, so ordinary MouseMove
            // subscribers get nothing until release.
            if (readyToDrag)
            {
                // Old is the previous move position and New the current one, so each Dragging
                // event carries one step of movement.
                DraggingEventArgs d = new DraggingEventArgs(e.Button, e.Clicks, oldX, oldY, e.X, e.Y, e.Delta);
                if (Dragging != null)
                    Dragging(this, d);
                oldX = e.X;
                oldY = e.Y;
            }
            else
                base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (readyToDrag)
            {
                // Old here is the mouse-down point, so Dragged carries the total movement of the
                // gesture.
                DraggingEventArgs d = new DraggingEventArgs(e.Button, e.Clicks, draggedOldX, draggedOldY, e.X, e.Y, e.Delta);
                if (Dragged != null)
                    Dragged(this, d);
                draggedOldX = e.X;
                draggedOldY = e.Y;
            }
            // Cleared on every release, so a mouse-up with no press on this bar raises nothing.
            readyToDrag = false;
            base.OnMouseUp(e);
        }
    }

    public class DraggingEventArgs : MouseEventArgs
    {
        /// <summary>
        /// The base constructor receives NewX and NewY, so X and Y equal NewX and NewY. The extra
        /// fields add the earlier point.
        /// </summary>
        public DraggingEventArgs(MouseButtons Buttons, int clicks, int OldX, int OldY, int NewX, int NewY, int delta)
            : base(Buttons, clicks, NewX, NewY, delta)
        {
            this.OldX = OldX;
            this.OldY = OldY;
            this.NewX = X;
            this.NewY = Y;
        }
        public int OldX;
        public int OldY;
        public int NewX;
        public int NewY;
    }

    public class SplitterResizer : Control
    {
        public Color BorderColor;
        public DashStyle DashStyle;
        public bool Drawn;
        public SplitterResizer()
        {
            // Paints through an off-screen buffer, which reduces flicker while the bar moves on
            // each mouse step.
            this.DoubleBuffered = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // The fill and outline are drawn only when Drawn is true; otherwise only the base
            // painting runs.
            if (Drawn)
            {
                SolidBrush sb = new SolidBrush(BackColor);
                Pen p = new Pen(BorderColor);
                p.DashStyle = DashStyle;
                // Width - 1 and Height - 1 keep the one-pixel outline inside the client area.
                Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
                e.Graphics.FillRectangle(sb, rect);
                e.Graphics.DrawRectangle(p, rect);
                p.Dispose();
                sb.Dispose();
            }
            base.OnPaint(e);
        }
    }
}
