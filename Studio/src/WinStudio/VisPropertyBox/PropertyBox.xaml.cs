/*
 * Shows a caller-supplied list of user controls in one panel and exposes two integer widths, taken
 * from the property grid's columns 1 and 3, as properties that raise PropertyChanged. The
 * constructor makes this instance the description grid's data context, so bindings there can
 * follow those widths. Resizing recomputes both widths whenever the grid changes size or a
 * splitter is dragged.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace uVisStudio.VisPropertyBox
{
    public partial class PropertyBox : INotifyPropertyChanged
    {
        private int gridSplitterPosition1 = 1;
        private int gridSplitterPosition2 = 1;

        public PropertyBox()
        {
            InitializeComponent();

            propertiesGrid.SizeChanged += PropertiesGridSizeChanged;
            DescriptionGrid.DataContext = this;
            DescriptionGrid.Background = ColorConstants.Normal();
        }

        public void Update(List<UserControl> controlItems)
        {
            // Clearing first makes each call replace the panel's contents rather than append to
            // them, so an empty list leaves the panel empty.
            ControlItems.Children.Clear();
            ControlItems.Background = ColorConstants.Normal();
            foreach (var item in controlItems)
            {
                // This is set inside the loop, so an empty list leaves the panel's data context
                // unchanged.
                ControlItems.DataContext = this;
                ControlItems.Children.Add(item);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int GridSplitterPosition1 {
            get { return gridSplitterPosition1; }
            set
            {
                gridSplitterPosition1 = value;
                // The event stays null until a listener subscribes. The setter raises it even when
                // the value has not changed.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GridSplitterPosition1"));
            }
        }

        public int GridSplitterPosition2
        {
            get { return gridSplitterPosition2; }
            set
            {
                gridSplitterPosition2 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GridSplitterPosition2"));
            }
        }

        private void PropertiesGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resizing();
        }

        /// <summary>
        /// Dragging a splitter moves width between columns without resizing the grid itself, so
        /// this handler updates the widths during a drag.
        /// </summary>
        private void GridSplitterDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            Resizing();
        }

        /// <summary>
        /// Keeps the header borders' widths, bound to these properties, in step with the two
        /// resizable columns; the +2 covers each 2-pixel splitter column, e.g. a 100-wide column
        /// gives 102.
        /// </summary>
        private void Resizing()
        {
            // The int cast truncates the width, so a column that is 100.7 wide gives 102.
            double col1 = propertiesGrid.ColumnDefinitions[1].ActualWidth + 2;
            double col2 = propertiesGrid.ColumnDefinitions[3].ActualWidth + 2;
            GridSplitterPosition1 = (int)col1;
            // ActualWidth is never negative, so this clamp only guards the int value.
            if (col1 < 0)
                GridSplitterPosition1 = 0;
            GridSplitterPosition2 = (int)col2;
            if (col2 < 0)
                GridSplitterPosition2 = 0;
        }
    }
}
