/*
 * Holds static references to the studio window, explorer and datamap control, plus a
 * formula-editor focus flag and a shared stopwatch.
 */
using System.Diagnostics;

using uVisStudio.VisExplorer;
using uVisStudio.VisDatamap;

namespace uVisStudio
{
    public static class StudioBase
    {
        public static StudioWindow Studio;
        
        public static VisExplorer.VisExplorer Explorer;
        public static VisualDatamapUC datamap;

        public static bool formulaEditorFocus = false;

        public static Stopwatch sw1 = new Stopwatch();
    }
}
