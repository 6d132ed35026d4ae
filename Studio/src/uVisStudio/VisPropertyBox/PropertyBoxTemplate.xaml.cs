/*
 * Shows and edits the properties of one selected template, or of one of its row instances, in a
 * property grid. Each CreateProperties overload records the template and instance, points the menu
 * at them, builds fresh CategoryData lists from the template's value, event and designer
 * properties, and then fits them into the existing Category and PropertyGridLine controls by
 * position, reusing controls rather than recreating them. Update must follow such a rebuild: it
 * flattens Categories into the control list handed to propertyBox, either grouped and sorted by
 * position or purely alphabetical, depending on the menu's categorized check box. The instance is
 * held as an address and resolved on each read of cmp. Defining DEBUG here keeps this file's
 * Debug.Print calls compiled in every build.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using VisPropAtt = VisTool.PropSpec;
using uVisStudio.VisDesigner;

namespace uVisStudio.VisPropertyBox
{
    /// <summary>
    /// Interaction logic for PropertyBoxTemplate.xaml
    /// </summary>
    public partial class PropertyBoxTemplate
    {
        /// <summary>
        /// the template if an template is selected
        /// </summary>
        public Template Tpl = null;
        
        /// <summary>
        /// the instance if an instance is selected; kept as its address, so after a refresh, which
        /// makes the instances anew, it is the instance now at that place
        /// </summary>
        public VisComponent cmp { get { return cmpAddress == null ? null : cmpAddress.GetControl(); } set { cmpAddress = value == null ? null : new VisEngine.ControlAddress(value); } }
        /// <summary>
        /// Backing store for cmp; the getter resolves it through GetControl on every read, so each
        /// read of cmp in a method does its own lookup.
        /// </summary>
        VisEngine.ControlAddress cmpAddress;
        public bool isSomeCopyProperties = false;
        public DateTime LastUsed = DateTime.Now;

        /// <summary>
        /// Category header controls currently in the grid, one per non-empty CategoryData of the
        /// last build; UpdateCategories reuses them by index, so each reused header keeps its
        /// expanded state across a rebuild.
        /// </summary>
        public List<Category> Categories { get; set; }

        /// <summary>
        /// contains the places, where the properties are added into the grid
        /// </summary>
        public List<PropertyGridLine> listSelectedProperties = new List<PropertyGridLine>();

        public PropertyGridLine SelectedProperty;

        /// <summary>
        /// Categories is created first so it is never null. menu is an element created by
        /// InitializeComponent, so it gets its back reference and its events only after that call.
        /// </summary>
        public PropertyBoxTemplate()
        {
            Categories = new List<Category>();
            InitializeComponent();
            menu.PropertyGrid = this;
            menu.SetupEvents();
        }

        /// <summary>
        /// Clears the selection and all category controls; Update then hands propertyBox an empty
        /// list in either view mode.
        /// </summary>
        public void Reset()
        {
            Tpl = null;
            cmp = null;
            Categories.Clear();
            Update();
        }

        /// <summary>
        /// Shows an error of the running template if it has one.
        /// The property are searched by the name and marked if found.
        /// </summary>
        /// <param name="error">The error to be displayed.</param>
        public void ShowError(VisLibrary.Error error)
        {
            String propName;
            // Every line whose template property name equals the error's property name is marked,
            // so a name appearing in several categories marks each of them. With no match the grid
            // is left unchanged.
            foreach (Category cat in Categories)
            {
                foreach (PropertyGridLine item in cat.Properties)
                {
                    propName = item.Property.TemplateProperty.Name;
                    if (propName.Equals(error.propertyName))
                    {
                        item.Select(error);
                    }
                }
            }
        }

        /// <summary>
        /// Opens properties of the given Template to be edited from the user.
        /// </summary>
        /// <param name="template">The Template the properties should be shown from</param>
        public void CreateProperties(Template template)
        {
            // ist die standardGUI ausgewählt, wird autmatisch niemals ein Control angezeigt.
            // es gibt aber teilweise Funktionen, die die gewählte GUI dann an ein Control übergeben.
            // Um die Funktion richtig ausführen zu lassen, wird hier das erste Grid aus der Projektliste verwendet.
            // The shown values come from the first instance of the row bundle. Without one, cmp is
            // null and only the template is shown.
            if (template.RowBundle != null && template.RowBundle.Instances.Count > 0 )
            {
                cmp = template.RowBundle.Instances[0];
            }
            else
            {
                cmp = null;
            }
            // Tpl and cmp must be set before the rebuild, because its Debug.Print messages read
            // Tpl. The menu gets no component because a template, not an instance, was chosen.
            Tpl = template;
            menu.VisComponent = null;
            menu.CurrentTemplate = template;
            menu.SelectTemplate(template);
            CreateProperties(Tpl, cmp);
            Update();            
        }

        /// <summary>
        /// Creates properties form a given component. 
        /// </summary>
        /// <param name="instance">The component the properties are shown from.</param>
        public void CreateProperties(VisComponent instance)
        {
            // The template comes from the instance's bundle, so neither instance nor its Bundle
            // may be null.
            Template template = instance.Bundle.template;
            Tpl = template;
            cmp = instance;
            menu.VisComponent = instance;
            menu.CurrentTemplate = template;
            menu.SelectTemplate(template);
            CreateProperties(Tpl, cmp);
            Update();
        }

        /// <summary>
        /// Updates the properties of the already visible properties.
        /// Removes all the properties, and displays the new. But it doesn't create
        /// the TemplateProperties again.
        /// </summary>
        public void UpdateProperties()
        {
            // With no instance, the first row instance is used instead. If there is none, the
            // method returns before the rebuild and the grid keeps its previous lines. Tpl must be
            // set on this path.
            if (cmp == null)
            {
                if (Tpl.RowBundle == null || Tpl.RowBundle.Instances.Count == 0) return;
                cmp = Tpl.RowBundle.Instances[0];
            }
            CreateProperties(Tpl, cmp);
            Update();
        }

        /// <summary>
        /// Updates the menu of the running templates properties.
        /// </summary>
        public void UpdateMenu()
        {
            if(Tpl != null)
                menu.SelectTemplate (Tpl);
        }


        public void deleteThisComponent(object sender, RoutedEventArgs e)
        {
            // Acts on the grid of PropertyBoxManager's currently selected studio grid, not
            // necessarily this box. Selection boxes are removed even when no Controller exists,
            // and in that case nothing is deleted.
            Template tpl = PropertyBoxManager.SelectedStudioGrid.Grid.Tpl;
            if (tpl == null) return;
            SelectionBox.DeleteAll();
            if (Controller.Instance == null) return;
            Controller.Instance.DeleteTemplates(new List<Template> { tpl });
        }

        public void selectThisComponent(object sender, RoutedEventArgs e)
        {
            VisComponent instance = PropertyBoxManager.SelectedStudioGrid.Grid.cmp;
            Template tpl = PropertyBoxManager.SelectedStudioGrid.Grid.Tpl;
            // A stored instance whose GUI is missing or disposed counts as absent and is replaced
            // by the template's first row instance, if there is one.
            if (instance == null || instance.guiInstance == null || instance.guiInstance.IsDisposed) 
            {
                instance = null;
                if (tpl != null && tpl.RowBundle != null && tpl.RowBundle.Instances.Count > 0)
                    instance = tpl.RowBundle.Instances[0];
            }

            if (instance == null)
                MessageBox.Show("There is no component to show.\r\nThe property values are old; the formulas are okay.");
            else
            {
                // Existing selection boxes are removed before a new one is made around the
                // instance. The instance is then selected through TemplateHandler, and the new
                // box's form takes focus.
                SelectionBox.DeleteAll();
                SelectionBox sb = new SelectionBox(instance);
                TemplateHandler.SelectTemplate(instance, PropertyBoxManager.SelectedStudioGrid);
                sb.form.Focus();
            }
        }

        public void Update(object sender, RoutedEventArgs e)
        {
            Update();
        }

        public void Update()
        {
            // IsChecked is a nullable bool, so an unset check box counts as unchecked and gives
            // the alphabetical view.
            if (menu.categorized.IsChecked == true)
            {
                List<System.Windows.Controls.UserControl> controls = GetCategorizedItems();
                propertyBox.Update(controls);
            }
            else
            {
                List<System.Windows.Controls.UserControl> controls = GetAlphabeticalItems();
                propertyBox.Update(controls);
            }
        }

        private List<System.Windows.Controls.UserControl> GetCategorizedItems()
        {
            List<System.Windows.Controls.UserControl> controls = new List<System.Windows.Controls.UserControl>();
            foreach (Category category in Categories)
            {
                controls.Add(category);
                // A header is always listed but its lines only when it is expanded, so a collapsed
                // category shows as a single row.
                if (!category.IsExpanded)
                    continue;
                // Sorts the category's own list in place by attribute Position, then by template
                // property name. For example, a property whose fallback attribute has Position 0
                // comes before the Common category's Type line, which has Position 2.
                category.Properties.Sort((a,b)
                    => a.Property.attr.Position != b.Property.attr.Position 
                    ? a.Property.attr.Position.CompareTo(b.Property.attr.Position) 
                    : a.Property.TemplateProperty.Name.CompareTo(b.Property.TemplateProperty.Name));
                foreach (PropertyGridLine item in category.Properties)
                {
                    controls.Add(item);
                }
            }
            return controls;
        }

        public PropertyGridLine GetPropertyGUIByName(string name)
        {
            // Matches the text shown in each line's name editor rather than the template property
            // name. It returns the first match in category order, or null when nothing matches.
            foreach (Category category in Categories)
                foreach (PropertyGridLine gui in category.Properties)
                    if (gui.nameEditor.Text.Equals(name))
                        return gui;
            return null;
        }



        private List<System.Windows.Controls.UserControl> GetAlphabeticalItems()
        {
            // Collects the lines of all categories, collapsed ones included, without any headers,
            // and sorts them by template property name alone.
            List<PropertyGridLine> properties = new List<PropertyGridLine>();
            foreach (Category category in Categories)
            {
                foreach (PropertyGridLine item in category.Properties)
                {
                    properties.Add(item);
                }
            }
            properties.Sort((a, b) => a.Property.TemplateProperty.Name.CompareTo(b.Property.TemplateProperty.Name));
            return new List<System.Windows.Controls.UserControl>(properties);
        }

        /// <summary>
        /// Updates the properties from a given template and component.
        /// </summary>
        /// <param name="template">The template, where the new properties are created from</param>
        /// <param name="instance">The component, the new properties are</param>
        public void CreateProperties(Template template, VisComponent instance)
        {
            // Builds the data first and then fits it into the existing controls. Update is not
            // called here, so callers must run it to show the result.
            List<CategoryData> categories = CreateCategories(template, instance);
            UpdateCategories(categories);
        }

        private List<CategoryData> CreateCategories(Template template, VisComponent instance)
        {
            // The four preset categories are listed first so they keep this order. Any other
            // category is appended by AddCategorizedItem in the order it is first met, and empty
            // ones are dropped at the end.
            List<CategoryData> categories = new List<CategoryData>(10)
            { 
                 new CategoryData("Common"),
                 new CategoryData("Special"),
                 new CategoryData("Designer"),
                 new CategoryData("EventHandler"),
            };

            String propertyCategory;
            TypeTemplate info = template.Info;
            
            // A synthetic Type line that is not taken from the template's property arrays; its
            // formula is the template type's name, and it always goes into Common with Position 2.
            TemplateProperty tplProp = new TemplateProperty("Type", typeof(string), ProprtyKind.Standard) { tpl = template };
            tplProp.Formula = template.Info.Name;
            StudioProperty studioProp = new TypeProperty(template, tplProp, instance);
            studioProp.attr = new VisPropAtt(VisPropAtt.PropertyType.Normal, null);
            studioProp.attr.Position = 2;
            AddCategorizedItem(categories, "Common", studioProp);

            foreach (TemplateProperty tplPropVal in template.valPropArray)
            {
                // Name and DataSource are always shown. Other values are shown only when they have a
                // formula or their attribute asks to be shown initially.
                if (tplPropVal.Name == "Name")
                {
                    // Name gets a NameProperty and DataSource a RowsProperty; every other shown
                    // value uses the plain StudioProperty.
                    studioProp = new NameProperty(template, tplPropVal, instance);
                }
                else if (tplPropVal.Name == "DataSource")
                {
                    studioProp = new RowsProperty(template, tplPropVal, instance);
                }
                else if (tplPropVal.Formula != null || tplPropVal.PropInfo.VisAttribute?.ShowInitially == true)
                {
                    studioProp = new StudioProperty(template, tplPropVal, instance);
                }
                else continue;

                studioProp.attr = tplPropVal.PropInfo.VisAttribute;
                // The category is read before the fallback attribute below is made. A property
                // without a VisPropAtt is therefore filed under a category whose name is null,
                // which AddCategorizedItem creates or reuses like any other, and its fallback
                // attribute has Position 0.
                propertyCategory = studioProp.attr?.PropertyCategory;
                if (studioProp.attr == null)
                {
                    Debug.Print(Tpl.Name + "! " + studioProp.TemplateProperty.Name + " has no VisPropAtt");
                    studioProp.attr = new VisPropAtt(VisPropAtt.PropertyType.Normal, " ");
                    studioProp.attr.Position = 0;
                }
                AddCategorizedItem(categories, propertyCategory, studioProp);
            }

            // Event properties follow the same formula-or-ShowInitially rule and all go into a
            // category named Event, which is appended after the presets when first needed.
            foreach (TemplateProperty tplPropEvt in template.evtPropArray)
            {
                if (tplPropEvt.Formula != null || tplPropEvt.PropInfo.VisAttribute?.ShowInitially == true)
                {
                    studioProp = new StudioProperty(template, tplPropEvt, instance);
                    studioProp.attr = tplPropEvt.PropInfo.VisAttribute;
                    if (studioProp.attr == null)
                    {
                        Debug.Print(Tpl.Name + "! " + studioProp.TemplateProperty.Name + " has no VisPropAtt");
                        studioProp.attr = new VisPropAtt(VisPropAtt.PropertyType.Normal, " ");
                        studioProp.attr.Position = 0;
                    }
                    AddCategorizedItem(categories, "Event", studioProp);
                }
            }

            // All designer properties are shown, ordered by dictionary key, and each gets a Normal
            // attribute with blank category text; they go into Designer regardless of that text.
            var designerProps = template.DesignProperties.OrderBy(v => v.Key);
            foreach (KeyValuePair<String, TemplateProperty> i in designerProps)
            {
                studioProp = new StudioProperty(template, i.Value, instance);
                studioProp.attr = new VisPropAtt(VisPropAtt.PropertyType.Normal, " ");
                AddCategorizedItem(categories, "Designer", studioProp);
            }

            // Drops the categories that have no properties while keeping the order of the rest.
            List<CategoryData> nonEmptyCategories = new List<CategoryData>(10);
            for (int i = 0; i < categories.Count; i++)
                if (categories[i].Properties.Count > 0)
                    nonEmptyCategories.Add(categories[i]);

            return nonEmptyCategories;
        }

        public static void AddCategorizedItem(List<CategoryData> categories, String categoryName, 
            StudioProperty property)
        {
            // Categories are matched by name with ==, so a null name matches an existing
            // null-named category. A missing category is appended at the end, and the property
            // always goes last within its category.
            CategoryData category = categories.Find(i => i.Name == categoryName);
            if (category == null)
            {
                category = new CategoryData(categoryName);
                categories.Add(category);
            }
            category.Properties.Add(property);
        }

        private void UpdateCategories(List<CategoryData> categories)
        {
            int i;
            // When the new build has fewer categories, controls are removed until the counts
            // match, and the rest are renamed and refilled by index. For 5 existing and 3 new, i
            // is 2 and removeCount is 2, so entries 2 and 3 go and the old entry 4 becomes entry
            // 2. For 0 new, i is clamped to 0 and every entry is removed.
            if (categories.Count < Categories.Count)
            {
                i = categories.Count - 1; if (i < 0) i = 0;
                int removeCount = Categories.Count - categories.Count;
                for (int j = 0; j < removeCount; j++)
                {
                    Category cat = Categories[i + j];
                    // Removed headers are detached from Update so their clicks no longer re-render
                    // this grid.
                    cat.expandButton.MouseDown -= Update;
                    cat.hideButton.MouseDown -= Update;
                }
                Categories.RemoveRange(i, removeCount);
            }

            for (i = 0; i < categories.Count; i++)
            {
                Category category;
                if (i >= Categories.Count)
                {
                    category = new Category(categories[i].Name);
                    // Expand and hide clicks re-run Update, so the grid re-renders with the
                    // changed expanded state.
                    category.expandButton.MouseDown += Update;
                    category.hideButton.MouseDown += Update;
                    Categories.Add(category);
                }
                else
                {
                    category = Categories[i];
                    // A reused header keeps its expanded state but takes the new category name.
                    category.SetName(categories[i].Name);
                }
                UpdateProperties(category, categories[i]);
            }
        }

        private void UpdateProperties(Category category, CategoryData data)
        {
            // Lines are trimmed the same way as categories. For 4 lines and 1 new property, i is 0
            // and the 3 lines from index 0 are removed, leaving the old last line to be refilled.
            if (data.Properties.Count < category.Properties.Count)
            {
                int i = data.Properties.Count - 1; if (i < 0) i = 0;
                int removeCount = category.Properties.Count - data.Properties.Count;
                category.Properties.RemoveRange(i, removeCount);
            }

            for (int i = 0; i < data.Properties.Count; i++)
            {
                PropertyGridLine line;
                if (i >= category.Properties.Count)
                {
                    line = new PropertyGridLine(this, data.Properties[i]);
                    category.Properties.Add(line);
                }
                else
                {
                    // Reused lines take the new property through UpdateData. Extra lines are
                    // created with this box as their owner.
                    line = category.Properties[i];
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
