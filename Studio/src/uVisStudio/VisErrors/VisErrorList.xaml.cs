/*
 * Shows the logged errors in a WPF list and lets the user open one in the property box. The list
 * is rebuilt from scratch whenever the error collection changes, with one red item per distinct
 * error. Double-click, or Return on a selected item, passes that item's Error to
 * PropertyBoxManager.ShowError. TemplateErrorEventArgs bundles an error with its template and
 * property, and also with the matching component instance when the error's index names a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VisTool;
using VisLibrary;
using TplProperty = VisTool.TemplateProperty;

namespace uVisStudio.VisErrors
   {
	/// <summary>
	/// Interaction logic for VisErrorList.xaml
	/// </summary>
	public partial class VisErrorList : UserControl
	{
		public VisErrorList()
		{
			InitializeComponent();
			// Subscribed to the shared error collection, so every change to it reruns ShowErrors.
			ErrorLogging.Errors.CollectionChanged += ShowErrors;
			ErrorList.MouseDoubleClick += ErrorListMouseDoubleClick;
			ErrorList.KeyDown += ErrorListKeyDown;
		}

		private void ErrorListKeyDown(Object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return)
				return;

			if (ErrorList.SelectedItem == null)
				return;

			ErrorItem item = (ErrorItem)ErrorList.SelectedItem;

			uVisStudio.VisPropertyBox.PropertyBoxManager.ShowError(item.Error);
		}

		private void ErrorListMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
			if (ErrorList.SelectedItem == null)
				return;

			ErrorItem item = (ErrorItem)ErrorList.SelectedItem;
			uVisStudio.VisPropertyBox.PropertyBoxManager.ShowError(item.Error);
		}

		public void ShowErrors(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			ErrorList.Items.Clear();
			// Distinct drops duplicate entries, as judged by Error's equality, before the list is
			// filled.
			IEnumerable errs = ErrorLogging.Errors.Distinct();

			foreach (Error error in errs)
			{
				string message = error.formName + ": " + error.templateName;
				// Compile-time errors add the property, source line and token. Other errors add
				// the property, with a bracketed index only for run-time errors whose index is
				// zero or more, e.g. "Form1: Box[2]! Text: message".
				if (error.mode == ErrorMode.CompileTime)
					message += " " + error.propertyName + ", line " + error.token.line + " " + error.token.val + ": " + error.ErrorMessage;
				else
					message += (error.mode == ErrorMode.RunTime && error.Index >= 0 ? "[" + error.Index + "]" : "") + "! " + error.propertyName + ": " + error.ErrorMessage;

				ErrorItem item = new ErrorItem(error, message, Brushes.Red);
				ErrorList.Items.Add(item);

			}

			
		}

		



    }

      public class ErrorItem
      {
          public Error Error { get; set; }
          public System.Windows.Media.Brush Color { get; set; }
          public string Message { get; set; }
          public ErrorItem(Error error, string message, System.Windows.Media.Brush color)
          {
              this.Error = error;
              this.Message = message;
              this.Color = color;

          }
      }

	public class TemplateErrorEventArgs : System.EventArgs
	{
		public readonly Error Error;
		public readonly Template Template;
		public readonly TplProperty Property;
		public readonly ControlInstance cmp;

		public TemplateErrorEventArgs(Error error, Template template, TplProperty property)
		{
			Error = error;
			Template = template;
			Property = property;
			var instances = template.RowBundle.Instances;
			// cmp stays null when the index is negative or not below the row bundle's instance
			// count.
			if (error.Index >= 0 && error.Index < template.RowBundle.Instances.Count)
			{
				cmp = instances[error.Index];
			}
		}
	}
}
