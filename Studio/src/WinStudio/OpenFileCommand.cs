/*
 * Opens a file chosen in the studio, deciding by extension compared case-insensitively. A .vis
 * file opens that single form by name, while a .vism map file replaces the whole application. Any
 * other extension does nothing, and Undo is empty.
 */
using System;
using System.IO;
using VisTool;
using StudioBase;

namespace WinStudio
{
    public class OpenFileCommand : ICommand
    {
        private string file;

        public static event EventHandler MapFileOpened;

        /// <summary>
        /// Creates an instance of OpenFileCommand.
        /// </summary>
        /// <param name="file">Path to file to open.</param>
        public OpenFileCommand(string file)
        {
            this.file = file;
        }

        public void Execute()
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file);
            int dummy = 0;

            if (extension.ToUpper().Equals(".VIS"))
            {
                VisEngine.OpenForm(name, new Expression[0], out dummy);
            }
            else if (extension.ToUpper().Equals(".VISM"))
            {
                // For a map file, all forms are closed and the data map cleaned before parsing. If
                // parsing fails, the method returns with them closed, and the title, event and
                // startup form are skipped.
                VisEngine.CloseAllForms();
                StudioBase.StudioBase.datamap.Clean();
                if (!Parser.OpenMapFile(file)) return;
                StudioBase.StudioBase.Studio.Title =
                    "Application: " + VisEngine.ApplicationDirectory +
                    @"\" + VisEngine.MapFile +
                    ".vism     uVis: " + VisEngine.ProgramDirectory;
                // Subscribers are told about the new map before its startup form opens.
                MapFileOpened(this, new EventArgs());
                VisEngine.OpenForm(VisEngine.startUpForm, null, out dummy);
            }
        }


        public void Undo()
        {
        }
    }
}
