/*
 * Handles a resize drag in the mode chosen at its start. Each mouse move resizes the instances,
 * and the release returns to the neutral state before committing the resize.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace uVisStudio.VisDesigner
{
    public class HookResizeState : HookState
    {
        private HookResizeMode hookResizeMode;

        public HookResizeState(HookResizeMode hookResizeMode)
        {
            this.hookResizeMode = hookResizeMode;
        }

        public override void MouseMove(Point point)
        {
            ResizeInstances(hookResizeMode, point);
        }

        public override void MouseLeftButtonUp(Point point)
        {
            Hook.State = new HookNeutralState();
            ResizeInstancesUpdate();
        }
    }
}
