/*
 * The constructor, Execute and Undo all have empty bodies, so this command changes no state.
 */
using VisTool;

namespace WinStudio {
    public class FormClosedCommand : ICommand {
        public FormClosedCommand(FormTemplate formTemplate) {
        }
        public void Execute() {
        }        

        public void Undo() {
        }
    }
}
