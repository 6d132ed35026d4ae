/*
 * Turns a list of time borders into horizontally laid-out intervals on a scrollable panel and lets
 * the user drag them with the mouse. AdjustIntervals builds the Intervals from the hosting
 * HorizontalTimeScale's Borders, or builds one periodic interval. Scrolling and painting then work
 * on border pixel positions. MouseMove picks the interval under the cursor and tracks its border
 * or side state, MouseDown arms a border move or a drag, and MouseUp clears that state and calls
 * Frame.FireBordersChanged. The fields interactingInterval and point carry state between the three
 * handlers, so MouseMove relies on MouseDown having set point first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using VisTool;
namespace DataLayer.interaction
{
    public enum ColumnBorderPosition { LEFT, MIDDLE, RIGHT };
    public enum RowBorderPosition { TOP, MIDDLE, BOTTOM };
    public enum TreeNodeViewExpansionStatus { Collapsed, Expanded };
    public enum LineDrawing { DONTDRAW = 1, DRAWFIRST, DRAWLAST, DRAWMIDDLE };
    public enum CurvePointType { Ellipse = 1, Diamond, Rectangle };
    public enum CurveSortType { Horizontal, Vertical, Unsorted };
    public enum DirectionType { Vertical, Horizontal};
    public enum SplitterType {North, South, East, West};

    /// <summary>
    /// NA is pinned to -1. The other members take 0 through 15 in declaration order.
    /// </summary>
    public enum TimeScalePresenationType
    {
        _12Hours,
        _1Day,
        _2Days,
        _5Days,
        _15Days,
        _1Month,
        _2Months,
        _3Months,
        _6Months,
        _1Year,
        _2Years,
        _5Years,
        _10Years,
        _20Years,
        _25Years,
        _50Years,
        NA = -1
    }
    public enum TimeScalePresentationTag { LargeTag = 1, SmallTag, Both, NA }
    public enum PeriodicPresentationType { Years = 1, Months, Weeks, Days, Hours, Minutes, Seconds }
    public enum TimeScaleLabelPosition { LEFT, RIGHT, CENTER}
    public class TimeScaleCanvas : Panel
    {
        public int YTag
        {
            get { return Height; }
        }
        /// <summary>
        /// For example, with Height 60 this is 35, and ThirdHLineY is 20.
        /// </summary>
        public int SecondHLineY
        {
            get { return Height - 25; }
        }
        public int ThirdHLineY
        {
            get { return SecondHLineY - 15; }
        }
        
        /// <summary>
        /// Set only in OnPaint from a measurement of the large tag font, so it reads 0 until the
        /// first non-periodic paint.
        /// </summary>
        public float LargeTagFontHeight
        {
            get { return largeTagFontHeight; }            
        }
        public float SmallTagFontHeight
        {
            get { return smallTagFontHeight; }
        }
        public HorizontalTimeScale Frame;
        private float largeTagFontHeight, smallTagFontHeight;
        /// <summary>
        /// In the Frame constructor this is replaced by the frame's own list, so border edits made
        /// through intervals are seen by the frame.
        /// </summary>
        public List<Border> Borders = new List<Border>();
        public List<Interval> Intervals;
        public string DayFormat = "dd";        
        public TimeScaleLabelPosition LabelPosition = TimeScaleLabelPosition.RIGHT;
        public TimeScaleLabelPosition SmallLabelPosition = TimeScaleLabelPosition.RIGHT;       
        /// <summary>
        /// Returns null when Intervals is null or empty. LastInterval has no such guard, so callers
        /// of LastInterval need at least one interval.
        /// </summary>
        public Interval FirstInterval
        {
            get 
            {
                if (Intervals != null)
                    if (Intervals.Count != 0)
                        return Intervals[0];
                return null;
            }
        }
        public Interval LastInterval
        {
            get
            {
                return Intervals[Intervals.Count-1];
            }
        }
        /// <summary>
        /// Double buffering keeps the frequent Invalidate calls made during dragging from
        /// flickering.
        /// </summary>
        public TimeScaleCanvas()
        {
            MouseDown += new MouseEventHandler(TimeScale_MouseDown);
            MouseMove += new MouseEventHandler(TimeScale_MouseMove);
            MouseUp += new MouseEventHandler(TimeScale_MouseUp);
            DoubleBuffered = true;
            
        }
        /// <summary>
        /// Frame must be assigned before AdjustIntervals runs, because that method reads Frame.Tag,
        /// Frame.Periodic and Frame.Borders.
        /// </summary>
        public TimeScaleCanvas(HorizontalTimeScale Frame):this()
        {
            this.Frame = Frame;
            Borders = Frame.Borders;            
            this.Height = Frame.Height;
            AdjustIntervals();
        }
        /// <summary>
        /// Rebuilds Intervals from scratch each time it is called. The template's periodic
        /// properties are evaluated first, before Frame.Periodic and the period times are read
        /// below. A null Frame.Tag skips that evaluation.
        /// </summary>
        public void AdjustIntervals()
        {
            Intervals = new List<Interval>();
            VisTool.ControlInstance ci = ((ControlInstance)Frame.Tag);
            if (ci != null)
            {
                if (ci.Bundle.template.Properties.ContainsKey("Periodic"))
                    ci.EvalProperty(ci, "Periodic");
                if (ci.Bundle.template.Properties.ContainsKey("PeriodLength"))
                    ci.EvalProperty(ci, "PeriodLength");
                if (ci.Bundle.template.Properties.ContainsKey("PeriodStartTime"))
                    ci.EvalProperty(ci, "PeriodStartTime");
                if (ci.Bundle.template.Properties.ContainsKey("PeriodEndTime"))
                    ci.EvalProperty(ci, "PeriodEndTime");
                if (ci.Bundle.template.Properties.ContainsKey("PeriodicPresentation"))
                    ci.EvalProperty(ci, "PeriodicPresentation");
            }
            Color color = new Color();
            if (!Frame.Periodic)
            {
                Borders = Frame.Borders;
                // Canvas width spans from the first to the last border pixel. Fewer than two
                // borders leave Width unchanged and produce no intervals.
                if (Borders.Count >= 2)
                    this.Width = Borders[Borders.Count - 1].BorderPx - Borders[0].BorderPx;
                // N borders give N-1 intervals that share neighbouring borders. With 4 borders and
                // 2 BackColors, intervals 0 and 1 take BackColors[0] and [1], and interval 2 takes
                // DefaultIntervalBackColor.
                for (int i = 0; i < Borders.Count - 1; i++)
                {
                    if (i <= Frame.BackColors.Count - 1)
                        color = Frame.BackColors[i];
                    else
                        color = Frame.DefaultIntervalBackColor;
                    Interval interval = new Interval(Borders[i], Borders[i + 1],
                                                     color, i, this);
                    addInterval(interval);
                }
                if (Intervals.Count > 0)
                    AdjustScrollBar(false);
            }
            else
            {
                // Periodic mode uses a single interval spanning PeriodStartTime to PeriodEndTime
                // and no scroll bar adjustment.
                Interval interval = new Interval(Frame.PeriodStartTime, Frame.PeriodEndTime,
                                                 Frame.BackColor, this, true);
                addInterval(interval);
            }     

        }
        public void addInterval(Interval interval)
        {
            if (Intervals == null)
                Intervals = new List<Interval>();
            Intervals.Add(interval);
        }
        /// <summary>
        /// Ends any drag or border move begun in MouseDown. It also resets the scroll limit when
        /// the outermost border was dragged. BordersChanged fires on every non-periodic release,
        /// even when no interval was being used.
        /// </summary>
        private void TimeScale_MouseUp(object sender, MouseEventArgs e)
        {
            if (!Frame.Periodic)
            {
                if (interactingInterval != null)
                {                
                    if (interactingInterval.ReadyToDrag || interactingInterval.RightSideDragging)
                    {
                        interactingInterval.setReadyToDrag(false);
                        interactingInterval.disableDrawDraggingPoint();
                        Invalidate();
                    }
                    // Dragging the last interval's right side moves the scroll maximum, and
                    // dragging the first interval's left side moves the minimum. Only one of the
                    // two is handled per release.
                    if (interactingInterval.LastRightSideDragging)
                    {
                        Frame.SetScrollMax();
                        interactingInterval.LastRightSideDragging = false;
                    }
                    else if (interactingInterval.FirstLeftSideDragging)
                    {
                        Frame.setScrollMin();
                        interactingInterval.FirstLeftSideDragging = false;
                    }
                    if (interactingInterval.MovingBorder)
                        interactingInterval.setMovingBorder(false);                    
                    interactingInterval.SidePosition = TimeScalePresentation.NO_SIDE;
                    interactingInterval = null;
                }
                Frame.FireBordersChanged();
            }
        }
        

        int oldX;
        /// <summary>
        /// Date under the cursor at mouse down, used by MouseMove to build the border passed to the
        /// drag methods.
        /// </summary>
        DateTime point;
        /// <summary>
        /// Interval under the cursor, or the one being dragged. MouseMove sets it and MouseUp
        /// clears it.
        /// </summary>
        Interval interactingInterval;
        private void TimeScale_MouseDown(object sender, MouseEventArgs e)
        {
            if (!Frame.Periodic)
            {
                oldX = e.X;
                // A press only arms an action on the interval that MouseMove already picked. A
                // border that MouseMove flagged as ready to move takes priority over dragging the
                // interval.
                if (interactingInterval != null)
                {
                    if (interactingInterval.ReadyToMoveBorder)
                        interactingInterval.setMovingBorder(true);
                    else
                        interactingInterval.setReadyToDrag(true);
                    point = interactingInterval.CalculateDateTime(e.X);
                }
            }
        }
        public int CalculateCanvasWidth()
        {
            int width=0;
            foreach (Interval interval in Intervals)
                width += interval.Width;
            return width;
        }
        /// <summary>
        /// Fits the frame's scroll bar to the border pixels. For example, firstBorderPos -100,
        /// lastBorderPos 250, Frame.Width 400 and canvas width 350 give onlyLeftHiddenAndFits, so
        /// LargeChange is 250, Maximum is 350 and Value is 100.
        /// </summary>
        public void AdjustScrollBar(bool invalidate)
        {
            
            int firstBorderPos = FirstInterval.LeftBorder.BorderPx;
            int lastBorderPos = LastInterval.RightBorder.BorderPx;
            int canvasWidth = CalculateCanvasWidth();
            bool frameBehindLeft = firstBorderPos < 0;
            bool frameBehindRight = lastBorderPos > Frame.Width;
            bool onlyLeftHiddenAndFits = frameBehindLeft && lastBorderPos < Frame.Width && canvasWidth < Frame.Width;
            bool onlyRightHiddenAndFits = frameBehindRight && firstBorderPos > 0 && canvasWidth < Frame.Width;
            bool condition3 = !frameBehindLeft && !frameBehindRight;
            bool needsScrollBar = frameBehindLeft || frameBehindRight;
            try
            {
                if (onlyLeftHiddenAndFits)
                {
                    Frame.ScrollBar.LargeChange = lastBorderPos;
                }
                else if (onlyRightHiddenAndFits)
                {
                    Frame.ScrollBar.LargeChange = Frame.Width - firstBorderPos;
                }
                else
                {
                    Frame.ScrollBar.LargeChange = Frame.Width;
                }
                if (needsScrollBar)
                {
                    Frame.ScrollBar.Maximum = lastBorderPos - firstBorderPos;
                    Frame.ShowScrollBar(true);
                }
                else
                    Frame.ShowScrollBar(false);
                // Clamping keeps Value at or below Maximum. Any remaining out-of-range assignment
                // to the scroll bar raises ArgumentOutOfRangeException, which the catch below
                // takes as an ArgumentException, skipping adjustWidth.
                if (firstBorderPos > Frame.ScrollBar.Maximum)
                    firstBorderPos = Frame.ScrollBar.Maximum;
                Frame.ScrollBar.Value = Math.Abs(firstBorderPos);
                adjustWidth();
            }
            catch (ArgumentException) { }
            if (invalidate)
                Invalidate();
        }

        /// <summary>
        /// Builds the intervals if needed, then asks the first interval containing the date for its
        /// pixel. A date outside all intervals maps to 0.
        /// </summary>
        public int HPos(DateTime point)
        {
            if (Intervals == null || Intervals.Count == 0)
                AdjustIntervals();
            foreach (Interval interval in Intervals)
                if (interval.Contains(point))
                {                    
                    return interval.HPos(point);
                }
            return 0;
        }

        /// <summary>
        /// Running totals of interval widths. For example, widths 100, 50 and 200 give 100, 150 and
        /// 350.
        /// </summary>
        List<int> calculateIntervalsWidths()
        {
            List<int> intervalWidths = new List<int>();
            int value = 0;
            for (int i = 0; i < Intervals.Count; i++)
            {
                value += Intervals[i].Width;                
                intervalWidths.Add(value);
            }
            return intervalWidths;
        }

        /// <summary>
        /// Lays the intervals out end to end, offset left by the scroll value. With the widths 100,
        /// 50 and 200 and a scroll value of 30, the left borders go to -30, 70 and 120, and the
        /// last right border goes to 320. Only each left border and the last right border are
        /// written, so neighbouring intervals are relied on to share border objects.
        /// </summary>
        public void ShiftIntervals(int scrollBarValue)
        {
            List<int> intervalWidths = calculateIntervalsWidths();
            for (int i = 0; i < Intervals.Count; i++)
            {
                if (i == 0)
                    Intervals[i].LeftBorder.BorderPx = -scrollBarValue;
                else
                {
                    Intervals[i].LeftBorder.BorderPx = -scrollBarValue + intervalWidths[i - 1];
                }
            }
            LastInterval.RightBorder.BorderPx = -scrollBarValue + intervalWidths[Intervals.Count - 1];
        }

        /// <summary>
        /// Returns DateTime.Now when no interval contains x.
        /// </summary>
        public DateTime CalculateDateTime(int x)
        {
            if (Intervals == null || Intervals.Count == 0)
                AdjustIntervals();
            foreach (Interval interval in Intervals)
                if (interval.Contains(x))
                    return interval.CalculateDateTime(x);
            return DateTime.Now;
        }
        /// <summary>
        /// Runs on every move, pressed or not. It picks the interval under the cursor, updates
        /// border hover state while idle, and moves a border or drags a side once MouseDown has
        /// armed one.
        /// </summary>
        private void TimeScale_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Frame.Periodic)
            {
                Border currSelectedBorder = new Border(point, e.X, Frame);
                foreach (Interval interval in Intervals)
                    if (interval.Contains(e.X))
                    {   
                        DateTime p = interval.CalculateDateTime(e.X);                        
                        interval.GetSide(e.X);
                        // An interval already being dragged or moving a border keeps the focus,
                        // even when the cursor crosses into a neighbouring interval.
                        if (interactingInterval == null)
                            interactingInterval = interval;
                        else
                            if (!interactingInterval.ReadyToDrag && !interactingInterval.MovingBorder)
                                interactingInterval = interval;
                        
                    }
                DateTime primaryDate, finalDate;
                if (interactingInterval != null)
                {
                    if (!interactingInterval.MovingBorder && !interactingInterval.ReadyToDrag)
                    {
                        interactingInterval.CheckBorder(e.X);   
                        // CheckBorder sets MovingBorderStatus. Status 21 is the one case that
                        // clears readiness and restores the normal cursor.
                        if (interactingInterval.MovingBorderStatus != 21)                        
                        {
                            interactingInterval.setReadyToMoveBorder(true);
                        }
                        else
                        {
                            interactingInterval.setReadyToMoveBorder(false);
                            interactingInterval.setNormalCursor();
                        }
                    }
                    if (interactingInterval.MovingBorder)
                    {
                        
                        interactingInterval.MoveBorder(e.X);
                        Invalidate();
                    }
                    if (interactingInterval.ReadyToDrag)
                    {                        
                        interactingInterval.setNormalCursor();                        
                        oldX = e.X;
                    }

                    if (interactingInterval.ReadyToDrag &&
                        !interactingInterval.RightSideDragging &&
                        !interactingInterval.LeftSideDragging)
                    {
                        // Once a side is chosen with GetSide it stays fixed until release.
                        if (interactingInterval.GetSide(e.X) == TimeScalePresentation.RIGHT_SIDE)
                            interactingInterval.RightSideDragging = true;
                        else if (interactingInterval.GetSide(e.X) == TimeScalePresentation.LEFT_SIDE)
                            interactingInterval.LeftSideDragging = true;
                    }                    
                    // Border values are compared before and after the drag so the canvas repaints
                    // only when the drag actually changed a date.
                    if (interactingInterval.RightSideDragging)
                    {
                        primaryDate = interactingInterval.RightBorder.BorderVal;
                        interactingInterval.DragRightSide(currSelectedBorder);
                        finalDate = interactingInterval.RightBorder.BorderVal;
                        if (primaryDate != finalDate)
                            Invalidate();
                    }
                    else if (interactingInterval.LeftSideDragging)
                    {
                        primaryDate = interactingInterval.RightBorder.BorderVal;
                        interactingInterval.DragLeftSide(currSelectedBorder);
                        finalDate = interactingInterval.RightBorder.BorderVal;
                        if (primaryDate != finalDate)
                            Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Width is the smaller of the last right border pixel and the frame width. For example, a
        /// border at 250 in a 400-wide frame gives 250.
        /// </summary>
        private void adjustWidth()
        {
            if (!Frame.Periodic)
            {
                if (LastInterval.RightBorder.BorderPx <= Frame.Width)
                    Width = LastInterval.RightBorder.BorderPx;
                else
                    Width = Frame.Width;                
            }
        }
        
        /// <summary>
        /// Periodic mode draws nothing here. Otherwise the tag font heights are measured before the
        /// intervals paint, so the intervals can read the current values.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Frame.Periodic)
            {
                if (Intervals == null || Intervals.Count == 0)
                    AdjustIntervals();
                if (Frame.CanvasAdjustment)
                {
                    Frame.CanvasAdjustment = false;
                }
                largeTagFontHeight = e.Graphics.MeasureString("xy", Frame.LargeTagFont).Height;
                smallTagFontHeight = e.Graphics.MeasureString("xy", Frame.SmallTagFont).Height;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Pen drawingPen = new Pen(Frame.BorderColor, 1);
                drawingPen.Color = ForeColor;
                if (Intervals.Count != 0)
                    adjustWidth();
                foreach (Interval interval in Intervals)                
                    interval.Paint(e);                         
                drawingPen.Color = Color.Black;
                Rectangle r = new Rectangle(0, 0, Frame.Width, Height);
                e.Graphics.Clip = new Region(r);
                drawingPen.Dispose();
                e.Graphics.Clip.Dispose();  
                             
            }
        }
    }
}
