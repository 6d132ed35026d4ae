/*
 * Pairs a DockableContent with a PropertyBoxTemplate, and the constructor stores both in public
 * fields.
 */
using AvalonDock;

namespace uVisStudio.VisPropertyBox
{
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
