// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;

namespace AvalonDock
{
    /// <summary>
    /// Hosts the docking layout (its Content, usually a ResizingPanel of DockablePanes), owns the
    /// floating windows, tracks the active content, and saves and restores where each named
    /// content is.
    /// </summary>
    [ContentProperty("Content")]
    public class DockingManager : ContentControl
    {
        private readonly List<DockableFloatingWindow> floatingWindows = new List<DockableFloatingWindow>();
        private DockableContent activeContent;

        /// <summary>
        /// Writes the layout as XML: one Content element per named content, with its Name, State,
        /// the index of its docked pane (Pane), the bounds of its floating window, and Active on the
        /// active content. Elements follow the order of the contents in their panes.
        /// </summary>
        public void SaveLayout(string filename)
        {
            List<DockablePane> panes = DockedPanes();
            var root = new XElement("DockingLayout");
            foreach (DockableContent content in Contents()) {
                if (string.IsNullOrEmpty(content.Name))
                    continue;
                DockablePane home = content.IsFloating ? content.DockedPane : content.ContainerPane as DockablePane;
                var element = new XElement("Content",
                    new XAttribute("Name", content.Name),
                    new XAttribute("State", content.State.ToString()),
                    new XAttribute("Pane", home == null ? -1 : panes.IndexOf(home)));
                DockableFloatingWindow window = content.FloatingWindow;
                if (content.State == DockableContentState.DockableWindow && window != null) {
                    element.Add(new XAttribute("Left", Format(window.Left)),
                                new XAttribute("Top", Format(window.Top)),
                                new XAttribute("Width", Format(window.ActualWidth > 0 ? window.ActualWidth : window.Width)),
                                new XAttribute("Height", Format(window.ActualHeight > 0 ? window.ActualHeight : window.Height)));
                }
                if (content == activeContent)
                    element.Add(new XAttribute("Active", "True"));
                root.Add(element);
            }
            new XDocument(root).Save(filename);
        }

        /// <summary>
        /// Reads a layout written by SaveLayout and puts each named content it lists back in its
        /// pane, in the listed order, with its state. Names that no content has are skipped;
        /// contents the file does not list stay as they are.
        /// </summary>
        public void RestoreLayout(string filename)
        {
            XDocument document = XDocument.Load(filename);
            var byName = new Dictionary<string, DockableContent>();
            foreach (DockableContent content in Contents())
                if (!string.IsNullOrEmpty(content.Name) && !byName.ContainsKey(content.Name))
                    byName.Add(content.Name, content);

            List<DockablePane> panes = DockedPanes();
            DockableContent toActivate = null;
            foreach (XElement element in document.Root.Elements("Content")) {
                DockableContent content;
                string name = (string)element.Attribute("Name");
                if (name == null || !byName.TryGetValue(name, out content))
                    continue;
                DockableContentState state;
                string stateText = (string)element.Attribute("State");
                if (!Enum.TryParse(stateText, out state) || !Enum.IsDefined(typeof(DockableContentState), state))
                    continue;

                int paneIndex = ParseInt((string)element.Attribute("Pane"), -1);
                DockablePane target;
                if (paneIndex >= 0) {
                    while (panes.Count <= paneIndex)
                        panes.Add(AddPane(null));
                    target = panes[paneIndex];
                }
                else
                    target = HomePane(content, null);
                content.MoveTo(target);

                if (state == DockableContentState.Docked)
                    content.ShowDocked();
                else if (state == DockableContentState.Hidden)
                    content.Hide();
                else {
                    Rect? bounds = null;
                    double left, top, width, height;
                    if (TryParse(element, "Left", out left) && TryParse(element, "Top", out top) &&
                            TryParse(element, "Width", out width) && TryParse(element, "Height", out height))
                        bounds = new Rect(left, top, width, height);
                    Float(content, bounds);
                }
                if ((string)element.Attribute("Active") == "True")
                    toActivate = content;
            }
            if (toActivate != null && toActivate.State != DockableContentState.Hidden)
                toActivate.Activate();
        }

        private static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static int ParseInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static bool TryParse(XElement element, string attribute, out double value)
        {
            return double.TryParse((string)element.Attribute(attribute), NumberStyles.Float,
                CultureInfo.InvariantCulture, out value) && !double.IsNaN(value);
        }

