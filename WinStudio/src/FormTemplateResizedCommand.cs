/*
 * Applies a form's new bounds to its template's edge and size formulas, and writes the saved
 * formulas back on undo. The constructor snapshots the Left, Right, Top, Bottom, Width and Height
 * formulas; a missing property leaves its snapshot as an empty string. It also keeps a
 * ControlAddress for the live instance. Execute updates only the moved edges, then resizes the
 * live form. Undo restores all six snapshots and the old size, and both paths refresh.
 */
using System.Drawing;
using VisTool;

namespace WinStudio {
    public class FormTemplateResizedCommand : ICommand {
        private Template template;
        private string LeftFormula = string.Empty;
        private string RightFormula = string.Empty;
        private string TopFormula = string.Empty;
        private string BottomFormula = string.Empty;
        private string WidthFormula = string.Empty;
        private string HeightFormula = string.Empty;
        private Rectangle beforeSize;
        private Rectangle newSize;
        /// <summary>
        /// Kept so that Execute and Undo can find the live control again through GetControl instead
        /// of holding the instance.
        /// </summary>
        private VisEngine.ControlAddress ControlAddress;

        public FormTemplateResizedCommand(FormInstance instance, Rectangle beforeSize, Rectangle newSize) {
            this.template = instance.Bundle.template;
            this.beforeSize = beforeSize;
            this.newSize = newSize;
            this.ControlAddress = new VisEngine.ControlAddress(instance);
            if (this.template.PropLeft != null) {
                this.LeftFormula = template.PropLeft.Formula;
            }
            if (this.template.PropRight != null) {
                this.RightFormula = template.PropRight.Formula;
            }
            if (this.template.PropTop != null) {
                this.TopFormula = template.PropTop.Formula;
            }
            if (this.template.PropBottom != null) {
                this.BottomFormula = template.PropBottom.Formula;
            }
            if (this.template.PropWidth != null) {
                this.WidthFormula = template.PropWidth.Formula;
            }
            if (this.template.PropHeight != null) {
                this.HeightFormula = template.PropHeight.Formula;
            }
        }

        public void Execute() {
            // Undo later uses the template stored here.
            this.template = this.template.LookUp();
            // Each moved edge is written together with its matching size. With before
            // (10,0,300,200) and new (20,0,290,200), the right edge stays at 310, so only Left
            // becomes 20 and Width 290.
            if (this.beforeSize.Left != this.newSize.Left) {
                Utility.ChangeExpressionValue(this.template.PropLeft, this.newSize.Left);
                Utility.ChangeExpressionValue(this.template.PropWidth, this.newSize.Width);
            }
            if (this.beforeSize.Top != this.newSize.Top) {
                Utility.ChangeExpressionValue(this.template.PropTop, this.newSize.Top);
                Utility.ChangeExpressionValue(this.template.PropHeight, this.newSize.Height);
            }
            // If both left and right moved, Width is written twice with the same new value.
            if (this.beforeSize.Right != this.newSize.Right) {
                Utility.ChangeExpressionValue(this.template.PropRight, this.newSize.Right);
                Utility.ChangeExpressionValue(this.template.PropWidth, this.newSize.Width);
            }
            if (this.beforeSize.Bottom != this.newSize.Bottom) {
                Utility.ChangeExpressionValue(this.template.PropBottom, this.newSize.Bottom);
                Utility.ChangeExpressionValue(this.template.PropHeight, this.newSize.Height);
            }

            // When no live control is found, only the formulas change and the on-screen form keeps
            // its size.
            VisComponent instance = this.ControlAddress.GetControl();
            if (instance != null) {
                var f = instance.FindForm();
                // The form reached through FindForm is set to the new width and height; its
                // location is left alone.
                f.Size = new Size(this.newSize.Width, this.newSize.Height);
            }

            UndoManager.Refresh(this.template);
        }

        public void Undo() {
            // The snapshots start as string.Empty, so an edge that had no property at construction
            // is written back as an empty formula.
            if (this.LeftFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Left", this.LeftFormula);
            }
            if (this.RightFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Right", this.RightFormula);
            }
            if (this.TopFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Top", this.TopFormula);
            }
            if (this.BottomFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Bottom", this.BottomFormula);
            }
            if (this.WidthFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Width", this.WidthFormula);
            }
            if (this.HeightFormula != null) {
                VisEngine.SetTemplateFormula(this.template, "Height", this.HeightFormula);
            }

            VisComponent instance = this.ControlAddress.GetControl();
            if (instance != null) {
                var f = instance.FindForm();
                // The live form returns to the width and height it had before the resize.
                f.Size = new Size(this.beforeSize.Width, this.beforeSize.Height);
            }

            UndoManager.Refresh(this.template);
        }
    }
}
