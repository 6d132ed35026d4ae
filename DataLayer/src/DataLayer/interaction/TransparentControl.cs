/*
 * Imitates transparency by first painting, inside its own paint handler, the parent's background
 * and content and then snapshots of overlapping sibling controls that lie behind it. Its own
 * painting and Paint handlers follow on top. Double buffering keeps this layered redraw from
 * flickering.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DataLayer.interaction
{
    public class TransparentControl : Control
    {
        public TransparentControl()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Parent != null)
            {
                // Shifting the origin by minus Left and Top makes the parent draw the area under
                // this control at 0,0. For example, a control at (30,20) shows the parent's point
                // (30,20) at its own origin.
                float xTrans = -Left;
                float yTrans = -Top;
                e.Graphics.TranslateTransform(xTrans, yTrans);
                using (PaintEventArgs pea = new PaintEventArgs(e.Graphics, e.ClipRectangle))
                {
                    InvokePaintBackground(Parent, pea);
                    InvokePaint(Parent, pea);
                }
                // The shift is undone before the siblings, which use their own offsets.
                e.Graphics.TranslateTransform(-xTrans, -yTrans);
                int zIndex = Parent.Controls.GetChildIndex(this);
                Rectangle rect = new Rectangle(Left, Top, Width, Height);
                // In WinForms, child index 0 is front-most, so indices above zIndex are the
                // siblings behind this one. Counting down paints them back to front, so nearer
                // siblings cover farther ones.
                for (int i = Parent.Controls.Count - 1; i > zIndex; i--)
                {
                    Control ctl = Parent.Controls[i];
                    // Zero-sized siblings are skipped because a Bitmap cannot have zero width or
                    // height.
                    if (!ctl.Visible || ctl.Width == 0 || ctl.Height == 0 || !rect.IntersectsWith(new Rectangle(ctl.Left, ctl.Top, ctl.Width, ctl.Height)))
                        continue;
                    using (Bitmap b = new Bitmap(ctl.Width, ctl.Height, e.Graphics))
                    {
                        ctl.DrawToBitmap(b, new Rectangle(0, 0, ctl.Width, ctl.Height));
                        // A sibling at (40,25) under this control at (30,20) is drawn at (10,5).
                        xTrans = ctl.Left - Left;
                        yTrans = ctl.Top - Top;
                        e.Graphics.TranslateTransform(xTrans, yTrans);
                        e.Graphics.DrawImageUnscaled(b, new Point(0,0));
                        e.Graphics.TranslateTransform(-xTrans, -yTrans);
                    }
                }
            }

            // The base call comes last so the Paint event draws over the copied backdrop.
            base.OnPaint(e);
        }
    }
}
