/*
 * Handles mouse and key events while the designer is idle, choosing what a left click starts:
 * component creation, resizing, a pending move, a design click that selects, a Shift removal, or
 * clearing the selection. MouseLeftButtonDown sets testMoveState when the body of a selected box
 * is pressed. MouseMove turns that flag into HookMoveState once the pointer has travelled far
 * enough, and MouseLeftButtonUp clears it. Setting Hook.Handled to false lets the event pass
 * through to the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VisTool;
using VisForm = VisTool.FormInstance;
using uVisStudio.VisToolbox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;

namespace uVisStudio.VisDesigner
{
	public class HookNeutralState : HookState
	{
		/// <summary>
		/// Holds the selection box under the pointer; each handler reassigns it before reading it.
		/// </summary>
		private SelectionBox clicked;
		/// <summary>
		/// True only between a press on a selected box's body and either the start of a drag or the
		/// button release.
		/// </summary>
		private bool testMoveState = false;

		public override void MouseLeftButtonDown(System.Drawing.Point point)
		{
			// In view mode the designer never consumes mouse input.
			if (VisEngine.InteractionMode == VisEngine.interactionMode.viewmode)
			{
				Hook.Handled = false;
				return;
			}
			Hook.currentForm = Hook.GetClickedForm(point);
			// With a tool chosen, a click on a form, or anywhere when the tool creates a form,
			// starts creation and clears the selection.
			if (VisToolboxItem.SelectedItem != null)
			{
				// The tool's type is compared by its full type name string, so a form tool can
				// start creation even where no form is under the pointer.
				if (VisToolboxItem.SelectedItem.ComponentInfo.Type == typeof(VisForm).FullName || Hook.currentForm != null)
				{
					SelectionBox.DeleteAll();
					Hook.State = new HookCreateState(point);
					return;
				}
			}
			if (Hook.currentForm == null)
			{
				Hook.Handled = false;
				return;
			}
			clicked = SelectionBox.SelectionClicked(point);
		
			if (clicked != null)
			{
				// A design click on an already selected box replaces the whole selection with
				// whichever component DesignClick picks.
				if (IsDesignClick())
				{
					SelectionBox.DeleteAll();
					DesignClick(Hook.currentForm, point);
				}
				else if (Hook.IsKeyPressed(Keys.ShiftKey))
				{
					// A Shift-click on a selected component removes only that component from the
					// selection.
					SelectionBox.DeleteBox(clicked.tpl);
				}
				else
				{
					HookResizeMode resizeMode = clicked.ResizeMode(point);
					if (resizeMode != HookResizeMode.Nothing)
					{
						// The new state is set first; the form then captures the mouse so later
						// events reach it even if the pointer leaves the form.
						Hook.State = new HookResizeState(resizeMode);
						SelectionBox.selected = clicked;
						if (resizeMode == HookResizeMode.West || resizeMode == HookResizeMode.East)
							System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.VSplit;
						else
							System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.HSplit;
							
						SelectionBox.selected.form.Capture = true;
						Hook.mouseCapture = SelectionBox.selected.form;
					}
					else testMoveState = true;
				}
			}
			else if (IsDesignClick())
			{
				SelectionBox.DeleteAll();
				DesignClick(Hook.currentForm, point);
			}
			else if (SelectionBox.selections.Count > 0 && Hook.IsKeyPressed(Keys.ShiftKey))
			{
				// A Shift-click adds to the existing selection without clearing it, but
				// DesignClick refuses a component whose parent differs from the first selection's
				// parent.
				DesignClick(Hook.currentForm, point);
			}
			else if (SelectionBox.selections.Count > 0)
			{
				// A plain click on a form's empty area clears the selection; with nothing
				// selected, the event passes through instead.
				SelectionBox.DeleteAll();
			}
			else Hook.Handled = false;
		}

		public override void MouseMove(System.Drawing.Point point)
		{
			if (VisEngine.InteractionMode == VisEngine.interactionMode.viewmode)
			{
				Hook.Handled = false;
				return;
			}
			// View mode has already returned above, so IsDesignMode is always true here and only
			// the chosen tool matters.
			if (VisToolboxItem.SelectedItem != null && IsDesignMode())
			{
				Hook.currentForm = Hook.GetClickedForm(point);
				if (VisToolboxItem.SelectedItem.ComponentInfo.Type == typeof(VisForm).FullName)
					System.Windows.Forms.Cursor.Current = HookMoveState.cForm;
				else
				{
					// Over no form with a non-form tool, this returns without changing the cursor
					// or Hook.Handled.
					if (Hook.currentForm == null) return;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Cross;
				}
			}
			else
			{
				// Hovering over a box makes it the selected one, so the cursor hint below follows
				// the pointer.
				clicked = SelectionBox.SelectionClicked(point);
				if (clicked != null)
					SelectionBox.selected = clicked;
				SelectionBox box = SelectionBox.selected;
				ControlInstance cmp;
				if (box == null || (cmp = box.cmp) == null)
				{
					Hook.Handled = false;
					return;
				}
				if (testMoveState)
				{
					double diff = Math.Pow((Hook.StartPoint.X - point.X), 2) + Math.Pow((Hook.StartPoint.Y - point.Y), 2);
					// The threshold is a squared distance: 9 means the pointer has travelled at
					// least 3 pixels from the start point.
					if (diff >= 9)
					{
						Hook.State = new HookMoveState();
						testMoveState = false;
						if (SelectionBox.selected == null) return;
						SelectionBox.selected.form.Capture = true;
						Hook.mouseCapture = SelectionBox.selected.form;
						System.Drawing.Point p = cmp.guiInstance.PointToScreen(new System.Drawing.Point(0, 0));
						// The offset keeps the grab point under the cursor while the component is
						// dragged.
						SelectionBox.dragOffsetX = point.X - p.X;
						SelectionBox.dragOffsetY = point.Y - p.Y;
						return;
					}
				}
				// The cursor shows what a press would do: a split cursor on a resize edge, a hand
				// on a movable body, otherwise the default.
				HookResizeMode resizeMode = box.ResizeMode(point);
				if (resizeMode != HookResizeMode.Nothing)
				{
					if (resizeMode == HookResizeMode.West || resizeMode == HookResizeMode.East)
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.VSplit;
					else System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.HSplit;
				}
				else if (box.IsMoveable(point))
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
				}
				else
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					Hook.Handled = false;
				}
			}
		}

		public override void MouseLeftButtonUp(System.Drawing.Point point)
		{
			if (VisEngine.InteractionMode != VisEngine.interactionMode.viewmode)
			{
				clicked = SelectionBox.SelectionClicked(point);
				// A click-release on a selected form without dragging clears the selection.
				if (testMoveState && clicked != null && clicked.cmp is VisForm)
					SelectionBox.DeleteAll();
				testMoveState = false;
				// A release over a selection consumes the event; any other release passes through.
				if (clicked != null) return;
			}
			Hook.Handled = false;
		}

        public override void KeyDown(Keys key)
		{
			// Arrow keys and Ctrl+Delete act only when the selected component's form has focus, so
			// typing elsewhere is not captured.
			if (SelectionBox.selected != null && SelectionBox.selected.frm.guiInstance.ContainsFocus)
			{
				// Each arrow key moves every selected component by one unit through MoveOneStep.
				if (Keys.Left == key) MoveOneStep(HookState.StepDirection.Left);
				else if (Keys.Right == key) MoveOneStep(HookState.StepDirection.Right);
				else if (Keys.Up == key) MoveOneStep(HookState.StepDirection.Up);
				else if (Keys.Down == key) MoveOneStep(HookState.StepDirection.Down);
				else if (Keys.Delete == key && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) DeleteSelected();
				else Hook.Handled = false;
			}
			else Hook.Handled = false;
		}
	}
}
