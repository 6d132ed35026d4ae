using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;


namespace uVisStudio.VisPropertyBox
   {
		/// <summary>
		/// Interaction logic for Category.xaml
		/// </summary>

	public partial class Category : UserControl
	{
		private bool isExpanded;
		public string CategoryName { get; private set; }
		public List<PropertyGridLine> Properties { get; private set; }

		// bool			get - returns true if the category is expanded, returns false otherwise
		public bool IsExpanded
		{
			get { return isExpanded; }
			// The two arrow images sit on top of each other, and only one is visible at a time.
			set
			{
				isExpanded = value;
				if (isExpanded)
				{
					expandButton.Visibility = Visibility.Hidden;
					hideButton.Visibility = Visibility.Visible;
				}
				else
				{
					expandButton.Visibility = Visibility.Visible;
					hideButton.Visibility = Visibility.Hidden;
				}
			}
		}

		public Category()
		{
			// set up the list of property lines and initialize the control
			Properties = new List<PropertyGridLine>();
			// This must run before IsExpanded is set, because the setter touches expandButton and
			// hideButton.
			InitializeComponent();

			// set the category to be expanded by default
			IsExpanded = true;

			// set the background color of the category control
			Background = ColorConstants.Normal();
			// Normal() returns a new brush on each call, so the border and background do not share
			// one brush object.
			border.BorderBrush = ColorConstants.Normal();
			border.Background = ColorConstants.Normal();

			expandButton.Source = uVisStudio.Properties.Resources.treeview_expand.GetImage();
			hideButton.Source = uVisStudio.Properties.Resources.treeview_collapse.GetImage();
			// Stretch.None keeps the icons at their natural size instead of filling the grid cell.
			expandButton.Stretch = System.Windows.Media.Stretch.None;
			hideButton.Stretch = System.Windows.Media.Stretch.None;
		}

		public Category(string categoryName) : this()
		{
			CategoryName = categoryName;
			groupNameLabel.Content = categoryName;
		}

		public void SetName(string name)
        {
			CategoryName = name;
			groupNameLabel.Content = name;
		}

		// switches the isExpanded flag
		private void ExpandButtonClick(Object sender, RoutedEventArgs e)
		{
			// Both images use this handler, so a click on whichever one is visible flips the
			// state.
			IsExpanded = !IsExpanded;
		}

	}
}
