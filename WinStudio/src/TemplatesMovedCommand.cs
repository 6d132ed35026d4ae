/*
 * Applies a batch of moves and undoes them together. Each MoveTransaction carries the new edge
 * values, the target container and the formulas held before the move. Execute writes the four new
 * edges into each found template's existing expressions and updates Canvas. Undo writes the five
 * saved formulas back. Templates whose LookUp is null are skipped, and a single refresh at the end
 * uses the first transaction's template, so the list must not be empty.
 */
using VisTool;
using System;
using System.Collections.Generic;
using WinStudio.VisDesigner;

namespace WinStudio {
    public class TemplatesMovedCommand : ICommand {
        private List<MoveTransaction> transactions;
        public TemplatesMovedCommand(List<MoveTransaction> transactions) {
            this.transactions = transactions;
        }
        public void Execute() {
            Template t;
            foreach (MoveTransaction transaction in this.transactions) {
                t = transaction.Template.LookUp();
                if (t != null) {
                    Utility.ChangeExpressionValue(t.PropLeft, transaction.CurrentLeft);
                    Utility.ChangeExpressionValue(t.PropTop, transaction.CurrentTop);
                    Utility.ChangeExpressionValue(t.PropRight, transaction.CurrentRight);
                    Utility.ChangeExpressionValue(t.PropBottom, transaction.CurrentBottom);
                    if (transaction.Container != null) {
                        // Canvas is touched only when the target isn't the form, or a Canvas
                        // property already exists. Moving onto the form with no Canvas writes
                        // nothing; with Canvas it is cleared; any other container's name is
                        // written.
                        if (!transaction.Container.Equals(t.FormTpl) || t.Properties.ContainsKey("Canvas")) {
                            if (transaction.Container.Equals(t.FormTpl)) {
                                VisEngine.SetTemplateFormula(t, "Canvas", "");
                            } else {
                                VisEngine.SetTemplateFormula(t, "Canvas", transaction.Container.Name);
                            }
                        }
                    }
                }
            }
            // One refresh covers the whole batch and assumes all templates share the first one's
            // form.
            UndoManager.Refresh(this.transactions[0].Template);
        }
        public void Undo() {
            Template t;
            foreach (MoveTransaction transaction in this.transactions) {
                t = transaction.Template.LookUp();
                if (t != null) {
                    VisEngine.SetTemplateFormula(t, "Left", transaction.LeftFormula);
                    VisEngine.SetTemplateFormula(t, "Right", transaction.RightFormula);
                    VisEngine.SetTemplateFormula(t, "Top", transaction.TopFormula);
                    VisEngine.SetTemplateFormula(t, "Bottom", transaction.BottomFormula);
                    VisEngine.SetTemplateFormula(t, "Canvas", transaction.CanvasFormula);
                }
            }
            UndoManager.Refresh(this.transactions[0].Template);
        }
    }
}
