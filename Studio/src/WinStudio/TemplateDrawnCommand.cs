/*
 * Creates a component that the user has drawn in the designer. Drawing a form makes a new numbered
 * .vis file from the program's default.vis and opens it. Drawing any other type creates a template
 * in the container's form, fills in default formulas, position, size and canvas from the drawn
 * rectangle, and refreshes the designer. Undo resolves the stored template with LookUp and deletes
 * it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class TemplateDrawnCommand : ICommand
    {
        private ComponentInfo componentInfo;
        private Template template;
        private ContainerComponent container;
        private Point relativePoint;
        private int width;
        private int height;

        public TemplateDrawnCommand(ComponentInfo componentInfo, ContainerComponent container, Point relativePoint, int width, int height)
        {
            this.componentInfo = componentInfo;
            this.container = container;
            this.relativePoint = relativePoint;
            this.width = width;
            this.height = height;
        }

        public void Execute()
        {
            if (componentInfo.Type.Name.ToUpper() == "VISFORM")
            {
                // The default file is looked for in the program directory; after that the current
                // directory is switched to the application directory and stays there.
                Directory.SetCurrentDirectory(VisTool.VisEngine.ProgramDirectory);
                var file = new FileInfo("default.vis");
                if (!file.Exists)
                {
                    MessageBox.Show("File \"default.vis\" doesn't exist in the program directory");
                    return;
                }
                Directory.SetCurrentDirectory(VisTool.VisEngine.ApplicationDirectory);
                // Names are tried as Form1.vis, Form2.vis and so on. CopyTo without overwrite
                // throws IOException when the target exists, which moves on to the next number.
                // For example, with Form1.vis and Form2.vis present, Form3.vis is created and
                // opened as Form3.
                int x = 1;
                string newName;
                while (true)
                {
                    newName = "Form" + x.ToString();
                    try
                    {
                        file.CopyTo(newName + ".vis");
                    }
                    catch (IOException n)
                    {
                        // An IOException while no file exists under that name is a different
                        // failure, so the loop stops instead of trying more names.
                        if (!File.Exists(newName + ".vis"))
                        {
                            MessageBox.Show("Cannot create file \"" + newName + ".vis in the application directory: " + n.Message);
                            return;
                        }
                        x++;
                        continue;
                    }
                    catch (Exception n)
                    {
                        // Any other failure is reported to the user, and no form is created.
                        MessageBox.Show("Cannot create file \"" + newName + ".vis in the application directory: " + n.Message);
                        return;
                    }
                    break;
                }

                int dummy;
                // In the form case, Execute ends after opening the form, without the refresh,
                // selection and explorer updates of the other branch.
                this.template = VisTool.VisEngine.OpenForm(newName, null, out dummy);
            }
            else
            {
                FormTemplate formTpl = this.container.Bundle.template.FormTpl;
                string templateName = Utility.GetRandomTemplateName(formTpl, componentInfo.Type.Name);

                // Create Template
                template = VisEngine.CreateTemplate(templateName, componentInfo.Type, formTpl);

                // Check for properties with default formula's
                foreach (PropInfo propInfo in componentInfo.PropertyByName.Values)
                {
                    VisPropAtt att = propInfo.VisAttribute;

                    // Only writable properties whose attribute gives a non-empty default formula
                    // are set; the others are left unset.
                    if (att != null && att.DefaultFormula != null && !att.ReadOnly)
                    {
                        string defaultFormula = att.DefaultFormula.ToString();
                        if (!string.IsNullOrEmpty(defaultFormula))
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, propInfo.Name, defaultFormula);
                        }
                    }
                }

                // Adding the container's scroll offsets turns the drawn point into a position
                // within the whole scrollable area. For example, a drop at X 30 with the view
                // scrolled 100 to the right gives Left 130.
                ScrollableControl scrollableControl = this.container.GuiInstance as ScrollableControl;
                // Update template formula
                VisEngine.CreateOrSetTemplateProperty(template, "Left", (relativePoint.X + scrollableControl.HorizontalScroll.Value).ToString());
                VisEngine.CreateOrSetTemplateProperty(template, "Top", (relativePoint.Y + scrollableControl.VerticalScroll.Value).ToString());
                // A width or height of 4 or less, as from a click without a real drag, is not
                // written, so that direction keeps whatever the defaults above set.
                if (width > 4)
                {
                    VisEngine.CreateOrSetTemplateProperty(template, "Width", width.ToString());
                }
                if (height > 4)
                {
                    VisEngine.CreateOrSetTemplateProperty(template, "Height", height.ToString());
                }

                // A null canvas formula leaves Canvas unset, so the template sits directly on its
                // form.
                string canvasFormula = this.container.GetCanvasFormula();
                if (canvasFormula != null)
                {
                    VisEngine.CreateOrSetTemplateProperty(template, "Canvas", canvasFormula);
                }

                // Update bundle and gui
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids();
                Explorer.UpdateExplorer();
            }
        }

        public void Undo()
        {
            //Be sure to select a template within the same bundle.
            this.template = this.template.LookUp();

            VisEngine.DeleteTemplate(template);
            UndoManager.Refresh(template);
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }
    }
}
