using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisTool;
namespace DataLayer.interaction
{
    public class CurveLine : ContainedShape
    {

        /// <summary>
        /// The dictionary contains pair of instances with their fisrt instance start point
        /// custom object was created for the first instance befor the usual Points property
        /// returns the first instance start point which is true for normal area only
        /// </summary>

        public Dictionary<ControlInstance, Point> FirstInstanceStartPoints = new Dictionary<ControlInstance, Point>();

        private Point[] points;
        /// <summary>
        /// Gets/sets the graph points
        /// </summary>
        public Point[] Points
        {

            get
            {
                // The first line's array is shared and is rebuilt there once a start point has been
                // registered.
                points = FirstLine.FirstInstancePoints;
                return points;
            }
        }

        /// <summary>
        /// Points specified in the array is the first instance start points because the callers are reversed and the first instance is the last one to be called
        /// </summary>
        public bool RecalculatePoints;

        /// <summary>
        /// Gets the graph points
        /// </summary>
        public Point[] FirstInstancePoints
        {
            get
            {
                if (RecalculatePoints || points == null)
                {
                    RecalculatePoints = false;
                    points = new Point[Instance.Bundle.Instances.Count];
                    int i = 0;
                    foreach (ControlInstance ci in Instance.Bundle.Instances)
                    {
                        // Every shape in the bundle must be a CurveLine, because each one supplies
                        // one point in bundle order.
                        points[i] = ((CurveLine)ci.Shape).Point;
                        i++;
                    }
                }
                return points;
            }
        }

        private Dictionary<ControlInstance, Point> StartPoints
        {
            get
            {
                if (!FirstInstance) return FirstLine.FirstInstanceStartPoints;
                else return FirstInstanceStartPoints;

            }
        }
        private CurveLine firstLine = null;

        /// <summary>
        /// Get the beginning of the area
        /// </summary>
        public CurveLine FirstLine
        {
            get
            {
                if (FirstInstance) return this;
                else
                    if (firstLine != null) return firstLine;
                else
                {
                    // Instance may not be set yet; it is then recovered from Tag before the first
                    // instance is looked up.
                    if (Instance == null) Instance = (ControlInstance)Tag;
                    ControlInstance firstInstance = Instance.Bundle.Instances[0];
                    firstLine = (CurveLine)firstInstance.Shape;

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
                if (Instance != null)
                    if (Instance.Index == 0) return true;
                return false;
            }

        }

        /// <summary>
        /// Returns whether the line is the last instance of the bundle
        /// </summary>
        private bool LastInstance
        {
            get
            {
                if (Instance != null)
                    if (Instance.Index == Instance.Bundle.Last) return true;
                return false;
            }
        }

        public Point Point;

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
                // Start points of the last instance are ignored, so it never registers a point.
                if (!LastInstance)
                {
                    bool unchanged = true;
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
                        // The coordinates are cut to integer pixels.
                        Point = new Point((int)startPoint[0], (int)startPoint[1]);
                        if (Instance == null) Instance = (ControlInstance)Tag;
                        addPoint(Instance, Point);
                    }
                }
            }

        }
        #endregion
        private void addPoint(ControlInstance instance, Point point)
        {
            if (FirstLine.FirstInstanceStartPoints.ContainsKey(instance))
                FirstLine.FirstInstanceStartPoints[instance] = point;
            else FirstLine.FirstInstanceStartPoints.Add(instance, point);
            FirstLine.RecalculatePoints = true;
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
        /// Create
        /// </summary>

        public override void Create()
        {
            // The previous path is disposed before it is rebuilt on every Create.
            if (Path != null) Path.Dispose();
            Path = new System.Drawing.Drawing2D.GraphicsPath();
            Instance = (ControlInstance)Tag;
            // The final index has no next point, so it gets an empty path.
            if (Instance.Index < Points.Length - 1)
                Path.AddCurve(Points, Instance.Index, 1, Tension);
        }

        /// <summary>
        /// Paint
        /// </summary>
        /// <param name="e"></param>
        public override void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                Create();
                pen = new Pen(BorderColor, 1);
                pen.DashStyle = borderStyle;
                pen.Width = Weight;
                e.Graphics.DrawPath(pen, Path);
            }
            e.Graphics.Clip.Dispose();
        }
    }
}
