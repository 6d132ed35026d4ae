/*
 * Each PropertyGridLine is one row of a property box: it shows a property's name, its current
 * value and an editable formula in a rich text box, with parse errors highlighted. Key and focus
 * events on the formula editor drive committing (Enter, Ctrl+S, focus loss), a suggestions popup
 * (Ctrl+J, Tab, Down) and a dialog (F2). BuildSuggestions fills the popup: it stores the text
 * before the caret as the property's formula, parses it, asks VisIntelliSense for candidates and
 * then restores the old formula. insertItems sorts the candidates into the static categories.
 * insertSuggestion splices the chosen name into the text, using the parser's token chain and the
 * shared parse state pi that BuildSuggestions must have set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VisTool;
using System.IO;

namespace WinStudio.VisPropertyBox
{
    public partial class PropertyGridLine : UserControl
    {
        /// <summary>
        /// Candidates from the last BuildSuggestions run, keyed by concept name; each key is
        /// matched against the identifier being typed.
        /// </summary>
        private Dictionary<string, List<Suggestion>> possibleEntities;
        public PropertyBoxTemplate PropertyBox;
        public StudioProperty Property;
        private PropertyDialog propertyDialog;

        public PropertyGridLine(PropertyBoxTemplate propertyBox, StudioProperty property)
            : this()
        {
            PropertyBox = propertyBox;
            UpdateData(property);
        }

        private bool popUpWhenFocus = VisEngine.intellisensePopUpInitially;
        private Controller controller = Controller.Instance;
        /// <summary>
        /// Set when focus is about to move from the formula editor into the suggestion list (Down
        /// key or a mouse press), so the editor's lost-focus handler keeps the popup open and does
        /// not commit; cleared once the list has focus.
        /// </summary>
        private bool popUpGettingFocus;

        /// <summary>
        /// Ranges of tokens with parse errors, rebuilt by HighlightErrors and searched by Select.
        /// </summary>
        public List<TagToken> tagTokens = new List<TagToken>();
        /// <summary>
        /// Characters dropped left and right of the caret when a suggestion replaces a partly typed
        /// word; reset to zero on each insertion.
        /// </summary>
        public int cutLeft, cutRight;
        /// <summary>
        /// Editor text split at the caret; refreshed on key up, on text changes while the popup is
        /// open, and in ShowPopup.
        /// </summary>
        public string formulaBeforeCursor;
        /// <summary>
        /// Token chain the parser built for the text before the caret; insertSuggestion rebuilds
        /// the left part of the formula from it.
        /// </summary>
        public Token startChainBeforeCursor;
        public string formulaAfterCursor;
        /// <summary>
        /// Static and shared by every line: the order of this list is the order of the suggestion
        /// groups in the popup. The first entry's items are joined into one row, and insertItems
        /// appends categories it does not find here.
        /// </summary>
        public static List<PopupCategory> categories = new List<PopupCategory>(20) { new PopupCategory("Operator"), new PopupCategory("Keyword"), new PopupCategory("Prefix"),
                                                new PopupCategory("Field"),new PopupCategory("Relation"),new PopupCategory("Aggregate"),new PopupCategory("SQLkeyword"),
                                                new PopupCategory("Common"),new PopupCategory("Special"),new PopupCategory("Designer"),new PopupCategory("Template"),
                                                new PopupCategory("Form"),new PopupCategory("Table"),new PopupCategory("Enum"),new PopupCategory("System")
                                              };

        /// <summary>
        /// Wires up the events of the editor, name box and suggestion list; the two-argument
        /// constructor runs this first and then fills the line through UpdateData.
        /// </summary>
        public PropertyGridLine()
        {
            InitializeComponent();
            this.Background = ColorConstants.Normal();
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
            this.GotFocus += new RoutedEventHandler(PropertyGotFocus);
            nameEditor.KeyUp += new KeyEventHandler(nameEditor_KeyUp);
            nameEditor.LostFocus += new RoutedEventHandler(nameEditor_LostFocus);
            this.MouseDoubleClick += new MouseButtonEventHandler(PropertyMouseDoubleClick);
        }

        /// <summary>
        /// A press on the unfocused list is about to take focus from the formula editor; the flag
        /// stops the editor's lost-focus handler from closing the popup before the click lands.
        /// </summary>
        private void autoListbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!autoListbox.IsFocused)
            {
                popUpGettingFocus = true;
            }
        }

        private void autoListbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any key other than Space makes insertSuggestion keep the text after the caret
            // without adding a space; Key.A is passed for a mouse pick.
            insertSuggestion(sender, Key.A);
        }

        /// <summary>
        /// The name box shows "Name", "Type" or the kernel name, and the value box shows the
        /// component's current value, read-only. Read-only attributes get their default formula
        /// with both editors locked; every other property gets its own formula with its errors
        /// marked.
        /// </summary>
        public void UpdateData(StudioProperty property)
        {
            Property = property;

            var attr = Property.attr;
            nameEditor.ToolTip = attr.LongHelp ?? attr.ShortHelp;
            nameEditor.Text = Property is NameProperty ? "Name"
                                : Property is TypeProperty ? "Type" : property.GetKernelName();
            instanceValue.Text = property.GetVisComponentValue();
            instanceValue.ToolTip = instanceValue.Text;
            instanceValue.TextWrapping = TextWrapping.NoWrap;
            instanceValue.IsReadOnly = true;
            if (attr.ReadOnly)
            {
                // A cursor position of -1 keeps the caret where it currently is.
                SetRichTextFormula(attr.DefaultFormula, Property.TemplateProperty, -1);
                formulaEditor.IsReadOnly = true;
                nameEditor.IsReadOnly = true; 
            }
            else
            {
                string formula = property.GetFormula();
                SetRichTextFormula(formula, property.TemplateProperty, -1);
                HighlightErrors();
                formulaEditor.IsReadOnly = false;
                nameEditor.IsReadOnly = false;
                formulaEditor.ToolTip = "Ctrl+J:\tShow suggestions\nTab:\tInsert suggestion\nSpace:\tInsert plus space\nCtrl+Del: Delete this template\nF2:\tEdit in dialog box";
            }
        }

        /// <summary>
        /// Each matching error token moves the caret to its end, so when there are several matches
        /// the last one wins.
        /// </summary>
        public void Select(Error error)   // when a cursor is set on a faulty item in outputwindow
        {
            foreach (TagToken tagToken in tagTokens)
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

        /// <summary>
        /// Sends the editor text to the controller only when it differs: for the type line as a
        /// template type change, otherwise as a formula change carrying the old and the new
        /// formula. With refresh set, an unchanged formula is still sent. Read-only properties are
        /// never committed.
        /// </summary>
        public void Commit(bool refresh)
        {
            if (Property.attr.ReadOnly)
            {
                return;
            }
            string richText = GetRichText();
            if (Property is TypeProperty)
            {
                if (Property.GetGUIType() == richText)
                {
                    return;
                }
                controller.ChangeTemplateType(Property.Template, Property.GetGUIType(), richText);
            }
            else
            {
                if (Property.TemplateProperty.Formula == richText && !refresh)
                {
                    return;
                }

                controller.ChangePropertyFormula(Property.TemplateProperty, Property.TemplateProperty.Formula, richText);
            }
        }

        public void SetNameEditor(string name)
        {
            nameEditor.Text = name;
        }

        /// <summary>
        /// Trailing whitespace is trimmed, so the padding spaces added by SetRichTextFormula and
        /// the paragraph end are not taken as a change.
        /// </summary>
        private string GetRichText()
        {
            string formula = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.Document.ContentEnd).Text;
            return formula.TrimEnd();
        }

        /// <summary>
        /// Replaces the editor content with one paragraph holding the formula and places the caret
        /// cursorPos symbols after the paragraph start. A negative cursorPos keeps the current
        /// caret offset. If the caret cannot be placed there, it goes to the document end.
        /// </summary>
        public void SetRichTextFormula(string formula, TemplateProperty tplProp, int cursorPos)
        {
            // Force carretposition in last concept, add extra space to end
            foreach (var tokenError in tplProp.tokenErrors)
            {
                // Padding is added only for an error reported on the end-of-input token; the
                // formula is trimmed first, so repeated calls do not keep lengthening it.
                if (tokenError.t.EOF)
                {
                    if (tokenError.t.space.TrimEnd().Length < 2)
                    {
                        formula = formula.TrimEnd() + "  ";
                    }
                }
            }
            if (cursorPos < 0 && formulaEditor.Document != null)
            {
                var textPointer = formulaEditor.CaretPosition;
                // The offset is counted from the document start, which lies before the paragraph
                // tag; subtracting one makes it relative to the paragraph content start used
                // below.
                cursorPos = textPointer.DocumentStart.GetOffsetToPosition(textPointer) - 1;
            }

            var flowDocument = new FlowDocument();
            var paragraph = new Paragraph();
            paragraph.Inlines.Add(formula);
            flowDocument.Blocks.Clear();
            flowDocument.Blocks.Add(paragraph);
            formulaEditor.Document = flowDocument;

            paragraph = (Paragraph)formulaEditor.Document.Blocks.FirstBlock;

            try
            {
                var textPointer = paragraph.ContentStart;
                formulaEditor.CaretPosition = textPointer.GetPositionAtOffset(cursorPos);
            }
            catch
            {
                formulaEditor.CaretPosition = formulaEditor.Document.ContentEnd;
            }
        }

        private void PropertyMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the property box's multi-selection. A plain focus clears the earlier highlights
        /// and selects only this line, while Ctrl adds this line and leaves the others selected.
        /// </summary>
        private void PropertyGotFocus(object sender, RoutedEventArgs e)
        {
            if (popup.IsOpen)
            {
                return; // prevent refreshing listbox when suggestions are picked
            }
            PropertyBox.SelectedProperty = this;
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                if (PropertyBox.listSelectedProperties.Count > 0)
                {
                    foreach (var p in PropertyBox.listSelectedProperties)
                    {
                        p.nameEditor.Background = Brushes.White;
                    }
                }
                PropertyBox.listSelectedProperties.Clear();
                nameEditor.Background = Brushes.LightBlue;
                PropertyBox.listSelectedProperties.Add(this);
            }
            else
            {
                nameEditor.Background = Brushes.LightBlue;
                if (!PropertyBox.listSelectedProperties.Contains(this))
                {
                    PropertyBox.listSelectedProperties.Add(this);
                }
            }
            UpdateLayout();
        }

        private void nameEditor_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter renames right away; losing focus sends the current text as well, so leaving
            // the box also renames.
            if (e.Key == Key.Return)
            {
                controller.ChangeTemplatePropertyName(Property.TemplateProperty, nameEditor.Text);
            }
        }
        private void nameEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            controller.ChangeTemplatePropertyName(Property.TemplateProperty, nameEditor.Text);
        }

        private void formulaEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While the popup is open, focus moves back and forth between the editor and the list,
            // so the global editor-focus flag is left unchanged.
            if (popup.IsOpen)
            {
                return;
            }
            StudioBase.formulaEditorFocus = true;
        }
        /// <summary>
        /// Leaving the editor closes the popup and commits without forcing, unless focus is moving
        /// into the suggestion list.
        /// </summary>
        private void formulaEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (popUpGettingFocus)
            {
                return;
            }
            popup.IsOpen = false;
            Commit(false);
            StudioBase.formulaEditorFocus = false;
        }


        /// <summary>
        /// Only acts while the popup is open: typing filters the suggestions again against the text
        /// before the caret.
        /// </summary>
        private void formulaEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!popup.IsOpen)
            {
                return;
            }
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            ShowPopup(formulaBeforeCursor);
        }

        /// <summary>
        /// Handled on preview, so Tab inserts the selected suggestion instead of reaching the
        /// editor. Down sets popUpGettingFocus before moving focus into the list.
        /// </summary>
        private void formulaEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && popup.IsOpen)
            {
                popUpGettingFocus = true;
                autoListbox.Focus();
            }
            else if (popup.IsOpen && e.Key == Key.Tab)
            {
                insertSuggestion(sender, Key.Tab);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs after the editor has applied the key, so the split at the caret reflects the new
        /// position. Shift+Enter only inserts a line break. Ctrl+Z and Ctrl+Y commit the text as
        /// the editor shows it after its own undo or redo. Ctrl+S closes the popup, forces a commit
        /// and saves the form.
        /// </summary>
        private void formulaEditor_KeyUp(object sender, KeyEventArgs e)
        {
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                {
                    var textPointer = formulaEditor.CaretPosition.InsertLineBreak();

                    formulaEditor.CaretPosition = textPointer;

                    return;
                }

            }
            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Commit(false);
                return;
            }
            if (e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Commit(false);
                return;
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                var currentFormTpl = Property.Template.FormTpl;
                {
                    popup.IsOpen = false;
                    Commit(true);
                    controller.SaveFile(currentFormTpl, false);
                }
                return;
            }

            if (popup.IsOpen)
            {
                // Arrow keys move the caret, so the suggestions are rebuilt for the new text
                // before it.
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    ShowPopup(formulaBeforeCursor); 
                    return;
                }
            }
            // Plain Enter forces a commit even when the formula is unchanged.
            if (e.Key == Key.Return)
            {
                Commit(true);
                return;
            }

            if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
                return;
            }
            if (!popup.IsOpen && e.Key == Key.J && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ShowPopup(formulaBeforeCursor); 
                return;
            }
            // F2 opens a new PropertyDialog for this line and closes any dialog this line opened
            // earlier.
            if (e.Key == Key.F2)
            {
                if (propertyDialog != null)
                {
                    propertyDialog.Close();
                }
                propertyDialog = new PropertyDialog(this);
                propertyDialog.Show();
            }
        }
        /// <summary>
        /// Maps each token error of the template property to a range in the first paragraph, keeps
        /// those that resolve and paints them orange on dark blue. tagTokens is cleared first, so
        /// Select only sees the current errors.
        /// </summary>
        public void HighlightErrors()
        {
            if (Property.TemplateProperty == null)
            {
                return;
            }
            List<TokenError> tokenErrors = Property.TemplateProperty.tokenErrors;
            var paragraph = (Paragraph)formulaEditor.Document.Blocks.FirstBlock;
            tagTokens.Clear();
            foreach (TokenError error in tokenErrors)
            {
                TextRange textRange = FindTokenRange(paragraph.ContentStart, error.t);
                if (textRange != null)
                {
                    tagTokens.Add(new TagToken(textRange, error));
                }
            }
            foreach (TagToken tagToken in tagTokens)
            {
                TextRange range = tagToken.TextRange;
                range.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Orange));
                range.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.DarkBlue));
            }
            UpdateLayout();
        }

        /// <summary>
        /// Token positions count characters from the start of the formula, and one is added for the
        /// run start between the paragraph content start and the first character. For example, an
        /// identifier "ab" at pos 4 spans offsets 5 to 7. A keyword gets a one-symbol range taken
        /// from its position minus its leading space. Returns null when either offset falls outside
        /// the document.
        /// </summary>
        private TextRange FindTokenRange(TextPointer position, Token token)
        {
            TextPointer end, start;
            if (token.kind == Parser.TkKind.keyword)
            {
                start = position.GetPositionAtOffset(token.pos - token.space.Length + 2);
                end = position.GetPositionAtOffset(token.pos - token.space.Length + 3);
            }
            else
            {
                start = position.GetPositionAtOffset(token.pos + 1);
                end = position.GetPositionAtOffset(token.pos + 1 + token.val.Length);
            }
            if (start == null || end == null)
            {
                return null;
            }
            return new TextRange(start, end);
        }

        /// <summary>
        /// Parse state copied from Parser.pi after the last suggestion parse; insertSuggestion and
        /// insertItems read its la, dot and ident tokens, so BuildSuggestions must run before them.
        /// </summary>
        private static PathInfo pi;

        private void autoListbox_GotFocus(object sender, RoutedEventArgs e)
        {
            popUpGettingFocus = false;
        }
        private void autoListbox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void autoListbox_KeyUp(object sender, KeyEventArgs e)
        {
            // If Return, Tab or Space inserts nothing, focus stays in the list.
            if ((e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Space) && !insertSuggestion(sender, e.Key))
            {
                return;
            }
            // Return is not listed here, because a formula insertion already focuses the editor
            // itself.
            if (Key.Escape == e.Key || Key.Back == e.Key || e.Key == Key.Tab || e.Key == Key.Space)
            {
                formulaEditor.Focus();
            }
        }

        /// <summary>
        /// Returns false when nothing is selected or the item cannot be inserted (the joined
        /// first-category row or a message line). For the type line, the chosen name replaces the
        /// whole text. For formulas, the new text is the token-chain text minus the typed part,
        /// then the dot operator if needed, the name, and the text after the caret minus the rest
        /// of the word.
        /// </summary>
        private bool insertSuggestion(object sender, Key e)
        {
            string richText = "";
            NameItem name = (NameItem)autoListbox.SelectedItem;
            if (name != null)
            {
                cutRight = cutLeft = 0;
                if (!name.insertPossible)
                {
                    return false;
                }
                string suggestion = "";
                if (Property is TypeProperty)
                {
                    richText = name.Name;
                    SetRichTextFormula(richText, Property.TemplateProperty, -1);
                }
                else
                {
                    string dotOp = name.dotOperator ?? "";
                    if (pi.dot != null)
                    {
                        // When the dot is the last token, the operator is typed as part of the
                        // suggestion. Otherwise the existing dot token takes the operator's value.
                        if (pi.dot.next.kind == Parser.TkKind.EOF)
                        {
                            suggestion = dotOp;
                        }
                        else
                        {
                            pi.dot.val = dotOp;  // for ".xxxx  ."
                        }
                    }

                    suggestion += name.PrefixNeeded ? name.Prefix + name.Name : name.Name;
                    // Example: with "Cus" typed before the caret, the lookahead is an identifier
                    // of length 3, so choosing "Customer" removes those 3 characters and appends
                    // "Customer".
                    if (pi.la.kind == Parser.TkKind.ident)
                    {
                        cutLeft = pi.la.val.Length;
                    }

                    richText = Parser.GetFormulaFromTokens(startChainBeforeCursor);
                    int cursorPos = richText.Length;
                    if (cutLeft > 0)
                    {
                        richText = richText.Remove(richText.Length - cutLeft);
                    }
                    richText += suggestion;
                    // The +1 follows the paragraph offset convention used in FindTokenRange. For
                    // example, chain text "a + Cus" (7 characters), cutLeft 3 and suggestion
                    // "Customer" give a caret offset of 7 - 3 + 8 + 1 = 13, right after the name.
                    cursorPos = cursorPos - cutLeft + suggestion.Length + 1;

                    if (e == Key.Space)
                    {
                        richText += " " + formulaAfterCursor;
                        cursorPos++;
                    }
                    else
                    {
                        // Leading letters, digits and underscores after the caret are taken as the
                        // rest of the word being replaced and are dropped. For example, "tomer +
                        // 1" gives cutRight 5, so " + 1" is kept.
                        if (formulaAfterCursor.Length > 0 && Char.IsLetter(formulaAfterCursor[0]))
                        {
                            cutRight = 1;
                        }
                        while (cutRight < formulaAfterCursor.Length)
                        {
                            char cc = formulaAfterCursor[cutRight];
                            if (!(Char.IsLetterOrDigit(cc) || cc == '_'))
                            {
                                break;
                            }
                            cutRight++;
                        }
                        richText += formulaAfterCursor.Substring(cutRight, formulaAfterCursor.Length - cutRight);
                    }

                    // Closing first makes formulaEditor_TextChanged, which only acts while the
                    // popup is open, ignore the text replacement; ShowPopup then reopens the popup
                    // for the new text.
                    popup.IsOpen = false;
                    SetRichTextFormula(richText.TrimEnd(), Property.TemplateProperty, cursorPos);
                    ShowPopup(richText);
                    formulaEditor.Focus();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the popup as wide as the name and formula boxes together, refills the list and
        /// preselects the first row; the name line never gets suggestions. With StaysOpen false, a
        /// click elsewhere closes the popup.
        /// </summary>
        private void ShowPopup(string curText)
        {
            formulaBeforeCursor = new TextRange(formulaEditor.Document.ContentStart, formulaEditor.CaretPosition).Text;
            formulaAfterCursor = new TextRange(formulaEditor.CaretPosition, formulaEditor.Document.ContentEnd).Text;
            if (Property is NameProperty)
            {
                return;
            }
            popup.IsOpen = true;
            popup.StaysOpen = false;
            popup.Width = nameEditor.ActualWidth + formulaEditor.ActualWidth;
            popup.Height = autoListbox.Height;
            autoListbox.Items.Clear();
            BuildSuggestions();
            autoListbox.SelectedIndex = 0;
        }
        /// <summary>
        /// The type line lists the toolbox components, sorted by name and with icons when the icon
        /// file exists; a form's type cannot be changed. Formula lines parse the text before the
        /// caret in suggestion mode, fetch the candidates and fill the list by category.
        /// </summary>
        private void BuildSuggestions()
        {
            if (Property is TypeProperty)      // suggestions for types
            {
                if (Property.Template is FormTemplate)
                {
                    autoListbox.Items.Add(new NameItem(null, null, null, false, "You canot change the type of a form", false, "", "", 0));
                    return;
                }
                List<NameItem> plst = new List<NameItem>();
                foreach (var vClass in VisEngine.ComponentByName)
                {
                    VisClassAtt att = vClass.Value.ClassAttribute;
                    if (att.ShowInToolbox)
                    {
                        string iconPath = VisEngine.ProgramDirectory + "\\Icons\\" + att.Icon;
                        ImageSource image = null;
                        if (File.Exists(iconPath))
                        {
                            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(iconPath);
                            image = bm.GetImage();
                        }
                        plst.Add(new NameItem(image, null, null, false, vClass.Key, true, (att.LongHelp ?? att.ShortHelp), att.ShortHelp, 0));
                    }
                }
                plst.Sort((s1, s2) => s1.Name.CompareTo(s2.Name));
                foreach (var t in plst)
                {
                    autoListbox.Items.Add(t);
                }
            }
            else   // suggestion for formulas for properties
            {
                ErrorLogging.ClearAllErrors(Property.Template.FormTpl.Name);
                var oldFormula = Property.TemplateProperty.Formula;
                // The parser reads the property's formula, so the text before the caret is stored
                // there for the parse only.
                VisEngine.CreateOrSetTemplateProperty(Property.Template, Property.TemplateProperty.Name, formulaBeforeCursor);

                var p = new Parser(Property.Template, new StringReader(formulaBeforeCursor), Property.TemplateProperty, true);
                {
                    p.Formula(Property.TemplateProperty);
                    startChainBeforeCursor = Property.TemplateProperty.startChain;
                }
                pi = Parser.pi;

                // The lower-cased identifier under the caret becomes the filter, or nothing when
                // the lookahead is not an identifier.
                VisIntelliSense.match = (pi.la.kind == Parser.TkKind.ident ? pi.la.val : "").ToLower();
                possibleEntities = VisIntelliSense.PossibleEntities(pi, Property.Template, Property.TemplateProperty, formulaBeforeCursor);

                // Restores the formula saved above, so the partial text is not kept as the
                // property's formula.
                VisEngine.CreateOrSetTemplateProperty(Property.Template, Property.TemplateProperty.Name, oldFormula);

                foreach (var cat in categories)
                {
                    cat.nameItems.Clear();
                }

                bool alphOrder = false;

                // matching if String it begins with alphabetical
                foreach (var kvp in possibleEntities)   //  key is the name of the concept, value is a list with related suggestions
                {
                    // Prefix matches win: substring matching runs only when no key starts with the
                    // filter. For example, "sum" shows only keys that begin with it, and only if
                    // there are none does a key such as "checksum" match.
                    if (kvp.Key.StartsWith(VisIntelliSense.match))
                    {
                        alphOrder = true;
                        insertItems(kvp.Value);
                    }
                }

                // matching if String contains with
                if (!alphOrder)
                {
                    foreach (var kvp in possibleEntities)
                    {
                        if (kvp.Key.Contains(VisIntelliSense.match))
                        {
                            insertItems(kvp.Value);
                        }
                    }
                }
                // The first category (Operator) becomes one row that cannot be inserted, with its
                // names joined by two spaces. The other categories follow in list order, each
                // sorted by position and then by name, and cnt counts the rows so that "No
                // suggestion" appears when there are none.
                int cnt = 0;
                PopupCategory category = categories[0];
                {
                    if (category.nameItems.Count != 0)
                    {
                        cnt++;
                        category.nameItems.Sort((s1, s2) =>
                                                        s1.pos.CompareTo(s2.pos) == 0 ?
                                                        s1.Name.CompareTo(s2.Name) : s1.pos.CompareTo(s2.pos));
                        String joints = category.nameItems[0].Name;
                        for (int i = 1; i < category.nameItems.Count; i++)
                        {
                            joints += "  " + category.nameItems[i].Name;
                        }
                        autoListbox.Items.Add(new NameItem(null, null, null, false, joints, false, null, null, 0));
                    }

                    for (int i = 1; i < categories.Count; i++)
                    {
                        category = categories[i];
                        category.nameItems.Sort((s1, s2) =>
                                                        s1.pos.CompareTo(s2.pos) == 0 ?
                                                        s1.Name.CompareTo(s2.Name) : s1.pos.CompareTo(s2.pos));

                        foreach (var e in category.nameItems)
                        {
                            cnt++;
                            autoListbox.Items.Add(e);
                        }
                    }
                    if (cnt == 0)
                    {
                        NameItem name = new NameItem(null, null, null, false, "No suggestion", false, "", "", 0);
                        autoListbox.Items.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Turns one concept's suggestions into rows in their categories. sameCategory is false
        /// when the entries differ in prefix or dot operator, and its negation is passed to each
        /// NameItem. tableSuggestion is true when two entries carry different table prefixes, and
        /// then the names are qualified with the table prefix.
        /// </summary>
        private void insertItems(List<Suggestion> list)
        {

            bool sameCategory = true;
            bool tableSuggestion = false;
            if (list.Count > 1)
            {
                for (int i = 1; i < list.Count; i++)
                {
                    if (list[i].prefix != list[0].prefix ||
                        list[i].dotOperator != list[0].dotOperator)
                    {
                        sameCategory = false;
                        break;
                    }
                }
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].tblPrefix != null)
                    {
                        for (int k = i + 1; k < list.Count; k++)
                        {
                            if (list[k].tblPrefix != null && list[k].tblPrefix != list[i].tblPrefix)
                            {
                                tableSuggestion = true;
                            }
                        }
                        if (tableSuggestion)
                        {
                            break;
                        }
                    }
                }
            }

            foreach (var s in list)
            {
                // Category names are compared without regard to case. A new category is added
                // lower-cased to the shared static list and keeps that place in later popups.
                int index = categories.FindIndex(c => c.name.ToLower() == s.category.ToLower());
                if (index < 0)
                {
                    index = categories.Count;
                    categories.Add(new PopupCategory(s.category.ToLower())); 
                }

                string pr = "";
                string name = "";

                if (s.tblPrefix == null || !tableSuggestion)
                {
                    pr = s.prefix;
                    // After an identifier with no dot yet, the dot operator goes in front of the
                    // shown name; otherwise it is appended to the prefix.
                    if (pi.ident != null && pi.dot == null)
                    {
                        name = s.dotOperator;
                    }
                    else
                    {
                        pr += s.dotOperator;
                    }
                    name += s.name;
                }
                else
                {
                    pr = s.prefix + ".";
                    name = s.tblPrefix + s.dotOperator + s.name;
                }

                // An explanation that begins with "(" gets the name put in front of it in the long
                // help.
                string prfLast = s.longExplanation != null && s.longExplanation.StartsWith("(") ? name : "";

                NameItem nameItem = new NameItem(null, s.dotOperator, pr, !sameCategory, name, true, prfLast + s.longExplanation, s.shortExplanation, s.position);
                categories[index].nameItems.Add(nameItem);
            }
        }

        /// <summary>
        /// A named group of popup rows; its items are cleared and refilled on each BuildSuggestions
        /// run.
        /// </summary>
        public class PopupCategory
        {
            public string name;
            public List<NameItem> nameItems = new List<NameItem>(40);
            public PopupCategory(string name)
            {
                this.name = name;
            }
        }
    }

    /// <summary>
    /// Pairs a token error with the editor range it covers, for highlighting and for Select.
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
