/*
 * Provides the explorer's toolbar actions: creating a new file through VisFileDialog and adding an
 * existing .vism or .vis file. After an existing file is added through the controller, the static
 * DirectoryOpened event is raised. Its sender is the file's parent folder path, not this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WinStudio;
using System;
using VisTool;

namespace WinStudio.VisExplorer
{
    public partial class VisExplorerMenu : System.Windows.Controls.UserControl
    {
        private Controller controller = Controller.Instance;
        public static event EventHandler DirectoryOpened;

        public VisExplorerMenu()
        {
            InitializeComponent();

            // in resources/menu media images are necesssary as sources for menu items
            newFileImage.Source = Properties.Resources.NewFolderHS.GetImage();
            existingFileImage.Source = Properties.Resources.openHS.GetImage();
            this.Background = ColorConstants.MenuBackGround();
        }

        private void NewFileButtonClick(object sender, RoutedEventArgs e)
        {
            VisFileDialog d = new VisFileDialog();
            // The new-file dialog starts in the application directory.
            d.directoryTextBox.Text = VisEngine.ApplicationDirectory;
            d.ShowDialog();
        }

        private void ExistingFileButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Add existing file";
            openFileDialog.Filter = "All(*.vism; *.vis)| *.vism; *.vis";
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so browsing does not change later relative paths.
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string file = openFileDialog.FileName;
                string parent = System.IO.Path.GetDirectoryName(file);
                controller.AddFolder(file);
                DirectoryOpened(parent, new EventArgs());
            }
        }
    }
}
