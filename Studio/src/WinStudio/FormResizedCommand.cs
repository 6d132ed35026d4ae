/*
 * Records and applies a resize of a designed form window. The constructor captures the form
 * template, the old and new bounds, an address for finding the control again, and the current
 * formulas of the six position and size properties. Execute writes numeric values only for the
 * edges that moved and resizes the window. Undo writes back all six captured formulas and restores
 * the old window size. Both refresh undo state and the property grids.
 */
using System.Drawing;
using VisTool;
using VisTool.VisEngine;
using System.Windows.Forms;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class FormResizedCommand : ICommand
    {
        private Template template;
        private Rectangle beforeSize;
        private Rectangle newSize;
        /// <summary>
        /// Used by Execute and Undo to fetch the control again; when GetControl returns null, the
        /// window size is left alone.
        /// </summary>
        private ControlAddress ControlAddress;
        /// <summary>
        /// Each formula stays empty when the template has no such property at construction;
        /// otherwise it holds the formula text as it was before the resize.
        /// </summary>
        private string LeftFormula = string.Empty;
        private string RightFormula = string.Empty;
        private string TopFormula = string.Empty;
        private string BottomFormula = string.Empty;
        private string WidthFormula = string.Empty;
        private string HeightFormula = string.Empty;

        public FormResizedCommand(VisForm instance, Rectangle beforeSize, Rectangle newSize)
        {
            template = instance.Bundle.template;
            this.beforeSize = beforeSize;
            this.newSize = newSize;

            ControlAddress = new ControlAddress(instance);

            if (template.PropLeft != null)
            {
                LeftFormula = template.PropLeft.Formula;
            }
            if (template.PropRight != null)
            {
                RightFormula = template.PropRight.Formula;
            }
            if (template.PropTop != null)
            {
                TopFormula = template.PropTop.Formula;
            }
            if (template.PropBottom != null)
            {
                BottomFormula = template.PropBottom.Formula;
            }
            if (template.PropWidth != null)
            {
                WidthFormula = template.PropWidth.Formula;
            }
            if (template.PropHeight != null)
            {
                HeightFormula = template.PropHeight.Formula;
            }
        }

        public void Execute()
        {
            // The stored template is replaced by its LookUp result, and the refresh at the end
            // uses that same result.
            template = template.LookUp();
            //Update Left and width.
            if (beforeSize.Left != newSize.Left)
            {
                // Moving an edge also changes the adjacent extent. For example, bounds Left 10,
                // Width 100 that become Left 5, Width 105 keep Right at 110, so only Left and
                // Width are written.
                Utility.ChangeExpressionValue(template.PropLeft, newSize.Left);
                Utility.ChangeExpressionValue(template.PropWidth, newSize.Width);
            }
            //Update Top and height.
            if (beforeSize.Top != newSize.Top)
            {
                Utility.ChangeExpressionValue(template.PropTop, newSize.Top);
                Utility.ChangeExpressionValue(template.PropHeight, newSize.Height);
            }
            //Update Right and width.
            if (beforeSize.Right != newSize.Right)
            {
                // If both the left and the right edge moved, Width is written twice with the same
                // new value.
                Utility.ChangeExpressionValue(template.PropRight, newSize.Right);
                Utility.ChangeExpressionValue(template.PropWidth, newSize.Width);
            }
            //Update Bottom and height.
            if (beforeSize.Bottom != newSize.Bottom)
            {
                Utility.ChangeExpressionValue(template.PropBottom, newSize.Bottom);
                Utility.ChangeExpressionValue(template.PropHeight, newSize.Height);
            }

            VisComponent component = this.ControlAddress.GetControl();
            if (component != null)
            {
                Form form = component.FindForm();
                // The window takes the new width and height directly; its position is not changed
                // here.
                form.Size = new System.Drawing.Size(newSize.Width, newSize.Height);
            }

            UndoManager.Refresh(template);
            PropertyBoxManager.UpdateAllGrids();
        }

        public void Undo()
        {
            template = template.LookUp();
            //Update Left. Width is dependent.
            if (LeftFormula != null)
            {
                // Each captured formula is written back, including an empty one for a property
                // that was absent at construction.
                VisEngine.CreateOrSetTemplateProperty(template, "Left", LeftFormula);
            }
            //Update Right. Width is dependent.
            if (RightFormula != null)
            {
                VisEngine.CreateOrSetTemplateProperty(template, "Right", RightFormula);
            }
            //Update Top. Height is dependent.
            if (TopFormula != null)
            {
                VisEngine.CreateOrSetTemplateProperty(template, "Top", TopFormula);
            }
            //Update Bottom. Height is dependent.
            if (BottomFormula != null)
            {
                VisEngine.CreateOrSetTemplateProperty(template, "Bottom", BottomFormula);
            }
            if (WidthFormula != null)
            {
                VisEngine.CreateOrSetTemplateProperty(template, "Width", WidthFormula);
            }
            if (HeightFormula != null)
            {
                VisEngine.CreateOrSetTemplateProperty(template, "Height", HeightFormula);
            }

            VisComponent component = this.ControlAddress.GetControl();
            if (component != null)
            {
                Form form = component.FindForm();
                // The window goes back to its recorded old width and height.
                form.Size = new System.Drawing.Size(beforeSize.Width, beforeSize.Height);
            }

            UndoManager.Refresh(template);
            PropertyBoxManager.UpdateAllGrids();
        }
    }
}
