/*
 * Routes template and instance selections from the designer to a pool of docked property grids,
 * choosing which grid shows what and keeping titles, instance values and menus current. The
 * constructor puts the docking manager and the grid list into static fields and subscribes to
 * template, instance, form-show and dock events, so the static helpers work only after one
 * instance has been built. Each grid's LastUsed time is stamped at construction and on activation,
 * and GetStudioGrid sorts by it before choosing a grid to reuse. When a designed form closes with
 * no open bundles left, grids tied to its form template are hidden, or reset if only one grid is
 * still visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VisTool;

using AvalonDock;

namespace uVisStudio.VisPropertyBox
{
    public class PropertyBoxManager
    {

        /// <summary>
        /// These are static, so every instance and every static helper shares one docking manager
        /// and one grid list. Constructing a second manager overwrites them.
        /// </summary>
        public static DockingManager dockManager=null;
        public static List<StudioGrid> StudioGrids;
        public static StudioGrid SelectedStudioGrid;

        /// <summary>
        /// Size in device-independent units given to a grid's floating window when the grid is
        /// undocked.
        /// </summary>
        public int standardDockWidth = 500;
        public int standardDockHeight = 500;

        public PropertyBoxManager(DockingManager dockingManager, List<StudioGrid> studioGrids)
        {
            dockManager = dockingManager;
            StudioGrids = studioGrids;
            // The handlers are attached to static events, so each constructed instance adds its
            // own set and is kept reachable by them.
            TemplateHandler.TemplateSelected += new EventHandler<TemplateEventArgs>(TemplateSelected);
            TemplateHandler.InstanceSelected += new EventHandler<InstanceEventArgs>(InstanceSelected);

            VisTool.VisEngine.ShowForm += new EventHandler<VisTool.DesignModeEventArgs>(OnShowForm);
            foreach (StudioGrid studioGrid in studioGrids) {
                studioGrid.Dock.IsActiveContentChanged += new EventHandler(OnActiveContentChanged);
                studioGrid.Dock.StateChanged += new RoutedEventHandler(OnGridStateChanged);
                // Gives every grid a sort key before it is ever activated.
                studioGrid.Grid.LastUsed = DateTime.Now;
            }
               
        }
        /// <summary>
        /// When a grid turns into a floating window, that window is resized to the standard size.
        /// This happens only if the dock sits in a FloatingDockablePane inside a
        /// DockableFloatingWindow; any other parent chain is left alone.
        /// </summary>
        private void OnGridStateChanged(object sender, RoutedEventArgs e)
        {
            AvalonDock.DockableContent dock = (AvalonDock.DockableContent)sender;
            StudioGrid sg = null;
            for (int i = 0; i < StudioGrids.Count; i++) {
                if (StudioGrids[i].Dock != dock)
                    continue;
                sg = StudioGrids[i];
                break;
            }
            if (dock.State == DockableContentState.DockableWindow) {
                if ((dock.Parent != null) && (dock.Parent is FloatingDockablePane) &&
                        (dock.Parent as FloatingDockablePane).Parent != null && (dock.Parent as FloatingDockablePane).Parent is DockableFloatingWindow) {
                    FloatingDockablePane fdp = (FloatingDockablePane)dock.Parent;
                    DockableFloatingWindow floatingWindow = (DockableFloatingWindow)fdp.Parent;
                    floatingWindow.Width = standardDockWidth;
                    floatingWindow.Height = standardDockHeight;
                }
            }            
        }

        /// <summary>
        /// Marks the activated grid as selected and refreshes its LastUsed. Because the sort is
        /// ascending, this pushes the grid toward the end of the list, away from the grids
        /// GetStudioGrid prefers to reuse.
        /// </summary>
        private void OnActiveContentChanged(object sender, EventArgs e)
        {
            AvalonDock.DockableContent dock = (AvalonDock.DockableContent)sender;
            for (int i = 0; i < StudioGrids.Count; i++) {
                if (StudioGrids[i].Dock != dock)
                    continue;
                SelectedStudioGrid = StudioGrids[i];
                SelectedStudioGrid.Grid.LastUsed = DateTime.Now;
                break;
            }
        }
        public void CloseGrids()
        {
            for (int i = 0; i < StudioGrids.Count; i++)
                StudioGrids[i].Dock.Close(true); 
        }

        /// <summary>
        /// The handler is removed before it is added, so a form shown several times still has only
        /// one FormClosed handler.
        /// </summary>
        private void OnShowForm(object sender, VisTool.DesignModeEventArgs e)
        {
            e.form.FormClosed -= OnFormsClosed;
            e.form.FormClosed += OnFormsClosed;

            StudioBase.Studio.simulatedDateTextbox.Text = SystemMethods.Now().ToString();
                
            
            // Values are refreshed for every grid before any menu is rebuilt.
            foreach (StudioGrid sgrid in StudioGrids) 
                UpdateInstanceValues(sgrid.Grid);
            foreach (StudioGrid sgrid in StudioGrids) 
                sgrid.Grid.UpdateMenu();
         
        }
        /// <summary>
        /// Grids without a template are skipped. Each property line is rebound to the grid's
        /// current component and its control address is rebuilt from it. The text box then gets the
        /// fresh value, with the full text in a tooltip because wrapping is turned off.
        /// </summary>
        static private void UpdateInstanceValues(PropertyBoxTemplate grid)
        {
            if (grid.Tpl == null)
                return;
    
            foreach (Category cat in grid.Categories) {
                foreach (PropertyGridLine pgl in cat.Properties) {
      
                    pgl.Property.visComponent = grid.cmp;
                    pgl.Property.controlAddress = new VisTool.VisEngine.ControlAddress(pgl.Property.visComponent);
                    pgl.instanceValue.Text = pgl.Property.GetVisComponentValue();
                    pgl.instanceValue.ToolTip = pgl.instanceValue.Text;
                    pgl.instanceValue.TextWrapping = TextWrapping.NoWrap;

                }
            }
        }

        /// <summary>
        /// Read-only lines always show their default formula in a locked editor. Editable lines are
        /// re-rendered only if they carry tag tokens or belong to the changed template property,
        /// but every editable line gets its errors highlighted again.
        /// </summary>
        public static void UpdateRichText(TemplateProperty tplProp) {
            foreach (StudioGrid sg in StudioGrids) {
                foreach (Category cat in sg.Grid.Categories) {
                    foreach (PropertyGridLine pgl in cat.Properties) {

                        if (pgl.Property.attr.ReadOnly) {
                            pgl.SetRichTextFormula(pgl.Property.attr.DefaultFormula, pgl.Property.TemplateProperty, -1);
                            pgl.formulaEditor.IsReadOnly = true;
                        }
                        else {
                            if (pgl.tagTokens.Count > 0 || pgl.Property.TemplateProperty == tplProp)
                                pgl.SetRichTextFormula(pgl.Property.TemplateProperty.Formula, pgl.Property.TemplateProperty, -1);

                            pgl.HighlightErrors();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With restructure set, categories are cleared first, so UpdateProperties rebuilds them
        /// instead of refreshing the existing ones. Grids without a template keep their title.
        /// </summary>
        public static void UpdateAllGrids(bool restructure) {
            PropertyBoxTemplate sgrid = null;
            
            foreach (StudioGrid sg in StudioGrids) {
                VisTool.Template tpl = sg.Grid.Tpl;
                VisTool.ControlInstance cmp = sg.Grid.cmp;
                if (tpl != null) {
                    sgrid = sg.Grid;
                    if (restructure)
                        sg.Grid.Categories.Clear();
                    sg.Grid.UpdateProperties();
                    // Example title: template "Button" at row index 3 gives "Button[3]".
                    // Components without a row add nothing.
                    sg.Dock.Title = tpl.Name +
                        (cmp == null || cmp.Row == null ? "" : "["+(cmp.Index)+"]");  
                }
            }
            // The menu is rebuilt once, on the last grid that holds a template.
            if (sgrid != null)
                sgrid.UpdateMenu();
        }
        public static void UpdateAllValues() {
            foreach (StudioGrid sg in StudioGrids) {
                UpdateInstanceValues(sg.Grid);
            }
        }
        /// <summary>
        /// Hidden grids are ignored. A match is by template name plus form template name, not by
        /// reference. Both tpl and its FormTpl must be non-null, since their names are read.
        /// </summary>
        public static StudioGrid FindStudioGrid(VisTool.Template tpl) {
            for (int i = 0; i < StudioGrids.Count; i++) {
                if (StudioGrids[i].Dock.State == DockableContentState.Hidden)
                    continue;
                PropertyBoxTemplate grid = StudioGrids[i].Grid;
                if ((grid.Tpl != null) && tpl.Name == grid.Tpl.Name && tpl.FormTpl.Name == grid.Tpl.FormTpl.Name) {
                    // On a match, the grid's template is pointed at the passed form template
                    // object.
                    grid.Tpl.FormTpl = tpl.FormTpl;
                    
                    return StudioGrids[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts ascending by LastUsed, so the least recently used grid comes first.
        /// </summary>
        public static void SortGridsByViewTime() {
            if (StudioGrids.Count > 1)
                SortGrids(0, StudioGrids.Count-1);
        }
        /// <summary>
        /// In-place quicksort over StudioGrids with a middle pivot. Example with times 10:05,
        /// 10:01, 10:03: the pivot is 10:01, i stops at 0 and j stops at 1, and the swap gives
        /// 10:01, 10:05, 10:03. The recursion on 1..2 then swaps the last two, giving 10:01, 10:03,
        /// 10:05.
        /// </summary>
        private static void SortGrids(int left, int right) {
            int i = left;
            int j = right;
            StudioGrid pivot = StudioGrids[((left + right) / 2)];

            while (i <= j) {
                while (StudioGrids[i].Grid.LastUsed.CompareTo(pivot.Grid.LastUsed) < 0)
                    i++;
                while (StudioGrids[j].Grid.LastUsed.CompareTo(pivot.Grid.LastUsed) > 0)
                    j--;

                if (i <= j) {
                    StudioGrid s = StudioGrids[i];
                    StudioGrids[i] = StudioGrids[j];
                    StudioGrids[j] = s;
                    i++;
                    j--;
                }
            }  

            if (left < j)
                SortGrids(left, j);
            if (i < right)
                SortGrids(i, right);
        }
        /// <summary>
        /// Picks a grid to reuse, in this priority: a visible, docked, empty grid; then a hidden
        /// empty one; then a hidden one with a template; then a visible, docked one with a
        /// template. Within each kind the least recently used grid wins because of the sort.
        /// Floating grids are returned only through the final fallback, which needs at least one
        /// grid.
        /// </summary>
        public static StudioGrid GetStudioGrid() {
            SortGridsByViewTime();

            StudioGrid empty = null;
            StudioGrid hidden = null;
            StudioGrid hiddenDefault = null;
            StudioGrid defaultSg = null;

            for (int i = 0; i < StudioGrids.Count; i++) {
                AvalonDock.DockableContent dock = StudioGrids[i].Dock;
                PropertyBoxTemplate grid = StudioGrids[i].Grid;

                if (empty == null && dock.State != DockableContentState.Hidden && dock.State != DockableContentState.DockableWindow && grid.Tpl == null)
                    empty = StudioGrids[i];
                if (hidden == null && dock.State == DockableContentState.Hidden && grid.Tpl == null)
                    hidden = StudioGrids[i];
                if (hiddenDefault == null && dock.State == DockableContentState.Hidden && grid.Tpl != null)
                    hiddenDefault = StudioGrids[i];
                if (defaultSg == null && dock.State != DockableContentState.Hidden && dock.State != DockableContentState.DockableWindow && grid.Tpl != null)
                    defaultSg = StudioGrids[i];
            }

            if (empty != null) return empty;
            if (hidden != null) return hidden;
            if (hiddenDefault != null) return hiddenDefault;
            if (defaultSg != null) return defaultSg;

            return StudioGrids[0];
        }
        /// <summary>
        /// The sender must be a form whose Tag is a ControlInstance with a FormTemplate bundle.
        /// Nothing changes unless openBundles is zero.
        /// </summary>
        private void OnFormsClosed(object sender, EventArgs e)
        {
            FormTemplate ftemplate = ((sender as System.Windows.Forms.Form).Tag as ControlInstance).Bundle.template as FormTemplate;
            int openClones = ftemplate.openBundles;

            // Visible docks are counted first so that at least one grid always stays visible.
            int openDocks = 0;
            foreach (StudioGrid sgx in StudioGrids) {
                if (sgx.Dock.State != DockableContentState.Hidden) {  
                    openDocks++;
                }
            }

            // Each visible grid that is empty or bound to this form template is hidden while more
            // than one visible grid remains; the last one has its title cleared and is reset
            // instead. For example, with three such grids, the first two are hidden (3→2→1) and
            // the third is reset.
            foreach ( StudioGrid sg in StudioGrids) {
                if (sg.Dock.State != DockableContentState.Hidden) { 
                    PropertyBoxTemplate pbt = sg.Grid;
                    if ((pbt.Tpl == null) || ((ftemplate == pbt.Tpl.FormTpl))) {
                        if (openClones == 0) {
                            if (openDocks > 1) {
                                openDocks--;
                                sg.Dock.Hide();
                            }
                            else {
                                sg.Dock.Title = "";
                                sg.Grid.Reset();

                            }
                        }
                    }
                }
            }
        
        }

        private void InstanceSelected(object sender, InstanceEventArgs e)
        {


            StudioBase.Studio.Focus();

            // With no instance, the sender itself is taken as the template.
            VisTool.Template tpl = e.Instance == null ? (VisTool.Template)sender : e.Instance.Bundle.template;
            StudioGrid studioGrid = e.grid;

            // free and floating always end up opposite: floating is true only when the event names
            // a grid that is currently a floating window.
            bool free = false;
            if (studioGrid == null || (studioGrid != null && studioGrid.Dock.State != DockableContentState.DockableWindow))
                free = true;

            bool floating = false;
            if (studioGrid != null && studioGrid.Dock.State == DockableContentState.DockableWindow)
                floating = true;

            // A row instance at index 3 gives the suffix "[3]"; template-only selections and
            // components without a row get no suffix.
            string ext = (e.Instance == null || e.Instance.Row == null ? "" : "[" + (e.Instance.Index) + "]");


            StudioGrid sg = FindStudioGrid(tpl);
            // A visible grid already showing this template is rebound to the selected instance and
            // refreshed in place, without rebuilding its properties.
            if (sg != null) {
                sg.Grid.cmp = e.Instance;
                sg.Grid.Tpl = tpl;
                UpdateInstanceValues(sg.Grid);

                sg.Dock.Title = tpl.Name + ext;
                sg.Grid.UpdateMenu();

                // A floating grid is brought forward by focusing its window instead of calling
                // Show.
                if (sg.Dock.State != DockableContentState.DockableWindow)
                    sg.Dock.Show();
                else {
                    ((sg.Dock.Parent as FloatingDockablePane).Parent as DockableFloatingWindow).Focus();
                }
           
            }
             else {
                if (free) {
                    sg = GetStudioGrid();
                    sg.Dock.Title = tpl.Name + ext;
                    sg.Grid.UpdateMenu();
                    if (e.Instance == null)
                        sg.Grid.CreateProperties(tpl);
                    else
                        sg.Grid.CreateProperties(e.Instance);

                    // When the pane holds more than one item, the dock is removed and added back
                    // so it ends up last in the pane's item list.
                    Pane pane = sg.Dock.ContainerPane;
                    if (pane != null) {
                        if (pane.Items.Count > 1) {
                            pane.Items.Remove(sg.Dock);
                            pane.Items.Add(sg.Dock);
                        }
                    }
                    sg.Dock.Show(dockManager, AnchorStyle.Top);
                }
                // The floating grid named in the event gets the template set directly, then gets
                // rebuilt properties.
                if (floating) {
                    studioGrid.Grid.Tpl = tpl;
                    studioGrid.Dock.Title = tpl.Name + ext;
                    studioGrid.Grid.UpdateMenu();
                    if (e.Instance == null)
                        studioGrid.Grid.CreateProperties(tpl);
                    else
                        studioGrid.Grid.CreateProperties(e.Instance);
                    studioGrid.Dock.Show();
                }
           }
        }

        /// <summary>
        /// Errors without a template are ignored. An existing grid for the template is reused, or
        /// else one is taken from GetStudioGrid.
        /// </summary>
        public static void ShowError(VisLibrary.Error error) {
            VisTool.Template tpl = error.tpl;
            if (tpl == null)
                return;

            StudioGrid sg = FindStudioGrid(tpl);
            if (sg == null)
                sg = GetStudioGrid();

            sg.Dock.Title = tpl.Name;
            sg.Grid.UpdateMenu();

            VisTool.ControlInstance cmp = null;
            // A row instance is chosen only if the error's index falls inside the row bundle; the
            // title suffix is added only in that case. Otherwise the grid shows the template's own
            // properties.
            if (tpl.RowBundle != null && tpl.RowBundle.Instances.Count > 0) {
                List<ControlInstance> instances = tpl.RowBundle.Instances;
                if (error.Index >= 0 && error.Index < tpl.RowBundle.Instances.Count) {
                    cmp = instances[error.Index];
                    sg.Dock.Title += "[" + error.Index + "]";
                }
            }
            if (cmp != null)
                sg.Grid.CreateProperties(cmp);
            else
                sg.Grid.CreateProperties(tpl);

            sg.Grid.ShowError(error);
            sg.Dock.Show(dockManager, AnchorStyle.Top);

        }
        /// <summary>
        /// A visible grid already showing the template is rebuilt and shown where it is. Otherwise
        /// a grid from GetStudioGrid is filled and docked at the top.
        /// </summary>
        private void TemplateSelected(object sender, TemplateEventArgs e)
        {
            VisTool.Template tpl = e.template;
            StudioGrid sg = FindStudioGrid(tpl);
            if (sg != null) {
                sg.Dock.Title = tpl.Name;
                sg.Grid.UpdateMenu();
                sg.Grid.CreateProperties(tpl);
                sg.Dock.Show();
            }
            else {
                sg = GetStudioGrid();

                sg.Dock.Title = tpl.Name;
                sg.Grid.UpdateMenu();
                sg.Grid.CreateProperties(tpl);
                sg.Dock.Show(dockManager, AnchorStyle.Top);
            }

        }


    }
}
