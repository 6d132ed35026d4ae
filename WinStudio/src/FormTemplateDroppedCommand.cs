/*
 * Keeps the component info it is given. Execute and Undo have empty bodies, and
 * GetRandomVisFileName returns string.Empty whatever name is passed.
 */
using VisTool;

namespace WinStudio {
    public class FormTemplateDroppedCommand : ICommand {
        private ComponentInfo componentInfo = null;
        private FormTemplate formTemplate = null;
        private int outVariable = 0;

        public FormTemplateDroppedCommand(ComponentInfo componentInfo) {
            this.componentInfo = componentInfo;
        }

        public void Execute() {
        }
        public void Undo() {
            ;
        }

        private string GetRandomVisFileName(string suggestedName) {
            return string.Empty;
        }
    }
}
