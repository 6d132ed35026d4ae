/*
 * An undoable studio action whose Execute and Undo report success.
 */
namespace uVisStudio
{
    public interface ICommand
    {
        bool Execute();
        bool Undo();
    }
}
