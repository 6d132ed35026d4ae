/*
 * Opens a design file chosen by its extension, matched in any letter case, after switching
 * VisEngine into design mode. A .vis file opens the form named by the file's base name. A .vism
 * file is parsed as a map file, raises MapFileOpened, then opens VisEngine.startUpForm. A non-null
 * resulting form is selected; other extensions only set design mode. Undo does nothing.
 */
using System.IO;
using System;
using VisTool;

namespace WinStudio {
    public class OpenFileCommand : ICommand {
        public static event EventHandler MapFileOpened;
        private string file = null;
        public OpenFileCommand(string file) {
            this.file = file;
        }
        public void Execute() {
            string name = System.IO.Path.GetFileNameWithoutExtension(file);
            string extension = System.IO.Path.GetExtension(file);
            int outVariable = 0;
            VisTool.VisEngine.isDesignMode = true;
            if (extension.ToUpper().Equals(".VIS")) {
                // Only the base name is passed, so the form is opened by name rather than by the
                // given path.
                FormTemplate template = VisEngine.OpenForm(name, new object[0], out outVariable);
                if (template != null) {
                    TemplateHandler.SelectTemplate(template);                    
                    return;
                }
            } else if (extension.ToUpper().Equals(".VISM")) {
                Parser.OpenMapFile(file);
                // Raised after the map file is parsed and before the start-up form opens, so
                // handlers see the parsed map.
                MapFileOpened(this, new EventArgs());
                FormTemplate template = VisEngine.OpenForm(VisEngine.startUpForm, null, out outVariable);
                if (template != null) {
                    TemplateHandler.SelectTemplate(template);
                }
            }            
        }
        public void Undo() {
            ;
        }        
    }
}
