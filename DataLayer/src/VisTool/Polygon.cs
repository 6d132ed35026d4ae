/*
 * Draws a polygon given as a start point plus lists of X and Y increments. Xpositions and
 * Ypositions evaluate their list formulas and substitute defaults when fewer than two values come
 * back. Each getter accumulates the increments to find its axis extent. PointCount, the number of
 * points Paint draws, is set only after both lists have been evaluated, whichever runs second. The
 * bound getters just force the matching list. The drop handlers rewrite only the first value of a
 * list formula.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
namespace VisTool {
  [VisClassAtt(ToolboxCategory="Control", ShortHelp="A polygon with a starting point and a list of increments", Icon="polygon.png")]
  public class Polygon: VisComponent {
    public static int XpositionsID;		// X position list
    /// <summary>
    /// Holds the start value followed by increments, not absolute positions.
    /// </summary>
    public int[] xpositions = new int[0];
    public static int YpositionsID;		// Y position list
    public int[] ypositions = new int[0];
    public static int FillID;			// fill interior
    public bool fill = false;
    int PointCount = 0;			//min(number of Xpositions, number of Ypositions)

    // Constructor
    public Polygon(int targetCount, DataRow row, Template tpl): base(targetCount, row, tpl) {}  

    /// <summary>
    /// Evaluates the list once, converts each entry to int, and sets Left, Width and Right from the
    /// running sums.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, Position=3, ShortHelp="The starting X position and a list of X increments, e.g. a V starting at (40, 30): 40, 10, 10")]
    public int[] Xpositions {
      get {
	CmpProp property = propertyValues[XpositionsID];
	CmpProp yProp = propertyValues[YpositionsID];
	if (property.state >= PropState.Evaluating) return xpositions;
	TplProperty formulaProp = tpl.valPropArray[XpositionsID];
	object[] xps = EvalListProp(formulaProp, property, xpositions);
	// Fewer than two values logs a STOP error and falls back to a start of 30 with two steps of
	// 10.
	if (xps.Length < 2) {
	  ErrorLogging.Log(ErrorMode.STOP, Priority.HIGH, VisEngine.curTemplate, "Xpositions", "There must be at least two Xpositions", null, Index());
	  xpositions = new int[] {30, 10, 10};
	  xps = new object[] {30, 10, 10};
	} else {
	  // The array is reallocated only when the count changes. Otherwise the existing array is
	  // overwritten in place.
	  if (xps.Length != xpositions.Length)	xpositions = new int[xps.Length];
	}
	// When Ypositions has already been evaluated, this getter runs second and sets PointCount from
	// both lengths, reporting a mismatch.
	if (yProp.state >= PropState.Evaluating) {	// Ypositions already defined
	  PointCount = Math.Min(xpositions.Length, ypositions.Length);	// PointCount was set in y.
	  if (xpositions.Length != ypositions.Length) ErrorLogging.Log(ErrorMode.STOP, Priority.HIGH, VisEngine.curTemplate, "Xpositions", "There are " + ypositions.Length + " Ypositions and " + xpositions.Length + " Xpositions. Must be the same.", null, Index());
	}
	// Example: 40, 10, 10 gives running x 40, 50, 60, so left is 40, right is 60 and width is 20.
	int xx = xpositions[0] = toInt32(xps[0], 30);
	left = right = xx;
	for (int i = 1; i < xpositions.Length; i++) {
	  int dx = xpositions[i] = toInt32(xps[i], 10);
	  xx += dx;
	  if (left > xx) left = xx;
	  if (right < xx) right = xx;
	}
	Left = left;
	Width = right - left;
	Right = right;
	// When this getter runs first, PointCount can only be lowered here. The other getter sets the
	// real value later.
	if (PointCount > xpositions.Length) PointCount = xpositions.Length;
	return xpositions;
      }
    }

    /// <summary>
    /// Same steps as Xpositions on the vertical axis. The fallback is 30, 15, -15, and bad entries
    /// default to 30 for the start and 15 for each step. Example: 30, 15, -15 gives running y 30,
    /// 45, 30, so top is 30 and bottom is 45.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, Position=2, ShortHelp="The starting Y position and a list of Y increments, e.g. a V starting at (40, 30): 30, 15, -15")]
    public int[] Ypositions {
      get {
	CmpProp xProp = propertyValues[XpositionsID];
	CmpProp property = propertyValues[YpositionsID];
	if (property.state >= PropState.Evaluating) return ypositions;
	TplProperty formulaProp = tpl.valPropArray[YpositionsID];
	object[] vals = EvalListProp(formulaProp, property, ypositions);
	if (vals.Length < 2) {
	  ErrorLogging.Log(ErrorMode.STOP, Priority.HIGH, VisEngine.curTemplate, "Ypositions", "There must be at least two Ypositions", null, Index());
	  ypositions = new int[] {30, 15, -15};
	  vals = new object[] {30, 15, -15};
	} else {
	  if (vals.Length != ypositions.Length)	ypositions = new int[vals.Length];
	}
	if (xProp.state >= PropState.Evaluating) {	// Xpositions already defined
	  PointCount = Math.Min(xpositions.Length, ypositions.Length);	// PointCount was set in x.
	  if (xpositions.Length != ypositions.Length) ErrorLogging.Log(ErrorMode.STOP, Priority.HIGH, VisEngine.curTemplate, "Xpositions", "There are " + ypositions.Length + " Ypositions and " + xpositions.Length + " Xpositions. Must be the same.", null, Index());
	}
	int yy = ypositions[0] = toInt32(vals[0], 30);
	top = bottom = yy;
	for (int i = 1; i < ypositions.Length; i++) {
	  int dy = ypositions[i] = toInt32(vals[i], 15);
	  yy += dy;
	  if (top > yy) top = yy;
	  if (bottom < yy) bottom = yy;
	}
	Top = top;
	Height = bottom - top;
	Bottom = bottom;
	if (PointCount > ypositions.Length) PointCount = ypositions.Length;
	return ypositions;
      }
    }

    /// <summary>
    /// Read lazily like the other properties. Paint uses the fill field, so Fill must have been
    /// evaluated first.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, Position=4, ShortHelp="When true, I fill the polygon with BackColor.")]
    public virtual bool Fill {
      get {
	CmpProp property = propertyValues[FillID];
	if (property.state >= PropState.Evaluating) return fill;
	Fill = toBool(EvalProp(FillID, false), false);
	return fill;
      }
      set {
	fill = value;
	SetUpdated(ref propertyValues[FillID]);
      }
    }

    /// <summary>
    /// Each bound getter only forces the matching list getter, which fills these bound fields as a
    /// side effect.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The top of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, Position=5, ShortHelp="The top of the entire polygon.")]
    public override int Top {
      get {
	int[] ys = Ypositions;
	return top;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The height of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, Position=6, ShortHelp="The height of the entire polygon.")]
    public override int Height {
      get {
	int[] ys = Ypositions;
	return height;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The bottom of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="The bottom of the entire polygon.", Position=7)]
    public override int Bottom {
      get {
	int[] ys = Ypositions;
	return bottom;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The left of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="The left of the entire polygon.", Position=8)]
    public override int Left {
      get {
	int[] xs = Xpositions;
	return left;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The width of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="The width of the entire polygon.", Position=9)]
    public override int Width {
      get {
	int[] xs = Xpositions;
	return width;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' The right of the entire polygon (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="The right of the entire polygon.", Position=10)]
    public override int Right {
      get {
	int[] xs = Xpositions;
	return right;
      }
    }


    /// <summary>
    /// Moves the polygon vertically by rewriting only the first Ypositions value. An empty formula
    /// gets a default V at the drop position. A formula that is not a plain list returns false,
    /// leaving it unchanged.
    /// </summary>
    public static bool SetTopFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int pos, int oldPos) {
      TplProperty prop = tpl.valPropArray[YpositionsID];
      if (prop.Formula == null) { prop.Formula = pos + ", 15, -15"; return true; }
      ExpressionList el = prop.expr as ExpressionList;
      if (el  == null) return false;
      // The loop leaves commaToken on the last token before the first comma, and restOfFormula
      // starts at that comma.
      Token commaToken = prop.startChain;	// token for the first Y value
      while (commaToken.next.val != ",") commaToken = commaToken.next;	// skip to the comma
      Token restOfFormula = commaToken.next;
      // Cutting the chain here means the token chain of prop now ends after the first value when
      // AdjustConstant runs.
      commaToken.next = new Token(0);		// (Pad) to make GetFormulaFromTokens special case work for the 2nd Ypositions value.
      commaToken.next.kind = Parser.TkKind.PAD;
      string fstYpos = AdjustConstant(prop, pos, oldPos);
      // The adjusted first value is joined with the untouched text from the first comma on, and
      // the result replaces the formula.
      string newYpos = fstYpos + Parser.GetFormulaFromTokens(restOfFormula);
      VisEngine.CreateOrSetTemplateProperty(prop.tpl, prop.Name, newYpos);
      return true;
    }
    /// <summary>
    /// Extent comes from the increments, so a height change has no formula to edit. SetWidthFormula
    /// likewise returns true only when the value is unchanged.
    /// </summary>
    public static bool SetHeightFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int pos, int oldPos) {
      return pos == oldPos;
    }
    /// <summary>
    /// Horizontal counterpart of SetTopFormula, acting on the Xpositions formula with a default of
    /// pos, 10, 10.
    /// </summary>
    public static bool SetLeftFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int pos, int oldPos) {
      TplProperty prop = tpl.valPropArray[XpositionsID];
      if (prop.Formula == null) { prop.Formula = pos + ", 10, 10"; return true; }
      ExpressionList el = prop.expr as ExpressionList;
      if (el  == null) return false;
      Token commaToken = prop.startChain;	// token for the first X value
      while (commaToken.next.val != ",") commaToken = commaToken.next;	// skip to the comma
      Token restOfFormula = commaToken.next;
      commaToken.next = new Token(0);		// (Pad) to make GetFormulaFromTokens special case work for the 2nd Xpositions value.
      commaToken.next.kind = Parser.TkKind.PAD;
      string fstXpos = AdjustConstant(prop, pos, oldPos);
      string newXpos = fstXpos + Parser.GetFormulaFromTokens(restOfFormula);
      VisEngine.CreateOrSetTemplateProperty(prop.tpl, prop.Name, newXpos);
      return true;
    }
    public static bool SetWidthFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int pos, int oldPos) {
      return pos == oldPos;
    }
    // Draw curve through array of positions.
    // Curve does not need to be horizontal or vertical.
    public override void Paint(PaintEventArgs e) {
      // Converts the start point plus increments into absolute points, drawing only the first
      // PointCount of them.
      if(!visible) return;
      System.Drawing.Drawing2D.GraphicsPath p = new System.Drawing.Drawing2D.GraphicsPath();
      e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
      // PointCount must already be set by evaluating both lists, because it sizes the point array.
      PointF[] points = new PointF[PointCount];
      int xx = xpositions[0];
      int yy = ypositions[0];
      points[0] = new Point(RelativeX(xx), RelativeY(yy));
      for (int i = 1; i < PointCount; i++) {
	xx += xpositions[i];
	yy += ypositions[i];
	points[i] = new Point(RelativeX(xx), RelativeY(yy));
      }
      // AddLines leaves the figure open, so the outline has no closing edge. FillPath still fills
      // it as if closed.
      p.AddLines(points);
      Pen pen = new Pen(BorderColor);
      pen.Width = PhyS(borderWeight);
      e.Graphics.DrawPath(pen, p);
      // The fill is drawn after the outline, so it covers the inner half of the stroke.
      if (fill) {
	Brush brush = new SolidBrush(backColor);
	e.Graphics.FillPath(brush, p);
	brush.Dispose();
      }
      p.Dispose();
      pen.Dispose();
    }
  }
}
