/*
 * Adds an empty property with a generated name to a template, and removes it again on undo.
 * Execute replaces the stored template with its LookUp result, picks the first free "NewPropertyN"
 * key, and writes an empty formula under it. It then refreshes the form and reselects the
 * template. Undo deletes that same key, so Execute must have run first to set the name.
 */
using VisTool;

namespace WinStudio {
    public class AddNewTemplatePropertyCommand : ICommand {
        private Template template;
        private string name;
        public AddNewTemplatePropertyCommand(Template template) {
            this.template = template;
        }
        public void Execute() {
            this.template = this.template.LookUp();
            this.name = CreateUniquePropertyName(this.template);
            VisEngine.SetTemplateFormula(this.template, this.name, "");
            UndoManager.Refresh(this.template);
            TemplateHandler.SelectTemplate(this.template);
        }
        public void Undo() {
            this.template = this.template.LookUp();
            // Skipped when the generated property has already disappeared, so a second Undo does
            // nothing.
            if (this.template.Properties.ContainsKey(this.name)) {
                VisEngine.DeleteTemplateProperty(this.template, this.template.Properties[this.name]);
                UndoManager.Refresh(this.template);
                TemplateHandler.SelectTemplate(this.template);
            }
        }
        /// <summary>
        /// Counts up from 1 until a key is free. With NewProperty1 and NewProperty2 present, the
        /// checks fail for 1 and 2 and "NewProperty3" is returned.
        /// </summary>
        private string CreateUniquePropertyName(Template template) {
            int i = 1;
            while (true) {
                string key = "NewProperty" + i;
                if (!template.Properties.ContainsKey(key)) {
                    return key;
                }
                i++;
            }
        }
    }
}
