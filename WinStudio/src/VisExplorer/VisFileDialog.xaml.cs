/*
 * Dialog for creating a new file. The user types a name, browses for a folder and picks a type
 * from a combo box, and OK passes the combined path to the shared Controller's CreateFile. The
 * folder picker is the WinForms FolderBrowserDialog, which fills the directory box only when it is
 * confirmed with OK.
 */
using System.Windows;
using System.Windows.Controls;
using VisLibrary;
using System.Windows.Forms;
using System;
using VisTool;

namespace uVisStudio.VisExplorer
{
    public partial class VisFileDialog
    {
        private Controller controller = Controller.Instance;

        public VisFileDialog()
        {
            InitializeComponent();
            Background = ColorConstants.DialogWindowBackground();
        }

        void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog {Description = "Select directory"};
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var directory = dialog.SelectedPath;
                directoryTextBox.Text = directory;
            }
        }

        /// <summary>
        /// Builds "name.TYPE" from the name box and the chosen type, inside the directory box's folder. The controls keep their text
        /// after Close, so reading them afterwards still works.
        /// </summary>
        void OkButtonClick(object sender, RoutedEventArgs e)
        {
            Close();

            var fileName = fileNameTextBox.Text;

            var fileType = GetFileType();
            // Example: name "Main", folder "C:\proj" and type VISM give "C:\proj\Main.VISM".
            var filePath = System.IO.Path.Combine(directoryTextBox.Text, fileName + "." +  fileType);
            
            controller.CreateFile(filePath);
        }

        void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private string GetFileType()
        {
            var comboBoxItem = (ComboBoxItem) fileTypeComboBox.SelectedItem;
            var comboText = (string) comboBoxItem.Content;
            // The type is taken from the end of the selected item's label, ignoring case; a label
            // ending in neither suffix falls back to VIS.
            if (comboText.ToUpper().EndsWith("VISM"))
            {
                return "VISM";
            }
            if (comboText.ToUpper().EndsWith("VIS"))
            {
                return "VIS";
            }
            return "VIS";
        }
    }
}
