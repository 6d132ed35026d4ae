/*
 * Lets the user type a new name for a file and passes it to the controller's RenameFile. SetFile
 * must be called before the dialog is used, because both the name check and the rename read the
 * stored path. Every text change re-checks whether the name is already taken and enables or
 * disables OK to match.
 */
using System.IO;
using System.Windows;
using WinStudio;
using System.Windows.Input;
using VisTool;
using System.Windows.Controls;

namespace WinStudio.VisExplorer
{
    public partial class RenameFileDialog : Window
    {
        private Controller controller = Controller.Instance;
        private string file;

        public RenameFileDialog()
        {
            InitializeComponent();
            SetupEvents();
            textBox.Focus();
            this.Background = ColorConstants.DialogWindowBackground();
        }

        public void SetFile(string file)
        {
            this.file = file;
            // Only the file name part is shown for editing; the stored path keeps its directory.
            textBox.Text = Path.GetFileName(file);
        }

        private void SetupEvents()
        {
            textBox.TextChanged += TextBoxTextChanged;
            this.KeyDown += RenameFileDialogKeyDown;
        }

        private void RenameFileDialogKeyDown(object sender, KeyEventArgs e)
        {
            // Return obeys the same enabled state as the OK button, so a name that already exists
            // cannot be confirmed from the keyboard either.
            if (e.Key == Key.Return && okButton.IsEnabled)
            {
                controller.RenameFile(file, textBox.Text);
                this.Close();
            }

            if ( e.Key == Key.Escape )
            {
                this.Close();
            }
        }

        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // The typed name is checked in the folder of the file being renamed; an empty box
            // checks the directory path itself.
            bool isNewName = !File.Exists( Path.Combine( VisEngine.ApplicationDirectory, Path.GetDirectoryName( file ) ) + @"\" + textBox.Text );

            // Example: for file forms\main.vis and typed text other.vis, the check looks for
            // ApplicationDirectory\forms\other.vis; if that exists, OK is disabled and the message
            // is shown.
            if (isNewName)
            {
                textInfo.Text = "";
                okButton.IsEnabled = true;
            }
            else
            {
                textInfo.Text = "Filename already exists";
                okButton.IsEnabled = false;
            }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            controller.RenameFile(file, textBox.Text);
            this.Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
