/*
 * Pastes a copied property onto a template, returning whether each step took effect. The
 * constructor captures the source property's name and formula. Execute resolves the template with
 * LookUp, picks a free name, writes the formula, refreshes, and stores the chosen name so Undo can
 * delete exactly that property.
 */
using VisTool;
using uVisStudio.VisPropertyBox;

namespace uVisStudio
{
    public class CopyPasteTemplateProperty : ICommand
    {
        private Template template;
        private string propName;
        private string value;
        private string name;

        public CopyPasteTemplateProperty(Template template, TemplateProperty property)
        {
            this.template = template;
            this.propName = property.Name;
            this.value = property.Formula;
        }

        public bool Execute()
        {
            this.template = this.template.LookUp();
            if (template == null) return false;
            // The property keeps its own name when that name is free; otherwise a numbered name is
            // used, so Width with Width already taken becomes Width1.
            name = template.Properties.ContainsKey(propName) ? CreateUniquePropertyName(template, propName) : propName;
            // A null result from setting the formula counts as failure, and nothing is refreshed.
            if (VisEngine.SetTemplateFormula(template, this.name, this.value) == null) return false;
            UndoManager.Refresh(template);
            TemplateHandler.SelectTemplate(template);
            PropertyBoxManager.UpdateAllGrids(true);
            return true;
        }

        public bool Undo()
        {
            template = template.LookUp();

            if (template != null && template.Properties.ContainsKey(name))
            {
                VisEngine.DeleteTemplateProperty(template, template.Properties[name]);
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            // Returns false when the template no longer resolves or the pasted property is no
            // longer there.
            return false;
        }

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
