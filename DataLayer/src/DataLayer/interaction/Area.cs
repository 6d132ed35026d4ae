using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using VisTool;

namespace DataLayer.interaction
{
    /// <summary>
    /// A class that handles the colors using gradiant band technique
    /// </summary>
    public class Area : ContainedShape
    {
        #region Public Members

        /// <summary>
        /// Creates an area for the given instance
        /// </summary>
        public Area(ControlInstance Instance)
        {
            // Each area remembers how many instances its bundle holds and its own position in that
            // bundle; both are read from the instance when the area is built.
            numberOfPoints = Instance.Bundle.Instances.Count;
            startPointIndex = Instance.Index;
        }

        private List<double> axisStartPoint;

        /// <summary>
        /// Gets/Sets the start point of the horizon axis
        /// </summary>
        public List<double> AxisStartPoint
        {
            get { return axisStartPoint; }
            set { axisStartPoint = value; }
        }

        private List<double> axisEndPoint;

        /// <summary>
        /// Gets/Sets the end point of the horizon axis
        /// </summary>
        public List<double> AxisEndPoint
        {
            get { return axisEndPoint; }
            set { axisEndPoint = value; }
        }

        private int startPointIndex;

        /// <summary>
        /// Gets/Sets the index of the start point from the original point bundle
        /// </summary>
        public int StartPointIndex
        {
            get { return startPointIndex; }
            set { startPointIndex = value; }
        }

        private bool horizonGraph = false;

        /// <summary>
        /// Gets/Sets whether the line paints the filled curve over the axis
        /// </summary>
        public bool HorizonGraph
        {
            get { return horizonGraph; }
            set { horizonGraph = value; }
        }

        /// <summary>
        /// The dictionary contains pair of instances with their fisrt instance start point
        /// custom object was created for the first instance befor the usual Points property
        /// returns the first instance start point which is true for normal area only
        /// </summary>

        public Dictionary<ControlInstance, PointF> FirstInstanceStartPoints = new Dictionary<ControlInstance, PointF>();

        private Region firstInstanceRegion;
        /// <summary>
        /// Gets/sets the first instance region clip
        /// </summary>
        public Region FirstInstanceRegion
        {
            get { return firstInstanceRegion; }
            set { firstInstanceRegion = value; }
        }

        /// <summary>
        /// Gets the region 
        /// </summary>
        public Region Region
        {

            get
            {
                // Only the first instance of the bundle stores the clip region; every other area
                // reads it from the first line so that all segments share one band clip.
                if (FirstInstance) return firstInstanceRegion;
                else return FirstLine.FirstInstanceRegion;
            }
        }

        private float firstInstanceHeight;

        /// <summary>
        /// Gets/sets the first instance band height
        /// </summary>
        public float FirstInstanceHeight
        {
            get { return firstInstanceHeight; }
            set { firstInstanceHeight = value; }
        }

        /// <summary>
        /// Gets the band height 
        /// </summary>
        public float RegionHeight
        {

            get
            {
                // The band height is also kept on the first instance alone, so every segment
                // shifts its bands by the same amount.
                if (FirstInstance) return firstInstanceHeight;
                else return FirstLine.FirstInstanceHeight;
            }

        }

        private PointF[] points;
        /// <summary>
        /// Gets/sets the graph points
        /// </summary>
        public PointF[] Points
        {

            get
            {
                // The first line's array is shared and is rebuilt there once a start point has been
                // registered.
                points = FirstLine.FirstInstancePoints;
                return points;
            }
            set
            {
                //Update the points once a new point is added
                points = value;
                // Writing the points also overwrites the first line's array, so every area in the
                // bundle sees the new set.
                FirstLine.FirstInstancePoints = value;
            }
        }




        /// <summary>
        /// Points specified in the array is the first instance start points because the callers are reversed and the first instance is the last one to be called
        /// </summary>
        public bool RecalculatePoints;


