/*
 * Code-behind for the property box toolbar that keeps a form combo box and a template combo box in
 * step with the current template, turns a user's pick in either box into a selection on the design
 * surface, and builds the add-property popup. The userChanged and formUserChanged flags are set
 * only when a drop-down opens, so the SelectionChanged handlers act on user picks and ignore
 * selections made from code; the populate and consistency methods clear the flags before they set
 * selections. Picking a template looks for a matching instance near the selected component, first
 * among its descendants, then among its ancestors, then as the template's first instance.
 * SetupEvents must run after PropertyGrid is assigned, because it subscribes handlers of the grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VisTool;
using System.Linq;
using WinStudio.Properties;
using System.Windows.Forms.Integration;
using WinStudio.VisDesigner;

namespace WinStudio.VisPropertyBox
{
    public partial class PropertyBoxMenu
    {
        /// <summary>
        /// Groups addable properties under a category name and an icon file name for the
        /// add-property popup; an empty Icon leaves the items' 16x16 image blank.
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
        /// Shared controller through which template properties are added and removed.
        /// </summary>
        private Controller controller = Controller.Instance;
        /// <summary>
        /// One context menu reused by every add-button click; its items are cleared and rebuilt
        /// each time.
        /// </summary>
        private ContextMenu popup = new ContextMenu();
        public PropertyBoxTemplate PropertyGrid;
        /// <summary>
        /// When null, the add-property popup opens empty and menu clicks do nothing.
        /// </summary>
        public Template CurrentTemplate;
        public VisComponent VisComponent;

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

        /// <summary>
        /// Set by the DropDownOpened handlers and cleared before code-driven selections, so a
        /// SelectionChanged counts as a user pick only after the user opened that drop-down.
        /// </summary>
        private bool userChanged;
        private bool formUserChanged;

        public PropertyBoxMenu()
        {
            InitializeComponent();
            Background = ColorConstants.MenuBackGround();
            categoriesImage.Source = WinStudio.Properties.Resources.Properties.GetImage();
            abcImage.Source = WinStudio.Properties.Resources.SortHS.GetImage();
            addImage.Source = WinStudio.Properties.Resources.Add.GetImage();
            removeImage.Source = WinStudio.Properties.Resources.Remove.GetImage();
            selectComponentImage.Source = WinStudio.Properties.Resources.selectImage.GetImage();
            // The SelectionChanged handlers do nothing unless the matching DropDownOpened handler
            // below has first raised its flag.
            formComboBox.SelectionChanged += FormComboBoxSelectionChanged;
            templateComboBox.SelectionChanged += ComboBoxTemplateSelectionChanged;
            templateComboBox.DropDownOpened += ComboBoxTemplateDropDownOpened;
            formComboBox.DropDownOpened += FormComboBoxTemplateDropDownOpened;
        }

        /// <summary>
        /// Call once, after PropertyGrid is set; each extra call subscribes the grid handlers
        /// again, and they would then run more than once.
        /// </summary>
        public void SetupEvents()
        {
            Categorized.Checked += PropertyGrid.Update;
            Alphabetical.Checked += PropertyGrid.Update;
            highlightComponent.Click += PropertyGrid.highlightComponentClicked;
        }

        public Button NewPropertyButton
        {
            get { return addButton; }
        }

        public Button RemovePropertyButton
        {
            get { return removeButton; }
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
        /// Walks up from target and returns an instance of tpl that is either target's bundle
        /// parent or shares that bundle parent; e.g. if target's parent P is an instance of tpl, P
        /// is returned. If nothing matches, it retries with the parent, ending with null at a
        /// component that is null or has no bundle.
        /// </summary>
        private VisComponent closestParent(Template tpl, VisComponent target)
        {
            if (target == null || target.Bundle == null) return null;

            foreach (var bundle in tpl.bundles)
            {
                // Null bundles in the template's list are skipped.
                if (bundle == null) continue;
                foreach (var tpi in bundle.Instances)
                    if (target.Bundle.Parent == tpi || target.Bundle.Parent == tpi.Bundle.Parent) return tpi;
            }
            return closestParent(tpl, target.Bundle.Parent);
        }

        /// <summary>
        /// Searches target's descendants depth-first; the first child bundle built from tpl decides
        /// the result, so if that bundle is empty the search ends with null rather than looking
        /// further.
        /// </summary>
        private VisComponent closestChild(Template tpl, VisComponent target)
        {
            if (target == null || target.Bundle == null) return null;

            foreach (var bundle in target.childBundles)
            {
                if (bundle.template == tpl) return bundle.Instances.Count > 0 ? bundle.Instances[0] : null;

                foreach (var tpi in bundle.Instances)
                {
                    var node = closestChild(tpl, tpi);
                    if (node != null) return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers a descendant instance of tpl and falls back to an ancestor.
        /// </summary>
        private VisComponent closestInstance(Template tpl, VisComponent target)
        {
            var child = closestChild(tpl, target);
            return child != null ? child : closestParent(tpl, target);
        }

        /// <summary>
        /// Returns the first instance of the first non-empty bundle; e.g. bundles [empty, {A, B}]
        /// give A, and a template with no instances gives null.
        /// </summary>
        private VisComponent firstInstance(Template tpl)
        {
            for (var i = 0; i < tpl.bundles.Count; i++)
                if (tpl.bundles[i].Instances.Count > 0) return tpl.bundles[i].Instances[0];
            return null;
        }

        /// <summary>
        /// Clears both flags before selecting, so the two assignments below are ignored by the
        /// SelectionChanged handlers. Items are matched by value, because KeyValuePair is a struct
        /// compared field by field, so a new pair with the same name and template selects the
        /// existing entry. CurrentTemplate must not be null here.
        /// </summary>
        private void makeComboBoxesConsistent()
        {
            userChanged = false;
            formUserChanged = false;
            var f = CurrentTemplate.FormTpl;
            var formItem = new KeyValuePair<string, FormTemplate>(f.Name, f);
            var templateKVP = new KeyValuePair<string, Template>(CurrentTemplate.Name, CurrentTemplate);
            formComboBox.SelectedItem = formItem;

            templateComboBox.SelectedItem = templateKVP;
        }

        /// <summary>
        /// Linear search of all registered grids; returns null if none owns this menu.
        /// </summary>
        public static StudioGrid FindStudioGrid(PropertyBoxMenu menu)
        {
            foreach (var g in StudioBase.Studio.propertyBoxManager.StudioGrids)
                if (menu == g.Grid.menu) return g;
            return null;
        }

        /// <summary>
        /// Chooses the instance to show: the instance of template nearest the current selection,
        /// otherwise its first instance. If there is no instance at all, the template itself is
        /// selected.
        /// </summary>
        private void highlightSelectedTemplate(Template template)
        {
            var selectionBox = SelectionBox.Instance();
            var staticPropertyGrid = FindStudioGrid(this);
            var selectedInstance = selectionBox.SelectedInstance();
            var instance = selectedInstance != null ? closestInstance(template, selectedInstance) : null;
            var node = instance != null ? instance : firstInstance(template);
            if (node != null)
            {
                var l = new List<VisComponent> { node };
                selectionBox.ShowInstances(l);
                // The count is checked after ShowInstances, so the template is selected only if
                // the list still holds exactly one instance.
                if (l.Count == 1)
                    TemplateHandler.SelectTemplate(l[0], staticPropertyGrid);
            }
            else TemplateHandler.SelectTemplate(template, staticPropertyGrid);
        }

        private void ComboBoxTemplateDropDownOpened(object sender, System.EventArgs e)
        {
            userChanged = true;
        }

        private void ComboBoxTemplateTypeDropDownOpened(object sender, System.EventArgs e)
        {
            userChanged = true;
        }

        private void FormComboBoxTemplateDropDownOpened(object sender, System.EventArgs e)
        {
            formUserChanged = true;
        }

        private void FormComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made from code.
            if (!formUserChanged) return;

            // SelectedValuePath is "Value", so SelectedValue is the FormTemplate of the picked
            // pair; null or any other value is ignored.
            if (!(formComboBox.SelectedValue is FormTemplate)) return;
            var formTpl = (FormTemplate)formComboBox.SelectedValue;
            highlightSelectedTemplate(formTpl);

            makeComboBoxesConsistent();
        }

        private void ComboBoxTemplateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes made from code.
            if (!userChanged) return;

            if (templateComboBox.SelectedValue != null)
            {
                StudioBase.sw1.Restart();
                var template = (Template)templateComboBox.SelectedValue;

                highlightSelectedTemplate(template);
                makeComboBoxesConsistent();
            }
        }

        /// <summary>
        /// Refills both combo boxes for the template's form before selecting the template, so the
        /// form box also shows its owner.
        /// </summary>
        public void SelectTemplate(Template template)
        {
            PopulateTemplateCombobox(template.FormTpl);
            var tplKvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = tplKvp;
        }

        /// <summary>
        /// Refills only the template box, so the form box keeps whatever it shows.
        /// </summary>
        public void SelectTemplateOnly(Template template)
        {
            PopulateOnlyTemplateCombobox(template);

            var tplKvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = tplKvp;
        }

        public void Reset()
        {
            CurrentTemplate = null;
            VisComponent = null;
            // The template handler skips a null SelectedValue, so clearing the selection here
            // takes no action.
            templateComboBox.SelectedItem = null;
            // Refreshes the form lists of every registered grid, including this one if it is
            // registered, since open forms may have changed.
            foreach (var g in StudioBase.Studio.propertyBoxManager.StudioGrids)
            {
                g.Grid.menu.ResetFormComboBoxes();
            }
        }

        public void ResetFormComboBoxes()
        {
            formUserChanged = false;
            // The "as" cast keeps the current form only if the selection is still a FormTemplate;
            // otherwise the list is rebuilt with nothing selected.
            var tplKVP = formComboBox.SelectedValue != null ? formComboBox.SelectedValue as FormTemplate : null;
            PopulateFormCombobox(tplKVP);
        }

        /// <summary>
        /// Lists at most one open form template per name, sorted by name; e.g. a name with [closed,
        /// open X, open Y] lists X. Names with no open template are left out.
        /// </summary>
        private void PopulateFormCombobox(FormTemplate formTemplate)
        {
            formUserChanged = false;
            // Detaching the old source before the rebuild means the box holds no stale entries
            // while the dictionary is refilled.
            formComboBox.ItemsSource = null;

            Dictionary<string, FormTemplate> dict = new Dictionary<string, FormTemplate>();

            foreach (var kvp in VisEngine.Forms) // List<Form> templates in VisEngine.Forms
            {
                List<FormTemplate> l = kvp.Value;
                for (int j = 0; l != null && j < l.Count; j++)
                    if (l[j] != null && l[j].open) // found any open form with this name, only need 1
                    {
                        dict.Add(kvp.Key, l[j]);
                        break;
                    }

            }

            var sorted = dict.OrderBy(v => v.Key);
            formComboBox.ItemsSource = sorted;
            formComboBox.DisplayMemberPath = "Key";
            formComboBox.SelectedValuePath = "Value";
            // The pair matches an entry only if this template is the one picked for its name.
            if (formTemplate != null)
            {
                var formKvp = new KeyValuePair<string, FormTemplate>(formTemplate.Name, formTemplate);
                formComboBox.SelectedItem = formKvp;
            }
        }

        /// <summary>
        /// Fills the template box with the templates of the template's form, sorted by key, and
        /// selects the given one; template.FormTpl must not be null.
        /// </summary>
        private void PopulateOnlyTemplateCombobox(Template template)
        {
            var formTemplate = template.FormTpl;

            // Cleared first so the ItemsSource and SelectedItem changes below are not treated as a
            // user pick.
            userChanged = false;
            var sorted = formTemplate.Templates.OrderBy(v => v.Key);
            templateComboBox.ItemsSource = sorted;
            templateComboBox.DisplayMemberPath = "Key";
            templateComboBox.SelectedValuePath = "Value";

            var tplKvp = new KeyValuePair<string, Template>(template.Name, template);
            templateComboBox.SelectedItem = tplKvp;
        }

        private void PopulateTemplateCombobox(Template template)
        {
            var formTemplate = template.FormTpl;
            PopulateFormCombobox(formTemplate);
            
            PopulateOnlyTemplateCombobox(template);
        }

        private void PopupOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the default context menu from opening.
            e.Handled = true;
        }

        /// <summary>
        /// Opens the popup before filling it, so the early returns leave it open and empty. Offered
        /// properties are those of the template's component type that are exposed, are not enums
        /// and are not already on the template.
        /// </summary>
        private void NewPropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            popup.PlacementTarget = addButton;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.IsOpen = true;
            popup.Items.Clear();

            if (CurrentTemplate == null) return;

            var typeName = CurrentTemplate.Info.Type.Name;
            if (!VisEngine.ComponentByName.ContainsKey(typeName)) return;
            // The three fixed categories come first in this order; any other category is appended
            // in the order it is first met. The 10 is only an initial capacity.
            var propertiesByCategory = new List<CategoryData>(10)
                                           {
                                               new CategoryData("Common", "field.png"),
                                               new CategoryData("Special", "special.png"),
                                               new CategoryData("EventHandler", "eventhandler.gif")
                                           };

            ComponentInfo ci = VisEngine.ComponentByName[typeName];
            foreach (KeyValuePair<string, PropInfo> kvp in ci.PropertyByName)
                if (kvp.Value.VisAttribute.Exposed && kvp.Value.VisAttribute.PropType != VisPropAtt.PropertyType.Enum && !CurrentTemplate.Properties.ContainsKey(kvp.Key)) // no dupes
                {
                    string catName = kvp.Value.VisAttribute.PropertyCategory;
                    CategoryData category = propertiesByCategory.Find(v => v.Name == catName);
                    if (category == null)
                    {
                        category = new CategoryData(catName, "");
                        propertiesByCategory.Add(category);
                    }
                    category.Properties.Add(kvp.Value);
                }

            foreach (CategoryData cat in propertiesByCategory)
            {
                // Sorts by Position, then by Name; e.g. (B,2), (C,1), (A,1) become A, C, B.
                cat.Properties.Sort((a, b) => (a.VisAttribute.Position.CompareTo(b.VisAttribute.Position) != 0) ? a.VisAttribute.Position.CompareTo(b.VisAttribute.Position) : a.Name.CompareTo(b.Name));
                foreach (PropInfo pi in cat.Properties)
                {
                    VisPropAtt att = pi.VisAttribute;
                    var menuItem = new MenuItem();
                    menuItem.Header = pi.Name;
                    var icon = new Image();
                    icon.Width = 16;
                    icon.Height = 16;
                    // Only the three fixed categories name an icon, loaded from the Icons folder
                    // under the program directory.
                    if (!string.IsNullOrEmpty(cat.Icon))
                        icon.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(VisEngine.ProgramDirectory + @"\Icons\" + cat.Icon));
                    menuItem.Icon = icon;
                    // Prefers LongHelp and falls back to ShortHelp.
                    menuItem.ToolTip = (att.LongHelp == null) ? att.ShortHelp : att.LongHelp;
                    // The Tag carries the PropInfo to MenuItemClick.
                    menuItem.Tag = pi;
                    menuItem.Click += MenuItemClick;
                    popup.Items.Add(menuItem);
                }
            }
            var menuDesigner = new Image();
            menuDesigner.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(VisEngine.ProgramDirectory + @"\Icons\designer.png"));
            menuDesigner.Height = 13;
            menuDesigner.Width = 13;

            // Its Tag is never set, so clicking it passes a null PropInfo to AddTemplateProperty.
            var additionalMenuItem = new MenuItem();
            additionalMenuItem.Header = "Designer...";
            additionalMenuItem.Icon = menuDesigner;
            additionalMenuItem.ToolTip = "Create a custom property";
            additionalMenuItem.Click += MenuItemClick;

            popup.Items.Add(additionalMenuItem);


        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            if (CurrentTemplate == null) return;

            var menuItem = (sender as MenuItem);
            var tag = menuItem.Tag as PropInfo;
            controller.AddTemplateProperty(CurrentTemplate, tag);
        }

        /// <summary>
        /// Removes the grid's selected property from the current template by its kernel name; with
        /// no selection it only shows a message.
        /// </summary>
        private void RemovePropertyButtonClicked(object sender, RoutedEventArgs e)
        {
            var template = CurrentTemplate;
            if (PropertyGrid.SelectedProperty != null)
            {
                var prop = PropertyGrid.SelectedProperty.Property;
                controller.RemoveTemplateProperty(template, prop.GetKernelName());
            }
            else
                MessageBox.Show("Select a property to delete", "uVis Studio");
        }
    }
}
