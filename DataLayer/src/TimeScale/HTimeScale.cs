/*
 * Draws a horizontal time ribbon split into intervals, each mapping its own span of dates linearly
 * onto its own span of pixels, and lets the user drag the borders between intervals to zoom areas
 * in and out. UpdateTimeScale runs once per update cycle until ResetUpdated clears it; it
 * evaluates the BorderValues, BorderPixels, ExtTagCanvases and Left properties, then builds the
 * Interval array with CreateIntervals. The mouse handlers and SetDragType pick the interval and
 * border under the cursor, MouseMove rewrites borderValues while dragging and rebuilds the
 * intervals, and Paint renders the backgrounds, tick tags, labels, borders and a drag indicator.
 * HPos and TimeOfX convert between dates and pixel positions through the same Interval array.
 */
using System;
using VisTool;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace TimeScale
{
    /// <summary>
    /// Registers the time ribbon as a toolbox control; the property getters below read from
    /// propertyValues and tpl.valPropArray and cache results in the public fields.
    /// </summary>
    [VisClassAtt(ToolboxCategory = "Control", ShortHelp = "Time ribbon with multiple zoom areas.", Icon = "timescale.png",
    LongHelp = "Time ribbon with multiple zoom areas. User can drag the ribbon across the closest border.\r\n"+
                "Tag lines may extend into other canvases.")]
    public class HTimeScale : VisComponent
    {
        /// <summary>
        /// Which border of the hovered interval a drag would move: Left moves the interval's start
        /// border, Right its end border, None means neither border may be dragged.
        /// </summary>
        public enum DragType {Left, Right, None };
        /// <summary>
        /// Layout in logical pixels: a top label row of 18, a large-tag label row of 16 below it,
        /// small ticks of 8 at the bottom, 42 in total; the 22 by 12 drag indicator starts 30 below
        /// the top.
        /// </summary>
        const int indiWidth = 22;
        const int indiHeight = 12;
        const int topHeight = 18;
        const int largeHeight = 16;
        const int smallHeight = 8;
        const int height = 42;
        const int indiTop = 30;

        /// <summary>
        /// Number of intervals drawn. ResetUpdated sets it to 1000 and the BorderValues and
        /// BorderPixels getters each cap it at their length minus one, so it ends as the shorter
        /// list length minus one; e.g. 3 values and 4 pixels give 1000, then 2, then still 2.
        /// </summary>
        int IntervalCount = 1000;
        /// <summary>
        /// Expression lists behind BorderValues and BorderPixels; SetDragType reads the Init flag
        /// of each border's value expression to decide whether that border can be dragged.
        /// </summary>
        public ExpressionList valueExpressions = null;
        public ExpressionList pixelExpressions = null;
        /// <summary>
        /// Built by CreateIntervals from consecutive border pairs; pixel positions inside are
        /// absolute, that is left plus the offsets in borderPixels.
        /// </summary>
        public Interval[] Intervals;
        public DateTime[] borderValues = new DateTime[0];
        /// <summary>
        /// Offsets must be strictly increasing; UpdateTimeScale takes the offset at index
        /// IntervalCount as the control's width.
        /// </summary>
        public int[] borderPixels = new int[0];         // Relative to my left border
        public Color[] backColors = new Color[0];
        /// <summary>
        /// labelFont is declared before the three width fields, so static initialization in textual
        /// order has it ready when they are measured.
        /// </summary>
        private static Font labelFont = new Font("Arial", 8, FontStyle.Regular);
        /// <summary>
        /// Widest year, month and day label plus 2 pixels of padding, measured once per process.
        /// </summary>
        public static float yearLabelWidth = calculateYearLabel() + 2;
        public static float monthLabelWidth = calculateMonthLabel() + 2;
        public static float dayLabelWidth = calculateDayLabel() + 2;
        /// <summary>
        /// Measures on a 1 by 1 bitmap only to get a Graphics object; adding 0.5 before the int
        /// cast rounds the float width to the nearest pixel.
        /// </summary>
        private static int calculateYearLabel() {
            Bitmap bitmap = new Bitmap(1, 1);
            Graphics graphics = Graphics.FromImage(bitmap);

            return (int)(graphics.MeasureString("9999", labelFont).Width + 0.5);
        }
        /// <summary>
        /// Takes the widest abbreviated month name over all twelve months of a fixed year, because
        /// "MMM" output depends on the current culture.
        /// </summary>
        private static int calculateMonthLabel() {
            Bitmap bitmap = new Bitmap(1, 1);
            Graphics graphics = Graphics.FromImage(bitmap);

            int max = 0;
            for (int i = 1; i < 13; i++) {
                string month = new DateTime(2014, i, 1).ToString("MMM");
                int width = (int)(graphics.MeasureString(month, labelFont).Width + 0.5);
                if (width > max) max = width;
            }
            return max;
        }
        /// <summary>
        /// Measures days 10 to 31 so every day is two digits wide; "d " with its trailing space is
        /// a custom day-of-month format, whereas "d" alone would be the short date pattern.
        /// </summary>
        private static int calculateDayLabel() {
            Bitmap bitmap = new Bitmap(1, 1);
            Graphics graphics = Graphics.FromImage(bitmap);

            int max = 0;
            for (int i = 10; i < 32; i++) {
                string day = new DateTime(2014, 1, i).ToString("d ");
                int width = (int)(graphics.MeasureString(day, labelFont).Width + 0.5);
                if (width > max) max = width;
            }
            return max;
        }
        [VisPropAtt(Position = 3, ShowInitially=false, DefaultValue = "",
            ShortHelp = "Colors of the zoom areas, e.g. Color.LightGray, Color.Green, Color.Yellow. Default: White.")]
        public Color[] BackColors {
            // A state of 2 or more returns the cached array without evaluating again; otherwise
            // each list item becomes a Color, with White where conversion fails. Paint uses
            // backColor for intervals beyond the end of this array.
            get {
                CmpProp p = propertyValues[BackColorsID];
                if ((int)p.state >=2) return backColors;
                TplProperty tp = tpl.valPropArray[BackColorsID];
                object[] v = EvalListProp(tp, p, backColors);
                // The array is reallocated only when the count changes, so callers holding the old
                // array keep seeing it updated.
                if (v.Length!=backColors.Length)  backColors = new Color[v.Length];
                for (int i=0; i<v.Length; i++) {
                    backColors[i] = toColor(v[i], Color.White);
                }
                return backColors;
            }
        }
        public Color largeTagColor = Color.Black;
        public Color smallTagColor = Color.Black;

        private DragType dragType = HTimeScale.DragType.None;
        private int dragInterval = 0;
        private int oldDragInterval = 0;
        private DragType oldDragType = HTimeScale.DragType.None;

        public ContainerComponent[] extTagCanvases = new ContainerComponent[0];
        public Color extLargeTagColor = Color.Gray;
        public int extLargeTagWeight = 1;
        public DashStyle extLargeTagStyle = System.Drawing.Drawing2D.DashStyle.Solid;
        public Color extSmallTagColor = Color.LightGray;
        public int extSmallTagWeight = 1;
        public DashStyle extSmallTagStyle = System.Drawing.Drawing2D.DashStyle.Solid;

        /// <summary>
        /// Height is fixed at 42 and the border weight starts at 0, so Paint draws no outer frame
        /// until a weight is set.
        /// </summary>
        public HTimeScale(int targetCount, System.Data.DataRow row, Template tpl)
            : base(targetCount, row, tpl) {
            this.Height = height;
            this.borderColor = System.Drawing.Color.Orange;
            this.borderWeight = 0;
        }


        /// <summary>
        /// Indexes into propertyValues and tpl.valPropArray for each property; no values are
        /// assigned in this class.
        /// </summary>
        public static int BorderValuesID, BorderPixelsID, BackColorsID, LargeTagColorID, SmallTagColorID,
                ExtTagCanvasesID, ExtLargeTagColorID, ExtLargeTagWeightID, ExtLargeTagStyleID,
                ExtSmallTagColorID, ExtSmallTagWeightID, ExtSmallTagStyleID;

        /// <summary>
        /// Clearing tsUpdated lets the next Width, Right, HPos or TimeOfX call rebuild the scale,
        /// and restoring IntervalCount to 1000 lets the two border getters cap it again from fresh
        /// list lengths.
        /// </summary>
        public override void ResetUpdated() {
            tsUpdated = false;
            this.IntervalCount = 1000;
            base.ResetUpdated();
        }
        [VisPropAtt(Position=6, PropertyCategory = "Common", ShowInitially=false, ReadOnly=true, DefaultValue=" ' Constant", 
             ShortHelp="Height is computed automatically.")]
        public override int Height { 
            // Always reports the constant height and writes it back through the base setter, so
            // any other stored height is overwritten on read.
            get {
                this.Height = height;
                return height; 
            }
        }
        [VisPropAtt(Position=9, PropertyCategory = "Common", ShowInitially=false, ReadOnly=true, DefaultValue=" ' Calculated from BorderPixels (internal formula)", 
             ShortHelp="Width is calculated from BorderPixels.")]
        public override int Width { 
            // Width and Right are derived from BorderPixels, so reading either one first runs
            // UpdateTimeScale, passing its own property id so that property is marked updated.
            get {
                this.UpdateTimeScale(WidthID);
                return width; 
            }
        }
        [VisPropAtt(Position=10, PropertyCategory = "Common", ShowInitially=false, ReadOnly=true, DefaultValue=" ' Calculated from BorderPixels (internal formula)", 
             ShortHelp="Right is calculated from BorderPixels.")]
        public override int Right { 
            get {
                this.UpdateTimeScale(RightID);
                return right; 
            }
        }

        [VisPropAtt(Position = 1, ShowInitially = true, DefaultValue = "Now()-100, Now(), Now()+100", 
            ShortHelp = "The points in time of the borders. Example: 100 days before and after Now: Now()-100, Now(), Now()+100")]
        public DateTime[] BorderValues {
            // Evaluates the border dates and repairs bad input instead of failing: fewer than two
            // values log an error and fall back to today minus 100, today and today plus 100 days.
            get {
                CmpProp p = propertyValues[BorderValuesID];  
                if ((int)p.state >= 2) return borderValues;
                TplProperty tp = tpl.valPropArray[BorderValuesID];
                object[] val = this.EvalListProp(tp, p, borderValues);
                if (val.Length < 2) {
                    ErrorLogging.Log(ErrorMode.Error, Priority.Normal, VisEngine.curTemplate, "BorderValues",
                        "There must be at least two BorderValues", null, Index());
                    borderValues = new DateTime[] { 
                            SystemItems.Date().AddDays(-100),
                            SystemItems.Date(),
                            SystemItems.Date().AddDays(100)
                        };
                    // The fallback also replaces valueExpressions with three dummy expressions
                    // whose Init flag is set, so SetDragType finds one expression per fallback
                    // border and treats both borders of each interval as draggable.
                    val = new object[] { borderValues[0], borderValues[1], borderValues[2] };
                    this.valueExpressions = DummyList(3);

                }
                else if (val.Length != borderValues.Length) borderValues = new DateTime[val.Length];
                for (int i = 0; i < borderValues.Length; i++) {
                    // Items that do not convert become today's date. Each non-increasing date is
                    // logged and replaced by the previous date plus one day; e.g. Jan 1, Jan 1,
                    // Jan 5 becomes Jan 1, Jan 2, Jan 5.
                    borderValues[i] = toDateTime(val[i], SystemItems.Date());
                    if (i > 0 && borderValues[i - 1] >= borderValues[i]) {
                        ErrorLogging.Log(ErrorMode.Error, Priority.Normal, VisEngine.curTemplate, "BorderValues",
                        "BorderValues must be increasing. Number " + i + " is not larger than number " + (i - 1), null, Index());
                        borderValues[i] = borderValues[i - 1].AddDays(1);
                    }
                }
                // Caps the interval count so CreateIntervals never reads past the end of
                // borderValues.
                if (this.IntervalCount + 1 > borderValues.Length) this.IntervalCount = borderValues.Length-1;
                return borderValues;
            }
        }
        /// <summary>
        /// Builds count placeholder expressions with Init set, used when a border list had to be
        /// replaced by defaults.
        /// </summary>
        private static ExpressionList DummyList(int count) {
            ExpressionList el = new ExpressionList();
            for (int i = 0; i < count; i++) {
                Expression dummy = new Expression();
                dummy.Init = true;
                el.Add(dummy);
            }
            return el;
        }

        [VisPropAtt(Position = 2, ShowInitially = true, DefaultValue = "0, 100, 200", 
            ShortHelp = "The pixel positions of the borders relative to my Left, e.g. 0, 100, 200")]
        public int[] BorderPixels {
            // Same repair rules as BorderValues, for pixel offsets: fewer than two values fall
            // back to 0, 100, 200 with dummy expressions, and unconvertible items become 0.
            get {
                CmpProp p = propertyValues[BorderPixelsID];
                if ((int)p.state >= 2) return borderPixels;
                TplProperty tp = tpl.valPropArray[BorderPixelsID];
                object[] v = this.EvalListProp(tp, p, borderPixels);
                if (v.Length < 2) {
                    ErrorLogging.Log(ErrorMode.Error, Priority.Normal, VisEngine.curTemplate, "BorderPixels", 
                        "There must be at least two BorderPixels", null, Index());
                    borderPixels = new int[] {0,100,200};
                    v = new object[] {0, 100, 200};
                    this.pixelExpressions = DummyList(3);
                }
                else if (v.Length != borderPixels.Length) borderPixels = new int[v.Length];
                
                for (int i = 0; i < borderPixels.Length; i++) {
                    borderPixels[i] = toInt32(v[i], 0);
                    if (i > 0 && borderPixels[i - 1] >= borderPixels[i]) {
                        ErrorLogging.Log(ErrorMode.Error, Priority.Normal, VisEngine.curTemplate, "BorderValues",
                        "BorderPixels must be increasing. Number " + i + " is not larger than number " + (i - 1), null, Index());
                        // A non-increasing offset is pushed 100 pixels past the previous one; e.g.
                        // 0, 50, 40 becomes 0, 50, 150.
                        borderPixels[i] = borderPixels[i - 1] + 100;
                    }
                }
                // Caps the interval count again, so the shorter of the two border lists decides
                // how many intervals exist.
                if (this.IntervalCount + 1 > borderPixels.Length) this.IntervalCount = borderPixels.Length - 1;
                return borderPixels;
            }
        }

        [VisPropAtt(Position = 4, ShowInitially=false,
            ShortHelp = "Color of the large tick marks Default: Color.Black.")]
        public Color LargeTagColor
        {
            get
            {
                // When the property needs evaluation, the result, Black by default, is assigned
                // through the setter, which stores it and calls SetUpdated on the property slot.
                CmpProp p = propertyValues[LargeTagColorID];
                if ((int)p.state >= 2) return largeTagColor;
                LargeTagColor = toColor(EvalProp(LargeTagColorID, Color.Black), Color.Black);
                return largeTagColor;
            }
            set
            {
                this.largeTagColor = value;
                this.SetUpdated(ref propertyValues[LargeTagColorID]);
            }
        }
        [VisPropAtt(Position = 5, ShowInitially=false,
            ShortHelp = "Color of the small tick marks Default: Color.Black.")]
        public Color SmallTagColor
        {
            get
            {
                CmpProp p = propertyValues[SmallTagColorID];
                if ((int)p.state >= 2) return smallTagColor;
                SmallTagColor = toColor(EvalProp(SmallTagColorID, Color.Black), Color.Black);
                return smallTagColor;
            }
            set
            {
                this.smallTagColor = value;
                this.SetUpdated(ref propertyValues[SmallTagColorID]);
            }
        }
        [VisPropAtt(Position = 10, ShowInitially=false,
            ShortHelp = "Canvases where tag lines will appear, e.g. grid1!Cell(1, 1), grid1!Cell(1,2). Tag lines have zOrder= -10")]
        public ContainerComponent[] ExtTagCanvases {
            get {
                // Each list item is converted to a canvas, with null where conversion fails;
                // UpdateTimeScale creates one ExtTag for every entry.
                CmpProp p = propertyValues[ExtTagCanvasesID];
                if ((int)p.state >= 2) return extTagCanvases;
                TplProperty tp = tpl.valPropArray[ExtTagCanvasesID];
                object[] v = this.EvalListProp(tp, p, extTagCanvases);
                if (v.Length != extTagCanvases.Length) extTagCanvases = new ContainerComponent[v.Length];
                for (int i = 0; i < extTagCanvases.Length; i++) {
                    extTagCanvases[i] = toCanvas(v[i], null);
                }
                return extTagCanvases;
            }
        }
        [VisPropAtt(Position = 11, ShowInitially=false,
            ShortHelp = "Color of the large tag lines, e.g. Color.Red", LongHelp="Color of the large tick lines, e.g. Color.Red")]
        public Color ExtLargeTagColor {
            get {
                CmpProp p = propertyValues[ExtLargeTagColorID];
                if ((int)p.state >= 2) return extLargeTagColor;
                ExtLargeTagColor = toColor(EvalProp(ExtLargeTagColorID, Color.Gray), Color.Gray);
                return extLargeTagColor;
            }
            set {
                this.extLargeTagColor = value;
                this.SetUpdated(ref propertyValues[ExtLargeTagColorID]);
            }
        }
        [VisPropAtt(Position = 12, ShowInitially=false, 
                ShortHelp="Width of the large tag lines, e.g. 2. Make width zero to avoid the lines.")]
        public int ExtLargeTagWeight {
            get {
                CmpProp p = propertyValues[ExtLargeTagWeightID];
                if ((int)p.state >= 2) return extLargeTagWeight;
                // Weight is evaluated through toPosInt32 with a default of 1; per the help text a
                // weight of zero suppresses the lines.
                ExtLargeTagWeight = toPosInt32(EvalProp(ExtLargeTagWeightID, 1), 1);
                return extLargeTagWeight;
            }
            set {
                this.extLargeTagWeight = value;
                this.SetUpdated(ref propertyValues[ExtLargeTagWeightID]);
            }
        }
        [VisPropAtt(Position = 13, ShowInitially=false, 
            ShortHelp = "Style of the large tag lines, e.g.\"Dot\", \"Dash\", \"DashDot\". Default \"Solid\"")]
        public string ExtLargeTagStyle {
            get {
                CmpProp p = propertyValues[ExtLargeTagStyleID];
                // The getter always returns the stored DashStyle's enum name, so an unknown input
                // such as "wavy" reads back as "Solid".
                if ((int)p.state < 2) ExtLargeTagStyle = toString(EvalProp(ExtLargeTagStyleID, "Solid"), "Solid");
                return extLargeTagStyle.ToString();
            }
            set {
                // Input is trimmed and matched without case against dash, dashdot and dot;
                // anything else becomes Solid.
                if (String.Compare(value.Trim().ToLower(), "dash", true)==0) extLargeTagStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                else if (String.Compare(value.Trim().ToLower(), "dashdot", true) == 0) extLargeTagStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                else if (String.Compare(value.Trim().ToLower(), "dot", true) == 0) extLargeTagStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                else extLargeTagStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                this.SetUpdated(ref propertyValues[ExtLargeTagStyleID]);
            }
        }

        [VisPropAtt(Position = 21, ShowInitially=false,
            ShortHelp = "Color of the small tag lines, e.g. Color.Green")]
        public Color ExtSmallTagColor {
            get {
                CmpProp p = propertyValues[ExtSmallTagColorID];
                if ((int)p.state >= 2) return extSmallTagColor;
                ExtSmallTagColor = toColor(EvalProp(ExtSmallTagColorID, Color.LightGray), Color.LightGray);
                return extSmallTagColor;
            }
            set {
                this.extSmallTagColor = value;
                this.SetUpdated(ref propertyValues[ExtSmallTagColorID]);
            }
        }
        [VisPropAtt(Position = 22, ShowInitially=false, 
            ShortHelp="Width of the small tick lines, e.g. 1. Make width zero to avoid the lines.")]
        public int ExtSmallTagWeight {
            get {
                CmpProp p = propertyValues[ExtSmallTagWeightID];
                if ((int)p.state >= 2) return extSmallTagWeight;
                ExtSmallTagWeight = toPosInt32(EvalProp(ExtSmallTagWeightID, 1), 1);
                return extSmallTagWeight;
            }
            set {
                this.extSmallTagWeight = value;
                this.SetUpdated(ref propertyValues[ExtSmallTagWeightID]);
            }
        }
        [VisPropAtt(Position = 23, ShowInitially=false, 
                ShortHelp="Style of the small tag lines, e.g.\"Dot\", \"Dash\", \"DashDot\". Default \"Solid\"")]
        public string ExtSmallTagStyle {
            get {
                CmpProp p = propertyValues[ExtSmallTagStyleID];
                // Same evaluation and name mapping as ExtLargeTagStyle, applied to the small tag
                // lines.
                if ((int)p.state < 2) ExtSmallTagStyle = toString(EvalProp(ExtSmallTagStyleID, "Solid"), "Solid");
                return extSmallTagStyle.ToString();
            }
            set {
                if (String.Compare(value.Trim().ToLower(), "dash", true) == 0) extSmallTagStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                else if (String.Compare(value.Trim().ToLower(), "dashdot", true) == 0) extSmallTagStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                else if (String.Compare(value.Trim().ToLower(), "dot", true) == 0) extSmallTagStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                else extSmallTagStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                this.SetUpdated(ref propertyValues[ExtSmallTagStyleID]);
            }
        }

        /// <summary>
        /// Script-visible handler fired once when a drag ends or Escape restores a border; it runs
        /// the template's BordersChanged handler.
        /// </summary>
        [VisPropAtt(PropertyCategory = "EventHandler", Position = -9, ReadOnly = false,
        ShortHelp = "Occurs when user has dragged a ribbon or a border.")]
        public void BordersChanged(object sender, EventArgs e) {
            ExecuteHandler("BordersChanged", true);
        }
        /// <summary>
        /// Fired on every mouse move that changes a border during a drag, so handlers can follow
        /// the ribbon live.
        /// </summary>
        [VisPropAtt(PropertyCategory = "EventHandler", Position = -10, ReadOnly = false,
        ShortHelp = "Occurs repeatedly while user drags a ribbon or a border.")]
        public void BordersChanging(object sender, EventArgs e) {
            ExecuteHandler("BordersChanging", true);
        }
        /// <summary>
        /// While not dragging, only the hovered border and indicator are updated. Once MouseDown
        /// has set Move.Down, the first move saves the interval and its border times for Escape and
        /// switches to Move.Up, which MouseUp takes as proof that a drag really happened.
        /// </summary>
        public override void MouseMove(object sender, MouseEventArgs e) {
            if (Moving == Move.None) {
                updateMouseVariables(e);
                SetDragType(LogicalX(e.X));
            }
            else {
                if (Moving == Move.Down) {
                    oldDragInterval = dragInterval;
                    oldDragType = dragType;
                    oldDragFromTime = Intervals[dragInterval].fromTime;
                    oldDragToTime = Intervals[dragInterval].toTime;
                    Moving = Move.Up;
                }
                // Capturing the mouse keeps moves arriving while the cursor leaves the canvas
                // during a drag.
                canvas.GuiInstance.Capture = true;
                int  x=LogicalX(e.X);
                if (x == dragPoint) return ;
                Interval interval = Intervals[dragInterval];
                try {
                    // A Left drag keeps toTime fixed and moves the start border so the date under
                    // the mouse-down pixel ends up under x. Example: fromPx 100, toPx 300, days 0
                    // to 200, dragPoint 200, x 250 gives 100/50 = 2 times 200 days, so the new
                    // start is day -200 and day 100 now sits at pixel 250.
                    if (dragType == DragType.Left) {
                        // Requiring x more than 2 pixels left of toPx keeps the divisor toPx - x
                        // positive and the interval from collapsing.
                        if (!(x < interval.toPx - 2)) return;
                        DateTime newToDateTime = interval.toTime.AddDays(-((double)(interval.toPx - dragPoint))
                            / (interval.toPx - x) * (interval.toTime - dragFromTime).TotalDays);
                        // Rejects any step that would leave the dragged interval shorter than
                        // minTimeInterval days, or the previous interval shorter than that when
                        // there is one.
                        if (newToDateTime.AddDays(minTimeInterval) >= interval.toTime) return;
                        if (dragInterval > 0) {
                            if (Intervals[dragInterval - 1].fromTime.AddDays(minTimeInterval) >= newToDateTime) return;
                            Intervals[dragInterval - 1].toTime = newToDateTime;
                        }
                        // The start border of interval dragInterval is borderValues[dragInterval];
                        // CreateIntervals below rebuilds every interval from borderValues.
                        borderValues[dragInterval] = newToDateTime;
                    }
                    else {
                        // A Right drag keeps fromTime fixed and moves the end border. Example:
                        // fromPx 100, toPx 300, days 0 to 200, dragPoint 200, x 150 gives (-100 /
                        // -50) times -200 = -400 days, so the new end is day 400 and day 100 sits
                        // at pixel 150.
                        if (!(x > interval.fromPx + 2)) return;
                        DateTime newFromDateTime = interval.fromTime.AddDays(-((double)(interval.fromPx - dragPoint))
                            / (interval.fromPx - x) * (interval.fromTime - dragToTime).TotalDays);
                        if (newFromDateTime <= interval.fromTime.AddDays(minTimeInterval)) return;
                        if (dragInterval < Intervals.Length - 1) {
                            if (Intervals[dragInterval + 1].toTime <= newFromDateTime.AddDays(minTimeInterval)) return;
                            Intervals[dragInterval + 1].fromTime = newFromDateTime;
                        }
                        // The end border of interval dragInterval is borderValues[dragInterval +
                        // 1].
                        borderValues[dragInterval + 1] = newFromDateTime;
                    }
                }
                catch (Exception) {

                }
            
                CreateIntervals();
                // Repaints the whole ribbon, adding 2 pixels in width and 1 in height so the
                // borders on the edges are included.
                canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(this.left),
                    RelativeY(this.top), PhyS(width)+2, PhyS(height)+1));
                updateMouseVariables(e);
                ExecuteHandler("BordersChanging", true);
           }
        }
        /// <summary>
        /// Smallest span in days any interval may keep while dragging, here 0.06 days.
        /// </summary>
        private double minTimeInterval = 0.06;
        /// <summary>
        /// dragFromTime and dragToTime keep the hovered interval's times from the last SetDragType
        /// call, and dragPoint the mouse-down position; both drag formulas measure from these fixed
        /// starting values.
        /// </summary>
        private DateTime dragFromTime, dragToTime;
        private int dragPoint;
        /// <summary>
        /// Border times saved at the first drag move so Escape can put them back.
        /// </summary>
        private DateTime oldDragFromTime, oldDragToTime;
        /// <summary>
        /// Logical x of the drag indicator's left edge; -1 means none is shown.
        /// </summary>
        private int indiX;
        /// <summary>
        /// Chooses the first interval whose end pixel is at or right of x; if x lies past all of
        /// them, dragInterval keeps its earlier value.
        /// </summary>
        private void SetDragType(int x)
        {
            if (this.IntervalCount == 0) return ;
            int oldIndiX = this.indiX;
            
            for (int i = 0; i < this.IntervalCount; i++)
            {
                if (x <= Intervals[i].toPx)
                {
                    this.dragInterval = i;
                    dragFromTime = Intervals[i].fromTime;
                    dragToTime = Intervals[i].toTime;
                    break;
                }
            }
            // A border whose value expression has Init unset cannot be dragged: if both are unset
            // nothing moves, if only one is unset the other border is used.
            if (!this.valueExpressions.expressions[this.dragInterval].Init &&
                !this.valueExpressions.expressions[this.dragInterval + 1].Init) 
                this.dragType = DragType.None;
            else {
                if (!this.valueExpressions.expressions[this.dragInterval].Init) this.dragType = DragType.Right;
                else if (!this.valueExpressions.expressions[this.dragInterval + 1].Init) this.dragType = DragType.Left;
                else if (x - Intervals[this.dragInterval].fromPx < Intervals[this.dragInterval].toPx - x) this.dragType = 
                    SystemItems.AltPressed? DragType.Right: DragType.Left;
                else this.dragType = SystemItems.AltPressed ? DragType.Left : DragType.Right;

                // The indicator is about 20 pixels wide, so minus 10 centres it on the border; on
                // the outer borders of the first and last interval it is moved inside the ribbon
                // instead.
                if (this.dragType == DragType.Left) indiX = (this.dragInterval == 0) ? Intervals[this.dragInterval].fromPx + 2 : 
                    Intervals[this.dragInterval].fromPx - 10;
                else indiX = (this.dragInterval == Intervals.Length - 1) ? Intervals[this.dragInterval].toPx - indiWidth : 
                    Intervals[this.dragInterval].toPx - 10;


                // Only when the indicator has moved are its old and new rectangles repainted.
                if (oldIndiX!=indiX) {
                    canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(oldIndiX),
                        RelativeY(this.top + indiTop), PhyS(indiWidth), PhyS(indiHeight)));
                    canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(indiX),
                        RelativeY(this.top + indiTop), PhyS(indiWidth), PhyS(indiHeight)));
                }
            }
        }

        /// <summary>
        /// A drag starts only over a draggable border; the actual movement is then handled by
        /// MouseMove.
        /// </summary>
        public override void MouseDown(object sender, MouseEventArgs e)
        {
            dragPoint = SystemItems.MouseX;
            SetDragType(LogicalX(e.X));
            if (this.dragType != DragType.None) this.Moving = Move.Down;
        }
        /// <summary>
        /// BordersChanged fires only if the mouse moved after the press, since only MouseMove sets
        /// Move.Up.
        /// </summary>
        public override void MouseUp(object sender, MouseEventArgs e)
        {
            if (this.Moving == Move.Up)
            {
                ExecuteHandler("BordersChanged", true);
            }
            this.Moving = Move.None;
            this.canvas.GuiInstance.Capture = false;
        }
        private VisComponent oldKeyFocus;
        /// <summary>
        /// Takes key focus so Alt and Escape reach KeyDown and KeyUp, and remembers the previous
        /// focus to give back on leave; indiX = -1 makes the next SetDragType repaint the
        /// indicator.
        /// </summary>
        public override void MouseEnter(object sender, EventArgs e) {
            this.oldKeyFocus = GetKeyFocus(this);
            SetKeyFocus();
            this.canvas.GuiInstance.Cursor = Cursors.NoMoveHoriz;
            this.indiX = -1;
            ExecuteHandler("MouseEnter", true);
        }
        /// <summary>
        /// Ends any drag without firing BordersChanged, returns focus and erases the indicator
        /// before clearing its position.
        /// </summary>
        public override void MouseLeave(object sender, EventArgs e) {
            this.canvas.GuiInstance.Cursor = Cursors.Arrow;
            this.canvas.GuiInstance.Capture = false;
            this.Moving = Move.None;
            if (this.oldKeyFocus!=null) this.oldKeyFocus.SetKeyFocus();
            this.Canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(indiX),
                    RelativeY(this.top + indiTop), PhyS(indiWidth), PhyS(indiHeight)));
            this.dragType = HTimeScale.DragType.None;
            this.indiX = -1;
            ExecuteHandler("MouseLeave", true);
        }

        /// <summary>
        /// A change in the Alt key swaps the chosen border immediately, without waiting for a mouse
        /// move.
        /// </summary>
        public override void KeyDown(object sender, KeyEventArgs e) {
            if (e.Alt != SystemItems.AltPressed) {
                SystemItems.AltPressed = e.Alt;
                SetDragType(SystemItems.MouseX);
            }
            else base.KeyDown(sender, e);
        }
        /// <summary>
        /// Escape restores the border saved at the first move of the last drag and fires
        /// BordersChanged; before any drag has started oldDragType is None and Escape does nothing.
        /// </summary>
        public override void KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                if (this.oldDragType == DragType.Left) borderValues[oldDragInterval] = oldDragFromTime;
                else if (this.oldDragType == DragType.Right) borderValues[oldDragInterval + 1] = oldDragToTime;
                else return;
                CreateIntervals();
                this.dragType = HTimeScale.DragType.None;
                canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(left),
                RelativeY(top), PhyS(width)+2, PhyS(height)+1));
                ExecuteHandler("BordersChanged", true);
            }
            else {
                if (e.Alt != SystemItems.AltPressed) {
                    SystemItems.AltPressed = e.Alt;
                    SetDragType(SystemItems.MouseX);
                }
                // Other keys, and Alt changes, are passed on to the base handler after the drag
                // type is refreshed.
                base.KeyUp(sender, e);
            }
        }

        [VisPropAtt(PropertyCategory="infer_rettype", ShortHelp="(dt) Pixel position for DateTime dt, e.g. Left: HPos(now()+10)",
            ShowInitially=false)]
        public int HPos(object time) {
            UpdateTimeScale(0);
            DateTime dt = DateTime.Now;
            try {
                dt = Convert.ToDateTime(time);
            }
            catch {
                return this.left;
            }
            if (this.IntervalCount < 1) return this.left;
            for (int i = 0; i < this.IntervalCount; i++) {
                if (dt<Intervals[i].toTime) return Intervals[i].TimeToPixel(dt);
            }
            return Intervals[this.IntervalCount - 1].TimeToPixel(dt);
        }
        [VisPropAtt(PropertyCategory = "infer_rettype", ShortHelp = "(x) DateTime corresponding to pixel position X on the Canvas.",
           ShowInitially = false)]
        public DateTime TimeOfX(int pos) {
            UpdateTimeScale(0);
            if (this.IntervalCount < 1) return DateTime.Now;
            for (int i = 0; i < this.IntervalCount; i++) {
                if (pos < Intervals[i].toPx) return Intervals[i].PixelToTime(pos);
            }
            return Intervals[this.IntervalCount - 1].PixelToTime(pos);
        }

        private bool tsUpdated = false; 
        /// <summary>
        /// The flag is set before any work, so nested calls made while properties are being
        /// evaluated return at once instead of recursing.
        /// </summary>
        public void UpdateTimeScale(int sourceID) {
            if (tsUpdated) return;
            tsUpdated = true;
            valueExpressions = ((TplProperty)tpl.valPropArray[BorderValuesID]).expr as ExpressionList;
            pixelExpressions = ((TplProperty)tpl.valPropArray[BorderPixelsID]).expr as ExpressionList;
            CmpProp p = propertyValues[sourceID];
            // The property that triggered the update is marked Updated here; id 0 marks nothing.
            if (sourceID != 0 && (int)p.state < 2) p.state = State.Updated;
            // The reads are made only for their side effects: the two border getters cap
            // IntervalCount, ExtTagCanvases fills extTagCanvases for the loop below, and Left sets
            // the left used by CreateIntervals.
            object v = this.BorderValues;
            v = this.BorderPixels;
            v = this.ExtTagCanvases;
            v = this.Left;
            // Unequal lengths are logged, but work goes on with the shorter list because
            // IntervalCount has already been capped.
            if (borderValues.Length != borderPixels.Length) {
                ErrorLogging.Log(ErrorMode.Error, Priority.Normal, VisEngine.curTemplate, "BorderValues",
                    "BorderValues and BorderPixels must have the same number of elements", null, Index());
            }
            if (this.IntervalCount < 1) {
                this.Intervals = new Interval[0];
                return ;
            }
            this.CreateIntervals();
            // Width is the offset of the last used border; e.g. offsets 0, 100, 200 give a width
            // of 200 and Right = left + 200.
            this.Width = borderPixels[this.IntervalCount];
            this.Right = this.left + this.width;
            this.Height = HTimeScale.height;
            // Only inner borders get a DragableBorder; the outer left and right edges get none.
            for (int i = 0; i < Intervals.Length - 1; i++) {
                Interval t = Intervals[i];
                t.dragableBorder = new DragableBorder(t.toPx, this, i);
            }
            foreach (ContainerComponent canvas in this.extTagCanvases)
            {
                ExtTag tagLine = new ExtTag(canvas, this);
                
            }
        }
        /// <summary>
        /// Needs borderValues and borderPixels with at least IntervalCount + 1 entries each, which
        /// the property getters' caps ensure; the pixel offsets are turned into absolute positions
        /// by adding left.
        /// </summary>
        public void CreateIntervals() {
            Intervals = new Interval[IntervalCount];
            for (int i = 0; i < IntervalCount; i++) {
                Intervals[i] = new Interval(borderValues[i], borderPixels[i] + left, 
                    borderValues[i + 1], borderPixels[i + 1] + left);
            }
        }
        /// <summary>
        /// Paints in layers: interval backgrounds with tags and labels, the line under the top row,
        /// thick inner borders, the optional outer frame and finally the indicator.
        /// </summary>
        public override void Paint(PaintEventArgs e) {
            if (!this.visible) return;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

            Pen borderPen = new Pen(this.borderColor, 3);
            Pen largeTagPen = new Pen(largeTagColor, 1);
            Pen smallTagPen = new Pen(smallTagColor, 1);
            Brush tagBrush = new SolidBrush(Color.Black);
            Brush indiBrush = new SolidBrush(Color.LightGreen);
            Pen indiPen = new Pen(Color.Black, 1);

            for (int i = 0; i < Intervals.Length; i++) {
                Interval interval = Intervals[i];

                Rectangle intervalRect = new Rectangle(RelativeX(interval.fromPx), RelativeY(this.top), 
                    RelativeX(interval.toPx) - RelativeX(interval.fromPx) + 1, PhyS(height));
                Brush backBrush;
                if (i < backColors.Length) backBrush = new SolidBrush(backColors[i]);
                else backBrush = new SolidBrush(this.backColor);
                e.Graphics.FillRectangle(backBrush, intervalRect);
                // The top label row is drawn only when the interval type has a TopLabel format.
                if (interval.intervalType.TopLabel != null) {
                    // Each label is clipped to the space up to the next tag, so the last tag in a
                    // list gets neither line nor label, and labels are not drawn where that space
                    // is not positive.
                    for (int t = 0; t < interval.topTags.Count - 1; t++) {
                        Tag largeTag = interval.topTags[t];
                        e.Graphics.DrawLine(largeTagPen, RelativeX(largeTag.pixel), RelativeY(this.top),
                            RelativeX(largeTag.pixel), RelativeY(this.top + topHeight));
                        int width = RelativeX(interval.topTags[t + 1].pixel) - RelativeX(largeTag.pixel) + 1;
                        if (width > 0)
                            e.Graphics.DrawString(largeTag.dt.ToString(interval.intervalType.TopLabel), HTimeScale.labelFont, tagBrush,
                                new Rectangle(RelativeX(largeTag.pixel + 1), RelativeY(this.top + 2), width, PhyS(largeHeight)), new StringFormat(StringFormatFlags.NoWrap));
                    }
                }
                for (int t = 0; t < interval.largeTags.Count - 1; t++) {
                    Tag largeTag = interval.largeTags[t];
                    e.Graphics.DrawLine(largeTagPen, RelativeX(largeTag.pixel), RelativeY(this.top + topHeight),
                        RelativeX(largeTag.pixel), RelativeY(this.top + height));
                    int width = RelativeX(interval.largeTags[t + 1].pixel) - RelativeX(largeTag.pixel) + 1;
                    if (width > 0)
                        e.Graphics.DrawString(largeTag.dt.ToString(interval.intervalType.LargeTagLabel), HTimeScale.labelFont, tagBrush,
                        new Rectangle(RelativeX(largeTag.pixel + 1), RelativeY(this.top + topHeight + 2), width, PhyS(largeHeight)), new StringFormat(StringFormatFlags.NoWrap));
                }
                // Small ticks fill only the bottom band, from topHeight + largeHeight down to the
                // full height.
                foreach (Tag tag in interval.smallTags)
                    e.Graphics.DrawLine(smallTagPen, RelativeX(tag.pixel), RelativeY(this.top + topHeight + largeHeight),
                        RelativeX(tag.pixel), RelativeY(this.top + height));
            }
            e.Graphics.DrawLine(smallTagPen, RelativeX(this.left), RelativeY(this.top + topHeight), 
                RelativeX(this.left+this.width), RelativeY(this.top + topHeight));
            // Inner borders between intervals are drawn 3 pixels wide in the border colour, on top
            // of the tags.
            for (int i = 0; i < Intervals.Length - 1; i++) {
                Interval interval = Intervals[i];
                e.Graphics.DrawLine(borderPen, RelativeX(interval.toPx), RelativeY(this.top),
                    RelativeX(interval.toPx), RelativeY(this.top + height));
            }
            int bw = PhyS(borderWeight);
            if (borderWeight > 0) {
                // The frame is moved out by half its weight, rounded up, so its stroke lies around
                // the ribbon rather than over its edges.
                int w = (borderWeight + 1) / 2;
                e.Graphics.DrawRectangle(new Pen(this.borderColor, bw), RelativeX(this.left) - w,
                    RelativeY(this.top) - w, PhyS(width) + bw, PhyS(height) + bw);
            }
            if (dragType != HTimeScale.DragType.None) indi(e);
        }

        /// <summary>
        /// Draws a double-headed arrow 20 pixels wide and 10 high, starting at indiX and 1 pixel
        /// below indiTop, marking the border that a drag would move.
        /// </summary>
        private void indi(PaintEventArgs e) {
            if (dragType == HTimeScale.DragType.None) return;
            
            
            Pen p = new Pen(Color.Black, 1);
            Brush b = new SolidBrush(Color.LightGreen);
            PointF[] points = { 
                    new PointF(RelativeX(indiX), RelativeY(this.top + indiTop + 6)),
                    new PointF(RelativeX(indiX + 5), RelativeY(this.top + indiTop + 1)),
                    new PointF(RelativeX(indiX + 5), RelativeY(this.top + indiTop + 4)),
                    new PointF(RelativeX(indiX + 15), RelativeY(this.top + indiTop + 4)),
                    new PointF(RelativeX(indiX + 15), RelativeY(this.top + indiTop + 1)),
                    new PointF(RelativeX(indiX+20), RelativeY(this.top+indiTop+6)),
                    new PointF(RelativeX(indiX + 15), RelativeY(this.top + indiTop + 11)),
                    new PointF(RelativeX(indiX + 15), RelativeY(this.top + indiTop + 8)),
                    new PointF(RelativeX(indiX + 5), RelativeY(this.top + indiTop + 8)),
                    new PointF(RelativeX(indiX+5), RelativeY(this.top + indiTop + 11)),
                    new PointF(RelativeX(indiX), RelativeY(this.top + indiTop + 6))   
            };
            e.Graphics.DrawLines(p, points);
            e.Graphics.FillPolygon(b, points);
            
        }
    }
}