        /// <summary>
        /// first instance points, required to be be public
        /// </summary>
        public PointF[] FirstInstancePoints
        {
            get
            {
                // The array holds one point per instance, in bundle order. Each point is read from
                // that instance's Area, so every shape in the bundle must be an Area or the cast
                // throws.
                if (RecalculatePoints || points == null)
                {
                    RecalculatePoints = false;
                    points = new PointF[Instance.Bundle.Instances.Count];
                    for (int i = 0; i < Instance.Bundle.Instances.Count; i++)
                    {

                        points[i] = ((Area)Instance.Bundle.Instances[i].Shape).Point;

                    }
                }
                return points;
            }
            set
            { points = value; }
        }

        private Area firstLine = null;

        /// <summary>
        /// Get the beginning of the area
        /// </summary>
        public Area FirstLine
        {
            get
            {
                // The first instance is its own first line. Other areas resolve the first line
                // once, from instance 0 of the bundle, and cache it.
                if (FirstInstance) return this;
                else
                    if (firstLine != null) return firstLine;
                else
                {
                    ControlInstance firstInstance = Instance.Bundle.Instances[0];
                    firstLine = (Area)firstInstance.Shape;
                    return firstLine;
                }
            }
        }

        public ControlInstance Instance;

        /// <summary>
        /// Returns whether the area is the beginning
        ///  instance index = 0
        /// </summary>
        private bool FirstInstance
        {

            get
            {
                // A null Instance counts as neither first nor last.
                if (Instance != null)
                    if (Instance.Index == 0) return true;
                return false;
            }

        }

        /// <summary>
        /// Returns whether the area is the last instance of the bundle
        /// </summary>
        private bool LastInstance
        {
            get
            {
                // The last instance here is Bundle.Last - 1. The last instance has no following
                // point, so it builds and paints no segment.
                if (Instance != null)
                    if (Instance.Index == Instance.Bundle.Last - 1) return true;
                return false;
            }
        }

        #endregion



        private bool firstPathNegative = false;
        private bool secondPathNegative = false;


        private PointF[] horizonGraphPoints;
        /// <summary>
        /// Gets the updated points for the horizon graph
        /// </summary>
        public PointF[] HorizonGraphPoints
        {
            get
            {
                if (horizonGraphPoints == null)
                {
                    if (FirstInstance)
                        horizonGraphPoints = FirstInstanceHorizonGraphPoints.ToArray();
                    else horizonGraphPoints = FirstLine.HorizonGraphPoints;
                }
                return horizonGraphPoints;
            }
        }

        /// <summary>
        /// Contains the updated points
        /// </summary>
        private List<PointF> FirstInstanceHorizonGraphPoints = new List<PointF>();


        public PointF Point;

        #region Coordinates

        private List<double> startPoint;

        /// <summary>
        /// Gets/Sets start point
        /// </summary>
        public List<double> StartPoint
        {
            get { return startPoint; }
            set
            {
                bool unchanged = true;
                // A null old list or a different count is treated as a change.
                if (startPoint != null && startPoint.Count == value.Count)
                {
                    for (int i = 0; i < startPoint.Count; i++)
                        if (startPoint[i] != value[i])
                        {
                            unchanged = false;
                            break;
                        }
                }
                else unchanged = false;
                if (!unchanged)
                {
                    startPoint = value;
                    // The coordinates are cut to whole numbers before they are stored as a PointF.
                    // For example, (10.7, 3.2) becomes (10, 3).
                    Point = new PointF((int)startPoint[0], (int)startPoint[1]);
                    // Registering the point sets the first line's RecalculatePoints, so the next
                    // read of Points rebuilds the shared array.
                    addPoint(Instance, Point);
                }
            }

        }

