/*
 * Builds the toolbox from TemplateAssemblyManager.TypeTemplates. It first creates one group for
 * each distinct Group value, in order of first appearance, and then adds each template as an item
 * to the group of that name. For display, the items of all groups are merged, sorted by name and
 * put into itemsPanel, so the group order is not shown. The display is rebuilt whenever a group's
 * IsExpanded changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using VisTool;

namespace uVisStudio.VisToolbox
{
    public partial class VisToolbox : UserControl
    {
        #region Properties

        /// <summary>
        /// Get all of the toolbox groups.
        /// </summary>
        public List<VisToolboxGroup> ToolboxGroups { get; private set; }

        #endregion

        public VisToolbox()
        {
            InitializeComponent();
            this.ToolboxGroups = new List<VisToolboxGroup>();

            CreateToolboxGroups();
            ShowToolboxGroups();
        }

        /// <summary>
        /// Create the custom class Items, grouping by their toolbox categories.
        /// </summary>
        private void CreateToolboxGroups()
        {
            List<string> categories = new List<string>();
            foreach (TypeTemplate info in TemplateAssemblyManager.TypeTemplates)
            {
                string categoryName = info.Group;
                if (!categories.Contains(categoryName))
                {
                    VisToolboxGroup group = new VisToolboxGroup(categoryName);
                    group.IsExpandedChanged += IsExpandedChanged;
                    // The handler is attached before IsExpanded is set, so a change event raised
                    // by this set also runs ShowToolboxGroups.
                    group.IsExpanded = true;
                    this.ToolboxGroups.Add(group);
                    categories.Add(categoryName);
                }
            }

            foreach (TypeTemplate info in TemplateAssemblyManager.TypeTemplates)
            {
                string categoryName = info.Group;

                foreach (VisToolboxGroup group in this.ToolboxGroups)
                {
                    // Groups are matched by their label content against the template's Group
                    // value, the same values the groups were created from above.
                    if (group.nameLabel.Content.Equals(categoryName))
                        group.AddToolboxItem(new VisToolboxItem(info));
                }
            }
        }

        private void IsExpandedChanged(object sender, EventArgs e)
        {
            ShowToolboxGroups();
        }

        /// <summary>
        /// Show toolbox items, sorted by type name.
        /// </summary>
        private void ShowToolboxGroups()
        {
            List<VisToolboxItem> items = new List<VisToolboxItem>();
            // Clearing first lets repeated calls from IsExpandedChanged refill the panel without
            // duplicate items.
            itemsPanel.Items.Clear();

            foreach (VisToolboxGroup group in this.ToolboxGroups)
            {
                    // Items are gathered from every group; whether a group is expanded is not
                    // checked here.
                    foreach (VisToolboxItem child in group.ToolboxItems)
                    {
                        items.Add(child);
                    }
            }
            // The sort uses string CompareTo on type names, so "Button" comes before "Label"
            // whatever their groups are.
            items.Sort(delegate(VisToolboxItem a, VisToolboxItem b) { return a.ComponentInfo.Name.CompareTo(b.ComponentInfo.Name); });

            foreach (VisToolboxItem item in items)
                itemsPanel.Items.Add(item);
        }
    }
}
