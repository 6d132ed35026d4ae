/*
 * Builds a pie slice around the point given by Left and Top or, when an inner radius is set, a
 * ring segment. Each setter for the radii and angles rebuilds the shape through createPie.
 * createPie also keeps a separate arc path along the outer edge. ArcLeft and ArcTop read a
 * position from that arc. Painting is left entirely to the base shape.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace DataLayer.interaction
{
    public class Pie : ContainedShape
    {
        public int InnerRadius
        {
            get
            {
                return innerRadius;
            }
            set
            {
                innerRadius = value;
                createPie();
            }
        }
        public int OuterRadius
        {
            get
            {
                return outerRadius;

            }
            set
            {
                outerRadius = value;
                createPie();
            }
        }
        public int ArcLeft
        {
            get
            {
                // A one-point arc returns that point, and an empty arc returns 0. Otherwise the
                // second and third arc points are averaged: X values 10.6 and 13.2 sum to 23.8,
                // which is truncated to 23 and then halved to 11.
                if (this.ArcPath.PathPoints.Length>0)
                {
                    if (ArcPath.PathPoints.Length == 1)
                        return (int)this.ArcPath.PathPoints[0].X;
                    else
                        return (int)(this.ArcPath.PathPoints[1].X + ArcPath.PathPoints[2].X ) / 2;

                }
                else return 0;
            }
        }
        public int ArcTop
        {
            get
            {
                if (ArcPath.PathPoints.Length > 0)
                {
                    if (ArcPath.PathPoints.Length == 1)
                        return (int)this.ArcPath.PathPoints[0].Y;
                    else
                        return (int)(this.ArcPath.PathPoints[1].Y + ArcPath.PathPoints[2].Y) / 2;

                }
                else return 0;
            }
        }
        public double StartAngle
        {
            get
            {
                return startAngle;
            }
            set
            {
                startAngle = value;
                createPie();
            }
        }
        public double SweepAngle
        {
            get
            {
                return sweepAngle;
            }
            set
            {
                sweepAngle = value;
                createPie();
            }
        }
        private int innerRadius;
        private int outerRadius;
        private GraphicsPath ArcPath = new GraphicsPath();
        private double startAngle;
        private double sweepAngle;



        public Pie()
        {
           
        }
        private void createPie()
        {
            if (this.Path != null) 
                this.Path.Dispose();

            this.Path = new GraphicsPath();
            // Left and Top act as the centre: Left 100, Top 80 and outer radius 50 give a box at
            // (50,30) sized 100x100.
            Rectangle ArcRectangle = new Rectangle(this.Left - this.OuterRadius, 
                this.Top- this.OuterRadius, this.OuterRadius*2, this.OuterRadius*2);

            Rectangle ArcRectangle2 = new Rectangle(this.Left - this.innerRadius,
                this.Top - this.innerRadius, this.InnerRadius*2, this.InnerRadius * 2);

            ArcPath = new GraphicsPath();
            // The slice ends at StartAngle rather than beginning there: StartAngle 90 and
            // SweepAngle 30 give an arc from 60 to 90 degrees, measured clockwise as GDI+ does.
            float start = (float)(this.startAngle - this.sweepAngle);            
            ArcPath.AddArc(ArcRectangle, start, (float)this.sweepAngle);

            // With a zero outer radius Path stays empty, although ArcPath is still built.
            if (OuterRadius > 0)
                Path.AddPie(ArcRectangle, start, (float)this.sweepAngle);
            
            if (InnerRadius > 0)
            {
                // An inner radius replaces the pie with a ring segment. The outer arc is reversed
                // and joined to the inner arc, and closing the figure links their ends.
                this.Path = new GraphicsPath();
                this.Path.AddArc(ArcRectangle,start, (float)this.sweepAngle);
                this.Path.Reverse();
                this.Path.AddArc(ArcRectangle2, start, (float)this.sweepAngle);
                this.Path.CloseAllFigures();
            }
        }
      
     #region "Paint"
        public override void Paint(PaintEventArgs e)
        {
            base.Paint(e);
        }
      #endregion
    }
}
