// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AvalonDock
{
    /// <summary>
    /// A titled content. It lives in a DockablePane of a DockingManager (Docked), alone in a
    /// floating window (DockableWindow), or collapsed in its pane (Hidden). Double-clicking the
    /// title floats it or docks it back. Clicking or focusing it makes it the active content.
    /// </summary>
    public class DockableContent : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(DockableContent), new FrameworkPropertyMetadata(""));

        public static readonly RoutedEvent StateChangedEvent = EventManager.RegisterRoutedEvent(
            "StateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DockableContent));

        private static readonly ControlTemplate TitledTemplate = BuildTemplate();

        private DockableContentState state = DockableContentState.Docked;
        private bool isActiveContent;
        private FrameworkElement titleBar;

        /// <summary>The docked pane a floating content returns to.</summary>
        internal DockablePane DockedPane;

        public DockableContent()
        {
            Template = TitledTemplate;
        }

        /// <summary>A title bar over the content.</summary>
        private static ControlTemplate BuildTemplate()
        {
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var title = new FrameworkElementFactory(typeof(TextBlock), "PART_Title");
            title.SetValue(DockPanel.DockProperty, Dock.Top);
            title.SetValue(TextBlock.PaddingProperty, new Thickness(4, 2, 4, 2));
            title.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            title.SetValue(TextBlock.BackgroundProperty, SystemColors.ControlBrush);
            title.SetBinding(TextBlock.TextProperty,
                new Binding("Title") { RelativeSource = RelativeSource.TemplatedParent });
            dock.AppendChild(title);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var template = new ControlTemplate(typeof(DockableContent)) { VisualTree = dock };
            template.Seal();
            return template;
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public DockableContentState State
        {
            get { return state; }
        }

        /// <summary>Raised after State has changed.</summary>
        public event RoutedEventHandler StateChanged
        {
            add { AddHandler(StateChangedEvent, value); }
            remove { RemoveHandler(StateChangedEvent, value); }
        }

        /// <summary>True while this is its docking manager's active content.</summary>
        public bool IsActiveContent
        {
            get { return isActiveContent; }
        }

        /// <summary>Raised when the content becomes active and when it stops being active.</summary>
        public event EventHandler IsActiveContentChanged;

        /// <summary>The pane holding the content, a FloatingDockablePane while it floats.</summary>
        public Pane ContainerPane
        {
            get { return Parent as Pane; }
        }

        internal bool IsFloating
        {
            get { return Parent is FloatingDockablePane; }
        }

        internal DockableFloatingWindow FloatingWindow
        {
            get {
                FloatingDockablePane pane = Parent as FloatingDockablePane;
                return pane == null ? null : pane.Parent as DockableFloatingWindow;
            }
        }

        /// <summary>The docking manager the content is placed in, or null.</summary>
        internal DockingManager Manager
        {
            get {
                for (DependencyObject p = Parent; p != null; p = LogicalTreeHelper.GetParent(p)) {
                    DockingManager manager = p as DockingManager;
                    if (manager != null)
                        return manager;
                    DockableFloatingWindow window = p as DockableFloatingWindow;
                    if (window != null)
                        return window.Manager;
                }
                return null;
            }
        }

        /// <summary>Shows a hidden content where it was before, and makes it active.</summary>
        public void Show()
        {
            if (state == DockableContentState.Hidden) {
                Visibility = Visibility.Visible;
                if (ContainerPane != null)
                    ContainerPane.UpdateVisibility();
                DockableFloatingWindow window = FloatingWindow;
                if (window != null) {
                    window.Show();
                    SetState(DockableContentState.DockableWindow);
                }
                else
                    SetState(DockableContentState.Docked);
            }
            Activate();
        }

        /// <summary>Shows the content in the given manager; one not yet in it goes to its first pane.</summary>
        public void Show(DockingManager manager)
        {
            if (Manager != manager)
                DockInto(manager, null);
            Show();
        }

        /// <summary>
        /// Shows the content docked in the given manager: a floating content goes back to its pane,
        /// one without a pane there gets a new pane on the anchor side.
        /// </summary>
        public void Show(DockingManager manager, AnchorStyle anchor)
        {
            if (Manager != manager || IsFloating)
                DockInto(manager, anchor);
            Show();
        }

        /// <summary>Hides the content; Show brings it back where it was.</summary>
        public void Hide()
        {
            if (state == DockableContentState.Hidden)
                return;
            Visibility = Visibility.Collapsed;
            if (ContainerPane != null)
                ContainerPane.UpdateVisibility();
            DockableFloatingWindow window = FloatingWindow;
            if (window != null && !window.Pane.HasVisibleItems)
                window.Hide();
            Deactivate();
            SetState(DockableContentState.Hidden);
        }

        /// <summary>
        /// Closes the content. As in AvalonDock 1.x, a dockable content is closed by hiding it, so
        /// Show brings it back. There is no Closing event here that could refuse, so force changes nothing.
        /// </summary>
        public void Close(bool force)
        {
            Hide();
        }

        /// <summary>Makes this the active content of its docking manager.</summary>
        public void Activate()
        {
            DockingManager manager = Manager;
            if (manager != null)
                manager.SetActiveContent(this);
            else
                SetIsActive(true);
        }

        private void Deactivate()
        {
            if (!isActiveContent)
                return;
            DockingManager manager = Manager;
            if (manager != null)
                manager.SetActiveContent(null);
            else
                SetIsActive(false);
        }

        internal void SetIsActive(bool value)
        {
            if (isActiveContent == value)
                return;
            isActiveContent = value;
            EventHandler handler = IsActiveContentChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        internal void SetState(DockableContentState newState)
        {
            if (state == newState)
                return;
            state = newState;
            RaiseEvent(new RoutedEventArgs(StateChangedEvent, this));
        }

        /// <summary>Moves the content to the end of the given pane, closing a floating window it leaves empty.</summary>
        internal void MoveTo(Pane pane)
        {
            Pane from = ContainerPane;
            DockableFloatingWindow window = FloatingWindow;
            if (from != null)
                from.Items.Remove(this);
            pane.Items.Add(this);
            if (from != null)
                from.UpdateVisibility();
            pane.UpdateVisibility();
            if (window != null)
                window.Manager.CloseIfEmpty(window);
        }

        /// <summary>Puts the content docked in the manager, keeping it hidden if it is hidden.</summary>
        private void DockInto(DockingManager manager, AnchorStyle? anchor)
        {
            manager.DockBack(this, anchor);
            if (state == DockableContentState.DockableWindow)
                SetState(DockableContentState.Docked);
        }

        /// <summary>Shows a docked content as docked (used by RestoreLayout).</summary>
        internal void ShowDocked()
        {
            Visibility = Visibility.Visible;
            if (ContainerPane != null)
                ContainerPane.UpdateVisibility();
            SetState(DockableContentState.Docked);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            titleBar = GetTemplateChild("PART_Title") as FrameworkElement;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            Activate();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue)
                Activate();
        }

        /// <summary>A double click on the title floats a docked content or docks a floating one.</summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            DockingManager manager = Manager;
            if (manager == null || titleBar == null || e.OriginalSource != titleBar)
                return;
            if (state == DockableContentState.Docked)
                manager.Float(this, null);
            else if (state == DockableContentState.DockableWindow)
                DockInto(manager, null);
            e.Handled = true;
            Activate();
        }
    }
}
