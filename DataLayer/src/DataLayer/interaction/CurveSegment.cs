/*
 * Draws one piece of a curve: the inherited points are collected and sorted, then only the spline
 * between point SegmentIndex and the next one is built or drawn, with a fixed tension of 0.5.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisTool;
namespace DataLayer.interaction
{
    public class CurveSegment:Curve
    {
        public int SegmentIndex;
        public void Create()
        {
            getPoints();
            if (points != null)
                if (points.Length > 1)
                {
                    Path = new System.Drawing.Drawing2D.GraphicsPath();
                    // Passing the whole array with an offset and a count of 1 lets the
                    // neighbouring points still shape this segment's tangents.
                    Path.AddCurve(points, SegmentIndex, 1, 0.5f);
                }
        }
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
                // Only indexes 0 to Length - 2 have a following point, so with 4 points segments 0
                // to 2 are drawn and others paint nothing.
                if (SegmentIndex <= points.Length - 2 && SegmentIndex >= 0)
                { 
                e.Graphics.DrawCurve(pen, points, SegmentIndex, 1, 0.5f);
                for (int i = SegmentIndex; i < CurvePoints.Count; i++)
                    CurvePoints[i].Paint(e);
                }
            }
        }
    }
}
