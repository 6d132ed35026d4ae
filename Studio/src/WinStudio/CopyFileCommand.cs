/*
 * Copies a file into the application directory under the name "Copy of" plus its file name. Undo
 * deletes that copy if it still exists, and both refresh the system items and the explorer view.
 */
using System.IO;
using VisTool;
using StudioBase;

namespace WinStudio
{
    public class CopyFileCommand : ICommand
    {
        string file;

        /// <summary>
        /// Creates an instance of CopyFileCommand.
        /// </summary>
        /// <param name="file">Path to file to copy.</param>
        public CopyFileCommand(string file)
        {
            this.file = file;
        }

        public void Execute()
        {
            string name = Path.GetFileName(file);
            string nameWithCopy = "Copy of " + name;
            // The copy always lands in the application directory, whatever folder the source is
            // in, so Main.vis becomes ApplicationDirectory\Copy of Main.vis.
            string filename = VisEngine.ApplicationDirectory + '\\' + nameWithCopy;

            // File.Copy without an overwrite flag throws if a copy with that name already exists.
            File.Copy(file, filename);

            SystemItems.Refresh();
            Explorer.UpdateExplorer();
        }


        public void Undo()
        {
            string name = Path.GetFileName(file);
            string nameWithCopy = "Copy of " + name;
            string filename = VisEngine.ApplicationDirectory + '\\' + nameWithCopy;

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            SystemItems.Refresh();
            Explorer.UpdateExplorer();
        }
    }
}
