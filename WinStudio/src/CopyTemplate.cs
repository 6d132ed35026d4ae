/*
 * An undoable command that copies a template through VisEngine and deletes that copy on Undo, each
 * time refreshing UndoManager with the template to show.
 */
using System.Windows;
using VisTool;

namespace WinStudio
{
    public class CopyTemplate : ICommand
    {
        private Template original, copy;

        public CopyTemplate(Template template)
        {
            original = template;
        }

        public void Execute()
        {
            // The stored original is replaced by LookUp's result on each run before it is used;
            // Undo needs Execute to have run first, since copy is only set there.
            original = original.LookUp();
            copy = VisEngine.CopyTemplate(original, original.FormTpl);
            UndoManager.Refresh(copy);
        }

        public void Undo()
        {
            original = original.LookUp();
            VisEngine.DeleteTemplate(copy);
            UndoManager.Refresh(original);
        }
    }
}
