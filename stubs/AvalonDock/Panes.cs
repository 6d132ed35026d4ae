// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// A container of dockable contents (its Items), shown one under the other in a ResizingPanel.
    /// The pane collapses while none of its contents is visible.
    /// </summary>
    public abstract class Pane : ItemsControl
    {
        static Pane()
        {
            var panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(ResizingPanel)));
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(Pane), new FrameworkPropertyMetadata(panel));
        }

        internal bool HasVisibleItems
        {
            get {
                foreach (object item in Items) {
                    UIElement element = item as UIElement;
                    if (element != null && element.Visibility == Visibility.Visible)
                        return true;
                }
                return false;
            }
        }

        internal void UpdateVisibility()
        {
            Visibility = HasVisibleItems ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateVisibility();
        }
    }

    /// <summary>A pane of dockable contents inside a docking manager.</summary>
    public class DockablePane : Pane
    {
    }

    /// <summary>The pane inside a DockableFloatingWindow; it holds the floating content.</summary>
    public class FloatingDockablePane : DockablePane
    {
        internal FloatingDockablePane()
        {
        }
    }
}
