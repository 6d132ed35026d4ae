using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WinStudio.VisToolbox
{
    /// <summary>
    /// Represents a box containing multiple VisToolboxItems.
    /// </summary>
    public partial class VisToolboxGroup : UserControl
    {
        /// <summary>
        /// The event to be fired when IsExpanded is changed.
        /// </summary>
        public EventHandler IsExpandedChanged;

        /// <summary>
        /// Is used for adding and removing VisToolboxItems.
        /// </summary>
        public List<VisToolboxItem> ToolboxItems { get; private set; }

        /// <summary>
        /// Represents whether the group is expanded or not.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Creates a VisToolboxGroup, with no specified name.
        /// </summary>
        public VisToolboxGroup()
        {
            ToolboxItems = new List<VisToolboxItem>();
            InitializeComponent();

            // ToolboxItems is created before InitializeComponent, so the list is never null even
            // if the XAML load fails.
            this.border.Background = ColorConstants.MenuBackGround();

            // A new group starts with IsExpanded false but shows the collapse image, so the image
            // and the flag disagree until the first click.
            this.expandButton.Source = WinStudio.Properties.Resources.treeview_collapse.GetImage();
            this.expandButton.Stretch = System.Windows.Media.Stretch.None;
        }

        /// <summary>
        /// Creates a new VisToolboxGroup with the specified name.
        /// </summary>
        /// <param name="groupName">The name you wish to give your VisToolboxGroup.</param>
        public VisToolboxGroup(string groupName)
            : this()
        {
            this.nameLabel.Content = groupName;

        }

        private void ExpandButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            IsExpanded = !IsExpanded;
            expandButton.Source = IsExpanded ? WinStudio.Properties.Resources.treeview_collapse.GetImage() : WinStudio.Properties.Resources.treeview_expand.GetImage();

            // Listeners are notified only when a handler has been attached to IsExpandedChanged.
            if (IsExpandedChanged != null) IsExpandedChanged(this, new EventArgs());
        }

        /// <summary>
        /// Adds a VisToolboxItem to the VisToolboxGroup.
        /// </summary>
        /// <param name="toolboxItem">The VisToolboxItem you wish to add.</param>
        public void AddToolboxItem(VisToolboxItem toolboxItem)
        {
            // Only adds the item to the list; it is not placed in the visual tree here.
            ToolboxItems.Add(toolboxItem);
        }
    }
}
