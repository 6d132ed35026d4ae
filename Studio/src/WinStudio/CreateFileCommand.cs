/*
 * Creates a new file in the application directory by copying the default file with the same
 * extension from the program directory. Undo deletes that file.
 */
using System.IO;
using VisTool;
using StudioBase;


namespace WinStudio
{
    public class CreateFileCommand : ICommand
    {
        private string file;

        /// <summary>
        /// Creates an instance of CreateFileCommand.
        /// </summary>
        /// <param name="file">Path to file to copy.</param>
        public CreateFileCommand(string file)
        {
            this.file = file;
        }

        public void Execute()
        {
            string extension = Path.GetExtension(file);
            // For example, a file named Orders.vis is created as a copy of
            // ProgramDirectory\default.vis, and the file argument is used as a name relative to
            // the application directory.
            string filenameForDefault = VisEngine.ProgramDirectory + "\\default" + extension;
            string filenameToCreate = VisEngine.ApplicationDirectory + '\\' + file;
            File.Copy(filenameForDefault, filenameToCreate);
            SystemItems.Refresh();
            Explorer.UpdateExplorer();
        }


        public void Undo()
        {
            string filenameToDelete = VisEngine.ApplicationDirectory + '\\' + file;
            File.Delete(filenameToDelete);
            Explorer.UpdateExplorer();
        }
    }
}
