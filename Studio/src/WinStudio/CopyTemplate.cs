/*
 * Duplicates a template inside its own form and removes the duplicate on Undo. Execute stores the
 * copy returned by the engine. Undo resolves both the original and that copy, deletes the copy,
 * refreshes around the original, and then updates the grids and the explorer.
 */
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class CopyTemplate : ICommand
    {
        Template original;
        Template copy;

        public CopyTemplate(Template template)
        {
            this.original = template;
        }

        public void Execute()
        {
            this.original = this.original.LookUp();
            copy = VisEngine.CopyTemplate(original, original.FormTpl);
            UndoManager.Refresh(copy);
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }

        public void Undo()
        {
            // The copy reference returned by Execute is looked up again in the current bundle.
            original = original.LookUp();
            copy = copy.LookUp();
            VisEngine.DeleteTemplate(copy);
            UndoManager.Refresh(original);
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }
    }
}
