namespace WinStudio.VisDesigner
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using VisPropertyBox;

    using VisTool;
    using VisTool.Controls;

    /// <summary>
    /// Class containing events for form tasks.
    /// </summary>
    public class FormInteraction
    {
        ////////////
        // Fields //
        ////////////

        /// <summary>
        /// Current instance of Controller.
        /// </summary>
        private Controller controller = Controller.Instance;

        //////////////////
        // Static Const //
        //////////////////

        /// <summary>
        /// Min rectangle size of a selection rectangle.
        /// </summary>
        public const int MinRectangleSize = 50;

        //////////////////
        // Local Fields //
        //////////////////

        /// <summary>
        /// The forms size when starting to resize
        /// </summary>
        private Rectangle formSize;

        ////////////////////
        // Public Methods //
        ////////////////////

        /// <summary>
        /// Initializes a new instance of the <see cref="FormInteraction"/> class.
        /// </summary>
        public FormInteraction()
        {
            // Hook.StartHook runs before the ShowForm subscription, so the mouse hook is running
            // before any form opens.
            Hook.StartHook();

            VisEngine.ShowForm += new EventHandler<DesignModeEventArgs>(this.ShowForm);
        }

        /// <summary>
        /// Enables drag and drop functionality for all forms and child forms
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Drag Event Arguments.</param>
        public static void AllDragEnter(object sender, DragEventArgs e)
        {
            if (
                e.Data.GetData(typeof(ComponentInfo)) is ComponentInfo &&
                Utility.IsDesignMode()
               )
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Shows a form
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Design Mode Event Arguments.</param>
        public void ShowForm(object sender, DesignModeEventArgs e)
        {
            var form = e.form;

            form.Visible = true;
            form.AllowDrop = true;
            // Each handler is removed before it is added again, so a form shown more than once
            // still has one subscription per event. Without the removal, one resize or drop would
            // run the handler twice.
            form.ResizeBegin -= new EventHandler(this.FormResizeBegin);
            form.ResizeBegin += new EventHandler(this.FormResizeBegin);
            form.ResizeEnd -= new EventHandler(this.FormResizeEnd);
            form.ResizeEnd += new EventHandler(this.FormResizeEnd);
            form.LocationChanged -= new EventHandler(this.FormLocationChanged);
            form.LocationChanged += new EventHandler(this.FormLocationChanged);
            form.DragDrop -= new DragEventHandler(this.FormDragDrop);
            form.DragDrop += new DragEventHandler(this.FormDragDrop);
            form.DragEnter -= new DragEventHandler(FormInteraction.AllDragEnter);
            form.DragEnter += new DragEventHandler(FormInteraction.AllDragEnter);

            // This cast fails at once if the form's Tag is not a VisForm. The result itself is not
            // used.
            var visForm = (VisForm)form.Tag;

            form.FormClosing -= new FormClosingEventHandler(this.FormsClosing);
            form.FormClosing += new FormClosingEventHandler(this.FormsClosing);

            StudioBase.Explorer.UpdateExplorer();
        }

        /////////////////////
        // Private Methods //
        /////////////////////

        /// <summary>
        /// Saves if modified asks before closing and saving a form
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Form Closing Event Args.</param>
        private void FormsClosing(object sender, FormClosingEventArgs e)
        {
            var form = (Form)sender;
            var formTpl = ((VisForm)form.Tag).Bundle.template.FormTpl;
            int count = 0;

            // Only open clones count. A null entry or a closed clone does not stop the save.
            foreach (FormTemplate tpl in formTpl.clones)
            {
                if (tpl != null && tpl.open)
                {
                    count++;
                }
            }

            // When another open clone of the same template remains, closing this one neither saves
            // nor prompts; the save happens when the last one closes.
            if (count > 1)
            {
                return;
            }

            // When SaveFile returns true, the close is cancelled and the form stays open.
            if (this.controller.SaveFile(formTpl, true))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Dills with component drag and drop actions
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Drag Event Arguments.</param>
        public void FormDragDrop(object sender, DragEventArgs e)
        {
            var form = (Form)sender;
            var container = form.Tag as ContainerComponent;
            var mousePosition = new Point(e.X, e.Y);
            // This point is always replaced below, because the drop goes to the innermost
            // container under the mouse rather than to the form.
            var point = container.PointToClient(mousePosition);

            //// Make sure if was spwaned not only witin the align handler
            var compInfo = (ComponentInfo)e.Data.GetData(typeof(ComponentInfo));
            // FindContainer may return null, for example over an area that takes no children; the
            // drop is then ignored.
            container = Utility.FindContainer(container, mousePosition);
            if (container != null)
            {
                point = container.PointToClient(mousePosition);
                this.controller.TemplateDropped(compInfo, container, point);
            }
        }

        /// <summary>
        /// Handles the Form's LocationChanged-Event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        public void FormLocationChanged(object sender, EventArgs e)
        {
            var form = (Form)sender;
            // Moving a form raises it above the others, so the form being moved stays on top.
            form.BringToFront();

            PropertyBoxManager.UpdateAllValues();
        }

        /// <summary>
        /// Gets the Form's Size on starting to resize it.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void FormResizeBegin(object sender, EventArgs e)
        {
            var form = (Form)sender;
            // formSize holds the bounds from before the resize, in screen position and size.
            this.formSize = new Rectangle(form.Left, form.Top, form.Width, form.Height);
        }

        /// <summary>
        /// Updates the propertybox.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void FormResizeEnd(object sender, EventArgs e)
        {
            var form = (Form)sender;
            var visForm = (VisForm)form.Tag;

            // The new bounds are worked out here, but only the property box is refreshed.
            var newFormSize = new Rectangle(form.Left, form.Top, form.Width, form.Height);

            PropertyBoxManager.UpdateAllValues();
        }
    }
}
