/*
 * Drives the toolbar above a property grid: form and template combo boxes that pick a template to
 * select in the designer, a popup listing properties that can be added to the current template,
 * and a button that removes the grid's selected property. Both combo boxes hold key/name pairs,
 * showing Key and returning Value as SelectedValue. Items are selected by building a new pair from
 * the object's Name and the object itself, so they match only when the list key equals that name.
 * The two "user changed" flags are set when a dropdown opens and cleared whenever the code
 * repopulates or reselects, so only a user's pick triggers highlighting. SetupEvents must run
 * after PropertyGrid is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using PropInfo = VisTool.TemplateProperty;
using VisPropAtt = VisTool.PropSpec;
using Button = System.Windows.Controls.Button;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace uVisStudio.VisPropertyBox
{
    public partial class PropertyBoxMenu : UserControl
    {
        /// <summary>
        /// Shared controller through which properties are added to or removed from templates.
        /// </summary>
        private Controller controller = Controller.Instance;
        /// <summary>
        /// One popup, cleared and refilled on every click of the add button.
        /// </summary>
        private ContextMenu popup = new ContextMenu();
        /// <summary>
        /// True only after the user opens the template dropdown; ComboBoxTemplateSelectionChanged
        /// ignores changes while it is false, so selections made in code do not re-highlight.
        /// </summary>
        private bool userChanged = false;
        /// <summary>
        /// Same gate as userChanged, for the form combo box and FormComboBoxSelectionChanged.
        /// </summary>
        private bool formUserChanged = false;
        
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

        /// <summary>
        /// Must be set before SetupEvents, which subscribes its methods, and before the remove
        /// button is used.
        /// </summary>
        public PropertyBoxTemplate PropertyGrid;
        /// <summary>
        /// Template whose properties are edited; when null, the add popup opens empty and menu
        /// clicks do nothing, while makeComboBoxesConsistent needs it set.
        /// </summary>
        public Template CurrentTemplate;
        public VisComponent VisComponent;

        public PropertyBoxMenu()
        {
            InitializeComponent();
            
            Background = ColorConstants.MenuBackGround();
            
            categoriesImage.Source = Properties.Resources.Properties.GetImage();
            abcImage.Source = Properties.Resources.SortHS.GetImage();
            addImage.Source = Properties.Resources.Add.GetImage();
            removeImage.Source = Properties.Resources.Remove.GetImage();
            selectComponentImage.Source = Properties.Resources.selectImage.GetImage();
            deleteComponentImage.Source = Properties.Resources.deleteImage.GetImage();

            // Selection handlers act only after the matching DropDownOpened handler has set its
            // flag.
            formComboBox.SelectionChanged += new SelectionChangedEventHandler(FormComboBoxSelectionChanged);
            templateComboBox.SelectionChanged += new SelectionChangedEventHandler(ComboBoxTemplateSelectionChanged);
            templateComboBox.DropDownOpened += new EventHandler(ComboBoxTemplateDropDownOpened);
            formComboBox.DropDownOpened += new EventHandler(FormComboBoxTemplateDropDownOpened);
        }
        /// <summary>
        /// Each call adds the handlers again, so calling it twice runs each handler twice per
        /// event.
        /// </summary>
        public void SetupEvents()
        {
            Categorized.Checked += new RoutedEventHandler(PropertyGrid.Update);
            Alphabetical.Checked += new RoutedEventHandler(PropertyGrid.Update);
            deleteComponent.Click += new RoutedEventHandler(PropertyGrid.deleteThisComponent);
            highlightComponent.Click += new RoutedEventHandler(PropertyGrid.selectThisComponent);
        }
        public void CallRedoCommand(object sender, RoutedEventArgs e)
        {
            UndoManager.Redo();
        }
        public void CallUndoCommand(object sender, RoutedEventArgs e)
        {
            UndoManager.Undo();
        }
        /// <summary>
        /// Clears both flags before reselecting, so the selection changes made here are ignored by
        /// the two SelectionChanged handlers instead of re-entering highlighting.
        /// </summary>
        private void makeComboBoxesConsistent()
        {
            userChanged = false;
            formUserChanged = false;

            // The form key must be built as in PopulateFormCombobox, name plus form, to match an
            // item.
            FormTemplate ft = CurrentTemplate.FormTpl;
            KeyValuePair<string, FormTemplate> formKVP = new KeyValuePair<string, FormTemplate>(ft.Name, ft);

            // The key must be built exactly as in PopulateOnlyTemplateCombobox, or no item
            // matches and the selection is cleared.
            KeyValuePair<string, Template> templateKVP = new KeyValuePair<string, Template>(CurrentTemplate.Name, CurrentTemplate);

            formComboBox.SelectedItem = formKVP;
            templateComboBox.SelectedItem = templateKVP;
        }
        
        /// <summary>
        /// Linear search of all registered grids by reference to their menu; returns null when this
        /// menu belongs to none.
        /// </summary>
        public static StudioGrid FindStudioGrid(PropertyBoxMenu menu)
        {
            foreach (StudioGrid grid in PropertyBoxManager.StudioGrids)
                if (menu == grid.Grid.menu)
                    return grid;
            return null;
        }
        /// <summary>
        /// Picks what to select: first the component in an existing selection box for the template,
        /// else the first instance of its row bundle, else the bare template; e.g. no selection box
        /// and a bundle with two instances selects instance 0.
        /// </summary>
        private void highlightSelectedTemplate(Template template)
        {
            uVisStudio.VisDesigner.SelectionBox selectionBox;
            StudioGrid studioGrid = FindStudioGrid(this);
            VisComponent visComponent = null;

            if (VisDesigner.SelectionBox.selections.TryGetValue(template, out selectionBox))
                visComponent = selectionBox.cmp;
            else if (template.RowBundle != null && template.RowBundle.Instances.Count > 0)
            {
                Bundle bundle = template.RowBundle;
                if (bundle.Instances.Count > 0)
                    visComponent = bundle.Instances[0];
                
            }

            // Passing the owning grid, null if not found, lets the selection be tied to this
            // menu's grid.
            if(visComponent != null)
                TemplateHandler.SelectTemplate(visComponent, studioGrid);
            else
                TemplateHandler.SelectTemplate(template, studioGrid);
        }
        private void ComboBoxTemplateDropDownOpened(object sender, EventArgs e)
        {
            userChanged = true;
            ComboBox comboBox = sender as ComboBox;
        }
        private void ComboBoxTemplateTypeDropDownOpened(object sender, EventArgs e)
        {
            userChanged = true;
        }
        private void FormComboBoxTemplateDropDownOpened(object sender, EventArgs e)
        {
            formUserChanged = true;
        }
        /// <summary>
        /// SelectedValue is the FormTemplate because SelectedValuePath is "Value"; it is null while
        /// the list is cleared or nothing is chosen, and then nothing happens.
        /// </summary>
        private void FormComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!formUserChanged)
                return;

            FormTemplate formTemplate = formComboBox.SelectedValue as FormTemplate;
            if (formTemplate == null)
                return;

            highlightSelectedTemplate(formTemplate);

            // Reselects both lists from CurrentTemplate and resets the flags, so the next change
            // must again follow a user opening a dropdown.
            makeComboBoxesConsistent();
        }
        /// <summary>
        /// Acts only on a user pick; SelectedValue is the Template half of the chosen pair.
        /// </summary>
        private void ComboBoxTemplateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!userChanged)
                return;
            if (templateComboBox.SelectedValue != null)
            {
                Template template = (Template)templateComboBox.SelectedValue;

                highlightSelectedTemplate(template);

                makeComboBoxesConsistent();
            }
        }
        /// <summary>
        /// Rebuilds both lists, passing the form template on; userChanged is reset during the
        /// rebuild, so the final selection below does not trigger highlighting.
        /// </summary>
        public void SelectTemplate(Template template)
        {
            PopulateTemplateCombobox(template.FormTpl);
            KeyValuePair<string, Template> kvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = kvp;
        }
        /// <summary>
        /// Rebuilds only the template list for the template's form, leaving the form combo box as
        /// it is.
        /// </summary>
        public void SelectTemplateOnly(Template template)
        {
            PopulateOnlyTemplateCombobox(template);
            KeyValuePair<string, Template> kvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = kvp;
        }
        /// <summary>
        /// Clears this menu's template state, then refreshes the form list of every grid's menu,
        /// this one included, so forms without open bundles drop out.
        /// </summary>
        public void Reset()
        {
            CurrentTemplate = null;
            VisComponent = null;

            templateComboBox.SelectedItem = null;

            foreach (StudioGrid grid in PropertyBoxManager.StudioGrids)
                grid.Grid.menu.ResetFormComboBoxes();
        }
        /// <summary>
        /// Reads the current form before repopulating, because PopulateFormCombobox clears
        /// ItemsSource; that form stays selected only if it is still open.
        /// </summary>
        public void ResetFormComboBoxes()
        {
            formUserChanged = false;

            FormTemplate formTemplate = formComboBox.SelectedValue != null ?
                formComboBox.SelectedValue as FormTemplate : null;
            PopulateFormCombobox(formTemplate);
        }
        /// <summary>
        /// Lists only forms with openBundles above zero, sorted by key; e.g. A with 0, B with 1 and
        /// C with 2 yields B then C.
        /// </summary>
        private void PopulateFormCombobox(FormTemplate formTemplate)
        {
            formUserChanged = false;
            // Clearing the source first drops the old selection before the new list is set.
            formComboBox.ItemsSource = null;

            //All open forms
            Dictionary<string, FormTemplate> openForms = new Dictionary<string, FormTemplate>();
            foreach (KeyValuePair<string, FormTemplate> tmpForm in VisEngine.Forms)
                if (tmpForm.Value.openBundles > 0)
                    openForms.Add(tmpForm.Key, tmpForm.Value);

            formComboBox.ItemsSource = openForms.OrderBy(v => v.Key).ToList();
            formComboBox.DisplayMemberPath = "Key";
            formComboBox.SelectedValuePath = "Value";
            // With no form given, the list is left with nothing selected.
            if (formTemplate == null)
                return;
            // Matches only when the form's Name equals its key in VisEngine.Forms.
            KeyValuePair<string, FormTemplate> kvp = new KeyValuePair<string, FormTemplate>(formTemplate.Name, formTemplate);
            formComboBox.SelectedItem = kvp;

        }
        /// <summary>
        /// Lists every template of the template's form sorted by key and selects the given one; the
        /// form must not be null.
        /// </summary>
        private void PopulateOnlyTemplateCombobox(Template template)
        {
            FormTemplate formTemplate = template.FormTpl;

            // Reset before changing the source so the resulting selection changes are ignored.
            userChanged = false;
            templateComboBox.ItemsSource = formTemplate.Templates.OrderBy(v => v.Key).ToList();
            templateComboBox.DisplayMemberPath = "Key";
            templateComboBox.SelectedValuePath = "Value";
            KeyValuePair<string, Template> kvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = kvp;
        }
        private void PopulateTemplateCombobox(Template template)
        {
            FormTemplate formTemplate = template.FormTpl;
            PopulateFormCombobox(formTemplate);
            PopulateOnlyTemplateCombobox(template);
        }

        private void PopupOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = true; //prevents system context menu from opening
        }

        /// <summary>
        /// A named group of properties for the add popup; an empty Icon means the group shows no
        /// icon.
        /// </summary>
        public class CategoryData
        {
            public string Name;
            public string Icon;
            public List<PropInfo> Properties = new List<PropInfo>();
            public CategoryData(string name, string icon)
            {
                Name = name;
                Icon = icon;
            }
        }

        /// <summary>
        /// Builds the add popup's groups: Common, Special and EventHandler come first in that order
        /// even when empty, and any other category is appended when first met.
        /// </summary>
        public static List<CategoryData> CreateCategories(TypeTemplate cmpInfo)
        {
            List<CategoryData> categories = new List<CategoryData>(10)
            {
                new CategoryData("Common", "field.png"), 
                new CategoryData("Special", "special.png"), 
                new CategoryData("EventHandler", "eventhandler.gif")
            };

            foreach (KeyValuePair<string, PropInfo> entry in cmpInfo.PropertyByName)
            {
                // Only exposed properties that are not of the Static type are offered.
                if (entry.Value.VisAttribute.Exposed &&
                    entry.Value.VisAttribute.PropType != VisPropAtt.PropertyType.Static)
                {
                    string catName = entry.Value.VisAttribute.PropertyCategory;
                    // Category names are matched by exact, case-sensitive string equality.
                    CategoryData categoryData = categories.Find(i => i.Name == catName);
                    if (categoryData == null)
                    {
                        categoryData = new CategoryData(catName, "");
                        categories.Add(categoryData);
                    }

                    categoryData.Properties.Add(entry.Value);
                }
            }

            foreach (CategoryData categoryData in categories)
            {
                categoryData.Properties.Sort(
                    delegate(PropInfo a, PropInfo b)
                    {
                        // Orders by Position, then by Name for equal positions; e.g. positions 2
                        // and 1 put the second first, and "Width" and "Height" at the same
                        // position put "Height" first.
                        return a.VisAttribute.Position.CompareTo(b.VisAttribute.Position) != 0
                            ? a.VisAttribute.Position.CompareTo(b.VisAttribute.Position)
                            : a.Name.CompareTo(b.Name);
                    }
                );
            }

            return categories;
        }



        #region buttons clicks
        /// <summary>
        /// Opens the popup before filling it, so without a current template it shows empty;
        /// otherwise it lists a Designer entry followed by each offered property.
        /// </summary>
        private void NewPropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            popup.PlacementTarget = addButton;
            popup.Placement = PlacementMode.Bottom;
            popup.IsOpen = true;
            popup.Items.Clear();

            if (CurrentTemplate == null)
                return;

            Image designerImage = new Image();
            designerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(VisEngine.CurrentDirectory + "\\Icons\\designer.png"));
            designerImage.Height = 13;
            designerImage.Width = 13;
            MenuItem designer = new MenuItem();
            designer.Header = "Designer...";
            designer.Icon = designerImage;
            designer.ToolTip = "Add a custom property";
            // This item has no Tag, which MenuItemClick reads as a request for a designer
            // property.
            designer.Click += new RoutedEventHandler(MenuItemClick);
            popup.Items.Add(designer);



            List<CategoryData> categories = CreateCategories(CurrentTemplate.Info);

            foreach (CategoryData categoryData in categories)
            {
                foreach (PropInfo info in categoryData.Properties)
                {
                    // "Name" is never offered for adding.
                    if (info.Name == "Name")
                        continue;

                    VisPropAtt visAtt = info.VisAttribute;

                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = info.Name;

                    Image icon = new Image();
                    icon.Width = 16;
                    icon.Height = 16;
                    // A category with an empty icon name shows no icon.
                    if (categoryData.Icon != "")
                        icon.Source = new BitmapImage(new Uri(VisEngine.CurrentDirectory + "\\Icons\\" + categoryData.Icon));
                    menuItem.Icon = icon;
                    // Falls back to ShortHelp only when LongHelp is null, not when it is empty.
                    menuItem.ToolTip = visAtt.LongHelp == null ? visAtt.ShortHelp : visAtt.LongHelp;
                    // The Tag carries the property description that MenuItemClick passes to the
                    // controller.
                    menuItem.Tag = info;
                    menuItem.Click += new RoutedEventHandler(MenuItemClick);

                    popup.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// Adds the chosen property, then scans every grid's categories and lines and focuses the
        /// formula editor of the first matching line, stopping there.
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            if (CurrentTemplate == null)
                return;

            MenuItem menuItem = (MenuItem)sender;

            // Yields null for the Designer entry, whose Tag is unset.
            PropInfo propInfo = menuItem.Tag as PropInfo;

            //apply new property
            controller.AddTemplateProperty(CurrentTemplate, propInfo);

            //Focus on the new property
            foreach (StudioGrid studioGrid in PropertyBoxManager.StudioGrids)
                foreach (Category category in studioGrid.Grid.Categories)
                    foreach (PropertyGridLine line in category.Properties)
                    {
                        // A line matches when it belongs to the current template and has the
                        // property's name.
                        TemplateProperty tplProp = line.Property.TemplateProperty;
                        // For a designer property the first Designer-kind line in any grid is
                        // focused, without checking its template.
                        if (propInfo == null) //is designer
                        {
                            if (tplProp.PropertyType == ProprtyKind.Designer)
                            {
                                line.formulaEditor.Focus();
                                return;
                            }
                        }
                        else
                        if (tplProp.tpl == CurrentTemplate && tplProp.Name == propInfo.Name)
                        {
                            line.formulaEditor.Focus();
                            return;
                        }
                    }
        }

        /// <summary>
        /// Removes the grid's selected property from CurrentTemplate by name; with no selected line
        /// it only shows a message.
        /// </summary>
        private void RemovePropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            Template template = CurrentTemplate;
            if (PropertyGrid.SelectedProperty != null)
            {
                StudioProperty property = PropertyGrid.SelectedProperty.Property;
                // Nothing is removed when the line has no property or the property has no name.
                if (property != null && property.TemplateProperty.Name != null)
                {
                    //remove property
                    controller.RemoveTemplateProperty(template, property.TemplateProperty.Name);
                }
            }
            else
            {
                MessageBox.Show("Select a property to delete", "uVis Studio");
            }
        }
        #endregion
    }
}
