/*
 * WPF row editor for one template property. It shows the property's display name, its formula in a
 * RichTextBox and the component's current value, and writes edits back through the shared
 * Controller. An edit is submitted on Enter, on Ctrl+S (which also saves the form template), or
 * when keyboard focus leaves both the row and its autocomplete popup with changed text. After each
 * formula submit the editor is reloaded from the property, and the parser's token errors are
 * located by offset and painted orange. The PopupName flag, set by whichever editor last received
 * a key, decides whether Submit and the suggestion list act on the name or on the formula.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VisTool;
using VisLibrary;

namespace WinStudio.VisPropertyBox
{
	public partial class PropertyGUI
	{
        /// <summary>
        /// Static and shared by every row; PropertyGotFocus sets it, so it holds whichever row most
        /// recently received focus.
        /// </summary>
        public static PropertyGUI SelectedPropertyGui;

        /// <summary>
        /// True after the name editor receives a key and false after the formula editor does;
        /// Submit and the suggestion list use it to choose their target.
        /// </summary>
        public bool PopupName = false;

	    public bool IsClosed { get; set; }
        public Property Property { get; set; }

	    private Controller controller = Controller.Instance;

        public PropertyGUI()
		{
			InitializeComponent();
            Background = ColorConstants.Normal();
            uniformGrid.Background = ColorConstants.Normal();

            formulaEditor.PreviewKeyDown += FormulaEditorKeyDown;
            nameEditor.PreviewKeyDown += FormulaEditorKeyDown;
            autoListbox.PreviewKeyDown += AutoListboxKeyDown;
            popup.LostKeyboardFocus += KeyboardFocusLost;
            GotFocus += PropertyGotFocus;
            LostKeyboardFocus += KeyboardFocusLost;
            MouseDoubleClick += PropertyMouseDoubleClick;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the editors exist and all handlers are wired
        /// before any text is loaded.
        /// </summary>
        public PropertyGUI(Property property) : this()
        {
            Property = property;
            nameEditor.Text = property.GetGUIName();
            SetFormulaEditor(property.GetFormula());
            instanceEditor.Text = property.GetVisComponentValue();
            instanceEditor.TextWrapping = TextWrapping.NoWrap;

            HighlightErrors();
        }

        /// <summary>
        /// Repeats the constructor's loading steps so an existing row can be reused for another
        /// property.
        /// </summary>
        public void UpdateData(Property property)
        {
            Property = property;
            nameEditor.Text = property.GetGUIName();
            SetFormulaEditor(property.GetFormula());
            instanceEditor.Text = property.GetVisComponentValue();
            instanceEditor.TextWrapping = TextWrapping.NoWrap;
            HighlightErrors();
        }

        /// <summary>
        /// Moves the caret to the end of each highlighted token whose error equals the given one,
        /// so if several match, the last match wins. It only sees tags built by the most recent
        /// HighlightErrors call.
        /// </summary>
        public void Select(Error error)
        {
            foreach (var tagToken in tagTokens)
            {
                if (tagToken.TokenError.error.Equals(error))
                {
                    var textRange = tagToken.TextRange;
                    formulaEditor.CaretPosition = textRange.End;
                    formulaEditor.UpdateLayout();
                    formulaEditor.Focus();
                }
            }
        }

        public void Submit()
        {
            if (PopupName) //Property Name
            {
                var name = nameEditor.Text;
                controller.ChangeTemplatePropertyName(Property, name);
            }
            else //Property Value
            {
                // The text is read before the editor is rebuilt, because SetFormulaEditor replaces
                // the whole document.
                var value = GetFormulaText();
                controller.ChangeTemplatePropertyValue(Property, value);
				// The editor is reloaded from the stored formula rather than kept as typed, so the
				// error offsets used by HighlightErrors are measured against the same text.
				SetFormulaEditor(Property.GetFormula());
				HighlightErrors();
            }
        }

        public void SetNameEditor(string name)
        {
			nameEditor.Text = name;
        }

        public void SetFormulaEditor(string formula)
        {
            // Builds a document with a single paragraph; GetFormulaText and HighlightErrors read
            // only that first paragraph.
            var flowDocument = new FlowDocument();
            var paragraph = new Paragraph();
            paragraph.Inlines.Add(formula);
            flowDocument.Blocks.Clear();
            flowDocument.Blocks.Add(paragraph);
            formulaEditor.Document = flowDocument;
        }

        #region Events

        void PropertyMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
            // Each double-click opens a new non-modal PropertyDialog for this row.
            var propertyDialog = new PropertyDialog(this);
            propertyDialog.Show();
		}

        void PropertyGotFocus(object sender, RoutedEventArgs e)
        {
            SelectedPropertyGui = this;
        }

        void KeyboardFocusLost(object sender, RoutedEventArgs e)
		{
			// Focus moving into the popup or into another child of this row is not a real exit, so
			// nothing is closed or submitted in that case.
			if (IsKeyboardFocusWithin || popup.IsKeyboardFocusWithin)
			{
				return;
			}
			
			popup.IsOpen = false;
			// Submitting only when the text differs means the controller and the highlighting do
			// not run again when focus merely passes through.
			if (Property.GetFormula() != GetFormulaText())
			{
                Submit();
			}
		}

        void FormulaEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == nameEditor)
            {
                PopupName = true;
            }
            if (sender == formulaEditor)
            {
                PopupName = false;
            }

            // Shift+Enter is tested before plain Enter, which submits. InsertLineBreak keeps the
            // text inside the same paragraph, and GetFormulaText depends on that.
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                var insertedPosition = formulaEditor.CaretPosition.InsertLineBreak();
                formulaEditor.CaretPosition = insertedPosition;
            }
            else if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control) // SAVE
            {
                var formTemplate = Property.Template.FormTpl;
                // The current edit is submitted first so that the saved file contains it.
                Submit();
                controller.SaveFile(formTemplate, false);
            }
            else if (e.Key == Key.Return)
            {
                popup.IsOpen = false;
                Submit();
	        }
            else if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
            }
            else if ((e.Key == Key.Down) && (popup.IsOpen))
            {
                autoListbox.Focus();
            }
            else
            {
                // Only the text before the caret is passed, so "a.b|c" yields "a.b". It always
                // reads the formula editor, even when the name editor received the key.
                var text = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
                ShowPopup(PopupName, text);
            }
        }

        void AutoListboxKeyDown(object sender, KeyEventArgs e)
        {
            var selectedItemIndex = autoListbox.SelectedIndex;
            // Enter copies the chosen suggestion into the editor that PopupName selects and closes
            // the popup, then falls through to return focus to that editor.
            if (e.Key == Key.Return && autoListbox.SelectedItem != null)
            {
                var item = (FormulaItem) autoListbox.SelectedItem;
                if (PopupName)
                {
                    nameEditor.Text = item.Formula;
                    nameEditor.CaretIndex = item.Formula.Length;
                }
                else
                {
                    SetFormulaEditor(item.Formula);
                    formulaEditor.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward); //fix for inserted linebreaks
                }
                popup.IsOpen = false;
            }

            if (e.Key == Key.Up)
            {
                // At index 0 the decrement gives -1, which clears the list selection.
                if (selectedItemIndex >= 0)
                {
                    autoListbox.SelectedIndex -= 1;
                }
                return;
            }
            if (e.Key == Key.Down)
            {
                // Stops at the last item.
                if (selectedItemIndex < autoListbox.Items.Count - 1)
                {
                    autoListbox.SelectedIndex += 1;
                }
                return;
            }

            // Any other key sends focus back to the active editor.
            if (PopupName)
            {
                nameEditor.Focus();
            } else
            {
                formulaEditor.Focus();
            }
        }

        #endregion

        #region AutoComplete

        /// <summary>
        /// Reads only the first paragraph; both SetFormulaEditor and Shift+Enter keep the whole
        /// formula inside it.
        /// </summary>
        private string GetFormulaText()
        {
            var firstParagraph =
                (Paragraph) formulaEditor.Document.Blocks.FirstBlock;
            var formula =
                new TextRange(firstParagraph.ContentStart, firstParagraph.ContentEnd).Text;
            return formula;
        }

        /// <param name="isPopupName">if true: Popup is related to premade TemplatePropertyName</param>
        private void ShowPopup(bool isPopupName, string curText)
	    {
	    }

        #endregion

        #region ErrorHandling

        /// <summary>
	    /// Color wrong input
	    /// </summary>
	    public void HighlightErrors()
	    {
	        var tokenErrors = Property.TemplateProperty.tokenErrors;
            var firstParagraph = (Paragraph)formulaEditor.Document.Blocks.FirstBlock;

	        // Old tags are dropped so that Select only matches errors found in this pass.
	        tagTokens.Clear();
	        foreach (var tokenError in tokenErrors)
	        {
		        
	            // Each error is placed by its token's position; when its offsets fall outside the
	            // document, FindTokenRange returns null and the error is not highlighted.
	            var textRange = FindTokenRange(firstParagraph.ContentStart, tokenError.t);
	            if (textRange != null)
	            {
	                tagTokens.Add(new TagToken(textRange, tokenError));
	            }
	        }

	        foreach (var tag in tagTokens)
	        {
	            var textRange = tag.TextRange;
	            textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Orange));
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.DarkBlue));
	        }
	        // Focusing the row also makes it SelectedPropertyGui through PropertyGotFocus.
	        UpdateLayout();
	        Focus();
	    }

        private List<TagToken> tagTokens = new List<TagToken>();

        /// <summary>
        /// Offsets are counted in TextPointer symbols from the paragraph start, and the +1 steps
        /// over the start of the text run inside it. A tag token's range extends one symbol
        /// further. Example: a token at pos 3 with value "abc" spans offsets 4 to 7, or 4 to 8 for
        /// a tag.
        /// </summary>
        private TextRange FindTokenRange(TextPointer position, Token token)
        {
            var start = position.GetPositionAtOffset(token.pos + 1);
            var end = position.GetPositionAtOffset(token.pos + 1 + token.val.Length);
            if (token.kind == Parser.tk.tag)
            {
                end = position.GetPositionAtOffset(token.pos + 2 + token.val.Length);
            }
            // GetPositionAtOffset returns null past the end of the content, so a token beyond the
            // text yields no range.
            if (start == null || end == null)
            {
                return null;
            }
            var preview = new TextRange(start, end).Text;
            return new TextRange(start, end);
        }

        #endregion

        #region IntelliSense

        private List<FormulaItem> GetSuggestions(string curText)
        {
            // The whole text before the caret is parsed first, and Parser.pi is then handed to the
            // IntelliSense lookup. Only the last word, split on space, dot or '!', is completed:
            // "Box.Wi" sends "wi".
            var mainParser = new Parser(Property.Template, new StringReader(curText), Property.TemplateProperty);
            mainParser.Formula(Property.TemplateProperty);
            var result = new List<FormulaItem>();

            List<string> tagList = new List<string>();
            // Split always returns at least one element, so indexing the last one is valid; text
            // ending in a separator gives an empty word.
            string[] helperArray = curText.Split(' ', '.', '!');
            string checkText = helperArray[helperArray.Length - 1];

            var list = VisTool.VisIntelliSense.startFormulaIntelliSense(Parser.pi, checkText.ToLower(), "", false, Property.TemplateProperty, Property.Template, curText.ToLower(), tagList);
            return convertToFormulaItem(list);
        }

        private List<FormulaItem> convertToFormulaItem(List<IntelliSenseStruct> list)
        {
            List<FormulaItem> returnList = new List<FormulaItem>();

            // Groups suggestions by state in enum order; OrderBy is stable, so items keep their
            // original order within each state.
            list = list.OrderBy(x => x.State).ToList();
            foreach (var item in list)
            {
                returnList.Add(new FormulaItem(item.Name, getColor(item.State), "<" + item.Description + ">", item.Prefix, item.ToolTipText));
            }
            return returnList;
        }

        /// <summary>
        /// Maps a suggestion's category to its colour in the list; Casts and Image share yellow,
        /// and any unlisted state is black.
        /// </summary>
        public static SolidColorBrush getColor(VisIntelliSense.IntelliSenseState curText)
        {
            switch (curText)
            {
                case VisIntelliSense.IntelliSenseState.Color:
                    return Brushes.LightBlue;
                case VisIntelliSense.IntelliSenseState.Content:
                    return Brushes.Purple;
                case VisIntelliSense.IntelliSenseState.Casts:
                    return Brushes.Yellow;
                case VisIntelliSense.IntelliSenseState.Image:
                    return Brushes.Yellow;
                case VisIntelliSense.IntelliSenseState.Error:
                    return Brushes.Red;
                case VisIntelliSense.IntelliSenseState.Fixed:
                    return Brushes.Blue;
                case VisIntelliSense.IntelliSenseState.InPer:
                    return Brushes.Violet;
                case VisIntelliSense.IntelliSenseState.Time:
                    return Brushes.Green;
                case VisIntelliSense.IntelliSenseState.Tooltip:
                    return Brushes.Brown;
                case VisIntelliSense.IntelliSenseState.Converter:
                    return Brushes.Aqua;
                case VisIntelliSense.IntelliSenseState.Functions:
                    return Brushes.Azure;
                case VisIntelliSense.IntelliSenseState.Empty:
                    return Brushes.BlueViolet;
                default:
                    return Brushes.Black;
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a highlighted range in the formula editor with the parser error that produced it, so
    /// Select can go from an error back to its text.
    /// </summary>
    public class TagToken
    {
        public TextRange TextRange;
        public TokenError TokenError;

        public TagToken(TextRange textRange, TokenError tokenError)
        {
            TextRange = textRange;
            TokenError = tokenError;
        }
    }
}
