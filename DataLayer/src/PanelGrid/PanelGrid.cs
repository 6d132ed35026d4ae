/*
 * Lays out a columns-by-rows grid of cell canvases separated by draggable border strips, and
 * paints the borders. Row and column counts come from the number of entries in the RowHeights and
 * ColumnWidths template list expressions, and the sizes come from evaluating those lists through
 * cached getters. createCells resizes the cell and border arrays to those counts, then the
 * Height/Bottom and Width/Right getters sum the sizes into the grid's extent, and ComponentUpdated
 * places every cell and border on the canvas. Cells and borders share the grid's propertyValues
 * array. Dragging a border whose entry is marked Init edits the stored size in place, re-runs the
 * layout, and raises BordersChanging and then BordersChanged on release.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Windows.Forms;
using VisTool;

namespace PanelGrid {
[VisClassAtt(ToolboxCategory = "Control", ShortHelp = "Grid of n*m cells (canvases)", Icon = "panelgrid.bmp")]
public class PanelGrid: VisComponent {
	/// <summary>
	/// Indexed [column, row]; it starts empty, so Dispose and ResetUpdated do nothing before the
	/// first createCells.
	/// </summary>
	public PanelCell[,] panelCells = new PanelCell[0,0];
	/// <summary>
	/// columns and rows always describe the current panelCells, vBorders and hBorders arrays;
	/// createCells changes them only after it has built the new arrays.
	/// </summary>
	public int columns = 0;
	public int rows = 0;
	/// <summary>
	/// Either the template's list expression or a default two-constant list; its entry count fixes
	/// the row count and each entry's Init flag decides whether that row's border can be dragged.
	/// </summary>
	public ExpressionList rowExpressions = null;
	public ExpressionList columnExpressions = null;
	public VBorder[] vBorders = new VBorder[0];
	public HBorder[] hBorders = new HBorder[0];
	/// <summary>
	/// Limits createCells to one run per update pass; ResetUpdated clears it.
	/// </summary>
	bool cellsCreated = false;
	/// <summary>
	/// Guards for updateVpos and updateHpos; border drags clear them so the next size query
	/// recomputes the extent.
	/// </summary>
	public bool vPosUpdated = false;
	public bool hPosUpdated = false;
	/// <summary>
	/// These IDs index both propertyValues and tpl.valPropArray.
	/// </summary>
	public static int ColumnWidthsID;
	/// <summary>
	/// Evaluated widths; the default matches the attribute default and the constant list
	/// createCells builds when the template has no list.
	/// </summary>
	public int[] columnWidths = new int[]{100, 200};
	public static int RowHeightsID;
	public int[] rowHeights = new int[]{50, 100};
	public static int MinCellWidthID;
	public int minCellWidth;
	public static int MinCellHeightID;
	public int minCellHeight;

	public PanelGrid(int targetCount, DataRow row, Template tpl):
		base(targetCount, row, tpl){
	}
	public override void Dispose(){
		// Only the GUI instances of the cells are disposed, by walking the current columns and
		// rows counts.
		for(int c = 0; c < columns; c++)
			for(int r = 0; r < rows; r++)
				panelCells[c, r].GuiInstance.Dispose();
	}
	public override void ResetUpdated(){
		// Clearing these guards makes the next pass re-run createCells and recompute both extents.
		this.hPosUpdated = this.vPosUpdated = this.cellsCreated = false;
		base.ResetUpdated();
		PanelCell[,] cells = this.panelCells;
		// Walks the array's own bounds, so every cell that exists is reset, whatever the counters
		// say.
		for(int c = cells.GetLowerBound(0); c <= cells.GetUpperBound(0); c++)
			for(int r = cells.GetLowerBound(1); r <= cells.GetUpperBound(1); r++){
				PanelCell cell = cells[c, r];
				cell.dictComponents.Clear();
				cell.ResetUpdated();
			}
	}

	// Cells are created when needed and one of the sizing properties is queried, or ComponentUpdated is executed.
	void createCells() {
		if(cellsCreated) return;
		cellsCreated = true;
		int newColumns, newRows;
		
		// The unevaluated expression is read here because only the number of list entries is
		// needed to size the arrays.
		TplProperty tpr = tpl.valPropArray[PanelGrid.RowHeightsID];
		if(tpr.expr is ExpressionList)
			rowExpressions = (ExpressionList)tpr.expr;
		else{
			rowExpressions = new ExpressionList();
			rowExpressions.Add(new Constant<int>(50));
			rowExpressions.Add(new Constant<int>(100));
		}
		tpr = tpl.valPropArray[PanelGrid.ColumnWidthsID];
		if(tpr.expr is ExpressionList) 
			columnExpressions = (ExpressionList)tpr.expr;
		else {	
			columnExpressions = new ExpressionList();
			columnExpressions.Add(new Constant<int>(100));
			columnExpressions.Add(new Constant<int>(200));
		}
		newRows = rowExpressions.expressions.Count;
		newColumns = columnExpressions.expressions.Count;

		// Equal dimensions keep every cell and border, though the expression lists above are still
		// refreshed.
		if(newRows == rows && newColumns == columns) return;
		
		// Cells inside both the old and new bounds are reused and the rest are created. Going from
		// 2x2 to 3x1, cells (0,0) and (1,0) are kept, (2,0) is new, and (0,1) and (1,1) are
		// disposed by the next loop.
		PanelCell[,] newPanelCells = new PanelCell[newColumns, newRows];
		for(int c = 0; c < newColumns; c++) 
			for(int r = 0; r < newRows; r++)
				if(c < columns && r < rows) {
					newPanelCells[c, r] = panelCells[c, r];
				} else {
					newPanelCells[c, r] = new PanelCell(0, null, tpl, c, r, this);
				}
		for(int c = 0; c < columns; c++) 
			for(int r = 0; r < rows; r++)
				if(c >= newColumns || r >= newRows) panelCells[c, r].Dispose();

		// There is one VBorder per column at its right edge and one HBorder per row at its bottom
		// edge, including the last, so each border count equals its cell count.
		VBorder[] newVBorders = new VBorder[newColumns];
		HBorder[] newHBorders = new HBorder[newRows];
		for(int c = 0; c < newColumns; c++)
			if(c < columns) {
				newVBorders[c] = vBorders[c];
			} else {
				newVBorders[c] = new VBorder(this, c);
			}
		for(int r = 0; r < newRows; r++)
			if(r < rows) {
				newHBorders[r] = hBorders[r];
			} else {
				newHBorders[r] = new HBorder(this, r);
			}
		for(int c = newColumns; c < columns; c++) vBorders[c].Dispose();
		for(int r = newRows; r < rows; r++) hBorders[r].Dispose();
		// The invalidated rectangle extends one border weight beyond each side so the old outer
		// border is repainted too.
		if(newColumns < columns || newRows < rows) // delete redundant borders only when cells disappear
			Canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(left) - PhyS(borderWeight), RelativeY(top) - PhyS(borderWeight), 
																								 PhyS(width + 2*borderWeight), PhyS(height + 2*borderWeight)));
		// These assignments come last because the copy and dispose loops above compare against the
		// old counts.
		rows = newRows;
		columns = newColumns;
		panelCells = newPanelCells;
		vBorders = newVBorders;
		hBorders = newHBorders;
	}
// Vertical position and height can be set from two sources:
// 1. (from behind) - This grid can be higher than 100 pixels
// - updates height
// 2. Canvas (from front) - A resizing of this grid by the user, or possibly we
// have another component in the canvas which requires updating after the height is fixed
// - updates top and bottom.
	void updateVpos(int sourceID) {
		// The source property is marked Updating while the extent is computed and set back to
		// Queried afterwards, unless something changed its state in between.
		if(vPosUpdated) return;
		vPosUpdated = true;
		CmpProp sourceProperty = propertyValues[sourceID];
		sourceProperty.state = State.Updating;
		// update height, according to the wanted row heights only
		object dummy = this.RowHeights; // initializes RowHeights
		dummy = this.BorderWeight;
		int h = 0;
		createCells();
		// loop through the rows and count the aggregate height.
		for(int c = 0; c < rows; c++)
			h += rowHeights[c];
		// Internal borders only: with heights 50 and 100 and border weight 3, the height is 150 +
		// 1*3 = 153.
		base.Height = h + (rows-1) * BorderWeight; 
		propertyValues[HeightID].state = State.Updated; // a kludge to prevent updating this height if height is update from behind. 
		// later, we need to "totally" update the position of this component and the stuff it contains, so:
		base.Bottom = base.Top + height;
		propertyValues[BottomID].state = State.Updated;
		if(sourceProperty.state == State.Updating) 
			sourceProperty.state = State.Queried;
	}
// Horizontal position and width
	void updateHpos(int sourceID) {
		if(hPosUpdated) return;
		hPosUpdated = true;
		CmpProp sourceProperty = propertyValues[sourceID];
		sourceProperty.state = State.Updating;
		// update width, according to the wanted column widths only
		object dummy = this.ColumnWidths; // initializes ColumnWidths
		dummy = this.BorderWeight;
		int w = 0;
		createCells();
		// loop through the columns and count the aggregate width.
		for(int c = 0; c < columns; c++)
			w += columnWidths[c];
		// With widths 100 and 200 and border weight 3, the width is 300 + 3 = 303.
		base.Width = w + (columns-1) * BorderWeight;
		propertyValues[WidthID].state = State.Updated; // a kludge to prevent updating this width if width is update from behind. 
		// later, we need to "totally" update the position of this component and the stuff it contains, so:
		base.Right = base.Left + width;
		propertyValues[RightID].state = State.Updated;
		if(sourceProperty.state == State.Updating) 
			sourceProperty.state = State.Queried;	
	}

	/// <summary>
	/// Places cells column by column, advancing by each size plus borderWeight. With left 10,
	/// widths 100 and 200, and weight 3, column 0 spans 10–110 and column 1 spans 113–313.
	/// </summary>
	public override void ComponentUpdated() {
		base.ComponentUpdated();
		createCells();
		int x = left;
		for(int c = 0; c < columns; c++) {
			int y = top;
			for(int r = 0; r < rows; r++) {
				PanelCell cell = panelCells[c, r];
				cell.Left = x;
				cell.Width = columnWidths[c];
				cell.Right = cell.left + cell.width;
				cell.Top = y;
				cell.Height = rowHeights[r];
				cell.Bottom = cell.top + cell.height;
				y += rowHeights[r] + borderWeight;
				cell.backColor = backColor;
				// Cells take the grid's background and are marked anonymous like the borders.
				cell.Anonymous = true;
				cell.AddToCanvas(Canvas);
			}
			x += columnWidths[c] + borderWeight;
		}
		for(int c = 0; c < columns; c++) {
			// All cells in a column share the same left and width, so the row-0 cell gives the
			// column's right edge; rows likewise use column 0.
			vBorders[c].setPos(panelCells[c, 0].right);
			vBorders[c].AddToCanvas(canvas);
		}
		for(int r = 0; r < rows; r++) {
			hBorders[r].setPos(panelCells[0, r].bottom);
			hBorders[r].AddToCanvas(canvas);
		}
	}

	// CELL METHOD, PROPERTIES AND EVENT HANLDERS
	[VisPropAtt(VisPropAtt.PropertyType.Method, null,
		ShowInitially = false,
		ShortHelp = "(c, r) The cell in column c, row r. Place a component in a cell like this: Canvas: Cell(0, 2)"
	)]
	public Canvas Cell(int column, int row) {
		// Out-of-range indices are logged and clamped instead of throwing. With two columns,
		// column 5 becomes 1 and -1 becomes 0.
		createCells();
		if(column < 0 || column >= columns) {
			ErrorLogging.Log(ErrorMode.ErrorExit, Priority.High, VisEngine.curTemplate, VisEngine.curTplProp, 
				 "Column index is " + column + ". Must be between 0 and " + (columns - 1), null, Index());
			column = column < 0 ? 0 : columns -1 ;
		} 
		if(row < 0 || row >= rows) {
			ErrorLogging.Log(ErrorMode.ErrorExit, Priority.High, VisEngine.curTemplate, VisEngine.curTplProp, 
				 "Row index is " + row + ". Must be between 0 and " + (rows - 1), null, Index());
			row = row < 0 ? 0 : rows -1 ;
		} 
		return panelCells[column, row];
	}

	// PROPETIES	
	[VisPropAtt(VisPropAtt.PropertyType.Property, "100, 200", ShowInitially = true, Position = 1, ShortHelp = "Width of my columns excluding the borders. Example with three columns: 20, Form!Width-78, Init 50")]
	public int[] ColumnWidths {
		get {
			CmpProp propVal = propertyValues[ColumnWidthsID];
			// Once the property is Updated the cached array is returned without evaluating again.
			if(propVal.state >= State.Updated) return columnWidths;
			TplProperty tpr = tpl.valPropArray[PanelGrid.ColumnWidthsID];	
			// An empty result falls back to the defaults. The array is reallocated only when the
			// entry count changes; otherwise it is overwritten in place.
			object[] par = EvalListProp(tpr, propVal, this.columnWidths);
			if(par.Length < 1) {
				columnWidths = new int[]{100, 200};
			}  else {
				if(par.Length != columnWidths.Length) 
					columnWidths = new int[par.Length];
				for(int i = 0; i < columnWidths.Length; i++) {
					// Each entry converts with a fallback of 100, and any value below the minimum
					// is logged and raised to it. With minimum 4, an entry of 2 becomes 4.
					columnWidths[i] = base.toInt32(par[i], 100);
					if(columnWidths[i] < MinCellWidth) {
						ErrorLogging.Log(ErrorMode.ErrorExit, Priority.High, tpl, "ColumnWidths", 
							"ColumnWidth is " + columnWidths[i] + ". Must be larger than " + minCellWidth, null, Index());
						columnWidths[i] = minCellWidth;
					}
				}
			}
			return columnWidths;
		}
	}
	
	[VisPropAtt(VisPropAtt.PropertyType.Property, "50, 100", ShowInitially = true, Position = 2, ShortHelp = "Height of my rows excluding the borders. Example with three rows: 20, Form!Height-100, Init 50")]
	public int[] RowHeights {
		get {
			CmpProp propVal = propertyValues[RowHeightsID];
			if(propVal.state >= State.Updated) return rowHeights;
			TplProperty tpr = tpl.valPropArray[PanelGrid.RowHeightsID];	
			object[] par = EvalListProp(tpr, propVal, this.rowHeights);
			// Unlike ColumnWidths, the empty case also replaces par, so the shared loop below
			// fills in the defaults 50 and 100.
			if(par.Length < 1) {
				rowHeights = new int[]{50, 100};
				par = new object[]{50, 100};
			}  else if (par.Length != rowHeights.Length) 
					rowHeights = new int[par.Length];
			for(int i = 0; i < rowHeights.Length; i++) {
					rowHeights[i] = base.toInt32(par[i], 50);
					if(rowHeights[i] < MinCellHeight) {
						ErrorLogging.Log(ErrorMode.ErrorExit, Priority.High, tpl, "RowHeights", 
							"RowHeight is " + rowHeights[i] + ". Must be larger than " + minCellHeight, null, Index());
						rowHeights[i] = minCellHeight;
					}
			}
			return rowHeights;
		}
	}
		
	/// <summary>
	/// Grids default to a border weight of 3 pixels.
	/// </summary>
	public override int borderWeightDefault {
		get {return 3;}
	}
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, PropertyCategory = "Common", ReadOnly = false, ShowInitially = false, ShortHelp = "Border thickness around my cells. Default: 3.", Position=13)]
	public override int BorderWeight {get {return base.BorderWeight;} }
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, PropertyCategory = "Common", ReadOnly = false, ShowInitially = false, ShortHelp = "Border color of my cells. Default: Color.Black.", Position=12)]
	public override Color BorderColor {get {return base.BorderColor;} set { base.BorderColor = value;} }
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, PropertyCategory = "Common", ReadOnly = false, ShowInitially = false, ShortHelp = "Inner color of my cells.", Position=11)]
	public override Color BackColor {get {return base.BackColor;} set { base.BackColor = value;} }

	[VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially = false, ShortHelp = "User cannot drag the columns smaller than this. Example: 4")]
	public int MinCellWidth { 
		get {
			CmpProp p = propertyValues[MinCellWidthID];
			if(p.state >= State.Updated) return minCellWidth;
			// Evaluates to a positive integer with a fallback of 4, and stores it through the
			// setter, which marks the property Updated so later reads come from the cache.
			this.MinCellWidth = this.toPosInt32(this.EvalProp(MinCellWidthID, 4), 4);
			return minCellWidth;
		} 
		set { 
			minCellWidth = value;
			SetUpdated(ref propertyValues[MinCellWidthID]);
		} 
	}
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially = false, ShortHelp = "User cannot drag the rows smaller than this. Example: 4")]
	public int MinCellHeight { 
		get {
			CmpProp p = propertyValues[MinCellHeightID];
			if(p.state >= State.Updated) return minCellHeight;
			// Same caching scheme as MinCellWidth, with the same fallback of 4.
			this.MinCellHeight = this.toPosInt32(this.EvalProp(MinCellHeightID, 4), 4);
			return minCellHeight;
		} 
		set { 
			minCellHeight = value;
			SetUpdated(ref propertyValues[MinCellHeightID]);
		} 
	}

// LAYOUT
	[VisPropAtt(VisPropAtt.PropertyType.Property, " ' Sum of row heights and internal borders (automatic)", PropertyCategory = "Common", ShowInitially = false, ReadOnly = true, Position=7, ShortHelp = "Pixels from the top of the grid area inside the border to the bottom inside the border. Read-only.")]
	public override int Height {get { updateVpos(VisComponent.HeightID); return height;}}
	/// <summary>
	/// Each of these getters passes its own ID to updateVpos or updateHpos, so that property is the
	/// one marked Updating. Only the first read in a pass does the work.
	/// </summary>
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, LongHelp="Number of pixels from my canvas top to my bottom inside the border.", PropertyCategory = "Common", ReadOnly = false, ShowInitially = false, ShortHelp = "Pixels from my canvas top to my bottom inside the border.", Position=7)]
	public override int Bottom {get { updateVpos(VisComponent.BottomID); return bottom;}} 
	[VisPropAtt(VisPropAtt.PropertyType.Property, " ' Sum of column widths and internal borders (automatic)", PropertyCategory = "Common", ShowInitially = false, ReadOnly = true, Position=6, ShortHelp = "Pixels from the left of the grid area inside the border to the right inside the border. Read-only.") ]
	public override int Width { get {updateHpos(VisComponent.WidthID); return width;}}
	[VisPropAtt(VisPropAtt.PropertyType.Property, null, PropertyCategory = "Common", ReadOnly = false, ShowInitially = false, ShortHelp = "Pixels from my canvas left to my right inside the border.", Position=10)]
	public override int Right {get {updateHpos(VisComponent.RightID); return right;}}

	// EVENT HANDLERS
	[VisPropAtt(VisPropAtt.PropertyType.EventHandler,
		null, 
		Position = -9, 
		PropertyCategory="EventHandler",
		ReadOnly=false, 
		ShortHelp="Occurs when user has dragged a border.")]
	public void BordersChanged(Object sender, System.EventArgs e) {ExecuteHandler("BordersChanged", true);}
	/// <summary>
	/// Both handlers only forward to ExecuteHandler by name; the border strips call ExecuteHandler
	/// with the same names during drags.
	/// </summary>
	[VisPropAtt(VisPropAtt.PropertyType.EventHandler,
		null, 
		Position = -10, 
		PropertyCategory="EventHandler",
		ReadOnly=false, 
		ShortHelp="Occurs repeatedly while user drags a border.")]
	public void BordersChanging(Object sender, System.EventArgs e) {ExecuteHandler("BordersChanging", true);}

	// PAINT
	public override void Paint (PaintEventArgs e) {
		// The vertical lines sit at each column's right edge and the horizontal lines at each
		// row's bottom, offset by half the weight so they cover the gap between cells. A physical
		// weight of 3 gives an offset of (3+1)/2 = 2.
		if(!visible) return; 
		e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
		PanelCell cell;
		int halfBorderWeight = (PhyS(borderWeight) + 1) / 2;
		// A weight of zero after scaling draws nothing.
		if(PhyS(borderWeight) > 0 ) {
			for(int c = 0; c < columns; c++) {
				cell = panelCells[c, 0];
				e.Graphics.DrawLine(new Pen(BorderColor, PhyS(borderWeight)), 
					RelativeX(cell.right - 1) + halfBorderWeight, RelativeY(top),
					RelativeX(cell.right - 1) + halfBorderWeight, RelativeY(bottom - 1) + PhyS(borderWeight));
			}
			for(int r = 0; r < rows; r++) {
				cell = panelCells[0, r];
				e.Graphics.DrawLine(new Pen(BorderColor, PhyS(borderWeight)), 
					RelativeX(left), (RelativeY(cell.bottom - 1) + halfBorderWeight),
					RelativeX(right - 1), RelativeY(cell.bottom - 1) + halfBorderWeight);
			}
			
			// The left and top outer lines are drawn separately. The right and bottom outer lines
			// are the last column's and last row's lines from the loops above.
			e.Graphics.DrawLine(new Pen(BorderColor, PhyS(borderWeight)), 
				RelativeX(left) - halfBorderWeight, RelativeY(top) - borderWeight,
				RelativeX(left) - halfBorderWeight, RelativeY(bottom - 1) + PhyS(borderWeight));
			e.Graphics.DrawLine(new Pen(BorderColor, PhyS(borderWeight)), 
				RelativeX(left), RelativeY(top) -  halfBorderWeight,
				RelativeX(Right - 1) + PhyS(borderWeight), RelativeY(top) - halfBorderWeight);
		}
	}
}

/// <summary>
/// A canvas for a single cell, addressed by column and row so that components can be placed in it.
/// </summary>
[VisClassAtt(ToolboxCategory = "Control", ShowInToolbox = false)]
public class PanelCell: Canvas {

	private PanelGrid pGrid;
	public int iColumn = 0;
	public int iRow = 0;

	public PanelCell(int targetCount, System.Data.DataRow row, VisTool.Template tpl, int iColumn, 
		int iRow, PanelGrid pGrid): base(targetCount, row, tpl){
		// Shares the grid's property array instead of keeping its own values.
		this.propertyValues = pGrid.propertyValues;
		this.Anonymous = true;
		this.iColumn = iColumn;
		this.iRow = iRow;
		this.pGrid = pGrid;
		ScrollableControl spc = this.GuiInstance as ScrollableControl;
		spc.AutoScroll = false;
	}
	
	/// <summary>
	/// Builds the formula that places a component here. For template G, cell (0, 2) gives "G !
	/// Cell(0, 2)", the same syntax the Cell method's help shows.
	/// </summary>
	public override string GetCanvasFormula() {
		return pGrid.tpl.Name + " ! Cell(" + iColumn + ", " + iRow + ")";
	}
}


/// <summary>
/// An invisible, movable strip over a column's right border that turns mouse drags into width
/// changes.
/// </summary>
public class VBorder: VisComponent {
	private PanelGrid panelGrid;
	private int iColumn;

	public VBorder(PanelGrid panelGrid, int iColumn) {	
		tpl = panelGrid.tpl;
		this.propertyValues = panelGrid.propertyValues;
		this.Anonymous = true;
		this.panelGrid = panelGrid;
		this.iColumn = iColumn;
		visible = true;
		zOrder = panelGrid.ZOrder + 1;
		movable = true;
	}

	public void setPos(int pos) {
		// The hit strip starts 3 pixels before the edge and is at least 6 wide. For edge 110 and
		// weight 3, it spans 107–113.
		left = pos - 3;
		width = Math.Max(6, panelGrid.BorderWeight);
		right = left + width;
		top = panelGrid.Top;
		// Reading Height triggers the grid's vertical update if that has not run yet.
		height = panelGrid.Height;
		bottom = top + height;
	}

	public override void MouseMove(Object sender, MouseEventArgs e) {
		// Only a drag already in progress continues, and only columns whose width entry is marked
		// Init can be resized.
		if(Moving == Move.No) return; 
		Moving = Move.Yes;
		if(! panelGrid.columnExpressions.expressions[iColumn].Init) return;
		// The change is measured from the mouse position stored at the previous move. A move that
		// would push the width below minCellWidth is ignored, so the delta keeps accumulating.
		int deltaX = base.LogicalX(e.X) - SystemItems.MouseX;
		if(panelGrid.columnWidths[iColumn] + deltaX < panelGrid.minCellWidth) return;
		int oldWidth = panelGrid.width;
		Left += deltaX;
		panelGrid.columnWidths[iColumn] += deltaX;

		// Clearing the flag makes the Width getter below recompute the grid width from the edited
		// columnWidths.
		panelGrid.hPosUpdated = false;
		panelGrid.ComponentUpdated();

		// The repaint uses the larger of the old and new widths, so shrinking also erases the area
		// that was vacated.
		if(panelGrid.Width > oldWidth) oldWidth = panelGrid.width;
		panelGrid.Canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(panelGrid.left) - PhyS(panelGrid.borderWeight), RelativeY(panelGrid.top) - PhyS(panelGrid.borderWeight), 
																								 PhyS(oldWidth + 2*panelGrid.borderWeight), PhyS(panelGrid.height + 2*panelGrid.borderWeight)));
		// Stores the current position, so the next move's delta is relative to this one.
		updateMouseVariables(e);
		panelGrid.ExecuteHandler("BordersChanging", true);
	}

	public override void MouseUp(Object sender, MouseEventArgs e) {
		// BordersChanged fires only if at least one move happened during the press; the mouse
		// capture is then released.
		if(Moving == Move.Yes) {
			panelGrid.ExecuteHandler("BordersChanged", true);
		}
		Moving = Move.No;
		canvas.GuiInstance.Capture = false;
	}
	
	/// <summary>
	/// The split cursor appears only over borders that can be dragged.
	/// </summary>
	public override void MouseEnter(Object sender, EventArgs e) {
		if(panelGrid.columnExpressions.expressions[iColumn].Init)
			canvas.GuiInstance.Cursor = Cursors.VSplit;
	}

	/// <summary>
	/// Leaving the strip ends any drag.
	/// </summary>
	public override void MouseLeave(Object sender, EventArgs e) { 
			canvas.GuiInstance.Cursor = Cursors.Arrow;
			Moving = Move.No;
	}
	
}

/// <summary>
/// Mirrors VBorder for a row's bottom border, changing row heights instead of column widths.
/// </summary>
public class HBorder: VisComponent {
	private PanelGrid panelGrid;
	private int iRow;

	public HBorder(PanelGrid panelGrid, int iRow) {	
		tpl = panelGrid.tpl;
		this.propertyValues = panelGrid.propertyValues;
		this.Anonymous = true;
		this.panelGrid = panelGrid;
		this.iRow = iRow;
		visible = true;
		zOrder = panelGrid.ZOrder + 1;
		movable = true;
	}

	public void setPos(int pos) {
		top = pos - 3;
		height = Math.Max(6, panelGrid.BorderWeight);
		bottom = top + height;
		left = panelGrid.Left;
		width = panelGrid.Width;
		right = left + width;
	}

	public override void MouseMove(Object sender, MouseEventArgs e) {
		if(Moving == Move.No) return; 
		Moving = Move.Yes;
		// Capturing the mouse keeps move events coming while the pointer leaves the thin strip.
		canvas.GuiInstance.Capture = true;
		if(! panelGrid.rowExpressions.expressions[iRow].Init) return;
		int deltaY = base.LogicalY(e.Y) - LogS(SystemItems.MouseY);
		if(panelGrid.rowHeights[iRow] + deltaY < panelGrid.minCellHeight) return;
		int oldHeight = panelGrid.height;
		// Moves the strip by the delta before the layout re-runs and places it again.
		top += deltaY;
		panelGrid.rowHeights[iRow] += deltaY;

		// Clearing the flag makes the next height query recompute the grid extent.
		panelGrid.vPosUpdated = false;
		panelGrid.ComponentUpdated();

		// Takes the larger of the old and new heights, so a shrinking grid's vacated area is
		// repainted.
		if(panelGrid.height > oldHeight) oldHeight = panelGrid.height;
		panelGrid.Canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(panelGrid.left) - PhyS(panelGrid.borderWeight), RelativeY(panelGrid.top) - PhyS(panelGrid.borderWeight), 
																								 PhyS(panelGrid.width) + 2*PhyS(panelGrid.borderWeight), PhyS(oldHeight + 2*panelGrid.borderWeight)));
		updateMouseVariables(e);
		panelGrid.ExecuteHandler("BordersChanging", true);
	}

	/// <summary>
	/// Same release rule as VBorder: BordersChanged fires only after an actual move.
	/// </summary>
	public override void MouseUp(Object sender, MouseEventArgs e) {
		if(Moving == Move.Yes) {
			panelGrid.ExecuteHandler("BordersChanged", true);
		}
		Moving = Move.No;
		canvas.GuiInstance.Capture = false;
	}
	
	/// <summary>
	/// The split cursor appears only over rows whose height entry is marked Init.
	/// </summary>
	public override void MouseEnter(Object sender, EventArgs e) {
		if(panelGrid.rowExpressions.expressions[iRow].Init)
			canvas.GuiInstance.Cursor = Cursors.HSplit;
	}
	
	/// <summary>
	/// Leaving the strip restores the arrow cursor and ends any drag.
	/// </summary>
	public override void MouseLeave(Object sender, EventArgs e) { 
			canvas.GuiInstance.Cursor = Cursors.Arrow;
			Moving = Move.No;
	}
}
}
