/*
 * Applies and reverts a resize of one or more templates. Each ResizeTransaction holds the before
 * and current position and size, plus the formulas from before the resize. Execute resolves each
 * template with LookUp, works out which edge moved, and writes numeric values for that edge and
 * its width or height. Undo writes back all six recorded formulas. Templates that no longer
 * resolve are skipped, and both refresh undo state from the first transaction, so the list must
 * not be empty.
 */
using System.Collections.Generic;
using StudioBase;
using VisTool;
using VisTool.VisEngine;
using WinStudio.VisDesigner;
using WinStudio.VisPropertyBox;

namespace WinStudio
{
    public class TemplatesResizedCommand : ICommand
    {
        private List<ResizeTransaction> transactions;

        public TemplatesResizedCommand(List<ResizeTransaction> transactions)
        {
            this.transactions = transactions;
        }

        public void Execute()
        {
            // Iterate over templates transaction
            foreach (ResizeTransaction transaction in transactions)
            {
                // Find a corresponding template
                Template template = transaction.Template.LookUp();
                // Check if template has been found
                if (template != null)
                {
                    // Right and bottom edges are derived as position plus size; for example, Left
                    // 10 and Width 100 give a right edge of 110.
                    int oldRight = transaction.BeforeLeft + transaction.BeforeWidth;
                    int newRight = transaction.CurrentLeft + transaction.CurrentWidth;
                    int oldBottom = transaction.BeforeTop + transaction.BeforeHeight;
                    // Only the first differing edge, in the order left, top, right, bottom, is
                    // written. A corner drag that moves both left and top updates Left and Width
                    // but not Top and Height.
                    int newBottom = transaction.CurrentTop + transaction.CurrentHeight;

            // Update Left and width.
                    if (transaction.BeforeLeft != transaction.CurrentLeft)
                    {
                        // With neither Left nor Width present, a Width property holding the new
                        // width is created before the values are changed.
                        if (template.PropLeft == null && template.PropWidth == null)
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, "Width", transaction.CurrentWidth.ToString());
                        }
                        Utility.ChangeExpressionValue(template.PropLeft, transaction.CurrentLeft);
                        Utility.ChangeExpressionValue(template.PropWidth, transaction.CurrentWidth);
                    }
                    //Update Top and height.
                    else if (transaction.BeforeTop != transaction.CurrentTop)
                    {
                        if (template.PropTop == null && template.PropHeight == null)
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, "Height", transaction.CurrentHeight.ToString());
                        }
                        Utility.ChangeExpressionValue(template.PropTop, transaction.CurrentTop);
                        Utility.ChangeExpressionValue(template.PropHeight, transaction.CurrentHeight);
                    }
                    //Update Right and width.
                    else if (oldRight != newRight)
                    {
                        if (template.PropRight == null && template.PropWidth == null)
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, "Width", transaction.CurrentWidth.ToString());
                        }
                        // For example, Left 10, Width 100 resized to Width 120 with Left unchanged
                        // moves the right edge from 110 to 130, so Right becomes 130 and Width
                        // becomes 120.
                        Utility.ChangeExpressionValue(template.PropRight, newRight);
                        Utility.ChangeExpressionValue(template.PropWidth, transaction.CurrentWidth);
                    }
                    //Update Bottom and height.
                    else if (oldBottom != newBottom)
                    {
                        if (template.PropBottom == null && template.PropHeight == null)
                        {
                            VisEngine.CreateOrSetTemplateProperty(template, "Height", transaction.CurrentHeight.ToString());
                        }
                        Utility.ChangeExpressionValue(template.PropBottom, newBottom);
                        Utility.ChangeExpressionValue(template.PropHeight, transaction.CurrentHeight);
                    }
                }
            }

            // Update bundle and gui
            Template _tpl = transactions[0].Template;
            // The refresh uses the first transaction's stored template, not a looked-up one.
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
        }

        public void Undo()
        {
            foreach (ResizeTransaction transaction in transactions)
            {
                Template template = transaction.Template.LookUp();

                if (template != null)
                {
                    // All six recorded formulas are written back regardless of which edge moved,
                    // so the template's position and size formulas return to their state before
                    // the resize.
                    VisEngine.CreateOrSetTemplateProperty(template, "Left", transaction.LeftFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Right", transaction.RightFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Top", transaction.TopFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Bottom", transaction.BottomFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Width", transaction.WidthFormula);
                    VisEngine.CreateOrSetTemplateProperty(template, "Height", transaction.HeightFormula);
                }
            }

            // Update bundle and gui
            Template _tpl = transactions[0].Template;
            UndoManager.Refresh(_tpl);
            PropertyBoxManager.UpdateAllGrids();
        }
    }
}
