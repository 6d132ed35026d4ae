using System;
using System.Collections.Generic;

using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows;
using VisTool;
using ComponentInfo = VisTool.TypeTemplate;
using VisForm = VisTool.FormInstance;
using uVisStudio.VisPropertyBox;


namespace uVisStudio.VisDesigner
   {
    public class FormInteraction
    {
        public const int MinRectangleSize = 50;


		Controller controller = Controller.Instance;

		public FormInteraction()
		{
			VisEngine.ShowForm += ShowForm;
			Hook.StartHook();

		}

		// Below are functions associated with handling mouse events on the form. This is generally to do with dragging
		// components from the component toolbox and dropping them onto the form design window.

		public static void AllDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			ComponentInfo tplData = e.Data.GetData(typeof(ComponentInfo)) as ComponentInfo;
			// The effect is Copy only for toolbox components in design mode; otherwise the drop is
			// refused.
			if (tplData != null && HookState.IsDesignMode())
			{
				e.Effect = System.Windows.Forms.DragDropEffects.Copy;
			}
		}
		

		public void ShowForm(object sender, DesignModeEventArgs e)
		{
			Form form = e.form;
			form.Visible = true;
			form.AllowDrop = true;

			// Each handler is removed before it is added, so showing the same form again does not
			// attach it twice.
			form.ResizeBegin -= FormLocationChanged;
			form.ResizeBegin += FormLocationChanged;

			form.ResizeEnd -= FormLocationChanged;
			form.ResizeEnd += FormLocationChanged;

			form.LocationChanged -= FormLocationChanged;
			form.LocationChanged += FormLocationChanged;

			form.SizeChanged -= FormLocationChanged;
			form.SizeChanged += FormLocationChanged;

			form.DragDrop -= FormDragDrop;
			form.DragDrop += FormDragDrop;

			form.DragEnter -= AllDragEnter;
			form.DragEnter += AllDragEnter;

			VisForm visform = (VisForm) form.Tag;
			form.FormClosing -= FormsClosing;
			form.FormClosing += FormsClosing;

		}

		// Handles a form being closed while design mode is enabled.
		private void FormsClosing(object sender, FormClosingEventArgs e)
		{

			Form form = (Form)sender;

			VisForm visForm = (VisForm) form.Tag;

			FormTemplate formTemplate = visForm.Bundle.template.FormTpl;
			

			// Only the first selection entry is checked; if it is on this form, every selection
			// box is deleted.
			var selPair = SelectionBox.selections.GetEnumerator();
			if(selPair.MoveNext())
			{
				if (selPair.Current.Value.form == form)
					SelectionBox.DeleteAll();
			}

			// This is the last form close, so save nd close the app from listing.
			// More than one open bundle means other copies of the form remain open, so nothing is saved.
			if (formTemplate.openBundles > 1) // not last one
				return;
			
			// When SaveFile returns true, the close is cancelled and the form stays open.
			if (controller.SaveFile(formTemplate, true))
				e.Cancel = true;
			
		}

		// Handles the form being dragged onto, basically places something in the design window.
		public void FormDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			Form frm = (Form)sender;
			ControlInstance container = frm.Tag as ControlInstance;

			// e.X and e.Y are screen coordinates; they are converted to the container's client
			// coordinates before the drop.
			var p = new System.Drawing.Point(e.X, e.Y);
			ComponentInfo tplData = (ComponentInfo)e.Data.GetData(typeof(ComponentInfo));
			container = HookState.FindContainer(container, p);

			// A drop outside any container is ignored.
			if (container != null)
			{
				System.Drawing.Point clientPos = container.guiInstance.PointToClient(p);
				controller.TemplateDropped(tplData, container, clientPos);
			}

        }

        public void FormLocationChanged(object sender, EventArgs e)
		{
			Template template = null;
			Form form = (Form)sender;

			ControlInstance vcmp = form.Tag as ControlInstance;
			if (vcmp == null)
				return;

			foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
			{
				SelectionBox selBx = pair.Value;
				if (selBx.form == form)
				{
					// Selection boxes keep their offset from the form, e.g. a form Left of 100
					// with relativeX 20 puts the box at 120.
					selBx.blueBox.Left = form.Left + selBx.relativeX;
					selBx.blueBox.Top = form.Top + selBx.relativeY;
				}
			}


			template = vcmp.Bundle.template;
			StudioGrid sg = PropertyBoxManager.FindStudioGrid(template);
			if (sg == null)
				return;
			PropertyBoxTemplate grid = sg.Grid;
			// Top, Left, Height and Width are looked for in every category of the grid. They are
			// filled from the form's outer bounds, not its client area.
			foreach (Category cat in grid.Categories)
			foreach (PropertyGridLine line in cat.Properties)
			{

				if (line.Property.TemplateProperty.Name == "Top")
					line.instanceValue.Text = form.Top.ToString();
				if (line.Property.TemplateProperty.Name == "Left")
					line.instanceValue.Text = form.Left.ToString();
				if (line.Property.TemplateProperty.Name == "Height")
					line.instanceValue.Text = form.Height.ToString();
				if (line.Property.TemplateProperty.Name == "Width")
					line.instanceValue.Text = form.Width.ToString();
			}

		}
	}
}
