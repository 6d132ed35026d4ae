/*
 * Removes a named property from a template and restores it with its old formula on undo. The
 * constructor captures the TemplateProperty, so the name must exist at that point. Execute deletes
 * the property from the looked-up template if it is still present. Undo writes the saved formula
 * back under the same name, and both paths stop early when LookUp yields null.
 */
using VisTool;

namespace WinStudio {
    public class RemoveTemplatePropertyCommand : ICommand {
        private string name;
        private Template template;
        private TemplateProperty templateProperty;
        public RemoveTemplatePropertyCommand(Template template, string name) {
            this.template = template;
            this.name = name;
            // The captured property supplies the formula that Undo writes back.
            this.templateProperty = template.Properties[name];
        }
        public void Execute() {
            Template current = this.template.LookUp();
            if (current == null) { return; }
            this.template = current;
            if (this.template.Properties.ContainsKey(this.name)) {
                VisEngine.DeleteTemplateProperty(this.template, this.template.Properties[this.name]);
                UndoManager.Refresh(this.template);
                TemplateHandler.SelectTemplate(this.template);
            }
        }
        public void Undo() {
            this.template = this.template.LookUp();
            if (this.template == null) return;
            // The property is recreated by setting its formula under the original name.
            VisEngine.SetTemplateFormula(this.template, this.name, this.templateProperty.Formula);
            UndoManager.Refresh(this.template);
            TemplateHandler.SelectTemplate(this.template);
        }
    }
}
