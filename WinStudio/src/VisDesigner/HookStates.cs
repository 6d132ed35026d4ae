/*
 * Left-mouse state machine for the designer hook. HookNoState is the idle state: on button-down it
 * picks, in a fixed priority, whether to enter the create, resize or select state, or only set
 * flags for a pending move or click. HookMoveState and HookResizeState pass every mouse move to
 * HookMethods, commit the change on button-up unless IsDesignPressed is true, and then return to a
 * new HookNoState. Transitions happen by assigning Hook.State, and Hook.CatchEvents is set
 * wherever the hook takes the event. HookNoState's two flags carry the button-down decision to
 * later moves and the button-up, and are reset after every button-up.
 */
using System.Windows.Forms;
using System.Drawing;
using VisTool;
using WinStudio.VisExplorer;
using WinStudio.VisToolbox;

namespace WinStudio.VisDesigner
{
    public class HookStates
    {
    }
    
    #region HookNoState

    /// <summary>
    /// Represents an inactive state of the VisTool
    /// </summary>
    public class HookNoState : HookState
    {




        /// <summary>
        /// Shared selection singleton used for hit tests on handles, move areas and points.
        /// </summary>
        SelectionBox box = SelectionBox.Instance();

        /// <summary>
        /// Is fired when the left mousebutton is pressed
        /// Starts other states when a control is pressed
        /// </summary>
        /// <param name="point">Screen position where the mouse was clicked</param>
        public void MouseLeftButtonDown(System.Drawing.Point point)
        {
            
            Form form = Hook.GetClickedForm(point);
            // No form under the point, or a mode outside design mode, means nothing happens and
            // CatchEvents is left as it was.
            if (form == null || !Utility.IsDesignMode())
            {
                return;
            }

            HookResizeMode hookResizeMode = box.ResizeMode(point);
            // Branch order sets the priority: a selected toolbox item wins over a resize handle,
            // then move area, design state, Shift-select and finally a point click.
            if (VisToolboxItem.SelectedItem != null && Utility.IsDesignMode())
            {
                Hook.CatchEvents = true;
                Hook.State = new HookCreateState();
            }
            else if (hookResizeMode != HookResizeMode.Nothing)
            {
                Hook.CatchEvents = true;
                Hook.State = new HookResizeState(hookResizeMode);
            }
            else if (box.IsMoveable(point))
            {
                Hook.CatchEvents = true;
                // No move state is entered yet; MouseMove switches to it only once the pointer has
                // travelled more than 5 pixels from Hook.StartPoint.
                testMoveState = true;
            }
            else if (HookMethods.IsDesignState())
            {
                // In design state the press is only taken; the click itself is handled on
                // button-up by DesignClick.
                Hook.CatchEvents = true;
            }
            else if (Hook.IsKeyPressed(Keys.ShiftKey))
            {
                Hook.CatchEvents = true;
                Hook.State = new HookSelectState();
            }
            else if (box.IsPointClicked(point))
            {
                Hook.CatchEvents = true;
                // Makes the following button-up call box.Click instead of the HookMethods click
                // handlers.
                pointClicked = true;
            }
        }

        /// <summary>
        /// Run on every mouse movement
        /// </summary>
        /// <param name="point"></param>
        public void MouseMove(System.Drawing.Point point)
        {
            // While a toolbox item is selected, the cross cursor is shown over any form and no
            // resize or move feedback is given.
            if (VisToolboxItem.SelectedItem != null && Utility.IsDesignMode())
            {
                Form form = Hook.GetClickedForm(point);
                if (form == null)
                {
                    return;
                }
                Cursor.Current = Cursors.Cross;
                Hook.CatchEvents = true;
                return;
            }
            else if (testMoveState && Utility.IsDragMovement(Hook.StartPoint, point))
            {
                Hook.State = new HookMoveState();
                testMoveState = false;
                return;
            }
            HookResizeMode hookResizeMode = box.ResizeMode(point);
            
            switch(hookResizeMode){
                // East or West shows VSplit and then falls through to the CatchEvents line below.
                case HookResizeMode.West:case HookResizeMode.East:
                    Cursor.Current = Cursors.VSplit;
                    break;
                // Over no handle, the hand cursor is shown and the event taken only on a movable
                // point; otherwise the event is not taken.
                case HookResizeMode.Nothing:
                    if (box.IsMoveable(point))
                    {
                        Cursor.Current = Cursors.Hand;
                        Hook.CatchEvents = true;
                    }
                    return;
            }

            // North or South shows HSplit; any other resize mode keeps the current cursor but
            // still takes the event.
            if (hookResizeMode == HookResizeMode.North || hookResizeMode == HookResizeMode.South)
            {
                Cursor.Current = Cursors.HSplit;
            }
            Hook.CatchEvents = true;
        }

