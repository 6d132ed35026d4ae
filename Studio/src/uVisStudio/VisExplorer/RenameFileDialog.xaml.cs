/*
 * Renames one file of the application folder. SetFile records the current name and fills the text
 * box. Enter or OK runs Rename and then closes whatever the outcome, while Escape or Cancel just
 * close. Rename validates the new name and leaves the rename itself to the shared Controller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using VisTool;
using Path = System.IO.Path;

namespace uVisStudio.VisExplorer
{	
	public partial class RenameFileDialog : Window
	{
        string fileNameWithExtension;
        Controller controller = Controller.Instance;

		public RenameFileDialog()
		{
            this.InitializeComponent();
            SetupEvents();
            textBox.Focus();

            this.Background = ColorConstants.DialogWindowBackground();
		}

        public void SetFile(string file)
        {
            this.fileNameWithExtension = this.textBox.Text = Path.GetFileName(file);
        }

        // EVENTS
        void SetupEvents()
        {
            textBox.LostFocus += TextBoxLostFocus;
            this.KeyDown += RenameFileDialogKeyDown;
        }


        void Rename()
        {
            VisTool.FormTemplate frm = null;
            string oldName = null;

            // For a .vis file, the name minus its four-character extension is looked up among open
            // forms, e.g. Form1.vis checks Form1.
            if (fileNameWithExtension.EndsWith(".vis", StringComparison.InvariantCultureIgnoreCase))
            {
                oldName = fileNameWithExtension.Remove(fileNameWithExtension.Length - 4);
                VisEngine.Forms.TryGetValue(oldName, out frm);
            }

            string filename = this.textBox.Text.Trim();
            // An unchanged name returns before the open-form check, so confirming without edits
            // shows no message.
            if (fileNameWithExtension == filename) return;

            if (frm != null)
            {
                MessageBox.Show("Cannot rename the form here while it is open.\r\nEdit the form name in the property grid.");
                return;
            }


            // Only .vis names must be identifiers: a letter followed by letters, digits or
            // underscores. "Form 2.vis" is rejected, while "Form2 .vis" is accepted and becomes
            // "Form2.vis"; other extensions are not checked.
            if (filename.EndsWith(".vis", StringComparison.InvariantCultureIgnoreCase))
            {
                string ident = filename.Remove(filename.Length - 4).Trim();
                if (!System.Text.RegularExpressions.Regex.IsMatch(ident, @"^\p{L}[\p{L}\d_]*$"))
                {
                    MessageBox.Show(ident + " is not an identifier");
                    return;
                }
                filename = ident + ".vis";
            }

            controller.RenameFile(fileNameWithExtension, filename);
        }

        void RenameFileDialogKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Rename();
                this.Close();
            }

            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

		void TextBoxLostFocus(object sender, RoutedEventArgs e)
		{
		}

		void OkButtonClick(object sender, RoutedEventArgs e)
		{
			this.Rename();
			this.Close();
		}

		void CancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}		
	}
}
