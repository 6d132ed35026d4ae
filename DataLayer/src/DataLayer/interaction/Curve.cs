using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using VisTool;
namespace DataLayer.interaction
{
    public class Curve : ContainedShape
    {

        /// <summary>
        /// 
        /// The curveEditor collects the points of the averall lines into one object called curvPoints
        /// Contains the points from both lines
        /// </summary>
        protected List<CurvePoint> CurvePoints;


        /// <summary>
        /// contains a array of points 
        /// it is a public member in order to be accessed by the NumericAxisLine
        /// </summary>
        protected PointF[] points;
        public PointF[] Points
        {
            get
            {
                return points;
            }
        }

        private int start;
        /// <summary>
        /// Gets/Sets the index of the first point to paint from
        /// </summary>
        public int Start
        {
            get { return start; }
            set { start = value; }
        }

        private int numberOfSegments;

        /// <summary>
        /// Gets/Sets the number of segments to paint
        /// </summary>
        public int NumberOfSegments
        {
            get { return numberOfSegments; }
            set { numberOfSegments = value; }
        }

        private CurveSortType sortType = CurveSortType.Horizontal;

        /// <summary>
        /// Gets/Sets sort type - both horizontally and vertically.
        /// </summary>
        public CurveSortType SortType
        {
            get { return sortType; }
            set { sortType = value; }
        }
        /// <summary>
        /// Gets/Sets the curve tension
        /// </summary>

        private float tension = 0.5f;
        public float Tension
        {
            get { return tension; }
            set { tension = value; }
        }

        /// <summary>
        /// adding the non-normalized points transfer it to the 
        /// </summary>

        public void AddPoint(CurvePoint CurvePoint)
        {
            if (CurvePoints == null) CurvePoints = new List<CurvePoint>();
            // Duplicate points are ignored; only a new point triggers a rebuild.
            if (!CurvePoints.Contains(CurvePoint))
            {
                CurvePoints.Add(CurvePoint);
                Evaluate();
            }
        }

        /// <summary>
        /// This function removes the shapeElement from the shape points
        /// </summary>
        /// <param name="CurvePoint"></param>
        public void RemovePoint(CurvePoint CurvePoint)
        {
            // Removing a point does not rebuild the path. The cached array changes on the next
            // getPoints call.
            if (CurvePoints != null)
                if (CurvePoints.Contains(CurvePoint))
                    CurvePoints.Remove(CurvePoint);
        }
        /// <summary>
        /// Collects the points and builds the curve path
        /// </summary>
        public void Evaluate()
        {
            getPoints();
            if (points != null)
                if (points.Length > 1)
                {
                    Path = new System.Drawing.Drawing2D.GraphicsPath();
                    // A spline needs at least two points, so with fewer the previous path is left
                    // as it is.
                    Path.AddCurve(points);
                }
        }

        /// <summary>
        /// The path is built in Evaluate.
        /// </summary>
        public override void Create()
        {

        }



        /// <summary>
        /// Gets the given points from the control pnit or program
        /// </summary>
        protected void getPoints()
        {
            if (CurvePoints != null)
                if (CurvePoints.Count > 0)
                {
                    // The array is rebuilt only while points exist. When the list is emptied, the
                    // old array stays in place.
                    points = new PointF[CurvePoints.Count];
                    for (int i = 0; i < CurvePoints.Count; i++)
                        points[i] = CurvePoints[i].Point;
                }


            //sorting the points
            if (points != null)
            {
                // Sorting changes the order of the cached array only, not the order of
                // CurvePoints, so array indexes can differ from list indexes.
                if (sortType == CurveSortType.Horizontal)
                    Array.Sort(points, delegate(PointF point1, PointF point2)
                    {
                        return point1.X.CompareTo(point2.X);
                    });
                else
                 if (sortType == CurveSortType.Vertical)
                    Array.Sort(points, delegate(PointF point1, PointF point2)
                    {
                        return point1.Y.CompareTo(point2.Y);
                    });
            }

        }

        /// <summary>
        ///  exectues when the back color changed, since back color is being used as the drawing color
        /// we check if the drawing pen is null or not. if is null it will be instantiated within the get()
        /// else it will make the pen equals null to re-dwar
        /// </summary>
        protected override void onBackColorChanged(object sender, EventArgs e)
        {
            // The pen is dropped so that the next paint recreates it with the new colour.
            pen = null;
            base.onBackColorChanged(sender, e);
        }

        /// <summary>
        /// Paints the cureve
        /// start from point 0 unitl the number of segment comes
        /// </summary>
        /// <param name="e"></param>
        public override void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                getPoints();
                if (points == null) return;
                if (points.Length < 2) return; 
                if (pen == null)
                {
                    pen = new Pen(drawingColor, 1);
                    pen.DashStyle = borderStyle;
                    pen.Width = Weight;
                }
                // A segment count of 0 means the whole curve. The count is taken from the current
                // points on each paint.
                int segments = numberOfSegments;
                if (segments == 0)
                    if (points != null)
                        segments = points.Length - 1;
                e.Graphics.DrawCurve(pen, points, start, segments, tension);
                foreach (CurvePoint p in CurvePoints)
                    p.Paint(e);

            }
        }
    }
}
