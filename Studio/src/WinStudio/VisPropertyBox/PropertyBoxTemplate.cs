/*
 * Decides which docked or floating property grid shows a template or instance after it is
 * selected, reported with an error, or has its form shown or closed. The manager's constructor
 * subscribes to the selection, error and form-show events and to each grid's dock events.
 * Activating a dock stamps its grid's LastUsed time, and GetStudioGrid sorts by that time so that
 * the least recently used suitable grid is reused. FindStudioGrid first looks for a visible grid
 * already bound to the same template, so a repeat selection refreshes that grid in place. Static
 * helpers refresh formulas and instance values in every grid through
 * StudioBase.Studio.propertyBoxManager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinStudio.VisDesigner;
using System.Windows.Controls.Primitives;
using System.IO;
using VisTool;

using Microsoft.Win32;
using WinStudio.VisErrors;
using WinForm = System.Windows.Forms;

using NameSpace;

using WinStudio.VisFormulaEditor;
using WinStudio.VisMessageBox;
using System.Windows.Shapes;

using Path = System.IO.Path;

namespace WinStudio.VisPropertyBox
{
    /// <summary>
    /// Data holder for one name entry with its icon, prefix, description and tooltip; the
    /// constructor only copies values and derives PrefixColor.
    /// </summary>
    public class NameItem
    {
        public NameItem(ImageSource icon, string dot, string prefix, bool prefixNeeded, string name, bool insertPossible, string description, string tooltipText, int pos)
        {
            Icon = icon;
            dotOperator = dot;
            Prefix = prefix;
            PrefixNeeded = prefixNeeded;
            // The colour follows the flag, so a needed prefix gives "Black" and an optional one
            // "Gray".
            PrefixColor = prefixNeeded ? "Black" : "Gray";
            Name = name;
            this.insertPossible = insertPossible;
            Description = description;
            ToolTipText = tooltipText;
            this.pos = pos;
        }

        public ImageSource Icon { get; set; }
        public string dotOperator { get; set; }
        public string Prefix { get; set; }
        public bool PrefixNeeded;
        public string PrefixColor { get; set; }
        public string Name { get; set; }
        public bool insertPossible;
        public string Description { get; set; }
        public string ToolTipText { get; set; }
        public int pos;

    }
    /// <summary>
    /// Intermediate grouping built by PropertyBoxTemplate.CreateCategories before the matching
    /// Category controls are reused or created.
    /// </summary>
    public class CategoryData
    {
        public string Name;
        public List<StudioProperty> Properties = new List<StudioProperty>();

        public CategoryData(string name)
        {
            Name = name;
        }
    }
    public class PropertyBoxManager
    {
        private AvalonDock.DockingManager dockManager;
        public List<StudioGrid> StudioGrids;
        /// <summary>
        /// Static, so it is shared by all managers; it is set only when a dock becomes active and
        /// is read by PropertyBoxTemplate.highlightComponentClicked.
        /// </summary>
        public static StudioGrid SelectedStudioGrid;
        /// <summary>
        /// Size in pixels that a grid's floating window is given each time it is torn off into a
        /// floating window (see OnGridStateChanged).
        /// </summary>
        public int standardDockWidth = 500;
        public int standardDockHeight = 500;

        public PropertyBoxManager(AvalonDock.DockingManager dockingManager, List<StudioGrid> studioGrids)
        {
            this.dockManager = dockingManager;
            this.StudioGrids = studioGrids;

            TemplateHandler.TemplateSelected += TemplateSelected;
            TemplateHandler.InstanceSelected += InstanceSelected;

            VisErrorList.TemplateErrorEvent += OnErrorEvent;
            VisEngine.ShowForm += OnShowForm;
            foreach (StudioGrid studioGrid in studioGrids)
            {
                // Dock activation records the grid's use time, which drives the
                // least-recently-used choice in GetStudioGrid.
                studioGrid.Dock.IsActiveContentChanged += OnActiveContentChanged;
                studioGrid.Dock.StateChanged += OnGridStateChanged;
                // Gives every grid a start time, so the first sort compares real times.
                studioGrid.Grid.LastUsed = DateTime.Now;
            }
        }

        /// <summary>
        /// When a grid becomes a floating window inside a floating pane, its window is resized to
        /// the standard size; other state changes are ignored.
        /// </summary>
        private void OnGridStateChanged(object sender, RoutedEventArgs e)
        {
            AvalonDock.DockableContent dock = (AvalonDock.DockableContent)sender;
            if (dock.State == AvalonDock.DockableContentState.DockableWindow &&
                dock.Parent != null && dock.Parent is AvalonDock.FloatingDockablePane &&
                (dock.Parent as AvalonDock.FloatingDockablePane).Parent != null && 
                (dock.Parent as AvalonDock.FloatingDockablePane).Parent is AvalonDock.DockableFloatingWindow)
            {
                AvalonDock.FloatingDockablePane floatingPanel = (AvalonDock.FloatingDockablePane)dock.Parent;
                AvalonDock.DockableFloatingWindow floatingWindow = (AvalonDock.DockableFloatingWindow)floatingPanel.Parent;
                floatingWindow.Width = standardDockWidth;
                floatingWindow.Height = standardDockHeight;
            }
        }

        /// <summary>
        /// Marks the grid whose dock became active as selected and as just used; a dock that is not
        /// in StudioGrids changes nothing.
        /// </summary>
        private void OnActiveContentChanged(object sender, EventArgs e)
        {
            AvalonDock.DockableContent dock = (AvalonDock.DockableContent)sender;
            for (int i = 0; i < StudioGrids.Count; i++)
            {
                if (StudioGrids[i].Dock == dock)
                {
                    SelectedStudioGrid = StudioGrids[i];
                    StudioGrids[i].Grid.LastUsed = DateTime.Now;
                    break;
                }
            }
        }

        /// <summary>
        /// Closes the grids at indexes 1 to 3 and leaves index 0 open, so the list needs at least
        /// four entries.
        /// </summary>
        public void CloseGrids()
        {
            StudioGrids[1].Dock.Close(true);
            StudioGrids[2].Dock.Close(true);
            StudioGrids[3].Dock.Close(true);
        }
        private void OnShowForm(object sender, VisTool.DesignModeEventArgs e)
        {
            VisForm form = (VisForm)e.form.Tag;
            // Detaching before attaching keeps exactly one handler per form when the same form is
            // shown more than once.
            form.FormClosed -= OnFormsClosed;
            form.FormClosed += OnFormsClosed;

            StudioBase.Studio.simulatedDateTextbox.Text = SystemItems.Now().ToString();

            // Instance values of all grids are refreshed first, then every grid's menu.
            foreach (StudioGrid sg in StudioGrids)
            {
                UpdateInstanceValues(sg.Grid);
            }
            foreach (StudioGrid sg in StudioGrids)
            {
                sg.Grid.UpdateMenu();
            }
        }

        /// <summary>
        /// Binds each property line to the grid's current component and recomputes its control
        /// address, so the value column shows that instance's live value, with the full text also
        /// as a tooltip. Grids with no template are skipped.
        /// </summary>
        private static void UpdateInstanceValues(PropertyBoxTemplate tpl)
        {
            if (tpl.Tpl == null)
                return;

            foreach (Category category in tpl.Categories)
            {
                foreach(PropertyGridLine pgl in category.Properties)
                {
                    pgl.Property.visComponent = tpl.VisComponent;
                    pgl.Property.controlAddress = new VisEngine.ControlAddress(pgl.Property.visComponent);
                    pgl.instanceValue.Text = pgl.Property.GetVisComponentValue();
                    pgl.instanceValue.ToolTip = pgl.instanceValue.Text;
                    pgl.instanceValue.TextWrapping = TextWrapping.NoWrap;
                }
            }
        }
        /// <summary>
        /// Re-renders formulas across all grids after tplProp changes. Read-only lines always show
        /// their default formula and stay locked. Editable lines are redrawn only if they hold tag
        /// tokens or belong to tplProp, and their error highlighting is refreshed in every case.
        /// </summary>
        public static void UpdateRichText(TemplateProperty tplProp)
        {
            foreach (StudioGrid studioGrid in StudioBase.Studio.propertyBoxManager.StudioGrids)
            {
                foreach (Category category in studioGrid.Grid.Categories)
                {
                    foreach (PropertyGridLine pgl in category.Properties)
                    {
                        if (pgl.Property.attr.ReadOnly)
                        {
                            pgl.SetRichTextFormula(pgl.Property.attr.DefaultFormula,pgl.Property.TemplateProperty, -1);
                            pgl.formulaEditor.IsReadOnly = true;
                        }
                        else
                        {
                            if (pgl.tagTokens.Count > 0 || pgl.Property.TemplateProperty == tplProp)
                                pgl.SetRichTextFormula(pgl.Property.TemplateProperty.Formula, pgl.Property.TemplateProperty, -1);
                            pgl.HighlightErrors();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds menu and property lines for every grid that currently shows a template.
        /// </summary>
        public static void UpdateAllGrids()
        {
            foreach (StudioGrid studioGrid in StudioBase.Studio.propertyBoxManager.StudioGrids)
            {
                if (studioGrid.Grid.Tpl != null)
                {
                    studioGrid.Grid.UpdateMenu();
                    studioGrid.Grid.UpdateProperties();
                }
            }
        }

        public static void UpdateAllValues()
        {
            foreach (StudioGrid studioGrid in StudioBase.Studio.propertyBoxManager.StudioGrids)
            {
                UpdateInstanceValues(studioGrid.Grid);
            }
        }

        /// <summary>
        /// Returns the first visible grid that is empty or shows a template with the same name
        /// inside a form template of the same name; hidden grids are never returned. On a match the
        /// grid's template takes the new FormTpl, so a grid showing one form clone follows another
        /// clone of that form.
        /// </summary>
        private StudioGrid FindStudioGrid(Template tpl)
        {
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                if (studioGrid.Dock.State != AvalonDock.DockableContentState.Hidden)
                {
                    PropertyBoxTemplate grid = studioGrid.Grid;
                    Template t = grid.Tpl;
                    if (t == null || (tpl.Name == t.Name && tpl.FormTpl.Name == t.FormTpl.Name))
                    {
                        if (t != null)
                            t.FormTpl = tpl.FormTpl;
                        return studioGrid;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts in place by LastUsed, oldest first; lists of zero or one grid stay unchanged.
        /// </summary>
        public void SortGridsByViewTime()
        {
            if (StudioGrids.Count > 1)
            {
                SortGrids(0, StudioGrids.Count - 1);
            }
        }
        /// <summary>
        /// Quicksort with the middle element as pivot: i and j scan inward and swap entries on the
        /// wrong side, then each side that still holds more than one element is sorted recursively.
        /// </summary>
        private void SortGrids(int left, int right)
        {
            int i = left, j = right;
            StudioGrid pivot = StudioGrids[(left + right) / 2];
            while (i <= j)
            {
                while (StudioGrids[i].Grid.LastUsed.CompareTo(pivot.Grid.LastUsed) < 0)
                    ++i;
                while (StudioGrids[j].Grid.LastUsed.CompareTo(pivot.Grid.LastUsed) > 0)
                    --j;

                if (i <= j)
                {
                    StudioGrid tmp = StudioGrids[i];
                    StudioGrids[i] = StudioGrids[j];
                    StudioGrids[j] = tmp;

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
        /// Picks a grid to reuse, preferring in order a docked visible empty grid, a hidden empty
        /// grid, a hidden filled grid, a docked visible filled grid, and finally StudioGrids[0].
        /// Because the list is sorted oldest first, each choice is the least recently used grid of
        /// its kind.
        /// </summary>
        private StudioGrid GetStudioGrid()
        {
            SortGridsByViewTime();
            StudioGrid emptyPropertyBox = null;
            StudioGrid hiddenEmptyGrid = null;
            StudioGrid hiddenFilledGrid = null;
            StudioGrid filledPropertyBox = null;
            for (int i = 0; i < StudioGrids.Count; i++)
            {
                AvalonDock.DockableContent dock = StudioGrids[i].Dock;
                PropertyBoxTemplate grid = StudioGrids[i].Grid;
                // Floating windows are left out of both docked classes, so they are reused only
                // through the StudioGrids[0] fallback when no other class matches.
                if (emptyPropertyBox == null && dock.State != AvalonDock.DockableContentState.Hidden && dock.State != AvalonDock.DockableContentState.DockableWindow && grid.Tpl == null)
                    emptyPropertyBox = StudioGrids[i];
                if (hiddenEmptyGrid == null && dock.State == AvalonDock.DockableContentState.Hidden && grid.Tpl == null)
                    hiddenEmptyGrid = StudioGrids[i];
                if (hiddenFilledGrid == null && dock.State == AvalonDock.DockableContentState.Hidden && grid.Tpl != null)
                    hiddenFilledGrid = StudioGrids[i];
                if (filledPropertyBox == null && dock.State != AvalonDock.DockableContentState.Hidden && dock.State != AvalonDock.DockableContentState.DockableWindow && grid.Tpl != null)
                    filledPropertyBox = StudioGrids[i];
            }
            if (emptyPropertyBox == null)
                if (hiddenEmptyGrid == null)
                    if (hiddenFilledGrid == null)
                        if (filledPropertyBox == null)
                            return StudioGrids[0];
                        else
                            return filledPropertyBox;
                    else 
                        return hiddenFilledGrid;
                else
                    return hiddenEmptyGrid;
            else
                return emptyPropertyBox;
        }

        /// <summary>
        /// Counts the closed form's clones that are still open; if none remain, visible grids
        /// showing any template of that form are hidden, otherwise they are only cleared.
        /// </summary>
        private void OnFormsClosed(object sender, EventArgs e)
        {
            VisForm form = sender as VisForm;
            FormTemplate formTpl = form.Bundle.template as FormTemplate;
            List<FormTemplate> clones = formTpl.clones;
            int open = 0;
            for (int i = 0; i < clones.Count; i++)
            {
                if(clones[i] != null && clones[i].open)
                {
                    open++;
                }
            }
            foreach (StudioGrid studioGrid in StudioGrids)
            {
                if (studioGrid.Dock.State != AvalonDock.DockableContentState.Hidden)
                {
                    PropertyBoxTemplate grid = studioGrid.Grid;
                    if (grid.Tpl != null && formTpl == grid.Tpl.FormTpl)
                        if (open == 0)
                            studioGrid.Dock.Hide();
                        else
                            studioGrid.Grid.Reset();
                }
            }
        }

        /// <summary>
        /// Shows the selected template or instance. A visible grid already bound to the same
        /// template is refreshed first; otherwise a sidebar request or a request with no grid gets
        /// a reused grid, and a request from a floating window reloads that window.
        /// </summary>
        private void InstanceSelected(object sender, InstanceEventArgs e)
        {
            StudioBase.Studio.Focus();
            // Without an instance the template comes from the sender, as TemplateHandler passes
            // it.
            Template tpl = e.Instance == null ? (Template)sender : e.Instance.Bundle.template;
            StudioGrid openedFrom = e.grid;
            bool openedFromSideBar = openedFrom == null || (openedFrom != null && openedFrom.Dock.State != AvalonDock.DockableContentState.DockableWindow);
            bool openedFromFloatingWindow = openedFrom != null && openedFrom.Dock.State == AvalonDock.DockableContentState.DockableWindow;
            // Title suffix: a form with cloneID 2 and an instance with Index 3 gives "(2)[3]";
            // zeros add nothing.
            string clone = (tpl.FormTpl.cloneID == 0 ? "" : "(" + tpl.FormTpl.cloneID.ToString() + ")")
                + (e.Instance == null || e.Instance.Index == 0 ? "" : "[" + e.Instance.Index.ToString() + "]");

            StudioGrid sg = FindStudioGrid(tpl);
            if (sg != null)
            {
                sg.Grid.VisComponent = e.Instance;
                sg.Grid.Tpl = tpl;
                UpdateInstanceValues(sg.Grid);
                sg.Dock.Title = tpl.Name + clone;
                sg.Grid.UpdateMenu();
                // A docked grid is shown; a floating one is reached through its pane and window,
                // which are focused instead.
                if (sg.Dock.State != AvalonDock.DockableContentState.DockableWindow)
                    sg.Dock.Show();
                else
                    ((sg.Dock.Parent as AvalonDock.FloatingDockablePane).Parent as AvalonDock.DockableFloatingWindow).Focus();
                return;
            }
            // No grid already shows this template, so one is picked with GetStudioGrid and filled
            // before it is shown.
            if (openedFromSideBar)
            {
                sg = GetStudioGrid();
                sg.Dock.Title = tpl.Name + clone;
                sg.Grid.UpdateMenu();
                if (e.Instance == null)
                    sg.Grid.CreateProperties(tpl);
                else
                    sg.Grid.CreateProperties(e.Instance);
                sg.Dock.Show(dockManager, AvalonDock.AnchorStyle.Top);

                // Removing and re-adding the dock moves it to the end of its pane's items; Show is
                // then called again.
                AvalonDock.Pane dockPanel = sg.Dock.ContainerPane;
                if(dockPanel != null && dockPanel.Items.Count > 1)
                {
                    dockPanel.Items.Remove(sg.Dock);
                    dockPanel.Items.Add(sg.Dock);
                }
                sg.Dock.Show(dockManager, AvalonDock.AnchorStyle.Top);
            }
            // The title uses the " cloneID n" form and omits the instance index.
            if (openedFromFloatingWindow)
            {
                // Reuses the floating window that made the request. The template itself is passed
                // when it was selected without an instance.
                openedFrom.Grid.Tpl = tpl;
                string id = "";
                if (tpl is FormTemplate)
                    id = " cloneID " + (tpl as FormTemplate).cloneID.ToString();
                openedFrom.Dock.Title = tpl.Name + id;
                openedFrom.Grid.UpdateMenu();
                if (e.Instance == null)
                    openedFrom.Grid.CreateProperties(tpl);
                else
                    openedFrom.Grid.CreateProperties(e.Instance);
            }
        }

        /// <summary>
        /// Same grid choice as InstanceSelected, but always for the whole template, and the
        /// property named by the error is then selected in the grid.
        /// </summary>
        private void OnErrorEvent(object sender, TemplateErrorEventArgs e)
        {
            Template tpl = e.Template;
            string clone = (tpl.FormTpl.cloneID == 0 ? "" : "(" + tpl.FormTpl.cloneID.ToString() + ")");

            StudioGrid sg = FindStudioGrid(tpl);
            if (sg != null)
            {
                sg.Dock.Title = tpl.Name + clone;
                sg.Grid.UpdateMenu();
                sg.Grid.CreateProperties(tpl);
                sg.Grid.ShowError(e.Error);
                sg.Dock.Show();
                return;
            }
            sg = GetStudioGrid();
            sg.Dock.Title = tpl.Name + clone;
            sg.Grid.UpdateMenu();
            sg.Grid.CreateProperties(tpl);
            sg.Grid.ShowError(e.Error);
            sg.Dock.Show(dockManager, AvalonDock.AnchorStyle.Top);
        }

        /// <summary>
        /// Attached in the constructor but does nothing; template selections reach the grids only
        /// through InstanceSelected.
        /// </summary>
        private void TemplateSelected(object sender, TemplateEventArgs e)
        {
        }
    }
    /// <summary>
    /// Pairs an AvalonDock content pane with the property grid it hosts.
    /// </summary>
    public class StudioGrid
    {

        public AvalonDock.DockableContent Dock;
        public PropertyBoxTemplate Grid;

        public StudioGrid(AvalonDock.DockableContent dock, PropertyBoxTemplate grid)
        {
            Dock = dock;
            Grid = grid;
        }
    }
}
