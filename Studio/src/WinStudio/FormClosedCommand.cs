/*
 * A command that does nothing: the constructor ignores its form argument, and Execute and Undo are
 * empty.
 */
using VisTool;

namespace WinStudio
{
    public class FormClosedCommand : ICommand
    {
        public FormClosedCommand(FormTemplate formTemplate)
        {
        }

        public void Execute()
        {
        }

        public void Undo()
        {
        }
    }
}
