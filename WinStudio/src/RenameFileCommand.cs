/*
 * Renames a file within its own directory, and moves it back on undo.
 */
using System.IO;
using VisTool;

namespace WinStudio {
    public class RenameFileCommand : ICommand {
        private string newLocation;
        private string oldLocation;

        public RenameFileCommand(string file, string newNameWithExtension) {
            this.oldLocation = file;
            // The new path is the old path's directory plus the given name: "C:\\app\\a.vis" with
            // "b.vis" gives "C:\\app\\b.vis".
            this.newLocation = Path.GetDirectoryName(file) + "\\" + newNameWithExtension;
        }

        public void Execute() {
            // Nothing happens when the source is missing. File.Move throws if the target already
            // exists.
            if (File.Exists(this.oldLocation)) {
                File.Move(this.oldLocation, this.newLocation);
            }
        }
        public void Undo() {
            if (File.Exists(this.newLocation)) {
                File.Move(this.newLocation, this.oldLocation);
            }
        }
    }
}
