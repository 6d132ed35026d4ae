using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisTool;

namespace DataLayer.interaction
{
    /// <summary>
    /// A Spiral Shape
    /// </summary>
    public class Spiral : ContainedShape
    {
        #region Variables
        private int numberOfCycles = 5;
        private double cycleLinearLength = 5;
        private double firstCycleLength = 50;
        private int pointsPerCycle = 50;
        private double lastCycleLength = 50;
        private double radius = 50;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number of cycles in the spiral
        /// </summary>
        public int NumberOfCycles
        {
            get
            {
                return numberOfCycles;
            }
            set
            {
                if (value != numberOfCycles)
                {
                    // Clearing created forces Create to rebuild the path on the next paint.
                    // Every property that shapes the spiral clears it, so a change takes effect
                    // on the next paint.
                    created = false;
                    numberOfCycles = value;
                }
            }
        }

        public double CycleLinearLength
        {
            get
            {
                return cycleLinearLength;
            }
            set
            {
                created = false;
                cycleLinearLength = value;
            }
        }

        public double FirstCycleLength
        {
            get
            {
                return firstCycleLength;
            }
            set
            {
                if (value != firstCycleLength)
                {
                    created = false;
                    firstCycleLength = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of points in each cycle in the spiral
        /// </summary>
        public int PointsPerCycle
        {
            get
            {
                return pointsPerCycle;
            }
            set
            {
                if (value != pointsPerCycle)
                {
                    created = false;
                    pointsPerCycle = value;
                }
            }
        }

        public double LastCycleLength
        {
            get
            {
                return lastCycleLength;
            }
            set
            {
                if (value != lastCycleLength)
                {
                    created = false;
                    lastCycleLength = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of radius of the spiral
        /// </summary>
        public double Radius
        {
            get
            {
                return radius;
            }
            set
            {
                if (value != radius)
                {
                    created = false;
                    radius = value;
                }
            }
        }

        #endregion

        #region Private Methods and variables

        private int numberOfPoints;
        private PointF[] points;
        private bool created = false;
        #endregion

        #region Public Methods
        public double PolarPos(double linearPoint, bool H)
        {
            double pos = 0;
            // Converts a linear distance into a point position along the spiral. Points counted
            // from the outer end give the angle, and their fraction of the total gives the radius
            // scale. H selects the X coordinate instead of Y.
            int currentCycle = (int)(linearPoint / cycleLinearLength);
            double lengthUpTo = currentCycle * cycleLinearLength;
            double lengthFrom = (currentCycle + 1) * cycleLinearLength;
            double currentCyclePos = linearPoint / (lengthUpTo + lengthFrom);
            int pointsUpTo = currentCycle * pointsPerCycle;
            int pointsFrom = (currentCycle + 1) * pointsPerCycle;
            double polarCurrentPoint = currentCyclePos * (pointsFrom + pointsUpTo);
            int totalPoints = pointsPerCycle * numberOfCycles;
            double angle = (totalPoints - polarCurrentPoint) * 2 * Math.PI / ((double)pointsPerCycle);
            // Goes from 0 at the outer end of the point count toward 1 at its inner end, scaling
            // Radius around the centre at Left+Radius, Top+Radius.
            double radiusScale = 1 - ((totalPoints - polarCurrentPoint) / totalPoints);

            if (H)
                pos = (Left + Radius * (1 + radiusScale * Math.Cos(angle)));
            else
                pos = (Top + Radius * (1 + radiusScale * Math.Sin(angle)));

            return pos;
        }

        public double PolarVPos(double linearPoint)
        {
            return PolarPos(linearPoint, false);
        }

        public double PolarHPos(double linearPoint)
        {
            return PolarPos(linearPoint, true);
        }
        /// <summary>
        /// Create the spiral shape
        /// </summary>
        public override void Create()
        {
            if (!created)
            {
                float c = numberOfCycles;
                int n = pointsPerCycle * numberOfCycles;
                float angle; float radiusScale;

                Path = new GraphicsPath();

                // Trims points from the first and last cycles in proportion to their length over
                // CycleLinearLength. For example, a length of 2.5 with a cycle length of 5 and 50
                // points per cycle trims 25 points. With the defaults of 50 over 5 the result would
                // be negative, so it is held at zero and no points are trimmed from that end.
                int before = Math.Max(0, pointsPerCycle - (int)(firstCycleLength / CycleLinearLength * pointsPerCycle));
                int after = Math.Max(0, pointsPerCycle - (int)(lastCycleLength / CycleLinearLength * pointsPerCycle));

                points = new PointF[n - before - after];

                for (int i = before; i < n - after; i++)
                {
                    // The angle is (n-i)·2π / pointsPerCycle, so each cycle takes pointsPerCycle
                    // points. The radius scale 1-(n-i)/n grows linearly from the centre outward.
                    angle = (float)((n - i) * 2 * Math.PI / ((float)n / c));
                    radiusScale = 1f - (float)(n - i) / (float)n;

                    points[i - before].X = (float)(Left + Radius * (1 + radiusScale * Math.Cos(angle)));
                    points[i - before].Y = (float)(Top + Radius * (1 + radiusScale * Math.Sin(angle)));
                }

                // AddLines joins consecutive points with straight segments, so PointsPerCycle sets
                // how smooth the curve looks.
                Path.AddLines(points);
                created = true;
            }
        }

        public override void Create(int Height, int Width, int X, int Y)
        {
            created = false;
        }

        public override void Paint(PaintEventArgs e)
        {
            if (Visible)
            {
                Create();
                if (pen != null) pen.Dispose();
                pen = new Pen(BorderColor, 1F);
                pen.DashStyle = borderStyle;
                pen.Width = Weight;
                
                e.Graphics.DrawPath(pen, Path);
            }

            e.Graphics.Clip.Dispose();
        }
        #endregion

        #region Constructor
        public Spiral()
        {

        }
        #endregion
    }
}
