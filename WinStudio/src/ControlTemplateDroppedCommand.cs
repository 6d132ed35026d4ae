/*
 * Creates a control template where a component was dropped, and deletes it on undo. The flow
 * matches drawing, except that no size is given: the template gets a fixed 20×20 size at the drop
 * point. Execute names and creates the template in the container's form, writes position, size,
 * border and Canvas, then refreshes and selects it. Undo deletes the template stored by Execute.
 */
using System;
using System.Drawing;
using VisTool;

namespace WinStudio {
    public class ControlTemplateDroppedCommand : ICommand {
        private ComponentInfo componentInfo = null;
        private Template template = null;
        private Template container = null;
        private Point point;

        public ControlTemplateDroppedCommand(ComponentInfo componentInfo, VisComponent container, Point point) {
            this.componentInfo = componentInfo;
            this.container = container.Bundle.template;
            this.point = point;
        }
        public void Execute() {
            FormTemplate formTemplate = this.container.FormTpl;
            string templateName = Utility.GetRandomTemplateName(formTemplate, this.componentInfo.Type.Name);
            this.template = VisEngine.CreateTemplate(templateName, this.componentInfo.Type, formTemplate);
            if (this.template == null) {
                throw new StudioException("Template could not be created because...");
            }
            VisEngine.SetTemplateFormula(this.template, "Name", templateName);
            VisEngine.SetTemplateFormula(this.template, "Rows", "");
            // The Canvas written here is cleared further down; the final value comes only from the
            // container check at the end.
            VisEngine.SetTemplateFormula(this.template, "Canvas", this.container.Name);

            VisEngine.SetTemplateFormula(this.template, "Top", this.point.Y.ToString());
            VisEngine.SetTemplateFormula(this.template, "Left", this.point.X.ToString());
            VisEngine.SetTemplateFormula(this.template, "Bottom", "");
            VisEngine.SetTemplateFormula(this.template, "Right", "");
            // A drop carries only a point, so both dimensions get the literal "20".
            VisEngine.SetTemplateFormula(this.template, "Height", "20");
            VisEngine.SetTemplateFormula(this.template, "Width", "20");
            VisEngine.SetTemplateFormula(this.template, "BorderStyle", "\" FixedSingle \"");
            VisEngine.SetTemplateFormula(this.template, "Canvas", "");

            // When the drop target is the form itself, Canvas stays empty; otherwise it names the
            // container.
            if (!this.container.Equals(this.template.FormTpl)) {
                VisEngine.SetTemplateFormula(this.template, "Canvas", this.container.Name);
            }
            UndoManager.Refresh(this.template);
            TemplateHandler.SelectTemplate(this.template);            
        }

        public void Undo() {
            this.template = this.template.LookUp();
            // LookUp is applied to the already looked-up template before deletion, and the refresh
            // uses the stored result.
            VisEngine.DeleteTemplate(this.template.LookUp());
            UndoManager.Refresh(this.template);
        }
    }
}
