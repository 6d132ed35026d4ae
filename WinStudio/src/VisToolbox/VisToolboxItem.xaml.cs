/*
 * Toolbox entry for one component type. Hovering tints it, dragging with the left button starts a
 * WinForms copy drag that carries its TypeTemplate, and clicking cycles its selection state. Every
 * entry shares selection through the static SelectedItem and IsOneSelected fields, so at most one
 * entry is highlighted, and Deselect can reset it from elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VisTool;
using ComponentInfo = VisTool.TypeTemplate;
using uVisStudio.VisDesigner;
using DragEventArgs = System.Windows.Forms.DragEventArgs;

namespace uVisStudio.VisToolbox
{
    public partial class VisToolboxItem
    {
        public VisToolboxItem()
        {
            InitializeComponent();
        }

        public static VisToolboxItem SelectedItem;
        public static bool IsOneSelected;
        
        public ComponentInfo ComponentInfo { get; private set; }

        public VisToolboxItem(ComponentInfo componentInfo) : this()
        {
            ComponentInfo = componentInfo;
            itemLabel.Content = ComponentInfo.Name;
        }

        void ItemMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The selected entry keeps its own colour while the pointer passes over it.
            if (this != SelectedItem)
                itemBorder.Background = ColorConstants.Normal();
        }
          
        void ItemMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this != SelectedItem)
                itemBorder.Background = ColorConstants.Background();
        }

        void ItemMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // All existing designer selection boxes are removed before the drag starts.
                SelectionBox.DeleteAll();
                // DoDragDrop does not return until the drop ends; the payload is this entry's
                // TypeTemplate.
                dragUserControl.DoDragDrop(ComponentInfo, System.Windows.Forms.DragDropEffects.Copy);
            }
        }

        void ItemMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Repeated clicks on the same entry cycle its state. The first selects it (cornflower
            // blue) and the second turns it light green with IsOneSelected false. The third clears
            // the selection.
            if (SelectedItem != this)
            {
                if (SelectedItem != null)
                {
                    SelectedItem.itemBorder.Background = ColorConstants.Background();
                }
                SelectedItem = this;
                SelectedItem.itemBorder.Background = ColorConstants.Selected();
                IsOneSelected = true;
                
            }
            else if (IsOneSelected)
            {
                IsOneSelected = false;
                SelectedItem.itemBorder.Background = Brushes.LightGreen;
            }
            else
            {
				SelectedItem.itemBorder.Background = ColorConstants.Background();
                IsOneSelected = false;
				SelectedItem = null;
            }

        }

        /// <summary>
        /// Does nothing when no entry is selected; otherwise it restores that entry's background
        /// and clears both static fields.
        /// </summary>
        public static void Deselect()
        {
            if (SelectedItem == null)
            {
                return;
            }
            SelectedItem.itemBorder.Background = ColorConstants.Background();
            SelectedItem = null;
            IsOneSelected = false;
        }
    }
}
