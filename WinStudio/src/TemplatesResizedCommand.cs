/*
 * Applies a batch of resizes and undoes them together. Each ResizeTransaction carries before and
 * current bounds and the formulas held before the resize. For each found template, Execute updates
 * only the first changed edge in the order left, top, right, bottom, together with the matching
 * size. When neither that edge nor the size property exists, it first writes the size as a
 * literal. Undo writes all six saved formulas back, and each pass ends with one refresh through
 * the first transaction.
 */
using VisTool;
using System.Collections.Generic;
using WinStudio.VisDesigner;

namespace WinStudio {
    public class TemplatesResizedCommand : ICommand {
        private List<ResizeTransaction> transactions;
        public TemplatesResizedCommand(List<ResizeTransaction> transactions) {
            this.transactions = transactions;
        }
        public void Execute() {
            Template t;
            int btmRight, currBtmRight;
            int bottom, currBottom;
            foreach (ResizeTransaction transaction in this.transactions) {
                t = transaction.Template.LookUp();
                if (t != null) {
                    // These are the right edges: with before left 10, width 100 and current left
                    // 10, width 130, the values are 110 and 140. Left and top match, so the right
                    // branch sets Right to 140 and Width to 130.
                    btmRight = transaction.BeforeLeft + transaction.BeforeWidth;
                    currBtmRight = transaction.CurrentLeft + transaction.CurrentWidth;
                    bottom = transaction.BeforeTop + transaction.BeforeHeight;
                    currBottom = transaction.CurrentTop + transaction.CurrentHeight;
                    // The else-if chain handles one edge per template: a drag that moved both left
                    // and top updates only Left and Width.
                    if (transaction.BeforeLeft != transaction.CurrentLeft) {
                        // Without Left or Width on the template, the new width is written as a
                        // literal formula before the expression updates.
                        if (t.PropLeft == null && t.PropWidth == null) {
                            VisEngine.SetTemplateFormula(t, "Width", transaction.CurrentWidth.ToString());
                        }
                        Utility.ChangeExpressionValue(t.PropLeft, transaction.CurrentLeft);
                        Utility.ChangeExpressionValue(t.PropWidth, transaction.CurrentWidth);
                    } else if (transaction.BeforeTop != transaction.CurrentTop) {
                        if (t.PropTop == null && t.PropHeight == null) {
                            VisEngine.SetTemplateFormula(t, "Height", transaction.CurrentHeight.ToString());
                        }
                        Utility.ChangeExpressionValue(t.PropTop, transaction.CurrentTop);
                        Utility.ChangeExpressionValue(t.PropHeight, transaction.CurrentHeight);
                    } else if (btmRight != currBtmRight) {
                        if (t.PropRight == null && t.PropWidth == null) {
                            VisEngine.SetTemplateFormula(t, "Width", transaction.CurrentWidth.ToString());
                        }
                        // Right gets the computed right edge, not a width.
                        Utility.ChangeExpressionValue(t.PropRight, currBtmRight);
                        Utility.ChangeExpressionValue(t.PropWidth, transaction.CurrentWidth);
                    } else if (bottom != currBottom) {
                        if (t.PropBottom == null && t.PropHeight == null) {
                            VisEngine.SetTemplateFormula(t, "Height", transaction.CurrentHeight.ToString());
                        }
                        Utility.ChangeExpressionValue(t.PropBottom, currBottom);
                        Utility.ChangeExpressionValue(t.PropHeight, transaction.CurrentHeight);
                    }
                }
            }
            // The list must not be empty, because element 0 supplies the template for the refresh.
            UndoManager.Refresh(this.transactions[0].Template);
        }
        public void Undo() {
            Template t;
            foreach (ResizeTransaction transaction in this.transactions) {
                t = transaction.Template.LookUp();
                if (t != null) {
                    VisEngine.SetTemplateFormula(t, "Left", transaction.LeftFormula);
                    VisEngine.SetTemplateFormula(t, "Right", transaction.RightFormula);
                    VisEngine.SetTemplateFormula(t, "Top", transaction.TopFormula);
                    VisEngine.SetTemplateFormula(t, "Bottom", transaction.BottomFormula);
                    VisEngine.SetTemplateFormula(t, "Width", transaction.WidthFormula);
                    VisEngine.SetTemplateFormula(t, "Height", transaction.HeightFormula);
                }
            }
            UndoManager.Refresh(this.transactions[0].Template);
        }
    }
}
