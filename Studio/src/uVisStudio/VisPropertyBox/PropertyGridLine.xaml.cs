/*
 * One row of the property grid: it shows a property's name, its read-only instance value and its
 * formula in a rich text box, colours parse errors, and offers a suggestion popup while typing.
 * Key and focus handlers read the text before and after the caret, then commit, open a dialog or
 * call ShowPopup. ShowPopup calls BuildSuggestions, which parses the text before the caret and
 * fills the static categories and the list box. insertSuggestion then rebuilds the formula from
 * that parse's token chain. The static pi, la and categories are shared by every row and hold only
 * the latest parse, so an insertion uses the state of the last BuildSuggestions call.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using VisTool;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Input;
using System.IO;
using VisLibrary;
using TplProperty = VisTool.TemplateProperty;
using TokenError = VisLibrary.Error;
using System.ComponentModel;

namespace uVisStudio.VisPropertyBox
{
    /// <summary>
    /// Interaction logic for PropertyGridLine.xaml
    /// </summary>
    public partial class PropertyGridLine : UserControl
    {
        /// <summary>
        /// Path info from the latest parse in BuildSuggestions; insertSuggestion and insertItems
        /// read its dot and ident tokens, and insertSuggestion may overwrite the dot token's value.
        /// </summary>
        private static PathInfo pi;
        private static Token la;   // the text's last token; it holds the word cut off at the caret
        /// <summary>
        /// Index 0, "Operator", is shown as one non-insertable syntax line; the other categories
        /// show one row per item. insertItems appends a lowercased category for any unknown name,
        /// and because the list is static such added categories stay for every later call; only
        /// their nameItems are cleared.
        /// </summary>
        static public List<PopupCategory> categories = new List<PopupCategory>(20){
          new PopupCategory("Operator"),new PopupCategory("Keyword") ,   new PopupCategory("Prefix"),
          new PopupCategory("Field"),new PopupCategory("Relation"),new PopupCategory("Aggregate"),
          new PopupCategory("SQLkeyword"),new PopupCategory("Common"), new PopupCategory("Special"),
          new PopupCategory("Designer"),   new PopupCategory("Template"),  new PopupCategory("Form"),
          new PopupCategory("Table"),new PopupCategory("Enum"),new PopupCategory("System")};

        /// <summary>
        /// A named bucket of popup items; BuildSuggestions sorts each bucket by position, then
        /// name, before listing it.
        /// </summary>
        public class PopupCategory
        {
            public string name;
            public List<NameItem> nameItems = new List<NameItem>(40);
            public PopupCategory(String name)
            {
                this.name = name;
            }
        }

        /// <summary>
        /// Recomputed on every key release, on text changes while the popup is open, and in
        /// ShowPopup, so it always matches the caret at the last of those events.
        /// </summary>
        public string formulaBeforeCursor;
        /// <summary>
        /// First token of the chain parsed from the text before the cut word; insertSuggestion
        /// turns it back into text with GetFormulaFromTokens.
        /// </summary>
        public Token startChainBeforeCursor;
        public string formulaAfterCursor;
        /// <summary>
        /// Suggestions keyed by name; BuildSuggestions keeps the lists whose key matches
        /// VisIntelliSense.match.
        /// </summary>
        private Dictionary<string, List<Suggestion>> possibleEntities;
        public PropertyBoxTemplate PropertyBox;
        public StudioProperty Property;
        private PropertyDialog propertyDialog;
        /// <summary>
        /// Set when focus is about to move into the suggestion list (Down key or mouse press) so
        /// formulaEditor_LostKeyboardFocus keeps the popup open and skips the commit;
        /// autoListbox_GotFocus clears it again.
        /// </summary>
        private bool popUpGettingFocus = false;
        /// <summary>
        /// The parameterless constructor runs first and wires the handlers; UpdateData then binds
        /// the property, which the handlers need before they can run.
        /// </summary>
        public PropertyGridLine(PropertyBoxTemplate propertyBox, StudioProperty property) : this()
        {
            PropertyBox = propertyBox;
            UpdateData(property);
        }

        Controller controller = Controller.Instance;
        public List<TagToken> tagTokens = new List<TagToken>();

        public PropertyGridLine()
        {
            InitializeComponent(); Background = ColorConstants.Normal();
            uniformGrid.Background = ColorConstants.Normal();
            formulaEditor.TextChanged += new TextChangedEventHandler(formulaEditor_TextChanged);
            formulaEditor.KeyUp += new KeyEventHandler(formulaEditor_KeyUp);
            formulaEditor.PreviewKeyDown += new KeyEventHandler(formulaEditor_PreviewKeyDown);
            formulaEditor.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(formulaEditor_GotKeyboardFocus);
            formulaEditor.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(formulaEditor_LostKeyboardFocus);
            autoListbox.KeyUp += new KeyEventHandler(autoListbox_KeyUp);
            autoListbox.GotFocus += new RoutedEventHandler(autoListbox_GotFocus);
            autoListbox.LostFocus += new RoutedEventHandler(autoListbox_LostFocus);
            autoListbox.PreviewMouseDown += new MouseButtonEventHandler(autoListbox_PreviewMouseDown);
            autoListbox.MouseUp += new MouseButtonEventHandler(autoListbox_MouseUp);
            GotFocus += new RoutedEventHandler(PropertyGotFocus);
            nameEditor.KeyUp += new KeyEventHandler(nameEditor_KeyUp);
            nameEditor.LostFocus += new RoutedEventHandler(nameEditor_LostFocus);
            MouseDoubleClick += new MouseButtonEventHandler(PropertyMouseDoubleClick);
        }
        /// <summary>
        /// A mouse press reaches the list before it takes focus, so the flag must be set here or
        /// the editor's focus loss would close the popup under the click.
        /// </summary>
        private void autoListbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!autoListbox.IsFocused) popUpGettingFocus = true;
        }
        private void autoListbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // insertSuggestion does not use its key argument, so the value passed here has no
            // effect.
            insertSuggestion(sender, Key.A);
        }
        /// <summary>
        /// Binds this row to a property. Name and Type rows get fixed labels; other rows take the
        /// template property's name. Read-only properties show their default formula and lock both
        /// editors; others show the stored formula and colour its errors.
        /// </summary>
        public void UpdateData(StudioProperty property)
        {
            Property = property;
            PropSpec attr = Property.attr;
            nameEditor.ToolTip = attr.LongHelp ?? attr.ShortHelp;
            nameEditor.Text = Property is NameProperty ? "Name" : (Property is TypeProperty ? "Type" : property.TemplateProperty.Name);
            instanceValue.Text = property.GetVisComponentValue(); instanceValue.ToolTip = instanceValue.Text;
            instanceValue.TextWrapping = TextWrapping.NoWrap;
            instanceValue.IsReadOnly = true;
            Template tpl = Property.Template;
            if (attr.ReadOnly)
            {
                // cursorPos -1 makes SetRichTextFormula keep the caret offset of the current
                // document.
                SetRichTextFormula(attr.DefaultFormula, Property.TemplateProperty, -1);
                formulaEditor.IsReadOnly = true; nameEditor.IsReadOnly = true;
                formulaEditor.ToolTip = "The property is read-only. You cannot type a formula.";
            }
            else
            {
                string oldFormula = property.GetFormula();
                SetRichTextFormula(oldFormula, property.TemplateProperty, -1);
                HighlightErrors();
                formulaEditor.IsReadOnly = false; nameEditor.IsReadOnly = false;
                formulaEditor.ToolTip = "Ctrl+J:\tShow suggestions\nTab:\tInsert suggestion\nEnter:\tInsert plus close\nF2, F3:\tEdit in dialog box";
            }
        }
        /// <summary>
        /// When several tags carry an equal error, the caret ends at the last one's range.
        /// </summary>
        public void Select(Error error)
        {
            foreach (TagToken tt in tagTokens)
            {
                if (tt.TokenError.Equals(error))
                {
                    TextRange range = tt.TextRange;
                    formulaEditor.CaretPosition = range.End;
                    formulaEditor.UpdateLayout(); formulaEditor.Focus();
                }
            }
        }

        /// <summary>
        /// Writes the edited text back. A Type row trims the text and, if it differs, asks the
        /// controller to change the template type, then shows the template's own type name. Other
        /// rows treat both-blank as unchanged, e.g. a null stored formula and an empty editor.
        /// </summary>
        public void Commit(bool refresh)
        {
            if (Property.attr.ReadOnly) return;
            string newRichText = GetRichText();
            Template tpl = Property.Template;
            TplProperty tplProp = Property.TemplateProperty;
            if (Property is TypeProperty)
            {
                newRichText = newRichText.Trim();
                if (Property.TemplateProperty.Formula == newRichText) return;
                  
                controller.ChangeTemplateType(Property.Template, Property.GetGUIType(), newRichText);
                // After the type change the stored formula is the template's type name, not the
                // typed text.
                tplProp.Formula = tpl.Info.Name;
            }
            else
            {
                if (Property.TemplateProperty.Formula == newRichText ||
                    String.IsNullOrWhiteSpace(tplProp.Formula) && String.IsNullOrWhiteSpace(newRichText))
                {
                    if (refresh) UndoManager.Refresh(Property.Template);
                }
                else
                {
                    // When the controller returns true the method ends here; otherwise the editor
                    // falls back to the stored formula.
                    if (controller.ChangePropertyFormula(Property.TemplateProperty, Property.TemplateProperty.Formula, newRichText))
                    {
                        return;
                    }
                    // cursorPos 0 puts the caret at the start of the reset text.
                    SetRichTextFormula(tplProp.Formula, tplProp, 0);
                    if (refresh) UndoManager.Refresh(Property.Template);
                }
            }
        }

        public void SetNameEditor(string name)
        {
            nameEditor.Text = name;
        }
        /// <summary>
        /// Trimming the end drops the padding spaces SetRichTextFormula may add and the trailing
        /// line break of the document, so they do not count as a change in Commit.
        /// </summary>
        public string GetRichText()
        {
            string richText = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.Document.ContentEnd).Text;
            return richText.TrimEnd();
        }

        /// <summary>
        /// Replaces the document with one paragraph holding the formula as a single run. A null
        /// formula becomes two spaces, and when any token error sits on the end-of-text token whose
        /// trimmed leading space is shorter than two characters, the text is made to end in exactly
        /// two spaces.
        /// </summary>
        public void SetRichTextFormula(string formula, TplProperty tplProp, int cursorPos)
        {
            if (formula == null) formula = "  ";
            foreach (TokenError ter in tplProp.tokenErrors)
            {
                if (ter.token.EOF && ter.token.space.TrimEnd().Length < 2) formula = formula.TrimEnd() + "  ";
            }
            if (cursorPos < 0 && formulaEditor.Document != null)
            {
                TextPointer tp = formulaEditor.CaretPosition; 
                // Offsets count element symbols: with one run, a caret after 3 characters is at
                // offset 5 from document start (paragraph and run openings), giving cursorPos 4,
                // which from the paragraph's content start is again the run opening plus 3
                // characters.
                cursorPos = tp.DocumentStart.GetOffsetToPosition(tp) - 1;
            }
            FlowDocument fd = new FlowDocument();
            Paragraph pg = new Paragraph(); pg.Inlines.Add(formula);
            fd.Blocks.Clear(); fd.Blocks.Add(pg);
            formulaEditor.Document = fd; 
            Paragraph pg2 = (Paragraph)formulaEditor.Document.Blocks.FirstBlock;
            TextPointer doc = pg2.ContentStart;
            // An offset past the end yields null, and the caret then goes to the document end.
            TextPointer p = doc.GetPositionAtOffset(cursorPos);
            if (p != null) formulaEditor.CaretPosition = doc.GetPositionAtOffset(cursorPos);
            else formulaEditor.CaretPosition = formulaEditor.Document.ContentEnd;
        }

        private void PropertyMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Focus moves inside an open popup leave the selection alone. Without Ctrl, every selected
        /// row's name is reset to white and this row becomes the only selection; with Ctrl it is
        /// added once.
        /// </summary>
        private void PropertyGotFocus(object sender, RoutedEventArgs e)
        {
            if (popup.IsOpen) return;
            PropertyBox.SelectedProperty = this;
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                if (PropertyBox.listSelectedProperties.Count > 0)
                    foreach (PropertyGridLine pgl in PropertyBox.listSelectedProperties) pgl.nameEditor.Background = Brushes.White;
                PropertyBox.listSelectedProperties.Clear();
                nameEditor.Background = Brushes.LightBlue;
                PropertyBox.listSelectedProperties.Add(this);
            }
            else
            {
                nameEditor.Background = Brushes.LightBlue;
                if(!PropertyBox.listSelectedProperties.Contains(this))PropertyBox.listSelectedProperties.Add(this);
            }
            UpdateLayout();
        }

        /// <summary>
        /// Return and a later focus loss both call CommitName, so a rename may be sent twice.
        /// </summary>
        private void nameEditor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitName(Property.TemplateProperty, nameEditor.Text);
            }
        }

        private void nameEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitName(Property.TemplateProperty, nameEditor.Text);
        }

        /// <summary>
        /// A template property with a null name is never renamed; when the controller refuses the
        /// new name, the box shows the stored name again.
        /// </summary>
        private void CommitName(TplProperty tplProp, string newName)
        {
            Template tpl = tplProp.tpl;
            if (tplProp.Name == null) return;
            if (!controller.ChangeTemplatePropertyName(tplProp, newName)) nameEditor.Text = tplProp.Name;
        }

        private void formulaEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (popup.IsOpen) return;
            StudioBase.formulaEditorFocus = true;
        }
        /// <summary>
        /// Focus going into the suggestion list keeps the popup; any other focus loss closes it and
        /// commits without an undo refresh.
        /// </summary>
        private void formulaEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (popUpGettingFocus) return;
            popup.IsOpen = false;
            Commit(false);
            StudioBase.formulaEditorFocus = false;
        }

        /// <summary>
        /// While the popup is open, each edit refreshes the suggestions; the two texts are also
        /// recomputed inside ShowPopup.
        /// </summary>
        private void formulaEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!popup.IsOpen) return;
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            ShowPopup(formulaBeforeCursor);
        }

        /// <summary>
        /// Runs before the rich text box handles the key. Down moves focus into the list; Tab and
        /// Enter insert the selected item and are marked handled so no tab or line break is typed.
        /// Enter closes the popup after insertSuggestion has reopened it.
        /// </summary>
        private void formulaEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && popup.IsOpen)
            {
                popUpGettingFocus = true;
                autoListbox.Focus();
            }
            else if (popup.IsOpen && (e.Key == Key.Tab))
            {
                insertSuggestion(sender, e.Key);
                e.Handled = true;
            }
            else if (popup.IsOpen && (e.Key == Key.Enter))
            {
                insertSuggestion(sender, Key.Tab); popup.IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs after the key has edited the text. Ctrl+Z and Ctrl+Y commit the current text
        /// without a refresh; Ctrl+S commits with a refresh and saves the form. KeyUp still arrives
        /// after PreviewKeyDown handled Enter, so Enter both inserts a suggestion and commits.
        /// </summary>
        private void formulaEditor_KeyUp(object sender, KeyEventArgs e)
        {
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // Shift+Enter also reaches the plain Enter test only if this branch is skipped,
                // which the order of the tests prevents.
                TextPointer newlineInsert = formulaEditor.CaretPosition.InsertLineBreak();
                formulaEditor.CaretPosition = newlineInsert;
            } else if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control) {
                Commit(false);
            } else if (e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control) {
                Commit(false);
            } else if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control) {
                FormTemplate ft = Property.Template.FormTpl;
                popup.IsOpen = false;
                Commit(true); controller.SaveFile(ft, false);
            } else if (popup.IsOpen && (e.Key == Key.Left || e.Key == Key.Right))
                ShowPopup(formulaBeforeCursor);
            else if (e.Key == Key.Enter) Commit(true);
            else if (e.Key == Key.Escape) {popup.IsOpen = false; return; }
            else if (!popup.IsOpen && e.Key == Key.J && Keyboard.Modifiers == ModifierKeys.Control) {
                ShowPopup(formulaBeforeCursor);
            }
            else if (e.Key == Key.F2)
            {
                // Any open dialog is closed first, so a row has at most one dialog from these
                // keys; F2 and F3 differ only in the number passed.
                if (propertyDialog != null) propertyDialog.Close();
                propertyDialog = new PropertyDialog(this, 8.5); propertyDialog.Show();
            }
            else if (e.Key == Key.F3)
            {
                if (propertyDialog != null) propertyDialog.Close();
                propertyDialog = new PropertyDialog(this, 18);  propertyDialog.Show();
            }
        }

        private void autoListbox_GotFocus(object sender, RoutedEventArgs e)
        {
              popUpGettingFocus = false;
        }

        private void autoListbox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enter or Tab on a non-insertable item (the syntax line, a message or no selection)
        /// leaves focus in the list. Otherwise Enter, Tab and Escape send focus back to the editor,
        /// and Enter also closes the popup.
        /// </summary>
        private void autoListbox_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (!insertSuggestion(sender, e.Key)) return;
            }

            if (e.Key == Key.Enter || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                formulaEditor.Focus();
                if (e.Key == Key.Enter) popup.IsOpen = false;
                return;
            }

        }
        /// <summary>
        /// Inserts the selected item at the caret and returns false when nothing can be inserted. A
        /// Type row replaces the whole formula with the item name. Otherwise it rebuilds the text
        /// before the caret from the last parse's token chain, drops the cut word (and a trailing
        /// dot), appends the dot operator, leading space and name, then the text after the caret
        /// without the rest of the word there.
        /// </summary>
        private bool insertSuggestion(object sender, Key e)
        {
            int startLength = 0;
            int endMove = 0;
            string newBeforeCursor = "";
            string leadingSpace = "";
            string middle = "";
            NameItem nameItem = (NameItem)autoListbox.SelectedItem;
            if (nameItem != null)
            {
                // Items built with insertPossible false, such as "No suggestion", are shown but
                // cannot be inserted.
                if (!nameItem.insertPossible) return false;
                if (Property is TypeProperty)
                {
                    newBeforeCursor = nameItem.Name;
                    SetRichTextFormula(newBeforeCursor, Property.TemplateProperty, -1);
                }
                else
                {
                    string dotOperator = nameItem.dotOperator;
                    if (dotOperator == null) dotOperator = "";
                    // la, pi and startChainBeforeCursor come from the last BuildSuggestions call,
                    // so they describe the text the popup was built for.
                    leadingSpace = la.space;
                    // cut last word if not complete
                    if (pi.dot != null)
                    {
                        // The dot's length is always removed; if it was the last token the dot
                        // operator is re-added through middle, otherwise the dot token's value is
                        // replaced before the chain is rebuilt.
                        startLength += pi.dot.val.Length;
                        if (pi.dot.next.EOF) middle = dotOperator;
                        else pi.dot.val = dotOperator;
                    }
                    middle += leadingSpace + (nameItem.PrefixNeeded ? nameItem.Prefix + nameItem.Name : nameItem.Name);
                    // The cut word and its leading space are removed; leadingSpace re-adds that
                    // space before the name.
                    if (la.cutToken) startLength += la.val.Length + la.space.Length;
                    newBeforeCursor = GetFormulaFromTokens(startChainBeforeCursor);

                    // Trace: rebuilt "x + Na" (6), la.space " ", la.val "Na", no dot; startLength
                    // 3, middle " Name", text "x + Name", newCursorPos 6-3+5+1 = 9, which is 8
                    // characters plus the run's opening symbol.
                    int newCursorPos = newBeforeCursor.Length;
                    if (startLength > 0) newBeforeCursor = newBeforeCursor.Remove(newBeforeCursor.Length - startLength); 
                    newBeforeCursor += middle; newCursorPos = newCursorPos - startLength + middle.Length + 1;
                    // Continuing the trace with after-text "me)": the loop skips "me", so ")" is
                    // appended, giving "x + Name)".
                    if(formulaAfterCursor.Length>0 && Char.IsLetter(formulaAfterCursor[0])) endMove = 1;
                    // extra cut before cound to prevent double matching
                    char c;
                    while (endMove < formulaAfterCursor.Length && (Char.IsLetterOrDigit(c = formulaAfterCursor[endMove]) || c == '_')) endMove++;
                    newBeforeCursor += formulaAfterCursor.Substring(endMove, formulaAfterCursor.Length - endMove).TrimEnd();

                    popup.IsOpen = false;
                    // CANNOT BE OUTSIDE RICHFORMULA, IT IS OUTSIDE USERCONTROL
                    SetRichTextFormula(newBeforeCursor, Property.TemplateProperty, newCursorPos);
                    // ShowPopup reopens the popup for the new text, so suggestions continue after
                    // the insertion.
                    ShowPopup(newBeforeCursor);
                    formulaEditor.Focus();
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        /// The text of a token chain, up to and with its end-of-text token.
        /// </summary>
        static string GetFormulaFromTokens(Token t)
        {
            string text = "";
            // Each token adds its leading space and value; the loop stops after the end-of-text
            // token, and a null start gives an empty string.
            for (; t != null; t = t.EOF ? null : t.next) text += t.space + t.val;
            return text;
        }

        /// <summary>
        /// The argument is not read; both texts are taken again from the caret. Name rows never
        /// open the popup. StaysOpen false lets a click outside close it, and the first item is
        /// preselected.
        /// </summary>
        private void ShowPopup(string curText)
        {
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            if (Property is NameProperty) return;
            popup.IsOpen = true;
            popup.StaysOpen = false;

            popup.Width = nameEditor.ActualWidth + formulaEditor.ActualWidth; popup.Height = autoListbox.Height;
            autoListbox.Items.Clear();
            BuildSuggestions();
            autoListbox.SelectedIndex = 0;  
        }

        /// <summary>
        /// Rebuilds tagTokens from the property's token errors, skipping errors whose range lies
        /// outside the document, and colours each range. It reads the first paragraph, so it must
        /// follow SetRichTextFormula.
        /// </summary>
        public void HighlightErrors()
        {
            if (Property.TemplateProperty == null) return;
            List<TokenError> TokenErrors = Property.TemplateProperty.tokenErrors;
            Paragraph pg = (Paragraph)formulaEditor.Document.Blocks.FirstBlock; tagTokens.Clear();
            foreach (TokenError te in TokenErrors)
            {
                TextRange tokenRange = FindTokenRange(pg.ContentStart, te.token);
                if (tokenRange == null) continue;
                tagTokens.Add(new TagToken(tokenRange, te));
            }
            foreach (TagToken tt in tagTokens)
            {
                TextRange range = tt.TextRange;
                range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Orange));
                range.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.DarkBlue));
            }
            UpdateLayout();
        }

        /// <summary>
        /// Offsets count from the paragraph's content start, where 1 covers the run's opening
        /// symbol. Example: a non-string token at pos 5 with value "ab" maps to offsets 6 to 8. A
        /// string token marks one character, at pos minus its space length plus 2.
        /// </summary>
        private TextRange FindTokenRange(TextPointer position, Token token)
        {
            TextPointer start, end;
            if (token.kind == Parser.tk.String)
            {
                start = position.GetPositionAtOffset(token.pos - token.space.Length + 2);
                end = position.GetPositionAtOffset(token.pos - token.space.Length + 3);
            }
            else
            {
                start = position.GetPositionAtOffset(token.pos+1);
                end = position.GetPositionAtOffset(token.pos + 1 + token.val.Length);
            }
            // Either offset past the end gives null, and HighlightErrors then skips that error.
            if (start == null || end == null) return null;
            string curr = new TextRange(start, end).Text;
            return new TextRange(start, end);
        }

        private void BuildSuggestions()
        {
            if (Property is TypeProperty)
            {
                // A form's type cannot be changed, so its row gets a single non-insertable
                // message.
                if (Property.Template is FormTemplate)
                {
                    autoListbox.Items.Add(new NameItem(null, null, null, false, "You canot change the type of a form", false, "", "", 0));
                }
                else
                {
                    List<NameItem> classItems = new List<NameItem>();
                    // Every type template becomes an item, with its icon only when the icon file
                    // exists, and the list is sorted by name.
                    foreach (TypeTemplate ca in TemplateAssemblyManager.TypeTemplates)
                    {
                        String path = VisEngine.CurrentDirectory + "\\Icons\\" + ca.IconPath;
                        ImageSource image = null;
                        if (File.Exists(path))
                        {
                            System.Drawing.Bitmap bit = new System.Drawing.Bitmap(path);
                            image = bit.GetImage();
                        }
                        classItems.Add(new NameItem(image, null, null, false, ca.Name, true, ca.Type, ca.Group, 0));
                    }
                    classItems.Sort(delegate(NameItem s1, NameItem s2)
                    {
                        return s1.Name.CompareTo(s2.Name);
                    });
                    foreach (NameItem s in classItems) autoListbox.Items.Add(s);
                }
            }
            else
            {
                // Parsing the text before the caret sets errors and the chain on the property. The
                // old formula and the form's dirty flag are set again afterwards, so the stored
                // state is not changed by the parse. The word being typed at the caret is cut off
                // before the parse and put back as the end-of-text token, the cut token.
                ErrorLogging.ClearAllErrors(Property.Template.FormTpl.Name);
                string oldFormula = Property.TemplateProperty.Formula;
                bool wasDirty = Property.Template.FormTpl.IsDirty;
                // The cut word is a letter followed by letters, digits or underscores at the end,
                // e.g. "a.cust_1" gives cut "cust_1" and beforeCut "a."; "x + 3" gives an empty
                // cut.
                string cut = System.Text.RegularExpressions.Regex.Match(formulaBeforeCursor, @"\p{L}[\p{L}\d_]*$").Value;
                string beforeCut = formulaBeforeCursor.Substring(0, formulaBeforeCursor.Length - cut.Length);
                // A null result ends here with the list box left empty, since ShowPopup cleared it
                // first.
                if (VisEngine.SetTemplateFormula(Property.Template, Property.TemplateProperty.Name, beforeCut) == null)
                    return;
                // A property without formula is not the one set above, so its chain of an earlier
                // parse is dropped here.
                Property.TemplateProperty.startChain = null;
                Parser ppr = new Parser(Property.Template, new StringReader(beforeCut), Property.TemplateProperty);
                TplProperty tplProp = Property.TemplateProperty;
                Error parsererr = null;
                try
                {
                    // A LoggedException is swallowed; the error is read from the log below.
                    ppr.Formula(tplProp);
                }
                catch (LoggedException) { }
                pi = Parser.pi;
                parsererr = ErrorLogging.GetError(Property.Template.FormTpl.Name, Property.Template.Name, tplProp.Name);
                // An error where the text ends only says that the formula is not finished.
                if (parsererr != null && !parsererr.token.EOF) { pi.state = PathState.stop; } // set the last state
                startChainBeforeCursor = Property.TemplateProperty.startChain;
                // Peeks until the end-of-text token, which then takes the cut word and marks
                // whether a word was cut.
                for (la = ppr.la; !la.EOF; la = ppr.Peek()) ;
                la.val = cut; la.cutToken = cut != "";
                // With no cut word the match is empty, so every key passes StartsWith below.
                VisIntelliSense.match = (la.cutToken ? la.val : "").ToLower();
                possibleEntities = VisIntelliSense.GetSuggestions(pi, Property.Template, Property.TemplateProperty, formulaBeforeCursor);
                VisEngine.SetTemplateFormula(Property.Template, Property.TemplateProperty.Name, oldFormula);
                Property.Template.FormTpl.IsDirty = wasDirty;
                foreach (PopupCategory pc in categories) pc.nameItems.Clear(); // clear old suggestion list
                bool anyPrefixMatch = false;
                // Prefix matches win; the substring pass runs only when no key starts with the
                // match.
                foreach (KeyValuePair<string, List<Suggestion>> entry in possibleEntities)
                {
                    if (entry.Key.StartsWith(VisIntelliSense.match)) {anyPrefixMatch = true; insertItems(entry.Value);}
                }
                if (!anyPrefixMatch) // has match any where in the string
                    foreach (KeyValuePair<string, List<Suggestion>> entry in possibleEntities)
                    {
                        if (entry.Key.Contains(VisIntelliSense.match)) insertItems(entry.Value);
                    }
                int count = 0;
                // Operator items collapse into one non-insertable row, names joined by two spaces,
                // e.g. "+  -"; it counts as one row.
                PopupCategory syntax = categories[0];
                if (syntax.nameItems.Count != 0)
                {
                    count++;
                    syntax.nameItems.Sort(delegate(NameItem s1, NameItem s2)
                    {
                        return s1.pos.CompareTo(s2.pos)==0 ? s1.Name.CompareTo(s2.Name) : s1.pos.CompareTo(s2.pos);
                    });
                    string showSyntax = syntax.nameItems[0].Name;
                    for (int i = 1; i < syntax.nameItems.Count; i++) showSyntax += "  " + syntax.nameItems[i].Name;
                    autoListbox.Items.Add(new NameItem(null, null, null, false, showSyntax, false, null, null, 0));
                }
                for (int i = 1; i < categories.Count; i++)
                {
                    PopupCategory category = categories[i];
                    category.nameItems.Sort(delegate(NameItem s1, NameItem s2)
                    {
                        return s1.pos.CompareTo(s2.pos) == 0 ? s1.Name.CompareTo(s2.Name) : s1.pos.CompareTo(s2.pos);
                    });
                    foreach (NameItem nm in category.nameItems)
                    {
                        count++; autoListbox.Items.Add(nm);
                    }
                }
                // count is the number of rows added; with none the list shows one non-insertable
                // "No suggestion" row.
                if (count == 0)
                {
                    NameItem nm = new NameItem(null, null, null, false, "No suggestion", false, "", "", 0);
                    autoListbox.Items.Add(nm);
                }
            }
        }
        /// <summary>
        /// Adds one key's suggestions. unambiguous turns false when entries differ in prefix or dot
        /// operator; tablePrefixesDiffer turns true when two non-null table prefixes differ, e.g.
        /// two tables offering the same field name.
        /// </summary>
        private void insertItems(List<Suggestion> list)
        {
            bool unambiguous = true;
            bool tablePrefixesDiffer = false;
            if (list.Count > 1)
            {
                for (int i = 1; i < list.Count; i++) if (list[i].prefix != list[0].prefix || list[i].dotOperator != list[0].dotOperator)
                    {
                        unambiguous = false;break;
                    }
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].tblPrefix == null) continue;
                    for (int j = i + 1; j < list.Count; j++) 
                        if (list[j].tblPrefix!= null && list[j].tblPrefix != list[i].tblPrefix) tablePrefixesDiffer = true;
                    if (tablePrefixesDiffer) break;
                }
            }
            foreach (Suggestion s in list)
            {
                // 0. Set up suggestion categories for popup
                int i = categories.FindIndex(c => c.name.ToLower() == s.category.ToLower());
                if (i < 0)
                {
                    i = categories.Count;
                    categories.Add(new PopupCategory(s.category.ToLower()));
                }
                string newPrefix = "";
                string newInsert = "";
                // With differing table prefixes the inserted text carries the table prefix, dot
                // operator and name, and the shown prefix gets a trailing dot.
                if (s.tblPrefix != null && tablePrefixesDiffer)
                {
                    newPrefix = s.prefix + "."; newInsert = s.tblPrefix + s.dotOperator + s.name;
                }
                else
                {
                    newPrefix = s.prefix;
                    // The dot operator goes into the inserted text only when the parse ended on a
                    // complete identifier with no dot; otherwise it joins the shown prefix.
                    if (pi.ident!=null && !pi.ident.cutToken && pi.dot==null) newInsert = s.dotOperator;
                    else newPrefix += s.dotOperator;
                    newInsert += s.name;
                }
                // A long explanation starting with "(" gets the inserted text in front, e.g. "Sum"
                // and "(x)" give "Sum(x)".
                string longHelp = s.longExplanation != null && s.longExplanation.StartsWith("(") ? newInsert : "";
                NameItem nm = new NameItem(null, s.dotOperator, newPrefix, !unambiguous, newInsert, true, longHelp + s.longExplanation, s.shortExplanation, s.position);
                categories[i].nameItems.Add(nm);
            }
        }
    }
}
