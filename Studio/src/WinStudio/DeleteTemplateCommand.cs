/*
 * Deletes a list of templates and recreates them on Undo. Execute resolves each stored template
 * with LookUp and deletes those still found. Undo recreates each stored template object in its
 * form, in list order. Both refresh undo state from the first list entry, so the list must not be
 * empty.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class DeleteTemplateCommand : ICommand
    {
        List<Template> templates;

        public DeleteTemplateCommand(List<Template> templates)
        {
            this.templates = templates;
        }

        public void Execute()
        {
            foreach (Template template in templates)
            {
                // Look for the correct template
                Template _template = template.LookUp();
                if (_template != null)
                {
                    // Then delete it
                    VisEngine.DeleteTemplate(_template);
                }
            }

            // Update bundle and gui
            Template _tpl = templates[0];
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }


        public void Undo()
        {
            foreach (Template template in templates)
            {
                FormTemplate containingForm = template.FormTpl;

                // A template without a parent is a form. The message ends Undo at that point, so
                // entries after it are not restored and the refresh is skipped.
                if (template.ParentTemplate == null)
                {
                    MessageBox.Show("Cannot undo deletion of a Form. Open the vis-file instead.");
                    return;
                }

                // Restore template
                VisEngine.CreateTemplate(template, containingForm);
            }
            // Update bundle and gui
            Template _tpl = templates[0];
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }
    }
}
