/*
 * Shows a grid of Canvas cells laid out from the ColumnWidths and RowHeights lists, with each cell
 * offset by border bands BorderWeight pixels thick, and lets the user resize a row or column by
 * dragging a border. Mouse input on the grid, or on a cell after translation into grid
 * coordinates, arms a drag on press, moves a Resizer line placed in the parent control while held,
 * and on release writes the new size into the backing list and lays the cells out again. Rebuild
 * work is gated by three flags: cellsCreated for the cell array, panelAdjusted for positions and
 * sizes, and scrollsSynchornized for scroll links. Setters clear these flags, and OnPaint runs the
 * steps in that order. Scroll bars are shared: each row's cell in the VColumnScroll column carries
 * that row's vertical bar, each column's cell in the HRowScroll row carries that column's
 * horizontal bar, and the other cells are linked to them.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using VisTool;

#endregion

namespace DataLayer.interaction
{
    /// <summary>
    /// Cells are indexed column first throughout: panelCells[column, row], Cell(Column, Row) and
    /// the Cell values stored in the Cells map all take the column index before the row index.
    /// </summary>
    public class PGrid : Panel
    {
        private List<ColumnBorder> columnBorders;
        /// <summary>
        /// Cached sizes returned by the hiding Width and Height properties. They change only
        /// through those setters and adjustHeightValue, so they can differ from base.Width and
        /// base.Height if the control is resized some other way.
        /// </summary>
        private int height;
        private List<RowBorder> rowBorders;
        private int width;
		/// <summary>
		/// Bounds for every column width and row height. createCells clamps the lists into them,
		/// and the drag code enforces the minimum while moving and on release.
		/// </summary>
		private int minCellWidth;
		private int maxCellWidth;
		private int minCellHeight;
		private int maxCellHeight;

        private ColoredRectangle[,] cells;
        /// <summary>
        /// One Canvas per cell, indexed [column, row]. createCells reallocates the array when the
        /// list counts change and carries over the canvases that still fit.
        /// </summary>
        private Canvas[,] panelCells;
        private bool panelCellsCreated;

        /// <summary>
        /// Maps each cell's inner panel to its column and row; it is cleared and refilled on every
        /// rebuild.
        /// </summary>
        public Dictionary<DoubleBufferedPanel, Cell> Cells = new Dictionary<DoubleBufferedPanel, Cell>();

        public event EventHandler RowDragged;
        public event EventHandler RowDragging;
        public event EventHandler ColumnDragged;
        public event EventHandler ColumnDragging;


        private bool bordersCreated;
        private bool bordersAdjusted;
        /// <summary>
        /// False means the next createCells call must rebuild. The ColumnWidths and RowHeights
        /// setters and forceCreateCells clear it.
        /// </summary>
        private bool cellsCreated;
        private bool resizersAdjusted;
        /// <summary>
        /// False means adjustPanelCells must reposition and resize every cell. BorderWeight, the
        /// scroll pivots, a finished drag and a rebuild all clear it.
        /// </summary>
        private bool panelAdjusted = false;

        /// <summary>
        /// Reads and writes the overridden BackColor, which keeps its value in the backColor field.
        /// </summary>
        public Color BorderColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        #region Properties

        /// <summary>
        /// Hides Control.Width so the last assigned value is also cached in width; the getter
        /// returns that cache, not base.Width.
        /// </summary>
        public new int Width
        {
            get { return width; }
            set
            {
                base.Width = value;
                width = value;
            }
        }

        public new int Height
        {
            get { return height; }
            set
            {
                base.Height = value;
                height = value;
            }
        }


        [VisPropAtt(
            VisPropAtt.PropertyType.ListNum,
            "",
            Exposed = true,
            ShowInitially = true,
            Tooltip = "The list of rows' height",
            Explanation = "The list of rows' height"
            )]
        public List<int> RowHeights
        {
            // Returns a fresh copy on every read, so editing the returned list changes nothing. A
            // new list must be assigned back to take effect.
            get { return listCopy(rowsHeight); }
            set
            {
                // Null and content-equal lists are ignored, so assigning the same values does not
                // force a rebuild. The list object itself is stored, not copied, so later clamping
                // in createCells and drags in MouseUp write into the caller's list.
                if (!(value == null || compareLists(value, rowsHeight)))
                {
                    rowsHeight = value;
                    cellsCreated = false;
                }
            }
        }

        public int BorderWeight
        {
            get { return borderWeight; }
            set
            {
                // A change shifts every cell, so both the layout and the scroll links are marked
                // stale. The work happens on the next adjustPanelCells call, normally from
                // OnPaint.
                if (value != borderWeight)
                {
                    borderWeight = value;
                    panelAdjusted = false;
                    scrollsSynchornized = false;
                    
                }
            }
        }


        #endregion

        #region task - cell dragging and resizing

        #region event handling

        private void ColumnDraggingM(object sender, EventArgs e)
        {
        }

        private void RowDraggingM(object sender, EventArgs e)
        {
        }

        private void ColumnDraggedM(object sender, EventArgs e)
        {
        }

        private void RowDraggedM(object sender, EventArgs e)
        {
        }

        #endregion

        #region mouse tracking

        /// <summary>
        /// Events on the grid surface already use grid coordinates, so they go straight to the
        /// shared MouseDown/MouseUp logic that cell events reach only after translation.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            MouseUp(e);
        }

        /// <summary>
        /// Compares element by element in order. Two null lists count as equal, and lists of
        /// different counts are unequal. The setters always pass a non-null first list.
        /// </summary>
        private bool compareLists(List<int> list1, List<int> list2)
        {
            if ((list1 == null && list2 != null) || (list2 != null && list2 == null)) return false;
            if (list1 == null && list2 == null) return true;

            if (list1 != null && list2 != null && list1.Count != list2.Count) return false;

            if (list1 != null && list2 != null && list1.Count == list2.Count)
            {
                for (int i = 0; i < list1.Count; i++)
                {
                    if (list1[i] != list2[i]) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Predicts whether dragging this row border to y would shrink the affected row to
        /// MinCellHeight or less. Border 0 is the top edge, so moving down shrinks row 0. Example:
        /// RowHeights[0]=50, oldY=3, y=45 gives 50+3-45=8, which is at most 10, so it returns true.
        /// For border k&gt;0, row k-1 lies above and moving up shrinks it. Example: height 40,
        /// oldY=100, y=65 gives 5, so it returns true.
        /// </summary>
        private bool checkMinHeight(int y, int border)
        {
            if (border == 0)
            {
                if (oldY - y + RowHeights[0] <= MinCellHeight) return true;
            }
            else
            {
                if (y - oldY + RowHeights[border - 1] <= MinCellHeight) return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as checkMinHeight for column borders: border 0 is the left edge, and border
        /// k&gt;0 shrinks column k-1 when moved left.
        /// </summary>
        private bool checkMinWidth(int x, int border)
        {
            if (border == 0)
            {
                if (oldX - x + ColumnWidths[0] <= MinCellWidth) return true;
            }
            else
            {
                if (x - oldX + ColumnWidths[border - 1] <= MinCellWidth) return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the split cursor for the point first, then advances any armed drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            CheckMouseMove(e.X, e.Y);

            MouseMove(e);
        }

        /// <summary>
        /// Records the press point in grid coordinates as the reference for the deltas in MouseMove
        /// and MouseUp. If the point is on no border band, checkBorder leaves border 0 and row
        /// false, so column border 0 is what gets armed.
        /// </summary>
        private void MouseDown(MouseEventArgs e)
        {
            var border = 0;
            bool row = false;

            oldX = e.X;
            oldY = e.Y;

            checkBorder(out border, out row, oldX, oldY);

            // A press while a drag is already armed or running is ignored, so the first border
            // chosen holds until MouseUp clears the state.
            if (!dragging && !readyToDrag)
            {
                readyToDrag = true;

                // Exactly one index is set and the other becomes -1. MouseMove and MouseUp branch
                // on whichever is non-negative.
                if (row)
                {
                    rowDragging = border;
                    colDragging = -1;
                }
                else
                {
                    colDragging = border;
                    rowDragging = -1;
                }
                
            }
        }
        /// <summary>
        /// Clears any drag state, makes sure the cell array matches the current lists, then
        /// repaints every cell's inner panel before the grid itself.
        /// </summary>
        public override void Refresh()
        {
            readyToDrag = false;
            colDragging = -1;
            rowDragging = -1;
            dragging = false;
            DoubleBufferedPanel panel = null;
            // createCells rebuilds panelCells first if the list sizes changed.
            createCells();
            for (int col = 0; col < ColumnWidths.Count; col++)
            {
                for (int row = 0; row < RowHeights.Count; row++)
                {
                    panel = panelCells[col, row].GuiInstance as DoubleBufferedPanel;
                    panel.Refresh();
                }
            }
            base.Refresh();
        }
        /// <summary>
        /// Does nothing until a press has armed a drag. The resizer lines live in the parent, so
        /// every position given to them is the grid's Top or Left plus a grid-relative offset.
        /// </summary>
        private void MouseMove(MouseEventArgs e)
        {
            int splitterTop = 0;
            int splitterLeft = 0;
			
			// hoding the mouse and moving
            if (readyToDrag)
            {
                // The first move after an armed press turns it into a drag. Without any move,
                // MouseUp changes nothing.
                dragging = true;

                
                if (rowDragging >= 0)
                {
                   
                    // check if the new shapehight will be bigger than min
                    // if the minheight is 15, we can't move the mouse from the current position to the
                    // drag postion, since the difference between them is only 5
					if (checkMinHeight(e.Y, rowDragging))
					{
						// When the limit would be crossed, the line is pinned where the affected
						// row would be exactly MinCellHeight high instead of following the
						// pointer.
						if (rowDragging == 0)
						{
						// Top edge case. Example: Top 20, borderWeight 3, RowHeights[0]=50,
						// minCellHeight 10, line height 2 gives 20+3+50-10-2=61.
						finalY = splitterTop = Top + borderWeight + RowHeights[0] - minCellHeight - HSplitterResizer.Height;
						}
						else
						{
                        // Places the line one border width below the point where row k-1 would end
                        // at minimum height. Example: Top 0, borderWeight 3, k=2, rows [50,40],
                        // minimum 10 gives 9+10+50=69, and row 1 starts at 56.
                        finalY = splitterTop = Top + borderWeight*(rowDragging + 1) + minCellHeight + getPrev(rowDragging - 1, false);
						}
					}
					else
					{
						// Otherwise the line follows the pointer, and Top converts the
						// grid-relative y into the parent coordinates the resizer uses.
						finalY = e.Y;
						splitterTop = Top + finalY;
					}
					//set the position and visibility of HSplitterResizer to move with the mouse
					HSplitterResizer.Visible = true;
					// Brought to the front each move so the line draws above the grid and any
					// sibling controls.
					HSplitterResizer.BringToFront();
					HSplitterResizer.Top = splitterTop;
					VSplitterResizer.Visible = false;

					dragging = true;
                }
                else if (colDragging >= 0)
                {
					// as in row case

					if (checkMinWidth(e.X, colDragging))
					{
						// Column version of the pinning above: the left edge is measured from
						// Left, and border k>0 is placed after column k-1 at minimum width.
						if (colDragging == 0)
						{
						finalX = splitterLeft = Left + borderWeight + ColumnWidths[0] - minCellWidth - VSplitterResizer.Width;
						}
						else
						{
                        finalX = splitterLeft = Left + borderWeight*(colDragging + 1) + minCellWidth + getPrev(colDragging - 1, true);
						}
					}
					else
					{
						finalX = e.X;
						splitterLeft = finalX + Left;
					}
					VSplitterResizer.Visible = true;
                    VSplitterResizer.BringToFront();
                    VSplitterResizer.Left = splitterLeft;
					HSplitterResizer.Visible = false;

					dragging = true;
                }
                else
                {
                    // Armed with neither index set, as after a press inside a cell away from its
                    // edges: no line is shown, and no drag starts.
                    HSplitterResizer.Visible = false;
                    VSplitterResizer.Visible = false;

                    dragging = false;
                }
            }
        }

        /// <summary>
        /// Hides both lines, then turns the pointer's total travel since the press into a new size.
        /// Only the minimum is enforced here; the maximum is applied by createCells on its next
        /// rebuild.
        /// </summary>
        private void MouseUp(MouseEventArgs e)
        {
            HSplitterResizer.Visible = false;
            VSplitterResizer.Visible = false;

            bool changed = false;

            int dif = 0;
            int dify = 0;

			//if dragging to be resized
            if (dragging)
            {
				//depending on height or width
                if (rowDragging >= 0)
                {
                    if (rowDragging == 0)
                    {
                        // Moving the top edge down shrinks row 0. Example: height 50, oldY 2,
                        // release at y 22 gives 30.
                        dif = RowHeights[0] + oldY - e.Y;
						
						if (dif < minCellHeight) dif = minCellHeight;

                        if (RowHeights[0] != dif)
                        {
                            changed = true;
                            // Row 0 shrinks from its top, so the grid itself moves down by the
                            // release y to keep the lower rows in place.
                            Top = e.Y + Top;
                            rowsHeight[0] = dif;
                        }
                    }
                    else
                    {
						// calculate the amount of movement from current position to new position
                        dif = RowHeights[rowDragging - 1] + e.Y - oldY;
						 
						 // retain minimum height
						if (dif < minCellHeight) dif = minCellHeight;

                        // Writes go to the backing list directly rather than through the
                        // RowHeights setter, so cellsCreated stays set and only the layout is
                        // redone below.
                        if (RowHeights[rowDragging - 1] != dif)
                        {
                            changed = true;
                            rowsHeight[rowDragging - 1] = dif;
                        }
                    }

                   
                }
                else if (colDragging >= 0)
                {
                    // as above
					if (colDragging == 0)
                    {
                        // Column version: moving the left edge right by the pointer delta narrows
                        // column 0, and the grid's Left shifts by the release x.
                        dif = ColumnWidths[0] + oldX - e.X;

						if (dif < minCellWidth) dif = minCellWidth;

						if (ColumnWidths[0] != dif)
                        {
                            changed = true;
                            Left = e.X + Left;
                            columnsWidth[0] = dif;
                        }
                    }
                    else
                    {
						// calculate the amount of movement from current position to new position
                        dif = ColumnWidths[colDragging - 1] + e.X - oldX;

						if (dif < minCellWidth) dif = minCellWidth;

						if (ColumnWidths[colDragging - 1] != dif)
						{
							changed = true;
							columnsWidth[colDragging - 1] = dif;
						}
					}

                   
                }
            }

            // Drag state is cleared on every release, whether or not a size changed.
            colDragging = -1;
            rowDragging = -1;
            dragging = false;
            readyToDrag = false;

            // Re-lays out immediately instead of waiting for a paint, so the cells move as soon as
            // the mouse is released.
            if (changed)
            {
                panelAdjusted = false;
                scrollsSynchornized = false;
                adjustPanelCells();
            }
        }


        /// <summary>
        /// finds the border of the rows or the columns that lies near the given distance
        /// </summary>
        /// <param name="row">whether the rows or the columns are checked</param>
        /// <param name="distance">the distance to be checked</param>
        /// <param name="height">the height of the cell</param>
        /// <param name="width">the width of the cell</param>
        /// <returns>the index of the found border</returns>
        private int checkBorder(bool row, int distance, int height, int width)
        {
            // Walks the cell starts along one axis; for row i the start is BorderWeight*(i+1) plus
            // the sizes of rows 0..i-1. A hit in the first limitDistance pixels of a start returns
            // border i. A hit in the last limitDistance pixels of a cell of the given size,
            // measured from that start, returns i+1. No hit returns 0.
            int borderResult = 0;
            int tmpTop = 0, tmpLeft = 0;
            int tmpBottom = 0, tmpRight = 0;
            int widthFrame = 0;
            // With the constructor's BorderWeight of 3, the grab zone is 1 pixel. At 4 or more it
            // is empty or negative, and nothing matches.
            int limitDistance = 4 - BorderWeight;

            if (row)
            {
                for (int i = 0; i <= RowHeights.Count; i++)
                {
                    // The conditional sum equals getPrev(i, false). Example: BorderWeight 3, rows
                    // [50,40] gives starts 3, 56 and 99 for i = 0, 1, 2.
                    tmpTop = BorderWeight*(i + 1) + (i == 0 ? 0 : RowHeights[i - 1] + getPrev(i - 1, false));

                    if (distance >= tmpTop && distance <= tmpTop + limitDistance)
                    {
                        row = true;
                        borderResult = i;
                        break;
                    }
                    // The size passed in is the pressed cell's own height, used for every i, so
                    // this test matches the bottom edge of that cell.
                    if (distance >= tmpTop + height - limitDistance && distance <= tmpTop + height)
                    {
                        row = true;
                        borderResult = i + 1;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i <= ColumnWidths.Count; i++)
                {
                    tmpLeft = BorderWeight*(i + 1) + (i == 0 ? 0 : ColumnWidths[i - 1] + getPrev(i - 1, true));
                    if (distance >= tmpLeft && distance <= tmpLeft + limitDistance)
                    {
                        row = false;
                        borderResult = i;
                        break;
                    }
                    if (distance >= tmpLeft + width - limitDistance && distance <= tmpLeft + width)
                    {
                        row = false;
                        borderResult = i + 1;
                        break;
                    }
                }
            }

            return borderResult;
        }

        private void checkPanel(out bool change, int x, int y, int width, int height, out int border, out bool row,
                                bool checkBorder, int left, int top)
        {
            // Works in cell-local coordinates. Left and right edges are tested before top and
            // bottom, so a corner counts as a column border. The cursor set is the grid's, not the
            // cell's.
            change = false;

            row = true;
            border = -1;

            // The edge zone is 4 - borderWeight pixels wide. At a weight of 4 or more there is no
            // zone, and the arrow cursor is always shown.
            if (borderWeight < 4)
            {
                // Example: weight 3 and width 80 give x from 0 to 1 or from 79 to 80 as a column
                // edge.
                if ((x >= 0 && x <= 4 - borderWeight) || (x >= width - 4 + borderWeight && x <= width))
                {
                    Cursor = Cursors.VSplit;
                    row = false;

                    change = true;

                    // Only presses resolve a border index. The local position is shifted by the
                    // cell's Left or Top into grid coordinates first.
                    if (checkBorder)
                        border = this.checkBorder(row, x + left, height, width);
                }
                else if ((y >= 0 && y <= 4 - borderWeight) || (y >= height - 4 + borderWeight && y <= height))
                {
                    Cursor = Cursors.HSplit;
                    row = true;

                    change = true;

                    if (checkBorder)
                        border = this.checkBorder(row, y + top, height, width);
                }
                else
                {
                    Cursor = Cursors.Arrow;
                    border = -1;
                }
            }
            else
            {
                Cursor = Cursors.Arrow;
                border = -1;
            }
        }

        /// <summary>
        /// Attached in createCells to each inner panel's scroll objects, so the split cursor does
        /// not linger over a scroll bar.
        /// </summary>
        private void scrollMove(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void panelMouseMove(object sender, MouseEventArgs e)
        {
            var panel = (Canvas) sender;
            bool changed = false,
                 row = false;

            int dif = 0;

            // Passing false only updates the cursor; the border index is not needed while moving.
            checkPanel(out changed, e.X, e.Y, panel.GuiInstance.Width, panel.GuiInstance.Height, out dif, out row, false,
                       panel.GuiInstance.Left, panel.GuiInstance.Top);

            // Re-expresses the point in grid coordinates so MouseMove compares it with oldX/oldY
            // on the same basis as grid events.
            var temp = new MouseEventArgs(MouseButtons.Left, 0, panel.GuiInstance.Left + e.X, panel.GuiInstance.Top + e.Y, 0);

            MouseMove(temp);
        }

        private void panelMouseDown(object sender, MouseEventArgs e)
        {
            var panel = (Canvas) sender;
            bool changed = false,
                 row = false;

            int dif = 0;

            // The reference point is stored in grid coordinates, matching the translated points
            // that panelMouseMove and panelMouseUp pass on.
            oldX = e.X + panel.GuiInstance.Left;
            oldY = e.Y + panel.GuiInstance.Top;

            checkPanel(out changed, e.X, e.Y, panel.GuiInstance.Width, panel.GuiInstance.Height, out dif, out row, true,
                       panel.GuiInstance.Left, panel.GuiInstance.Top);

            // When no edge was hit, checkPanel leaves row true and border -1, so both indices end
            // up -1 and MouseMove only hides the lines.
            if (!dragging && !readyToDrag)
            {
                readyToDrag = true;

                if (row)
                {
                    rowDragging = dif;
                    colDragging = -1;
                }
                else
                {
                    colDragging = dif;
                    rowDragging = -1;
                }
            }
        }

        /// <summary>
        /// Translates the release point into grid coordinates so MouseUp measures the same delta as
        /// the grid's own events.
        /// </summary>
        private void panelMouseUp(object sender, MouseEventArgs e)
        {
            var panel = (Canvas) sender;
            var temp = new MouseEventArgs(MouseButtons.Left, 0, panel.GuiInstance.Left + e.X, panel.GuiInstance.Top + e.Y, 0);

            MouseUp(temp);
        }

        /// <summary>
        /// Tests every pair of column border j and row border i, without stopping early, so a later
        /// match overwrites an earlier one. A point on no band yields border 0 with row false.
        /// </summary>
        private void checkBorder(out int border, out bool row, int x, int y)
        {
            border = 0;
            row = false;

            int rowBandBottom = 0;
            int columnBandRight = 0;

            // Example: band 3, rows [50,40] give row bands 0-3, 53-56 and 96-99 for i = 0, 1, 2;
            // the last one is the bottom edge.
            int band = BorderWeight;

            // check the columns and the rows
            for (int j = 0; j <= ColumnWidths.Count; j++)
            {
                for (int i = 0; i <= RowHeights.Count; i++)
                {
                    // Bottom of the border band before row i; the band spans rowBandBottom - band
                    // to rowBandBottom.
                    rowBandBottom = band*(i + 1) + (i == 0 ? 0 : RowHeights[i - 1] + getPrev(i - 1, false));
                    columnBandRight = band*(j + 1) + (j == 0 ? 0 : ColumnWidths[j - 1] + getPrev(j - 1, true));

                    // Within one pair, the row band wins over the column band, so at a crossing a
                    // row border is chosen.
                    if (y >= rowBandBottom - band && y <= rowBandBottom)
                    {
                        row = true;
                        border = i;
                    }
                    else if (x >= columnBandRight - band && x <= columnBandRight)
                    {
                        row = false;
                        border = j;
                    }
                }
            }
        }

        /// <summary>
        /// Any point outside every row band gets the vertical-split cursor, including points inside
        /// a cell.
        /// </summary>
        public void CheckMouseMove(int x, int y)
        {
            int border = 0;
            bool row = false;

            checkBorder(out border, out row, x, y);

            if (row)
                Cursor = Cursors.HSplit;
            else
                Cursor = Cursors.VSplit;
        }

        /// <summary>
        /// oldV is the same list object as value, so value is changed in place. newV and assignable
        /// must be at least as long as value.
        /// </summary>
        private void compare(List<int> value, out List<int> oldV, List<int> newV, List<bool> assignable)
        {
            oldV = value;
            for (int i = 0; i < oldV.Count; i++)
            {
                if (assignable[i]) oldV[i] = newV[i];
            }
        }

        #endregion

        #endregion

        #region columns' and rows' handle

        [VisPropAtt(
            VisPropAtt.PropertyType.ListNum,
            "",
            Exposed = true,
            ShowInitially = true,
            Tooltip = "The list of columns' width",
            Explanation = "The list of columns' width"
            )]
        public List<int> ColumnWidths
        {
            // Same copy-on-read and store-by-reference rules as RowHeights.
            get { return listCopy(columnsWidth); }
            set
            {
                if (!(value == null || compareLists(value, columnsWidth)))
                {
                    columnsWidth = value;
                    cellsCreated = false;
                }
            }
        }

        /// <summary>
        /// Copies the elements one by one into a new list, and returns null for null. Every read of
        /// ColumnWidths or RowHeights goes through this, so loops that index them build a new list
        /// on each access.
        /// </summary>
        private List<int> listCopy(List<int> list)
        {
            var res = new List<int>();
            if (list != null)
            {
                foreach (int i in list)
                {
                    res.Add(i);
                }
            }
            else return null;
            return res;
        }

        [VisPropAtt(
            VisPropAtt.PropertyType.ListNum,
            "",
            Exposed = true,
            ShowInitially = true,
            Tooltip = "The list of columns' vertical scrolls",
            Explanation = "The list of columns' vertical scrolls"
            )]
        public int VColumnScroll
        {
            get { return vcolumnScroll; }
            set
            {
                // Picks the column whose cells show each row's vertical scroll bar. A value
                // outside 0..column count-1 turns off vertical linking in synchornizeScrolls. The
                // change takes effect on the next adjustPanelCells call, not immediately.
                if (value != vcolumnScroll)
                {
                    vcolumnScroll = value;
                    panelAdjusted = false;
                    scrollsSynchornized = false;
                    
                }
            }
        }

        [VisPropAtt(
            VisPropAtt.PropertyType.ListNum,
            "",
            Exposed = true,
            ShowInitially = true,
            Tooltip = "The list of rows' horizontal scrolls",
            Explanation = "The list of rows' horizontal scrolls"
            )]
        public int HRowScroll
        {
            get { return hrowScroll; }
            set
            {
                // Picks the row whose cells show each column's horizontal scroll bar, with the
                // same range rule and deferred effect as VColumnScroll.
                if (value != hrowScroll)
                {
                    hrowScroll = value;
                    panelAdjusted = false;
                    scrollsSynchornized = false;
                }
            }
        }
        #endregion

        #region columns' and rows' handle

        public Canvas Cell(int Column, int Row)
        {
            // Builds or rebuilds the cells first, so a caller can set the lists and fetch cells
            // straight away. Indices outside the counts throw IndexOutOfRangeException from the
            // array.
            createCells();
            return panelCells[Column, Row];
        }

        #region height issues

        private void adjustHeightValue()
        {
            // Sums the actual heights of column 0's cells, without border bands, plus 1. It writes
            // only the cached height field, not base.Height, and leaves it unchanged when the sum
            // is 0.
            int totalHeight = 0;
            if(panelCells != null)
            for (int i = 0; i < RowHeights.Count; i++)
            {
                totalHeight += panelCells[0, i].GuiInstance.Height;
            }
            if (totalHeight != 0) height = totalHeight + 1;
        }

        #endregion

		[Category("Behavior"),
		Description("The minimum of the cell width")]
		public int MinCellWidth
		{
			// Setting a bound triggers no relayout. createCells applies new bounds on its next
			// rebuild, and the drag code reads them directly.
			get { return minCellWidth; }
			set
			{
				minCellWidth = value;
			}
		}

		[Category("Behavior"),
		Description("The maximum of the cell width")]
		public int MaxCellWidth
		{
			get { return maxCellWidth; }
			set
			{
				maxCellWidth = value;
			}
		}

		
		[Category("Behavior"),
		Description("The minimum of the cell height")]
		public int MinCellHeight
		{
			get { return minCellHeight; }
			set
			{
				minCellHeight = value;
			}
		}

		[Category("Behavior"),
		Description("The maximum of the cell height")]
		public int MaxCellHeight
		{
			get { return maxCellHeight; }
			set
			{
				maxCellHeight = value;
			}
		}
        #endregion

        #region Border's Data Members

        /// <summary>
        /// Backing lists for the size properties. Clamping and drags write into them in place.
        /// </summary>
        private List<int> rowsHeight = new List<int>();
        /// <summary>
        /// The constructor overrides this default with 3 through BorderWeight.
        /// </summary>
        private int borderWeight = 2;
        private List<int> columnsWidth = new List<int>();
		private bool scrollsSynchornized = false;

		/// <summary>
		/// Both default to 0, so column 0 and row 0 hold the shared scroll bars.
		/// </summary>
		private int vcolumnScroll = 0, hrowScroll = 0;

        #endregion

		#region background color
		/// <summary>
		/// BackColor is only stored here; the constructor sets LightGray and later White, so White
		/// is the starting value.
		/// </summary>
		private Color backColor = Color.White;
		public override Color BackColor
		{
			get{return backColor;}
			set{backColor = value;}
		}
		#endregion

        #region resize/dragging cell by mouse

        /// <summary>
        /// readyToDrag is set by a press and dragging by the first move after it. Both are cleared
        /// by MouseUp and Refresh.
        /// </summary>
        private bool readyToDrag = false;
        private bool dragging = false;

        /// <summary>
        /// Index of the armed row or column border, or -1. A press sets one and resets the other.
        /// </summary>
        private int rowDragging = -1;
        private int colDragging = -1;
        /// <summary>
        /// Press point in grid coordinates, the origin for every size delta.
        /// </summary>
        private int oldX = 0, oldY = 0;
        private int finalX = 0, finalY = 0;

        #endregion


        #region constructors

        #region class PGrid constructor

        public PGrid()
        {
            DoubleBuffered = true;
            ColumnWidths = new List<int>();
            RowHeights = new List<int>();

            AutoScroll = false;
			// create resizer panels for width and height
			VSplitterResizer = new Resizer();
			// The resizer lines must exist before any adjustPanelCells call, because it sizes them
			// without a null check.
			HSplitterResizer = new Resizer();
			SplitterWeight = 2;
			SplitterColor = Color.Red;
			HSplitterResizer.Height = SplitterWeight;
			HSplitterResizer.BackColor = SplitterColor;
			VSplitterResizer.Width = SplitterWeight;
			VSplitterResizer.BackColor = SplitterColor;
			VSplitterResizer.Visible = false;
			HSplitterResizer.Visible = false;
			// width and height are still 0 here; adjustPanelCells later stretches the lines to the
			// grid's full size.
			VSplitterResizer.Height = height;
			HSplitterResizer.Width = width;

            BackColor = Color.LightGray;

            // A weight of 3 leaves a 1-pixel edge zone in checkPanel.
            BorderWeight = 3;
			minCellWidth = 10;
			maxCellWidth = 1000;
			minCellHeight = 10;
			maxCellHeight = 1000;

            // The 100x100 starting size lasts only until the first rebuild computes the size from
            // the lists.
            Width = minWidth;
            Height = minHeight;
            BackColor = Color.White;

            // Each event gets a subscriber here; the attached handlers do nothing.
            ColumnDragged += new EventHandler(ColumnDraggedM);
            ColumnDragging += new EventHandler(ColumnDraggingM);

            RowDragged += new EventHandler(RowDraggedM);
            RowDragging += new EventHandler(RowDraggingM);
        }

        #endregion

        #endregion

        #region cells creation

		/// <summary>
		/// create the cells according to the cells' width and height
		/// </summary>
        private void createCells()
        {
            // Rebuilds only when cellsCreated is clear. It clears the Cells map, fits panelCells
            // to the list counts, clamps each size into the bounds, creates canvases for empty
            // slots, and then lays everything out through adjustPanelCells.
            if (!cellsCreated)
            {
                int cascadeW = 0, cascadeH = 0, HeightTmp = 0, WidthTmp = 0;

                Cells.Clear();

				// check if the panelcells have been created
                if (panelCells == null || panelCells.GetLength(0) != ColumnWidths.Count ||
                    panelCells.GetLength(1) != rowsHeight.Count)
                {
                    // Reallocates only when a count changed. Example: going from 3x2 to 2x2 keeps
                    // the four canvases in columns 0-1 and disposes the two in column 2.
                    Canvas[,] oldCells = panelCells;
                    panelCells = new Canvas[ColumnWidths.Count,RowHeights.Count];
                    // Canvases inside both the old and new bounds are kept with their contents;
                    // the others are disposed.
                    if (oldCells != null)
                        for (int c = 0; c < oldCells.GetLength(0); c++)
                            for (int r = 0; r < oldCells.GetLength(1); r++)
                                if (c < ColumnWidths.Count && r < RowHeights.Count)
                                    panelCells[c, r] = oldCells[c, r];
                                else if (oldCells[c, r] != null)
                                    oldCells[c, r].GuiInstance.Dispose();
                }
				
                // go over the columns and rows
                for (int w = 0; w < ColumnWidths.Count;w++)
                {
					// calculate the x-axis
                    cascadeW = getPrev(w, true);

					// check the width of the cell
					WidthTmp = ColumnWidths[w];
					// widthTmp = the width value of the cell
					// WidthTmp = less that the minCellWidth or larger than maxCellWidth
					// check how to adjust the cells' length
                    if (WidthTmp >= minCellWidth && WidthTmp <= maxCellWidth) WidthTmp = WidthTmp;
                    else
                    if (WidthTmp > maxCellWidth)
                    {
                        // Out-of-range widths are written back into columnsWidth, so ColumnWidths
                        // afterwards reports the clamped value. Example: with maxCellWidth 1000, a
                        // width of 1200 becomes 1000 in the list.
                        columnsWidth[w] = maxCellWidth;
                        WidthTmp = maxCellWidth;
                    }
                    else
                    if (WidthTmp < minCellWidth)
                    {
                        columnsWidth[w] = minCellWidth;
                        WidthTmp = minCellWidth;
                    }

                    for (int h = 0; h < RowHeights.Count;h++)
                    {
						// calculate the y-axis
                        cascadeH = getPrev(h, false);
                        HeightTmp = RowHeights[h];

						// check the cell height
                        if (HeightTmp >= minCellHeight && HeightTmp <= maxCellHeight) HeightTmp = HeightTmp;
                        else
							if (HeightTmp > maxCellHeight)
							{
								// Row heights are clamped and written back in the same way. The
								// inner loop repeats this for each column, which leaves the same
								// result.
								rowsHeight[h] = maxCellHeight;
								HeightTmp = maxCellHeight;
							}
							else
								if (HeightTmp < minCellHeight)
								{
									rowsHeight[h] = minCellHeight;
									HeightTmp = minCellHeight;
								}

						// get the current height
                        HeightTmp = RowHeights[h];

						// create the new panel instance 
						if (panelCells[w, h] == null)
						{
							// New canvases start at size zero; adjustPanelCells gives them their
							// position and size. Their mouse events feed the grid's drag logic
							// after coordinate translation.
							var temp = new Canvas(0, 0, null, null);
							temp.MouseMove += new MouseEventHandler(panelMouseMove);
							temp.MouseDown += new MouseEventHandler(panelMouseDown);
							temp.MouseUp += new MouseEventHandler(panelMouseUp);
							// add the new panel to the 2-dim panel array
							panelCells[w, h] = temp;
							// create the double buffered panel
							var panel = temp.GuiInstance as DoubleBufferedPanel;
							// The virtual-space handler marks scroll links stale whenever a cell's
							// content extent changes.
							panel.HorizontalScroll.MouseEnter += new EventHandler(scrollMove);
							panel.VerticalScroll.MouseEnter += new EventHandler(scrollMove);
							panel.VirtualSpaceChanged += new EventHandler(panelVSpaceChanged);

							// set the background color
							if (h%2 == 0)
								temp.BackColor = Color.White;
							else
								temp.BackColor = Color.White;

							// Canvases are child controls of the grid, so their Top and Left are
							// grid-relative, as the drag code assumes.
							temp.GuiInstance.Parent = this;
							temp.GuiInstance.BringToFront();
						}
						// Every cell is added after Cells.Clear, reused canvases included.
						Cells.Add(panelCells[w, h].GuiInstance as DoubleBufferedPanel, new Cell(w, h));
                    }
                }

                // This size leaves out the border bands. It is replaced at once by
                // adjustPanelCells below, since panelAdjusted is cleared first.
                Width = cascadeW + WidthTmp + 1;
                Height = cascadeH + HeightTmp + 1;

                cellsCreated = true;

				// The drag lines span the whole grid: the vertical line matches its height, and
				// the horizontal line its width.
				if (VSplitterResizer != null)
					VSplitterResizer.Height = height;

				if (VSplitterResizer != null)
				HSplitterResizer.Width = width;

                // A rebuild always forces relayout and scroll relinking, even when only one list
                // changed.
                panelAdjusted = false;
                scrollsSynchornized = false;
                adjustPanelCells();
            }
        }

        /// <summary>
        /// returns the columns' total width, or the rows total height
        /// </summary>
        /// <param name="limit">the number of columns or rows to sum</param>
        /// <param name="width">whether the columns' widths are summed</param>
        /// <returns>the summed width or height</returns>
        private int getPrev(int limit, bool width)
        {
            // Sums the first limit entries; a limit of 0 gives 0. Example: widths [60,80,70] and
            // getPrev(2, true) give 140, which is where column 2 starts before border bands are
            // added.
            int res = 0;
            if (width)
            {
                for (int i = 0; i < limit; i++)
                {
                    res += ColumnWidths[i];
                }
            }
            else
            {
                for (int i = 0; i < limit; i++)
                {
                    res += RowHeights[i];
                }
            }

            return res;
        }

        /// <summary>
        /// handles the event of virtual space changing
        /// </summary>
        private void panelVSpaceChanged(object sender, EventArgs e)
        {
            // Only marks links stale; the recomputation runs on the next synchornizeScrolls call,
            // normally from OnPaint.
            scrollsSynchornized = false;
        }

        #region virtual space issues and updates


        private void resetPanelComponents()
        {
            DoubleBufferedPanel panel = null;
            Canvas temp = null;
            Canvas[,] array = panelCells;

            // Dimension 0 of panelCells is the column index, as elsewhere in the class. For an
            // empty dimension the upper bound is -1, so the loops do not run.
            int cornerVertical_Rows = array.GetUpperBound(0);
            int cornerVertical_Columns = array.GetUpperBound(1);
            int beginVertical_Rows = array.GetLowerBound(0);
            int beginVertical_Columns;

            for (int row = beginVertical_Rows; row <= cornerVertical_Rows; row++)
            {
                for (beginVertical_Columns = array.GetLowerBound(1);
                     beginVertical_Columns <= cornerVertical_Columns;
                     beginVertical_Columns++)
                {
                    temp = array[row, beginVertical_Columns];
                    panel = temp.GuiInstance as DoubleBufferedPanel;
                    panel.ResetComponents();
                }
            }

            // A second full pass, so every cell is reset before any cell calculates its scrolls.
            cornerVertical_Rows = array.GetUpperBound(0);
            cornerVertical_Columns = array.GetUpperBound(1);
            beginVertical_Rows = array.GetLowerBound(0);

            for (; beginVertical_Rows <= cornerVertical_Rows; beginVertical_Rows++)
            {
                for (beginVertical_Columns = array.GetLowerBound(1);
                     beginVertical_Columns <= cornerVertical_Columns;
                     beginVertical_Columns++)
                {
                    temp = array[beginVertical_Rows, beginVertical_Columns];
                    panel = temp.GuiInstance as DoubleBufferedPanel;
                    panel.CalculateScrolls();
                }
            }
        }

        #endregion

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
        }

        private void onlocationChanged(object sender, EventArgs e)
        {
            panelCellsCreated = false;
        }

        #endregion

        #region panel operations and updates

        private void assignScrolls(int col, int row, DoubleBufferedPanel panel)
        {
            // Example: with both pivots at 0, only cell (0,0) shows both bars, the other cells in
            // column 0 show vertical bars, and the other cells in row 0 show horizontal bars.
            panel.VScrollVisible = col == vcolumnScroll;
            panel.HScrollVisible = row == hrowScroll;
        }

        #endregion

        #region BorderWeight scrolls syncronization

        /// <summary>
        /// syncronizes the scrolling of the panels
        /// </summary>
		private void synchornizeScrolls()
		{
			// Runs only when links are stale. It resets every cell, clears all virtual sizes, then
			// links each cell to its row's vertical pivot and its column's horizontal pivot.
			if (!scrollsSynchornized)
			{
				resetPanelComponents();

				DoubleBufferedPanel pivotPanelV = null, pivotPanelH = null, temp = null;

				// A pivot index outside the grid turns off linking on that axis.
				bool verticalPivot = vcolumnScroll >= 0 && vcolumnScroll < ColumnWidths.Count,
					 horizPivot = hrowScroll >= 0 && hrowScroll < RowHeights.Count;

				int maxW = 0;
				// Largest content height needed per row, applied to that row's vertical pivot
				// after the loop.
				int[] maxH = new int[RowHeights.Count];

				// reset the virtual width and height of all the panels
				for (int x = 0; x < ColumnWidths.Count; x++)
				{
					// Virtual sizes are cleared first so values from an earlier layout cannot
					// linger.
					for (int y = 0; y < RowHeights.Count; y++)
					{
						temp = panelCells[x, y].GuiInstance as DoubleBufferedPanel;
						temp.UnSetVirtualWidth();
						temp.UnSetVirtualHeight();
					}
				}

				// calculate the virtual width and height for the scrolls
				for (int x = 0; x < ColumnWidths.Count; x++)
				{
					maxW = 0;
					for (int y = 0; y < RowHeights.Count; y++)
					{
						temp = panelCells[x, y].GuiInstance as DoubleBufferedPanel;

						// if the pivot is correct, set the syncronizing panel and the flags
						if (verticalPivot)
						{
							// set the sync panel to null for a cell to sync with and to avoid recursion
							pivotPanelV = panelCells[vcolumnScroll, y].GuiInstance as DoubleBufferedPanel;
							pivotPanelV.VScrollSyncPanel = null;

							// no syncing of itself
							if (temp != pivotPanelV)
							{
								// A non-pivot cell hides its own bar and scrolls through the
								// pivot. If it needs scrolling, the pivot's bar is forced on and
								// its content height is kept as a candidate.
								temp.VScrollSyncPanel = pivotPanelV;
								temp.VScrollAlwaysVisible = false;
								// if the scroll flag is true, then set the syncronizing panel to show the scrolls
								// and sell calculate the virtual width and height
								if (temp.IsVScrollNeeded())
								{
									pivotPanelV.VScrollAlwaysVisible = true;
									maxH[y] = maxH[y] < temp.MaxHeight ? temp.MaxHeight : maxH[y];
								}
							}
						}

						if (horizPivot)
						{
							pivotPanelH = panelCells[x, hrowScroll].GuiInstance as DoubleBufferedPanel;
							pivotPanelH.HScrollSyncPanel = null;
							if (temp != pivotPanelH)
							{
								// Example: pivot cell (1,0) has MaxWidth 120 and cell (1,1) needs
								// a bar with MaxWidth 300, so maxW becomes 300 and the pivot gets
								// a virtual width of 300.
								temp.HScrollSyncPanel = pivotPanelH;
								temp.HScrollAlwaysVisible = false;
								if (temp.IsHScrollNeeded())
								{
									pivotPanelH.HScrollAlwaysVisible = true;
									maxW = maxW < temp.MaxWidth ? temp.MaxWidth : maxW;
								}
							}
						}

						// set the virtual width for the row scroll
						if (pivotPanelH != null && pivotPanelH.MaxWidth < maxW)
							pivotPanelH.SetVirtualWidth(maxW);
					}

				}

				// set the virtual height for each row's scroll
				if (verticalPivot)
					for (int y = 0; y < RowHeights.Count; y++)
					{
						// The pivot's virtual height is only raised, never lowered below its own
						// content height.
						pivotPanelV = panelCells[vcolumnScroll, y].GuiInstance as DoubleBufferedPanel;
						if (pivotPanelV.MaxHeight < maxH[y])
							pivotPanelV.SetVirtualHeight(maxH[y]);
					}
				
				// Set only after all links are made, so an exception part way through leaves the
				// flag clear and the next paint retries.
				scrollsSynchornized = true;
			}

		}

        /// <summary>
        /// For each row and column, turns on the pivot's bar when any other cell in that row or
        /// column reports it needs one.
        /// </summary>
        private void ShowNeededScrolls()
        {
            DoubleBufferedPanel pivotPanelV = null,
                                pivotPanelH = null,
                                temp = null;

            bool verticalPivot = vcolumnScroll >= 0 && vcolumnScroll < ColumnWidths.Count,
                 horizPivot = hrowScroll >= 0 && hrowScroll < RowHeights.Count;

            for (int x = 0; x < ColumnWidths.Count; x++)
            {
                for (int y = 0; y < RowHeights.Count; y++)
                {
                    temp = panelCells[x, y].GuiInstance as DoubleBufferedPanel;

                    if (verticalPivot)
                    {
                        pivotPanelV = panelCells[vcolumnScroll, y].GuiInstance as DoubleBufferedPanel;

                        if (temp != pivotPanelV && (temp.VScrollNeeded))
                            pivotPanelV.VScrollVisible = true;
                    }

                    if (horizPivot)
                    {
                        pivotPanelH = panelCells[x, hrowScroll].GuiInstance as DoubleBufferedPanel;

                        if (temp != pivotPanelH && (temp.HScrollNeeded))
                            pivotPanelH.HScrollVisible = true;
                    }
                }
            }
        }

#endregion

        #region panel creation

        private void adjustPanelCells()
        {
            // Runs only when the layout is stale. It places each cell after the border bands and
            // sizes before it, sets the grid and the drag lines to the full extent, then relinks
            // the scrolls.
            if (!panelAdjusted)
            {
                Canvas panel = null;
                DoubleBufferedPanel innerPanel = null;

                for (int x = 0; x < ColumnWidths.Count; x++)
                {
                    for (int y = 0; y < RowHeights.Count; y++)
                    {
                        if (panelCells != null)
                            panel = panelCells[x, y];

                        if (panel != null)
                        {
                            // Example: BorderWeight 3, rows [50,40] put row 0 at top 3 and row 1
                            // at 3*2+50=56.
                            panel.Top = BorderWeight*(y + 1) + (y == 0 ? 0 : RowHeights[y - 1] + getPrev(y - 1, false));
                            panel.Left = BorderWeight*(x + 1) + (x == 0 ? 0 : ColumnWidths[x - 1] + getPrev(x - 1, true));

                            panel.Height = RowHeights[y];
                            panel.Width = ColumnWidths[x];

                            innerPanel = (DoubleBufferedPanel) panel.GuiInstance;

                            assignScrolls(x, y, innerPanel);
                        }
                    }
                }

                // One more band than cells on each axis. Example: widths [60,80], BorderWeight 3
                // give 3*3+140=149.
                Width = (ColumnWidths.Count + 1)*BorderWeight + sumWidth();
                Height = (RowHeights.Count + 1)*BorderWeight + sumHeight();

				// The drag lines are resized and recolored on every layout, so SplitterWeight and
				// SplitterColor changes apply here.
				HSplitterResizer.Width = Width;
				HSplitterResizer.Height = SplitterWeight;
				HSplitterResizer.BackColor = SplitterColor;
				VSplitterResizer.Width = SplitterWeight;
				VSplitterResizer.BackColor = SplitterColor;
				VSplitterResizer.Height = Height;

                panelAdjusted = true;
                // A no-op unless something marked the scroll links stale.
                synchornizeScrolls();
            }
        }

        private int sumWidth()
        {
            int res = 0;

            for (int i = 0; i < ColumnWidths.Count; i++) res += ColumnWidths[i];

            return res;
        }

        private int sumHeight()
        {
            int res = 0;

            for (int i = 0; i < RowHeights.Count; i++) res += RowHeights[i];

            return res;
        }

        private void createPanelCell(Control control)
        {
        }

        #endregion

        /// <summary>
        /// Fits two adjacent heights into the bounds while keeping their sum. It returns false when
        /// both lie beyond the same bound, or when moving the excess leaves the other height out of
        /// range. The top-side adjustments are tried before the bottom-side ones.
        /// </summary>
        private bool checkCellsHeight(int topHeight, int bottomHeight, out int newTopHeight, out int newBottomHeight)
        {
            newTopHeight = 0;
            newBottomHeight = 0;

            bool topBiggerThanMax = topHeight > maxCellHeight && bottomHeight > maxCellHeight,
                 topSmallerThanMin = topHeight < minCellHeight && bottomHeight < minCellHeight,
                 topMaxAndBMin = topHeight > maxCellHeight && bottomHeight < maxCellHeight,
                 bottomMaxAndTopMin = bottomHeight > maxCellHeight && topHeight < maxCellHeight,
                 topMinBottomMax = topHeight < minCellHeight && bottomHeight > minCellHeight,
                 bottomMinTopMax = bottomHeight < minCellHeight && topHeight > minCellHeight;

            if (topBiggerThanMax || topSmallerThanMin) return false;

            // Example: max 1000, top 1100, bottom 50 give top 1000 and bottom 150, so it returns
            // true.
            if (topMaxAndBMin) newTopHeight = maxCellHeight;
            if (topMinBottomMax) newTopHeight = minCellHeight;
            if (topMaxAndBMin || topMinBottomMax)
            {
                newBottomHeight = bottomHeight + topHeight - newTopHeight;
                if (newBottomHeight < minCellHeight || newBottomHeight > maxCellHeight) return false;

                return true;
            }

            // Example: min 10, top 200, bottom 4 give bottom 10 and top 194.
            if (bottomMaxAndTopMin) newBottomHeight = maxCellHeight;
            if (bottomMinTopMax) newBottomHeight = minCellHeight;
            if (bottomMaxAndTopMin || bottomMinTopMax)
            {
                newTopHeight = bottomHeight + topHeight - newBottomHeight;
                if (newTopHeight < minCellHeight || newTopHeight > maxCellHeight) return false;

                return true;
            }

            // Both heights already in range are returned unchanged.
            newTopHeight = topHeight;
            newBottomHeight = bottomHeight;

            return true;
        }

        /// <summary>
        /// Clamps one height into the bounds, checking the maximum first.
        /// </summary>
        private void checkCellHeight(int height, out int newHeight)
        {
            newHeight = 0;
            if (height > maxCellHeight) newHeight = maxCellHeight;
            else
                if (height < minCellHeight) newHeight = minCellHeight;
                else
                    newHeight = height;
        }

        private void checkCellWidth(int width, out int newWidth)
        {
            newWidth = 0;
            if (width > maxCellWidth) newWidth = maxCellWidth;
            else
                if (width < minCellWidth) newWidth = minCellWidth;
                else
                    newWidth = width;
        }

        /// <summary>
        /// Clears the flag so createCells rebuilds even when the lists are unchanged.
        /// </summary>
        private void forceCreateCells()
        {
            cellsCreated = false;
            createCells();
        }

        /// <summary>
        /// Width counterpart of checkCellsHeight, keeping the sum of two adjacent widths.
        /// Adjustments to the left width are tried first, then adjustments to the right width.
        /// </summary>
        private bool checkCellsWidth(int leftWidth, int rightWidth, out int newLeftWidth, out int newRightWidth)
        {
            newLeftWidth = 0;
            newRightWidth = 0;

            bool topBiggerThanMax = rightWidth > maxCellWidth && leftWidth > maxCellWidth,
                 topSmallerThanMin = rightWidth < minCellWidth && leftWidth < minCellWidth,
                 topMaxAndBMin = leftWidth > maxCellWidth && rightWidth < maxCellWidth,
                 bottomMaxAndTopMin = rightWidth > maxCellWidth && leftWidth < maxCellWidth,
                 topMinBottomMax = rightWidth < minCellWidth && leftWidth > minCellWidth,
                 bottomMinTopMax = leftWidth < minCellWidth && rightWidth > minCellWidth;

            if (topBiggerThanMax || topSmallerThanMin) return false;

            // Example: min 10, left 5, right 100 give left 10 and right 95.
            if (topMaxAndBMin) newLeftWidth = maxCellWidth;
            if (bottomMinTopMax) newLeftWidth = minCellWidth;
            if (bottomMinTopMax || topMaxAndBMin)
            {
                newRightWidth = leftWidth + rightWidth - newLeftWidth;
                if (newRightWidth > maxCellWidth || newRightWidth < minCellWidth) return false;

                return true;
            }

            // Example: max 1000, left 50, right 1100 give right 1000 and left 150.
            if (bottomMaxAndTopMin) newRightWidth = maxCellWidth;
            if (topMinBottomMax) newRightWidth = minCellWidth;
            if (topMinBottomMax || bottomMaxAndTopMin)
            {
                newLeftWidth = leftWidth + rightWidth - newRightWidth;
                if (newLeftWidth > maxCellWidth || newLeftWidth < minCellWidth) return false;

                return true;
            }

            newLeftWidth = leftWidth;
            newRightWidth = rightWidth;

            return true;
        }

        #region drawing

        /// <summary>
        /// Runs the build steps in dependency order. Each step does nothing when its flag is
        /// already set, so repeated paints with no changes only re-place the drag lines.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
			adjustSplitterResizers();
            createCells();
            adjustPanelCells();
            synchornizeScrolls();
        }

		
		private void adjustSplitterResizers()
		{
			// The lines sit in the parent's control collection, so their coordinates are parent
			// coordinates, matching the Top and Left offsets added in MouseMove.
			if (Parent != null)
			{
				Parent.Controls.Add(VSplitterResizer);
				Parent.Controls.Add(HSplitterResizer);
				// Index 0 is the top of the parent's z-order, so the lines draw above the grid and
				// its siblings.
				Parent.Controls.SetChildIndex(HSplitterResizer, 0);
				Parent.Controls.SetChildIndex(VSplitterResizer, 0);

				// Fixes the axis along which each line does not move; MouseMove sets the other
				// coordinate during a drag.
				VSplitterResizer.Top = Top;
				HSplitterResizer.Left = Left;
			}
		}

		/// <summary>
		/// Thin lines shown during a drag: the vertical one for column borders and the horizontal
		/// one for row borders.
		/// </summary>
		private Resizer VSplitterResizer;
		private Resizer HSplitterResizer;
		
		/// <summary>
		/// Used only as the starting size in the constructor.
		/// </summary>
		private int minWidth = 100;
		private int minHeight = 100;

		private int splitterWeight;
		/// <summary>
		/// Thickness of the drag lines in pixels, applied in the constructor and on each layout.
		/// </summary>
		public int SplitterWeight
		{
			get { return splitterWeight; }
			set { splitterWeight = value; }
		}

		private Color splitterColor;
		/// <summary>
		/// Color of the drag lines, applied in the constructor and on each layout.
		/// </summary>
		public Color SplitterColor
		{
			get { return splitterColor; }
			set { splitterColor = value; }
		}

        #endregion
    }
}
