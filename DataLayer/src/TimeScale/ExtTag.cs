/*
 * A zero-sized component at z-order -10 on a separate container canvas serves only as a paint
 * hook. Each paint walks the scale's Intervals and draws a vertical line for every large and small
 * tag down the full canvas. The lines take colour, width and dash style from the scale's ext*
 * settings, and lines outside the clip rectangle are skipped.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using VisTool;

namespace TimeScale
{
	public class ExtTag : VisComponent
	{
		ContainerComponent extTickCanvas;
		HTimeScale  timeScale;

		public ExtTag(ContainerComponent extTickCanvas, HTimeScale timeScale)
		{
			tpl = extTickCanvas.tpl;
			propertyValues = timeScale.propertyValues;
			Anonymous = true;
			zOrder = -10;

			this.extTickCanvas = extTickCanvas;
			this.timeScale = timeScale;

			top = 0;
			left = 0;
			height = 0;
			width = 0;

			AddToCanvas(extTickCanvas);
		}

		public override void Paint(PaintEventArgs e)
		{
			Rectangle cr = e.ClipRectangle;

			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			Pen pLarge = new Pen(timeScale.extLargeTagColor);
			pLarge.Width = PhyS(timeScale.extLargeTagWeight);
			pLarge.DashStyle = timeScale.extLargeTagStyle;

			Pen pSmall = new Pen(timeScale.extSmallTagColor);
			pSmall.Width = PhyS(timeScale.extSmallTagWeight);
			pSmall.DashStyle = timeScale.extSmallTagStyle;

			// The bottom is the larger of the visible height and the scrolled content height plus
			// padding, so the lines cover content below the fold.
			int extTickCanvasBottom = PhyS(Math.Max(canvas.height, canvas.virtualHeight + canvas.paddingBottom));

			int x;

			// A weight of 0 or less turns off this set of lines.
			if (timeScale.extLargeTagWeight > 0)
			{
				foreach (Interval interval in timeScale.Intervals)
				{
					// Count - 1 leaves out each interval's last large tag, the one Interval
					// appends at toPx.
					for (int i = 0; i < interval.largeTags.Count - 1; i++)
					{
						Tag tag = interval.largeTags[i];
						x = RelativeX(tag.pixel);
						// Lines are culled against the clip rectangle with a margin of one pen
						// width, so thick lines just outside the clip still get drawn.
						if (x + (pLarge.Width) < cr.X || x - (pLarge.Width) > cr.Right) continue;
						e.Graphics.DrawLine(pLarge, x, RelativeY(0), x, RelativeY(extTickCanvasBottom));
					}
				}
			}

			if (timeScale.extSmallTagWeight > 0)
			{
				foreach (Interval interval in timeScale.Intervals)
				{
					for (int i = 0; i < interval.smallTags.Count; i++)
					{
						Tag tag = interval.smallTags[i];
						x = RelativeX(tag.pixel);
						if (x + (pSmall.Width) < cr.X || x - (pSmall.Width) > cr.Right) continue;
						e.Graphics.DrawLine(pSmall, x, RelativeY(0), x, RelativeY(extTickCanvasBottom));
					}
				}
			}
		}
	}

}
