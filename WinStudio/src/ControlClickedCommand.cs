/*
 * Selects the clicked component through TemplateHandler; Undo does nothing, so selection is never
 * reversed.
 */
using VisTool;

namespace WinStudio {
    public class ControlClickedCommand : ICommand {
        private VisComponent instance = null;

        public ControlClickedCommand(VisComponent instance) {
            this.instance = instance;
        }

        public void Execute() {
            TemplateHandler.SelectTemplate(this.instance);
        }
        public void Undo() {
            ;
        }
    }
}
