/*
 * Creates a control template at a drawn rectangle and deletes it on undo. Execute derives a name
 * from the component type and creates the template in the container's form. It sets the name,
 * empties Rows, Bottom and Right, takes Top and Left from the point and Width and Height from the
 * drawn size, and adds a FixedSingle border. Canvas is set to the container's name only when the
 * container isn't the form itself. Undo deletes the template stored by Execute.
 */
using System;
using System.Drawing;
using VisTool;

namespace WinStudio {
    public class ControlTemplateDrawnCommand : ICommand {
        private ComponentInfo componentInfo = null;
        private Template template = null;
        private Template container = null;
        private Point point;
        private int width;
        private int height;

        public ControlTemplateDrawnCommand(ComponentInfo componentInfo, VisComponent container, Point point, int width, int height) {
            this.componentInfo = componentInfo;
            // Only the container's template is kept, not the component, so the command works on
            // templates alone.
            this.container = container.Bundle.template;
            this.point = point;
            this.width = width;
            this.height = height;
        }
        public void Execute() {
            FormTemplate formTemplate = this.container.FormTpl;
            string templateName = Utility.GetRandomTemplateName(formTemplate, this.componentInfo.Type.Name);
            this.template = VisEngine.CreateTemplate(templateName, this.componentInfo.Type, formTemplate);
            if (this.template == null) {
                // Creation failure aborts before any formula is written, leaving nothing to undo.
                throw new StudioException("Template could not be created because...");
            }
            VisEngine.SetTemplateFormula(this.template, "Name", templateName);
            VisEngine.SetTemplateFormula(this.template, "Rows", "");

            // The formulas are written as plain numbers. A point of (40, 15) with a 100×30 size
            // gives Top "15", Left "40", Width "100" and Height "30".
            VisEngine.SetTemplateFormula(this.template, "Top", this.point.Y.ToString());
            VisEngine.SetTemplateFormula(this.template, "Left", this.point.X.ToString());
            VisEngine.SetTemplateFormula(this.template, "Bottom", "");
            VisEngine.SetTemplateFormula(this.template, "Right", "");
            VisEngine.SetTemplateFormula(this.template, "Width", this.width.ToString());
            VisEngine.SetTemplateFormula(this.template, "Height", this.height.ToString());

            VisEngine.SetTemplateFormula(this.template, "BorderStyle", "\" FixedSingle \"");
            // Clearing Canvas first means a template created directly on the form ends up with an
            // empty Canvas.
            VisEngine.SetTemplateFormula(this.template, "Canvas", "");

            // Comparing against the new template's form decides whether the control sits on the
            // form or on a nested container.
            if (!this.container.Equals(this.template.FormTpl)) {
                VisEngine.SetTemplateFormula(this.template, "Canvas", this.container.Name);
            }
            UndoManager.Refresh(this.template);
            TemplateHandler.SelectTemplate(this.template);
        }
        public void Undo() {
            this.template = this.template.LookUp();
            VisEngine.DeleteTemplate(this.template);
            UndoManager.Refresh(this.template);
        }
    }
}
