// Stand-in for the AvalonDock 1.x docking library, holding only what the studio uses.

namespace AvalonDock
{
    /// <summary>Where a dockable content is shown.</summary>
    public enum DockableContentState
    {
        /// <summary>In a pane of the docking manager.</summary>
        Docked,
        /// <summary>In a floating window of its own.</summary>
        DockableWindow,
        /// <summary>Not shown; Show brings it back.</summary>
        Hidden
    }

    /// <summary>The side of the docking manager where a new pane is put.</summary>
    public enum AnchorStyle
    {
        Left,
        Top
    }
}
