/*
 * Defines a reversible command contract with Execute and Undo.
 */
using WinStudio.VisPropertyBox;
using VisTool;

namespace WinStudio
{
    public interface ICommand
    {
        void Execute();
        void Undo();
    }
}