        /// <summary>
        /// Gets the end point
        /// </summary>
        private List<double> EndPoint
        {
            get
            {
                // The end of a segment is the start point of the next instance. The last instance
                // has none and returns null.
                if (!LastInstance)
                    return ((Area)Instance.Bundle.Instances[Instance.Index + 1].Shape).StartPoint;
                else return null;
            }
        }
        /// <summary>
        /// 
        /// starting horizon graph algorithm area
        /// 
        /// Part one
        /// The purpose of this section is to graphically decompose the curve line 
        /// into two smaller curves in the event that the start and end points are positioned on opposite 
        /// sides of the axis. It is necessary to divided the line because the original line was not divided,
        /// therefore a new array was crated which contains the updated points required to adequately create 
        /// the decomposed curve. In addition to these efforts, the index of each rach shape is adjusted to 
        /// match the original points.
        /// 
        /// Part Two 
        /// bands algorithm: 
        /// 
        /// Step 1 Identify the lowest negative value and the corresponding height from the axis 
        /// stored in the height variable
        /// 
        /// Step 2 Identify the end point or the width of the area.
        /// width was set to the last point x
        /// </summary>
        private void resetStartIndexes()
        {
            // Every area's start index goes back to its bundle index before decomposition runs.
            // Otherwise the increments from a previous paint would add up.
            foreach (ControlInstance ci in Instance.Bundle.Instances)
            {
                Area current = (Area)ci.Shape;
                current.startPointIndex = ci.Index;
                current.decompoased = false;
                current.horizonGraphPoints = null;
            }
        }
        private void horizonGraphAlgorithm(float y, bool invert, Pen pen, int index)
        {


            resetStartIndexes();

            // The horizon point list starts as a copy of the plain points; split points are
            // inserted into it below.
            FirstInstanceHorizonGraphPoints = Points.ToList<PointF>();


            // The scan for the crossing point runs along the axis height y, starting at x = 0.
            PointF crossing = new PointF(0, y);

            for (int i = 0; i < Instance.Bundle.Instances.Count - 1; i++)
            {
                bool splitRequired = true;
                Area current = (Area)Instance.Bundle.Instances[i].Shape;
                current.Create();
                // No split is needed when both ends lie on the same side of the axis. An end lying
                // exactly on the axis counts for both sides.
                if (current.StartPoint[1] >= y && current.EndPoint[1] >= y || current.StartPoint[1] <= y && current.EndPoint[1] <= y) splitRequired = false;
                if (splitRequired)
                {
                    // The scan moves one pixel to the right until the pen outline of the segment
                    // touches the axis line. If it passes both ends without a hit, the split is
                    // dropped.
                    while (!current.Path.IsOutlineVisible(crossing, pen))
                    {
                        crossing.X++;
                        if (crossing.X > current.StartPoint[0] && crossing.X > current.EndPoint[0])
                        {

                            splitRequired = false;
                            break;
                        }
                    }
                    //Area the halves the area by adding a new point equal to start point of the horizon axis on the zero axis
                    // this will separate the area into two part and color each part independntly 
                    // So, theoritcally, the seperated area will be into two, the top area is curvline, the bottom should be at 
                    // the horizon axis
                    //
                    // END Of PART ONE
                }
                // A crossing found exactly at an end point adds no new point, because that point
                // is already in the list.
                if (splitRequired && (crossing.X == current.StartPoint[0] && crossing.Y == current.StartPoint[1] || crossing.X == current.EndPoint[0] && crossing.Y == current.EndPoint[1]))
                    splitRequired = false;


                if (splitRequired)
                {
                    // The crossing is inserted right after this segment's start. The start index
                    // of every later area then moves up by one, so each index still points at its
                    // own start in the longer list. For example, one split at segment 1 moves
                    // segment 2 from index 2 to 3.
                    current.decompoased = true;
                    //First insert the point to the colorline manupulated pts's area
                    FirstInstanceHorizonGraphPoints.Insert(current.startPointIndex + 1, crossing);

                    // Then Increment the listed indexes of Area objects shapes within the same bundle
                    for (int j = i + 1; j < Instance.Bundle.Instances.Count; j++)
                    {
                        Area next = (Area)Instance.Bundle.Instances[j].Shape;
                        next.startPointIndex++;
                    }
                }
            }
            float maxDistance = 0;
            float maxX = 0;

            //get max height
            for (int i = 0; i < Points.Length; i++)
            {
                // The band height comes from the largest distance of a y from the axis and the
                // width from the largest x, both over the plain points and not the inserted ones.
                if (maxDistance < Math.Abs(Points[i].Y - y)) maxDistance = Math.Abs(Points[i].Y - y);
                if (maxX < Points[i].X) maxX = Points[i].X;
            }
            // Each band covers maxDistance / bands. For example, a largest distance of 150 and 3
            // bands give 50 pixels per band.
            float bandHeight = maxDistance / bands;


            //create the region
            FirstInstanceRegion = new Region(new RectangleF(0, y - bandHeight, maxX, bandHeight));
            FirstInstanceHeight = bandHeight;
        }

