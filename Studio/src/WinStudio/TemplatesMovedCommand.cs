/*
 * Applies and reverts a move of one or more templates. Each move is described by a MoveTransaction
 * carrying the current edge values, the formulas from before the move and the target container.
 * Execute resolves each template with LookUp and writes the four edge values and the canvas. Undo
 * writes back the recorded edge and canvas formulas. Templates that no longer resolve are skipped,
 * and both refresh undo state from the first transaction, so the list must not be empty.
 */
using System.Collections.Generic;
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisDesigner;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class TemplatesMovedCommand : ICommand
    {
        private List<MoveTransaction> transactions;

        public TemplatesMovedCommand(List<MoveTransaction> transactions)
        {
            this.transactions = transactions;
        }

        public void Execute()
        {
            foreach (MoveTransaction transaction in transactions)
            {
                Template template = transaction.Template.LookUp();
                if (template != null)
                {
                    // All four edges are written from the transaction, whether or not each one
                    // changed.
                    Utility.ChangeExpressionValue(template.PropLeft, transaction.CurrentLeft);
                    Utility.ChangeExpressionValue(template.PropTop, transaction.CurrentTop);
                    Utility.ChangeExpressionValue(template.PropRight, transaction.CurrentRight);
                    Utility.ChangeExpressionValue(template.PropBottom, transaction.CurrentBottom);

                    // With no container recorded, Canvas is not touched. A form container removes
                    // Canvas, and any other container becomes the Canvas formula through its name.
                    if (transaction.Container != null)
                    {
                        if (transaction.Container is FormTemplate)
                        {
                            VisEngine.DeleteTemplateProperty(template, "Canvas");
                        }
                        else
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, "Canvas", transaction.Container.Name);
                        }
                    }
                }
            }

            // Update bundle and gui
            Template _tpl = transactions[0].Template;
            // The refresh uses the stored template from the first transaction, not a looked-up
            // one.
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
        }


        public void Undo()
        {
            foreach (MoveTransaction transaction in transactions)
            {
                Template template = transaction.Template.LookUp();
                if (template != null)
                {
                    // Undo restores formulas rather than numbers, so edges that were given as
                    // expressions get those expressions back.
                    VisEngine.CreateOrSetTemplateProperty(template, "Left", transaction.LeftFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Right", transaction.RightFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Top", transaction.TopFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Bottom", transaction.BottomFormula);
                    // A form template never has a Canvas, and an empty recorded Canvas means the
                    // template was on the form, so it is removed instead of restored.
                    if (template is FormTemplate || string.IsNullOrEmpty(transaction.CanvasFormula))
                    {
                        VisEngine.DeleteTemplateProperty(template, "Canvas");
                    }
                    else
                    {
                        VisEngine.CreateOrSetTemplateProperty(template, "Canvas", transaction.CanvasFormula);
                    }
                }
            }

            // Update bundle and gui
            Template _tpl = transactions[0].Template;
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
        }
    }
}
