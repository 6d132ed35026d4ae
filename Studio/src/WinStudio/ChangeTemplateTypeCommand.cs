/*
 * Changes a template's type between two type names: Execute applies the new type and Undo the old
 * one. Both go through one helper that marks the containing form dirty, changes the type and
 * refreshes undo state, and both then update all property grids.
 */
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class ChangeTemplateTypeCommand : ICommand
    {
        Template template;
        string oldValue;
        string value;

        public ChangeTemplateTypeCommand(Template property, string oldType, string newType)
        {
            this.template = property;
            this.oldValue = oldType;
            this.value = newType;
        }

        public void Execute()
        {
            ChangeTemplateType(template, value);
            PropertyBoxManager.UpdateAllGrids();
        }

        public void Undo()
        {
            ChangeTemplateType(template, oldValue);
            PropertyBoxManager.UpdateAllGrids();
        }

        private void ChangeTemplateType(Template template, string value)
        {
            template.FormTpl.IsDirty = true;
            VisEngine.ChangeTemplateType(template, value);
            UndoManager.Refresh(template);
        }
    }
}