        #endregion
        private void addPoint(ControlInstance instance, PointF point)
        {
            // Start points are collected on the first line only, keyed by instance, so each
            // instance owns a single entry that is replaced when it changes.
            if (FirstLine.FirstInstanceStartPoints.ContainsKey(instance))
                FirstLine.FirstInstanceStartPoints[instance] = point;
            else FirstLine.FirstInstanceStartPoints.Add(instance, point);
            FirstLine.RecalculatePoints = true;

        }

        private int bands = 3;
        private PointF[] myPoints = new PointF[2];
        private int numberOfPoints = 0;

        private Color negativeColor = Color.Red;

        /// <summary>
        /// Gets/sets the negative color
        /// </summary>
        public Color NegativeColor
        {

            get { return negativeColor; }
            set { negativeColor = value; }
        }

        Color[] positiveColors;
        Color[] negativeColors;

        private Color positiveColor = Color.Blue;

        /// <summary>
        /// Gets/sets the positive color
        /// </summary>
        public Color PositiveColor
        {

            get { return positiveColor; }
            set { positiveColor = value; }
        }


        /// <summary>
        /// Number of bands required to generate horizon graph
        /// </summary>
        public int Bands
        {
            get { return bands; }
            set { bands = value; }
        }


        private Color ColorDegree(Color Color, float amount)
        {
            // With amount = (i + 1) / bands, the last band keeps the full colour and earlier bands
            // are mixed toward white. For example, with 3 bands the first band adds 255 × 2/3 ≈
            // 170 to each channel, clamped to 255.
            amount = 1f - amount;
            return System.Drawing.Color.FromArgb(Color.A,
                (int)Math.Min(255, Color.R + 255 * amount),
                (int)Math.Min(255, Color.G + 255 * amount),
                (int)Math.Min(255, Color.B + 255 * amount));
        }

        private float tension = 0.5f;

        /// <summary>
        /// The parameter Cardinal Spline Tension
        /// </summary>
        public float Tension
        {
            get { return tension; }
            set { tension = value; }
        }



        /// <summary>
        /// Area create method
        /// </summary>
        public override void Create()
        {
            // Each area draws one cardinal-spline segment, from its own index to the next point.
            // The last instance has none to draw.
            if (!LastInstance)
            {
                Path = new System.Drawing.Drawing2D.GraphicsPath();
                Path.AddCurve(Points, Instance.Index, 1, Tension);
            }
        }


        /// <summary>
        /// This function will rotate the decomposed area
        /// </summary>
        private void rotatePath(float x, float y, GraphicsPath Path)
        {
            // The x argument is used as given, but the y argument is always replaced by the axis
            // height.
            y = (float)AxisStartPoint[1];

            // Declare and instantiate a new transformation matrix. 
            Matrix gradYFlipMatrix = new Matrix(1, 0, 0, 1, 0, 0);

            // Create the flip gradient matrix
            PointF midPoint = new PointF(x, y);
            // A 180° rotation about (x, axis y), followed by the x mirror and its matching
            // translation, leaves only a vertical flip across the axis line.
            gradYFlipMatrix.RotateAt(180, midPoint);
            gradYFlipMatrix.Scale(-1, 1);
            gradYFlipMatrix.Translate(-2 * midPoint.X, 0);

            //Transform The Decomposed path
            Path.Transform(gradYFlipMatrix);

        }

