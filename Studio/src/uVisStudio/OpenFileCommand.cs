/*
 * Opens a file in the designer. A .vis file opens as a single form. A .vism map file closes all
 * forms, clears the data map and restores the hot map from disk, then updates the window title,
 * raises MapFileOpened and opens the map's start-up form. Undo does nothing.
 */
using System;
using System.Windows.Forms;
using VisTool;
using System.IO;
using VisTool.VisCompiler;

namespace uVisStudio {
    public class OpenFileCommand : ICommand {
        /// <summary>
        /// Static, so subscribers hear about maps opened by any instance.
        /// </summary>
        public static event EventHandler MapFileOpened;

        private string file;

        public OpenFileCommand(string file) {
            this.file = file;
        }

        public bool Execute() {
            string name = Path.GetFileNameWithoutExtension(file);
            string ext = Path.GetExtension(file);

            int errorLine = 0;
            FormTemplate form;
            // Design mode is switched on before the extension is checked, so it is set for every
            // file.
            VisEngine.isDesignMode = true;

            // ToUpper makes the match case-insensitive, so ".Vis" also counts.
            if (ext.ToUpper().Equals(".VIS")) {
                form = VisEngine.OpenForm(name, new Expression[0], out errorLine);
            }
            else if (ext.ToUpper().Equals(".VISM")) {
                VisEngine.CloseAllForms();

                StudioBase.datamap.Clean();
                // When restoring fails, Execute returns false after the forms are already closed
                // and the data map cleaned.
                if ((Maps.Hotmap = SerializationHelper.RestoreVism(file, System.Text.Encoding.Default)) == null)
                    return false;

                StudioBase.Studio.Title = "Application: " + VisEngine.ApplicationDirectory + "\\" + VisEngine.MapFile + ".vism     uVis: " + VisEngine.CurrentDirectory;
                MapFileOpened(this, new EventArgs());

                form = VisEngine.OpenForm(Maps.Hotmap.StartUpForm, new object[0], out errorLine);
            }
            // Any other extension also returns true without opening anything.
            return true;
        }

        public bool Undo() {
            return true;
        }
    }
}
