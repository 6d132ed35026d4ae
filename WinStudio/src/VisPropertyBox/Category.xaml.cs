/*
 * Property-box group control that holds PropertyGUI entries under a labelled header with expand
 * and collapse icons. IsExpanded keeps exactly one of the two icons visible: collapse while
 * expanded, expand otherwise. The constructor sets it to true after InitializeComponent has
 * created the named elements, and the click handler toggles it. Sort orders the entries by GUI
 * name.
 */
namespace WinStudio.VisPropertyBox {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Collections.Generic;

    public partial class Category : UserControl {
        public string CategoryName { get; set; }
        public List<PropertyGUI> Properties { get; private set; }
        private bool isExpanded = false;
        public bool IsExpanded {
            get {
                return this.isExpanded;
            }
            set {
                this.isExpanded = value;
                // Expanded shows the collapse icon and hides the expand icon; collapsed does the
                // reverse.
                if (this.isExpanded) {
                    this.expandButton.Visibility = Visibility.Hidden;
                    this.hideButton.Visibility = Visibility.Visible;
                } else {
                    this.expandButton.Visibility = Visibility.Visible;
                    this.hideButton.Visibility = Visibility.Hidden;
                }
            }
        }

        #region Constructors
        public Category() {
            this.Properties = new List<PropertyGUI>();
            // Must run before IsExpanded is set, because the setter uses expandButton and
            // hideButton.
            this.InitializeComponent();
            this.IsExpanded = true;
            this.Background = ColorConstants.Normal();
            this.border.BorderBrush = ColorConstants.Normal();
            this.border.Background = ColorConstants.Normal();
            this.expandButton.Source = WinStudio.Properties.Resources.treeview_expand.GetImage();
            this.hideButton.Source = WinStudio.Properties.Resources.treeview_collapse.GetImage();
            // Stretch.None draws the icons at their own size.
            this.expandButton.Stretch = Stretch.None;
            this.hideButton.Stretch = Stretch.None;
        }
        public Category(string categoryName)
            : this() {
            this.CategoryName = categoryName;
            this.groupNameLabel.Content = categoryName;
        }
        #endregion

        public void Sort() {
            // string.CompareTo compares with culture rules, so "Height" sorts before "Width". A
            // null GUI name on the left side throws.
            this.Properties.Sort((a, b) => {
                return a.Property.GetGUIName().CompareTo(b.Property.GetGUIName());
            });
        }

        private void ExpandButtonClick(object sender, RoutedEventArgs e) {
            // Each click flips the state, which swaps the visible icon.
            this.IsExpanded = !this.IsExpanded;
        }
    }
}
