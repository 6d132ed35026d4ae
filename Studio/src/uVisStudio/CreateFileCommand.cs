/*
 * Creates a new file in the application directory by copying the matching default template from
 * the current directory; Undo deletes that file.
 */
using VisTool;

namespace uVisStudio {
    public class CreateFileCommand : ICommand {
        private string file;

        public CreateFileCommand(string file) {
            this.file = file;
        }

        public bool Execute() {
            string ext = System.IO.Path.GetExtension(file);
            // For "form.vis" the template is "default.vis"; a name with no extension uses plain
            // "default".
            string defaultFile = VisEngine.CurrentDirectory + "\\default" + ext;
            string newFile = System.IO.Path.Combine(VisEngine.ApplicationDirectory, file);

            System.IO.File.Copy(defaultFile, newFile);

            SystemMethods.Refresh();
            StudioBase.Explorer.UpdateExplorer();

            return true;
        }

        public bool Undo() {
            string newFile = System.IO.Path.Combine(VisEngine.ApplicationDirectory, file);

            // File.Delete does nothing if the file is already gone.
            System.IO.File.Delete(newFile);

            StudioBase.Explorer.UpdateExplorer();

            return true;
        }
    }
}
