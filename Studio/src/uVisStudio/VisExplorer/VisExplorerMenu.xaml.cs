using System;
using VisTool;
using System.Windows.Forms;
using System.IO;

namespace uVisStudio.VisExplorer
{
    /// <summary>
    /// Shows option on visexplorer - open or new file/directory 
    /// </summary>
    public partial class VisExplorerMenu
    {
        /// <summary>
        /// Raised when a directory has been opened
        /// </summary>
        public static event EventHandler DirectoryOpened;
        /// <summary>
        /// Controller
        /// </summary>
        private Controller controller = Controller.Instance;

        /// <summary>
        /// Constructor. Initilizes visexplorer menu
        /// </summary>
        public VisExplorerMenu()
        {
            InitializeComponent();
            existingFileImage.Source = ExtensionMethods.GetImage(Properties.Resources.openHS);
            Background = ColorConstants.MenuBackGround();
        }

        /// <summary>
        /// Open a dialog to create a new file.
        /// </summary>
        private void NewFileButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new VisFileDialog { directoryTextBox = { Text = VisEngine.ApplicationDirectory } };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Open an explorer to browse new folder and update explorer
        /// </summary>
        private void ExistingFileButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog {Title = "Select application (.vism) or initial Form (.vis)"};
            
            // Only application (.vism) and form (.vis) files can be picked; RestoreDirectory puts
            // the working directory back after the dialog closes.
            string allFilter = "All(*.vism; *.vis)| *.vism; *.vis";
            fileDlg.Filter = allFilter;
            fileDlg.RestoreDirectory = true;
            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                var file = fileDlg.FileName;
                var directory = Path.GetDirectoryName(file);
                controller.AddFolder(file);
                // The event argument is the directory of the chosen file, not this menu, so
                // handlers get the folder as sender. The event is raised without a null check, so
                // at least one handler must be attached before a file is opened.
                DirectoryOpened(directory, new EventArgs());
            }
        }
    }
}
