/*
 * Copies a file into the application directory under a name with "_copy" appended, as an undoable
 * command, then refreshes the system and the explorer view.
 */
using VisTool;

namespace uVisStudio {
    public class CopyFileCommand : ICommand {
        private string file;

        public CopyFileCommand(string file) {
            this.file = file;
        }

        public bool Execute() {
            string origFilename = System.IO.Path.GetFileName(file);
            // The suffix goes after the extension, so "chart.vis" becomes "chart.vis_copy".
            string filename = origFilename + "" + "_copy";
            string newFile = VisEngine.ApplicationDirectory + "\\" + filename;
            
            // File.Copy throws if the target already exists, so a second Execute without Undo
            // fails here.
            System.IO.File.Copy(file, newFile);
            
            SystemMethods.Refresh();
            StudioBase.Explorer.UpdateExplorer();
            
            return true;
        }

        public bool Undo() {
            string origFilename = System.IO.Path.GetFileName(file);
            string filename = origFilename + "" + "_copy";
            // Undo rebuilds the same target path from the stored source name and deletes it only
            // if present.
            string newFile = VisEngine.ApplicationDirectory + "\\" + filename;

            if (System.IO.File.Exists(newFile)) {
                System.IO.File.Delete(newFile);
            }

            SystemMethods.Refresh();
            StudioBase.Explorer.UpdateExplorer();

            return true;
        }
    }
}
