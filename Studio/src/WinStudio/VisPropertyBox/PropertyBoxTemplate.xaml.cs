/*
 * User control that lists the properties of one template, or of one instance of it, either grouped
 * by category or as a flat alphabetical list. CreateProperties first builds plain CategoryData
 * groups from the template and its component type, then reconciles them with the existing Category
 * and PropertyGridLine controls by index, reusing controls instead of rebuilding them. Update
 * turns these controls into a flat list for propertyBox, following the menu's categorized toggle.
 * Tpl and VisComponent hold what the grid shows, and they are null after Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinStudio.VisDesigner;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.IO;
using VisTool;

using Microsoft.Win32;
using WinStudio.VisErrors;
using WinForm = System.Windows.Forms;

using NameSpace;

using WinStudio.VisFormulaEditor;
using WinStudio.VisMessageBox;
using System.Windows.Shapes;

using Path = System.IO.Path;

namespace WinStudio.VisPropertyBox
{
    /// <summary>
    /// Interaction logic for PropertyBoxTemplate.xaml
    /// </summary>
    public partial class PropertyBoxTemplate : UserControl
    {
        public List<Category> Categories { get; set; }
        /// <summary>
        /// Read by PropertyBoxManager to pick the least recently used grid; it is updated when this
        /// grid's dock becomes active.
        /// </summary>
        public DateTime LastUsed = DateTime.Now;
        public Template Tpl;
        public VisComponent VisComponent;

        public PropertyGridLine SelectedProperty;
        public List<PropertyGridLine> listSelectedProperties = new List<PropertyGridLine>();

        public bool isSomeCopyProperties;
        public PropertyBoxTemplate()
        {
            Categories = new List<Category>();
            InitializeComponent();

            // The menu must know its grid before its events are wired.
            menu.PropertyGrid = this;
            menu.SetupEvents();
        }
        /// <summary>
        /// Empties the grid and clears the displayed list; the Category controls are dropped, not
        /// unhooked.
        /// </summary>
        public void Reset()
        {
            Tpl = null;
            VisComponent = null;
            Categories.Clear();
            Update();
        }

        /// <summary>
        /// Selects every line whose kernel property name equals the error's property name,
        /// comparing ordinally and case-sensitively.
        /// </summary>
        public void ShowError(Error error)
        {
            foreach (Category c in Categories)
            {
                foreach (PropertyGridLine pgl in c.Properties)
                {
                    string propertyName = pgl.Property.GetKernelName();
                    if (propertyName.Equals(error.propertyName))
                    {
                        pgl.Select(error);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the whole template, using the first instance of its first bundle for live values,
        /// or no instance if that bundle is missing or empty.
        /// </summary>
        public void CreateProperties(Template template)
        {
            VisComponent visComponent = null;
            if (template.bundles.Count > 0 && template.bundles[0] != null && template.bundles[0].Instances.Count > 0)
            {
                visComponent = template.bundles[0].Instances[0];
            }
            Tpl = template;
            VisComponent = visComponent;
            menu.VisComponent = visComponent;
            menu.CurrentTemplate = template;
            menu.SelectTemplate(template);
            CreateProperties(Tpl, VisComponent);
            Update();
        }
        /// <summary>
        /// The instance must have a bundle, because the template is read through it.
        /// </summary>
        public void CreateProperties(VisComponent instance)
        {
            Template template = instance.Bundle.template;
            Tpl = template;
            VisComponent = instance;
            menu.VisComponent = instance;
            menu.CurrentTemplate = template;
            menu.SelectTemplate(template);
            CreateProperties(Tpl, VisComponent);
            Update();
        }
        /// <summary>
        /// Rebuilds lines for the current template. If the bound component is gone or has lost its
        /// bundle or template, the first instance of the first bundle is used instead; with no
        /// template or no bundles nothing happens.
        /// </summary>
        public void UpdateProperties()
        {
            if (VisComponent == null || VisComponent.Bundle == null || VisComponent.Bundle.template == null)
            {
                if (Tpl == null || Tpl.bundles.Count == 0)
                {
                    return;
                }
                VisComponent visComponent = null;
                if (Tpl.bundles[0] != null && Tpl.bundles[0].Instances.Count > 0)
                {
                    visComponent = Tpl.bundles[0].Instances[0];
                }
                VisComponent = visComponent;
            }
            CreateProperties(Tpl, VisComponent);
            Update();
        }

        public void UpdateMenu()
        {
            if (Tpl != null)
                menu.SelectTemplate(Tpl);
        }

        /// <summary>
        /// Highlights the component of the grid that was last active, which need not be this grid.
        /// </summary>
        public void highlightComponentClicked(object sender, RoutedEventArgs e)
        {
            WinStudio.VisDesigner.SelectionBox sb = WinStudio.VisDesigner.SelectionBox.Instance();
            VisComponent component = PropertyBoxManager.SelectedStudioGrid.Grid.VisComponent;
            if (component != null)
            {
                List<VisComponent> instances = new List<VisComponent>();
                instances.Add(component);

                sb.ShowInstances(instances);
            }
        }
        public void Update(object sender, RoutedEventArgs e)
        {
            Update();
        }

        public void Update()
        {
            // IsChecked is a nullable bool, so an unset toggle gives the alphabetical view.
            if (menu.categorized.IsChecked == true)
            {
                List<UserControl> items = GetCategorizedItems();
                propertyBox.Update(items);
            }
            else
            {
                List<UserControl> items = GetAlphabeticalItems();
                propertyBox.Update(items);
            }
        }

        /// <summary>
        /// Each category header is followed by its lines only when expanded. The lines are sorted
        /// in place by attribute Position, so the stored order changes too.
        /// </summary>
        private List<UserControl> GetCategorizedItems()
        {
            List<UserControl> result = new List<UserControl>();
            foreach (Category category in Categories)
            {
                result.Add(category);
                if (category.IsExpanded)
                {
                    category.Properties.Sort(delegate(PropertyGridLine l1, PropertyGridLine l2) { return l1.Property.attr.Position.CompareTo(l2.Property.attr.Position); });
                    foreach (PropertyGridLine property in category.Properties)
                    {
                        result.Add(property);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the first line whose name editor text matches exactly, or null.
        /// </summary>
        public PropertyGridLine GetPropertyGUIByName(string name)
        {
            foreach (Category category in Categories)
            {
                foreach (PropertyGridLine property in category.Properties)
                {
                    if (property.nameEditor.Text.Equals(name))
                    {
                        return property;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Flattens all categories into one list sorted by kernel name, without headers.
        /// </summary>
        private List<UserControl> GetAlphabeticalItems()
        {
            List<PropertyGridLine> properties = new List<PropertyGridLine>();
            foreach (Category category in Categories)
            {
                foreach (PropertyGridLine property in category.Properties)
                {
                    properties.Add(property);
                }
            }
            properties.Sort(delegate(PropertyGridLine l1, PropertyGridLine l2) { return l1.Property.GetKernelName().CompareTo(l2.Property.GetKernelName()); });

            return new List<UserControl>(properties);
        }
        /// <summary>
        /// Builds the data, then updates the existing controls to match it.
        /// </summary>
        public void CreateProperties(Template template, VisComponent instance)
        {
            List<CategoryData> dirtyCategories = CreateCategories(template, instance);
            UpdateCategories(dirtyCategories);
        }
        /// <summary>
        /// Returns only non-empty groups: the four fixed ones in the order Common, Special,
        /// Designer, EventHandler, followed by any other category named by an attribute, in the
        /// order it first appears.
        /// </summary>
        private List<CategoryData> CreateCategories(Template template, VisComponent instance)
        {
            List<CategoryData> categories = new List<CategoryData>(10);
            categories.Add(new CategoryData("Common"));
            categories.Add(new CategoryData("Special"));
            categories.Add(new CategoryData("Designer"));
            categories.Add(new CategoryData("EventHandler"));

            // Properties flagged ShowInitially that the template lacks are added to it with an
            // empty formula, so this call also changes the template.
            ComponentInfo info = VisEngine.ComponentByName[template.Info.Type.Name];
            foreach (KeyValuePair<string, PropInfo> pair in info.PropertyByName)
            {
                VisPropAtt visAttribute = pair.Value.VisAttribute;
                if (visAttribute.ShowInitially && !template.Properties.ContainsKey(pair.Key))
                {
                    VisEngine.CreateOrSetTemplateProperty(template, pair.Key, "");
                }
            }

            // Type is not a template property; a read-only style entry with the component type
            // name as formula is added to Common at Position 2.
            TemplateProperty typeProperty = new TemplateProperty(template, "Type", null, PropertyKind.Called);
            typeProperty.Formula = template.Info.Type.Name;
            StudioProperty entry = new TypeProperty(template, typeProperty, null);
            entry.attr = new VisPropAtt(VisPropAtt.PropertyType.String, null);
            entry.attr.Position = 2;
            AddCategorizedItem(categories, "Common", entry);

            foreach (KeyValuePair<string, TemplateProperty> pair in template.Properties)
            {
                TemplateProperty property = pair.Value;
                string key = pair.Key;
                string categoryName = "Common";
                VisPropAtt visAttribute = null;
                // The key match ignores case, so "name" and "Name" both create a NameProperty.
                if (pair.Key.ToUpper() == "NAME")
                {
                    entry = new NameProperty(template, property, instance);
                }
                else if (pair.Key.ToUpper() == "ROWS")
                {
                    entry = new RowsProperty(template, property, instance);
                }
                else
                {
                    entry = new StudioProperty(template, property, instance);
                }

                // PopUp properties always go to Designer with a plain string attribute; other
                // properties take attribute and category from the component type when it declares
                // them.
                if (property.PropKind == PropertyKind.PopUp)
                {
                    categoryName = "Designer";
                    entry.attr = new VisPropAtt(VisPropAtt.PropertyType.String, " ");
                }
                else
                {
                    PropInfo propInfo = null;
                    if (info.PropertyByName.TryGetValue(key, out propInfo))
                    {
                        entry.attr = propInfo.VisAttribute;
                        visAttribute = propInfo.VisAttribute;
                        categoryName = visAttribute.PropertyCategory;
                    }
                }

                // Properties the component type does not know stay in Common, with Position 0 so
                // they sort first.
                if (entry.attr == null)
                {
                    entry.attr = new VisPropAtt(VisPropAtt.PropertyType.String, " ");
                    entry.attr.Position = 0;
                }

                AddCategorizedItem(categories, categoryName, entry);
            }

            List<CategoryData> result = new List<CategoryData>(10);
            for (int i = 0; i < categories.Count; i++)
            {
                if (categories[i].Properties.Count > 0)
                    result.Add(categories[i]);
            }
            return result;
        }

        /// <summary>
        /// Appends the property to the group with exactly this name, creating the group at the end
        /// of the list if absent.
        /// </summary>
        public static void AddCategorizedItem(List<CategoryData> categories, string categoryName, StudioProperty property)
        {
            CategoryData data = categories.Find(delegate(CategoryData i) { return i.Name == categoryName; });
            if (data == null)
            {
                data = new CategoryData(categoryName);
                categories.Add(data);
            }
            data.Properties.Add(property);
        }

        /// <summary>
        /// Brings Categories to the same count as the data and then renames and refills each
        /// control by index. New controls get Update attached to their expand and hide buttons so a
        /// click redraws the list; controls being removed are detached first.
        /// </summary>
        private void UpdateCategories(List<CategoryData> categories)
        {
            if (categories.Count < Categories.Count)
            {
                int pos = categories.Count - 1;
                if (pos < 0)
                    pos = 0;
                int remove = Categories.Count - categories.Count;
                for (int i = 0; i < remove; i++)
                {
                    Category category = Categories[pos + i];
                    category.expandButton.MouseDown -= Update;
                    category.hideButton.MouseDown -= Update;
                }
                Categories.RemoveRange(pos, remove);
            }
            for (int i = 0; i < categories.Count; i++)
            {
                Category category;
                if (i >= Categories.Count)
                {
                    category = new Category(categories[i].Name);
                    category.expandButton.MouseDown += Update;
                    category.hideButton.MouseDown += Update;
                    Categories.Add(category);
                }
                else
                {
                    category = Categories[i];
                    category.SetName(categories[i].Name);
                }
                UpdateProperties(category, categories[i]);
            }
        }
        /// <summary>
        /// Same reconciliation for lines: the list is trimmed to the data count, lines beyond the
        /// old count are created, and existing lines are reloaded with UpdateData.
        /// </summary>
        private void UpdateProperties(Category category, CategoryData data)
        {
            if (data.Properties.Count < category.Properties.Count)
            {
                int pos = data.Properties.Count - 1;
                if (pos < 0)
                    pos = 0;
                int remove = category.Properties.Count - data.Properties.Count;
                category.Properties.RemoveRange(pos, remove);
            }
            for (int i = 0; i < data.Properties.Count; i++)
            {
                if (i >= category.Properties.Count)
                {
                    PropertyGridLine line = new PropertyGridLine(this, data.Properties[i]);
                    category.Properties.Add(line);
                }
                else
                {
                    PropertyGridLine line = category.Properties[i];
                    line.UpdateData(data.Properties[i]);
                }
            }
        }

        private void propertyBox_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void menu_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
