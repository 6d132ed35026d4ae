/*
 * Toolbar above the property grid, with view toggles for categorized, alphabetical and hidden
 * properties, a combobox listing the templates of the current form, and buttons to add or remove
 * template properties. The owner must assign PropertyGrid and PropertyTemplate, after which
 * SetupEvents wires the toggles to PropertyGrid.Update. SelectTemplate fills the combobox from
 * code, and the userChanged flag keeps such programmatic selections from rebuilding the grid. Only
 * a selection made after the user opens the dropdown calls CreateProperties and raises the static
 * SelectionChanged event. Property additions and removals go through the shared Controller
 * instance.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisTool;
using WinStudio;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace WinStudio.VisPropertyBox
{
    public partial class PropertyBoxMenu : UserControl
    {
        public static event EventHandler SelectionChanged;

        public RadioButton Categorized
        {
            get { return categorized; }
            set { categorized = value; }
        }

        public RadioButton Alphabetical
        {
            get { return alphabetical; }
            set { alphabetical = value; }
        }

        public Button NewPropertyButton
        {
            get { return addButton; }
        }

        public Button RemovePropertyButton
        {
            get { return removeButton; }
        }


        public PropertyBoxTemplate PropertyGrid;
        public Template PropertyTemplate;
        public VisComponent VisComponent;
        private Controller controller = Controller.Instance;
        private ContextMenu popup = new ContextMenu();
        /// <summary>
        /// False while the combobox is filled from code; set true once the dropdown opens, so
        /// selection changes count as user choices only after that.
        /// </summary>
        private bool userChanged = false;

        public PropertyBoxMenu()
        {
            InitializeComponent();
            this.Background = ColorConstants.MenuBackGround();

            // in resources/menu media images are necesssary as sources for menu items
            categoriesImage.Source = Properties.Resources.Properties.GetImage();
            abcImage.Source = Properties.Resources.SortHS.GetImage();
            toggleShowHiddenImage.Source = Properties.Resources.SearchFolderHS.GetImage();
            addImage.Source = Properties.Resources.Add.GetImage();
            removeImage.Source = Properties.Resources.Remove.GetImage();

            templateComboBox.SelectionChanged += ComboBoxSelectionChanged;
            templateComboBox.DropDownOpened += ComboBoxDropDownOpened;
        }

        // must be called as last step when loading complete file
        public void SetupEvents()
        {
            // PropertyGrid is dereferenced here, so it must be assigned before this call; each
            // further call adds another subscription, making Update run once more per toggle.
            Categorized.Checked     += PropertyGrid.Update;
            Alphabetical.Checked    += PropertyGrid.Update;
            showHidden.Click        += PropertyGrid.Update;
        }

        void ComboBoxDropDownOpened(object sender, EventArgs e)
        {
            userChanged = true;
        }

        // called when template combobox selection changed
        void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!userChanged) return;
            if (templateComboBox.SelectedValue != null)
            {
                Template template = (Template)templateComboBox.SelectedValue;
                PropertyGrid.CreateProperties( template );
                SelectionChanged(this, new EventArgs());
            }
        }


        // populate property box menu combobox and select given template
        public void SelectTemplate(Template template)
        {
            PopulateCombobox(template.FormTpl);

            // A newly built pair with the same name and template matches the list entry because
            // KeyValuePair is a struct compared field by field, so this selects the existing item.
            var item = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = item;
        }

        public void Reset()
        {
            templateComboBox.ItemsSource    = null;
            templateComboBox.SelectedItem   = null; 
        }

        private void PopulateCombobox(Template template)
        {
            FormTemplate formTemplate = template.FormTpl;
            // Cleared before the source changes so the selection events fired by the following
            // assignments are not treated as user choices.
            userChanged = false;
            templateComboBox.ItemsSource    = null;
            templateComboBox.ItemsSource    = formTemplate.Templates;
            templateComboBox.DisplayMemberPath  = "Key";
            templateComboBox.SelectedValuePath  = "Value";
            var item = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem       = item;
        }

        private void PopupOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the opening event handled keeps a context menu from opening on the element
            // this handler is attached to.
            e.Handled = true;
        }

        // Popup menu to choose between different types of the property adding
        private void NewPropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            // The popup is opened first and its items are rebuilt on every click, so entries from
            // earlier clicks never pile up.
            popup.PlacementTarget = addButton;
            popup.Placement = PlacementMode.Bottom;
            popup.IsOpen = true;
            popup.Items.Clear();

            MenuItem standard   = new MenuItem();
            standard.Header     = "Standard";
            standard.Click      += MenuItemClick;
            popup.Items.Add( standard );
            MenuItem gui        = new MenuItem();
            gui.Header          = "Gui";
            gui.Click           += MenuItemClick;
            popup.Items.Add( gui );
            MenuItem designer   = new MenuItem();
            designer.Header     = "Designer";
            designer.Click      += MenuItemClick;
            popup.Items.Add( designer );
            MenuItem events    = new MenuItem();
            events.Header      = "Event";
            events.Click       += MenuItemClick;
            popup.Items.Add( events );
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            // All four menu entries end here and lead to the same AddNewTemplateProperty call on
            // the current template; nothing happens while no template is set.
            Template template = PropertyTemplate;
            if (template != null)
            {
                controller.AddNewTemplateProperty(template);
            }   
        }

        // delete the selected property
        private void RemovePropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            Template template = PropertyTemplate;

            // The selection comes from PropertyGUI's static field, and the property is removed
            // from PropertyTemplate by its kernel name; without a selection the button does
            // nothing.
            if (PropertyGUI.SelectedPropertyGui != null)
            {
                VisTool.Property prp = PropertyGUI.SelectedPropertyGui.Property;
                controller.RemoveTemplateProperty(template, prp.GetKernelName());
            }
        }
    }
}
