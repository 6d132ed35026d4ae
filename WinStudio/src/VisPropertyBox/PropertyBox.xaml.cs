using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WinStudio.VisPropertyBox {
    /// <summary>
    /// creates a PropertyBox control
    /// </summary>
    public partial class PropertyBox : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Width of the left header border, bound through GridSplitterPosition1.
        /// </summary>
        private int gridSplitterPosition1 = 1;
        
        
        /// <summary>
        /// constructor of PropertyBox
        /// </summary>
        public PropertyBox() {
            InitializeComponent();
            propertiesGrid.SizeChanged += new SizeChangedEventHandler(PropertiesGridSizeChanged);
            // The header border widths bind to this control's properties, so it must be the data
            // context.
            DescriptionGrid.DataContext = this;
            DescriptionGrid.Background = ColorConstants.Selected();
        }
        
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so the header
        /// border is always remeasured.
        /// </summary>
        public int GridSplitterPosition1
        {
            get { return gridSplitterPosition1; } 
            set
            {
                gridSplitterPosition1 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("GridSplitterPosition1"));
                }
            }            
        }

        private int gridSplitterPosition2 = 1;

        public int GridSplitterPosition2
        {
            get { return gridSplitterPosition2; }
            set
            {
                gridSplitterPosition2 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("GridSplitterPosition2"));
                }
            }
        }         
        
        /// <summary>
        /// This method updates the view of the built PropertyBox
        /// </summary>
        /// <param name="controlItems"> List of ControlItems, that are inserted
        /// into the PropertyBox</param>
        public void Update(List<UserControl> controlItems)
        {
            // Clears the old items first, so calling again replaces the list rather than adding to
            // it.
            ControlItems.Children.Clear();
            foreach (UserControl uc in controlItems)
            {
                // Each item keeps this control as its data context, so it can bind to the splitter
                // positions.
                ControlItems.DataContext = this;
                ControlItems.Children.Add(uc);
            }
        }

        /// <summary>
        /// If the Width of the propertiesGrid changes, funtion Resizing() is triggered
        /// </summary>
        private void PropertiesGridSizeChanged(Object sender, SizeChangedEventArgs e){
            Resizing();
        }

        /// <summary>
        /// If GridSplitter is dragged, funtion Resizing() is triggered
        /// </summary>
        private void GridSplitterDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs dragDeltaEventArgs)
        {
            Resizing();
        }

        /// <summary>
        ///  sets the GridSplitter positions
        /// </summary>
        private void Resizing()
        {
            // Plus 2 for the splitter width, so the header border covers the column and its
            // splitter, e.g. 118.6 gives 120.
            double actualWidth1 = propertiesGrid.ColumnDefinitions[1].ActualWidth + 2;
            double actualWidth2 = propertiesGrid.ColumnDefinitions[3].ActualWidth + 2;

            // The cast drops the fraction, and a negative width is raised to zero.
            GridSplitterPosition1 = (int)actualWidth1;
            if (actualWidth1 < 0) GridSplitterPosition1 = 0;

            GridSplitterPosition2 = (int)actualWidth2;
            if (actualWidth2 < 0) GridSplitterPosition2 = 0;
        }
    }
}
