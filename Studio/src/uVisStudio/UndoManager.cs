/*
 * Keeps an undo/redo history of designer edits and defines the commands that record them. Callers
 * pass each command to AddCommand. Undo moves the newest command from Commands to PoppedCommands
 * when its TryUndo succeeds, and Redo moves it back when TryExecute succeeds. Each command
 * re-finds its templates with LookUp, edits them through VisEngine and then calls
 * UndoManager.Refresh to rebuild the owning form. Most commands then update the property grids and
 * the explorer. A command returns false when a template is gone or an engine call fails, and in
 * that case the history lists stay as they were.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using ContainerComponent = VisTool.ControlInstance;
using VisForm = VisTool.FormInstance;
using TplProperty = VisTool.TemplateProperty;
using PropInfo = VisTool.TemplateProperty;
using System.Windows.Forms;
using System.Drawing;
using uVisStudio.VisDesigner;
using uVisStudio.VisPropertyBox;
using System.IO;

namespace uVisStudio
{
    /// <summary>
    /// Thrown when a command is aborted
    /// </summary>
    public class StudioException : Exception
    {
        /// <summary>
        /// Further info
        /// </summary>
        public string Info = string.Empty;
        /// <summary>
        /// Creates a new Exception
        /// </summary>
        /// <param name="info">Additional info for error reporting</param>
        public StudioException(string info) { Info = info; }
    }

    /// <summary>
    /// Stores all commands and handles undos
    /// </summary>
    public class UndoManager
    {
        /// <summary>
        /// Add a new command to the manager
        /// </summary>
        /// <param name="command">The command</param>
        public static void AddCommand(ICommand command)
        {
            // Recording a new action drops every undone command, so Redo can only replay commands
            // undone since the last recorded action.
            PoppedCommands.Clear();
            // The command is only stored here; AddCommand does not run it.
            Commands.Add(command);
        }

        /// <summary>
        /// Perform undo of the last action
        /// </summary>
        /// <returns>True if successful</returns>
        public static bool Undo()
        {
            // With an empty history nothing happens, and the method still returns true.
            if (Commands.Count > 0)
            {
                var command = Commands[Commands.Count - 1];
                // The command moves only when its undo succeeds. On failure it stays on top, so
                // the next Undo tries the same command again.
                if (command.TryUndo())
                {
                    PoppedCommands.Add(command);
                    Commands.Remove(command);
                    // Clears all selection boxes after a successful undo, since the selected
                    // controls may belong to templates the undo removed or rebuilt.
                    VisDesigner.SelectionBox.DeleteAll();
                }
            }
            // The caller gets true even when there was nothing to undo or the undo failed.
            return true;
        }

        /// <summary>
        /// Perform redo of the last undone action
        /// </summary>
        public static void Redo()
        {
            if (PoppedCommands.Count > 0)
            {
                // Takes the most recently undone command. Example: with history [A, B], two undos
                // leave PoppedCommands as [B, A], so the first Redo replays A and the second
                // replays B.
                var command = PoppedCommands[PoppedCommands.Count - 1];
                // On failure the command stays at the end of PoppedCommands and Commands is
                // unchanged.
                if (command.TryExecute())
                {
                    Commands.Add(command);
                    PoppedCommands.Remove(command);
                }
            }
        }

        /// <summary>
        /// The command stack
        /// </summary>
        public static List<ICommand> Commands = new List<ICommand>();
        /// <summary>
        /// The popped commands if undo is triggered
        /// </summary>
        public static List<ICommand> PoppedCommands = new List<ICommand>();

        /// <summary>
        /// Refresh a changed control after each undo/redo
        /// </summary>
        /// <param name="template">Template to refresh</param>
        public static void Refresh(Template template)
        {
            // Refresh works per form: whatever template is passed in, its owning form template is
            // what gets refreshed, using the TreeChange runtime state.
            FormTemplate form = template.FormTpl;
            // When the studio's refresh checkbox is unchecked, the engine's CompileOnly flag is
            // set for the duration of the FormRefresh call.
            if (!StudioBase.Studio.refreshCB.IsChecked.Value)
                VisEngine.CompileOnly = true;
            VisEngine.FormRefresh(form, Parser.RuntimeState.TreeChange);
            // Resets the flag so that later engine calls run normally, whatever the checkbox
            // state.
            VisEngine.CompileOnly = false;
        }
    }


    /// <summary>
    /// Creates, deletes and refreshes a widget
    /// </summary>
    public class TemplateDrawnCommand : ICommand
    {
        /// <summary>
        /// Describes the type to create. Library, Type, Name and PropertyByName are read when
        /// Execute builds the template.
        /// </summary>
        TypeTemplate componentInfo;
        /// <summary>
        /// Set by Execute to the created form or widget template; Undo uses it to close the form or
        /// delete the widget.
        /// </summary>
        private Template tpl;
        private ContainerComponent container;
        private System.Drawing.Point relativePoint;
        private int width, height;
        /// <summary>
        /// Set only on the form path. It is the file name chosen by Execute, and Undo deletes that
        /// file.
        /// </summary>
        private string newFrmName;

        /// <summary>
        /// Creates a command for template creation
        /// </summary>
        /// <param name="componentInfo">The type of the form or widget</param>
        /// <param name="container">The container of the widget</param>
        /// <param name="relativePoint">The top left corner of the new widget relative to the container</param>
        /// <param name="width">Initial width of the new widget</param>
        /// <param name="height">Initial height of the new widget</param>
        public TemplateDrawnCommand(TypeTemplate componentInfo, ContainerComponent container, System.Drawing.Point relativePoint, int width, int height)
        {
            this.componentInfo = componentInfo;
            this.container = container;
            this.relativePoint = relativePoint;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes one of two paths. A form type gets a new .vis file that is then opened. Any other
        /// type becomes a widget template in the container's form, with its defaults, position,
        /// size and canvas set, and is then selected.
        /// </summary>
        public bool Execute()
        {
            // Form creation is detected by comparing the type's full name with the FormInstance
            // type.
            if (componentInfo.Type == typeof(VisForm).FullName)
            {
                // New Form
                Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
                FileInfo fileInfo;
                // Tries frm1, frm2 and so on until a name has no .vis file. For example, if
                // frm1.vis and frm2.vis exist, frm3.vis is created. The relative name resolves
                // against the application directory set just above.
                int index = 1;
                while (true)
                {
                    newFrmName = "frm" + index;
                    try
                    {
                        fileInfo = new FileInfo(newFrmName + ".vis");
                        if (!fileInfo.Exists)
                        {
                            // AppendText creates the file here, because the loop only reaches this
                            // line when the file does not exist.
                            StreamWriter stream = fileInfo.AppendText();
                            // A width of 0 becomes 400 and anything else is raised to at least 12,
                            // so 5 or -5 become 12 and 250 stays 250. Height works the same way,
                            // with 0 becoming 300 and a minimum of 30.
                            stream.Write("Text: Name\r\nWidth: " + (width == 0 ? 400 : (width > 12 ? width : 12)));
                            stream.Write("\r\nHeight: " + (height == 0 ? 300 : (height > 30 ? height : 30)) + "\r\n");
                            stream.Close();
                            break;
                        }
                    }
                    catch (Exception x)
                    {
                        // Any exception while probing or writing stops the command with false, so
                        // no template or window is created.
                        System.Windows.Forms.MessageBox.Show("Cannot create file \"" + newFrmName + ".vis in the application directory: " + x.Message);
                        return false;
                    }
                    index++;
                }
                // Refreshes the explorer so the new .vis file is listed before the form is opened.
                StudioBase.Explorer.UpdateExplorer();

                int projIndex;
                // Opens the new file by name, and tpl becomes the form template that Undo later
                // closes.
                tpl = VisEngine.OpenForm(newFrmName, new object[0], out projIndex);
                System.Windows.Forms.Form form = tpl.RowBundle.Instances[0].guiInstance as System.Windows.Forms.Form;
            }
            else
            {
                // Widget path: the new template is created in the form that owns the container.
                FormTemplate frm = container.Bundle.template.FormTpl;
                var tplName = VisDesigner.HookState.CreateTemplateName(frm, componentInfo.Name);
                tpl = VisEngine.CreateTemplate(tplName, Reflector.GetType(componentInfo.Library, componentInfo.Type), frm);
                // If the engine cannot create the template, the command fails before any formula
                // is set.
                if (tpl == null) return false;
                // Copies each property's default formula into the new template. It skips
                // properties with no VisAttribute, no default, a read-only flag, or a default that
                // formats to empty text.
                foreach (var info in componentInfo.PropertyByName.Values)
                {
                    PropSpec prop = info.VisAttribute;
                    if (prop == null) continue;
                    if (prop.DefaultFormula == null || prop.ReadOnly) continue;
                    var def = prop.DefaultFormula.ToString();
                    if (string.IsNullOrEmpty(def)) continue;
                    else VisEngine.SetTemplateFormula(tpl, info.Name, def);
                }
                // The container's scroll offsets are added so the position is stored in content
                // coordinates. Example: a drop 40 pixels below the visible top while scrolled down
                // 100 gives Top = 140.
                var sc = container.guiInstance as System.Windows.Forms.ScrollableControl;
                // New widget
                VisEngine.SetTemplateFormula(tpl, "Top", (relativePoint.Y + sc.VerticalScroll.Value).ToString());
                VisEngine.SetTemplateFormula(tpl, "Left", (relativePoint.X + sc.HorizontalScroll.Value).ToString());
                // Width and height are only written when larger than 3, so a click or tiny drag
                // keeps the type's default size. For example, a width of 2 leaves Width untouched.
                if (height > 3) VisEngine.SetTemplateFormula(tpl, "Height", height.ToString());
                if (width > 3) VisEngine.SetTemplateFormula(tpl, "Width", width.ToString());
                // The Canvas property names the container when the container is not the form.
                var parentID = container is VisForm ? null : container.Bundle.template.Name;
                if (parentID != null)
                    VisEngine.SetTemplateFormula(tpl, "Canvas", parentID);
                // The refresh runs before the selection code below reads RowBundle.Instances[0],
                // which is expected to hold the newly drawn control.
                UndoManager.Refresh(tpl);

                VisDesigner.SelectionBox.DeleteAll();
                VisComponent comp = tpl.RowBundle.Instances[0];
                // Replaces any previous selection with a box around the first instance and selects
                // its template in the property tools.
                VisDesigner.SelectionBox.selected = new VisDesigner.SelectionBox(comp);
                TemplateHandler.SelectTemplate(comp);
            }

            return true;
        }

        /// <summary>
        /// Reverses Execute. A form has its window closed and its .vis file deleted; a widget
        /// template is deleted and the form, grids and explorer are refreshed.
        /// </summary>
        public bool Undo()
        {
            bool ok;
            if (tpl is FormTemplate)
            {
                // Form
                (tpl.RowBundle.Instances[0].guiInstance as System.Windows.Forms.Form).Close();
                // The window is already closed at this point. If deleting the file fails, a
                // message is shown and false is returned.
                try
                {
                    Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
                    FileInfo fileInfo = new FileInfo(newFrmName + ".vis");
                    fileInfo.Delete();
                    StudioBase.Explorer.UpdateExplorer();
                    ok = true;
                }
                catch (Exception x)
                {
                    System.Windows.Forms.MessageBox.Show("Cannot delete file " + tpl.Name + ".vis\n" + x.Message);
                    ok = false;
                }
            }
            else
            {
                // Widget
                tpl = tpl.LookUp();
                // LookUp returns null when the template no longer exists, and the undo then fails.
                // The result is stored back in tpl, so later calls use the current instance.
                if (tpl == null)
                    return false;
                if (VisEngine.DeleteTemplate(tpl))
                {
                    // The deleted template is still passed to Refresh, because Refresh only needs
                    // its FormTpl.
                    UndoManager.Refresh(tpl);
                    PropertyBoxManager.UpdateAllGrids(true);
                    StudioBase.Explorer.UpdateExplorer();
                    ok = true;
                }
                else
                    ok = false;
            }
            return ok;
        }
    }

    /// <summary>
    /// Deletes and undeletes templates
    /// </summary>
    public class DeleteTemplateCommand : ICommand
    {
        /// <summary>
        /// The templates to delete. Execute reads templates[0], so the list must not be empty.
        /// </summary>
        List<Template> templates;

        /// <summary>
        /// Creates a new template deletion command
        /// </summary>
        /// <param name="templates">The templates to delete</param>
        public DeleteTemplateCommand(List<Template> templates)
        {
            this.templates = templates;
        }

        public bool Execute()
        {
            // Each template is re-resolved and deleted in list order. Execute returns false at the
            // first one that cannot be found or whose deletion the engine refuses.
            foreach (Template tpl in templates)
            {
                var t = tpl.LookUp();
                if (t == null) return false;
                if (!VisEngine.DeleteTemplate(t))
                    return false;
            }
            // Only the form of the first template is refreshed.
            var template = templates[0];
            UndoManager.Refresh(template);
            PropertyBoxManager.UpdateAllGrids(true);
            StudioBase.Explorer.UpdateExplorer();
            return true;
        }

        public bool Undo()
        {
            // Undo recreates each stored template object in its own form, through
            // VisEngine.CreateTemplate.
            FormTemplate frm = null;
            foreach (Template template in templates)
            {
                frm = template.FormTpl;
                // A form in the list shows a message and returns true, so the undo counts as done
                // even though nothing is recreated.
                if (template is FormTemplate)
                {
                    // Single form
                    System.Windows.Forms.MessageBox.Show("Cannot undo deletion of a Form. The vis-file has been deleted.");
                    return true;
                }
                if (VisEngine.CreateTemplate(template, frm) == null) return false;
            }
            // frm holds the form of the last template processed, and only that form is refreshed.
            // It stays null for an empty list.
            if (frm != null)
                UndoManager.Refresh(frm);
            PropertyBoxManager.UpdateAllGrids(true);
            StudioBase.Explorer.UpdateExplorer();
            return true;
        }
    }

    /// <summary>
    /// Includes copy and paste functions
    /// </summary>
    public class TemplatesCopiedCommand : ICommand
    {
        /// <summary>
        /// Each entry names a source template, its target form, its old and new positions and a
        /// Canvas formula for the copy.
        /// </summary>
        List<MoveTransaction> oldTransactions;
        /// <summary>
        /// One entry per source, at the same index. Execute fills in each tpl with the copy it
        /// creates, and Undo deletes those copies.
        /// </summary>
        List<MoveTransaction> newTransactions = new List<MoveTransaction>(0);

        /// <summary>
        /// Creates a new copy command
        /// </summary>
        /// <param name="transactions">Templates to copy</param>
        public TemplatesCopiedCommand(List<MoveTransaction> transactions)
        {
            oldTransactions = transactions;
            for (int i = 0; i < transactions.Count; i++)
            {
                MoveTransaction trans = transactions[i];
                // Built from the source's Instance and target form, so the copy's tpl can be
                // stored at the matching index later.
                newTransactions.Add(new MoveTransaction(trans.Instance, trans.newFrmTpl));
            }
        }

        public bool Execute()
        {
            Template copiedTpl = null;
            FormTemplate newFrmTpl = null;
            bool formulaOk = true;
            for (int i = 0; i < oldTransactions.Count; i++)
            {
                var tran = oldTransactions[i];
                // A source template that no longer exists makes the whole copy fail.
                copiedTpl = tran.tpl.LookUp();
                if (copiedTpl == null) return false;
                newFrmTpl = tran.newFrmTpl;
                var newTpl = VisEngine.CopyTemplate(copiedTpl, newFrmTpl);
                if (newTpl == null) return false;
                // Stores the copy so Undo can find it. A redo creates a new copy and overwrites
                // this entry.
                newTransactions[i].tpl = newTpl;
                // The source's startChain values for Left and Top are carried over to the copy
                // before its position formulas are rewritten.
                newTpl.propLeft.startChain = copiedTpl.propLeft.startChain;
                newTpl.propTop.startChain = copiedTpl.propTop.startChain;
                // Update formulas
                formulaOk &= VisEngine.SetTemplateFormula(newTpl, "Left", tran.NewLeft, tran.OldLeft) != null;
                formulaOk &= VisEngine.SetTemplateFormula(newTpl, "Top", tran.NewTop, tran.OldTop) != null;
                // The Canvas formula from the transaction is applied to every copy.
                VisEngine.SetTemplateFormula(newTpl, "Canvas", tran.CanvasFormula);
            }
            // Only the form of the last target is refreshed.
            UndoManager.Refresh(newFrmTpl);

            VisDesigner.SelectionBox.DeleteAll();
            // Selects the first copy that already has an instance. Copies without instances are
            // skipped, and the loop stops after one selection.
            for (int n = 0; n < newTransactions.Count; n++)
            {
                var temp = newTransactions[n].tpl;
                if (temp.RowBundle.Instances.Count > 0)
                {
                    VisComponent comp = temp.RowBundle.Instances[0];
                    VisDesigner.SelectionBox.selected = new VisDesigner.SelectionBox(comp);
                    TemplateHandler.SelectTemplate(comp);
                    break;
                }
            }

            // Formula failures only show a message; the copy still counts as done.
            if (!formulaOk) System.Windows.Forms.MessageBox.Show("Couldn't change one or more formulas to reflect the new position", "uVis");
            return true;
        }

        public bool Undo()
        {
            Template t = null;
            // Deletes each copy made by Execute. The engine's result is not checked, but a copy
            // that cannot be found fails the undo.
            foreach (MoveTransaction tran in newTransactions)
            {
                t = tran.tpl.LookUp();
                if (t == null) return false;
                VisEngine.DeleteTemplate(t);
            }
            // Refreshes the form of the last copy deleted.
            UndoManager.Refresh(t);
            return true;
        }
    }

    /// <summary>
    /// Includes move function
    /// </summary>
    public class TemplatesMovedCommand : ICommand
    {
        /// <summary>
        /// Each entry holds a template, its old and new Left and Top values, a Canvas formula, and
        /// oldFormulas for undo.
        /// </summary>
        List<MoveTransaction> transactions;

        /// <summary>
        /// Creates a new move transaction
        /// </summary>
        /// <param name="transactions">The templates to move</param>
        public TemplatesMovedCommand(List<MoveTransaction> transactions)
        {
            this.transactions = transactions;
        }

        /// <summary>
        /// Chooses which edge formulas to shift for each moved template, applies the Canvas
        /// formula, and refreshes the affected forms.
        /// </summary>
        public bool Execute()
        {
            Template tpl = null;
            bool formulaOk = true;
            foreach (MoveTransaction tran in transactions)
            {
                tpl = tran.tpl.LookUp();
                if (tpl == null) return false;

                // Left is rewritten when it has a formula, or when neither Right nor Width has
                // one. So a template with none of the three set gets a Left formula.
                if (tpl.propLeft.expr != null || (tpl.propRight.expr == null && tpl.propWidth.expr == null))
                    formulaOk &= VisEngine.SetTemplateFormula(tpl, "Left", tran.NewLeft, tran.OldLeft) != null;
                // A Right formula is given the same NewLeft and OldLeft pair. With Right and Width
                // set and Left unset, only Right changes.
                if (tpl.propRight.expr != null)
                    formulaOk &= VisEngine.SetTemplateFormula(tpl, "Right", tran.NewLeft, tran.OldLeft) != null;
                // Top and Bottom follow the same rule as Left and Right, using the NewTop and
                // OldTop values.
                if (tpl.propTop.expr != null || (tpl.propBottom.expr == null && tpl.propHeight.expr == null))
                    formulaOk &= VisEngine.SetTemplateFormula(tpl, "Top", tran.NewTop, tran.OldTop) != null;
                if (tpl.propBottom.expr != null)
                    formulaOk &= VisEngine.SetTemplateFormula(tpl, "Bottom", tran.NewTop, tran.OldTop) != null;

                // Update "Canvas" if it was nonempty
                VisEngine.SetTemplateFormula(tpl, "Canvas", tran.CanvasFormula);

                // Form templates are refreshed inside the loop, one by one. Widgets are refreshed
                // once after the loop, through the last template processed.
                if (tpl.Info.Type == typeof(VisForm).FullName)
                    UndoManager.Refresh(tpl);
            }
            // After the loop tpl is the last template, so whether this refresh runs depends only
            // on that entry's type.
            if (tpl.Info.Type != typeof(VisForm).FullName)
                UndoManager.Refresh(tpl);
            PropertyBoxManager.UpdateAllGrids(false);
            if (!formulaOk) System.Windows.Forms.MessageBox.Show("Couldn't change one or more formulas to reflect the move", "uVis");
            return true;
        }

        /// <summary>
        /// Restores every property whose current formula differs from the one saved in oldFormulas.
        /// </summary>
        public bool Undo()
        {
            Template tpl = null;
            foreach (MoveTransaction tran in transactions)
            {
                tpl = tran.tpl.LookUp();
                if (tpl == null) return false;

                // Assumes oldFormulas[i] belongs to valPropArray[i], in the same order as when the
                // formulas were saved.
                for (int i = 0; i < tran.oldFormulas.Length; i++)
                {
                    var formula = tran.oldFormulas[i];
                    if (tpl.valPropArray[i].Formula != formula)
                        VisEngine.SetTemplateFormula(tpl, tpl.valPropArray[i].Name, formula);
                }

                if (tpl.Info.Type == typeof(VisForm).FullName)
                    UndoManager.Refresh(tpl);
            }
            if (tpl.Info.Type != typeof(VisForm).FullName)
                UndoManager.Refresh(tpl);
            PropertyBoxManager.UpdateAllGrids(false);
            return true;
        }
    }

    /// <summary>
    /// Includes resize function
    /// </summary>
    public class TemplatesResizedCommand : ICommand
    {
        /// <summary>
        /// Each entry holds a template, its Left, Top, Width and Height before and after the
        /// resize, and oldFormulas for undo.
        /// </summary>
        List<ResizeTransaction> transactions;

        /// <summary>
        /// Creates a new resize transaction
        /// </summary>
        /// <param name="transactions">Templates to resize</param>
        public TemplatesResizedCommand(List<ResizeTransaction> transactions)
        {
            this.transactions = transactions;
        }

        /// <summary>
        /// A change of Left means the left edge was dragged, so Left and Width are updated.
        /// Otherwise a change of Width means the right edge moved, so Right is updated. Top, Bottom
        /// and Height follow the same pattern.
        /// </summary>
        public bool Execute()
        {
            bool formulaOk = true;
            Template rtpl = null;
            foreach (ResizeTransaction tran in transactions)
            {
                rtpl = tran.tpl.LookUp();
                if (rtpl == null) return false;
                // Example: Left 10 and Width 100 resized to Left 30 and Width 80 rewrite Left from
                // 10 to 30 and Width from 100 to 80.
                if (tran.BeforeLeft != tran.NewLeft)
                {
                    if (rtpl.propLeft.expr != null || (rtpl.propWidth.expr == null && rtpl.propRight.expr == null))
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Left", tran.NewLeft, tran.BeforeLeft) != null;
                    // Width is left alone when both Left and Right have formulas.
                    if (rtpl.propLeft.expr == null || rtpl.propRight.expr == null)
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Width", tran.NewWidth, tran.BeforeWidth) != null;
                }
                else if (tran.BeforeWidth != tran.NewWidth)
                {
                    // Right is given the edge positions. Example: Left 10 with Width 100 widened
                    // to 130 moves Right from 110 to 140.
                    if (rtpl.propRight.expr != null || (rtpl.propWidth.expr == null && rtpl.propLeft.expr == null))
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Right", tran.NewLeft + tran.NewWidth, tran.BeforeLeft + tran.BeforeWidth) != null;
                    if (rtpl.propLeft.expr == null || rtpl.propRight.expr == null)
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Width", tran.NewWidth, tran.BeforeWidth) != null;
                }
                if (tran.BeforeTop != tran.NewTop)
                {
                    if (rtpl.propTop.expr != null || (rtpl.propHeight.expr == null && rtpl.propBottom.expr == null))
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Top", tran.NewTop, tran.BeforeTop) != null;
                    if (rtpl.propTop.expr == null || rtpl.propBottom.expr == null)
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Height", tran.NewHeight, tran.BeforeHeight) != null;
                }
                else if (tran.BeforeHeight != tran.NewHeight)
                {
                    if (rtpl.propBottom.expr != null || (rtpl.propHeight.expr == null && rtpl.propTop.expr == null))
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Bottom", tran.NewTop + tran.NewHeight, tran.BeforeTop + tran.BeforeHeight) != null;
                    if (rtpl.propTop.expr == null || rtpl.propBottom.expr == null)
                        formulaOk &= VisEngine.SetTemplateFormula(rtpl, "Height", tran.NewHeight, tran.BeforeHeight) != null;
                }
                // Form templates are refreshed per entry. Widgets are refreshed once after the
                // loop, through the last template.
                if (rtpl.Info.Type == typeof(VisForm).FullName)
                    UndoManager.Refresh(rtpl);
            }
            if (rtpl.Info.Type != typeof(VisForm).FullName)
                UndoManager.Refresh(rtpl);
            PropertyBoxManager.UpdateAllGrids(false);
            if (!formulaOk) System.Windows.Forms.MessageBox.Show("Couldn't change one or more formulas to reflect the new size", "uVis");
            return true;
        }


        public bool Undo()
        {

            Template tpl = null;
            foreach (ResizeTransaction tran in transactions)
            {
                tpl = tran.tpl.LookUp();
                // Unlike the other undos, a template that is missing is skipped and the rest are
                // still restored. If every entry is skipped the final check throws.
                if (tpl == null) continue;

                // Uses the same index pairing of oldFormulas and valPropArray as the move undo.
                for (int i = 0; i < tran.oldFormulas.Length; i++)
                {
                    var formula = tran.oldFormulas[i];
                    if (tpl.valPropArray[i].Formula != formula)
                        VisEngine.SetTemplateFormula(tpl, tpl.valPropArray[i].Name, formula);
                }

                if (tpl.Info.Type == typeof(VisForm).FullName)
                    UndoManager.Refresh(tpl);
            }
            if (tpl.Info.Type != typeof(VisForm).FullName)
                UndoManager.Refresh(tpl);
            PropertyBoxManager.UpdateAllGrids(false);
            return true;
        }
    }

    /// <summary>
    /// Handles file renaming
    /// </summary>
    public class RenameFileCommand : ICommand
    {
        /// <summary>
        /// Destination path passed straight to File.Move. A relative name resolves against the
        /// current directory.
        /// </summary>
        string newLocation;
        string oldLocation;

        /// <summary>
        /// Creates a new rename file command (from file-explorer)
        /// </summary>
        /// <param name="file">File location</param>
        /// <param name="newNameWithExtension">New file name</param>
        public RenameFileCommand(string file, string newNameWithExtension)
        {
            oldLocation = file;
            newLocation = newNameWithExtension;
        }

        public bool Execute()
        {
            // When the source file does not exist, nothing is moved, yet the explorer is refreshed
            // and true is returned.
            if (File.Exists(oldLocation))
            {
                // File.Move throws when a file already exists at the destination, and that
                // exception is not handled in this method.
                File.Move(oldLocation, newLocation);
            }
            PropertyBoxManager.UpdateAllGrids(false);
            StudioBase.Explorer.UpdateExplorer();
            return true;
        }

        public bool Undo()
        {
            if (File.Exists(newLocation))
            {
                // Undo moves the file back under the same rule: a missing file is skipped and true
                // is still returned.
                File.Move(newLocation, oldLocation);
            }
            PropertyBoxManager.UpdateAllGrids(false);
            StudioBase.Explorer.UpdateExplorer();
            return true;
        }
    }

    /// <summary>
    /// Deletes a user-entered property
    /// </summary>
    public class RemovePropertyCommand : ICommand
    {
        string propName;
        Template template;
        /// <summary>
        /// The formula is captured in the constructor so Undo can recreate the property. It is null
        /// when the property was not found.
        /// </summary>
        string formula;

        /// <summary>
        /// Creates a new delete property command
        /// </summary>
        /// <param name="tpl">Template to delete property from</param>
        /// <param name="propName">Property Name</param>
        public RemovePropertyCommand(Template tpl, string propName)
        {
            this.template = tpl;
            this.propName = propName;
            PropInfo info;
            var prop = TplProperty.GetTemplateProperty(tpl, propName, out info);
            formula = prop == null ? null : prop.Formula;
        }

        public bool Execute()
        {
            // Every template keeps its Name, which the saved file's header line holds.
            if (propName.ToUpper() == "NAME")
                return false;
            // Re-resolves the template and keeps the result, so the command follows the template's
            // current instance.
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            var prop = TplProperty.GetTemplateProperty(template, propName, out info);
            // Fails when the property is not found or the engine refuses to delete it.
            if (prop != null && VisEngine.DeleteTemplateProperty(template, prop))
            {
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            else
                return false;
        }

        public bool Undo()
        {
            template = template.LookUp();
            if (template == null) return false;
            // Undo recreates the property by setting the saved formula under the same name.
            if (VisEngine.SetTemplateFormula(template, propName, formula) != null)
            {
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Creates a new property
    /// </summary>
    public class AddPropertyCommand : ICommand
    {
        string propName;
        string formula;
        /// <summary>
        /// The template that receives the property, re-resolved with LookUp at each Execute and
        /// Undo.
        /// </summary>
        Template template;
        /// <summary>
        /// Adds a new property set by the user
        /// </summary>
        /// <param name="template">Template to add property to</param>
        /// <param name="propName">The new property name</param>
        /// <param name="formula">New property formula</param>
        public AddPropertyCommand(Template template, string propName, string formula)
        {
            this.template = template;
            this.propName = propName;
            this.formula = formula;
        }

        public bool Execute()
        {
            template = template.LookUp();
            if (template == null) return false;
            // The field is overwritten with the unique name. Undo then deletes the name actually
            // used, and a redo tries that same name first. For example, "Size" becomes "Size1",
            // and the redo gets "Size1" again once it is free.
            propName = CreatePropertyName(template, propName);
            TplProperty prop = VisEngine.SetTemplateFormula(template, propName, formula);
            if (prop != null)
            {
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            else
                return false;
        }

        public bool Undo()
        {
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            var prop = TplProperty.GetTemplateProperty(template, propName, out info);
            if (prop != null && VisEngine.DeleteTemplateProperty(template, prop))
            {
                UndoManager.Refresh(template);
                TemplateHandler.SelectTemplate(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the name unchanged if DesignProperties lacks it. Otherwise it appends 1, 2 and
        /// so on to the original name, so with "Color" and "Color1" taken the result is "Color2".
        /// </summary>
        private string CreatePropertyName(Template template, string propName)
        {
            string name = propName;
            int i = 1;
            while (true)
            {
                if (!template.DesignProperties.ContainsKey(name))
                {
                    return name;
                }
                else
                {
                    name = propName + i;
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Changes property name of a user-entered property
    /// </summary>
    public class ChangePropertyNameCommand : ICommand
    {
        TplProperty tplProp;
        Template template;
        string oldName;
        /// <summary>
        /// Execute renames oldName to newName, and Undo looks the property up by newName and
        /// renames it back.
        /// </summary>
        string newName;

        /// <summary>
        /// Creates a new change name command
        /// </summary>
        /// <param name="tplProp">User-defined property</param>
        /// <param name="newName">New property name</param>
        public ChangePropertyNameCommand(TplProperty tplProp, string newName)
        {
            // The template and both names are stored so that Execute and Undo can find the
            // property again by name.
            this.tplProp = tplProp;
            this.template = tplProp.tpl;
            this.oldName = tplProp.Name;
            this.newName = newName;
        }

        public bool Execute()
        {
            // The comparison ignores case, so renaming Name or Type in any spelling is refused.
            if (oldName.ToUpper() == "NAME" || oldName.ToUpper() == "TYPE")
                return false;
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            // The property is found on the current template by its old name, and ChangeName
            // applies the rename.
            var prop = TplProperty.GetTemplateProperty(template, oldName, out info);
            return ChangeName(prop, oldName, newName);
        }

        public bool Undo()
        {
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            tplProp = TplProperty.GetTemplateProperty(template, newName, out info);
            return ChangeName(tplProp, newName, oldName);
        }

        /// <summary>
        /// Renames through the template that owns the property, then refreshes the form, updates
        /// the grids and reselects the template.
        /// </summary>
        private bool ChangeName(TplProperty property, string key, string value)
        {
            var tpl = property.tpl;
            if (VisEngine.RenameTemplateProperty(tpl, property, value))
            {
                UndoManager.Refresh(tpl);
                PropertyBoxManager.UpdateAllGrids(true);
                TemplateHandler.SelectTemplate(tpl);
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Sets a new property formula
    /// </summary>
    public class ChangePropertyCommand : ICommand
    {
        TplProperty property;
        string propName;
        Template template;
        string oldFormula;
        /// <summary>
        /// Execute applies newFormula and Undo applies oldFormula, after finding the property again
        /// by propName.
        /// </summary>
        string newFormula;

        /// <summary>
        /// Constructs a change property command
        /// </summary>
        /// <param name="property">The property to change</param>
        /// <param name="oldFormula">The old formula</param>
        /// <param name="newFormula">The new formula</param>
        public ChangePropertyCommand(TplProperty property, string oldFormula, string newFormula)
        {
            this.property = property;
            this.propName = property.Name;
            // The name and template are kept so each run finds the property again rather than
            // reusing this object.
            this.template = property.tpl;
            this.oldFormula = oldFormula;
            this.newFormula = newFormula;
        }

        public bool Execute()
        {
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            property = TplProperty.GetTemplateProperty(template, propName, out info);
            // Fails when the property cannot be found or the engine returns null for the new
            // formula.
            if (property == null || ChangeProperty(property, newFormula) == null)
                return false;
            else
            {
                UndoManager.Refresh(template);
                PropertyBoxManager.UpdateAllGrids(false);
                PropertyBoxManager.UpdateRichText(property);
                // Changing a form's Name in any case also refreshes the explorer.
                if (template is FormTemplate && (propName.ToUpper() == "NAME"))
                    StudioBase.Explorer.UpdateExplorer();
                return true;
            }
        }

        public bool Undo()
        {
            template = template.LookUp();
            if (template == null) return false;
            PropInfo info;
            property = TplProperty.GetTemplateProperty(template, propName, out info);
            if (property == null || ChangeProperty(property, oldFormula) == null)
                return false;
            else
            {
                UndoManager.Refresh(template);
                PropertyBoxManager.UpdateAllGrids(false);
                PropertyBoxManager.UpdateRichText(property);
                if (template is FormTemplate && (propName.ToUpper() == "NAME"))
                    StudioBase.Explorer.UpdateExplorer();
                return true;
            }
        }

        /// <summary>
        /// Sets the formula on the property's own template and name. It returns null when the
        /// engine rejects the formula, and both callers treat that as failure.
        /// </summary>
        private TplProperty ChangeProperty(TplProperty property, string value)
        {
            Template tpl = property.tpl;
            string name = property.Name;
            return VisEngine.SetTemplateFormula(tpl, name, value);
        }
    }

    /// <summary>
    /// Changes template type
    /// </summary>
    public class ChangeTemplateTypeCommand : ICommand
    {
        Template template;
        string oldType;
        /// <summary>
        /// oldType is supplied by the caller, not read from the template, and Undo sets it back.
        /// </summary>
        string newType;

        /// <summary>
        /// Construct a new change template type command
        /// </summary>
        /// <param name="template">The template</param>
        /// <param name="oldType">The old type</param>
        /// <param name="newType">The new type</param>
        public ChangeTemplateTypeCommand(Template template, string oldType, string newType)
        {
            this.template = template;
            this.oldType = oldType;
            this.newType = newType;
        }

        public bool Execute()
        {
            template = template.LookUp();
            if (template == null) return false;
            return ChangeTemplateType(template, newType);
        }

        public bool Undo()
        {
            template = template.LookUp();
            if (template == null) return false;
            return ChangeTemplateType(template, oldType);
        }

        /// <summary>
        /// Shared by Execute and Undo. It refreshes the form and all grids only when the engine
        /// accepts the type change.
        /// </summary>
        private bool ChangeTemplateType(Template template, string value)
        {
            if (VisEngine.ChangeTemplateType(template, value))
            {
                UndoManager.Refresh(template);
                PropertyBoxManager.UpdateAllGrids(true);
                return true;
            }
            else
                return false;
        }
    }
}
