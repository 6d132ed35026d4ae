/*
 * Selects the template of a clicked control as a command. Undo is empty, so stepping back over
 * this command reverts nothing.
 */
using StudioBase;
using VisTool;

namespace WinStudio
{
    public class ControlClickedCommand : ICommand
    {
        private VisComponent instance;

        /// <summary>
        /// Creates a new instance of ControlClickedCommand.
        /// </summary>
        /// <param name="instance"></param>
        public ControlClickedCommand(VisComponent instance)
        {
            this.instance = instance;
        }

        public void Execute()
        {
            TemplateHandler.SelectTemplate(instance);
        }

        public void Undo()
        {
        }
    }
}
