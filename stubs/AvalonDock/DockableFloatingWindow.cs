// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace AvalonDock
{
    /// <summary>
    /// A tool window holding one FloatingDockablePane (its Content) with a floating content.
    /// When the user closes it, its contents go back to their panes, hidden.
    /// </summary>
    public class DockableFloatingWindow : Window
    {
        internal readonly DockingManager Manager;
        internal readonly FloatingDockablePane Pane;
        private bool closingByManager;

        internal DockableFloatingWindow(DockingManager manager)
        {
            Manager = manager;
            Pane = new FloatingDockablePane();
            Content = Pane;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            // An owner can only be set once its window has been shown.
            Window owner = GetWindow(manager);
            if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                Owner = owner;
        }

        /// <summary>Closes the window without sending its contents back.</summary>
        internal void CloseByManager()
        {
            closingByManager = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Manager.FloatingWindowClosed(this);
            if (closingByManager)
                return;
            List<DockableContent> contents = Pane.Items.OfType<DockableContent>().ToList();
            foreach (DockableContent content in contents) {
                Manager.DockBack(content, null);
                content.Hide();
            }
        }
    }
}
