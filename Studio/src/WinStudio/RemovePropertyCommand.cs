/*
 * Removes a named property from a template and restores it on Undo. The constructor captures the
 * property object as it stands at that moment, and Undo recreates the property under the same name
 * with that object's formula. Execute and Undo both stop when the template no longer resolves.
 */
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class RemovePropertyCommand : ICommand
    {
        private string name;
        private Template template;
        private TemplateProperty templateProperty;
        public RemovePropertyCommand(Template template, string name)
        {
            this.template = template;
            this.name = name;

            // If no property has this name at construction, the captured property stays null.
            template.Properties.TryGetValue(name, out templateProperty);
        }

        public void Execute()
        {
            template = template.LookUp();
            if (template == null) return;

            if (template.Properties.ContainsKey(name))
            {
                VisEngine.DeleteTemplateProperty(template, template.Properties[name]);
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids();
            }
        }

        public void Undo()
        {
            template = template.LookUp();
            if (template == null) return;

            VisEngine.CreateOrSetTemplateProperty(template, this.name, this.templateProperty.Formula);
            UndoManager.Refresh(template);
            TemplateHandler.SelectTemplate(template);
            PropertyBoxManager.UpdateAllGrids();
        }
    }
}
