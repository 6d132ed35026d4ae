using System;
using System.Drawing;
using System.Windows.Forms;
using VisTool;
using System.Xml.Serialization;
using WinStudio;
using VisLibrary;

namespace WinStudio.VisDesigner
{
    /// <summary>
    /// Wires each designed form for drag-in, move and resize, and saves its layout when it closes.
    /// </summary>
    public class FormInteraction
    {
        public FormInteraction()
        {
            // Started once for each FormInteraction constructed.
            Hook.StartHook();
            VisTool.VisEngine.ShowForm += ShowForm;
        }
        public const int MinRectangleSize = 50;



        public static void AllDragEnter(object sender, DragEventArgs e)
        {
            VisTool.ComponentInfo CompInfo = (VisTool.ComponentInfo)e.Data.GetData(typeof(VisTool.ComponentInfo));

            // A drop is accepted only in design mode and only when the data carries a
            // ComponentInfo; otherwise the effect stays at its default.
            if (CompInfo != null && Utility.IsDesignMode())
                e.Effect = DragDropEffects.Copy;
        }

        #region interface

        private Controller controller = Controller.Instance;
        private Rectangle formSize;

        public void ShowForm(object sender, VisTool.DesignModeEventArgs e)
        {
            Form form = e.form;
            form.Visible = true;
            form.AllowDrop = true;
            // Each handler is removed before being added so that showing the form again does not
            // subscribe it twice.
            form.ResizeBegin -= FormResizeBegin;
            form.ResizeBegin += FormResizeBegin;
            form.ResizeEnd -= FormResizeEnd;
            form.ResizeEnd += FormResizeEnd;
            form.LocationChanged -= FormLocationChanged;
            form.LocationChanged += FormLocationChanged;
            form.DragDrop -= FormDragDrop;
            form.DragDrop += FormDragDrop;
            form.DragEnter -= AllDragEnter;
            form.DragEnter += AllDragEnter;

            VisTool.FormInstance formInst = (VisTool.FormInstance)form.Tag;
            formInst.FormsClosing -= FormsClosing;
            formInst.FormsClosing += FormsClosing;
        }

        private void FormsClosing(object sender, EventArgs e)
        {
            FormInstance formInst = (FormInstance)sender;
            // The file is saved before the controller is told the form closed.
            controller.SaveFile(formInst.Bundle.template.FormTpl, true);
            controller.FormClosed(formInst.Bundle.template.FormTpl);
        }

        public void FormDragDrop(object sender, DragEventArgs e)
        {
            Form form = (Form)sender;
            VisComponent visComp = (VisComponent)form.Tag;
            // DragEventArgs coordinates are in screen space, hence the PointToClient conversions.
            Point screenPoint = new Point(e.X, e.Y);

            Point dropPoint = visComp.PointToClient(screenPoint);
            ComponentInfo CompInfo = (ComponentInfo) e.Data.GetData(typeof(ComponentInfo));

            // When the drop lands on a container, the drop point is made relative to that
            // container instead of the form.
            if (Utility.HasContainer(form, screenPoint))
            {
                visComp = Utility.FindContainer(form, screenPoint);
                dropPoint = visComp.PointToClient(screenPoint);
            }
            
             controller.TemplateDropped(CompInfo, visComp, dropPoint);
        }

        public void FormLocationChanged(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            form.BringToFront();
        }

        private void FormResizeBegin(object sender, EventArgs e)
        {
            var Form = (Form)sender;
            // Stores the bounds from before the resize; FormResizeEnd passes them along with the
            // new bounds, so a single field serves all forms.
            formSize = new Rectangle(Form.Left, Form.Top, Form.Width, Form.Height);
        }

        private void FormResizeEnd(object sender, EventArgs e)
        {
            Form form = (Form)sender;
            FormInstance formInstance = (FormInstance)form.Tag;
            Rectangle newSize = new Rectangle(form.Left, form.Top, form.Width, form.Height);
            controller.FormTemplateResized(formInstance, formSize, newSize);
        }

        #endregion
    }
}
