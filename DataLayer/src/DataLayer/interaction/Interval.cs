/*
 * Models one segment of a horizontal time scale between two Border objects, each pairing a date
 * with a canvas pixel x, and paints its ticks, labels and second-line band. Evaluate picks a
 * presentation type, which is the tick unit, and extraUnit, the pixels each unit gets beyond
 * TimeScalePresentation.MinUnitWidth. The scaled conversions in HPos and calculateDateTime then
 * use MinUnitWidth + extraUnit pixels per unit. MoveBorder acts on the border found by the last
 * CheckBorder call, while DragLeftSide and DragRightSide rescale the segment and re-evaluate the
 * neighbour found by using ID as an index into the canvas's Intervals list. Paint clears and
 * rebuilds the tag dictionaries, which calculateDateTime later reads to snap x values onto drawn
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    /// <summary>
    /// One segment of the time scale. Its id must match its index in timeScaleCanvas.Intervals, or
    /// getPrevInterval and getNextInterval return the wrong neighbours.
    /// </summary>
    public class Interval
    {
        #region data
        /// <summary>
        /// Owning canvas: it supplies the frame settings, sizes, cursor, scroll bar and the list of
        /// all intervals.
        /// </summary>
        private TimeScaleCanvas timeScaleCanvas;
        #region Variables Related to Tags
        /// <summary>
        /// Maps the date of each large tick drawn in the last Paint to its pixel x. Paint clears it
        /// first, and calculateDateTime and isDrawable read it afterwards.
        /// </summary>
        public Dictionary<DateTime, int> largeTags;
        /// <summary>
        /// Same mapping for small ticks. drawTagLabel removes the entry of any small tick it
        /// decides not to draw.
        /// </summary>
        public Dictionary<DateTime, int> smallTags;
        /// <summary>
        /// Maps each second-line boundary (the first of a month or of a year) recorded while
        /// painting to its pixel x. draw2ndLineLabels uses these positions to place the band
        /// labels.
        /// </summary>
        private Dictionary<DateTime, int> _2ndLineBorders;
        #endregion

        #region variables related to dragging
        /// <summary>
        /// False when no presentation type fits the current width. Paint then skips tick drawing
        /// and shows the frame's unable-to-show text instead.
        /// </summary>
        public bool Drawable = false;
        /// <summary>
        /// Index of this interval in timeScaleCanvas.Intervals. The periodic constructor leaves it
        /// at 0.
        /// </summary>
        private int id;
        private bool readyToDrag;
        public bool RightSideDragging;
        public bool LeftSideDragging;
        public bool LastRightSideDragging;
        public bool FirstLeftSideDragging;
        private bool readyToMoveBorder = false;
        private bool movingBorder;
        /// <summary>
        /// Records which border the mouse is on. CheckBorder sets it, MoveBorder reads it, and its
        /// value is always one of the Constant codes.
        /// </summary>
        private int movingBorderStatus = Constant.V_NOBORDER;
        private static class Constant { public const int V_NOBORDER = 0, V_LEFT_PREV = 1, V_LEFT_OUT = 2, V_RIGHT_NEXT = 3, V_RIGHT_OUT = 4; }
        /// <summary>
        /// Spare pixels per presentation type. It is filled during Evaluate and set back to null
        /// once a type has been chosen.
        /// </summary>
        Dictionary<TimeScalePresenationType, float> minUnits;
        /// <summary>
        /// Which half of the visible interval the mouse is over, as set by GetSide. Paint
        /// highlights that half only while readyToDrag is true.
        /// </summary>
        public int SidePosition = TimeScalePresentation.NO_SIDE;
        #endregion

        #region Border and Presentation
        /// <summary>
        /// The two ends of the interval. BorderVal is the date and BorderPx the canvas x, which
        /// lies outside 0..canvas width when that end is scrolled off.
        /// </summary>
        public Border LeftBorder;
        public Border RightBorder;
        /// <summary>
        /// Cached copies of the borders clamped to the canvas edges. The Visible properties build
        /// them lazily, and GetSide and the drag methods reset them when the scroll position or
        /// scale changes.
        /// </summary>
        private Border visibleLeftBorder;
        private Border visibleRightBorder;
        /// <summary>
        /// Current tick unit, as chosen by Evaluate.
        /// </summary>
        private TimeScalePresenationType presentaion;
        /// <summary>
        /// Pixels each unit gets above TimeScalePresentation.MinUnitWidth. It becomes -1 after an
        /// Evaluate of the interval's own borders in which no type fit.
        /// </summary>
        public float extraUnit;
        #endregion

        #region other
        /// <summary>
        /// Fill colour of the interval. Lighten derives the side highlight and the second-line band
        /// from it.
        /// </summary>
        private Color BackColor;
        private TimeSpan calculatedPeriod;
        /// <summary>
        /// Date marked with a red line during a drag. The line is drawn only while
        /// drawingDraggedPoint is true.
        /// </summary>
        private DateTime draggedPoint;
        private bool drawingDraggedPoint = false;
        #endregion

        #region periodic stuff
        /// <summary>
        /// In periodic mode, HPos maps dates linearly from periodStartTime, and Contains(DateTime)
        /// tests the frame's period instead of the borders.
        /// </summary>
        private bool periodic = false;
        /// <summary>
        /// Only the periodic constructor sets these. Otherwise they keep the time at which the
        /// object was created.
        /// </summary>
        private DateTime periodStartTime = DateTime.Now;
        private DateTime periodEndTime = DateTime.Now;
        #endregion
        #region flags
        /// <summary>
        /// Set by dailyPaint for the current paint. When small ticks are drawn too, it selects
        /// taller large ticks and a higher label row.
        /// </summary>
        private bool smallTagsExist = false;
        /// <summary>
        /// Result of the last drawTagLabel call; it only has meaning inside that call.
        /// </summary>
        private bool suppressTagLabel = false;
        #endregion
        #endregion
        #region constructor
        /// <summary>
        /// Periodic constructor: it stores the period's start and end, but it sets no borders and
        /// does not call Evaluate. Borders must therefore be assigned before any border-based
        /// member is used.
        /// </summary>
        public Interval(DateTime startTime, DateTime endTime, Color BackColor, TimeScaleCanvas canvas, bool periodic)
        {
            this.periodic = periodic;
            periodStartTime = startTime;
            periodEndTime = endTime;
            this.BackColor = BackColor;
            timeScaleCanvas = canvas;
        }
        /// <summary>
        /// Regular constructor: ID must be this interval's index in the canvas list. The periodic
        /// flag is copied from the frame, and Evaluate runs at once so that presentaion, extraUnit
        /// and Drawable are ready before the first paint.
        /// </summary>
        public Interval(Border LeftBorder, Border RightBorder, Color BackColor, int ID, TimeScaleCanvas timeScaleCanvas)
        {
            this.LeftBorder = LeftBorder;
            this.RightBorder = RightBorder;
            this.BackColor = BackColor;
            this.id = ID;
            this.timeScaleCanvas = timeScaleCanvas;
            periodic = timeScaleCanvas.Frame.Periodic;
            Evaluate();
        }

        #endregion
        #region Properties
        #region Border Properties
        /// <summary>
        /// Pixel span of the whole interval, including any part scrolled off the canvas.
        /// </summary>
        public int Width
        {
            get
            {
                return RightBorder.BorderPx - LeftBorder.BorderPx;
            }
        }
        /// <summary>
        /// Pixel span of only the part that is on the canvas, measured between the clamped visible
        /// borders.
        /// </summary>
        public int VisibleWidth
        {
            get
            {
                return VisibleRightBorder.BorderPx - VisibleLeftBorder.BorderPx;
            }
        }
        #endregion

        #region Interval Properties
        public int ID
        {
            get
            {
                return id;
            }
        }
        public bool ReadyToDrag
        {
            get
            {
                return readyToDrag;
            }
        }
        public bool ReadyToMoveBorder
        {
            get
            {
                return readyToMoveBorder;
            }
        }
        public bool MovingBorder
        {
            get
            {
                return movingBorder;
            }
        }
        public int MovingBorderStatus
        {
            get
            {
                return movingBorderStatus;
            }
        }
        #endregion
        #region Presentation Properties
        public TimeScalePresenationType Presenation
        {
            get
            {
                return presentaion;
            }
        }
        #endregion
        #region Visible Something Properties
        /// <summary>
        /// Left border clamped to pixel 0. When the real left border is off the canvas, a new
        /// Border is built at x 0 with the date found there, and it is cached. The cache is
        /// returned until something sets it back to null, even if the interval has scrolled since
        /// then.
        /// </summary>
        public Border VisibleLeftBorder
        {
            get
            {
                if (visibleLeftBorder != null) return visibleLeftBorder;
            else if (LeftBorder.BorderPx < 0)
            {
                visibleLeftBorder = new Border(CalculateDateTime(0), 0, this.timeScaleCanvas.Frame);
                return visibleLeftBorder;
            }
            else
                return LeftBorder;
            }
        }

        /// <summary>
        /// Right border clamped to the canvas width. It is built and cached in the same way as
        /// VisibleLeftBorder.
        /// </summary>
        public Border VisibleRightBorder
        {
            get
            {
                if (visibleRightBorder != null) return visibleRightBorder;
                else if (RightBorder.BorderPx > timeScaleCanvas.Width)
                {
                    // Example: on a canvas 800 px wide with RightBorder at 1200, the clamp sits at
                    // x 800 and carries the date CalculateDateTime(800).
                    visibleRightBorder = new Border(CalculateDateTime(timeScaleCanvas.Width), timeScaleCanvas.Width, this.timeScaleCanvas.Frame);
                    return visibleRightBorder;
                }
                else
                    return RightBorder;
            }
        }
        #endregion
        #endregion

        #region methods
        #region public methods

        #region utility methods
        //Used generally to check if a point on the x axis is contained in the interval
        public bool Contains(int x)
        {
            // Both borders count as inside. An x where this right border and the next interval's
            // left border coincide is therefore contained by both intervals.
            if (x >= LeftBorder.BorderPx && x <= RightBorder.BorderPx) return true;
            else return false;
        }
        #endregion
        #region setters
        public void setReadyToDrag(bool value)
        {
            if (value)
            {
                // Entering drag mode sets the drag cursor and ends any border move that is in
                // progress.
                setNormalCursor();
                movingBorder = false;
            }
            else
            {
                // Leaving drag mode resets the stored period and clears the dragged-point marker
                // on every interval of the canvas. This is needed because a drag may have passed
                // the marker to a neighbour.
                calculatedPeriod = TimeSpan.Zero;
                foreach (Interval i in timeScaleCanvas.Intervals) i.disableDrawDraggingPoint();
                LeftSideDragging = false;
                RightSideDragging = false;
            }
            readyToDrag = value;
        }
        public void setNormalCursor()
        {
            timeScaleCanvas.Cursor = Cursors.NoMoveHoriz;
        }

        /// <summary>
        /// Starting a border move cancels ready-to-drag. RightSideDragging is cleared whether the
        /// move starts or ends.
        /// </summary>
        public void setMovingBorder(bool value)
        {
            movingBorder = value;

            if (value)
                readyToDrag = false;

            RightSideDragging = false;
        }

        #endregion
        #region movers
        /// <summary>
        /// Moves the pixel of the border chosen by the last CheckBorder call to newX, keeping each
        /// affected interval at least MinIntervalWidth wide. A newX outside that range is ignored.
        /// No border date changes here, so the move only changes the scale, and Evaluate recomputes
        /// each interval whose width changed. The scroll bar is adjusted even when nothing moved.
        /// </summary>
        public void MoveBorder(int newX)
        {
            Interval prevInt = getPrevInterval();
            Interval nextInt = getNextInterval();

            if (movingBorderStatus == Constant.V_LEFT_PREV)
            {
                // Moving left is limited by the previous interval's left border plus the minimum
                // width; moving right is limited by this right border minus it. Example with
                // MinIntervalWidth 20, previous left 100, left 300 and right 500: newX must lie in
                // 121..299 or 301..479, and newX equal to 300 does nothing.
                if (prevInt != null)
                    if ((newX < LeftBorder.BorderPx && newX > prevInt.LeftBorder.BorderPx + timeScaleCanvas.Frame.MinIntervalWidth) ||
                    (newX > LeftBorder.BorderPx && newX < RightBorder.BorderPx - timeScaleCanvas.Frame.MinIntervalWidth))
                    {
                        LeftBorder.BorderPx = newX;
                        // If the Border setter did not keep newX, the method stops without
                        // re-evaluating.
                        if (!(LeftBorder.BorderPx == newX)) return;

                        // The previous interval is re-evaluated first, then this one, each from
                        // its current borders.
                        if (prevInt != null) prevInt.Evaluate();
                        Evaluate();
                    }
            }
            else
                if (movingBorderStatus == Constant.V_LEFT_OUT)
                {
                    // Outer left border: only the minimum width against the right border applies,
                    // so the border may move past the canvas edge.
                    if (newX < RightBorder.BorderPx - timeScaleCanvas.Frame.MinIntervalWidth)
                    {
                        LeftBorder.BorderPx = newX;
                        if (!(LeftBorder.BorderPx == newX)) return;

                        Evaluate();
                    }
                }
                else
                    if (movingBorderStatus == Constant.V_RIGHT_NEXT)
                    {
                        // Mirror of the V_LEFT_PREV case. newX is bounded by the next interval's
                        // right border and by this interval's left border, each minus or plus the
                        // minimum width.
                        if (nextInt != null)
                            if ((newX > RightBorder.BorderPx && newX < nextInt.RightBorder.BorderPx - timeScaleCanvas.Frame.MinIntervalWidth) ||
                            (newX < RightBorder.BorderPx && newX > LeftBorder.BorderPx + timeScaleCanvas.Frame.MinIntervalWidth))
                            {
                                RightBorder.BorderPx = newX;
                                if (!(RightBorder.BorderPx == newX)) return;

                                nextInt.Evaluate();
                                Evaluate();
                            }
                    }
                    else
                        if (movingBorderStatus == Constant.V_RIGHT_OUT)
                        {
                            // Outer right border: it only has to stay at least the minimum width
                            // to the right of the left border.
                            if (newX > LeftBorder.BorderPx + timeScaleCanvas.Frame.MinIntervalWidth)
                            {
                                RightBorder.BorderPx = newX;
                                if (!(RightBorder.BorderPx == newX)) return;

                                Evaluate();
                            }

                        }

            // The canvas recomputes its scroll range after every border move.
            timeScaleCanvas.AdjustScrollBar(true);

        }
        /// <summary>
        /// Enters or leaves the state in which the mouse is over a border. Entering shows the split
        /// cursor, and leaving also ends any border move in progress.
        /// </summary>
        public void setReadyToMoveBorder(bool value)
        {
            this.readyToMoveBorder = value;
            if (value) timeScaleCanvas.Cursor = Cursors.VSplit;
            if (!value) movingBorder = false;
        }

        /// <summary>
        /// Drags the right side. The date under the mouse, tempRightBorder.BorderVal, is made to
        /// sit at tempRightBorder.BorderPx while the left border stays fixed, which rescales the
        /// interval. Then, if a next interval exists, RightBorder's date changes to whatever now
        /// falls at its pixel; at the outer end, RightBorder's pixel moves instead.
        /// </summary>
        public void DragRightSide(Border tempRightBorder)
        {
            Interval nextInt = getNextInterval();
            TimeScalePresenationType pres;
            float extraUNIT;

            // Copy of the left border, so the conversions below use the state from before anything
            // changes.
            Border tempLeftBorder = new Border(LeftBorder.BorderVal, LeftBorder.BorderPx, timeScaleCanvas.Frame);
            DateTime draggedPoint = tempRightBorder.BorderVal;

            // Because temp is true, an empty fit list still reaches adjustPresentation, which
            // returns NA. The drag is then dropped, and Drawable is set back to true so the
            // unchanged interval still paints.
            Evaluate(LeftBorder, tempRightBorder, out pres, out extraUNIT, true);
            if (pres == TimeScalePresenationType.NA)
            {
                Drawable = true;
                return;
            }
            // Date at the current right pixel under the new scale, counted from the left border.
            // Example: with 60 px per 30-day unit and the right border 300 px right of the left,
            // the result is 5 units, or 150 days after the left date.
            DateTime tempRightBorderValue = calculateDateTime((float)RightBorder.BorderPx, true, pres,
                tempLeftBorder, tempRightBorder, extraUNIT, true);
            // A date that does not fall after the left date is refused.
            if (tempRightBorderValue <= tempLeftBorder.BorderVal) return;
            ///if there is a next interval
            if (nextInt != null)
            {
                // The new right date must stay before the next interval's right date, so that the
                // next interval keeps a positive span.
                if (nextInt.RightBorder.BorderVal <= tempRightBorderValue) return;
                RightBorder.BorderVal = tempRightBorderValue;

                // Same guard as in MoveBorder: stop if the setter did not keep the value.
                if (RightBorder.BorderVal != tempRightBorderValue) return;

                // The next interval is re-evaluated with this right border as its left side.
                // Because left is false, its right pixel is recomputed under the new scale if its
                // right end is off the canvas.
                nextInt.Evaluate(RightBorder, nextInt.RightBorder, false);
            }
            /////if there is no next interval
            if (nextInt == null)
            {
                // Outer end: the right date stays, and its pixel is recomputed from the left
                // border under the new scale.
                int tempRightBorderPos = HPos(tempLeftBorder, RightBorder.BorderVal, pres, extraUNIT, false);
                // The new pixel must leave at least the minimum width after the left border, and
                // it must lie at least MinIntervalWidth from x 0.
                if (tempRightBorderPos < tempLeftBorder.BorderPx + timeScaleCanvas.Frame.MinIntervalWidth ||
                    tempRightBorderPos < timeScaleCanvas.Frame.MinIntervalWidth) return;

                int oldRightPos = RightBorder.BorderPx;

                RightBorder.BorderPx = tempRightBorderPos;
                if (!(RightBorder.BorderPx == tempRightBorderPos)) return;

                // Shrinking the last interval while its right end is inside the frame sets
                // LastRightSideDragging, but only when the frame's auto scroll adjust is on.
                if (tempRightBorderPos < oldRightPos && tempRightBorderPos < timeScaleCanvas.Frame.Width && timeScaleCanvas.Frame.AutoScrollAdjust)
                    LastRightSideDragging = true;
            }
            // Only at this point is the new scale stored on this interval.
            Evaluate(pres, extraUNIT);
            // Refreshes the cached visible right border so it matches the new scale.
            if (!IsRightBorderVisible()) visibleRightBorder = new Border(CalculateDateTime(timeScaleCanvas.Width), timeScaleCanvas.Width, timeScaleCanvas.Frame);
            else visibleRightBorder = RightBorder;

            // The red marker goes to whichever interval, this one or the next, now holds the
            // dragged date.
            if ( Contains(draggedPoint)) enableDrawDraggingPoint(draggedPoint);
            else if (nextInt != null)
                if (nextInt.Contains(draggedPoint))nextInt.enableDrawDraggingPoint(draggedPoint);
            
            timeScaleCanvas.AdjustScrollBar(true);
        }

        /// <summary>
        /// Mirror of DragRightSide for the left side: the date under the mouse is pinned to the
        /// mouse x while the right border stays fixed. Then, if a previous interval exists,
        /// LeftBorder's date changes; at the outer end, LeftBorder's pixel moves instead.
        /// </summary>
        public void DragLeftSide(Border tempLeftBorder)
        {
            TimeScalePresenationType pres;
            float extraUNIT;
            Interval prevInt = getPrevInterval();

            Border tempRightBorder = new Border(RightBorder.BorderVal, RightBorder.BorderPx, timeScaleCanvas.Frame);
            Evaluate(tempLeftBorder, RightBorder, out pres, out extraUNIT, true);

            if (pres == TimeScalePresenationType.NA)
            {
                Drawable = true;
                return;
            }
            DateTime draggedPoint = tempLeftBorder.BorderVal;
            // Because start is false, the date is measured backward from the right border. The
            // distance from the left pixel to the right pixel, converted with the new scale, is
            // subtracted from the right date.
            DateTime tempLeftBorderValue = calculateDateTime((float)LeftBorder.BorderPx, false, pres,
                                            tempLeftBorder, tempRightBorder, extraUNIT, true);

            if (tempLeftBorderValue >= tempRightBorder.BorderVal) return;

            ///if there is a prev interval
            if (prevInt != null)
            {
                // The new left date must stay after the previous interval's left date.
                if (tempLeftBorderValue <= prevInt.LeftBorder.BorderVal) return;
                LeftBorder.BorderVal = tempLeftBorderValue;

                if (LeftBorder.BorderVal != tempLeftBorderValue) return;
                // The previous interval's cached visible left border is dropped, and it is
                // re-evaluated with this left border as its right side. Because left is true, an
                // off-canvas left end of that interval is repositioned backward from that side.
                prevInt.visibleLeftBorder = null;
                prevInt.Evaluate(prevInt.LeftBorder, LeftBorder, true);
            }


            // Refreshes the cached visible left border, clamping it to x 0 when the left border is
            // off the canvas.
            if (!IsLeftBorderVisible()) visibleLeftBorder = new Border(CalculateDateTime(0), 0, timeScaleCanvas.Frame);
            else visibleLeftBorder = LeftBorder;
            /////if there is no prev interval
            if (prevInt == null)
            {
                int oldLeftPos = LeftBorder.BorderPx;
                int tempLeftBorderPos;

                // Outer end: the left date stays, and its pixel is recomputed backward from the
                // right border under the new scale.
                tempLeftBorderPos = HPos(tempRightBorder, LeftBorder.BorderVal, pres, extraUNIT, false);
                // Refused if it leaves less than the minimum width before the right border, or if
                // it lies within the minimum width of the frame's right edge.
                if (tempLeftBorderPos > RightBorder.BorderPx - timeScaleCanvas.Frame.MinIntervalWidth
                    || tempLeftBorderPos > timeScaleCanvas.Frame.Width - timeScaleCanvas.Frame.MinIntervalWidth) return;

                // Moving the first interval's left edge to the right while it is at a positive x
                // sets FirstLeftSideDragging, but only when auto scroll adjust is on.
                if (tempLeftBorderPos > oldLeftPos && tempLeftBorderPos > 0 && timeScaleCanvas.Frame.AutoScrollAdjust)
                    FirstLeftSideDragging = true;

                LeftBorder.BorderPx = tempLeftBorderPos;

                if (!(LeftBorder.BorderPx == tempLeftBorderPos)) return;
            }

            // The new scale is stored only after every guard has passed.
            Evaluate(pres, extraUNIT);
            if (Contains(draggedPoint)) enableDrawDraggingPoint(draggedPoint);
            else if (prevInt != null)
                if (prevInt.Contains(draggedPoint)) prevInt.enableDrawDraggingPoint(draggedPoint);

            timeScaleCanvas.AdjustScrollBar(true);
        }

        /// <summary>
        /// Sets movingBorderStatus from the mouse x. A border is hit only at 1 or 2 pixels inside
        /// the segment, so the borders of two neighbouring segments do not overlap. V_LEFT_PREV and
        /// V_RIGHT_NEXT mean there is a neighbour on that side. V_LEFT_OUT and V_RIGHT_OUT mean
        /// this is the outer segment.
        /// </summary>
        public void CheckBorder(int X)
        {
            Interval prevInt = getPrevInterval();
            Interval nextInt = getNextInterval();

            // Exact equality is used. With the left border at 100, x 101 or 102 hits it, while x
            // 100 and x 103 give V_NOBORDER.
            if ((X == LeftBorder.BorderPx + 1 || X == LeftBorder.BorderPx + 2) && prevInt != null)
                movingBorderStatus = Constant.V_LEFT_PREV;
            else
                if ((X == LeftBorder.BorderPx + 1 || X == LeftBorder.BorderPx + 2) && prevInt == null)
                    movingBorderStatus = Constant.V_LEFT_OUT;
                else
                    if ((X == RightBorder.BorderPx - 1 || X == RightBorder.BorderPx - 2) && nextInt != null)
                        movingBorderStatus = Constant.V_RIGHT_NEXT;
                    else
                        if ((X == RightBorder.BorderPx - 1 || X == RightBorder.BorderPx - 2) && nextInt == null)
                            movingBorderStatus = Constant.V_RIGHT_OUT;
                        else
                            movingBorderStatus = Constant.V_NOBORDER;


        }
        #endregion
        #region get Methods
        /// <summary>
        /// Neighbour by position: the entry at ID + 1 in the canvas list, or null for the last
        /// interval.
        /// </summary>
        public Interval getNextInterval()
        {
            int index = ID;
            if (index + 1 < timeScaleCanvas.Intervals.Count)
                return timeScaleCanvas.Intervals[index + 1];
            else return null;
        }
        /// <summary>
        /// The entry at ID - 1, or null for the first interval.
        /// </summary>
        public Interval getPrevInterval()
        {
            int index = ID;
            if (index - 1 >= 0)
                return timeScaleCanvas.Intervals[index - 1];
            else return null;
        }
        #endregion

        #region Presentation Methods
        /// <summary>
        /// Chooses the tick unit for a date span over a pixel width. For each type usable for large
        /// ticks, the spare width is the pixel width minus units × MinUnitWidth, where units is the
        /// span in days divided by the type's length in days. Types with negative spare are
        /// dropped, and adjustPresentation picks among the rest. With temp false and nothing
        /// fitting, Drawable becomes false, extraUn becomes -1, and pres keeps its _50Years
        /// default.
        /// </summary>
        public void Evaluate(Border leftBorder, Border rightBorder, out TimeScalePresenationType pres, out float extraUn, bool temp)
        {
            DateTime start = leftBorder.BorderVal;
            DateTime end = rightBorder.BorderVal;

            float width = rightBorder.BorderPx - leftBorder.BorderPx;

            // minUnits is replaced on every call.
            minUnits = new Dictionary<TimeScalePresenationType, float>();
            Dictionary<TimeScalePresenationType, float> workingUnits = new Dictionary<TimeScalePresenationType, float>();

            pres = TimeScalePresenationType._50Years;
            float minWidths;
            foreach (TimeScalePresenationType t in Enum.GetValues(typeof(TimeScalePresenationType)))
            {
                if (TimeScalePresentation.PresentationTypes[t] == TimeScalePresentationTag.Both ||
                    TimeScalePresentation.PresentationTypes[t] == TimeScalePresentationTag.LargeTag)
                {
                    // Example with made-up values: a 3650-day span in 365-day units with a 40 px
                    // minimum needs 10 × 40 = 400 px, so a 600 px width leaves 200 px spare.
                    minWidths = width - minWidth(start, end, t);
                    minUnits.Add(t, minWidths);
                }
            }

            //keeping only working Units
            foreach (KeyValuePair<TimeScalePresenationType, float> kvp in minUnits)
                if (kvp.Value >= 0)
                    workingUnits.Add(kvp.Key, kvp.Value);



            // With temp true, an empty list still goes to adjustPresentation, which then returns
            // NA.
            if (workingUnits.Count == 0 && !temp)
            {
                Drawable = false;
                extraUn = -1;
            }
            else
            {
                Drawable = true;
                adjustPresentation(leftBorder, rightBorder, workingUnits, out pres, out extraUn);
                minUnits = null;
                workingUnits = null;
            }

        }

        /// <summary>
        /// Stores an already computed presentation. The drag methods use it once a move has been
        /// accepted.
        /// </summary>
        private void Evaluate(TimeScalePresenationType presentation, float extraUnit)
        {
            this.presentaion = presentation;
            this.extraUnit = extraUnit;

        }
        /// <summary>
        /// Re-evaluates from the interval's own borders and writes the results directly into
        /// presentaion and extraUnit.
        /// </summary>
        public void Evaluate()
        {
            Evaluate(LeftBorder, RightBorder, out presentaion, out extraUnit, false);
        }

        //this is used in the cases when the borders are moved.
        //if one cannot evaluate based on both borders, it tries to evaluate based on the side that's moved.
        public void Evaluate(Border leftBorder, Border rightBorder, bool left)
        {
            TimeScalePresenationType pres;
            float extraUN;

            // Evaluates with the given borders, which need not be this interval's own, and stores
            // the result.
            Evaluate(leftBorder, rightBorder, out pres, out extraUN, false);
            Evaluate(pres, extraUN);
            // If the moved side is off the canvas, its pixel is recomputed from the opposite
            // border parameter, so the hidden end follows the new scale. With left true,
            // LeftBorder's date is measured backward from rightBorder.
            if (left && !IsLeftBorderVisible()) LeftBorder.BorderPx = HPos(rightBorder, LeftBorder.BorderVal, presentaion, extraUnit, true);
            else
                if (!left && !IsRightBorderVisible()) RightBorder.BorderPx = HPos(leftBorder, RightBorder.BorderVal, presentaion, extraUnit, false);

        }
        #endregion

        #region Presentation Helpers
        /// <summary>
        /// Converts each fitting type's spare width into spare pixels per unit, picks the type with
        /// the smallest value, and returns that value as extraUNIT. Example: 200 px spare over 10
        /// units gives 20 px per unit, while 50 px spare over 100 units gives 0.5, so the second
        /// type wins with extraUNIT 0.5. On a tie, the last type enumerated wins; with an empty
        /// dictionary, pres stays NA and Drawable becomes false.
        /// </summary>
        private void adjustPresentation(Border leftBorder, Border rightBorder,
            Dictionary<TimeScalePresenationType, float> minUnits, out TimeScalePresenationType pres, out float extraUNIT)
        {
            Dictionary<TimeScalePresenationType, float> adjustedMinUnits = new Dictionary<TimeScalePresenationType, float>();
            extraUNIT = 0;

            pres = TimeScalePresenationType.NA;


            float extraPerUnit;
            float units;

            foreach (KeyValuePair<TimeScalePresenationType, float> kv in minUnits)
            {
                units = numberOfUnits(leftBorder.BorderVal, rightBorder.BorderVal, kv.Key);
                extraPerUnit = kv.Value / units;
                adjustedMinUnits.Add(kv.Key, extraPerUnit);

            }
            if (adjustedMinUnits.Count != 0) extraUNIT = adjustedMinUnits.Values.Min();
            foreach (KeyValuePair<TimeScalePresenationType, float> kv in adjustedMinUnits)
            {
                if (kv.Value == extraUNIT) pres = kv.Key;
            }


            if (pres == TimeScalePresenationType.NA) Drawable = false;
            minUnits = null;
        }
        /// <summary>
        /// Minimum pixels needed to show the span in units of the given type.
        /// </summary>
        private float minWidth(DateTime start, DateTime end, TimeScalePresenationType type)
        {
            return numberOfUnits(start, end, type) * TimeScalePresentation.MinUnitWidth(type);
        }
        /// <summary>
        /// Span in days divided by the type's length in days, as a fraction. For example, 45 days
        /// in 30-day units gives 1.5.
        /// </summary>
        private float numberOfUnits(DateTime start, DateTime end, TimeScalePresenationType type)
        {
            TimeSpan timespan = end.Subtract(start);
            float daysTotal = (float)timespan.TotalDays;
            return daysTotal / TimeScalePresentation.NumberOfDays[type];
        }
        #endregion

        #region Time-X-Position Methods

        private TimeSpan calculatePeriod()
        {
            float daySteps = TimeScalePresentation.NumberOfDays[presentaion] / (TimeScalePresentation.MinUnitWidth(presentaion) + extraUnit);

            double dDaysTotal = this.calculatedPeriod.TotalDays;
            TimeSpan xdiff = TimeSpan.Zero;
            TimeSpan xsum = TimeSpan.Zero;
            if (dDaysTotal != 0)
            {
                xdiff = new TimeSpan(TimeSpan.FromDays(Math.Abs(dDaysTotal - daySteps) / dDaysTotal).Ticks);
                xsum = new TimeSpan(TimeSpan.FromDays((dDaysTotal + daySteps) / 2).Ticks);
            }
            TimeSpan calculatedPeriod = new TimeSpan(TimeSpan.FromDays(daySteps).Ticks);
            if (this.calculatedPeriod == TimeSpan.Zero)
                this.calculatedPeriod = calculatedPeriod;
            else
            {
                try
                { this.calculatedPeriod = this.calculatedPeriod.Add(xdiff); }
                catch (ArgumentOutOfRangeException) { }

            }
            return this.calculatedPeriod;
        }

        /// <summary>
        /// Fast date at pixel x, measured from LeftBorder with the current scale and skipping the
        /// tag lookup. The distance is taken as absolute, so the result is counted forward from
        /// LeftBorder's date; the one caller passes an x to the right of LeftBorder.
        /// </summary>
        private DateTime quickCalculateDateTime(float x)
        {
            float middleDiff = Math.Abs(x - LeftBorder.BorderPx);
            float stepsMid = middleDiff / (TimeScalePresentation.MinUnitWidth(presentaion) + extraUnit);
            float daysMid = stepsMid * TimeScalePresentation.NumberOfDays[presentaion];
            try
            {
                return LeftBorder.BorderVal.AddDays(daysMid);
            }
            catch (ArgumentOutOfRangeException)
            {
                // If adding the days leaves the DateTime range, whole years are added instead,
                // rounding days / 365.25. For example, 800 days gives 2.19, which rounds to 2
                // years.
                return LeftBorder.BorderVal.AddYears((int)Math.Round(daysMid / 365.25f, MidpointRounding.AwayFromZero));
            }
        }
        /// <summary>
        /// Date at pixel x, measured forward from the left border with the current scale; it snaps
        /// to drawn ticks.
        /// </summary>
        public DateTime CalculateDateTime(float x)
        {
            return calculateDateTime(x, true);

        }




        private DateTime calculateDateTime(float x, bool start)
        {
            return calculateDateTime(x, start, presentaion, LeftBorder, RightBorder, extraUnit, false);
        }
        /// <summary>
        /// Converts pixel x to a date. When Drawable and not temp, an x equal to the pixel of a
        /// large or small tag drawn in the last Paint returns that tag's date exactly. Otherwise,
        /// the distance from the chosen border divided by MinUnitWidth + extraUNIT gives units, and
        /// units × the type's days is added to the left date (start) or subtracted from the right
        /// date. When not Drawable, the date is interpolated linearly over the interval's own span.
        /// </summary>
        private DateTime calculateDateTime(float x, bool start, TimeScalePresenationType pres,
            Border leftBorder, Border rightBorder, float extraUNIT, bool temp)
        {
            TimeSpan width;
            float daysWidth;
            DateTime result = leftBorder.BorderVal;

            if (Drawable)
            {
                if (!temp)
                {
                    if (largeTags != null)
                    {
                        foreach (KeyValuePair<DateTime, int> dtx in largeTags)
                        {
                            // Tag pixels are compared with x truncated to int.
                            if (dtx.Value == (int)x) return dtx.Key;
                            if (dtx.Value > (int)x) result = dtx.Key;
                        }
                    }
                    if (smallTags != null)
                    {
                        foreach (KeyValuePair<DateTime, int> dtx in smallTags)
                        {
                            if (dtx.Value == (int)x) return dtx.Key;
                        }
                    }
                }

                // Example: with 60 px per 30-day unit and x 90 px right of the left border, the
                // result is 1.5 units, or 45 days after the left date.
                float xdistance = start ? x - leftBorder.BorderPx : rightBorder.BorderPx - x;
                float steps = Math.Abs(xdistance) / (TimeScalePresentation.MinUnitWidth(pres) + extraUNIT);
                daysWidth = steps * TimeScalePresentation.NumberOfDays[pres];

                try
                {
                    result = start ? leftBorder.BorderVal.AddDays(daysWidth) : rightBorder.BorderVal.Subtract(TimeSpan.FromDays(daysWidth));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // When the result leaves the DateTime range, whole years are added to the
                    // interval's own LeftBorder instead, rounding days / 365.25.
                    int years = (int)Math.Round(daysWidth / 365.25f, MidpointRounding.AwayFromZero);
                    result = LeftBorder.BorderVal.AddYears(years);
                }
                catch (OverflowException) { }
            }
            else
            {
                // Linear fallback: x's share of Width times the interval's date span. For example,
                // x 100 px into a 400 px interval that spans 40 days gives 10 days.
                float xwidth = x - leftBorder.BorderPx;
                width = RightBorder.BorderVal.Subtract(LeftBorder.BorderVal);
                daysWidth = (float)width.TotalDays * xwidth / Width;
                result = LeftBorder.BorderVal.AddDays(daysWidth);
            }

            return result;
        }
        #endregion
        #region Painting
        //draws
        public void Paint(PaintEventArgs e)
        {
            #region creation of objects
            // The drawing below rebuilds the tag and boundary dictionaries, so they always
            // describe the latest paint.
            if (largeTags != null) largeTags.Clear();
            if (smallTags != null) smallTags.Clear();
            if (_2ndLineBorders != null) _2ndLineBorders.Clear();

            Pen pen = new Pen(timeScaleCanvas.Frame.BorderColor, 1);
            // The outline rectangle is one pixel smaller than the clip because DrawRectangle
            // covers width + 1 by height + 1 pixels. The clip keeps this interval's ticks and
            // labels off its neighbours.
            Rectangle rect = new Rectangle(LeftBorder.BorderPx, 0, Width - 1, timeScaleCanvas.Height - 1);
            Rectangle borderRect = new Rectangle(LeftBorder.BorderPx, 0, Width, timeScaleCanvas.Height);
            e.Graphics.Clip = new Region(borderRect);
            Brush brush = new SolidBrush(BackColor);
            e.Graphics.FillRectangle(brush, rect);
            #endregion

            pen.Color = timeScaleCanvas.ForeColor;
            // SidePosition LEFT_SIDE is the left half and RIGHT_SIDE is the right half, as set by
            // GetSide. CENTER, the exact middle, highlights nothing.
            if (SidePosition == TimeScalePresentation.LEFT_SIDE && readyToDrag)
                paintSide(e, pen, true);
            else
                if (SidePosition == TimeScalePresentation.RIGHT_SIDE && readyToDrag)
                    paintSide(e, pen, false);

            #region drawing
            // NumberOfDays of the current type is passed as the number of days per unit used for
            // tick positions.
            if (Drawable)
                dailyPaint(LeftBorder.BorderVal, RightBorder.BorderVal, pen, e, TimeScalePresentation.NumberOfDays[presentaion]);
            // The frame's unable-to-show text is also drawn when Drawable is true but no recorded
            // tick lies strictly between the borders.
            if (!isDrawable())
                drawLabel(e, LeftBorder.BorderPx + 2, timeScaleCanvas.Height / 2, timeScaleCanvas.Frame.UnableToShowText, false);

            pen.Color = timeScaleCanvas.Frame.BorderColor;
            // The outline is drawn after the ticks so they do not cover it.
            e.Graphics.DrawRectangle(pen, rect);

            if (drawingDraggedPoint)
                drawDraggedPoint(pen, e);

            #endregion
            #region cleanup
            pen.Dispose();
            brush.Dispose();
            e.Graphics.Clip.Dispose();
            #endregion
        }

        /// <summary>
        /// A tick exactly on a border does not count as inside.
        /// </summary>
        private bool isDrawable()
        {
            if (Drawable)
            {
                if (largeTags != null)
                    foreach (int x in largeTags.Values)
                        if (LeftBorder.BorderPx < x && RightBorder.BorderPx > x) return true;
                if (smallTags != null)
                    foreach (int x in smallTags.Values)
                        if (LeftBorder.BorderPx < x && RightBorder.BorderPx > x) return true;
                return false;
            }
            else
                return false;
        }

        #region Dragging the Canvas and its supporting methos
        public void enableDrawDraggingPoint(DateTime draggedPoint)
        {
            this.draggedPoint = draggedPoint;
            drawingDraggedPoint = true;
        }
        public void disableDrawDraggingPoint()
        {
            drawingDraggedPoint = false;
        }

        /// <summary>
        /// In periodic mode the test uses the frame's period bounds, so every periodic interval
        /// gives the same answer. Otherwise both border dates count as inside.
        /// </summary>
        public bool Contains(DateTime point)
        {
            if (!periodic)
            {

                if (point >= LeftBorder.BorderVal && point <= RightBorder.BorderVal) return true;
            }
            else
            {
                if (point >= timeScaleCanvas.Frame.PeriodStartTime && point <= timeScaleCanvas.Frame.PeriodEndTime) return true;
            }
            return false;
        }
        #endregion
        #region Other paint methods
        /// <summary>
        /// Fills the left or right half of the visible part with the background lightened by 10%,
        /// and outlines it dash-dot in gray. It then restores the pen to solid and the canvas fore
        /// colour for the rest of Paint.
        /// </summary>
        private void paintSide(PaintEventArgs e, Pen pen, bool left)
        {
            bool rightSide = true;
            bool leftSide = false;

            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
            pen.Color = Color.Gray;
            // The halves come from VisibleWidth - 1 with integer division. For example, a visible
            // width of 201 gives halves of 100 px, with the right half starting 100 px in.
            Rectangle rightRect = new Rectangle(VisibleLeftBorder.BorderPx + (VisibleWidth - 1) / 2, 0, (VisibleWidth - 1) / 2, timeScaleCanvas.Height - 1);
            Rectangle leftRect = new Rectangle(VisibleLeftBorder.BorderPx, 0, (VisibleWidth - 1) / 2, timeScaleCanvas.Height - 1);
            Rectangle rect = leftRect;

            Brush brush = new SolidBrush(Lighten(BackColor, .10));
            if (!left) rect = rightRect;
            else
                if (left == leftSide) rect = leftRect;
            e.Graphics.FillRectangle(brush, rect);
            e.Graphics.DrawRectangle(pen, rect);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            pen.Color = timeScaleCanvas.ForeColor;
            brush.Dispose();
        }

        /// <summary>
        /// The cached visible borders are dropped first so that they are recomputed from the
        /// current scroll position. The return value is RIGHT_SIDE for the right half, LEFT_SIDE for
        /// the left half and CENTER for exactly the middle. For example, with a visible width of
        /// 101, X = 50 gives LEFT_SIDE and X = 51 gives RIGHT_SIDE.
        /// </summary>
        public int GetSide(int X)
        {
            visibleRightBorder = null;
            visibleLeftBorder = null;

            int left = VisibleLeftBorder.BorderPx;
            int width = VisibleRightBorder.BorderPx - left;
            X = X - left;

            if (X > width / 2)
            {
                SidePosition = TimeScalePresentation.RIGHT_SIDE;
            }
            else
                if (X < width / 2)
                {
                    SidePosition = TimeScalePresentation.LEFT_SIDE;
                }
                else SidePosition = TimeScalePresentation.CENTER;
            return SidePosition;
        }

        /// <summary>
        /// Pixel distance for a time span: days / daySteps gives units, which are multiplied by the
        /// unit width in pixels. Large ticks use MinUnitWidth + extraUnit, and small ticks use
        /// MinSmallTagUnitWidth derived from it. Example: 75 days with 30-day units at 60 px gives
        /// 150 px.
        /// </summary>
        private float calculateDistance(TimeSpan period, float daySteps, bool smallTag)
        {
            float unitWidth;
            if (smallTag) unitWidth = TimeScalePresentation.MinSmallTagUnitWidth(presentaion,
                TimeScalePresentation.MinUnitWidth(presentaion) + extraUnit);
            else
                unitWidth = TimeScalePresentation.MinUnitWidth(presentaion) + extraUnit;
            return (float)period.TotalDays / daySteps * unitWidth;
        }

        #region Adding tags and getting them
        /// <summary>
        /// Whether the date already has a small tick in this paint.
        /// </summary>
        private bool checkSmallTag(DateTime point)
        {
            if (smallTags == null) return false;
            foreach (DateTime dt in smallTags.Keys) if (point.Equals(dt)) return true;
            return false;
        }
        /// <summary>
        /// Whether the date already has a large or a small tick. Small ticks are only looked up
        /// when largeTags exists.
        /// </summary>
        private bool checkTag(DateTime point)
        {
            if (largeTags == null) return false;
            foreach (DateTime dt in largeTags.Keys) if (point.Equals(dt)) return true;
            if (smallTags == null) return false;
            foreach (DateTime dt in smallTags.Keys) if (point.Equals(dt)) return true;
            return false;
        }
        /// <summary>
        /// Records a large tick unless the date already has a tick of either kind, so each date
        /// keeps the first pixel recorded for it.
        /// </summary>
        private void addLargeTag(DateTime point, int value)
        {
            if (largeTags == null) largeTags = new Dictionary<DateTime, int>();
            if (!checkTag(point)) largeTags.Add(point, value);
        }
        /// <summary>
        /// Records a small tick unless the date already has a small one. A date can therefore be
        /// recorded as both large and small.
        /// </summary>
        private void addSmallTag(DateTime point, int value)
        {
            if (smallTags == null) smallTags = new Dictionary<DateTime, int>();
            if (!checkSmallTag(point)) smallTags.Add(point, value);
        }
        #endregion
        #region drawing extension functions
        /// <summary>
        /// Draws the label for a year boundary (Jan 1) or month start without a tick line, and
        /// records its position. For day scales the label switches to DAILY when DAILYEXTRA does
        /// not fit. The fit test uses the unit width scaled by 4/5 for _5Days and by 1/2 for
        /// _2Days.
        /// </summary>
        private int drawBorderLargeTag(DateTime point, DateTime start, PaintEventArgs e,
            float daySteps, string format, TimeScalePresenationType presentation)
        {
            TimeSpan period = point.Subtract(start);
            // x is LeftBorder's pixel plus the scaled distance from start, rounded half away from
            // zero.
            double newX = LeftBorder.BorderPx + calculateDistance(period, daySteps, false);
            int newXPosition = (int)Math.Round(newX, MidpointRounding.AwayFromZero);
            addLargeTag(point, newXPosition);
            float min = TimeScalePresentation.MinUnitWidth(presentaion);
            float min2 = min + extraUnit;
            if (presentaion == TimeScalePresenationType._5Days) min2 = min2 * 4 / 5;
            if (presentaion == TimeScalePresenationType._2Days) min2 = min2 / 2;
            if (TimeScalePresentation.GenericPresentation(presentaion) == TimeScalePresentation.DAILYEXTRA)
            {
                format = TimeScalePresentation.Format2Lines(point, TimeScalePresentation.DAILYEXTRA, false);
                float width = e.Graphics.MeasureString(format, timeScaleCanvas.Frame.SmallTagFont).Width;
                bool day2 = width > min2;
                if (day2) format = TimeScalePresentation.Format2Lines(point, TimeScalePresentation.DAILY, false);

            }
            else format = TimeScalePresentation.Format2Lines(point, TimeScalePresentation.GenericPresentation(presentaion), false);
            drawLabel(e, newXPosition, timeScaleCanvas.YTag, format, false);
            return newXPosition;
        }
        /// <summary>
        /// Places one tick and records its rounded x before drawing it. Large ticks are taller when
        /// small ticks also exist in this paint. Small ticks use the small tag colour and the short
        /// non-label height, which drawTagLabel may raise. The pen colour is restored afterwards,
        /// and the rounded x is returned.
        /// </summary>
        private int drawTag(DateTime point, DateTime start, Pen pen, PaintEventArgs e, float daySteps, string
            format, TimeScalePresenationType presentation, bool smallTag)
        {
            TimeSpan period = point.Subtract(start);
            double newX = 0;

            newX = LeftBorder.BorderPx + calculateDistance(period, daySteps, smallTag);

            Color origColor = pen.Color;
            int tagHeight;
            if (smallTagsExist) tagHeight = timeScaleCanvas.Frame.SecondLevelLargeTagHeight;
            else tagHeight = timeScaleCanvas.Frame.LargeTagHeight;

            int newXPosition = (int)Math.Round(newX, MidpointRounding.AwayFromZero);
            if (!smallTag) addLargeTag(point,newXPosition);
            else
            {
                addSmallTag(point, newXPosition);
                pen.Color = timeScaleCanvas.Frame.SmallTagColor;
                tagHeight = timeScaleCanvas.Frame.SmallNonLabelTagHeight;
            }
            drawTagLabel(pen, tagHeight, e, newXPosition, timeScaleCanvas.YTag, format, smallTag, point);
            pen.Color = origColor;
            return newXPosition;
        }
        /// <summary>
        /// Vertical line from the canvas's third horizontal line down to its bottom.
        /// </summary>
        private void drawLineBorder(Pen pen, PaintEventArgs e, float X)
        {
            e.Graphics.DrawLine(pen, X, (float)timeScaleCanvas.ThirdHLineY, X, (float)timeScaleCanvas.Height);
        }
        /// <summary>
        /// Marks draggedPoint with a red line at its HPos. The pen stays red afterwards, and Paint
        /// disposes it right after this call.
        /// </summary>
        private void drawDraggedPoint(Pen pen, PaintEventArgs e)
        {
            pen.Color = Color.Red;
            int X = HPos(draggedPoint);
            drawLineBorder(pen, e, X);
        }
        #endregion
        #region Daily Presentation Specific functions

        /// <summary>
        /// Monday of the date's week at midnight; for example, a Thursday goes back three days. A
        /// Monday is returned unchanged, including its time of day.
        /// </summary>
        private DateTime getWeekStartingOnMonday(DateTime date)
        {
            DateTime result = DateTime.Now;
            if (date.DayOfWeek == DayOfWeek.Tuesday)
                result = date.Date.AddDays(-1);
            else
                if (date.DayOfWeek == DayOfWeek.Wednesday)
                    result = date.Date.AddDays(-2);
                else
                    if (date.DayOfWeek == DayOfWeek.Thursday)
                        result = date.Date.AddDays(-3);
                    else
                        if (date.DayOfWeek == DayOfWeek.Friday)
                            result = date.Date.AddDays(-4);
                        else if (date.DayOfWeek == DayOfWeek.Saturday)
                            result = date.Date.AddDays(-5);
                        else
                            if (date.DayOfWeek == DayOfWeek.Sunday)
                                result = date.Date.AddDays(-6);
                            else result = date;

            return result;
        }
        /// <summary>
        /// Counts the units of the frame's periodic type between periodStartTime and periodEndTime,
        /// after cutting both ends down to that unit. Any other type gives 0.
        /// </summary>
        public int TotalUnits()
        {
            int units;
            PeriodicPresentationType pres = timeScaleCanvas.Frame.PeriodicPresentation;
            int steps = timeScaleCanvas.Frame.PeriodicSteps;
            int periodLength = timeScaleCanvas.Frame.PeriodLength;
            units = 0;
            int startYear;
            int endYear;
            if (pres == PeriodicPresentationType.Years)
            {
                startYear = periodStartTime.Year;
                endYear = periodEndTime.Year;
                DateTime __startDate = new DateTime(startYear, 1, 1);
                DateTime __endDate = new DateTime(endYear, 1, 1);
                // Years: only the year numbers are subtracted. For example, Dec 2019 to Jan 2020
                // gives 1.
                units = endYear - startYear;
            }
            else
                if (pres == PeriodicPresentationType.Months)
                {

                    int startMonth = periodStartTime.Month;
                    int startYear2 = periodStartTime.Year;
                    int endMonth = periodEndTime.Month;
                    endYear = periodEndTime.Year;
                    int res = 0;
                    res += ((endYear - startYear2) * 12);
                    // Months: for example, Nov 2020 to Feb 2021 gives 12 - 11 + 2 = 3.
                    res = res - startMonth + endMonth;
                    units = res;
                }
                else
                    if (pres == PeriodicPresentationType.Weeks)
                    {
                        startYear = periodStartTime.Year;
                        endYear = periodEndTime.Year;
                        CultureInfo info = new CultureInfo("da-DK");
                        Calendar cal = info.Calendar;
                        CalendarWeekRule calWeekRule = info.DateTimeFormat.CalendarWeekRule;
                        DayOfWeek firstDOW = DayOfWeek.Monday;
                        DateTime startDT = getWeekStartingOnMonday(periodStartTime);
                        DateTime endDT = getWeekStartingOnMonday(periodEndTime);
                        // Weeks: both ends move back to their Monday before the day difference is
                        // divided by 7 and truncated.
                        units = (int)(endDT.Subtract(startDT).TotalDays / 7);

                    }
                    else
                        if (pres == PeriodicPresentationType.Days)
                        {
                            // Days, hours, minutes and seconds: both ends are cut to the unit, and
                            // the difference is truncated to int.
                            DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day);
                            DateTime endDate = new DateTime(periodEndTime.Year, periodEndTime.Month, periodEndTime.Day);
                            double res = endDate.Subtract(startDate).TotalDays;
                            units = (int)res;
                        }
                        else
                            if (pres == PeriodicPresentationType.Hours)
                            {
                                DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day
                                    , periodStartTime.Hour, 00, 00);
                                DateTime endDate = new DateTime(periodEndTime.Year, periodEndTime.Month, periodEndTime.Day
                                    , periodEndTime.Hour, 00, 00);
                                double res = endDate.Subtract(startDate).TotalHours;
                                units = (int)res;
                            }
                            else
                                if (pres == PeriodicPresentationType.Minutes)
                                {
                                    DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day
                                                    , periodStartTime.Hour, periodStartTime.Minute, 00);
                                    DateTime endDate = new DateTime(periodEndTime.Year, periodEndTime.Month, periodEndTime.Day
                                        , periodEndTime.Hour, periodEndTime.Minute, 00);
                                    double res = endDate.Subtract(startDate).TotalMinutes;
                                    units = (int)res;
                                }
                                else
                                    if (pres == PeriodicPresentationType.Seconds)
                                    {
                                        DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day
                                                        , periodStartTime.Hour, periodStartTime.Minute, periodStartTime.Second);
                                        DateTime endDate = new DateTime(periodEndTime.Year, periodEndTime.Month, periodEndTime.Day
                                            , periodEndTime.Hour, periodEndTime.Minute, periodEndTime.Second);
                                        double res = endDate.Subtract(startDate).TotalSeconds;
                                        units = (int)res;
                                    }
            return units;
        }
        /// <summary>
        /// Pixel x of a date. In non-periodic mode it is measured from LeftBorder with the current
        /// scale. In periodic mode it is the fractional number of units since periodStartTime times
        /// PeriodLength / PeriodicSteps, so PeriodLength pixels cover PeriodicSteps units, and the
        /// result is not offset by any border.
        /// </summary>
        public int HPos(DateTime point)
        {
            if (!periodic)
                return HPos(LeftBorder, point, presentaion, extraUnit, false);
            else
            {
                PeriodicPresentationType pres = timeScaleCanvas.Frame.PeriodicPresentation;
                int steps = timeScaleCanvas.Frame.PeriodicSteps;
                int periodLength = timeScaleCanvas.Frame.PeriodLength;
                int value = 0;
                if (pres == PeriodicPresentationType.Years)
                {
                    int startYear = periodStartTime.Year;
                    int endYear = point.Year;
                    DateTime __startDate = new DateTime(startYear, 1, 1);
                    double res = 0;
                    res = endYear - startYear;
                    int yearlengh;
                    if (DateTime.IsLeapYear(point.Year)) yearlengh = 366; else yearlengh = 365;
                    // The fraction within the year is measured from Jan 1 of the point's year, so
                    // this term is below 1.
                    res = res + point.Subtract(new DateTime(point.Year, 1, 1)).TotalDays / yearlengh;
                    // Example: with a start in 2019 and the point 2 Jul 2020, a leap year, the
                    // result is 1 + 183 / 366 = 1.5 years. With PeriodLength 100 and steps 1 that
                    // gives 150 px.
                    value = (int)(res * periodLength / steps);
                }
                else
                    if (pres == PeriodicPresentationType.Months)
                    {
                        int startMonth = periodStartTime.Month;
                        int startYear = periodStartTime.Year;
                        int endMonth = point.Month;
                        int endYear = point.Year;
                        double res = 0;
                        res += ((endYear - startYear) * 12);
                        res = res - startMonth + endMonth;
                        // The day is added as a fraction of its month. For example, a start in Mar
                        // 2020 and the point 15 Jun 2020 give 3 + 15/30 = 3.5 months.
                        res = res + (double)point.Day / DateTime.DaysInMonth(point.Year, point.Month);
                        value = (int)(res * periodLength / steps); ;

                    }
                    else
                        if (pres == PeriodicPresentationType.Weeks)
                        {
                            int startYear = periodStartTime.Year;
                            int endYear = point.Year;
                            CultureInfo info = new CultureInfo("da-DK");
                            Calendar cal = info.Calendar;
                            CalendarWeekRule calWeekRule = info.DateTimeFormat.CalendarWeekRule;
                            DayOfWeek firstDOW = DayOfWeek.Monday;
                            DateTime startDT = getWeekStartingOnMonday(periodStartTime);
                            // Weeks are counted from the Monday of the start's week.
                            double res = point.Subtract(startDT).TotalDays / 7;
                            value = (int)(res * periodLength / steps); ;
                        }
                        else
                            if (pres == PeriodicPresentationType.Days)
                            {
                                DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day);
                                double res = point.Subtract(startDate).TotalDays;
                                value = (int)(res * periodLength / steps); ;
                            }
                            else
                                if (pres == PeriodicPresentationType.Hours)
                                {
                                    DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day, periodStartTime.Hour, 00, 00);
                                    double res = point.Subtract(startDate).TotalHours;
                                    value = (int)(res * periodLength / steps); ;
                                }
                                else
                                    if (pres == PeriodicPresentationType.Minutes)
                                    {
                                        DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day, periodStartTime.Hour, periodStartTime.Minute, 00);
                                        double res = point.Subtract(startDate).TotalMinutes;
                                        value = (int)(res * periodLength / steps); ;
                                    }
                                    else
                                        if (pres == PeriodicPresentationType.Seconds)
                                        {
                                            DateTime startDate = new DateTime(periodStartTime.Year, periodStartTime.Month, periodStartTime.Day, periodStartTime.Hour, periodStartTime.Minute, periodStartTime.Second);
                                            double res = point.Subtract(startDate).TotalSeconds;
                                            value = (int)(res * periodLength / steps); ;
                                        }

                return value;
            }
        }
        /// <summary>
        /// Pixel x of a date relative to a border. The time from the border, taken backward when
        /// leftSide is true, in days, is divided by the type's days and multiplied by MinUnitWidth
        /// + extraUNIT, then rounded half away from zero. Example: with 60 px per 30-day unit, a
        /// date 45 days after the border lands at border x + 90.
        /// </summary>
        private int HPos(Border border, DateTime point, TimeScalePresenationType pres, float extraUNIT, bool leftSide)
        {
            TimeSpan timeSpan;
            Border oldBorder = new Border(border.BorderVal, border.BorderPx, timeScaleCanvas.Frame);
            DateTime tempPoint = new DateTime(point.Ticks);
            if (leftSide)
                timeSpan = oldBorder.BorderVal.Subtract(tempPoint);
            else
                timeSpan = tempPoint.Subtract(oldBorder.BorderVal);

            double tempPosition = (extraUNIT + TimeScalePresentation.MinUnitWidth(pres)) *
                (timeSpan.TotalDays / TimeScalePresentation.NumberOfDays[pres]);
            if (leftSide)
                return oldBorder.BorderPx - (int)Math.Round(tempPosition, MidpointRounding.AwayFromZero);
            else
                return oldBorder.BorderPx + (int)Math.Round(tempPosition, MidpointRounding.AwayFromZero);

        }
        /*this function calulcates how many days there are until next presenation*/
        private double calculateDaySteps(double numberOfDays, float steps, int generalPresentation)
        {
            DateTime tempDate;
            // numberOfDays is the current walk offset from LeftBorder's date, counted in hours for
            // HOURLY. The return value is the distance to the next tick, in the same unit.
            if (generalPresentation == TimeScalePresentation.HOURLY)
                tempDate = LeftBorder.BorderVal.AddHours(numberOfDays);
            else
                tempDate = LeftBorder.BorderVal.AddDays(numberOfDays);

            int startMonth = tempDate.Month;
            int startYear = tempDate.Year;
            int startDay = tempDate.Day;
            int startHour = tempDate.Hour;

            int daySteps = (int)(startDay % steps);
            int hourSteps = (int)(startHour % steps);

            int numberOfDaysSteps = 0;
            // MONTHLY sums the lengths of the next steps months starting with tempDate's month;
            // for example, steps 3 from Jan 2021 gives 31 + 28 + 31 = 90. YEARLY sums year lengths
            // the same way. DAILYEXTRA and HOURLY return steps minus the day or hour modulo steps;
            // for example, steps 5 on day 12 gives 3.
            for (int i = 1; i <= steps; i++)
            {
                if (generalPresentation == TimeScalePresentation.MONTHLY)
                {
                    numberOfDaysSteps += DateTime.DaysInMonth(startYear, startMonth);
                    increaseMonth(1, ref startMonth, ref startYear);
                }
                else
                    if (generalPresentation == TimeScalePresentation.YEARLY)
                    {
                        if (DateTime.IsLeapYear(startYear)) numberOfDaysSteps += 366;
                        else numberOfDaysSteps += 365;
                        startYear++;
                    }
                    else
                        if (generalPresentation == TimeScalePresentation.DAILYEXTRA)
                            return steps - daySteps;
                        else if (generalPresentation == TimeScalePresentation.HOURLY) return steps - hourSteps;


            }

            return numberOfDaysSteps;
        }


        /// <summary>
        /// Offset, in ticks from start, of the first tick boundary at or after the first date to
        /// draw; 0 means that date is already on a boundary. When the left border is more than half
        /// a canvas width past the left edge, the search starts from the date at x = -Width/2, so
        /// ticks far off to the left are not walked.
        /// </summary>
        private long calculateOffsetDays(DateTime start, int steps, int generalPresentation)
        {
            DateTime firstDisplayedDate = start;
            if (LeftBorder.BorderPx < -timeScaleCanvas.Width / 2)
                firstDisplayedDate = quickCalculateDateTime(-timeScaleCanvas.Width / 2);

            bool zeroMinute = firstDisplayedDate.Minute == 0 && firstDisplayedDate.Second == 0;
            bool zeroHour = zeroMinute && firstDisplayedDate.Hour == 0;
            bool zeroDay = firstDisplayedDate.Day == 1 && zeroHour;
            bool firstMonth = firstDisplayedDate.Month == 1 && zeroDay;
            // Month boundaries fall on months 1, 1 + steps, and so on. Years, days and hours are
            // aligned when their number is a multiple of steps.
            int monthSteps = (firstDisplayedDate.Month - 1) % steps;
            bool zeroMonthSteps = monthSteps == 0;
            int yearSteps = firstDisplayedDate.Year % steps;
            int daySteps = firstDisplayedDate.Day % steps;
            int hourSteps = firstDisplayedDate.Hour % steps;
            bool zeroYearSteps = yearSteps == 0;
            bool zeroDaySteps = daySteps == 0;
            bool zeroHourSteps = hourSteps == 0;

            DateTime dt = firstDisplayedDate;
            int month = firstDisplayedDate.Month;
            int year = firstDisplayedDate.Year;
            int day = firstDisplayedDate.Day;
            int hour = firstDisplayedDate.Hour;
            int minute = firstDisplayedDate.Minute;
            int second = firstDisplayedDate.Second;

            if (generalPresentation == TimeScalePresentation.MONTHLY)
            {
                hour = 00;
                day = 1;
                // Returns 0 for the first of an aligned month at midnight, or for 1 January at
                // midnight. Otherwise it jumps to the next aligned month: with steps 3 and 15 Feb,
                // monthSteps is 1, so the result is 1 April.
                if (!((!zeroMonthSteps || !zeroDay) && !firstMonth)) return 0;
                increaseMonth(steps - monthSteps, ref month, ref year);

            }
            else
                if (generalPresentation == TimeScalePresentation.YEARLY)
                {
                    hour = 00;
                    day = 1;
                    month = 1;
                    if (firstMonth && zeroYearSteps) return 0;
                    // Example with steps 10: any date in 2013 gives 1 January 2020.
                    year = firstDisplayedDate.Year + steps - yearSteps;
                }
                else
                    if (generalPresentation == TimeScalePresentation.DAILYEXTRA)
                    {
                        hour = 00;
                        if (zeroHour && zeroDaySteps) return 0;
                        // Example with steps 5 on the 12th at 08:00: the next boundary is the 15th
                        // at midnight.
                        increaseDay(steps - daySteps, ref day, ref month, ref year);
                    }
                    else
                        if (generalPresentation == TimeScalePresentation.HOURLY)
                        {
                            if (zeroMinute && zeroHourSteps) return 0;
                            // Example with steps 6 at 14:30: the next boundary is 18:00 on the
                            // same day.
                            increaseHour(steps - hourSteps, ref hour, ref day, ref month, ref year);
                        }

            // Minutes and seconds are always zero at a boundary.
            dt = new DateTime(year, month, day, hour, 00, 00);


            return dt.Subtract(start).Ticks;
        }
        /// <summary>
        /// Handles at most one year of overflow, which is enough for increments of up to 12.
        /// </summary>
        private void increaseMonth(int increment, ref int month, ref int year)
        {
            month = month + increment;
            if (month > 12)
            {
                month = month - 12;
                year = year + 1;
            }
        }
        /// <summary>
        /// Carries into at most one following month.
        /// </summary>
        private void increaseDay(int increment, ref int day, ref int month, ref int year)
        {
            day = day + increment;
            if (day > DateTime.DaysInMonth(year, month))
            {
                day = day - DateTime.DaysInMonth(year, month);
                increaseMonth(1, ref month, ref year);
            }
        }
        /// <summary>
        /// Carries into at most one following day.
        /// </summary>
        private void increaseHour(int increment, ref int hour, ref int day, ref int month, ref int year)
        {
            hour = hour + increment;
            if (hour > 23)
            {
                hour = hour - 24;
                increaseDay(1, ref day, ref month, ref year);
            }
        }
        /// <summary>
        /// Walks the tick offsets from daysOffset to totalDays in steps from calculateDaySteps,
        /// drawing each date that is not yet tagged and not past end. Offsets count hours when
        /// generalPresentation is HOURLY and days otherwise. The walk stops once a tick lies more
        /// than half a canvas past the right edge.
        /// </summary>
        private void drawTags(DateTime start, DateTime end, double daysOffset, int totalDays, int steps,
            float daySteps, int generalPresentation, Pen pen, PaintEventArgs e, TimeScalePresenationType presentation, bool smallTags)
        {
            int newPos = 0;
            int day = 0;
            int dayStep = 0;
            TimeSpan timespan;
            // The step is recomputed from the current offset, so month and year steps follow the
            // real lengths of the months and years crossed.
            for (double days = daysOffset; days <= totalDays; days += calculateDaySteps(days, steps, generalPresentation))
            {
                #region Calculating Day

                if (generalPresentation == TimeScalePresentation.HOURLY)
                    timespan = TimeSpan.FromHours(days);
                else
                    timespan = TimeSpan.FromDays(days);

                DateTime tempDate = start.Add(timespan);
                day = tempDate.Day;
                #endregion


                // Dates that already have a tick in this paint, or that lie past end, are skipped
                // but still advance the walk.
                if (!checkTag(tempDate) && tempDate <= end)
                {
                    if (generalPresentation == TimeScalePresentation.YEARLY)
                        drawTag(tempDate, start, pen, e, daySteps,
                            TimeScalePresentation.Format2Lines(tempDate, generalPresentation, smallTags), presentation,smallTags);
                    else
                        if (generalPresentation == TimeScalePresentation.MONTHLY)
                        {
                            // In the large pass, 1 January is drawn label-only and recorded as a
                            // second-line boundary. In the small pass it gets no tick at all.
                            if (tempDate.Month == 1 && tempDate.Day == 1)
                            {
                                if (smallTags == false)
                                {
                                    newPos = drawBorderLargeTag(tempDate, start, e, daySteps,
                                        TimeScalePresentation.Format2Lines(tempDate, generalPresentation, smallTags), presentation);
                                    add2ndLineBorder(tempDate, newPos);
                                }
                            }
                            else
                                newPos = drawTag(tempDate, start, pen, e, daySteps,
                                        TimeScalePresentation.Format2Lines(tempDate, generalPresentation, smallTags), presentation, smallTags);
                        }
                        else
                            if (generalPresentation == TimeScalePresentation.DAILYEXTRA)
                            {
                                // The 1st of a month is skipped here because draw2ndLineLabels
                                // draws month starts through drawMonthLargeTags. Other days are
                                // pushed forward to the next day number divisible by steps; for
                                // example, day 13 with steps 5 becomes day 15.
                                if (tempDate.Day != 1)
                                {
                                    dayStep = day % steps;
                                    if (dayStep != 0)
                                    {
                                        try
                                        {
                                            tempDate = tempDate.AddDays(steps - dayStep);
                                        }
                                        catch (ArgumentException) { }
                                    }
                                    newPos = drawTag(tempDate, start, pen, e, daySteps,
                                        TimeScalePresentation.Format2Lines(tempDate, generalPresentation, smallTags), presentation, smallTags);
                                }
                            }
                            else
                                if (generalPresentation == TimeScalePresentation.HOURLY)
                                {
                                    // Hour ticks are drawn only as small ticks.
                                    if (smallTags)
                                        newPos = drawTag(tempDate, start, pen, e, daySteps,
                                            TimeScalePresentation.Format2Lines(tempDate, generalPresentation, smallTags), presentation, smallTags);
                                }
                }

                // newPos keeps the x of the last tick drawn, so a skipped date does not reset this
                // stop test.
                if (newPos > timeScaleCanvas.Width + timeScaleCanvas.Width / 2) return;
            }
        }
        /// <summary>
        /// Draws the large ticks, then the small ticks if there are any, then the second line.
        /// Small ticks exist only when the extra width is more than half the minimum unit width and
        /// the scale is in years (YEARLY), months (MONTHLY) or days (DAILYEXTRA). In the hour pass
        /// of the small ticks, offsets and limits are in hours, not days.
        /// </summary>
        private void dailyPaint(DateTime start, DateTime end, Pen pen, PaintEventArgs e, float daySteps)
        {
            // There is nothing to draw when the interval lies entirely left of the canvas.
            if (RightBorder.BorderPx < 0) return;
            // totalDays counts whole days. totalHours is rounded and is used as the limit of the
            // hourly small pass.
            int totalDays = end.Subtract(start).Days;
            int totalHours = (int)Math.Round(end.Subtract(start).TotalHours, MidpointRounding.AwayFromZero);
            int steps = 0;
            double daysoffset = 0;


            int generalPresentation = 0;
            TimeScalePresentation.GetGeneralPresetnationAndSteps(presentaion, out steps, out generalPresentation);
            TimeScalePresenationType smallTagPresentation = TimeScalePresentation.SmallTagPresentation[presentaion];
            // Example with a 40 px minimum unit width: extraUnit 25 leaves room for small ticks,
            // while 20 does not.
            bool roomForSmallTags = extraUnit > TimeScalePresentation.MinUnitWidth(presentaion) / 2;
            bool noSmallTags = false;

            if (roomForSmallTags)
                switch (generalPresentation)
                {
                    case TimeScalePresentation.YEARLY: noSmallTags = false; break;
                    case TimeScalePresentation.MONTHLY: noSmallTags = false; break;
                    case TimeScalePresentation.DAILYEXTRA: noSmallTags = false; break;
                    default: noSmallTags = true; break;
                }
            else noSmallTags = true;

            smallTagsExist = !noSmallTags;


            // The large pass runs first, so its dates are already in largeTags and the small pass
            // skips them through checkTag.
            daysoffset = TimeSpan.FromTicks(calculateOffsetDays(start, steps, generalPresentation)).TotalDays;
            drawTags(start, end, daysoffset, totalDays, steps, daySteps, generalPresentation, pen, e, presentaion, false);

            int smallSteps, smallGeneralPresentation;
            double smalldaysoffset;
            if (smallTagsExist)
            {
                TimeScalePresentation.GetGeneralPresetnationAndSteps(smallTagPresentation, out smallSteps, out smallGeneralPresentation);

                if (smallGeneralPresentation == TimeScalePresentation.HOURLY)
                {
                    smalldaysoffset = TimeSpan.FromTicks(calculateOffsetDays(start, smallSteps, smallGeneralPresentation)).TotalHours;
                    drawTags(start, end, smalldaysoffset, totalHours, smallSteps, TimeScalePresentation.NumberOfDays[smallTagPresentation], smallGeneralPresentation, pen, e, smallTagPresentation, true);
                }
                else
                {
                    smalldaysoffset = TimeSpan.FromTicks(calculateOffsetDays(start, smallSteps, smallGeneralPresentation)).TotalDays;
                    drawTags(start, end, smalldaysoffset, totalDays, smallSteps, TimeScalePresentation.NumberOfDays[smallTagPresentation], smallGeneralPresentation, pen, e, smallTagPresentation, true);

                }
            }


            // The second line is drawn last because it uses the boundaries recorded by the passes
            // above.
            draw2ndLineLabels(e, pen, steps, generalPresentation, presentaion);
        }


        /*function that draws the large tags*/
        private void drawMonthLargeTags(PaintEventArgs e, int daySteps, TimeScalePresenationType presentation)
        {
            // Draws a label-only large tag for the 1st of each month between the border dates,
            // both ends included, and records each one as a second-line boundary. Every month of
            // every year in the span is visited.
            int newPos;
            for (int year = LeftBorder.BorderVal.Year; year <= RightBorder.BorderVal.Year; year++)
            {
                for (int month = 1; month <= 12; month++)
                {
                    DateTime tempDate = new DateTime(year, month, 1);
                    if (tempDate >= LeftBorder.BorderVal && tempDate <= RightBorder.BorderVal)
                    {
                        newPos = drawBorderLargeTag(tempDate, LeftBorder.BorderVal, e, daySteps, timeScaleCanvas.DayFormat, presentation);
                        add2ndLineBorder(tempDate, newPos);
                    }
                }
            }
        }
        /// <summary>
        /// A date that is already recorded keeps its first position; the duplicate add is caught
        /// and ignored.
        /// </summary>
        private void add2ndLineBorder(DateTime value, int position)
        {
            if (_2ndLineBorders == null) _2ndLineBorders = new Dictionary<DateTime, int>();
            try
            {
                _2ndLineBorders.Add(value, position);
            }
            catch (ArgumentException) { }
        }
        /// <summary>
        /// Whether a boundary was recorded for the date in this paint.
        /// </summary>
        private bool _2ndLineValueExists(DateTime value)
        {
            if (_2ndLineBorders == null) return false; else
                foreach (DateTime dt in _2ndLineBorders.Keys) if (dt.Equals(value)) return true;
            return false;

        }
        /// <summary>
        /// Next second-line boundary, which is the next year for months (MONTHLY) or the next month
        /// for days (DAILYEXTRA). Other values return the 1st of the same month.
        /// </summary>
        private DateTime next2ndLineValue(DateTime value, int generalPresentation)
        {
            // Month and year are adjusted separately before building the date, so day and time
            // always reset to the 1st at midnight.
            int month = value.Month;
            int year = value.Year;
            switch (generalPresentation)
            {
                case TimeScalePresentation.MONTHLY: year++; break;
                case TimeScalePresentation.DAILYEXTRA: month++; if (month > 12) { month = 1; year++; } break;
            }
            return new DateTime(year, month, 1);
        }
        /// <summary>
        /// Previous second-line boundary: the year before for MONTHLY, the month before for
        /// DAILYEXTRA, and the 1st of the same month otherwise.
        /// </summary>
        private DateTime prev2ndLineValue(DateTime value, int generalPresentation)
        {
            int month = value.Month;
            int year = value.Year;
            switch (generalPresentation)
            {
                case TimeScalePresentation.MONTHLY: year--; break;
                case TimeScalePresentation.DAILYEXTRA: month--; if (month < 1) { month = 12; year--; } break;
            }
            return new DateTime(year, month, 1);
        }
        public bool IsFirstInterval()
        {
            if (getPrevInterval() == null) return true;
            else return false;
        }
        public bool IsLastInterval()
        {
            if (getNextInterval() == null) return true;
            return false;
        }
        /// <summary>
        /// Only this side is tested, so an interval lying wholly left of the canvas still counts as
        /// having a visible right border.
        /// </summary>
        public bool IsRightBorderVisible()
        {
            if (RightBorder.BorderPx > timeScaleCanvas.Width) return false;
            else return true;
        }
        /// <summary>
        /// Only this side is tested, so an interval lying wholly right of the canvas still counts
        /// as having a visible left border.
        /// </summary>
        public bool IsLeftBorderVisible()
        {
            if (LeftBorder.BorderPx < 0) return false;
            else return true;
        }
        public bool IsOnlyInterval()
        {
            if (IsFirstInterval() && IsLastInterval()) return true;
            else return false;
        }
        /// <summary>
        /// True only for an interval with neighbours on both sides.
        /// </summary>
        public bool IsMiddleInterval()
        {
            if (!IsFirstInterval() && !IsLastInterval()) return true;
            else return false;
        }
        private DateTime previous2ndLineValue(DateTime value, int generalPresentation)
        {
            int month = value.Month;
            int year = value.Year;
            switch (generalPresentation)
            {
                case TimeScalePresentation.MONTHLY: year--; break;
                case TimeScalePresentation.DAILYEXTRA: month--; if (month < 1) { month = 12; year--; } break;
            }
            return new DateTime(year, month, 1);
        }
        /// <summary>
        /// Builds a composite format from the given pattern; for example, yyyy turns the date into
        /// {0:yyyy} output.
        /// </summary>
        private string getFormat(string format, DateTime point)
        {
            return string.Format("{0:" + format + "}", point);
        }
        /// <summary>
        /// Draws the second band as a lightened rectangle across the interval. For month or day
        /// scales it then draws a vertical line at each on-canvas boundary in _2ndLineBorders, plus
        /// a label for the period that boundary opens, centred between it and the next boundary or
        /// the visible right edge when the label fits. The first entry enumerated also labels the
        /// period before it, and with no boundaries one label for the visible left date covers the
        /// visible span.
        /// </summary>
        private void draw2ndLineLabels(PaintEventArgs e, Pen pen, int steps, int genericPresentation, TimeScalePresenationType presentation)
        {
            pen.Color = Color.Gray;
            this.draw2ndLine(pen, e, LeftBorder.BorderPx, timeScaleCanvas.ThirdHLineY, this.Width, timeScaleCanvas.SecondHLineY - timeScaleCanvas.ThirdHLineY);
            pen.Color = timeScaleCanvas.Frame.TagColor;
            if (genericPresentation != TimeScalePresentation.MONTHLY && genericPresentation != TimeScalePresentation.DAILYEXTRA) return;
            // For day scales the month starts are drawn and recorded here, so _2ndLineBorders
            // holds them before the loop runs.
            if (genericPresentation == TimeScalePresentation.DAILYEXTRA)
                drawMonthLargeTags(e, steps, presentation);

            bool first = true;
            // Labels sit 13 px above the second horizontal line.
            int labelY = timeScaleCanvas.SecondHLineY - 13;
            float posXPrev = 0, posX = 0, posXNext = 0, width;
            string dateOnString = "";
            bool left = false;
            bool right = false;
            bool both = false;
            bool draw = true;
            if (_2ndLineBorders != null && _2ndLineBorders.Count != 0)
            {
                foreach (DateTime dt in _2ndLineBorders.Keys)
                {
                    #region init
                    draw = true;
                    right = false;
                    left = false;
                    both = false;
                    #endregion

                    posX = _2ndLineBorders[dt];

                    // left means this boundary is on the canvas and has its line drawn.
                    if (posX >= 0 && posX <= timeScaleCanvas.Width)
                    {
                        left = true;
                        drawLineBorder(pen, e, posX);
                    }

                    // First entry on the canvas: the previous period's label goes between the left
                    // border, or x 0 when that border is off the canvas, and this boundary. When
                    // it is too wide, it ends 4 px left of the boundary.
                    if (first && left)
                    {
                        posXPrev = LeftBorder.BorderPx;
                        if (posXPrev >= 0 && posXPrev <= timeScaleCanvas.Width) both = true;

                        if (!both) posXPrev = 0;

                        dateOnString = getFormat(TimeScalePresentation._2ndLineFormat(genericPresentation), prev2ndLineValue(dt, genericPresentation));
                        width = e.Graphics.MeasureString(dateOnString, timeScaleCanvas.Frame.LargeTagFont).Width;

                        // Example: with the boundary at 300, the left border at 100 and a label 50
                        // px wide, the label starts at (300 + 100)/2 - 25 = 175.
                        if (width > posX - posXPrev) posXNext = posX - 4 - width;
                        else posXNext = (posX + posXPrev) / 2 - width / 2;
                        drawLineLabel(dateOnString, e, posXNext, labelY);

                    }
                    else if (first && !left)
                    {
                        // First entry off the canvas: the previous period is taken to reach the
                        // canvas width, and its label is drawn only when the boundary lies right
                        // of the canvas.
                        int width2 = 0;
                        int posXPrev2 = 0;
                        width2 = timeScaleCanvas.Width;
                        posXPrev2 = LeftBorder.BorderPx;
                        if (posXPrev2 >= 0 && posXPrev2 <= timeScaleCanvas.Width) both = true;
                        if (!both) posXPrev2 = 0;

                        dateOnString = getFormat(TimeScalePresentation._2ndLineFormat(genericPresentation), prev2ndLineValue(dt, genericPresentation));
                        width = e.Graphics.MeasureString(dateOnString, timeScaleCanvas.Frame.LargeTagFont).Width;
                        if (width > width2 - posXPrev2) posXNext = width2 - 4 - width;
                        else posXNext = (width2 + posXPrev2) / 2 - width / 2;
                        if (posX > timeScaleCanvas.Width) drawLineLabel(dateOnString, e, posXNext, labelY);
                    }



                    //now i draw the nextDate on the xScale
                    if (_2ndLineValueExists(next2ndLineValue(dt, genericPresentation)))
                    {
                        // right means the next boundary is also recorded and lies left of the
                        // canvas's right edge.
                        posXNext = _2ndLineBorders[next2ndLineValue(dt, genericPresentation)];
                        if (posXNext < timeScaleCanvas.Width) right = true;
                    }
                    else
                    {
                        // Without a recorded next boundary, the period ends at the right border or
                        // just past the canvas edge.
                        if (RightBorder.BorderPx < timeScaleCanvas.Width) posXNext = RightBorder.BorderPx + 1;
                        else posXNext = timeScaleCanvas.Width + 1;
                        right = false;
                    }

                    dateOnString = getFormat(TimeScalePresentation._2ndLineFormat(genericPresentation), dt);

                    width = e.Graphics.MeasureString(dateOnString, timeScaleCanvas.Frame.LargeTagFont).Width;
                    // Both ends are on the canvas, so the label is centred between them.
                    if (left && right) posXPrev = (posXNext + posX) / 2 - width / 2;

                    else if (left && !right)
                    {
                        // Only the start is on the canvas: the end is clamped to the canvas or the
                        // right border, and a label that is too wide starts 4 px right of the
                        // boundary.
                        if (RightBorder.BorderPx > timeScaleCanvas.Width) posXNext = timeScaleCanvas.Width;
                        else posXNext = RightBorder.BorderPx;
                        if (width > posXNext - posX) posXPrev = posX + 4;
                        else posXPrev = (posXNext + posX) / 2 - width / 2;
                    }
                    else if (right && !left)
                    {
                        // Only the end is on the canvas: the label is centred between x 0 and the
                        // end, or ends 4 px before the end when it is too wide.
                        if (width > posXNext) posXPrev = posXNext - 4 - width;
                        else posXPrev = posXNext / 2 - width / 2;
                    }
                    else if (!right && !left)
                    {
                        // Neither end is on the canvas: a label is drawn only when the period
                        // spans the whole visible part, taking x 0 as its start; otherwise nothing
                        // is drawn.
                        if ((posXNext > timeScaleCanvas.Width && posX < 0) || (posXNext > RightBorder.BorderPx && posX < 0))
                        {
                            posX = 0;
                            if (RightBorder.BorderPx < timeScaleCanvas.Width) posXNext = RightBorder.BorderPx;
                            else posXNext = timeScaleCanvas.Width;
                            if (width > posXNext) posXPrev = posXNext - 4 - width;
                            else posXPrev = posXNext / 2 - width / 2;
                        }
                        else draw = false;
                    }
                    if (draw) this.drawLineLabel(dateOnString, e, posXPrev, labelY);
                    if (first) first = false;
                }
            }
            else
            {
                // No boundaries: a single label for the visible left date, centred over the
                // visible span, or placed 4 px from its left when too wide.
                dateOnString = getFormat(TimeScalePresentation._2ndLineFormat(genericPresentation), VisibleLeftBorder.BorderVal);
                width = e.Graphics.MeasureString(dateOnString, timeScaleCanvas.Frame.LargeTagFont).Width;
                if (LeftBorder.BorderPx > 0) posX = LeftBorder.BorderPx;
                else posX = 0;
                if (RightBorder.BorderPx < timeScaleCanvas.Width) posXNext = RightBorder.BorderPx;
                else posXNext = timeScaleCanvas.Width;
                if (posXNext - posX <= width) posXPrev = posX + 4;
                else posXPrev = (posXNext + posX) / 2 - width / 2;


                drawLineLabel(dateOnString, e, posXPrev, labelY);
            }
        }



        #region drawing lines etc
        /// <summary>
        /// Tick line rising tagHeight pixels from y.
        /// </summary>
        private void drawTag(Pen pen, int tagHeight, PaintEventArgs e, float x, int y)
        {
            e.Graphics.DrawLine(pen, x, y, x, y - tagHeight);
        }
        /// <summary>
        /// Adds inAmount × 255 to each colour channel, capped at 255, and keeps alpha. For example,
        /// red 200 with 0.10 gives 225.
        /// </summary>
        private Color Lighten(Color inColor, double inAmount)
        {
            return Color.FromArgb(
              inColor.A, (int)Math.Min(255, inColor.R + 255 * inAmount),
              (int)Math.Min(255, inColor.G + 255 * inAmount), (int)Math.Min(255, inColor.B + 255 * inAmount));
        }
        /// <summary>
        /// Lightened band for the second line; the outline is drawn before the fill.
        /// </summary>
        private void draw2ndLine(Pen pen, PaintEventArgs e, int x, int y, int width, int height)
        {
            Brush brush = new SolidBrush(Lighten(BackColor, .10));
            Rectangle rect = new Rectangle(x, y, width, height);
            e.Graphics.DrawRectangle(pen, rect);
            e.Graphics.FillRectangle(brush, rect);
            brush.Dispose();
        }

        /// <summary>
        /// Second-line labels use the large font and colour, shifted 2 px left and 1 px up.
        /// </summary>
        private void drawLineLabel(string text, PaintEventArgs e, float x, int y)
        {
            Brush b = new SolidBrush(timeScaleCanvas.Frame.LargeLabelColor);
            e.Graphics.DrawString(text, timeScaleCanvas.Frame.LargeTagFont, b, x - 2, y - 1);
            b.Dispose();
        }
        /// <summary>
        /// Draws a tick label next to x according to the canvas's label position setting. LEFT puts
        /// it 4 px right of x at twice the tick height above the bottom, RIGHT puts it 1 px right
        /// of x on the label row, and CENTER centres it on x. Large labels of day scales use the
        /// small font, and the large label row moves up when small ticks exist.
        /// </summary>
        private void drawLabel(PaintEventArgs e, float x, int y, string labelText, bool smallLabel)
        {
            Brush brush;
            TimeScaleLabelPosition labelPosition;
            int tagHeight;
            float labelY;
            Font font;
            SizeF fSize = new SizeF();
            if (smallLabel)
            {
                labelPosition = timeScaleCanvas.SmallLabelPosition;
                brush = new SolidBrush(timeScaleCanvas.Frame.SmallLabelColor);
                font = timeScaleCanvas.Frame.SmallTagFont;
                tagHeight = timeScaleCanvas.Frame.SmallNonLabelTagHeight;
                // Small labels sit one small-font height above the bottom of the canvas.
                labelY = timeScaleCanvas.Height - timeScaleCanvas.SmallTagFontHeight;

            }
            else
            {

                labelPosition = timeScaleCanvas.LabelPosition;
                brush = new SolidBrush(timeScaleCanvas.Frame.LargeLabelColor);
                font = timeScaleCanvas.Frame.LargeTagFont;
                tagHeight = timeScaleCanvas.Frame.SecondLevelLargeTagHeight;
                if (TimeScalePresentation.GenericPresentation(presentaion) == TimeScalePresentation.DAILYEXTRA)
                    font = timeScaleCanvas.Frame.SmallTagFont;
                if (!smallTagsExist)
                    labelY = timeScaleCanvas.Height - (timeScaleCanvas.Frame.LargeTagHeight + 2);
                else
                    labelY = timeScaleCanvas.Height - (timeScaleCanvas.Frame.SecondLevelLargeTagHeight + 4);
            }

            fSize = e.Graphics.MeasureString(labelText, font);
            float labelWidth = fSize.Width;
            float labelHeight = fSize.Height;

            switch (labelPosition)
            {
                case TimeScaleLabelPosition.LEFT: e.Graphics.DrawString(labelText, font, brush, x + 4, timeScaleCanvas.Height - tagHeight * 2); break;
                case TimeScaleLabelPosition.RIGHT: e.Graphics.DrawString(labelText, font, brush, x + 1, labelY); break;
                case TimeScaleLabelPosition.CENTER: e.Graphics.DrawString(labelText, font, brush, x - labelWidth / 2, labelY); break;
            }
            brush.Dispose();
        }

        /// <summary>
        /// Draws a tick and, unless suppressed, its label. labelTooWide is set when the label is
        /// wider than the unit plus 5 px (large) or half a unit (small). Day labels then get one
        /// more try in the DAILY format before suppression. Small labels are also suppressed when
        /// the small scale shares the large one's generic kind, or when units are at least 4 small
        /// units wide and under 13 px each.
        /// </summary>
        private void drawTagLabel(Pen pen, int tagHeight, PaintEventArgs e, float x, int y, string labelText, bool smallLabel, DateTime point)
        {
            float width;
            if (smallLabel) width = e.Graphics.MeasureString(labelText, timeScaleCanvas.Frame.SmallTagFont).Width;
            else width = e.Graphics.MeasureString(labelText, timeScaleCanvas.Frame.LargeTagFont).Width;

            float minWidth = TimeScalePresentation.MinUnitWidth(presentaion);
            float realUnitWidth = minWidth + extraUnit;
            float realSmallTagsUnitWidth = TimeScalePresentation.MinSmallTagUnitWidth(presentaion,realUnitWidth);
            TimeScalePresenationType smallTagPresenation = TimeScalePresentation.SmallTagPresentation[presentaion];
            bool labelTooWide = false;
            // && binds tighter than ||, so the test is (large and wider than unit + 5) or (small
            // and wider than half a unit). Example with a 60 px unit: a 66 px large label is too
            // wide, and so is a 31 px small one.
            if (!smallLabel && width > realUnitWidth + 5 || smallLabel && width > realUnitWidth / 2)
            {
                labelTooWide = true;
            }

            if (labelTooWide)
                if (!smallLabel && TimeScalePresentation.GenericPresentation(presentaion) == TimeScalePresentation.DAILYEXTRA ||
                    smallLabel && TimeScalePresentation.GenericPresentation(TimeScalePresentation.SmallTagPresentation[presentaion]) == TimeScalePresentation.DAILYEXTRA)
                {
                    // Second try with the shorter DAILY format, measured again with the small
                    // font.
                    labelText = TimeScalePresentation.Format2Lines(point, TimeScalePresentation.DAILY, smallLabel);

                    width = e.Graphics.MeasureString(labelText, timeScaleCanvas.Frame.SmallTagFont).Width;
                    labelTooWide = false;
                    if (!smallLabel && width > realUnitWidth + 5 || smallLabel && width > realUnitWidth / 2)
                    {
                        labelTooWide = true;
                    }
                }






            bool smallTagGenPresIsThere = (TimeScalePresentation.GenericPresentation(smallTagPresenation) ==
                TimeScalePresentation.GenericPresentation(presentaion));
            bool smallTagSecondCase = realUnitWidth >= 4 * realSmallTagsUnitWidth && realSmallTagsUnitWidth < 13;
            // On the 5-day and 2-day scales, a tick on the 30th never gets a label.
            bool specialCase = (presentaion == TimeScalePresenationType._5Days ||
                presentaion == TimeScalePresenationType._2Days) && point.Day == 30;

            suppressTagLabel = (smallLabel && (smallTagGenPresIsThere || smallTagSecondCase)
                || specialCase ) || labelTooWide;

            // Large ticks are drawn 1 px wide and small ones 0.5 px.
            if (!smallLabel)
                pen.Width = 1;
            else
                pen.Width = 0.5F;
            // Unlabelled small ticks stay short, while labelled ones use the taller small tag
            // height.
            if (smallLabel && suppressTagLabel)
                tagHeight = timeScaleCanvas.Frame.SmallNonLabelTagHeight;
            if (smallLabel && !suppressTagLabel)
                tagHeight = timeScaleCanvas.Frame.SmallTagHeight;

            // Small ticks on the 30th are skipped unless the small scale is hourly. Their recorded
            // entry is removed, so calculateDateTime and isDrawable do not see a tick that was
            // never drawn.
            bool skipTickOn30th = smallLabel && point.Day == 30 && !(TimeScalePresentation.GenericPresentation(smallTagPresenation) == TimeScalePresentation.HOURLY);

            if (!skipTickOn30th)
            {
                drawTag(pen, tagHeight, e, x, y);
                if(!suppressTagLabel)
                    drawLabel(e, x, y, labelText, smallLabel);
            }
            else
            {
                if (smallLabel)
                {
                    if (smallTags != null) smallTags.Remove(point);
                }
                else
                {
                    if (largeTags != null) largeTags.Remove(point);
                }
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
