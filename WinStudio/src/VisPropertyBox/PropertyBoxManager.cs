/*
 * Drives a fixed set of docked property panes, each a StudioGrid pairing a DockableContent with a
 * PropertyBoxTemplate. Template, instance and error events reuse the pane already bound to that
 * template, or else take one from GetStudioGrid, fill it and dock it on the left. The active pane
 * is tracked in the static SelectedStudioGrid. When forms are shown, every pane is refreshed. When
 * forms close, panes whose template no longer appears in any open form are reset and closed unless
 * every other pane is already hidden. Global event subscriptions are made in the constructor, and
 * form-closed handlers are attached each time a form is shown.
 */
using AvalonDock;
using System;
using System.Collections.Generic;
using System.Linq;
using WinStudio.VisErrors;
using VisTool;

namespace WinStudio.VisPropertyBox
{
    public class PropertyBoxManager
    {
        private AvalonDock.DockingManager dockManager;
        /// <summary>
        /// Order matters: GetStudioGrid falls back to position 0, and CloseGrids closes positions 1
        /// to 3.
        /// </summary>
        private List<StudioGrid> StudioGrids;

        /// <summary>
        /// Static, so it is shared by all managers. It holds the pane whose dock last raised an
        /// active-content change.
        /// </summary>
        public static StudioGrid SelectedStudioGrid;

        public PropertyBoxManager(AvalonDock.DockingManager dockingManager, List<StudioGrid> studioGrids)
        {
            dockManager = dockingManager;
            StudioGrids = studioGrids;
            TemplateHandler.TemplateSelected += TemplateSelected;
            TemplateHandler.InstanceSelected += InstanceSelected;
            PropertyBoxMenu.SelectionChanged += MenuSelectionChanged;
            VisErrorList.TemplateErrorEvent += OnErrorEvent;
            VisTool.VisEngine.ShowForm += OnShowForm;
            
            foreach (StudioGrid grid in studioGrids)
            {
                grid.Dock.IsActiveContentChanged += new EventHandler(OnActiveContentChanged);
            }
        }

        private void OnActiveContentChanged(object sender, EventArgs e)
        {
            // The sender is cast to DockableContent. If no pane owns it, the current selection
            // stays unchanged.
            DockableContent content = (DockableContent)sender;
            foreach (StudioGrid grid in StudioGrids)
            {
                if (grid.Dock == content)
                {
                    SelectedStudioGrid = grid;
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes every pane: the title is set from the template name when one is bound, then
        /// the menu and property rows are updated.
        /// </summary>
        private void MenuSelectionChanged(object sender, EventArgs e)
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                if (studioGrid.Grid.Tpl != null)
                    studioGrid.Dock.Title = studioGrid.Grid.Tpl.Name;

                studioGrid.Grid.UpdateMenu();
                studioGrid.Grid.UpdateProperties();
            }
        }

        /// <summary>
        /// Closes the panes at positions 1, 2 and 3 and leaves position 0 open. At least four panes
        /// are required.
        /// </summary>
        public void CloseGrids()
        {
            StudioGrids[1].Dock.Close(true);
            StudioGrids[2].Dock.Close(true);
            StudioGrids[3].Dock.Close(true);
        }

        private void OnShowForm(object sender, DesignModeEventArgs e)
        {
            VisTool.FormInstance formInstance = (VisTool.FormInstance)e.form.Tag;
            // Removing the handler before adding it keeps exactly one subscription per form
            // instance, even if the form is shown several times.
            formInstance.FormsClosed -= OnFormsClosed;
            formInstance.FormsClosed += OnFormsClosed;

            foreach (StudioGrid studioGrid in StudioGrids)
            {
                if (studioGrid.Grid.Tpl != null)
                    studioGrid.Dock.Title = studioGrid.Grid.Tpl.Name;

                studioGrid.Grid.UpdateMenu();
                studioGrid.Grid.UpdateProperties();
            }
        }

        /// <summary>
        /// Check if template is currently in use.  
        /// </summary>

        private bool StudioGridExists(Template tpl)
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                PropertyBoxTemplate grid = studioGrid.Grid;
                Template gridTpl = grid.Tpl;
                // Equals is called on tpl, so tpl must be non-null. An unbound pane's null
                // template never matches.
                if (tpl.Equals(gridTpl)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first pane bound to tpl, or null. Callers check StudioGridExists first.
        /// </summary>
        private StudioGrid FindStudioGrid(Template tpl)
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                AvalonDock.DockableContent dock = studioGrid.Dock;
                PropertyBoxTemplate grid = studioGrid.Grid;
                Template gridTpl = grid.Tpl;

                if (tpl.Equals(gridTpl)) return studioGrid;
            }

            return null;
        }

        /// <summary>
        /// Preference order: first a visible pane with no template, then any pane that is hidden or
        /// unbound, and finally pane 0, which gets rebound. For example, with a visible pane bound
        /// to A, a hidden pane bound to B and a visible unbound pane, the third is returned; if
        /// every pane is visible and bound, pane 0 is returned.
        /// </summary>
        private StudioGrid GetStudioGrid()
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                AvalonDock.DockableContent dock = studioGrid.Dock;
                PropertyBoxTemplate grid = studioGrid.Grid;
                if (dock.State != AvalonDock.DockableContentState.Hidden && grid.Tpl == null) return studioGrid;
            }

