namespace WinStudio.VisDesigner
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using VisPropertyBox;

    using VisTool;
    using VisTool.Controls;
    using VisToolbox;

    /// <summary>
    /// Contains all Hook States.
    /// </summary>
    public class HookStates
    {
    }

    /// <summary>
    /// Standard State, no events recognised.
    /// </summary>
    public class HookNoState : HookState
    {
        /// <summary>
        /// Instance of the SelectionBox.
        /// </summary>
        private SelectionBox box = SelectionBox.Instance();

        /// <summary>
        /// Synchronizes MouseLeftButtonDown Events.
        /// True if leftmousebutton down started movementState.
        /// </summary>
        private bool testMoveState = false;

        /// <summary>
        /// True if someone clicked in Point mode.
        /// </summary>
        private bool pointClicked = false;

        /// <summary>
        /// Checks if a selected Component was clicked or release for resizing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonDown(Point point)
        {
            // Only a press on a designer form starts anything; elsewhere the hook leaves
            // CatchEvents as it is.
            var clickedForm = Hook.GetClickedForm(point);

            if (clickedForm != null && Utility.IsDesignMode())
            {
                // Test for resize
                HookResizeMode resizeMode = this.box.ResizeMode(point);

                // only if one is selected
                if (VisToolboxItem.SelectedItem != null && Utility.IsDesignMode())
                {
                    Hook.CatchEvents = true;
                    Hook.State = new HookCreateState();
                }
                else if (resizeMode != HookResizeMode.Nothing)
                {
                    Hook.CatchEvents = true;
                    Hook.State = new HookResizeState(resizeMode);
                }
                else if (this.box.IsMoveable(point))
                {
                    Hook.CatchEvents = true;
                    // This does not change state yet. The move state starts only in MouseMove,
                    // once the drag passes the IsDragMovement threshold, so a plain click stays a
                    // click.
                    this.testMoveState = true;
                }
                else if (HookMethods.IsDesignState())
                {
                    // Catching the event here lets MouseLeftButtonUp run DesignClick, rather than
                    // passing the click to the runtime component.
                    Hook.CatchEvents = true;
                }
                else if (Hook.IsKeyPressed(Keys.ShiftKey))
                {
                    Hook.CatchEvents = true;
                    Hook.State = new HookSelectState();
                }
                else if (this.box.IsPointClicked(point))
                {
                    Hook.CatchEvents = true;
                    this.pointClicked = true;
                }
            }
        }

        /// <summary>
        /// Changes cursor icon if drawing or resizing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseMove(Point point)
        {
            if (VisToolboxItem.SelectedItem != null && Utility.IsDesignMode())
            {
                // Outside any designer form the cursor is left alone and events are not caught, so
                // other windows still work while a toolbox item is armed.
                if (Hook.GetClickedForm(point) == null)
                {
                    return;
                }

                Cursor.Current = Cursors.Cross;
                Hook.CatchEvents = true;

                return;
            }

            // testMoveState is set only when the press landed on a movable selection. This is
            // where a press becomes a drag.
            if (this.testMoveState && Utility.IsDragMovement(Hook.StartPoint, point))
            {
                Hook.State = new HookMoveState();
                this.testMoveState = false;
                return;
            }

            HookResizeMode resizeMode = this.box.ResizeMode(point);

            switch (resizeMode)
            {
                // West and East fall through to the HSplit check below, which does not match them,
                // and then end at CatchEvents = true.
                case HookResizeMode.West:
                case HookResizeMode.East:
                    Cursor.Current = Cursors.VSplit;
                    break;

                case HookResizeMode.Nothing:
                    if (this.box.IsMoveable(point))
                    {
                        Cursor.Current = Cursors.Hand;
                        Hook.CatchEvents = true;
                    }

                    // With no handle under the cursor, events are caught only over a movable
                    // selection. Otherwise the mouse goes through to the form.
                    return;
            }

            if (resizeMode == HookResizeMode.North || resizeMode == HookResizeMode.South)
            {
                Cursor.Current = Cursors.HSplit;
            }

            Hook.CatchEvents = true;
        }

        /// <summary>
        /// Finishes testing for movementstate, selects and deselects a clicked instance.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonUp(Point point)
        {
            // Any exception from the click handlers is swallowed, so the flags below are always
            // reset and the next press starts clean.
            try
            {
                if (this.pointClicked)
                {
                    box.Click(point);
                }
                else if (HookMethods.IsDesignState())
                {
                    HookMethods.DesignClick(point);
                }
                else
                {
                    HookMethods.Click(point);
                }
            }
            catch (Exception)
            {
            }

            this.testMoveState = false;
            this.pointClicked = false;
        }
    }

    /// <summary>
    /// After moving a component.
    /// </summary>
    public class HookMoveState : HookState
    {
        /// <summary>
        /// Nothing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonDown(Point point)
        {
        }

        /// <summary>
        /// Moves the selected instances.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseMove(Point point)
        {
            HookMethods.MoveInstances(point);
        }

        /// <summary>
        /// Ends the movevement and updates the component.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonUp(Point point)
        {
            // Releasing while the design key is held drops the move. No transaction is recorded.
            if (!HookMethods.IsDesignPressed())
            {
                Form clickedForm = Hook.GetClickedForm(Hook.StartPoint);

                if (clickedForm == null)
                {
                    Hook.State = new HookNoState();
                    return;
                }

                var container = clickedForm.Tag as ContainerComponent;
                // The drop target is the innermost container under the release point, which may
                // differ from the one where the drag began.
                container = Utility.FindContainer(container, point);
                if (container != null)
                {
                    // Calling the container overload first records the move with the new parent,
                    // and the state is reset between the two calls.
                    HookMethods.MoveInstancesUpdate(container);
                    Hook.State = new HookNoState();
                    HookMethods.MoveInstancesUpdate();
                }
            }

            // Every path ends back in HookNoState, including a release over no container.
            Hook.State = new HookNoState();
        }
    }

    /// <summary>
    /// After resizing a component.
    /// </summary>
    public class HookResizeState : HookState
    {
        /// <summary>
        /// The current resize mode.
        /// </summary>
        private HookResizeMode hookResizeMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="HookResizeState"/> class.
        /// </summary>
        /// <param name="hookResizeMode">The hook resize mode.</param>
        public HookResizeState(HookResizeMode hookResizeMode)
        {
            this.hookResizeMode = hookResizeMode;
        }

        /// <summary>
        /// Nothing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonDown(Point point)
        {
        }

        /// <summary>
        /// Resize the selected instances.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseMove(Point point)
        {
            HookMethods.ResizeInstances(this.hookResizeMode, point);
        }

        /// <summary>
        /// After resizing finalize new size.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonUp(Point point)
        {
            // The state goes back to HookNoState before the update, so it is reset even if
            // ResizeInstancesUpdate throws.
            Hook.State = new HookNoState();

            if (!HookMethods.IsDesignPressed())
            {
                HookMethods.ResizeInstancesUpdate();
            }
        }
    }

    /// <summary>
    /// Resize a component.
    /// </summary>
    public class HookSelectState : HookState
    {
        /// <summary>
        /// Instance of the SelectionBox.
        /// </summary>
        private SelectionBox box = SelectionBox.Instance();

        /// <summary>
        /// Switches to Rectanglemode if changes the mouse point.
        /// </summary>
        private bool isRectangleSelecting = false;

        /// <summary>
        /// A Rectangle around all selected components. 
        /// </summary>
        private Rectangle selectRectangle;

        /// <summary>
        /// Nothing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonDown(Point point)
        {
        }

        /// <summary>
        /// Changes to Rectanglemode and selects all components inside the rectangle.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseMove(Point point)
        {
            var form = Hook.GetClickedForm(Hook.StartPoint);

            // Selection stays in point mode until the cursor passes the drag threshold; after that
            // it stays in rectangle mode even if the cursor returns near the start.
            if (!Utility.IsDragMovement(Hook.StartPoint, point) && !this.isRectangleSelecting)
            {
                return;
            }

            this.isRectangleSelecting = true;

            // This normalises the rectangle for any drag direction. From start (100,80) to
            // (40,120) the rectangle is X 40, Y 80, width 60, height 40.
            int left = (Hook.StartPoint.X < point.X) ? Hook.StartPoint.X : point.X;
            int top = (Hook.StartPoint.Y < point.Y) ? Hook.StartPoint.Y : point.Y;
            int width = Math.Abs(point.X - Hook.StartPoint.X);
            int height = Math.Abs(point.Y - Hook.StartPoint.Y);

            selectRectangle = new Rectangle(left, top, width, height);
            box.SetSelection(form, selectRectangle);
        }

        /// <summary>
        /// Selects and shows instances.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonUp(Point point)
        {
            if (this.isRectangleSelecting)
            {
                var form = Hook.GetClickedForm(Hook.StartPoint);
                var instances = Hook.GetInstances(form, this.selectRectangle);

                this.box.EndSelection();
                this.box.ShowInstances(instances);

                // A template is selected in the property view only when exactly one instance is
                // chosen.
                if (instances.Count == 1)
                {
                    TemplateHandler.SelectTemplate(instances[0]);
                }
            }
            else
            {
                var form = Hook.GetClickedForm(Hook.StartPoint);
                var instances = Hook.GetClickedInstances(form, point);
                var alreadySelected = this.box.GetInstances();

                // A Shift-click adds at most one new instance, the first one under the point that
                // is not selected yet. It never deselects.
                foreach (var comp in instances)
                {
                    if (!alreadySelected.Contains(comp))
                    {
                        alreadySelected.Add(comp);
                        break;
                    }
                }

                this.box.ShowInstances(alreadySelected);

                if (alreadySelected.Count == 1)
                {
                    TemplateHandler.SelectTemplate(alreadySelected[0]);
                }
            }

            Hook.State = new HookNoState();
        }
    }

    /// <summary>
    /// After creating a new component.
    /// </summary>
    public class HookCreateState : HookState
    {
        /// <summary>
        /// Current instance of the Controller.
        /// </summary>
        private Controller controller = Controller.Instance;

        /// <summary>
        /// Instance of the DrawingBox.
        /// </summary>
        private DrawingBox box = DrawingBox.Instance();

        /// <summary>
        /// A Rectangle around the selected area with drawn components. 
        /// </summary>
        private Rectangle rectangle;

        /// <summary>
        /// Nothing.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonDown(Point point)
        {
        }

        /// <summary>
        /// Draws the rectangle while mouse moves.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseMove(Point point)
        {
            var form = Hook.GetClickedForm(Hook.StartPoint);

            // This uses the same normalisation as the selection rectangle, so the rectangle can be
            // drawn in any direction.
            int left = (Hook.StartPoint.X < point.X) ? Hook.StartPoint.X : point.X;
            int top = (Hook.StartPoint.Y < point.Y) ? Hook.StartPoint.Y : point.Y;
            int width = Math.Abs(point.X - Hook.StartPoint.X);
            int height = Math.Abs(point.Y - Hook.StartPoint.Y);

            this.rectangle = new Rectangle(left, top, width, height);
            this.box.Draw(form, this.rectangle);
        }

        /// <summary>
        /// Spawns a component in the area.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public void MouseLeftButtonUp(Point point)
        {
            var form = Hook.GetClickedForm(Hook.StartPoint);
            // If the press started off any form, form is null and this throws.
            var container = form.Tag as ContainerComponent;
            var width = Math.Abs(Hook.StartPoint.X - point.X);
            var height = Math.Abs(Hook.StartPoint.Y - point.Y);

            // The top-left of the drawn rectangle, in screen coordinates, becomes the component's
            // location; width and height are its absolute extent.
            var left = Hook.StartPoint.X <= point.X ? Hook.StartPoint.X : point.X;
            var top = Hook.StartPoint.Y <= point.Y ? Hook.StartPoint.Y : point.Y;
            var getLocation = new Point(left, top);

            ////Get container Location with attention for the children of the aligncontainer
            var location = container.PointToClient(getLocation);
            var sSelected = VisToolboxItem.SelectedItem.ComponentInfo;
            // The new component goes into the innermost container at the rectangle's top-left
            // corner. If there is none, nothing is created, but the draw still ends.
            container = Utility.FindContainer(container, getLocation);
            if (container != null)
            {
                location = container.PointToClient(getLocation);
                this.controller.ControlTemplateDrawn(sSelected, container, location, width, height);
            }

            this.box.EndDraw();

            // A toolbox item is used for one drawing and is then disarmed.
            if (VisToolboxItem.IsOneSelected)
            {
                VisToolboxItem.Deselect();
            }

            Hook.State = new HookNoState();
        }
    }
}
