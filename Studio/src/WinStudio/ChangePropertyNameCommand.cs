/*
 * Renames a template property, with a special case for the property called NAME in any letter
 * case, where the change applies to the template's type instead. For NAME, Execute records the
 * current type name so Undo can change the type back. For any other property, Execute renames
 * through ChangeName and Undo renames back to the name captured at construction. Both paths end by
 * updating all property grids.
 */
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class ChangePropertyNameCommand : ICommand
    {
        TemplateProperty property;
        string oldName;
        string newName;
        string oldType;

        public ChangePropertyNameCommand(TemplateProperty property, string newName)
        {
            this.property = property;
            // The old name is taken when the command is built, before any rename, and is the
            // target name for Undo.
            this.oldName = property.Name;
            this.newName = newName;
        }

        public void Execute()
        {
            var key = property.Name;
            if (key.ToUpper().Equals("NAME"))
            {
                oldType = property.tpl.Info.Type.Name;
                NameProperty(property, newName);
            }
            else
            {
                ChangeName(property, key, newName);
            }
            PropertyBoxManager.UpdateAllGrids();
        }

        public void Undo()
        {
            var key = property.Name;
            if (key.ToUpper().Equals("NAME"))
            {
                NameProperty(property, oldType);
            }
            else
            {
                TemplateProperty removeProp;
                // Any property already holding the old name is deleted first, so the rename back
                // to that name does not meet an existing key.
                if (property.tpl.Properties.TryGetValue(oldName, out removeProp))
                {
                    VisEngine.DeleteTemplateProperty(property.tpl, removeProp);
                }
                ChangeName(property, key, this.oldName);
            }
            PropertyBoxManager.UpdateAllGrids();
        }

        private void ChangeName(TemplateProperty property, string key, string value)
        {
            Template template = property.tpl;

            if (template == null)
            {
                return;
            }

            // When the key is not found on the template, nothing happens, including the refresh
            // and selection.
            if (template.Properties.ContainsKey(key))
            {
                TemplateProperty tp = template.Properties[key];
                VisEngine.RenameTemplateProperty(template, tp, value);
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
            }
        }

        private void NameProperty(TemplateProperty property, string value)
        {
            VisEngine.ChangeTemplateType(property.tpl, value);
            UndoManager.Refresh(property.tpl);
        }
    }
}