        /// <summary>
        /// Is fired when the left mouse button is depressed
        /// </summary>
        /// <param name="point"></param>
        public void MouseLeftButtonUp(System.Drawing.Point point)
        {
            

            // Priority on release: a pending point click, then a design click, otherwise a normal
            // click.
            if (pointClicked)
            {
                box.Click(point);
            }
            else if(HookMethods.IsDesignState()){
                HookMethods.DesignClick(point);
            }
            else
            {
                HookMethods.Click(point);
            }

            // Both flags are cleared on every release so the next press starts fresh.
            testMoveState = false;
            pointClicked = false;
        }

        private bool testMoveState = false;
        private bool pointClicked = false;
    }
    #endregion

    #region HookMoveState

    /// <summary>
    /// Represents a moving state of the vistool
    /// </summary>
    public class HookMoveState : HookState
    {
        /// <summary>
        /// Is not fired
        /// </summary>
        /// <param name="point"></param>
        public void MouseLeftButtonDown(System.Drawing.Point point)
        {

        }

        /// <summary>
        /// Is fired when the mouse is moved
        /// </summary>
        /// <param name="point"></param>
        public void MouseMove(System.Drawing.Point point)
        {
            // Every move repositions the instances being dragged to follow the pointer.
            HookMethods.MoveInstances(point);
        }

        /// <summary>
        /// Is fired when the left mouse button is depressed
        /// </summary>
        /// <param name="point"></param>
        public void MouseLeftButtonUp(System.Drawing.Point point)
        {
            
            // While IsDesignPressed is true, nothing is committed and the state simply returns to
            // idle.
            if (!HookMethods.IsDesignPressed())
            {
                // The form is looked up at the drag's start point, while the container is searched
                // at the release point.
                Form form = Hook.GetClickedForm(Hook.StartPoint);
                if (form == null)
                {
                    Hook.State = new HookNoState();
                    return;
                }

                // Dropping onto a container commits the move with that container; otherwise the
                // parameterless update is used.
                if (Utility.HasContainer(form, point))
                {
                    VisComponent container = Utility.FindContainer(form, point);
                    HookMethods.MoveInstancesUpdate(container);
                    Hook.State = new HookNoState();
                    return;
                }
                HookMethods.MoveInstancesUpdate();
            }
            Hook.State = new HookNoState();
        }
    }

    #endregion

    #region ResizeState

    public class HookResizeState : HookState
    {
        /// <summary>
        /// The resize mode chosen at button-down stays fixed for the whole drag.
        /// </summary>
        public HookResizeState(HookResizeMode hookResizeMode)
        {
            this.hookResizeMode = hookResizeMode;
        }
        public void MouseLeftButtonDown(System.Drawing.Point point)
        {
            
        }

        public void MouseMove(System.Drawing.Point point)
        {
            HookMethods.ResizeInstances(hookResizeMode,point);
        }

        public void MouseLeftButtonUp(System.Drawing.Point point)
        {
            
            // The resize is committed only when IsDesignPressed is false; in both cases the state
            // returns to idle.
            if (!HookMethods.IsDesignPressed())
            {
                HookMethods.ResizeInstancesUpdate();
            }
            Hook.State = new HookNoState();
        }


        private HookResizeMode hookResizeMode;
    }
    #endregion
}
