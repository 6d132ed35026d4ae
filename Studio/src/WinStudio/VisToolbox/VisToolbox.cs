/*
 * Builds the designer toolbox. It makes one group for each distinct toolbox category among the
 * engine's registered components, and fills each group with items for the components marked to
 * show in the toolbox. It then lists the items of all groups in one panel, sorted by type name.
 * Changing a group's expanded state rebuilds the panel, and a hook cancel event deselects the
 * selected toolbox item.
 */
namespace WinStudio.VisToolbox
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media.Animation;

    using VisTool;
    using VisTool.Controls;

    /// <summary>
    /// Class containing all Toolbox items.
    /// </summary>
    public partial class VisToolbox : UserControl
    {
        /// <summary>
        /// List containing all ToolboxGroups.
        /// </summary>
        public List<VisToolboxGroup> ToolboxGroups { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisToolbox"/> class.
        /// </summary>
        public VisToolbox()
        {
            this.InitializeComponent();

            // The list must exist before CreateToolboxGroups adds groups to it.
            this.ToolboxGroups = new List<VisToolboxGroup>();

            this.CreateToolboxGroups();
            this.ShowToolboxGroups();

            Hook.CancelEvent += new EventHandler(this.OnCancelEvent);
        }

        /// <summary>
        /// Occurs after event escape.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void OnCancelEvent(object sender, EventArgs e)
        {
            if (VisToolboxItem.IsOneSelected)
            {
                VisToolboxItem.Deselect();
            }
        }

        /// <summary>
        /// Creates one group for each Toolbox category.
        /// </summary>
        private void CreateToolboxGroups()
        {
            // Holds the categories that already have a group, so each category gets only one;
            // components in categories A, B, A yield two groups.
            var others = new List<string>();

            foreach (var info in VisEngine.ComponentByName.Values)
            {
                var cat = info.ClassAttribute.ToolboxCategory;

                if (!others.Contains(cat))
                {
                    var group = new VisToolboxGroup(cat);
                    group.IsExpandedChanged += new EventHandler(this.IsExpandedChanged);
                    group.IsExpanded = true;
                    this.ToolboxGroups.Add(group);
                    others.Add(cat);
                }
            }

            // Second pass, run once every group exists. A component hidden from the toolbox still
            // gives its category a group, which may stay empty.
            foreach (var info in VisEngine.ComponentByName.Values)
            {
                var cat = info.ClassAttribute.ToolboxCategory;

                foreach (var group in this.ToolboxGroups)
                {
                    if (group.nameLabel.Content.Equals(cat) && info.ClassAttribute.ShowInToolbox)
                    {
                        group.AddToolboxItem(new VisToolboxItem(info));
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the toolbox.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void IsExpandedChanged(object sender, EventArgs e)
        {
            this.ShowToolboxGroups();
        }

        /// <summary>
        /// Shows the toolbox.
        /// </summary>
        private void ShowToolboxGroups()
        {
            var items = new List<VisToolboxItem>();
            // Clearing first keeps repeated calls from IsExpandedChanged from adding duplicate
            // entries.
            this.itemsPanel.Items.Clear();

            foreach (var group in this.ToolboxGroups)
            {
                foreach (var item in group.ToolboxItems)
                {
                    items.Add(item);
                }
            }

            // The sort runs across all groups, so the panel shows one alphabetical list rather
            // than items grouped by category.
            items.Sort((a, b) => a.ComponentInfo.Type.Name.CompareTo(b.ComponentInfo.Type.Name));

            foreach (var item in items)
            {
                this.itemsPanel.Items.Add(item);
            }
        }
    }
}