        /// <summary>
        /// This shif needed for each resulted band in the this.fillBands
        /// </summary>
        private void shiftPath(float y, GraphicsPath Path)
        {
            Matrix gradShiftMatrix = new Matrix(1, 0, 0, 1, 0, 0);
            // The shift moves the path down by y pixels. It is applied to a clone so that the
            // original path stays put for later bands.
            gradShiftMatrix.Translate(0, y);
            //Transform The Decomposed path
            Path.Transform(gradShiftMatrix);
        }

        /// <summary>
        /// 
        /// Building Curve - HorizonGraph Version
        /// 
        /// one of the properties that makes the horizontal line graph in VisTool differ from others 
        /// tools, such as tableau, is building what is called the flipped area. It uses the bypass approach
        /// instead of getting stuck with one graph type, you can start from one style and bypass to 
        /// switch to the other. For example, building the changes that a country have over the years
        /// using the bypass approach, would produce two graphs the first one will be colored from red 
        /// to more darker red every time a value is lower than the axis
        /// in this tools it will be called the horizon axis, the red area which just decribled 
        /// will be flipped and shifted to the top from the line. 
        /// Magically the red areawill be covvered with blue color and the flipping will end 
        /// producing two areas, the up one is literallay up whereas the other one is down.
        /// Personally, in some situations, flipping and splitting the graph is a good idea to 
        /// represent a meaning phenomeonon
        /// 
        /// However, in other cases, it will be even more comfortabla and visually appealing to keep 
        /// the same range for colors present in the graph. And this is when the horizon graph is needed.
        /// the horizon graphi core trick is to generate several areas each is smaller than the diveded height
        /// The graph will map the full list of red colors to the first area, Havinf the first area according to its size
        /// it will map the required colors to fill it, the second area will do the same, the third and so forth.
        /// the limitation for using areas is the total height devided by the number of bands
        /// 
        /// </summary>
        private void CreateHorizonGraph()
        {
            if (!LastInstance)
            {
                // Check if decomposition is requireed
                if (!decompoased)
                {
                    Path = new System.Drawing.Drawing2D.GraphicsPath();
                    // A non-split segment is closed with a line along the horizon axis, so that it
                    // can be filled.
                    Path.AddCurve(HorizonGraphPoints, startPointIndex, 1, Tension);
                    // used to close the shape
                    Path.AddLine(HorizonGraphPoints[startPointIndex + 1].X, (float)AxisStartPoint[1],
                        HorizonGraphPoints[startPointIndex].X, (float)AxisEndPoint[1]);
                }
                else
                {
                     Paths = new List<GraphicsPath>();
                    // A split segment is built as two paths, start to crossing and crossing to
                    // end, each closed down to the axis.
                    for (
                        int i = startPointIndex; 
                        i < startPointIndex + 2;
                        i++)
                    {
                        GraphicsPath p = new GraphicsPath();
                        p.AddCurve(HorizonGraphPoints, i, 1, tension);
                        p.AddLine(
                            HorizonGraphPoints[i +1].X, (float)AxisStartPoint[1],
                            HorizonGraphPoints[i].X, (float)AxisEndPoint[1]);
                        Paths.Add(p);
                    }
                }

                
                // The colour arrays are rebuilt on every call, so changes to Bands or to the
                // colours take effect on the next paint.
                positiveColors = new Color[bands];
                for (int i = 0; i < bands; i++) positiveColors[i] = (ColorDegree(positiveColor, (float)(i + 1) / bands));
                negativeColors = new Color[bands];
                for (int i = 0; i < bands; i++) negativeColors[i] = (ColorDegree(negativeColor, (float)(i + 1) / bands));
            }
        }
        private bool decompoased = false;

        private List<GraphicsPath> Paths = new List<GraphicsPath>();

