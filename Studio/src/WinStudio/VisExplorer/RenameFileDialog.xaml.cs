/*
 * Modal dialog that renames one file through Controller.RenameFile, passing the original path and
 * the typed name. SetFile supplies the path and initial text before the dialog is shown. Each text
 * change checks the name against the application directory and enables OK only when no file there
 * has it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinStudio.VisExplorer {
  using System.IO;
  using VisTool;

  public partial class RenameFileDialog {
    private string file;
    private Controller controller = Controller.Instance;

    #region constructor
    public RenameFileDialog() {
      InitializeComponent();
      SetupEvents();
      this.textBox.Focus();
      this.Background = ColorConstants.DialogWindowBackground();
    }
    #endregion

    public void SetFile(string file) {
      this.file = file;
      this.textBox.Text = Path.GetFileName(file);
    }
    #region setup event
    private void SetupEvents() {
      this.textBox.TextChanged += this.TextBoxTextChanged;
      this.KeyDown += this.RenameFileDialogKeyDown;
    }

    private void RenameFileDialogKeyDown(object sender, KeyEventArgs e) {
      // Enter uses the same OK-enabled check as the button, so a name already taken cannot be
      // submitted from the keyboard.
      if(e.Key == Key.Return && this.okButton.IsEnabled) {
        this.controller.RenameFile(file, this.textBox.Text);
        this.Close();
      }
      if(e.Key == Key.Escape)
        this.Close();
    }
    #endregion

    private void TextBoxTextChanged(object sender, TextChangedEventArgs e) {
      // SetFile assigns the text after this handler is attached, so the current name is checked at
      // once; when that file is in the application directory, OK starts disabled.
      var filenameCorrect = !File.Exists(VisEngine.ApplicationDirectory + "\\" + this.textBox.Text);

      if(filenameCorrect)        {
        this.textInfo.Text = "";
        this.okButton.IsEnabled = true;
      } else        {
        this.textInfo.Text = "Filename already exists";
        this.okButton.IsEnabled = false;
      }
    }

    #region dialog buttons events
    private void OkButtonClick(object sender, RoutedEventArgs e) {
      this.controller.RenameFile(file, this.textBox.Text);
      this.Close();
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e) {
      this.Close();
    }
    #endregion
  }
}
