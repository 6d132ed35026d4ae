/*
 * Edits one property's name and formula. The PropertyGUI constructor fills the title, control,
 * name and formula fields from the property. OK pushes the edited name and formula back into the
 * PropertyGUI, submits it and closes the dialog.
 */
using System.Windows;
using System.Windows.Documents;

using VisTool;

namespace WinStudio.VisPropertyBox
{
  /// <summary>
  /// Interaction logic for PropertyDialog.xaml
  /// </summary>
  public partial class PropertyDialog : Window
  {
    public string PropertyName;
    public string Formula;
    public PropertyGUI PropertyGui;

    public PropertyDialog()
    {
      InitializeComponent();
      grid.Background = ColorConstants.DialogWindowBackground();
    }

    public PropertyDialog(PropertyGUI propertyGui)
      : this()
    {
      InitializeComponent();

      // PropertyName and Formula keep the values read when the dialog opened; OK reads the edited
      // text from the boxes instead.
      this.PropertyGui = propertyGui;
      Property property = propertyGui.Property;
      PropertyName = property.GetGUIName();
      Formula = property.GetFormula();
      Template template = property.Template;


      // For example, form "Main" and property "Width" give "Main: Width".
      string title = template.FormTpl.Name + ": " + property.GetGUIName();

      controlTextBox.Text = propertyGui.instanceEditor.Text;

      Title = title;
      nameTextBox.Text = PropertyName;

      var doc = new FlowDocument();
      doc.Blocks.Add(new Paragraph(new Run(Formula)));
      formulaTextBox.Document = doc;

    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
      string expression = GetFormulaText();
      // The name and formula are set on the PropertyGUI before Submit is called.
      PropertyGui.SetNameEditor(nameTextBox.Text);
      PropertyGui.SetFormulaEditor(expression);
      PropertyGui.Submit();
      Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
      Close();
    }


    // Remove trailing \r\n from formula.
    private string GetFormulaText()
    {
      string formName = new TextRange(formulaTextBox.Document.ContentStart, formulaTextBox.Document.ContentEnd).Text;

      // TrimEnd strips every trailing CR or LF character, not just one pair, so "a+b\r\n\r\n"
      // becomes "a+b".
      formName = formName.TrimEnd("\r\n".ToCharArray());
      return formName;
    }

  }
}
