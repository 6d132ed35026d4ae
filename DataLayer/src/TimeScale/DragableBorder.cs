/*
 * A narrow, movable handle sits over one boundary between intervals of an HTimeScale, and dragging
 * it moves that boundary. The constructor copies the scale's template and property values and puts
 * the handle one z-level above the scale. MouseMove repositions the handle, writes the new
 * boundary into the scale's borderPixels, rebuilds the intervals, repaints and raises
 * BordersChanging. MouseUp raises BordersChanged only if a move actually happened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using VisTool;

namespace TimeScale
{
	public class DragableBorder : VisComponent
	{
		HTimeScale timeScale;
		/// <summary>
		/// The handle controls borderPixels[interval + 1], and its neighbours
		/// borderPixels[interval] and [interval + 2] bound it.
		/// </summary>
		int interval;

		public DragableBorder(int xPos, HTimeScale timeScale, int interval)
		{
			tpl = timeScale.tpl;
			propertyValues = timeScale.propertyValues;
			Anonymous = true;
			zOrder = timeScale.ZOrder + 1;

			this.timeScale = timeScale;
			this.interval = interval;

			top = timeScale.Top;
			// The handle is 5 wide with its left edge at xPos - 3, which puts it roughly over
			// xPos.
			left = xPos - 3;
			height = timeScale.height;
			width = 5;

			movable = true;
			AddToCanvas(timeScale.Canvas);
		}

		public override void MouseMove(object sender, MouseEventArgs e)
		{
			int h = PhyS(borderWeight);

			if (this.Moving == Move.NotMoving) return;

			// Marking Moving here is what lets MouseUp tell a real drag from a plain click.
			this.Moving = Move.Moving;
			this.canvas.GuiInstance.Capture = true;

			if (!timeScale.pixelExpressions.expressions[interval + 1].Init) return;

			// The new position must stay at least minPxPerTag (7) inside both neighbouring
			// borders. With neighbours at 100 and 200 relative to the scale's left, only 107 to
			// 193 is accepted.
			if (timeScale.borderPixels[interval] + timeScale.left > (LogicalX(e.X) - Interval.minPxPerTag)) return;
			if (timeScale.borderPixels[interval + 2] + timeScale.left < (LogicalX(e.X) + Interval.minPxPerTag)) return;
			Left = LogicalX(e.X) - 3;
			// Borders are stored relative to the scale's left edge, not as canvas coordinates.
			timeScale.borderPixels[interval + 1] = LogicalX(e.X) - timeScale.left;

			timeScale.CreateIntervals();

			// Invalidates the whole scale, widened by the border weight, because rebuilt intervals
			// can move tags anywhere on it.
			timeScale.Canvas.GuiInstance.Invalidate(new Rectangle(RelativeX(timeScale.left) - h / 2, RelativeY(timeScale.top - borderWeight / 2), PhyS(timeScale.width) + h + 1, PhyS(timeScale.height) + h + 1));

			updateMouseVariables(e);
			timeScale.ExecuteHandler("BordersChanging", true);
		}

		public override void MouseUp(object sender, MouseEventArgs e)
		{
			if (Moving == Move.Moving)
			{
				timeScale.ExecuteHandler("BordersChanged", true);
			}
			this.Moving = Move.NotMoving;
			this.canvas.GuiInstance.Capture = false;
		}

		public override void MouseEnter(object sender, EventArgs e)
		{
			canvas.GuiInstance.Cursor = Cursors.VSplit;
		}

		public override void MouseLeave(object sender, EventArgs e)
		{
			canvas.GuiInstance.Cursor = Cursors.Arrow;
			// Resetting Moving here means a later MouseUp raises no BordersChanged.
			this.Moving = Move.NotMoving;
		}
	}
}
