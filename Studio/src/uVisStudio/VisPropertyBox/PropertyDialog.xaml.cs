/*
 * Edits one property's name and formula. The two-argument constructor copies the name, rich-text
 * formula and current value from a PropertyGridLine into text boxes, sized from a point value. OK
 * reads the formula back from the document, passes the name and formula to the same grid line,
 * commits it and closes. Cancel closes without writing anything back.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using VisTool;

namespace uVisStudio.VisPropertyBox
{
    /// <summary>
    /// Interaction logic for PropertyDialog.xaml
    /// </summary>
    public partial class PropertyDialog : Window
    {
        public string PropertyName;
        public string Formula;
        /// <summary>
        /// Only the two-argument constructor sets this, and OkClick relies on it.
        /// </summary>
        public PropertyGridLine gridLine;

        public PropertyDialog()
        {
            InitializeComponent();

            grid.Background = ColorConstants.DialogWindowBackground();
        }
        public PropertyDialog(PropertyGridLine gridLine, double points)
            : this()
        {
            // Converts points to pixels at 96 per inch, so 12 points become 16 pixels.
            double pixels = points * 96 / 72;
            InitializeComponent();
            this.gridLine = gridLine;
            StudioProperty stuProp = gridLine.Property;
            this.PropertyName = stuProp.TemplateProperty.Name;
            this.Formula = gridLine.GetRichText();
            Template template = stuProp.Template;
            this.controlTextBox.Text = gridLine.instanceValue.Text;
            this.controlTextBox.FontSize = pixels;
            this.nameLabel.FontSize = pixels;
            this.Title = template.FormTpl.Name + ": " + template.Name;
            this.nameTextBox.Text = this.PropertyName;
            this.nameTextBox.FontSize = pixels;
            SetFormula(this.Formula);
            this.formulaTextBox.FontSize = pixels;
        }
        /// <summary>
        /// Replaces the whole document with one paragraph that holds the formula as a single run.
        /// </summary>
        public void SetFormula(string formula)
        {
            FlowDocument flow = new FlowDocument();
            flow.Blocks.Add(new Paragraph(new Run(formula)));
            this.formulaTextBox.Document = flow;
        }
        private void OkClick(object sender, RoutedEventArgs e)
        {
            string formula = GetFormulaText();
            gridLine.SetNameEditor(this.nameTextBox.Text);
            gridLine.SetRichTextFormula(formula, gridLine.Property.TemplateProperty, -1);
            // Commits only after both the new name and the new formula have been set.
            gridLine.Commit(false);
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private string GetFormulaText()
        {
            string formula = new TextRange(this.formulaTextBox.Document.ContentStart, this.formulaTextBox.Document.ContentEnd).Text;
            // An empty char array makes TrimEnd strip all trailing whitespace, including the line
            // break that TextRange adds after the last paragraph.
            formula = formula.TrimEnd(new char[0]);
            return formula;
        }

    }
}
