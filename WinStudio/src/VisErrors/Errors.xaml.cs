/*
 * Shows the application's logged errors in a list and lets the user jump to the property an error
 * belongs to. The list control subscribes to ErrorLogging.Errors and rebuilds its items on every
 * change. Each error is wrapped in an ErrorItem that carries the display text and a red brush.
 * Double-click or Return on a selected item goes through SelectErrorItem, which raises the static
 * TemplateErrorEvent with a TemplateErrorEventArgs. That args object also looks up a component
 * instance for the template.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VisLibrary;
using VisTool;
using WinStudio;

namespace WinStudio.VisErrors
{
    public class TemplateErrorEventArgs : EventArgs
    {
        public readonly Error Error;
        public readonly Template Template;
        public readonly TemplateProperty Property;
        public readonly VisComponent Instance;

        public TemplateErrorEventArgs(Error error, Template template, TemplateProperty property)
        {
            Error = error;
            Template = template;
            Property = property;

            // Instance stays null unless the template has at least one bundle and the first bundle
            // has at least one instance; only the first instance of the first bundle is taken.
            if (template.bundles.Count > 0)
            {
                Bundle bundle = template.bundles[0];
                if (bundle != null && bundle.Instances.Count > 0)
                {
                    Instance = bundle.Instances[0];
                }
            }
        }
    }

    public partial class VisErrorList : UserControl
    {
        public static event EventHandler<TemplateErrorEventArgs> TemplateErrorEvent;

        public VisErrorList()
        {
            InitializeComponent();
            // Any add, remove or reset on the shared error collection triggers a full rebuild of
            // this list.
            ErrorLogging.Errors.CollectionChanged += ShowErrors;
            ErrorList.MouseDoubleClick += ErrorListMouseDoubleClick;
            ErrorList.KeyDown += ErrorListKeyDown; 
        }

        private void ErrorListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            if (ErrorList.SelectedItem == null) return;
            ErrorItem item = (ErrorItem)ErrorList.SelectedItem;
            SelectErrorItem(item.Error);
        }

        // show error info in properties editor
        private void ErrorListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ErrorList.SelectedItem == null) return;
            ErrorItem item = (ErrorItem)ErrorList.SelectedItem;
            SelectErrorItem(item.Error);
        }

        // collect and show all errors of loaded app
        public void ShowErrors(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The list is rebuilt from scratch, so the event arguments are not used; Distinct
            // drops repeated errors according to Error's own equality.
            ErrorList.Items.Clear();

            var errors = ErrorLogging.Errors.Distinct();

            foreach (var error in errors)
            {
                string preMessage = "";
                preMessage += error.formName + (error.templateName == null ? "" : ", ");
                preMessage += error.templateName + (error.propertyName == null ? "" : ", ");
                preMessage += error.propertyName;

                if ( error.token != null)
                {
                    preMessage += " pos(" + error.token.line + ", " + error.token.col + "): ";
                }

                preMessage += error.ErrorMessage;
                var item = new ErrorItem( error, preMessage, Brushes.Red);                
                ErrorList.Items.Add(item);
            }
        }

        // set the properties view to the error property
        private void SelectErrorItem(Error error)
        {
            // Errors without a template property raise nothing, so activating them in the list has
            // no effect.
            if (error.tplProp != null)
            {
                TemplateErrorEvent( this, new TemplateErrorEventArgs(error, error.tpl, error.tplProp) );
            }
        }
    }

    public class ErrorItem
    {
        public Error    Error { get; set; }
        public Brush    Color { get; set; }
        public string   Message { get; set; }

        public ErrorItem(Error error, string message, Brush color)
        {
            Error   = error;
            Message = message;
            Color   = color;        
        }
    }
}
