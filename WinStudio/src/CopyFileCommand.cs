/*
 * An undoable command that copies a file into the application directory under the name "Copy of "
 * plus its file name. Undo deletes that copy, and both steps refresh through SystemMethods
 * afterwards.
 */
using System.IO;
using VisTool;

namespace WinStudio
{
    public class CopyFileCommand : ICommand
    {
        private string file;

        public CopyFileCommand(string file)
        {
            this.file = file;
        }

        public void Execute()
        {
            string fileName = Path.GetFileName(file);
            string copyName = "Copy of " + fileName;
            // Undo builds this path the same way, so the two must stay in step; for a file named
            // report.txt the path is the application directory plus \Copy of report.txt.
            string copyLocation = VisEngine.ApplicationDirectory + "\\" + copyName;

            // File.Copy does not overwrite: it throws if the copy already exists, and then no
            // refresh happens.
            File.Copy(file, copyLocation);
            SystemMethods.Refresh();
        }

        public void Undo()
        {
            string fileName = Path.GetFileName(file);
            string copyName = "Copy of " + fileName;
            string copyLocation = VisEngine.ApplicationDirectory + "\\" + copyName;

            if (File.Exists(copyLocation))
            {
                File.Delete(copyLocation);
            }

            SystemMethods.Refresh();
        }
    }
}
