/*
 * Handles a mouse drag that draws a new control from the selected toolbox item. The constructor
 * shows a 1×1 box at the press point, and MouseMove resizes that box to the dragged rectangle.
 * Releasing the left button closes the box and deselects the toolbox item. It then returns Hook to
 * the neutral state and hands the template, container, position and size to the controller.
 */
using System;
using System.Drawing;
using VisTool;
using uVisStudio.VisToolbox;
using System.Drawing.Drawing2D;

namespace uVisStudio.VisDesigner
{
    public class HookCreateState : HookState
    {
        private Controller controller = Controller.Instance;

        public HookCreateState(Point point)
        {
            SelectionBox.DrawingBox = new BlueBox(point, new Size(1, 1));
        }

        public override void MouseMove(Point point)
        {
            Hook.currentForm = Hook.GetClickedForm(Hook.StartPoint);
            int X = Hook.StartPoint.X < point.X ? Hook.StartPoint.X : point.X;
            int Y = Hook.StartPoint.Y < point.Y ? Hook.StartPoint.Y : point.Y;
            // Sizes are absolute differences, so dragging up or left works too; start (50,40) and
            // pointer (20,70) give a 30×30 box.
            int Width = Math.Abs(point.X - Hook.StartPoint.X);
            int Height = Math.Abs(point.Y - Hook.StartPoint.Y);

            // A pointer back on the start point gives 0×0, and the box then keeps its previous
            // size.
            if ((Width) > 0 || (Height) > 0)
            {
                SelectionBox.DrawingBox.Size = new Size(Width, Height);
                SelectionBox.DrawingBox.Invalidate();
            }
        }

        public override void MouseLeftButtonUp(Point point)
        {
            ControlInstance cont = null;
            // The form is found from the start point, not the release point, so the new control
            // belongs to the form where the drag began.
            Hook.currentForm = Hook.GetClickedForm(Hook.StartPoint);
            if (Hook.currentForm != null)
                cont = Hook.currentForm.Tag as ControlInstance;

            int width = Math.Abs(Hook.StartPoint.X - point.X);
            int height = Math.Abs(Hook.StartPoint.Y - point.Y);
            // The rectangle is normalized to its top-left corner; start (120,80) and release
            // (100,90) give (100,80), width 20, height 10.
            int initX = (Hook.StartPoint.X <= point.X) ? Hook.StartPoint.X : point.X;
            int initY = (Hook.StartPoint.Y <= point.Y) ? Hook.StartPoint.Y : point.Y;

            Point newLoc = new Point(initX, initY);

            // Read while the item is still selected; it is deselected a few lines below.
            TypeTemplate ci = VisToolboxItem.SelectedItem.ComponentInfo;

            if (SelectionBox.DrawingBox != null)
            {
                SelectionBox.DrawingBox.Close();
                SelectionBox.DrawingBox = null;
            }

            if (VisToolboxItem.IsOneSelected)
                VisToolboxItem.Deselect();

            Hook.State = new HookNeutralState();

            cont = FindContainer(cont, newLoc);

            Point p;

            // With no container the screen point is passed on unchanged; otherwise PointToClient
            // converts it to the container's client coordinates.
            if (cont == null)
                p = newLoc;
            else
                p = cont.guiInstance.PointToClient(newLoc);

            controller.TemplateDrawn(ci, cont, p, width, height);
        }
    }
}
