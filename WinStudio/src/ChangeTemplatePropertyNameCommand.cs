/*
 * Renames a template property, and renames it back on undo to the GUI name captured at
 * construction. If the kernel name is "NAME" in any letter case, the command changes the
 * template's type through VisEngine.ChangeTemplateType instead of renaming an entry. Otherwise it
 * renames the matching entry in the looked-up template's property map, refreshes the form and
 * reselects the template.
 */
using VisTool;

namespace WinStudio {
    public class ChangeTemplatePropertyNameCommand : ICommand {
        private string newName = null;
        private string oldName = null;
        private Property property;
        public ChangeTemplatePropertyNameCommand(Property property, string newName) {
            this.property = property;
            // Captured before any change, so Undo can restore it after Execute has renamed the
            // property.
            this.oldName = property.GetGUIName();
            this.newName = newName;
        }

        public void Execute() {
            string key = property.GetKernelName();
            // ToUpper makes the test case-insensitive, so "Name" and "name" both take the
            // type-change path.
            if (key.ToUpper().Equals("NAME")) {
                this.NameProperty(this.property, this.newName);
                return;
            }
            ChangeName(this.property, key, this.newName);
        }

        public void Undo() {
            string key = property.GetKernelName();
            if (key.ToUpper().Equals("NAME")) {
                this.NameProperty(this.property, this.oldName);
                return;
            }
            ChangeName(this.property, key, this.oldName);
        }

        private void ChangeName(Property property, string key, string value) {
            Template template = this.property.Template.LookUp();
            // The command does nothing when LookUp yields null.
            if (template == null) { return; }
            // When the key is missing the rename is skipped silently, with no refresh or
            // selection.
            if (template.Properties.ContainsKey(key)) {
                TemplateProperty templateProperty = template.Properties[key];
                VisEngine.RenameTemplateProperty(template, templateProperty, value);
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
            }
        }

        private void NameProperty(Property property, string value) {
            VisEngine.ChangeTemplateType(property.Template, value);
            UndoManager.Refresh(this.property.Template);
        }
    }
}