        /// <summary>The docked panes in the layout, in the order they appear.</summary>
        internal List<DockablePane> DockedPanes()
        {
            var panes = new List<DockablePane>();
            CollectPanes(Content as DependencyObject, panes);
            return panes;
        }

        private static void CollectPanes(DependencyObject node, List<DockablePane> panes)
        {
            if (node == null || node is DockableContent || node is DockingManager)
                return;
            DockablePane pane = node as DockablePane;
            if (pane != null) {
                if (!(pane is FloatingDockablePane))
                    panes.Add(pane);
                return;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(node))
                CollectPanes(child as DependencyObject, panes);
        }

        /// <summary>Every content in a docked pane or a floating window.</summary>
        internal List<DockableContent> Contents()
        {
            var contents = new List<DockableContent>();
            foreach (DockablePane pane in DockedPanes())
                contents.AddRange(pane.Items.OfType<DockableContent>());
            foreach (DockableFloatingWindow window in floatingWindows)
                contents.AddRange(window.Pane.Items.OfType<DockableContent>());
            return contents;
        }

        /// <summary>
        /// Adds an empty pane: with an anchor, first in a root panel of the matching orientation
        /// (Left: a row, Top: a column); without one, last in the root panel.
        /// </summary>
        internal DockablePane AddPane(AnchorStyle? anchor)
        {
            Orientation wanted = anchor == AnchorStyle.Left ? Orientation.Horizontal : Orientation.Vertical;
            ResizingPanel root = Content as ResizingPanel;
            if (root == null || (anchor.HasValue && root.Orientation != wanted)) {
                object old = Content;
                Content = null;
                root = new ResizingPanel { Orientation = wanted };
                if (old is UIElement)
                    root.Children.Add((UIElement)old);
                else if (old != null)
                    root.Children.Add(new ContentControl { Content = old });
                Content = root;
            }
            var pane = new DockablePane();
            if (anchor.HasValue)
                root.Children.Insert(0, pane);
            else
                root.Children.Add(pane);
            return pane;
        }

        /// <summary>The docked pane a content belongs in: its own, the one it floated from, or a new one.</summary>
        private DockablePane HomePane(DockableContent content, AnchorStyle? anchor)
        {
            List<DockablePane> panes = DockedPanes();
            DockablePane own = content.IsFloating ? content.DockedPane : content.ContainerPane as DockablePane;
            if (own != null && panes.Contains(own))
                return own;
            if (!anchor.HasValue && panes.Count > 0)
                return panes[0];
            return AddPane(anchor);
        }

        /// <summary>Moves a content into its docked pane in this manager (its state is left to the caller).</summary>
        internal void DockBack(DockableContent content, AnchorStyle? anchor)
        {
            content.MoveTo(HomePane(content, anchor));
        }

        /// <summary>Moves a content into a new floating window, by default as big as it is now.</summary>
        internal void Float(DockableContent content, Rect? bounds)
        {
            double width = content.ActualWidth > 0 ? content.ActualWidth : 300;
            double height = content.ActualHeight > 0 ? content.ActualHeight : 300;
            content.DockedPane = HomePane(content, null);

            var window = new DockableFloatingWindow(this);
            window.SetBinding(Window.TitleProperty, new Binding("Title") { Source = content });
            floatingWindows.Add(window);
            content.MoveTo(window.Pane);
            if (bounds.HasValue) {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = bounds.Value.Left;
                window.Top = bounds.Value.Top;
            }
            else
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            window.Width = width;
            window.Height = height;
            content.Visibility = Visibility.Visible;
            window.Pane.UpdateVisibility();
            window.Show();
            content.SetState(DockableContentState.DockableWindow);
            // The saved size wins over any size set by a StateChanged handler.
            if (bounds.HasValue) {
                window.Width = bounds.Value.Width;
                window.Height = bounds.Value.Height;
            }
        }

        internal void CloseIfEmpty(DockableFloatingWindow window)
        {
            if (floatingWindows.Contains(window) && !window.Pane.HasItems)
                window.CloseByManager();
        }

        internal void FloatingWindowClosed(DockableFloatingWindow window)
        {
            floatingWindows.Remove(window);
        }

        /// <summary>Makes a content (or none) the active one; the old one hears of it first.</summary>
        internal void SetActiveContent(DockableContent content)
        {
            if (activeContent == content)
                return;
            DockableContent old = activeContent;
            activeContent = content;
            if (old != null)
                old.SetIsActive(false);
            if (content != null)
                content.SetIsActive(true);
        }
    }
}
