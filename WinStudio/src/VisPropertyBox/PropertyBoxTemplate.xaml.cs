/*
 * Builds and refreshes a property grid for a template and one of its component instances. The
 * CreateProperties overloads store the template and instance, pass both to the menu, and group the
 * template's properties into named CategoryData buckets. Those buckets are synced by position into
 * long-lived Category and PropertyGUI controls. Update then hands propertyBox a flat list, with
 * category headers or without, depending on the menu's check boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using VisTool;
using VisLibrary;
using System.Collections.Generic;

namespace WinStudio.VisPropertyBox
{
	public partial class PropertyBoxTemplate : UserControl
	{
		/// <summary>
		/// Template being shown. Reset clears it, and UpdateProperties then returns early unless
		/// the instance can still supply a template.
		/// </summary>
		public VisTool.Template Tpl = null;
		public VisTool.VisComponent VisComponent = null;

		/// <summary>
		/// Category controls kept between rebuilds. Entry i is reused for the i-th name-sorted
		/// category of the next build, so rows are updated in place rather than recreated.
		/// </summary>
		private List<Category> Categories { get; set; }

		public PropertyBoxTemplate()
		{
			Categories = new List<Category>();

			InitializeComponent();
			menu.PropertyGrid = this;
			menu.SetupEvents();
		}
		public void Reset()
		{
			Tpl = null;
			VisComponent = null;
			Categories.Clear();
			menu.Reset();
			// With Categories cleared, Update passes propertyBox an empty list, which blanks the
			// grid.
			Update();
		}
		public void ShowError(VisLibrary.Error error)
		{
			foreach (Category category in Categories)
			{
				foreach (PropertyGUI propertyGUI in category.Properties)
				{
					string name = propertyGUI.Property.GetKernelName();
					// Matches on kernel name across all categories, so every row carrying that
					// name is selected, not just the first.
					if (name.Equals(error.propertyName))	propertyGUI.Select(error);
				}
			}
		}
		public void CreateProperties(VisTool.Template template)
		{
			// Default instance is the first instance of the first bundle. It stays null when there
			// are no bundles or the bundle is empty, and the grid is then built from the template
			// alone.
			VisTool.VisComponent instance = null;
			if (template.bundles.Count > 0)
			{
				VisTool.Bundle bundle = (VisTool.Bundle)template.bundles[0];
				if (bundle != null)
				{
					if (bundle.Instances.Count > 0)
					{
						instance = bundle.Instances[0];
					}
				}
			}

			Tpl = template;
			VisComponent = instance;
			menu.VisComponent = instance;
			menu.PropertyTemplate = template;
			menu.SelectTemplate(template);
			CreateProperties(Tpl, VisComponent);
			Update();
		}
		public void CreateProperties(VisTool.VisComponent instance)
		{
			// Here the template comes from the instance's bundle, so instance.Bundle must be set.
			VisTool.Template template = instance.Bundle.template;

			Tpl = template;
			VisComponent = instance;
			menu.VisComponent = instance;
			menu.PropertyTemplate = template;
			menu.SelectTemplate(template);
			CreateProperties(Tpl, VisComponent);
			Update();
		}
		public void UpdateProperties()
		{
			// If the current instance has lost its bundle or template, it is replaced using the
			// same first-bundle, first-instance rule as CreateProperties(Template).
			if (VisComponent == null || VisComponent.Bundle == null || VisComponent.Bundle.template == null)
			{
				if (Tpl == null) return;

				VisTool.VisComponent instance = null;
				if (Tpl.bundles.Count > 0)
				{
					VisTool.Bundle bundle = (VisTool.Bundle)Tpl.bundles[0];
					if (bundle != null)
					{
						if (bundle.Instances.Count > 0)
						{
							instance = bundle.Instances[0];
						}
					}
				}
				VisComponent = instance;
			}
			CreateProperties(Tpl, VisComponent);	
			Update();
		}
		public void UpdateMenu()
		{
			if(Tpl != null) menu.SelectTemplate(Tpl);
		}

		public void Update(object sender, System.Windows.RoutedEventArgs e)
		{
			Update();
		}
		public void Update()
		{
			// IsChecked is a nullable bool, so comparing with true treats an indeterminate box as
			// unchecked.
			bool showHidden = (menu.showHidden.IsChecked == true);
			bool categorized = (menu.categorized.IsChecked == true);
			if (categorized)
			{
				List<UserControl> items = GetCategorizedItems(showHidden);
				propertyBox.Update(items);
			}
			else
			{
				List<UserControl> items = GetAlphabeticalItems(showHidden);
				propertyBox.Update(items);
			}
		}
		private List<UserControl> GetCategorizedItems(bool showHidden)
		{
			List<UserControl> items = new List<UserControl>();
			foreach (Category category in Categories)
			{
				items.Add(category);
				// A collapsed category still contributes its header row but none of its
				// properties.
				if (category.IsExpanded)
				{
					foreach (PropertyGUI property in category.Properties)
					{
						// Properties flagged IsClosed appear only when showHidden is checked.
						if (showHidden || property.IsClosed != true) items.Add(property);
					}
				}
			}
			return items;
		}
		/// <summary>
		/// No headers in this mode. Rows still follow category order and each category's own sort,
		/// with no merged re-sort here.
		/// </summary>
		private List<UserControl> GetAlphabeticalItems(bool showHidden)
		{
			List<UserControl> items = new List<UserControl>();
			foreach (Category category in Categories)
			{
				foreach (PropertyGUI property in category.Properties)
				{
					if (showHidden || property.IsClosed != true) items.Add(property);
				}
			}
			return items;
		}

		public void CreateProperties(VisTool.Template template, VisTool.VisComponent instance)
		{
			Dictionary<string, CategoryData> categoryDictionary = CreateCategories(template, instance);

			List<CategoryData> categoryList = new List<CategoryData>(categoryDictionary.Values);
			// Orders categories by name, for example "Layout" before "Misc", which fixes which
			// reused Category control each name lands in.
			categoryList.Sort(delegate(CategoryData a, CategoryData b)
			{
				return a.Name.CompareTo(b.Name);
			});

			UpdateCategories(categoryList);
		}
		private Dictionary<string, CategoryData> CreateCategories(VisTool.Template template, VisTool.VisComponent instance)
		{
			Dictionary<string, CategoryData> categories = new Dictionary<string, CategoryData>();
			ComponentInfo componentInfo = TypeInfo.ComponentByName[template.typeVisComponent.Name];
			foreach (KeyValuePair<string, TemplateProperty> pair in template.Properties)
			{
				TemplateProperty templateProperty = pair.Value;
				string key = pair.Key;
				Property property = new Property(template, templateProperty, instance);
                // Key comparison ignores case. A "name" or "datasource" key replaces the plain
                // Property with the specialised class.
                if (pair.Key.ToUpper() == "NAME")
                {
                    property = new NameProperty(template, templateProperty, instance);
                }
                if (pair.Key.ToUpper() == "DATASOURCE")
                {
                    property = new DatasourceProperty(template, templateProperty, instance);
                }    
				// Keys absent from the component's PropertyByName go to "Misc". Keys present but
				// not exposed are skipped entirely. Any other key is grouped under the name of its
				// PropInfo type.
				string category = "Misc";
				if (componentInfo.PropertyByName.ContainsKey(key))
				{
					PropInfo propInfo = componentInfo.PropertyByName[key];
					if (propInfo.VisAttribute.Exposed == false) continue;
					category = propInfo.Type.Name;
				}
				// The first property seen for a category creates its bucket, and later ones append
				// to it.
				if (categories.ContainsKey(category))
				{
					CategoryData cat = categories[category];
					cat.Properties.Add(property);
				}
				else
				{
					CategoryData cat = new CategoryData();
					cat.Name = category;
					cat.Properties.Add(property);
					categories.Add(category, cat);
				}
			}
			return categories;
		}
		private void UpdateCategories(List<CategoryData> categories)
		{
			// Shrinks Categories to the new count before reuse. With zero new categories, index
			// clamps to 0 and every control is removed.
			if (categories.Count < Categories.Count)
			{
				int index = categories.Count - 1;
				if (index < 0) index = 0;
				int range = Categories.Count - categories.Count;

				Categories.RemoveRange(index, range);
			}
			for (int i = 0; i < categories.Count; i++)
			{
				Category category;
				if (i >= Categories.Count)
				{
					category = new Category(categories[i].Name);
					// Clicks on a header's expand or hide button rerun Update so the list is
					// redrawn.
					category.expandButton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Update);
					category.hideButton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Update);
					Categories.Add(category);
				}
				else
				{
					category = Categories[i];
					// A reused control takes the new name, so headers stay right even when
					// categories shift position.
					category.CategoryName = categories[i].Name;
				}

				CategoryData data = categories[i];
				UpdateProperties(category, data);
				// Sorts the rows after they are synced, so insertion order from the template does
				// not decide display order.
				category.Sort();
			}
		}
		private void UpdateProperties(Category category, CategoryData data)
		{
			// Same trimming as for categories, so the property row count matches
			// data.Properties.Count.
			if (data.Properties.Count < category.Properties.Count)
			{
				int index = data.Properties.Count - 1;
				if (index < 0) index = 0;
				int range = category.Properties.Count - data.Properties.Count;
				
				category.Properties.RemoveRange(index, range);
			}
			for (int i = 0; i < data.Properties.Count; i++)
			{
				if (i >= category.Properties.Count)
				{
					PropertyGUI propertyGUI = new PropertyGUI(data.Properties[i]);
					category.Properties.Add(propertyGUI);
				}
				else
				{
					PropertyGUI propertyGUI = category.Properties[i];
					// The existing row is rebound to the new Property instead of being recreated.
					propertyGUI.UpdateData(data.Properties[i]);
				}
			}
		}
	}

	/// <summary>
	/// Plain data holder for one formula entry: display brush, prefix, formula text, description
	/// and tooltip.
	/// </summary>
	public class FormulaItem
	{
		public Brush Color { get; set; }
		public string Prefix { get; set; }
		public string Formula { get; set; }
		public string Description { get; set; }
		public string ToolTipText { get; set; }

		public FormulaItem(string formula, Brush color, string description, string prefix, string tooltipText)
		{
			Color = color;
			Formula = formula;
			Description = description;
			Prefix = prefix;
			ToolTipText = tooltipText;
		}
	}

	/// <summary>
	/// Intermediate grouping built by CreateCategories, then copied into Category controls by
	/// UpdateCategories.
	/// </summary>
	public class CategoryData
	{
		public string Name = string.Empty;
		public List<Property> Properties = new List<Property>();
	}
}