        /// <summary>
        /// 
        /// paintHorizonGraphPath - To get a band, we will use it directly, in this function there 2 objects being painted
        /// first is the region and the other is path. The clone function is used to get each band, if the previous path is not cloned the path wont shift. 
        /// after shifting and reclone the seond path then the path will becomes a parent for the next grapgics path
        /// 
        /// In term of colors, the section of first half negative or positive direvatives the condition for colouring the region to negative or positive
        /// 
        /// </summary>
        /// <param name="e"></param>
        /// <param name="origionalPath"></param>
        /// <param name="negative"></param>
        /// <param name="pen"></param>
        private void paintHorizonGraphPath(PaintEventArgs e, GraphicsPath origionalPath, bool negative, Pen pen)
        {
            // The shared one-band clip is set before drawing and reset afterwards. Each copy
            // shifted down by j × RegionHeight shows its next slice in the same strip, in the next
            // stronger colour.
            e.Graphics.Clip = Region;
            SolidBrush brush = new SolidBrush(NegativeColor);
            for (int j = 0; j < bands; j++)
            {
                //Clone in order not to predoss the shifting
                GraphicsPath path = (GraphicsPath)origionalPath.Clone();
                if (negative) brush = new SolidBrush(negativeColors[j]);
                else brush = new SolidBrush(positiveColors[j]);
                if (j > 0) shiftPath(j * RegionHeight, path);
                e.Graphics.DrawPath(pen, path);
                e.Graphics.FillPath(brush, path);
            }
            e.Graphics.ResetClip();
        }

        /// <summary>
        /// Area Paint
        /// 
        /// Setting pen and painting the path. For the horizon graph the path of a part lying
        /// below the horizon axis is rotated and painted with the negative colors, band by band.
        /// Otherwise the path is filled and drawn directly.
        /// </summary>
        /// <param name="e"></param>
        public override void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                //declarations, directives, initializations
                pen = new Pen(BorderColor, 1);
                pen.DashStyle = borderStyle;
                pen.Width = Weight;

                // Only the first instance runs the decomposition. It has to run before the other
                // areas paint, because they read its points, region and height.
                if (HorizonGraph && FirstInstance) 
                    horizonGraphAlgorithm((float)AxisStartPoint[1], true, pen, startPointIndex);
                
                Matrix flipMatrix = new Matrix(1, 0, 0, 1, 0, 0);
                
                // Brush initialization
                Brush brush= new SolidBrush(BackColor);
                
                if (!LastInstance)
                {
                    if (HorizonGraph)
                    {
                        CreateHorizonGraph();

                        e.Graphics.Clip = Region;
                        bool negative = false;
                        if (decompoased)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                negative = false;
                                // Each half of a split segment is judged by its own outer end
                                // point. A y greater than the axis lies below it on screen and
                                // counts as negative.
                                if (
                                    i == 0 && (StartPoint[1] > AxisStartPoint[1] || StartPoint[1] > AxisStartPoint[1]) || 
                                    (i == 1 && (EndPoint[1] > AxisStartPoint[1] || EndPoint[1] > AxisStartPoint[1])))
                                {
                                    brush = new SolidBrush(NegativeColor);
                                    negative = true;
                                    // Negative parts are flipped above the axis before being
                                    // banded.
                                    rotatePath(HorizonGraphPoints[startPointIndex + i].X, HorizonGraphPoints[startPointIndex + i].Y, Paths[i]);
                                }
                                else brush = new SolidBrush(PositiveColor);
                                paintHorizonGraphPath(e, Paths[i], negative, pen);
                            }
                        }
                        else
                        {
                            // A non-split segment is treated as negative if either end lies below
                            // the axis.
                            if (StartPoint[1] > AxisStartPoint[1] || StartPoint[1] > AxisStartPoint[1] ||
                                EndPoint[1] > AxisStartPoint[1] || EndPoint[1] > AxisStartPoint[1])
                            {
                                brush = new SolidBrush(NegativeColor);
                                rotatePath(HorizonGraphPoints[startPointIndex].X, HorizonGraphPoints[startPointIndex].Y, Path);
                                negative = true;
                            }
                            else brush = new SolidBrush(PositiveColor);
                            paintHorizonGraphPath(e, Path, negative, pen);
                        }

                    }

                    else
                    {
                        // Without the horizon mode the segment is rebuilt and filled with
                        // BackColor.
                        Create();
                        e.Graphics.FillPath(brush, Path);
                        e.Graphics.DrawPath(pen, Path);

                    }
                }
                brush.Dispose();
            }
            e.Graphics.Clip.Dispose();


        }
    }
}
