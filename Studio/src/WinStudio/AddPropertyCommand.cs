/*
 * Adds a property with a given formula to a template as an undoable command. Execute picks a free
 * name based on the requested one, stores it, writes the formula, and refreshes the selection and
 * property grids. Undo deletes the property under that stored name, so Execute must have run
 * first.
 */
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class AddPropertyCommand : ICommand
    {
        Template template;
        string propName;
        string value;
        string name;

        public AddPropertyCommand(Template template, string propName, string value)
        {
            this.template = template;
            this.propName = propName;
            this.value = value;
        }

        public void Execute()
        {
            template = template.LookUp();
            // The chosen name is kept in the field because Undo needs it to find the property to
            // delete.
            name = CreateUniquePropertyName(template, propName);
            VisEngine.CreateOrSetTemplateProperty(template, name, value);
            UndoManager.Refresh(template);
            TemplateHandler.SelectTemplate(template);
            PropertyBoxManager.UpdateAllGrids();
        }

        public void Undo()
        {
            template = template.LookUp();
            // If the property is already gone, Undo changes nothing and skips the refresh.
            if (template.Properties.ContainsKey(name))
            {
                VisEngine.DeleteTemplateProperty(template, template.Properties[name]);
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids();
            }
        }

        /// <summary>
        /// Tries the requested name, then the name with 1, 2 and so on appended; with Color and
        /// Color1 taken, it returns Color2.
        /// </summary>
        private string CreateUniquePropertyName(Template template, string propName)
        {
            string name = propName;
            int postfix = 1;

            for (; ; )
            {
                if (!template.Properties.ContainsKey(name))
                {
                    return name;
                }
                name = propName + postfix;
                postfix++;
            }
        }
    }
}
