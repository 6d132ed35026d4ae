/*
 * Draws a line chart from a bundle of GraphPoint components. Each point draws a line to the next
 * visible point in its bundle and then a circle at its own position. Root names the bundle, and it
 * defaults to the rows value when its formula is empty. Every other property getter reads Root
 * first, so the bundle is known before their formulas run. Each property is evaluated lazily and
 * cached once its state reaches Evaluating. GetVPos and GetPoint binary-search the bundle by HPos,
 * and the bounds cover both the circle and the line to the next point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace VisTool
{
  [VisClassAtt(ToolboxCategory="Control", Icon="graphpoint.png", ShortHelp="One or more bundles of points (circles) connected with lines. Invisible points are ignored.")]
  public class GraphPoint:VisComponent {
    public static int RootID;		// BundleRef for all GraphPoint components.
    /// <summary>
    /// Set only through the Root setter. nextVisible, GetVPos and GetPoint read this field
    /// directly.
    /// </summary>
    private BundleRef root;
    public static int VPosID;		// vertical position of the point.
    private int vPos;
    public static int HPosID;		// horizontal position of the point.
    private int hPos;
    public static int LineColorID;	// color of line from the point to the next point.
    public Color lineColor;
    public static int LineWeightID;	// weight of the line
    private int lineWeight;
    public static int PointColorID;	// color of the point.
    public Color pointColor;
    public static int PointSizeID;	// weight of the point
    /// <summary>
    /// Starts at 5, the same default the PointSize getter uses when its formula gives no usable
    /// value.
    /// </summary>
    private int pointSize = 5;

    // Constructor
    public GraphPoint(int targetCount, DataRow row, Template tpl): base(targetCount, row, tpl) {
      // The Root formula is checked when the component is built: an empty formula or a Find
      // expression is accepted, and any other expression logs a STOP error.
      TplProperty rootProp =  tpl.valPropArray[RootID];
      if (rootProp.expr == null || rootProp.expr is FindExpr) return;
      ErrorLogging.Log(ErrorMode.STOP, Priority.HIGH, VisEngine.curTemplate, rootProp, "Root must be empty or a Find formula", rootProp.startChain, Index());
    }
    /// <summary>
    /// Scans the bundle forward from position root.index and returns the first visible GraphPoint
    /// after it. It returns null when there is no Root or no visible point follows, and callers
    /// then skip the line.
    /// </summary>
    private GraphPoint nextVisible() {
      if (root == null) return null;
      int i = root.index;
      while ((++i) < root.bundle.Instances.Count) {
	GraphPoint g =  (GraphPoint)root.bundle.Instances[i].cmp;
	if (g.Visible) return g;
      }
      return null;
    }

    /// <summary>
    /// Evaluates Root first, then searches the whole bundle with getVP.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Method, null, ShowInitially=false, ShortHelp="(x) The vertical position corresponding to pixel position x on the Canvas.", LongHelp="(x) The vertical position corresponding to pixel position x on the Canvas.\r\nAssumes that HPos increases in the bundle. Uses linear interpolation.")]
    public double GetVPos(double x) {
      // Call out Root in case it's an unparsed ExpressionList
      BundleRef br = Root;		// Find expression may have been unparsed.
      int last = root.bundle.Instances.Count - 1;
      return getVP(root.bundle.Instances, 0, last, x);
    }
    /// <summary>
    /// Narrows [first, last] by halving on HPos until two points remain, then interpolates linearly
    /// between them. Example with HPos 0, 10, 20 and VPos 100, 200, 300 at x = 15: middle is 1, x
    /// is not below 10, so the search recurses on (1, 2) and returns 200 + 5 * 100 / 10 = 250.
    /// </summary>
    private double getVP(List<CmpProp> list, int first, int last, double x) {
      GraphPoint f = (GraphPoint)list[first].cmp;
      // Moves the end points inward past invisible points while first < last, so interpolation
      // uses only visible neighbours at the ends.
      while (!f.Visible && first < last) { first++; f = (GraphPoint)list[first].cmp; }
      GraphPoint l = (GraphPoint)list[last].cmp;
      while (!l.Visible && first < last) { last--; l = (GraphPoint)list[last].cmp; }
      int middle = (first + last) / 2;
      // A single point or a zero HPos span returns the first VPos, so the division on the next
      // line never divides by zero.
      if (first == last || f.HPos == l.HPos) return f.VPos;
      // x outside the span extrapolates along the end segment. For the example above, x = -5
      // recurses to (0, 1) and gives 100 + (-5) * 100 / 10 = 50.
      if (first + 1 >= last) return f.VPos + (x - f.HPos) * (l.VPos - f.VPos) / (l.HPos - f.HPos);
      if (x < (list[middle].cmp as GraphPoint).HPos) return getVP(list, first, middle, x);
      return getVP(list, middle, last, x);
    }
    /// <summary>
    /// Evaluates Root first, then searches the whole bundle with getPoint.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Method, null, ShowInitially=false, ShortHelp="(x) The GraphPoint component corresponding to pixel position x on the Canvas.", LongHelp="(x) The last GraphPoint with HPos <= position x on the Canvas.\r\nAssumes that HPos increases in the bundle.")]
    public VisComponent GetPoint(double x) {
      // Call out Root in case it's an unparsed ExpressionList
      BundleRef br = Root;		// Find expression may have been unparsed.
      int last = root.bundle.Instances.Count - 1;
      return getPoint(root.bundle.Instances, 0, last, x);
    }
    private VisComponent getPoint(List<CmpProp> list, int first, int last, double x) {
      // An empty bundle returns null before any list index is read.
      if (list.Count == 0) return null;
      GraphPoint f = (GraphPoint)list[first].cmp;
      while (!f.Visible && first < last) { first++; f = (GraphPoint)list[first].cmp; }
      GraphPoint l = (GraphPoint)list[last].cmp;
      while (!l.Visible && first < last) { last--; l = (GraphPoint)list[last].cmp; }
      // Rounding up keeps middle above first, so each call shrinks the range. With HPos 0, 10, 20
      // and x = 15, middle is 2, x < 20 gives (1, 1), and point 1 is returned.
      int middle = (first + last+1)/2;
      // When x lies below every HPos, the search ends at (first, first) and returns that first
      // point.
      if (first >= last || f.HPos == l.HPos) return l;
      if (x < (list[middle].cmp as GraphPoint).HPos) return getPoint(list, first, middle - 1, x);
      return getPoint(list, middle, last, x);
    }

    /// <summary>
    /// Resolves the bundle this point belongs to. The setter stores the value and marks the
    /// property updated, which puts its state at or past Evaluating, so later reads return the
    /// stored value.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", ReadOnly=false, Position=1, ShortHelp="Empty for a single graph. For several bundles, the root component this point belongs to: Find lblA Where lblA.key = Me key . . . Order By . . .")]
    public BundleRef Root {
      get {
	CmpProp prop = propertyValues[RootID];
	// Once evaluation has begun, the cached field is returned, so a formula that refers back to
	// Root does not re-enter evaluation.
	if (prop.state >= PropState.Evaluating) return root;
	TplProperty tprop = tpl.valPropArray[RootID];
	// An empty formula makes every point share the component's own rows bundle, as a single graph.
	if (tprop.expr == null) {
	  Root = propertyValues[RowsID].Value as BundleRef;
	} else {
	  Root = EvalProp(RootID, null) as BundleRef;
	}
	return root;
      }
      set {
	root = value;
	SetUpdated(ref propertyValues[RootID]);
      }
    }

    /// <summary>
    /// Same lazy pattern as the other properties: return the cache when evaluated, otherwise read
    /// Root, evaluate with default 20 and store through the setter.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", ReadOnly=false, Position=9, ShortHelp="The vertical position of the point.")]
    public virtual int VPos {
      get {
	CmpProp property = propertyValues[VPosID];
	if (property.state >= PropState.Evaluating) return vPos;
	BundleRef r = Root;		// Ensure that Root is defined.
	VPos = toInt32(EvalProp(VPosID, 20), 20);
	return vPos;
      }
      set {
	vPos = value;
	SetUpdated(ref propertyValues[VPosID]);
      }
    }

    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", ReadOnly=false, Position=10, ShortHelp="The horizontal position of the point.")]
    public virtual int HPos {
      get {
	CmpProp property = propertyValues[HPosID];
	if (property.state >= PropState.Evaluating) return hPos;
	BundleRef r = Root;		// Ensure that Root is defined.
	HPos = toInt32(EvalProp(HPosID, 30), 30);
	return hPos;
      }
      set {
	hPos = value;
	SetUpdated(ref propertyValues[HPosID]);
      }
    }

    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", Position=11, ReadOnly=false, ShortHelp="The color of my line to the next point in the bundle.")]
    public virtual Color LineColor {
      get {
	CmpProp property = propertyValues[LineColorID];
	if (property.state >= PropState.Evaluating) return lineColor;
	BundleRef r = Root;		// Ensure that Root is defined.
	LineColor = toColor(EvalProp(LineColorID, System.Drawing.Color.Black), System.Drawing.Color.Black);
	return lineColor;
      }
      set {
	lineColor = value;
	SetUpdated(ref propertyValues[LineColorID]);
      }
    }

    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", Position=12, ReadOnly=false, ShortHelp="Pixels across my line.")]
    public virtual int LineWeight {
      get {
	CmpProp property = propertyValues[LineWeightID];
	if (property.state >= PropState.Evaluating) return lineWeight;
	BundleRef r = Root;		// Ensure that Root is defined.
	// LineWeight and PointSize go through toPosInt32 with defaults 1 and 5.
	LineWeight = toPosInt32(EvalProp(LineWeightID, 1), 1);
	return lineWeight;
      }
      set {
	lineWeight = value;
	SetUpdated(ref propertyValues[LineWeightID]);
      }
    }

    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", ReadOnly=false, ShortHelp="The color of the point (circle).", Position=13)]
    public virtual Color PointColor {
      get {
	CmpProp property = propertyValues[PointColorID];
	if (property.state >= PropState.Evaluating) return pointColor;
	BundleRef r = Root;		// Ensure that Root is defined.
	PointColor = toColor(EvalProp(PointColorID, System.Drawing.Color.Black), System.Drawing.Color.Black);
	return pointColor;
      }
      set {
	pointColor = value;
	SetUpdated(ref propertyValues[PointColorID]);
      }
    }

    [VisPropAtt(VisPropAtt.PropertyType.Property, null, ShowInitially=true, PropertyCategory="Special", ReadOnly=false, ShortHelp="Pixels across the point.", Position=14)]
    public virtual int PointSize {
      get {
	CmpProp property = propertyValues[PointSizeID];
	if (property.state >= PropState.Evaluating) return pointSize;
	BundleRef r = Root;		// Ensure that Root is defined.
	PointSize = toPosInt32(EvalProp(PointSizeID, 5), 5);
	return pointSize;
      }
      set {
	pointSize = value;
	SetUpdated(ref propertyValues[PointSizeID]);
      }
    }

    /// <summary>
    /// Example: VPos 100 and PointSize 10 give top 95. If the next visible point has VPos 50 and
    /// PointSize 9, top becomes min(50 + 3, 95) = 53.
    /// </summary>
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Top of the point including the line to the next point (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, Position=5, ShortHelp="Top of the point including the line to the next point.")]
    public override int Top {
      get {
	top = VPos - PointSize/2;	// VPos always returns a computed value.
	GraphPoint np = nextVisible();
	if (np != null) {
	  top = Math.Min(np.VPos + np.PointSize/3, top);
	}
	base.Top = top;
	return top;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Height of the point including the line to the next point. (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, Position=6, ShortHelp="Height of the point including the line to the next point.")]
    public override int Height {
      get {
	// Reads Bottom and Top, so both are recomputed on every read of Height.
	base.Height = Bottom - Top;
	return height;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Bottom of the point including the line to the next point. (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Bottom of the point including the line to the next point.", Position=7)]
    public override int Bottom {
      get {
	// With integer halving, odd sizes extend one pixel more below the centre than above: size 5
	// gives VPos - 2 to VPos + 3.
	bottom = VPos - PointSize/2 + pointSize;	// VPos always returns a computed value.
	GraphPoint np = nextVisible();
	if (np != null) {
	  bottom = Math.Max(np.VPos - np.PointSize/3, bottom);
	}
	base.Bottom = bottom;
	return bottom;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Left of the point including the line to the next point. (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Left of the point including the line to the next point.", Position=8)]
    public override int Left {
      get {
	left = HPos - PointSize/2;	// HPos always returns a computed value.
	GraphPoint np = nextVisible();
	if (np != null) {
	  left = Math.Min(np.HPos + np.PointSize/3, left);
	}
	base.Left = left;
	return left;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Width of the point including the line to the next point. (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Width of the point including the line to the next point.", Position=9)]
    public override int Width {
      get {
	base.Width = Right - Left;
	return width;
      }
    }
    [VisPropAtt(VisPropAtt.PropertyType.Property, " ' Right of the point including the line to the next point. (Internal formula)", PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Right of the point including the line to the next point.", Position=10)]
    public override int Right {
      get {
	// Mirrors Bottom on the horizontal axis, and Left mirrors Top. The next point widens the box
	// only when it lies further out than this point's circle.
	right = HPos - PointSize/2 + pointSize;	// HPos always returns a computed value.
	GraphPoint np = nextVisible();
	if (np != null) {
	  right = Math.Max(np.HPos - np.PointSize/3, right);
	}
	base.Right = right;
	return right;
      }
    }


    // Drop updates the VPosID formula.
    public static void SetTopFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int dropTop, int old) {
      // Dropping the point on the canvas rewrites the VPos formula from the new and old drop
      // positions, and SetLeftFormula does the same for HPos.
      ChangePositionFormula(tpl.valPropArray[VPosID], oldTpl.valPropArray[VPosID], dropTop, old);
    }
    /// <summary>
    /// Size comes from PointSize and the next point, so a drop does not change any formula here or
    /// in SetWidthFormula.
    /// </summary>
    public static void SetHeightFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int dropHeight, int old) {}
    // Drop updates the HPosID formula.
    public static void SetLeftFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int dropLeft, int old) {
      ChangePositionFormula(tpl.valPropArray[HPosID], oldTpl.valPropArray[HPosID], dropLeft, old);
    }
    public static void SetWidthFormula(ComponentInfo componentInfo, Template tpl, Template oldTpl, int dropWidth, int old) {
    }
    // Does not apply to GraphPoint
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, Exposed=false, PropertyCategory="Common", ReadOnly=false, ShowInitially=false, ShortHelp="Not supported. Use PointColor.", Position=11)]
    public override Color BackColor {
      // Fixed colours. PointColor and LineColor govern the drawing instead.
      get {
	return Color.White;
      }
    }
    // Does not apply to GraphPoint
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, Exposed=false, PropertyCategory="Common", ReadOnly=false, ShowInitially=false, ShortHelp="Not supported. Use LineColor.", Position=12)]
    public override Color BorderColor {
      get {
	return Color.Black;
      }
    }
    // Does not apply to GraphPoint
    [VisPropAtt(VisPropAtt.PropertyType.Property, null, Exposed=false, PropertyCategory="Common", ReadOnly=false, ShowInitially=false, ShortHelp="Not supported. Use LineWeight.", Position=13)]
    public override int BorderWeight {
      get {
	// Returns the stored field without evaluating LineWeight.
	return lineWeight;
      }
    }

    /// <summary>
    /// Draws from the cached fields rather than the property getters, so it shows the values last
    /// evaluated.
    /// </summary>
    public override void Paint(PaintEventArgs e) {
      if(!visible) return;
      e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      PointF[] l = new PointF[2];	// Two points for a line.
      System.Drawing.Drawing2D.GraphicsPath p = new System.Drawing.Drawing2D.GraphicsPath();
      Pen pen = new Pen(lineColor);
      Brush brush = new SolidBrush(pointColor);
      GraphPoint nxt = nextVisible();
      if (nxt != null)  {
	pen.Width = PhyS(lineWeight);
	int dx = nxt.hPos - hPos;
	int dy = nxt.vPos - vPos;
	double frac = 1;
	double dist = Math.Sqrt(dx*dx + dy*dy);
	// The line stops short of the next centre by half this point's own size. Example: dx 30, dy
	// 40, dist 50, pointSize 10 gives frac 0.9, so the line ends at offset (27, 36).
	if (dist > 0) frac = frac - pointSize/dist/2;
	// Points closer together than half the diameter get a zero-length line.
	if (frac < 0) frac = 0;
	p.AddLine(new Point(RelativeX(hPos), RelativeY(vPos)),
		  new Point(RelativeX(hPos +(int)(frac * dx)), RelativeY(vPos +(int)(frac * dy))));
	e.Graphics.DrawPath(pen, p);
	// Clears the line so the same path object can hold only the circle.
	p.Reset();
      }
      if (pointSize > 0) {
	pen.Color = pointColor;
	// The outline uses PointColor at a zoom-dependent width, then the fill covers the interior.
	pen.Width = SystemItems.Zoom2;
	float dia = PhyS(pointSize);
	p.AddEllipse(new RectangleF(RelativeX(hPos) - dia/2, RelativeY(vPos) - dia/2, dia, dia));
	e.Graphics.DrawPath(pen, p);
	e.Graphics.FillPath(brush, p);
      }
      p.Dispose();
      pen.Dispose();
      brush.Dispose();
    }
  }
}