            foreach (StudioGrid studioGrid in StudioGrids)
            {
                AvalonDock.DockableContent dock = studioGrid.Dock;
                PropertyBoxTemplate grid = studioGrid.Grid;
                if (dock.State == AvalonDock.DockableContentState.Hidden || grid.Tpl == null) return studioGrid;
            }

            return StudioGrids[0];
        }

        private void OnFormsClosed(object sender, EventArgs e)
        {
            UpdateStudioGrids();
        }

        private void UpdateStudioGrids()
        {
            // Collects the distinct templates used by all currently open forms.
            List<Template> tpls = new List<Template>();

            //We add all currently used templates to a list
            foreach (KeyValuePair<string, VisTool.FormTemplate> kvp in VisTool.VisEngine.Forms)
            {
                VisTool.FormTemplate formTpl = kvp.Value;
                foreach( KeyValuePair<string, VisTool.Template> kvp2 in formTpl.Templates)
                {
                    VisTool.Template tpl = kvp2.Value;
                    if (!tpls.Contains(tpl)) tpls.Add(tpl);
                }
            }

            //We update the lists again if a template is no longer being used.
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                PropertyBoxTemplate grid = studioGrid.Grid;
                // A pane with no template also counts as unused here unless some form holds a null
                // template.
                if(!tpls.Contains(grid.Tpl))
                {
                    studioGrid.Dock.Title = "Property Grid";
                    studioGrid.Grid.Reset();
                    // The pane is closed only if another pane is still visible, so the last
                    // visible pane stays open.
                    if (!StudioGridsClosed(studioGrid)) studioGrid.Dock.Close(true);
                }
            }
        }

        /// <summary>
        /// Returns true when every pane other than grid is hidden, including the case where grid is
        /// the only pane.
        /// </summary>
        private bool StudioGridsClosed(StudioGrid grid)
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                if (studioGrid != grid)
                {
                    if (studioGrid.Dock.State != AvalonDock.DockableContentState.Hidden) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An existing pane is shown in place with Show(), while a newly chosen pane is docked on
        /// the left. Properties are built from the instance rather than from its template.
        /// </summary>
        private void InstanceSelected(object sender, InstanceEventArgs e)
        {
            VisTool.Template tpl = e.Instance.Bundle.template;

            StudioGrid studioGrid;

            //studioGrid is exists
            if (StudioGridExists(tpl))
            {
                studioGrid = FindStudioGrid(tpl);

                //We show the grid at the end, so we have to do this now

                studioGrid.Dock.Title = tpl.Name;

                studioGrid.Grid.UpdateMenu();
                studioGrid.Grid.CreateProperties(e.Instance);
                studioGrid.Dock.Show();

                return;
            }

            studioGrid = GetStudioGrid();

            studioGrid.Dock.Title = tpl.Name;

            studioGrid.Grid.UpdateMenu();
            studioGrid.Grid.CreateProperties(e.Instance);
            studioGrid.Dock.Show(dockManager, AnchorStyle.Left);
        }

        /// <summary>
        /// Works like template selection, but calls ShowError after CreateProperties, so the error
        /// appears on the freshly filled grid.
        /// </summary>
        private void OnErrorEvent(object sender, TemplateErrorEventArgs e)
        {
            VisTool.Template tpl = e.Template;

            StudioGrid studioGrid;

            //studioGrid is exists
            if (StudioGridExists(tpl))
            {
                studioGrid = FindStudioGrid(tpl);

                studioGrid.Dock.Title = tpl.Name;

                studioGrid.Grid.UpdateMenu();
                studioGrid.Grid.CreateProperties(tpl);

                studioGrid.Grid.ShowError(e.Error);

                studioGrid.Dock.Show();

                return;
            }

            studioGrid = GetStudioGrid();

            studioGrid.Dock.Title = tpl.Name;

            studioGrid.Grid.UpdateMenu();
            studioGrid.Grid.CreateProperties(tpl);

            studioGrid.Grid.ShowError(e.Error);

            studioGrid.Dock.Show(dockManager, AnchorStyle.Left);
        }

        /// <summary>
        /// Properties are built from the template itself. The reuse-or-pick flow matches
        /// InstanceSelected.
        /// </summary>
        private void TemplateSelected(object sender, TemplateEventArgs e)
        {
            VisTool.Template tpl = e.template;

            StudioGrid studioGrid;

            //studioGrid is exists
            if (StudioGridExists(tpl))
            {
                studioGrid = FindStudioGrid(tpl);

                studioGrid.Dock.Title = tpl.Name;

                studioGrid.Grid.UpdateMenu();
                studioGrid.Grid.CreateProperties(tpl);

                studioGrid.Dock.Show();

                return;
            }

            studioGrid = GetStudioGrid();

            studioGrid.Dock.Title = tpl.Name;

            studioGrid.Grid.UpdateMenu();
            studioGrid.Grid.CreateProperties(tpl);
            studioGrid.Dock.Show(dockManager, AnchorStyle.Left);
        }

    }

    /// <summary>
    /// Holds one dock pane and the property grid it displays. Tpl on the grid marks which template
    /// the pane is bound to.
    /// </summary>
    public class StudioGrid
    {
        public DockableContent Dock;
        public PropertyBoxTemplate Grid;

        public StudioGrid(DockableContent dock, PropertyBoxTemplate grid)
        {
            Dock = dock;
            Grid = grid;
        }
    }
}
