/*
 * An undoable command that creates a file in the application directory by copying a "default" file
 * with the same extension from the program directory; Undo deletes it.
 */
using System.IO;
using VisTool;

namespace WinStudio
{
    public class CreateFileCommand : ICommand
    {
        private string file;

        public CreateFileCommand(string file)
        {
            this.file = file;
        }

        public void Execute()
        {
            string extension = Path.GetExtension(file);
            // For file form.xml this is ProgramDirectory\default.xml, copied to
            // ApplicationDirectory\form.xml; File.Copy throws if the target already exists.
            string template = VisEngine.ProgramDirectory + "\\" + "default" + extension;
            string location = VisEngine.ApplicationDirectory + "\\" + file;
            File.Copy(template, location);
            SystemMethods.Refresh();
        }

        public void Undo()
        {
            string location = VisEngine.ApplicationDirectory + "\\" + file;
            // File.Delete does not throw when the file is already gone.
            File.Delete(location);
        }
    }
}
