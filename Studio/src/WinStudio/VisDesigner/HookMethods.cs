namespace WinStudio.VisDesigner
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using VisTool;

    /// <summary>
    /// Class containing auxiliary methods.
    /// </summary>
    public static class HookMethods
    {
        /// <summary>
        /// Current instance of Controller.
        /// </summary>
        static Controller controller = Controller.Instance;

        /// <summary>
        /// Determines if we are currently in some design mode or in a runtime mode.
        /// </summary>
        /// <returns>True if we are in design mode.</returns>
        public static bool IsDesignState()
        {
            // IsDesignState and IsDesignPressed differ only in MetaDesign. Here meta mode counts
            // as design with no key held.
            bool isCtrlDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.ControlDesign);
            bool isAltDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.AltDesign);
            bool isMetaDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.MetaDesign);

            // ctrl in ctrlMode  => design mode
            // ctrl in altMode   => design mode
            // ctrl in metaMode  => design mode
            // no ctrl in ctrl   => runtime mode
            // no ctrl in alt    => design mode
            // no ctrl in meta   => design mode
            return ((Hook.IsKeyPressed(Keys.ControlKey) && isCtrlDesign) ||
                    (Hook.AltPressed && isAltDesign) || isMetaDesign);
        }

        /// <summary>
        /// Determines if the control or meta key is pressed without the alt-press interference.
        /// </summary>
        /// <returns>True if we are pressing the right buttons for entering design mode.</returns>
        public static bool IsDesignPressed()
        {
            bool isCtrlDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.ControlDesign);
            bool isAltDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.AltDesign);
            bool isMetaDesign = (VisEngine.InteractionMode == VisEngine.interactionModeType.MetaDesign);

            // Unlike IsDesignState, meta mode needs Ctrl here too. In meta mode a move or resize
            // is dropped only while Ctrl is held.
            return ((Hook.IsKeyPressed(Keys.ControlKey) && isCtrlDesign) ||
                    (Hook.AltPressed && isAltDesign) || (Hook.IsKeyPressed(Keys.ControlKey) && isMetaDesign));
        }

        /// <summary>
        /// Selects and deselects component instances.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public static void Click(Point point)
        {
            Form clickedForm = Hook.GetClickedForm(point);

            if (clickedForm != null)
            {
                //// Deselect Components
                controller.Deselect();
            }
        }

        /// <summary>
        /// Sorts Components by size.
        /// </summary>
        /// <param name="Components">The components.</param>
        public static void SortComponentsBySize(ref List<VisTool.VisComponent> Components)
        {
            if (Components.Count > 1)
            {
                // SortShapes needs at least two items; with 0 or 1 it is skipped, and the copy
                // below still runs.
                SortShapes(0, Components.Count - 1, ref Components);
            }

            List<VisTool.VisComponent> finishedList = new List<VisTool.VisComponent>();
            // Copying in reverse flips the sorted order and drops duplicate references, keeping
            // the entry closest to the end.
            for (int i = Components.Count - 1; i >= 0; i--)
            {
                if (!finishedList.Contains(Components[i]))
                {
                    finishedList.Add(Components[i]);
                }
            }

            Components = finishedList;
        }

        /// <summary>
        /// Determines if the second container is the direct parent of the first.
        /// </summary>
        /// <param name="comp">The comp.</param>
        /// <param name="other">The other.</param>
        /// <returns>True if other is the direct parent.</returns>
        public static bool IsMyParentContainer(VisComponent comp, VisComponent other)
        {
            // This walks up the Canvas chain, so it is true for any ancestor, not only the direct
            // parent. Without a Canvas it returns false.
            if (comp != null && comp.Canvas != null)
            {
                if (comp.Canvas == other)
                {
                    return true;
                }

                return IsMyParentContainer(comp.Canvas, other);
            }

            return false;
        }

        /// <summary>
        /// Sorts all shapes.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <param name="Components">The components.</param>
        public static void SortShapes(int left, int right, ref List<VisTool.VisComponent> Components)
        {
            // This is a Hoare-style quicksort ordered by BiggerSize. The pivot is the middle
            // element, so an already sorted list still splits evenly.
            var i = left;
            var j = right;

            var pivot = Components[(left + right) / 2];
            do
            {
                while (Components[i].BiggerSize(Components[i], pivot))
                {
                    i++;
                }

                while (Components[j].BiggerSize(pivot, Components[j]))
                {
                    j--;
                }

                // Swapping when i equals j also moves both indices, so the loop always ends.
                if (i <= j)
                {
                    var tmp = Components[i];
                    Components[i] = Components[j];
                    Components[j] = tmp;

                    i++;
                    j--;
                }
            }
            while (i <= j);

            if (left < j)
            {
                SortShapes(left, j, ref Components);
            }

            if (i < right)
            {
                SortShapes(i, right, ref Components);
            }
        }

        /// <summary>
        /// Selects components with ctrl click next removes lower bigger components.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public static void DesignClick(Point point)
        {
            Form clickedForm = Hook.GetClickedForm(point);

            if (clickedForm == null)
            {
                return;
            }

            List<VisComponent> clickedComps =
                Hook.GetClickedInstances(clickedForm, point);

            if (clickedComps.Count == 0)
            {
                return;
            }

            SortComponentsBySize(ref clickedComps);

            // Clicking the same spot again cycles through the stack of components under it. Each
            // click steps latestIndex down one and wraps from 0 back to the last entry.
            int count = SelectionBox.latestClicked.Count - 1;
            VisComponent comp = clickedComps[clickedComps.Count - 1];
            List<VisComponent> returnList = new List<VisComponent>();

            // A click counts as a repeat when the topmost component found now is the same as the
            // last entry of the previous stack.
            if (count >= 0 && SelectionBox.latestClicked[count] == comp)
            {
                SelectionBox.latestIndex--;
                if (SelectionBox.latestIndex < 0)
                {
                    SelectionBox.latestIndex = count;
                }

                VisComponent newComp = SelectionBox.latestClicked[SelectionBox.latestIndex];
                returnList.Add(newComp);
            }
            else
            {
                // A new spot replaces the stack and starts from its last entry, the one just
                // selected.
                SelectionBox.latestClicked = clickedComps;
                SelectionBox.latestIndex = clickedComps.Count - 1;
                returnList.Add(comp);
            }

            SelectionBox.Instance().ShowInstances(returnList);

            if (returnList.Count == 1)
            {
                TemplateHandler.SelectTemplate(returnList[0]);
            }
        }

        /// <summary>
        /// Updates the current moved templates not only spawned in the form.
        /// </summary>
        public static void MoveInstancesUpdate()
        {
            SelectionBox box = SelectionBox.Instance();
            var transactions = new List<MoveTransaction>();

            foreach (VisComponent comp in box.GetInstances())
            {
                var trans = new MoveTransaction(comp);
                Rectangle rect = Utility.GetRectangle(comp);

                trans.CurrentLeft = rect.Left;
                trans.CurrentTop = rect.Top;
                // The right and bottom edges are exclusive: left + width and top + height.
                trans.CurrentRight = rect.Left + rect.Width;
                trans.CurrentBottom = rect.Top + rect.Height;

                transactions.Add(trans);
            }

            if (transactions.Count > 0)
            {
                controller.MoveTemplates(transactions);
            }
        }

        /// <summary>
        /// Updates the current moved templates not only spawned in the form.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void MoveInstancesUpdate(VisComponent container)
        {
            SelectionBox box = SelectionBox.Instance();
            var transactions = new List<MoveTransaction>();

            foreach (VisComponent comp in box.GetInstances())
            {
                var trans = new MoveTransaction(comp);
                // The component's screen origin is converted into the target container's
                // coordinates. Width and height come from the sizes stored when the drag began,
                // not from the current size.
                var point = comp.PointToScreen(new Point(0, 0));
                var p = container.PointToClient(point);
                trans.Container = container.Bundle.template;
                trans.CurrentLeft = p.X;
                trans.CurrentTop = p.Y;
                trans.CurrentRight = p.X + Hook.CIInfo[comp].Width;
                trans.CurrentBottom = p.Y + Hook.CIInfo[comp].Height;

                transactions.Add(trans);
            }

            if (transactions.Count > 0)
            {
                controller.MoveTemplates(transactions);
            }
        }

        /// <summary>
        /// Moves selected components by current cursor position.
        /// </summary>
        /// <param name="point">The current cursor position</param>
        public static void MoveInstances(Point point)
        {
            // The offset is measured from the press point and applied to each component's starting
            // rectangle from CIInfo, so errors do not add up across mouse moves.
            int deltaX = point.X - Hook.StartPoint.X;
            int deltaY = point.Y - Hook.StartPoint.Y;

            SelectionBox box = SelectionBox.Instance();

            foreach (VisComponent comp in box.GetInstances())
            {
                var rect = Hook.CIInfo[comp];

                int left = rect.Left + deltaX;
                int top = rect.Top + deltaY;

                Utility.MoveOnScreen(comp, left, top);
            }

            box.UpdateSelection();
        }

        /// <summary>
        /// Resizes selected components to new size.
        /// </summary>
        /// <param name="resizeMode">The resize mode.</param>
        /// <param name="point">The current cursor position</param>
        public static void ResizeInstances(HookResizeMode resizeMode, Point point)
        {
            int deltaX = point.X - Hook.StartPoint.X;
            int deltaY = point.Y - Hook.StartPoint.Y;

            SelectionBox box = SelectionBox.Instance();

            foreach (VisComponent comp in box.GetInstances())
            {
                var rect = Hook.CIInfo[comp];

                int left = rect.Left;
                int top = rect.Top;
                int width = rect.Width;
                int height = rect.Height;

                if (resizeMode == HookResizeMode.West)
                {
                    // A West drag that would reach or pass the right edge skips that component for
                    // this event instead of giving it zero or negative width. Example: width 50
                    // and a deltaX of 50 or more.
                    if (rect.Left + deltaX >= rect.Left + rect.Width)
                    {
                        continue;
                    }

                    left = rect.Left + deltaX;
                    width = rect.Width - deltaX;
                }

                if (resizeMode == HookResizeMode.North)
                {
                    // North uses the same rule on height, so the top edge never reaches the
                    // bottom.
                    if (rect.Top + deltaY >= rect.Top + rect.Height)
                    {
                        continue;
                    }

                    top = rect.Top + deltaY;
                    height = rect.Height - deltaY;
                }

                // East and South have no such check, so a large negative delta can give zero or
                // negative width or height.
                if (resizeMode == HookResizeMode.East)
                {
                    left = rect.Left;
                    width = rect.Width + deltaX;
                }

                if (resizeMode == HookResizeMode.South)
                {
                    top = rect.Top;
                    height = rect.Height + deltaY;
                }

                Utility.MoveOnScreen(comp, left, top, width, height);
            }

            box.UpdateSelection();
        }

        /// <summary>
        /// Updates the resize instances.
        /// </summary>
        public static void ResizeInstancesUpdate()
        {
            SelectionBox box = SelectionBox.Instance();
            var transactions = new List<ResizeTransaction>();

            foreach (VisComponent comp in box.GetInstances())
            {
                var trans = new ResizeTransaction(comp);
                Rectangle rect = Utility.GetRectangle(comp);

                trans.CurrentLeft = rect.Left;
                trans.CurrentTop = rect.Top;
                trans.CurrentWidth = rect.Width;
                trans.CurrentHeight = rect.Height;

                transactions.Add(trans);
            }

            if (transactions.Count > 0)
            {
                controller.ResizeTemplates(transactions);
            }
        }

        /// <summary>
        /// An enum for key movement.
        /// </summary>
        public enum ChangeDirection
        {
            /// <summary>
            /// Left.
            /// </summary>
            Left = 0,

            /// <summary>
            /// Right.
            /// </summary>
            Right = 1,

            /// <summary>
            /// Up.
            /// </summary>
            Up = 2,

            /// <summary>
            /// Down.
            /// </summary>
            Down = 3
        }

        /// <summary>
        /// Updates all current movments by 1 pixel in any direction.
        /// </summary>
        /// <param name="direction">The change direction.</param>
        public static void MoveInstancesUpdate(HookMethods.ChangeDirection direction)
        {
            SelectionBox box = SelectionBox.Instance();
            var transactions = new List<MoveTransaction>();

            foreach (VisComponent comp in box.GetInstances())
            {
                var trans = new MoveTransaction(comp);
                Rectangle rect = Utility.GetRectangle(comp);

                trans.CurrentLeft = rect.Left;
                trans.CurrentTop = rect.Top;
                trans.CurrentRight = rect.Left + rect.Width;
                trans.CurrentBottom = rect.Top + rect.Height;

                // Arrow keys move the selection by exactly 1 pixel and record it as a move
                // transaction. A component at left 10 goes to left 9 and right 9 + width.
                switch (direction)
                {
                    case ChangeDirection.Left:
                        {
                            trans.CurrentLeft = rect.Left - 1;
                            trans.CurrentRight = rect.Right - 1;
                            break;
                        }

                    case ChangeDirection.Right:
                        {
                            trans.CurrentLeft = rect.Left + 1;
                            trans.CurrentRight = rect.Right + 1;
                            break;
                        }

                    case ChangeDirection.Up:
                        {
                            trans.CurrentTop = rect.Top - 1;
                            trans.CurrentBottom = rect.Bottom - 1;
                            break;
                        }

                    case ChangeDirection.Down:
                        {
                            trans.CurrentTop = rect.Top + 1;
                            trans.CurrentBottom = rect.Bottom + 1;
                            break;
                        }
                }

                transactions.Add(trans);
            }

            if (transactions.Count > 0)
            {
                controller.MoveTemplates(transactions);
            }
        }
    }

    /// <summary>
    /// Template movment class.
    /// </summary>
    public class MoveTransaction
    {
        /// <summary>
        /// The VisComponent.
        /// </summary>
        public VisComponent Instance;

        /// <summary>
        /// The container.
        /// </summary>
        public VisTool.Template Container;

        /// <summary>
        /// Current Template.
        /// </summary>
        public VisTool.Template Template;

        /// <summary>
        /// The before container.
        /// </summary>
        public string BeforeContainer;

        /// <summary>
        /// The left.
        /// </summary>
        public string LeftFormula = string.Empty;

        /// <summary>
        /// The top.
        /// </summary>
        public string TopFormula = string.Empty;

        /// <summary>
        /// The right.
        /// </summary>
        public string RightFormula = string.Empty;

        /// <summary>
        /// The bottom.
        /// </summary>
        public string BottomFormula = string.Empty;

        /// <summary>
        /// The canvas.
        /// </summary>
        public string CanvasFormula = string.Empty;

        /// <summary>
        /// Current left position.
        /// </summary>
        public int CurrentLeft;

        /// <summary>
        /// Current top position.
        /// </summary>
        public int CurrentTop;

        /// <summary>
        /// Current right position.
        /// </summary>
        public int CurrentRight;

        /// <summary>
        /// Current bottom position.
        /// </summary>
        public int CurrentBottom;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveTransaction"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public MoveTransaction(VisComponent instance)
        {
            this.Instance = instance;
            this.Template = instance.Bundle.template;
            // BeforeContainer starts null, and the formula fields keep the template's old position
            // formulas, so the controller can restore them.
            this.BeforeContainer = null;

            if (this.Template.PropLeft != null)
            {
                this.LeftFormula = this.Template.PropLeft.Formula;
            }

            if (this.Template.PropTop != null)
            {
                this.TopFormula = this.Template.PropTop.Formula;
            }

            if (this.Template.PropRight != null)
            {
                this.RightFormula = this.Template.PropRight.Formula;
            }

            if (this.Template.PropBottom != null)
            {
                this.BottomFormula = this.Template.PropBottom.Formula;
            }

            // Canvas is read from the Properties map by name, because the template has no typed
            // accessor for it here.
            if (this.Template.Properties.ContainsKey("Canvas"))
            {
                this.CanvasFormula = this.Template.Properties["Canvas"].Formula;
            }
        }
    }

    /// <summary>
    /// Resize transactions class.
    /// </summary>
    public class ResizeTransaction
    {
        /// <summary>
        /// The VisComponent.
        /// </summary>
        public VisComponent Instance;

        /// <summary>
        /// Current Template.
        /// </summary>
        public VisTool.Template Template;

        /// <summary>
        /// The before left.
        /// </summary>
        public int BeforeLeft;

        /// <summary>
        /// The before top.
        /// </summary>
        public int BeforeTop;

        /// <summary>
        /// The before width.
        /// </summary>
        public int BeforeWidth;

        /// <summary>
        /// The before height.
        /// </summary>
        public int BeforeHeight;

        /// <summary>
        /// The current left.
        /// </summary>
        public int CurrentLeft;

        /// <summary>
        /// The current top.
        /// </summary>
        public int CurrentTop;

        /// <summary>
        /// The current width.
        /// </summary>
        public int CurrentWidth;

        /// <summary>
        /// The current height.
        /// </summary>
        public int CurrentHeight;

        /// <summary>
        /// The left
        /// </summary>
        public string LeftFormula = string.Empty;

        /// <summary>
        /// The top
        /// </summary>
        public string TopFormula = string.Empty;

        /// <summary>
        /// The right
        /// </summary>
        public string RightFormula = string.Empty;

        /// <summary>
        /// The bottom
        /// </summary>
        public string BottomFormula = string.Empty;

        /// <summary>
        /// The width
        /// </summary>
        public string WidthFormula = string.Empty;

        /// <summary>
        /// The height
        /// </summary>
        public string HeightFormula = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeTransaction"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public ResizeTransaction(VisComponent instance)
        {
            this.Instance = instance;
            this.Template = instance.Bundle.template;

            // The before values come from CIInfo, the bounds stored before the resize. CIInfo must
            // hold an entry for the instance.
            this.BeforeLeft = Hook.CIInfo[instance].Left;
            this.BeforeTop = Hook.CIInfo[instance].Top;
            this.BeforeWidth = Hook.CIInfo[instance].Width;
            this.BeforeHeight = Hook.CIInfo[instance].Height;

            if (this.Template.PropLeft != null)
            {
                this.LeftFormula = this.Template.PropLeft.Formula;
            }

            if (this.Template.PropTop != null)
            {
                this.TopFormula = this.Template.PropTop.Formula;
            }

            if (this.Template.PropRight != null)
            {
                this.RightFormula = this.Template.PropRight.Formula;
            }

            if (this.Template.PropBottom != null)
            {
                this.BottomFormula = this.Template.PropBottom.Formula;
            }

            if (this.Template.PropWidth != null)
            {
                this.WidthFormula = this.Template.PropWidth.Formula;
            }

            if (this.Template.PropHeight != null)
            {
                this.HeightFormula = this.Template.PropHeight.Formula;
            }
        }
    }
}
