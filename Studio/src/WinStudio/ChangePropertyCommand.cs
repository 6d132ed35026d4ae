/*
 * Sets one template property's formula and can set it back, since the command holds both the old
 * and the new formula. Execute and Undo both go through ChangePropertyValue, which marks the
 * containing form dirty and writes the formula under the property's name. Execute also calls
 * UndoManager.Refresh, and both update the property's rich-text display.
 */
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class ChangePropertyCommand : ICommand
    {
        TemplateProperty property;
        string oldValue;
        string value;

        public ChangePropertyCommand(TemplateProperty property, string oldFormula, string newFormula)
        {
            this.property = property;
            this.oldValue = oldFormula;
            this.value = newFormula;
        }

        public void Execute()
        {
            ChangePropertyValue(property, value);
            UndoManager.Refresh(property.tpl);
            PropertyBoxManager.UpdateRichText(property);
        }

        public void Undo()
        {
            ChangePropertyValue(property, oldValue);
            PropertyBoxManager.UpdateRichText(property);
        }

        private void ChangePropertyValue(TemplateProperty property, string value)
        {
            Template template = property.tpl;
            // The key is read from the property object at call time rather than stored in the
            // command.
            string key = property.Name;
            template.FormTpl.IsDirty = true;
            if (template.FormTpl.IsDirty)
            {
                VisEngine.CreateOrSetTemplateProperty(template, key, value);
            }
        }
    }
}
