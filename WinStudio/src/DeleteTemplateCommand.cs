/*
 * Deletes a list of templates and recreates them on undo. Execute deletes each template whose
 * LookUp is non-null. Undo recreates the stored templates in order, in their own forms, but stops
 * at the first one without a parent and shows a message; templates after it stay deleted. Both
 * paths refresh through the first list entry.
 */
using VisTool;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WinStudio {
    public class DeleteTemplateCommand : ICommand {
        private List<Template> templates;
        public DeleteTemplateCommand(List<Template> templates) {
            this.templates = templates;
        }
        public void Execute() {
            foreach (Template template in this.templates) {
                Template t = template.LookUp();
                if (t != null) {
                    VisEngine.DeleteTemplate(t);
                }
            }
            // The list must not be empty, because indexing element 0 throws on an empty list.
            UndoManager.Refresh(templates[0]);
        }
        public void Undo() {
            FormTemplate form;
            foreach (Template template in this.templates) {
                form = template.FormTpl;
                // A template without a parent is treated as a form. Undo ends here without the
                // final refresh.
                if (template.ParentTemplate == null) {
                    MessageBox.Show("Cannot undo deletion of a Form. Open the vis-file instead.");
                    return;
                }
                VisEngine.CreateTemplate(template, form);                              
            }
            UndoManager.Refresh(templates[0]);
        }
    }
}
