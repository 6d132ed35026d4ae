using System.IO;
using StudioBase;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    /// <summary>
    /// Represents a command for renaming a file.
    /// </summary>
    public class RenameFileCommand : ICommand
    {
        /// <summary>
        /// Full paths. The new one keeps the original folder.
        /// </summary>
        private string newLocation;
        private string oldLocation;

        /// <summary>
        /// Creates an instance RenameFileCommand with a file and a file name.
        /// </summary>
        /// <param name="file">Path to file to rename.</param>
        /// <param name="newNameWithExtension">New name of the file.</param>
        public RenameFileCommand(string file, string newNameWithExtension)
        {
            this.oldLocation = file;
            this.newLocation = Path.GetDirectoryName(file) + '\\' + newNameWithExtension;
        }

        public void Execute()
        {
            // Moves only when the source exists, so repeated Execute or Undo calls do nothing
            // rather than throw.
            if (File.Exists(this.oldLocation))
            {
                // File.Move throws if the destination name already exists.
                File.Move(this.oldLocation, this.newLocation);
            }
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }

        public void Undo()
        {
            if (File.Exists(this.newLocation))
            {
                File.Move(this.newLocation, this.oldLocation);
            }
            PropertyBoxManager.UpdateAllGrids();
            Explorer.UpdateExplorer();
        }
    }
}
