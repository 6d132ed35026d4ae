/*
 * A WinForms panel that lays out a grid of VisTool canvases from two integer lists, column widths
 * and row heights, with draggable border controls between the cells for resizing. Painting drives
 * the lazy setup: each OnPaint puts the splitter resizers on the parent, builds the cell
 * rectangles and canvases, creates the borders once, then positions canvases and borders and fills
 * every cell rectangle. Assigning ColumnsWidth or RowsHeight forces the cells to be rebuilt and
 * the borders to be re-laid, and createCells clamps every size into the min/max cell range in
 * place. While a border is dragged, a gray resizer on the parent previews where it will land. On
 * release the clamped sizes are written back to the lists, index by index where a ControlInstance
 * allows it, and the grid is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using VisTool;

namespace DataLayer.interaction
{
    /// <summary>
    /// Its state is the two size lists plus parallel arrays built from them; cellsCreated and
    /// bordersCreated gate the lazy builders, and forceCreateCells clears the first to force a
    /// rebuild.
    /// </summary>
    public class PanelGrid : Panel
    {
        /// <summary>
        /// The drag handlers raise the Dragging events before positioning the preview and the
        /// Dragged events after sizes are written back; the empty handlers attached in the
        /// constructor mean raising them never meets a null delegate.
        /// </summary>
        public event EventHandler RowDragged;
        public event EventHandler RowDragging;
        public event EventHandler ColumnDragged;
        public event EventHandler ColumnDragging;
        private List<int> rowsHeight = new List<int>();
        /// <summary>
        /// When set, it decides which indexes of the size lists a drag may write, through
        /// IsArrayAssignable, and whether Left or Top may move to keep the opposite edge fixed.
        /// </summary>
        public ControlInstance controlInstance=null;
        /// <summary>
        /// Cached pixel size, taken from the list sums plus one by adjustWidth/adjustHeight and
        /// from the Width/Height setters; border lengths and resizer lengths come from these
        /// fields, not from the base control size.
        /// </summary>
        private int width, height;
        private List<int> columnsWidth  = new List<int>();
        private List<ColumnBorder> columnBorders;
        private List<RowBorder> rowBorders;
        private Color backColor = Color.White;
        private int minWidth = 100, minHeight = 100;
        private int rowBorderHeight, columnBorderWidth, minCellWidth, maxCellWidth, minCellHeight, maxCellHeight;
        /// <summary>
        /// Both arrays are indexed [column, row] and are reallocated together whenever the list
        /// counts change.
        /// </summary>
        private ColoredRectangle[,] cells;
        private VisTool.Canvas[,] panelCells;
        private bool panelCellsCreated, cellsCreated, bordersCreated,resizersAdjusted;
        /// <summary>
        /// Preview bars shown during a drag; they live in the parent's controls, so their positions
        /// are in parent coordinates and are offset by this.Left or this.Top.
        /// </summary>
        private Resizer VSplitterResizer, HSplitterResizer;
        private Color borderBackColor, borderBorderColor;
        private int borderWeight;
             
        public PanelGrid()
        {

            // Double buffering cuts flicker, since every paint repositions canvases and borders.
            DoubleBuffered = true;
            // controlInstance is still null here, so the empty list is taken as is and createCells
            // runs with no columns or rows; the resizers do not exist yet, which the null checks
            // in createCells cover.
            ColumnsWidth = new List<int>();
            RowsHeight = new List<int>();
            AutoScroll = false;
            VSplitterResizer = new Resizer();
            HSplitterResizer = new Resizer();
            VSplitterResizer.BackColor = Color.Gray;
            HSplitterResizer.BackColor = Color.Gray;
            VSplitterResizer.Visible = false;
            HSplitterResizer.Visible = false;
            // width and height are still zero here; createCells later sets the resizer lengths
            // from the grid size.
            VSplitterResizer.Height = height;
            HSplitterResizer.Width = width;
            
            BorderWeight = 4;
            BorderBackColor = Color.Black;
            BorderBorderColor = Color.Black;
            rowBorderHeight = 4;
            columnBorderWidth = 4;

            minCellWidth = 10;
            maxCellWidth = 400;
            minCellHeight = 10;
            maxCellHeight = 400;

            // The list setters above shrink the control to 1x1 through createCells (no columns
            // gives 0 + 0 + 1), so the 100x100 minimum is restored here.
            Width = minWidth;
            Height = minHeight;
            BackColor = Color.White;
 
            ColumnDragged += new EventHandler(ColumnDraggedM);
            ColumnDragging += new EventHandler(ColumnDraggingM);
            RowDragged += new System.EventHandler(RowDraggedM);
            RowDragging += new EventHandler(RowDraggingM);
        }
        private void ColumnDraggingM(object sender, EventArgs e)
        {}
        private void RowDraggingM(object sender, EventArgs e)
        {}
        private void ColumnDraggedM(object sender, EventArgs e)
        {}
        private void RowDraggedM(object sender, EventArgs e)
        {}
        /// <summary>
        /// Hides Control.Width. Reading it has a side effect: when Tag holds a ControlInstance and
        /// its template has a ColumnsWidth formula, ColumnsWidth is re-evaluated from the designer,
        /// and that setter rebuilds the cells.
        /// </summary>
        public new int Width
        {
            get {
                ControlInstance c = (ControlInstance)Tag;
                if (c != null && c.Bundle.template.Properties.ContainsKey("ColumnsWidth"))
                    ColumnsWidth = (List<int>)c.EvalProperty(c, "ColumnsWidth");
                return width; 
  }
            set {  base.Width = value; width = value; }
        }

        public new int Height
        {
            // Same side effect as Width, for RowsHeight. Tag must be null or a ControlInstance,
            // since any other type makes the cast throw.
            get {
                ControlInstance c = (ControlInstance)Tag;
                if (c != null && c.Bundle.template.Properties.ContainsKey("RowsHeight"))
                    RowsHeight = (List<int>)c.EvalProperty(c, "RowsHeight");
                return height;}
            set { base.Height = value; height = value; }
        }

        /// <summary>
        /// oldV becomes the same list object as value. Each entry flagged in assignable is then set
        /// from newV at the same index; entries past assignable's end are kept.
        /// </summary>
        private void compare(List<int> value, out List<int> oldV, List<int> newV, List<bool> assignable)
        {
            oldV = value;
            for (int i = 0; i < oldV.Count; i++)
            {
                if (i < assignable.Count && assignable[i])
                    oldV[i] = newV[i];
            }
        }
        [CategoryAttribute("Appearance"), Description("The list of rows' height")]
        public List<int> RowsHeight
        {
            get { return rowsHeight; }
            set {
                // A null list is ignored and the current heights stay.
                if (value != null)
                {
                    if (controlInstance != null)
                    {
                        List<bool> rassignable = controlInstance.IsArrayAssignable("RowsHeight");
                        // value is passed both as the list to adopt and as the source, so
                        // rowsHeight becomes the incoming list object with the same entries.
                        this.compare(value, out rowsHeight, value, rassignable); 
                    }
                    else
                        this.rowsHeight = value;
                    // Cells are rebuilt first so the clamped heights are in the list before the
                    // borders read them; before the borders exist, OnPaint creates them later.
                    this.forceCreateCells(); 
                    if(this.bordersCreated)
                        this.adjustBorders();
                    this.Invalidate();
                }
            }
        }

        public Color BorderBackColor
        {
            get { return borderBackColor;  }
            set { borderBackColor = value; }
        }

        public Color BorderBorderColor
        {
            get { return borderBorderColor; }
            set { borderBorderColor = value; }
        }

        public int BorderWeight
        {
            get { return borderWeight; }
            set { borderWeight = value; }
        }

        [CategoryAttribute("Appearance"), Description("The list of columns' width")]
        public List<int> ColumnsWidth
        {
            get { return columnsWidth; }
            set {
                if (value != null)
                {
                    if (controlInstance != null)
                    {
                        List<bool> massignable = controlInstance.IsArrayAssignable("ColumnsWidth");
                        this.compare(value, out columnsWidth, value, massignable);
                    }
                    else
                        this.columnsWidth = value;

                    // The order matches RowsHeight: clamp and rebuild the cells, then re-lay the
                    // borders only if they already exist.
                    this.forceCreateCells(); if(this.bordersCreated)this.adjustBorders();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Arguments are column first, then row; indexes outside the current grid throw. The
        /// Invalidate makes the next paint redo the layout.
        /// </summary>
        public VisTool.Canvas Cell(int Column, int Row)
        {
            this.Invalidate();
            return panelCells[Column, Row];
        }

        /// <summary>
        /// The sum of widths plus one puts the last border, placed at total - weight + 1, inside
        /// the grid; for example widths 50 and 60 give width 111, and with weight 4 the right
        /// border spans x 107..110. A zero sum leaves width unchanged.
        /// </summary>
        private void adjustWidth()
        {
            int newWidth = 0;
            foreach (int w in ColumnsWidth)
                newWidth += w;

            if (newWidth != 0)
            {
                width = newWidth+1;
                adjustBorders();
            }
        }

        private void adjustHeightValue()
        {
            int newHeight = 0;
            if (panelCells != null)
            {
                for (int i = 0; i < RowsHeight.Count; i++)
                {                    
                    newHeight += panelCells[0, i].guiInstance.Height;
                }
            }
            if (newHeight != 0)
                height = newHeight + 1;
        }

        /// <summary>
        /// Row counterpart of adjustWidth: rows 30, 30 and 30 give height 91. Only the field
        /// changes, not the base Height.
        /// </summary>
        private void adjustHeight()
        {
            int newHeight = 0;
            if (RowsHeight != null)
            {
                foreach (int h in RowsHeight)
                    newHeight += h;                
            } 
            
            if (newHeight != 0)
            {
                height = newHeight +1;
                adjustBorders();
            }
               
        }

        [CategoryAttribute("Behavior"), Description("The height of the row border")]
        public int RowBorderHeight{
            get { return rowBorderHeight; }
            set {

                // Zero is ignored; any other value is stored and the borders are re-laid.
                if (value != 0)
                {
                    rowBorderHeight = value;
                    adjustBorders();
                }
            }
        }

        [CategoryAttribute("Behavior"), Description("The width of the column border")]
        public int ColumnBorderWidth
        {
            get { return columnBorderWidth; }
            set {

                if (value != 0)
                {

                    columnBorderWidth = value;
                    adjustBorders();
                }
            }
        }

        /// <summary>
        /// New limits are applied to the lists only on the next createCells; adjustBorders here
        /// just repositions the borders from the current sizes.
        /// </summary>
        [CategoryAttribute("Behavior"), Description("The minimum of the cell width")]
        public int MinCellWidth
        {
            get { return minCellWidth; }
            set { 
                minCellWidth = value;
                adjustBorders();
            }
        }

        [CategoryAttribute("Behavior"), Description("The maximum of the cell width")]
        public int MaxCellWidth
        {
            get { return maxCellWidth; }
            set { 
                maxCellWidth = value;
                adjustBorders();
            }
        }

        [CategoryAttribute("Behavior"), Description("The minimum of the cell height")]
        public int MinCellHeight
        {
            get { return minCellHeight; }
            set {
                minCellHeight = value;
                adjustBorders();
            }
        }

        [CategoryAttribute("Behavior"), Description("The maximum of the cell height")]
        public int MaxCellHeight
        {
            get { return maxCellHeight; }
            set { 
                maxCellHeight = value;
                adjustBorders();
            }
        }

        /// <summary>
        /// The value is kept in the backColor field and the base setter is not called.
        /// </summary>
        public override Color BackColor
        {
            get{return backColor;}
            set { backColor = value; }
        }

        /// <summary>
        /// Runs only when cellsCreated is false, so OnPaint calls it cheaply and forceCreateCells
        /// makes it rebuild. The arrays are reallocated only when the list counts differ from the
        /// current array dimensions. Each width and height is clamped in place in its list, and
        /// each rectangle sits at the prefix sum of the clamped sizes.
        /// </summary>
        private void createCells()
        {
            if(!cellsCreated)
            {
                if ( panelCells == null ||  ( panelCells.GetLength(0) != ColumnsWidth.Count || panelCells.GetLength(1) != rowsHeight.Count ) )
                {
                    VisTool.Canvas[,] oldCells = this.panelCells;
                    this.panelCells = new VisTool.Canvas[this.ColumnsWidth.Count, this.RowsHeight.Count];
                    this.cells = new ColoredRectangle[ColumnsWidth.Count, rowsHeight.Count];
                    // Canvases inside both the old and new bounds are kept with their contents;
                    // the others are disposed.
                    if (oldCells != null)
                        for (int c = 0; c < oldCells.GetLength(0); c++)
                            for (int r = 0; r < oldCells.GetLength(1); r++)
                                if (c < ColumnsWidth.Count && r < RowsHeight.Count)
                                    this.panelCells[c, r] = oldCells[c, r];
                                else if (oldCells[c, r] != null)
                                    oldCells[c, r].guiInstance.Dispose();
                }
                 Rectangle rectangle;
                int left = 0, top = 0, width=0, height=0;


                // Column i is clamped before getPrev(i + 1) reads it, so every left edge sums
                // already-clamped widths. With min 10 and max 400, widths [5, 500] become [10,
                // 400], and the second column starts at x 10.
                for (int i = 0; i < ColumnsWidth.Count; i++)
                {
                    left = getPrev(i, true);
                    int cW = ColumnsWidth[i];
                    if (cW >= this.minCellWidth && cW <= this.maxCellWidth)
                        width = cW;
                    else if(cW>maxCellWidth)
                    {
                        ColumnsWidth[i] = maxCellWidth;
                        width = maxCellWidth;
                    }
                    else if (cW < minCellWidth)
                    {
                        ColumnsWidth[i] = minCellWidth;
                        width = minCellWidth;
                    }
                    // Row heights are clamped again for every column; after the first column this
                    // changes nothing.
                    for (int j = 0; j < RowsHeight.Count; j++)
                    {
                        top = getPrev(j, false);
                        int cH = RowsHeight[j];
                        if (cH >= this.minCellHeight && cH <= this.maxCellHeight)
                            height = cH;

                        else if (cH > this.maxCellHeight)
                        {
                            RowsHeight[j] = maxCellHeight;
                            height = this.maxCellHeight;
                        }
                        else if (cH < this.minCellHeight)
                        {
                            RowsHeight[j] = minCellHeight;
                            height = this.minCellHeight;
                        }
                        // After clamping, the list entry holds the height to use, so it is read
                        // back here.
                        height = RowsHeight[j];

                        rectangle = new Rectangle(left, top, width, height);
                        ColoredRectangle cr = new ColoredRectangle(rectangle, Color.White);
                        cells[i, j] = cr;


                        // Only empty slots get a new canvas, so kept canvases keep their contents.
                        // Even rows get WhiteSmoke and odd rows White, and the canvas becomes a
                        // child of this panel.
                        if (this.panelCells[i, j] == null)
                        {
                            VisTool.Canvas panel = new VisTool.Canvas(0, 0, null, null);
                            Canvas parent = (Canvas)panel.guiInstance;
                            this.panelCells[i, j] = panel;

                            if (j % 2 == 0)
                                parent.BackColor = Color.WhiteSmoke;
                            else
                                parent.BackColor = Color.White;

                            parent.Parent = this;
                            parent.BringToFront();

                        }
               
                    }

                }

                // After the loops, left/width and top/height hold the last column and row, so this
                // is the far edge plus one: widths [50, 60] and rows [30, 30] give 111 x 61.
                Width = left + width + 1;
                Height = top + height + 1;

                cellsCreated = true;
                if (this.VSplitterResizer != null)
                    this.VSplitterResizer.Height = this.height;
                if (this.VSplitterResizer != null)
                    this.HSplitterResizer.Width = this.width;

                this.adjustPanelCells();
                this.adjustBorders();
            }
            
        }

        /// <summary>
        /// While resizersAdjusted is false and a parent exists, both resizers are added to the
        /// parent and moved to index 0 of its z-order, the vertical one last so it ends up
        /// frontmost. Their Top and Left are aligned with the grid.
        /// </summary>
        private void adjustSplitterResizers()
        {
            if (!this.resizersAdjusted)
            {
                if (Parent != null)
                {
                    Parent.Controls.Add(this.VSplitterResizer);
                    Parent.Controls.Add(this.HSplitterResizer);
                    Parent.Controls.SetChildIndex(this.HSplitterResizer, 0);
                   
                    Parent.Controls.SetChildIndex(this.VSplitterResizer, 0);
                    VSplitterResizer.Top = Top;
                    HSplitterResizer.Left = Left;
                }
            }
 
        }
        /// <summary>
        /// Returns the sum of the first limit entries, which is the pixel offset of that column or
        /// row. For widths [50, 60, 70], getPrev(2, true) gives 110, and a limit equal to Count
        /// gives the total size.
        /// </summary>
        private int getPrev(int limit, bool width)
        {
            int val = 0;
            if (width)
            {
                for (int i = 0; i < limit; i++)
                    val += ColumnsWidth[i];
            }
            else
            {
                for (int i = 0; i < limit; i++)
                    val += RowsHeight[i];
            }

            return val;
        }

        /// <summary>
        /// The base method is not called, so the ControlAdded event is not raised for controls
        /// added to this panel.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            
        }

        private void onlocationChanged(object sender, EventArgs e)
        {
            panelCellsCreated = false;
        }

        /// <summary>
        /// Places each canvas inside its rectangle, inset by BorderWeight at the top and left so it
        /// clears the border before it. It needs panelCells and cells to match the list counts,
        /// which createCells provides.
        /// </summary>
        private void adjustPanelCells() 
        {
            Control panelCell = null;
            ColoredRectangle cell = null;
            for (int i = 0; i < ColumnsWidth.Count; i++)
            {
                for (int j = 0; j < RowsHeight.Count; j++)
                {

                    if(this.panelCells != null)
                        panelCell = (Canvas)panelCells[i, j].guiInstance;

                    cell = this.cells[i,j];
                    
                    if (panelCell != null && cell != null)
                    {
                        // With weight 4, a first-column rectangle at x 0 and width 50 gives a
                        // canvas from x 4 to x 49, which ends just before the next border at 50.
                        panelCell.Top = cell.Rectangle.Top+BorderWeight;
                        panelCell.Left = cell.Rectangle.Left+BorderWeight;
                        {
                            // The last row and the last column also clear the closing border. For
                            // a last column at x 50 with width 60 in a 111-wide grid, the canvas
                            // width is 60 - 7 = 53, spanning x 54..106, and the right border
                            // starts at 107.
                            if(j== RowsHeight.Count-1)
                                panelCell.Height = cell.Rectangle.Height-(BorderWeight*2-1);
                            else
                                panelCell.Height = cell.Rectangle.Height-BorderWeight;
                            if(i == ColumnsWidth.Count-1)
                                panelCell.Width= cell.Rectangle.Width -(BorderWeight*2-1);
                            else
                                panelCell.Width= cell.Rectangle.Width-BorderWeight;
                            panelCell.BringToFront();

                            // Moved to the front after every canvas so the previews stay above
                            // everything in the parent.
                            this.VSplitterResizer.BringToFront();
                            this.HSplitterResizer.BringToFront();

                        }
                    }
                }
            }
        }

        private void createPanelCell(Control control)
        {

        }
        private void createPanelCells()
        {

        }

        /// <summary>
        /// Tries to fit two adjacent heights into [minCellHeight, maxCellHeight] while keeping
        /// their sum. It returns false when both lie past the same limit. If one lies past a limit,
        /// that one is set to the limit and the other takes the rest, which must then be in range.
        /// </summary>
        private bool checkCellsHeight(int topHeight, int bottomHeight, out int newTopHeight, out int newBottomHeight)
        {
            newTopHeight = 0; newBottomHeight = 0;

            bool heightHigherMax = topHeight > maxCellHeight && bottomHeight > maxCellHeight;
            bool heightLowerMin = topHeight < minCellHeight && bottomHeight < minCellHeight;
            bool topToMax = topHeight > maxCellHeight && bottomHeight < maxCellHeight;
            bool bottomToMax = bottomHeight > maxCellHeight && topHeight < maxCellHeight;
            bool topToMin = topHeight < minCellHeight && bottomHeight > minCellHeight;
            bool bottomToMin = bottomHeight < minCellHeight && topHeight > minCellHeight;

            if (heightHigherMax || heightLowerMin)
                return false;
            else
            {
                // With min 10 and max 400, top 420 and bottom 50 give top 400 and bottom 70; top 5
                // and bottom 30 give top 10 and bottom 25. Both return true.
                if (topToMax) newTopHeight = maxCellHeight; if (topToMin) newTopHeight = minCellHeight;
                
                if (topToMax || topToMin)
                {
                    newBottomHeight = bottomHeight + topHeight - newTopHeight;
                    if (newBottomHeight >= minCellHeight && newBottomHeight <= maxCellHeight)
                        return true;
                    else
                        return false;
                }
                else
                {
                    if (bottomToMax) newBottomHeight = maxCellHeight; if (bottomToMin) newBottomHeight = minCellHeight;
                    if (bottomToMax || bottomToMin)
                    { 
                        newTopHeight = bottomHeight + topHeight - newBottomHeight;
                        if (newTopHeight >= minCellHeight && newTopHeight <= maxCellHeight)
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        // Neither height crossed a limit in the ways tested above, so both pass
                        // through unchanged.
                        newTopHeight = topHeight; newBottomHeight = bottomHeight;
                        return true;
                    }
                }
               
            }
        }

        /// <summary>
        /// Plain clamp into [minCellHeight, maxCellHeight]; checkCellWidth does the same for
        /// widths.
        /// </summary>
        private void checkCellHeight(int height, out int newHeight)
        {
            newHeight = 0;
            if (height > maxCellHeight)
                newHeight = maxCellHeight;
            else if (height < minCellHeight)
                newHeight = minCellHeight;
            else
                newHeight = height;
        }

        private void checkCellWidth(int width, out int newWidth)
        {
            newWidth = 0;
            if (width > maxCellWidth)
                newWidth = maxCellWidth;
            else if (width < minCellWidth)
                newWidth = minCellWidth;
            else
                newWidth = width;
        }

        /// <summary>
        /// Shows and places the vertical preview only; the sizes do not change until
        /// onColumnDragged. e.NewX is added to the widths as a displacement.
        /// </summary>
        private void onColumnDragging(object sender, DraggingEventArgs e)
        {
            this.ColumnDragging(sender, e);
            int rightWidth = 0;
            int leftWidth = 0;
            int newRightWidth = 0;
            int newLeftWidth = 0;
            ColumnBorder column = (ColumnBorder)sender;
            bool isVSplitterInFront = false;
            if (Parent != null)
            {
                // Index 0 or 1 counts as already in front, because the other resizer may hold the
                // top slot.
                int ind  = Parent.Controls.GetChildIndex(VSplitterResizer);
                switch (ind)
                { 
                    case 0:
                        isVSplitterInFront = true;
                        break;
                    case 1:
                        isVSplitterInFront = true;
                        break;
                }
                    
            }
            if(Parent != null && !isVSplitterInFront)
                Parent.Controls.SetChildIndex(VSplitterResizer, 0);
               
                if(!VSplitterResizer.Visible)
                    VSplitterResizer.Visible = true;
                if (column.RightColumnWidthIndex != -1)
                    rightWidth = ColumnsWidth[column.RightColumnWidthIndex];
                if (column.LeftColumnWidthIndex != -1)
                    leftWidth = ColumnsWidth[column.LeftColumnWidthIndex];



                // Left edge: the first column shrinks as the border moves right. With width 50,
                // NewX 45 and min 10, the clamp gives 10, so the preview sits 40 pixels right of
                // the border.
                if (column.Position == ColumnBorderPosition.LEFT)
                {
                    checkCellWidth(rightWidth - e.NewX, out newRightWidth);
                    VSplitterResizer.Left  = this.Left + (column.Left + (rightWidth - newRightWidth));
                }
                else if (column.Position == ColumnBorderPosition.MIDDLE)
                {
                    // The preview moves only if the pair can be redistributed; otherwise it stays
                    // on the border itself.
                    if (checkCellsWidth(leftWidth + e.NewX, rightWidth - e.NewX, out newLeftWidth, out newRightWidth))
                        VSplitterResizer.Left = this.Left + (column.Left + (rightWidth - newRightWidth));
                    else
                        VSplitterResizer.Left = this.Left + column.Left;

                }
                else if (column.Position == ColumnBorderPosition.RIGHT)
                {
                    // Right edge: the last column grows by NewX, clamped. Width 100 with NewX 30
                    // and max 400 puts the preview 30 pixels right of the border.
                    checkCellWidth(leftWidth + e.NewX, out newLeftWidth);
                    VSplitterResizer.Left = this.Left + (column.Left - (leftWidth - newLeftWidth));
                }

            
        }

        /// <summary>
        /// Clearing the flag makes createCells reallocate, clamp and rebuild even when it has
        /// already run; every size change goes through this.
        /// </summary>
        private void forceCreateCells()
        {
            
            this.cellsCreated=false;
            this.createCells();
        }
        /// <summary>
        /// Width counterpart of checkCellsHeight. With max 400, left 420 and right 20 give left 400
        /// and right 40, and the sum of 440 is kept.
        /// </summary>
        private bool checkCellsWidth(int leftWidth, int rightWidth, out int newLeftWidth, out int newRightWidth)
        {
            newLeftWidth = 0; newRightWidth = 0;

            bool widthHigherMax = rightWidth > maxCellWidth && leftWidth > maxCellWidth;
            bool widthLowerMin = rightWidth < minCellWidth && leftWidth < minCellWidth;
            bool leftToMax = leftWidth > maxCellWidth && rightWidth < maxCellWidth;
            bool rightToMax = rightWidth > maxCellWidth && leftWidth < maxCellWidth;

            bool rightToMin = rightWidth < minCellWidth && leftWidth > minCellWidth;
            bool leftToMin = leftWidth < minCellWidth && rightWidth > minCellWidth;
            if (widthHigherMax || widthLowerMin)
                return false;
            else
            {
                if(leftToMax) newLeftWidth = maxCellWidth; if(leftToMin) newLeftWidth =minCellWidth;
                if (leftToMin || leftToMax)
                {
                    newRightWidth = leftWidth + rightWidth - newLeftWidth;
                    if (newRightWidth <= maxCellWidth && newRightWidth >= minCellWidth)
                        return true;
                    else
                        return false;
                }
                else
                {
                    if(rightToMax) newRightWidth = maxCellWidth; if(rightToMin) newRightWidth = minCellWidth;
                    if (rightToMin || rightToMax)
                    {
                        newLeftWidth = leftWidth + rightWidth - newRightWidth;
                        if (newLeftWidth <= maxCellWidth && newLeftWidth >= minCellWidth)
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        newLeftWidth = leftWidth; newRightWidth = rightWidth;
                        return true;
                    }
                }
               
            }
        }

        /// <summary>
        /// Hides the preview and applies the drag to the list entries next to the border, then
        /// rebuilds. Each write is skipped when controlInstance reports that index as not
        /// assignable.
        /// </summary>
        private void onColumnDragged(object sender, DraggingEventArgs e)
        {
            ColumnBorder column = (ColumnBorder)sender;
            int rightW = 0;
            int leftW = 0;
            int difference = e.NewX - e.OldX;
            int visibilePoint = 0;
            int newRightW = 0;
            VSplitterResizer.Visible = false;

            if (column.RightColumnWidthIndex != -1)
                rightW = ColumnsWidth[column.RightColumnWidthIndex];
            if (column.LeftColumnWidthIndex != -1)
                leftW = ColumnsWidth[column.LeftColumnWidthIndex];

            // The right edge is captured before the rebuild so that, when the first column changes
            // width, Left moves to the old Right minus the new width and the right side stays put.
            // For example, Right 300 with the grid shrunk by 20 moves Left 20 pixels right.
            if (column.Position == ColumnBorderPosition.LEFT)
            {
                visibilePoint = this.Right;
                if (controlInstance != null)
                {
                    if (controlInstance.IsArrayAssignable("ColumnsWidth", column.RightColumnWidthIndex))
                        ColumnsWidth[column.RightColumnWidthIndex] = rightW - difference;
                }
                else
                     ColumnsWidth[column.RightColumnWidthIndex] = rightW - difference;
                // createCells clamps the written width, so comparing with the old width tells
                // whether the grid actually changed.
                this.forceCreateCells();
                newRightW = ColumnsWidth[column.RightColumnWidthIndex];
                if (newRightW != rightW)
                {
                    adjustPanelCells();
                    adjustBorders();
                    if (controlInstance != null)
                    {
                        if (controlInstance.IsAssignable("Left"))
                            Left = visibilePoint - width;
                    }
                    else
                        Left = visibilePoint - width;
                    
                }
                this.Invalidate();
            }
            else if (column.Position == ColumnBorderPosition.MIDDLE)
            {
                // These flags use the widths before the drag; a pair pinned at the same limit on
                // both sides blocks any change.
                bool rightHigherMax = rightW >= maxCellWidth && !(leftW < maxCellWidth);
                bool rightLowerMin = rightW <= minCellWidth && !(leftW > minCellWidth);
                bool rightToMax = rightW >= maxCellWidth && leftW < maxCellWidth;
                bool leftToMax = leftW >= maxCellWidth && rightW < maxCellWidth;
                bool rightToMin = rightW <= minCellWidth && leftW > minCellWidth;
                bool leftToMin = leftW <= minCellWidth && rightW > minCellWidth;
                bool adjust = false;
                int rightAfter = rightW - difference;
                int leftAfter = leftW + difference;
                int newLeftW=0; newRightW = 0;
                if (!rightHigherMax && !rightLowerMin)
                {
                    // Dragging right grows the left column and shrinks the right one, so it is
                    // refused when the left is already at max or the right at min; dragging left
                    // mirrors this. A difference of zero changes nothing. For example, 100 and 100
                    // with +30 become 130 and 70.
                    if (difference > 0)
                    {
                        if (!leftToMax && !rightToMin)
                        {
                            if (checkCellsWidth(leftAfter, rightAfter, out newLeftW, out newRightW))
                                adjust = true;
                        }
                    }
                    else if (difference < 0)
                    {
                        if (!rightToMax && !leftToMin)
                        {
                            if (checkCellsWidth(leftAfter, rightAfter, out newLeftW, out newRightW))
                                adjust = true;
                        }
                    }
                }
                if (adjust)
                {
                    if (controlInstance != null)
                    {
                        if (controlInstance.IsArrayAssignable("ColumnsWidth", column.RightColumnWidthIndex))
                            ColumnsWidth[column.RightColumnWidthIndex] = newRightW;

                        if (controlInstance.IsArrayAssignable("ColumnsWidth", column.LeftColumnWidthIndex))
                            ColumnsWidth[column.LeftColumnWidthIndex] = newLeftW;
                    }
                    else
                    {
                        ColumnsWidth[column.RightColumnWidthIndex] = newRightW;
                        ColumnsWidth[column.LeftColumnWidthIndex] = newLeftW;
                    }
                    forceCreateCells();
                    adjustPanelCells();adjustBorders();
                }

            }
            else if (column.Position == ColumnBorderPosition.RIGHT)
            {
                // Right edge: the last column changes by the drag difference and is then clamped
                // by the rebuild; the borders are re-laid only if its width changed.
                if (controlInstance != null)
                {
                    if (controlInstance.IsArrayAssignable("ColumnsWidth", column.LeftColumnWidthIndex))
                        ColumnsWidth[column.LeftColumnWidthIndex] = leftW + difference;
                }
                else
                   ColumnsWidth[column.LeftColumnWidthIndex] = leftW + difference;
               forceCreateCells();
               int newLeftW = ColumnsWidth[column.LeftColumnWidthIndex];
                if (newLeftW != leftW)
                {
                    adjustPanelCells();
                    adjustBorders();
                }


            }
            // Raised after every release, whether or not any size changed.
            this.ColumnDragged(sender, e);
        }

        /// <summary>
        /// Row counterpart of onColumnDragging: it raises RowDragging, brings the horizontal
        /// preview to the front and places it in parent coordinates where the border would land.
        /// </summary>
        private void onRowDragging(object sender, DraggingEventArgs e)
        {
            this.RowDragging(sender, e);

            int topHeight = 0;
            int bottomHeight = 0;
            int newTopHeight = 0;
            int newBottomHeight = 0;
            RowBorder row = (RowBorder)sender;

            if (row.TopRowHeightIndex != -1)
                topHeight = RowsHeight[row.TopRowHeightIndex];
            if (row.BottomRowHeightIndex != -1)
                bottomHeight = RowsHeight[row.BottomRowHeightIndex];

            int ind = 0;
            bool isHSplitterInFront = false;
            if (Parent != null)
            {
                ind = Parent.Controls.GetChildIndex(HSplitterResizer);
                switch (ind)
                {
                    case 0:
                        isHSplitterInFront = true;
                        break;
                    case 1:
                        isHSplitterInFront = true;
                        break;
                }
            }

                if (Parent != null && !isHSplitterInFront)
                    Parent.Controls.SetChildIndex(HSplitterResizer, 0);
                if (!HSplitterResizer.Visible)
                    HSplitterResizer.Visible = true;

                // Top edge: the first row shrinks by NewY, clamped, and the preview drops by the
                // lost height.
                if (row.Position == RowBorderPosition.TOP)
                {
                    checkCellHeight(bottomHeight - e.NewY, out newBottomHeight);
                    HSplitterResizer.Top = this.Top + (row.Top + (bottomHeight - newBottomHeight));
                }
                else if (row.Position == RowBorderPosition.MIDDLE)
                {
                    // If the pair cannot be redistributed, the preview keeps its last position.
                    if (checkCellsHeight(topHeight + e.NewY, bottomHeight - e.NewY, out newTopHeight, out newBottomHeight))
                        HSplitterResizer.Top = this.Top + (row.Top + (bottomHeight - newBottomHeight));
                }
                else if (row.Position == RowBorderPosition.BOTTOM)
                {
                    // Bottom edge: the last row grows by NewY, clamped, and the preview moves by
                    // the gained height.
                    checkCellHeight(topHeight + e.NewY, out newTopHeight);
                    HSplitterResizer.Top = this.Top + (row.Top + (newTopHeight - topHeight));
                }
            
        }

        /// <summary>
        /// Applies a row-border drag to RowsHeight, then rebuilds cells and borders and refreshes
        /// the row positions stored in the column borders.
        /// </summary>
        private void onRowDragged(object sender, DraggingEventArgs e)
        {
            HSplitterResizer.Visible = false;
            int topHeight = 0;
            int bottomHeight = 0;
            int newTopHeight = 0;
            int newBottomHeight = 0;
            // The bottom edge is captured before any change, so a top-border drag keeps it fixed
            // by setting Top to old Bottom minus the new height.
            int visibilePoint = this.Bottom;
            RowBorder row = (RowBorder)sender;

            if (row.TopRowHeightIndex != -1)
                topHeight = RowsHeight[row.TopRowHeightIndex];
            if (row.BottomRowHeightIndex != -1)
                bottomHeight = RowsHeight[row.BottomRowHeightIndex];



            if (row.Position == RowBorderPosition.TOP)
            {
                checkCellHeight(bottomHeight - e.NewY, out newBottomHeight);
                
                if (controlInstance != null)
                {
                    if (controlInstance.IsArrayAssignable("RowsHeight", row.BottomRowHeightIndex))
                        RowsHeight[row.BottomRowHeightIndex] = newBottomHeight;
                }
                else
                    RowsHeight[row.BottomRowHeightIndex] = newBottomHeight;
                    // Unlike the column case, the rebuild and the Top move happen even when the
                    // clamped height equals the old one.
                    forceCreateCells();
                    adjustPanelCells();
                   
                    if (controlInstance!=null)
                    {
                        if (controlInstance.IsAssignable("Top"))
                            Top = visibilePoint - height;
                    }
                    else
                        Top = visibilePoint - height;
                    adjustBorders();
                    adjustBordersIntersectionPoints();
            }
            else if (row.Position == RowBorderPosition.MIDDLE)
            {
                // Both heights are written only when checkCellsHeight accepts the pair; otherwise
                // the drag is dropped.
                if (checkCellsHeight(topHeight + e.NewY, bottomHeight - e.NewY, out newTopHeight, out newBottomHeight))
                {
                    if (controlInstance != null)
                    {
                        if (controlInstance.IsArrayAssignable("RowsHeight", row.BottomRowHeightIndex))
                            RowsHeight[row.BottomRowHeightIndex] = newBottomHeight;
                        if (controlInstance.IsArrayAssignable("RowsHeight", row.TopRowHeightIndex))
                            RowsHeight[row.TopRowHeightIndex] = newTopHeight;
                    }
                    else
                    {
                        RowsHeight[row.BottomRowHeightIndex] = newBottomHeight;
                        RowsHeight[row.TopRowHeightIndex] = newTopHeight;
                    }
                    forceCreateCells();
                    adjustPanelCells();
                    adjustBorders();
                    adjustBordersIntersectionPoints();
                }
            }
            else if (row.Position == RowBorderPosition.BOTTOM)
            {
                // Bottom edge: the last row becomes its height plus NewY, clamped before it is
                // written.
                checkCellHeight(topHeight + e.NewY, out newTopHeight);
                if (controlInstance != null)
                {
                    if (controlInstance.IsArrayAssignable("RowsHeight", row.TopRowHeightIndex))
                        RowsHeight[row.TopRowHeightIndex] = newTopHeight;
                }
                else
                    RowsHeight[row.TopRowHeightIndex] = newTopHeight;

                forceCreateCells();
                adjustPanelCells();
                adjustBorders();
                adjustBordersIntersectionPoints();
            }

            this.RowDragged(sender, e);
        }
        /// <summary>
        /// Gives every column border the current Y of each row border, so they follow row changes.
        /// </summary>
        private void adjustBordersIntersectionPoints()
        {
            foreach (ColumnBorder column in this.columnBorders)
            {
                for (int i = 0; i < rowBorders.Count; i++)
                {
                    // The list is replaced at the first row border, so the points are rebuilt
                    // rather than appended; with no row borders the old list stays.
                    if(i == 0)
                        column.IntersectionHPoints = new List<int>();
                    column.IntersectionHPoints.Add(rowBorders[i].Location.Y);
                }
                column.Invalidate();

            }
            this.Invalidate();
        }
        /// <summary>
        /// Runs only once the borders exist. Assumes rowBorders has RowsHeight.Count + 1 entries
        /// and columnBorders has ColumnsWidth.Count + 1. If the counts change after the borders are
        /// created, the borders are rebuilt first.
        /// </summary>
        private void adjustBorders()
        {
            if (this.bordersCreated && (rowBorders.Count != RowsHeight.Count + 1 || columnBorders.Count != ColumnsWidth.Count + 1))
            {
                foreach (RowBorder r in rowBorders)
                    r.Dispose();
                foreach (ColumnBorder c in columnBorders)
                    c.Dispose();
                rowBorders.Clear();
                columnBorders.Clear();
                this.bordersCreated = false;
                this.createBorders();
                return;
            }
            if (this.bordersCreated)
            {
                for (int i = 0; i <= RowsHeight.Count; i++)
                {
                    RowBorder row = this.rowBorders[i];
                    // The closing border is shifted up by its current height minus one, measured
                    // before it is reset to BorderWeight below, so it ends on the grid's last
                    // pixel: rows [30, 30] with weight 4 put it at y 57..60.
                    if (i != RowsHeight.Count)
                        row.Location = new Point(0, getPrev(i, false));
                    else
                        row.Location = new Point(0, getPrev(i, false) - row.Height + 1);
                    row.Height = this.BorderWeight;
                    row.Width = width;

                }
                // Columns mirror the rows: each border spans the full cached height and the
                // closing one sits at total - weight + 1.
                for (int j = 0; j <= ColumnsWidth.Count; j++)
                {
                    ColumnBorder column = this.columnBorders[j];
                    if (j != ColumnsWidth.Count)
                        column.Location = new Point(getPrev(j, true), 0);
                    else
                        column.Location = new Point(getPrev(j, true) - column.Width + 1, 0);
                    column.Width = this.BorderWeight;
                    column.Height = height;
                }
            }
        }

        /// <summary>
        /// Builds one more border than there are rows or columns, wires their drag events to this
        /// panel, and then sizes the grid through adjustWidth/adjustHeight, which also re-lay the
        /// borders.
        /// </summary>
        private void createBorders()
        {
            if (!this.bordersCreated)
            {
                // The previews are 6 pixels thick across the drag direction; their length comes
                // from createCells.
                if(VSplitterResizer != null)
                    VSplitterResizer.Width = 6;
                if(HSplitterResizer != null)
                    HSplitterResizer.Height = 6;
                if (rowBorders == null)
                    this.rowBorders = new List<RowBorder>();
               if(columnBorders == null)
                   this.columnBorders = new List<ColumnBorder>();
 
                RowBorder row;
                for (int i = 0; i <= RowsHeight.Count; i++)
                {
                    row = new RowBorder();
                    row.BackColor = this.BorderBackColor;
                    row.BorderColor = this.BorderBorderColor;
                    row.Width = width;
                    row.Height = this.BorderWeight;
                    row.Dragging += onRowDragging;
                    row.Dragged += onRowDragged;

                    if (i != RowsHeight.Count)
                        row.Location = new Point(0, getPrev(i, false));
                    else
                        row.Location = new Point(0, getPrev(i, false) - row.Height + 1);

                    // Border i links to the row above (i - 1) and below (i), with -1 where there
                    // is none. Three rows give TOP (-1, 0), MIDDLE (0, 1), MIDDLE (1, 2) and
                    // BOTTOM (2, -1).
                    if (i != 0)
                        row.TopRowHeightIndex = i - 1;
                    else
                        row.TopRowHeightIndex = -1;

                    if (i != RowsHeight.Count)
                        row.BottomRowHeightIndex = i;
                    else
                        row.BottomRowHeightIndex = -1;


               

                    // The position decides how a drag is interpreted: TOP and BOTTOM change one
                    // row, MIDDLE moves height between two rows.
                    if (i  == 0)
                        row.Position = RowBorderPosition.TOP;
                    else if(i == RowsHeight.Count)
                        row.Position = RowBorderPosition.BOTTOM;
                    else
                        row.Position = RowBorderPosition.MIDDLE;

                    rowBorders.Add(row);
                    Controls.Add(row);
                    row.BringToFront();

                }

                // Column borders are created after all row borders, so each can copy every row
                // border's Y as an intersection point.
                for (int j = 0; j <= ColumnsWidth.Count; j++)
                {
                    ColumnBorder column = new ColumnBorder();
                    column.BackColor = this.BorderBackColor;
                    column.BorderColor = this.BorderBackColor;
                    column.Height = height;
                    column.Width = this.BorderWeight;
                    column.RowBorderHeight = columnBorderWidth;
                    column.Dragging += onColumnDragging;
                    column.Dragged += onColumnDragged;
                    if (j != ColumnsWidth.Count)
                        column.Location = new Point(getPrev(j, true), 0);
                    else
                        column.Location = new Point(getPrev(j, true)-column.Width+1, 0);

               
                    if (j == 0)
                        column.Position = ColumnBorderPosition.LEFT;
                    else if (j == ColumnsWidth.Count)
                        column.Position = ColumnBorderPosition.RIGHT;
                    else
                        column.Position = ColumnBorderPosition.MIDDLE;

                    foreach (RowBorder rw in rowBorders)
                    {
                        column.IntersectionHPoints.Add(rw.Location.Y);
                    }

                    // Same linking as the rows: RightColumnWidthIndex j and LeftColumnWidthIndex j
                    // - 1, or -1 at the edges.
                    if (j != ColumnsWidth.Count)
                        column.RightColumnWidthIndex = j;
                    else
                        column.RightColumnWidthIndex = -1;

                    if (j != 0)
                        column.LeftColumnWidthIndex = j - 1;
                    else
                        column.LeftColumnWidthIndex = -1;

                    columnBorders.Add(column);
                    Controls.Add(column);
                    column.BringToFront();
                }
                // Set before adjustWidth/adjustHeight, because adjustBorders does nothing while
                // the flag is false.
                this.bordersCreated = true;
                this.adjustWidth();
                this.adjustHeight();
            }

        }

        /// <summary>
        /// Painting doubles as layout: every paint runs the builders, which do nothing once built,
        /// and then repositions canvases and borders before drawing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
      

            SolidBrush brushRect = new SolidBrush(Color.DarkGray);
            SolidBrush brushRect2 = new SolidBrush(Color.WhiteSmoke);
            Pen pen = new Pen(brushRect);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            // createCells must run before the fill loop, because it allocates the cells array the
            // loop reads.
            this.adjustSplitterResizers();
            this.createCells(); 
         
            this.createPanelCells();
            this.createBorders();
            this.adjustPanelCells();
            this.adjustBorders();

            ColoredRectangle cRect = null;
            // Each rectangle is filled with its own BackColor (White as created) and outlined with
            // a dotted dark gray pen.
            for (int i = this.cells.GetLowerBound(0); i <= this.cells.GetUpperBound(0); i++)
            {
                for (int j = this.cells.GetLowerBound(1); j <= this.cells.GetUpperBound(1); j++)
                {
                    cRect = this.cells[i, j];
                    brushRect2.Color = cRect.BackColor;
                    g.FillRectangle(brushRect2, cRect.Rectangle);
                    g.DrawRectangle(pen, cRect.Rectangle);
                }
            }

            // The brushes and pen are created on every paint and disposed here before the base
            // paint runs.
            pen.Dispose();
            brushRect.Dispose();
            brushRect2.Dispose();
            base.OnPaint(e);
        }
    }
}
