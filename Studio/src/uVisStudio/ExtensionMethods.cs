/*
 * Extension helpers that turn a GDI+ bitmap into a WPF image and run a command's Execute or Undo
 * while catching exceptions. Others read a component's size from its live control or its stored
 * shape, and find a template again in its open form.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Drawing;

using VisTool;
using VisComponent = VisTool.ControlInstance;


namespace uVisStudio
   {
    public static class ExtensionMethods
    {
		public static System.Windows.Media.Imaging.BitmapImage GetImage(this System.Drawing.Bitmap image)
        {
			BitmapImage result = new BitmapImage();
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
			// Rewinds the stream, which Save left at its end, so BitmapImage decodes the PNG from
			// the first byte.
			stream.Position = 0;
			result.BeginInit();
			result.StreamSource = stream;
			result.EndInit();
			return result;
		}

		/// <summary>
		/// Passes on Execute's own result; any exception is printed to debug output, shown in a
		/// message box and reported as false.
		/// </summary>
		public static bool TryExecute(this ICommand command)
        {
			try
			{ 
				return command.Execute();
			}
			catch (Exception e)
			{
				Debug.Print("Studio Error: " + e.Message + " " + e.ToString());
				System.Windows.Forms.MessageBox.Show(e.Message);
				return false;
			}
        }

		public static bool TryUndo(this ICommand command)
		{
			try
			{
				if (!command.Undo())
					return false;
				SystemMethods.Refresh();
				return true;
			}
			catch (Exception e)
			{
				Debug.Print("Studio Error: " + e.Message + " " + e.ToString());
				// An Undo that throws clears both PoppedCommands and Commands and still returns
				// true.
				UndoManager.PoppedCommands.Clear();
				UndoManager.Commands.Clear();
				return true;
			}
		}

		public static Form FindForm(this VisComponent cmp)
		{
			// Null when the component is on no Windows Forms Form.
			return cmp.guiInstance.FindForm();

		}

		public static int GetWidth(this VisComponent instance)
        {
			// Uses the live control's client area when there is one, else the size stored on the
			// instance's Shape.
			return instance.guiInstance != null ? instance.guiInstance.ClientRectangle.Width : instance.Shape.Width;
		}
		public static int GetHeight(this VisComponent instance)
		{
			return instance.guiInstance != null ? instance.guiInstance.ClientRectangle.Height : instance.Shape.Height;
		}

		public static Template LookUp(this Template template)
		{
			FormTemplate form = template.FormTpl;
			// Returns the same-named template only while its form is still in VisEngine.Forms;
			// otherwise the user is told and null comes back.
			if (VisEngine.Forms.ContainsKey(form.Name))
			{
				Template found;
				if(form.Templates.TryGetValue(template.Name, out found))
					return found;
			}

			System.Windows.Forms.MessageBox.Show(template.Name + " is closed. Cannot undo/redo", null, System.Windows.Forms.MessageBoxButtons.OK);
			return null;

		}

	}
}
