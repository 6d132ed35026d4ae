using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using VisTool;
using VisLibrary;

namespace WinStudio.VisDesigner
{
	/// <summary>
	/// Rubber-band or click selection. Once a drag crosses the drag threshold the state stays in
	/// rectangle mode for the rest of the gesture, even if the pointer returns near the start.
	/// </summary>
	public class HookSelectState : HookState
	{
		private SelectionBox box = SelectionBox.Instance();
		private bool isRectangleSelecting;
		private Rectangle selectRectangle;

		public void MouseLeftButtonDown(Point point)
		{
		}
		public void MouseMove(Point point)
		{
			Form form = Hook.GetClickedForm(Hook.StartPoint);

			// isRectangleSelecting keeps the rectangle alive after the threshold is passed, so
			// moving back toward the start point does not drop out of rectangle mode.
			if (Utility.IsDragMovement(Hook.StartPoint, point) || isRectangleSelecting)
			{
				isRectangleSelecting = true;
				// Normalise the two corners so width and height are never negative. For example,
				// start (100,80) and pointer (40,120) give left 40, top 80, width 60, height 40.
				int left = (Hook.StartPoint.X < point.X) ? Hook.StartPoint.X : point.X;
				int top = (Hook.StartPoint.Y < point.Y) ? Hook.StartPoint.Y : point.Y;
				int width = Math.Abs(point.X - Hook.StartPoint.X);
				int height = Math.Abs(point.Y - Hook.StartPoint.Y);
				selectRectangle = new Rectangle(left, top, width, height);
				box.SetSelection(form, selectRectangle);
			}
		}
		/// <summary>
		/// A plain click (no drag) adds at most one new item under the point to the current
		/// selection. Repeated clicks therefore add stacked items one at a time.
		/// </summary>
		public void MouseLeftButtonUp(Point point)
		{
			if (isRectangleSelecting)
			{
				Form form = Hook.GetClickedForm(Hook.StartPoint);
				List<VisComponent> instances = Hook.GetInstances(form, selectRectangle);
				box.EndSelection();
				box.ShowInstances(instances);
				if (instances.Count == 1) TemplateHandler.SelectTemplate(instances[0]);
			}
			else
			{
				Form form = Hook.GetClickedForm(Hook.StartPoint);
				List<VisComponent> instances = Hook.GetInstances(form, point);
				List<VisComponent> showInstances = box.GetInstances();
				foreach (VisComponent instance in instances)
				{
					// Skip items already selected and add only the first unselected one, so each
					// click extends the selection by a single item.
					if (showInstances.Contains(instance)) continue;
					showInstances.Add(instance);
					break;
				}
				box.ShowInstances(showInstances);
				// The template panel follows the selection only when exactly one item is selected.
				if (showInstances.Count == 1) TemplateHandler.SelectTemplate(showInstances[0]);
			}
			// Every gesture ends by returning to the idle state, whichever branch ran.
			Hook.State = new HookNoState();
		}
	}

	/// <summary>
	/// Draws a new control from the selected toolbox item inside the dragged rectangle.
	/// </summary>
	public class HookCreateState : HookState
	{
		private DrawingBox box = DrawingBox.Instance();
		private Controller controller = Controller.Instance;
		private Rectangle rectangle;

		public void MouseLeftButtonDown(Point point)
		{
		}
		public void MouseMove(Point point)
		{
			Form form = Hook.GetClickedForm(Hook.StartPoint);
			int left = (Hook.StartPoint.X < point.X) ? Hook.StartPoint.X : point.X;
			int top = (Hook.StartPoint.Y < point.Y) ? Hook.StartPoint.Y : point.Y;
			int width = Math.Abs(point.X - Hook.StartPoint.X);
			int height = Math.Abs(point.Y - Hook.StartPoint.Y);
			rectangle = new Rectangle(left, top, width, height);
			box.Draw(form, rectangle);
		}
		public void MouseLeftButtonUp(Point point)
		{
			Form form = Hook.GetClickedForm(Hook.StartPoint);
			// The form's Tag is cast to VisComponent and used as the default parent.
			VisComponent parent = (VisComponent)form.Tag;
			int width = Math.Abs(Hook.StartPoint.X - point.X);
			int height = Math.Abs(Hook.StartPoint.Y - point.Y);
			int left = (Hook.StartPoint.X <= point.X) ? Hook.StartPoint.X : point.X;
			int top = (Hook.StartPoint.Y <= point.Y) ? Hook.StartPoint.Y : point.Y;
			Point pt = new Point(left, top);
			// The origin is the top-left corner converted to the parent's client coordinates. It
			// is recomputed if a container lies under that corner.
			Point origin = parent.PointToClient(pt);

            ComponentInfo info = VisToolbox.VisToolboxItem.SelectedItem.ComponentInfo;
			// A container under the top-left corner becomes the parent, so the new control nests
			// inside it.
			if (Utility.HasContainer(form, pt))
			{
				VisComponent container = Utility.FindContainer(form, pt);
				parent = container;
				origin = parent.PointToClient(pt);
			}
			// Areas of 50 square pixels or less count as a stray click and create nothing. For
			// example, 7x7=49 is ignored while 8x7=56 creates a control.
			if (width * height > FormInteraction.MinRectangleSize) controller.ControlTemplateDrawn(info, parent, origin, width, height);
			box.EndDraw();
            // The toolbox item is cleared after one draw, so each toolbox pick draws at most one
            // control.
            if (VisToolbox.VisToolboxItem.IsOneSelected) VisToolbox.VisToolboxItem.Deselect();
			Hook.State = new HookNoState();
		}
	}

