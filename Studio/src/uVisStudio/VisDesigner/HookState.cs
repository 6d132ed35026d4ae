/*
 * Supplies the designer's event states and the helpers they share. The virtual handlers by default
 * set Hook.Handled to false, which leaves the event unconsumed. DesignClick picks a component
 * under the pointer using its area and the SelectionBox click stack. The move, resize and step
 * helpers turn the SelectionBox.selections entries into transactions for Controller.Instance. The
 * helpers read and write static state in Hook, SelectionBox and VisEngine: ResizeInstances
 * measures from Hook.StartPoint, and ResizeInstancesUpdate ends the drag by releasing
 * Hook.mouseCapture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Forms;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using ContainerComponent = VisTool.ControlInstance;
using VisForm = VisTool.FormInstance;
using uVisStudio.VisToolbox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;

namespace uVisStudio.VisDesigner
{
	public class HookState
	{
		/// <summary>
		/// Default for every handler: the state takes no action and leaves the event unconsumed.
		/// </summary>
		public virtual void MouseLeftButtonDown(System.Drawing.Point point)
		{
			Hook.Handled = false;
		}

		public virtual void MouseMove(System.Drawing.Point point)
		{
			Hook.Handled = false;
		}

		public virtual void MouseLeftButtonUp(System.Drawing.Point point)
		{
			Hook.Handled = false;
		}

        public virtual void KeyDown(Keys key)
		{
			Hook.Handled = false;
		}

        public virtual void KeyUp(Keys key)
		{
			Hook.Handled = false;
		}

		/// <summary>
		/// Any mode other than viewmode counts, with or without modifier keys.
		/// </summary>
		public static bool IsDesignMode()
		{
			return (VisEngine.InteractionMode != VisEngine.interactionMode.viewmode);
		}

		public static bool IsDesignClick()
		{
			bool isEditMode = (VisEngine.InteractionMode == VisEngine.interactionMode.editmode);
			bool isContextMode = (VisEngine.InteractionMode == VisEngine.interactionMode.contextmode);
			bool isDesignMode = (VisEngine.InteractionMode == VisEngine.interactionMode.designmode);
			// && binds tighter than ||, so this means Ctrl alone in editmode, Alt alone in
			// contextmode, or designmode with any keys. Because ModifierKeys is tested for
			// equality, Ctrl+Shift in editmode does not count.
			return (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control && isEditMode || System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Alt && isContextMode || isDesignMode);
		}

		/// <summary>
		/// Returns the deepest nested container whose control covers the screen point, or container
		/// itself when no child does.
		/// </summary>
		public static ContainerComponent FindContainer(ContainerComponent container, System.Drawing.Point screenPoint)
		{
			if (container == null) return null;

            // The containers are the components whose control can hold and scroll others.
            foreach (System.Windows.Forms.Control child in container.guiInstance.Controls)
			{
                ContainerComponent newContainer = child is ScrollableControl ? child.Tag as ContainerComponent : null;
				if (newContainer == null) continue;

                System.Drawing.Point newPoint = newContainer.guiInstance.PointToScreen(new System.Drawing.Point(0, 0));

                // Edges are inclusive: a child 100 wide at screen X 200 covers X 200 to 300. The
                // first covering child in Controls order is the one searched next.
                if (newPoint.X <= screenPoint.X &&
                    newPoint.X + newContainer.guiInstance.Width >= screenPoint.X &&
                    newPoint.Y <= screenPoint.Y &&
                    newPoint.Y + newContainer.guiInstance.Height >= screenPoint.Y)
                    return FindContainer(newContainer, screenPoint);
			}
			return container;
		}

		/// <summary>
		/// Tries typeName1, typeName2 and so on until the name is neither a design property key nor
		/// a template; with Button1 and Button2 taken, Button gives Button3.
		/// </summary>
		public static string CreateTemplateName(FormTemplate frm, string typeName)
		{
			int nr = 0;
			while (true)
			{
				nr++;
				Template tpl;
				string name = typeName + nr;
				if (frm.DesignProperties.ContainsKey(name)) continue;
				if (frm.Templates.TryGetValue(name, out tpl)) continue;
				break;
			}
			return typeName + nr;
		}
		
		/// <summary>
		/// Leaves the caller's list ordered by area, smallest first, with each component only once.
		/// The quicksort puts the largest first, and the backward copy reverses that order.
		/// </summary>
		public static void SortComponentsBySize(ref List<VisComponent> Components)
		{
			if (Components.Count > 1) SortShapes(0, Components.Count - 1, ref Components);
		
			List<VisComponent> newComponents = new List<VisComponent>();
			for (int i = Components.Count - 1; i >= 0; i--)
				if (!newComponents.Contains(Components[i])) newComponents.Add(Components[i]);
		
			Components = newComponents;
		}

		/// <summary>
		/// Quicksort around the middle element that sends larger areas to lower indexes. BiggerSize
		/// is strict, so equal areas stop both scans and get swapped.
		/// </summary>
		public static void SortShapes(int left, int right, ref List<VisComponent> Components)
		{
			var i = left;
			var j = right;
			var x = Components[(left + right) / 2];

			do
			{
				while (BiggerSize(Components[i], x)) i++;
				while (BiggerSize(x, Components[j])) j--;
				if (i <= j)
				{

					var tmp = Components[i];
					Components[i] = Components[j];
					Components[j] = tmp;

					i++;
					j--;
				}
			} while (i <= j);

			if (left < i - 1)
				SortShapes(left, i - 1, ref Components);
			if (i < right)
				SortShapes(i, right, ref Components);
		}

		/// <summary>
		/// True when a covers a larger area than b.
		/// </summary>
		static bool BiggerSize(VisComponent a, VisComponent b)
		{
			return a.guiInstance.Width * a.guiInstance.Height > b.guiInstance.Width * b.guiInstance.Height;
		}

		public static void DesignClick(Form form, System.Drawing.Point point)
		{
			List<VisComponent> mouseOvers = Hook.GetClickedInstances(form, point);
			if (mouseOvers.Count == 0) return;
			SortComponentsBySize(ref mouseOvers);
			// The stack holds the last click's components, smallest first. When this click's
			// largest component is the stack's top, the click steps one entry down and wraps back
			// to the top: with [Label, Panel, Form], successive clicks pick Form, Panel, Label,
			// then Form again. Otherwise this click's components become the stack and the largest
			// is picked.
			int topIndex = SelectionBox.clickedStack.Count - 1;
			VisComponent visComponent = mouseOvers[mouseOvers.Count - 1];
			if (topIndex >= 0 && SelectionBox.clickedStack[topIndex] == visComponent) // same two components selected
			{
				SelectionBox.latestIndex--;
				if (SelectionBox.latestIndex < 0) SelectionBox.latestIndex = topIndex;
				visComponent = SelectionBox.clickedStack[SelectionBox.latestIndex];
			}
			else
			{
				SelectionBox.clickedStack = mouseOvers;
				SelectionBox.latestIndex = mouseOvers.Count - 1;
			}
		
			// Only the first selection is compared. A different GUI parent ends the click without
			// selecting anything, although the stack has already been updated.
			foreach (KeyValuePair<Template, SelectionBox> find in SelectionBox.selections)
			{ // there is a selectionbox with other root
				if (find.Value.cmp.guiInstance.Parent != visComponent.guiInstance.Parent) return;
				else break; // only one loop
			}
		
			SelectionBox.selected = new SelectionBox(visComponent);
			TemplateHandler.SelectTemplate(visComponent);
		}

		/// <summary>
		/// With a target form, positions are in the container's scrolled client space; e.g. client
		/// X 40, scroll 60 gives 100.
		/// </summary>
		public static List<MoveTransaction> GetMoves(ContainerComponent container, VisForm newFrm)
		{
			ScrollableControl cvs = null;
			FormTemplate form = null;
			if (container != null) cvs = container.guiInstance as ScrollableControl;
		
			List<MoveTransaction> Transactions = new List<MoveTransaction>();
			if (newFrm != null) form = newFrm.Bundle.template as FormTemplate;
			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
			{
				SelectionBox box = pair.Value;
				MoveTransaction move = new MoveTransaction(box.cmp, form);
				// A target form needs a non-null container whose control is a ScrollableControl.
				// CanvasFormula stays null when that container is the form itself.
				if (newFrm != null)
				{
					move.CanvasFormula = container is VisForm ? null : container.Bundle.template.Name;
					System.Drawing.Point parentPoint = box.blueBox.PointToScreen(new System.Drawing.Point(0, 0));
					System.Drawing.Point cvsPoint = cvs.PointToClient(parentPoint);
					move.NewLeft = cvsPoint.X + cvs.HorizontalScroll.Value;
					move.NewTop = cvsPoint.Y + cvs.VerticalScroll.Value;
				}
				else
				{
					// Without a target form, the box's relativeX and relativeY offsets are taken
					// off its location.
					move.NewLeft = box.blueBox.Left - box.relativeX;
					move.NewTop = box.blueBox.Top - box.relativeY;
				}
				Transactions.Add(move);
			}
			return Transactions;
		}

		/// <summary>
		/// Only the blue boxes change during the drag; ResizeInstancesUpdate later turns them into
		/// resize transactions.
		/// </summary>
		public static void ResizeInstances(HookResizeMode resizeMode, System.Drawing.Point point)
		{
			int diffX = point.X - Hook.StartPoint.X;
			int diffY = point.Y - Hook.StartPoint.Y;

			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
			{
				SelectionBox selBox = pair.Value;
				VisComponent cmp = selBox.cmp;
				int phyWidth = (cmp is VisForm ? (cmp.guiInstance as Form).ClientSize.Width : cmp.guiInstance.Width);
				int phyHeight = (cmp is VisForm ? (cmp.guiInstance as Form).ClientSize.Height : cmp.guiInstance.Height);
				BlueBox blue = selBox.blueBox;
				if (resizeMode == HookResizeMode.West)
				{
					// A zero offset returns at once, and because the offset is the same for every
					// box, no box is touched. A box is skipped when diffX reaches its width.
					if (diffX == 0) return;
					if (diffX >= blue.Width) continue;
					// The box starts diffX into the component and narrows by the same amount: a
					// component 100 wide dragged right by 30 gives 70, and dragged left by 20
					// gives 120.
					System.Drawing.Point p = cmp.guiInstance.PointToScreen(new System.Drawing.Point(diffX, 0));
					blue.Location = p;
					blue.Width = phyWidth - diffX;
				}
				if (resizeMode == HookResizeMode.North)
				{
					if (diffY == 0) return;
					if (diffY >= blue.Height) continue;
					System.Drawing.Point p = cmp.guiInstance.PointToScreen(new System.Drawing.Point(0, diffY));
					blue.Location = p;
					blue.Height = phyHeight - diffY;
				}
				// East and south keep the box's position and add the offset to the component's
				// size.
				if (resizeMode == HookResizeMode.East)
				{
					if (diffX == 0) return;
					blue.Width = phyWidth + diffX;
				}
				if (resizeMode == HookResizeMode.South)
				{
					if (diffY == 0) return;
					blue.Height = phyHeight + diffY;
				}
				blue.Invalidate();
			}
		}

		/// <summary>
		/// Releasing the capture first ends the drag before any transactions are sent.
		/// </summary>
		public static void ResizeInstancesUpdate()
		{
			if (Hook.mouseCapture != null)
			{
				Hook.mouseCapture.Capture = false;
				Hook.mouseCapture = null;
			}
			
			List<ResizeTransaction> Transactions = new List<ResizeTransaction>();
			
			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
			{
				SelectionBox box = pair.Value;
				ResizeTransaction resize = new ResizeTransaction(box.cmp);
				
				if(box.cmp is VisForm)
				{					
					// For a form, relativeX and relativeY are taken off the position and added
					// back to the size.
					resize.NewLeft = box.blueBox.Left - box.relativeX;
					resize.NewTop = box.blueBox.Top - box.relativeY;
					resize.NewWidth = box.blueBox.Width + 2 * box.relativeX;
					resize.NewHeight = (box.blueBox.Height + box.relativeX + box.relativeY);
				}
				else
				{
					// Other components are placed in their parent's scrolled client space, so the
					// parent must be a ScrollableControl.
					ScrollableControl canvas = box.cmp.guiInstance.Parent as ScrollableControl;
					System.Drawing.Point newPoint = box.blueBox.PointToScreen(new System.Drawing.Point(0, 0));
					System.Drawing.Point controlPoint = canvas.PointToClient(newPoint);
					// Htrim and Vtrim are the box's margin around the component; they are removed
					// from the position and twice from the size.
					resize.NewLeft = controlPoint.X + canvas.HorizontalScroll.Value + box.blueBox.Htrim;
					resize.NewTop = controlPoint.Y + canvas.VerticalScroll.Value + box.blueBox.Vtrim;
					// For example, client X 40, scroll 60 and Htrim 4 give left 104, and a box 108
					// wide gives width 100.
					resize.NewWidth = box.blueBox.Width - box.blueBox.Htrim * 2;
					resize.NewHeight = box.blueBox.Height - box.blueBox.Vtrim * 2;
				}
				Transactions.Add(resize);
			}
			if (Transactions.Count > 0)
			{
				Controller.Instance.ResizeTemplates(Transactions);
			}
		}

        public static void DeleteSelected()
		{
			List<Template> templates = new List<Template>();
			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
				templates.Add(pair.Value.tpl);
			Controller.Instance.DeleteTemplates(templates);
		}

		/// <summary>
		/// Every selection moves one pixel while its other coordinate keeps the old value. All
		/// moves go in a single MoveTemplates call, which is sent only when something is selected.
		/// </summary>
		public static void MoveOneStep(StepDirection direction)
		{
			
			List<MoveTransaction> Transactions = new List<MoveTransaction>();
			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
			{
				VisComponent cmp = pair.Value.cmp;
				MoveTransaction move = new MoveTransaction(cmp, cmp.Bundle.template.FormTpl);
				move.NewLeft = move.OldLeft;
				move.NewTop = move.OldTop;
				if (direction == StepDirection.Left)
				{
					move.NewLeft = move.OldLeft - 1;
				}
				else if (direction == StepDirection.Right)
				{
					move.NewLeft = move.OldLeft + 1;
				}
				else if (direction == StepDirection.Up)
				{
					move.NewTop = move.OldTop - 1;
				}
				else if (direction == StepDirection.Down)
				{
					move.NewTop = move.OldTop + 1;
				}
				Transactions.Add(move);
			}
			if (Transactions.Count > 0)
			{
				Controller.Instance.MoveTemplates(Transactions);
			}
		}
		
		public enum StepDirection
		{
			Left,
			Right,
			Up,
			Down
		}
	}
}
