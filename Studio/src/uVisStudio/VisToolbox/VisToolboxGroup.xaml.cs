/*
 * A collapsible toolbox section. It has a header label set by the name constructor and an expand
 * button that toggles IsExpanded, swaps its icon and raises IsExpandedChanged. AddToolboxItem only
 * appends to the ToolboxItems list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace uVisStudio.VisToolbox
{
    public partial class VisToolboxGroup : UserControl
    {
        public EventHandler IsExpandedChanged;
        public List<VisToolboxItem> ToolboxItems { get; private set; }
        public bool IsExpanded { get; set; }

        public VisToolboxGroup()
        {
            this.ToolboxItems = new List<VisToolboxItem>();

            InitializeComponent();

            this.border.Background = ColorConstants.MenuBackGround();

            expandButton.Source = Properties.Resources.treeview_collapse.GetImage();
            expandButton.Stretch = System.Windows.Media.Stretch.None;
        }

        public VisToolboxGroup(string groupName) :this()
        {
            this.nameLabel.Content = groupName;
        }

        void ExpandButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            IsExpanded = !IsExpanded;
            expandButton.Source = IsExpanded ? Properties.Resources.treeview_collapse.GetImage() : Properties.Resources.treeview_expand.GetImage();
            // The delegate is called with no null check, so it must be assigned before the button
            // is first clicked.
            IsExpandedChanged(this, new EventArgs());
        }

        public void AddToolboxItem(VisToolboxItem toolboxItem)
        {
            this.ToolboxItems.Add(toolboxItem);
        }
    }
}