	public class HookMethods
	{
		private static Controller controller = Controller.Instance;

		public static bool IsDesignState()
		{
			bool controlDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.ControlTemplateDesigning);
			bool panelDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.PanelTemplateDesigning);
			bool visDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.VIS);
			// In VIS mode design is always on. The other two modes need Ctrl or Alt respectively.
			bool designState = (Hook.IsKeyPressed(System.Windows.Forms.Keys.ControlKey) && controlDesigning != false) || 
							   (Hook.AltPressed && panelDesigning != false) || 
							   ( visDesigning);
			return designState;
		}
		public static bool IsDesignPressed()
		{
			bool controlDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.ControlTemplateDesigning);
			bool panelDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.PanelTemplateDesigning);
			bool visDesigning = (VisEngine.InteractionMode == VisEngine.interactionModeType.VIS);

			// Unlike IsDesignState, VIS mode here also requires Ctrl.
			bool designPressed = (Hook.IsKeyPressed(System.Windows.Forms.Keys.ControlKey) && controlDesigning != false) || 
							     (Hook.AltPressed && panelDesigning != false) || 
							     (Hook.IsKeyPressed(System.Windows.Forms.Keys.ControlKey) && visDesigning);
			return designPressed;
		}

		public static void Click(Point point)
		{
			Form form = Hook.GetClickedForm(point);

			if (form != null)
			{
				controller.Deselect();
			}
		}
		/// <summary>
		/// Clicking repeatedly on the same spot cycles through the stacked items under the point.
		/// When exactly one of them is selected, the next one is chosen, wrapping from the last
		/// back to the first.
		/// </summary>
		public static void DesignClick(Point point)
		{
			Form form = Hook.GetClickedForm(point);

			if (form != null)
			{
				SelectionBox box = SelectionBox.Instance();
				List<VisComponent> underPoint = Hook.GetInstances(form, point);

				// Nothing under the point leaves the current selection unchanged.
				if (underPoint.Count == 0) return;

				VisComponent selectionBefore = null;
				if (box.GetInstances().Count == 1) selectionBefore = box.GetInstances()[0];

				List<VisComponent> selection = new List<VisComponent>();

				if (underPoint.Contains(selectionBefore))
				{
					int i = underPoint.IndexOf(selectionBefore);
					i = i + 1;
					// Wrap around, so three stacked items cycle 0,1,2,0.
					if (i == underPoint.Count) i = 0;
					VisComponent current = underPoint[i];
					selection.Add(current);
				}
				else
				{
					selection.Add(underPoint[0]);
				}
				
				box.ShowInstances(selection);
				if (selection.Count == 1) TemplateHandler.SelectTemplate(selection[0]);
			}
		}
		/// <summary>
		/// Commits the positions currently shown on screen as one move transaction per selected
		/// item. Empty selections send nothing.
		/// </summary>
		public static void MoveInstancesUpdate()
		{
			SelectionBox box = SelectionBox.Instance();
			List<MoveTransaction> transactions = new List<MoveTransaction>();
			foreach (VisComponent instance in box.GetInstances())
			{
				MoveTransaction transaction = new MoveTransaction(instance);
				Rectangle rect = Utility.GetRectangle(instance);
				transaction.CurrentLeft = rect.Left;
				transaction.CurrentTop = rect.Top;
				transaction.CurrentRight = rect.Left + rect.Width;
				transaction.CurrentBottom = rect.Top + rect.Height;
				transactions.Add(transaction);
			}
			if (transactions.Count > 0) controller.MoveTemplates(transactions);
		}
		/// <summary>
		/// Reparents the selection into the container. Screen position is converted to container
		/// client coordinates, and the size is taken from the rectangles recorded at gesture start.
		/// </summary>
		public static void MoveInstancesUpdate(VisComponent container)
		{
			SelectionBox box = SelectionBox.Instance();
			List<MoveTransaction> transactions = new List<MoveTransaction>();
			foreach (VisComponent instance in box.GetInstances())
			{
				MoveTransaction transaction = new MoveTransaction(instance);
				Point pt = instance.PointToScreen(new Point(0, 0));
				Point clientPoint = container.PointToClient(pt);

				transaction.Container = container.Bundle.template;
				transaction.CurrentLeft = clientPoint.X;
				transaction.CurrentTop = clientPoint.Y;
				transaction.CurrentRight = clientPoint.X + Hook.CIInfo[instance].Width;
				transaction.CurrentBottom = clientPoint.Y + Hook.CIInfo[instance].Height;
				transactions.Add(transaction);
			}
			if (transactions.Count > 0) controller.MoveTemplates(transactions);
		}
		/// <summary>
		/// Live drag preview. Each item is offset from its rectangle recorded at gesture start, not
		/// from its current position, so movement never accumulates across MouseMove calls.
		/// </summary>
		public static void MoveInstances(Point point)
		{
			int deltaX = point.X - Hook.StartPoint.X;
			int deltaY = point.Y - Hook.StartPoint.Y;
			SelectionBox box = SelectionBox.Instance();
			
			foreach (VisComponent instance in box.GetInstances())
			{
				Rectangle oldRect = Hook.CIInfo[instance];
				int left = oldRect.Left + deltaX;
				int top = oldRect.Top + deltaY;
				Utility.MoveOnScreen(instance, left, top);
			}
			box.UpdateSelection();
		}
		/// <summary>
		/// Live resize preview from a single edge, measured against the rectangles recorded at
		/// gesture start.
		/// </summary>
		public static void ResizeInstances(HookResizeMode resizeMode, Point point)
		{
			int deltaX = point.X - Hook.StartPoint.X;
			int deltaY = point.Y - Hook.StartPoint.Y;
			SelectionBox box = SelectionBox.Instance();
			foreach (VisComponent instance in box.GetInstances())
			{
				Rectangle oldRect = Hook.CIInfo[instance];
				int left = oldRect.Left;
				int top = oldRect.Top;
				int width = oldRect.Width;
				int height = oldRect.Height;
				if (resizeMode == HookResizeMode.West)
				{
					// Items whose west edge would reach or pass the east edge keep their previous
					// preview size. For example, width 30 with deltaX 30 is skipped.
					if (oldRect.Left + deltaX >= oldRect.Left + oldRect.Width) continue;
					left = oldRect.Left + deltaX;
					width = oldRect.Width - deltaX;
				}
				if (resizeMode == HookResizeMode.North)
				{
					if (oldRect.Top + deltaY >= oldRect.Top + oldRect.Height) continue;
					top = oldRect.Top + deltaY;
					height = oldRect.Height - deltaY;
				}
				if (resizeMode == HookResizeMode.East)
				{
					left = oldRect.Left;
					width = oldRect.Width + deltaX;
				}
				if (resizeMode == HookResizeMode.South)
				{
					top = oldRect.Top;
					height = oldRect.Height + deltaY;
				}
				Utility.MoveOnScreen(instance, left, top, width, height);
			}
			box.UpdateSelection();
		}
		public static void ResizeInstancesUpdate()
		{
			SelectionBox box = SelectionBox.Instance();
			List<ResizeTransaction> transactions = new List<ResizeTransaction>();
			foreach (VisComponent instance in box.GetInstances())
			{
				ResizeTransaction transaction = new ResizeTransaction(instance);
				Rectangle rect = Utility.GetRectangle(instance);
				transaction.CurrentLeft = rect.Left;
				transaction.CurrentTop = rect.Top;
				transaction.CurrentWidth = rect.Width;
				transaction.CurrentHeight = rect.Height;
				transactions.Add(transaction);
			}
			if (transactions.Count > 0) controller.ResizeTemplates(transactions);
		}

		public enum ChangeDirection { Left, Right, Up, Down }
		/// <summary>
		/// Keyboard nudge: shifts both opposite edges by one pixel so the size is kept.
		/// </summary>
		public static void MoveInstancesUpdate(ChangeDirection direction)
		{
			SelectionBox box = SelectionBox.Instance();
			List<MoveTransaction> transactions = new List<MoveTransaction>();
			foreach (VisComponent instance in box.GetInstances())
			{
				MoveTransaction transaction = new MoveTransaction(instance);
				Rectangle rect = Utility.GetRectangle(instance);
				transaction.CurrentLeft = rect.Left;
				transaction.CurrentTop = rect.Top;
				transaction.CurrentRight = rect.Left + rect.Width;
				transaction.CurrentBottom = rect.Top + rect.Height;
				if(direction == ChangeDirection.Left)
				{
					transaction.CurrentLeft = rect.Left - 1;
					transaction.CurrentRight = rect.Right - 1;
				}
				else if(direction == ChangeDirection.Right)
				{
					transaction.CurrentLeft = rect.Left + 1;
					transaction.CurrentRight = rect.Right + 1;
				}
				else if(direction == ChangeDirection.Up)
				{
					transaction.CurrentTop = rect.Top - 1;
					transaction.CurrentBottom = rect.Bottom - 1;
				}
				else if(direction == ChangeDirection.Down)
				{
					transaction.CurrentTop = rect.Top + 1;
					transaction.CurrentBottom = rect.Bottom + 1;
				}
				transactions.Add(transaction);
			}
			if (transactions.Count > 0) controller.MoveTemplates(transactions);
		}
	}

	public class MoveTransaction
	{
		public VisComponent Instance;
		public VisTool.Template Container;
		public VisTool.Template Template;
		public string LeftFormula = string.Empty;
		public string TopFormula = string.Empty;
		public string RightFormula = string.Empty;
		public string BottomFormula = string.Empty;
		public string CanvasFormula = string.Empty;
		public string BeforeContainer;
		public int CurrentLeft;
		public int CurrentTop;
		public int CurrentRight;
		public int CurrentBottom;
		/// <summary>
		/// Captures the existing layout formulas before the move. Missing properties keep an empty
		/// string.
		/// </summary>
		public MoveTransaction(VisComponent instance)
		{
			Instance = instance;
			Template = instance.Bundle.template;
			BeforeContainer = null;
			if (Template.PropLeft != null) LeftFormula = Template.PropLeft.Formula;
			if (Template.PropTop != null) TopFormula = Template.PropTop.Formula;
			if (Template.PropRight != null) RightFormula = Template.PropRight.Formula;
			if (Template.PropBottom != null) BottomFormula = Template.PropBottom.Formula;
			if (Template.Properties.ContainsKey("Canvas")) CanvasFormula = Template.Properties["Canvas"].Formula;
		}
	}

	public class ResizeTransaction
	{
		public VisComponent Instance;
		public VisTool.Template Template;
		public string LeftFormula = string.Empty;
		public string TopFormula = string.Empty;
		public string RightFormula = string.Empty;
		public string BottomFormula = string.Empty;
		public string WidthFormula = string.Empty;
		public string HeightFormula = string.Empty;
		public int BeforeLeft;
		public int BeforeTop;
		public int BeforeWidth;
		public int BeforeHeight;
		public int CurrentLeft;
		public int CurrentTop;
		public int CurrentWidth;
		public int CurrentHeight;
		/// <summary>
		/// The "before" geometry comes from the rectangles recorded at gesture start, so it must be
		/// created before those records are replaced.
		/// </summary>
		public ResizeTransaction(VisComponent instance)
		{
			Instance = instance;
			Template = instance.Bundle.template;
			BeforeLeft = Hook.CIInfo[instance].Left;
			BeforeTop = Hook.CIInfo[instance].Top;
			BeforeWidth = Hook.CIInfo[instance].Width;
			BeforeHeight = Hook.CIInfo[instance].Height;
			if (Template.PropLeft != null) LeftFormula = Template.PropLeft.Formula;
			if (Template.PropTop != null) TopFormula = Template.PropTop.Formula;
			if (Template.PropRight != null) RightFormula = Template.PropRight.Formula;
			if (Template.PropBottom != null) BottomFormula = Template.PropBottom.Formula;
			if (Template.PropWidth != null) WidthFormula = Template.PropWidth.Formula;
			if (Template.PropHeight != null) HeightFormula = Template.PropHeight.Formula;
		}
	}
}
