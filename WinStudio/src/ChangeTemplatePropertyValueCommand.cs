/*
 * Sets a template property's formula and restores the formula captured at construction on undo.
 * Each write marks the owning form dirty, sets the formula and refreshes. For DATASOURCE or ROWS,
 * Execute first saves the Left and Top formulas, and DatasourceProperty may append offsets to
 * them. Undo writes the saved Left and Top back before restoring the old value.
 */
using System.Windows.Forms;
using VisTool;

namespace WinStudio {
    public class ChangeTemplatePropertyValueCommand : ICommand {
        private string value = null;
        private Property property = null;
        private string oldValue = null;
        private string oldLeft = null;
        private string oldTop = null;
        public ChangeTemplatePropertyValueCommand(Property property, string value) {
            this.property = property;
            this.oldValue = property.GetFormula();
            this.value = value;
        }
        public void Execute() {
            string key = property.GetKernelName();
            if (key.ToUpper().Equals("DATASOURCE") || key.ToUpper().Equals("ROWS")) {
                // The snapshot is stored as null when the template has no Left (or Top) property,
                // and Undo passes it to SetTemplateFormula unchanged.
                this.oldLeft = this.property.Template.PropLeft == null ? null : this.property.Template.PropLeft.Formula;
                this.oldTop = this.property.Template.PropTop == null ? null : this.property.Template.PropTop.Formula;
                this.DatasourceProperty(this.property, this.value);
                return;
            }
            ChangeTemplatePropertyValue(this.property, this.value);
        }
        public void Undo() {
            string key = property.GetKernelName();
            // The edge formulas go back first, then the value itself, through the same path
            // Execute uses for ordinary properties.
            if (key.ToUpper().Equals("DATASOURCE") || key.ToUpper().Equals("ROWS")) {
                VisEngine.SetTemplateFormula(this.property.Template, "Left", this.oldLeft);
                VisEngine.SetTemplateFormula(this.property.Template, "Top", this.oldTop);
                ChangeTemplatePropertyValue(this.property, this.oldValue);
                return;
            }
            ChangeTemplatePropertyValue(this.property, this.oldValue);
        }

        /// <summary>
        /// Index offsets are appended only when all four edges are simple formulas, and undo
        /// restores the edge formulas held before execution.
        /// </summary>
        private void DatasourceProperty(Property property, string value) {
            Template template = this.property.Template;
            bool leftRightComplex = Utility.IsComplexFormula(template.PropLeft) || Utility.IsComplexFormula(template.PropRight);
            bool topBottomComplex = Utility.IsComplexFormula(template.PropTop) || Utility.IsComplexFormula(template.PropBottom);
            if (!leftRightComplex && !topBottomComplex) {
                // The text is appended to the existing formula. A Left of "10" becomes
                // "10+index*25", and the same happens to Top. Right and Bottom are checked above
                // but never rewritten.
                VisEngine.SetTemplateFormula(template, "Left", template.PropLeft.Formula + "+index*25");
                VisEngine.SetTemplateFormula(template, "Top", template.PropTop.Formula + "+index*25");
            }
            ChangeTemplatePropertyValue(this.property, value);
        }

        private void ChangeTemplatePropertyValue(Property property, string value) {
            Template template = property.Template;
            string name = property.GetKernelName();
            // The dirty flag is set on every value change; SaveFormCommand returns without writing
            // when the flag is false.
            template.FormTpl.IsDirty = true;
            VisEngine.SetTemplateFormula(template, name, value);
            UndoManager.Refresh(template);
        }
    }
}
