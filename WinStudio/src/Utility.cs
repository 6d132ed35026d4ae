/*
 * Static helpers for the designer. They test the engine's interaction mode, rewrite a property
 * formula that is a single int constant, tell a drag from a click, find the container control
 * under a point, set instance bounds and pick unused template names. ChangeExpressionValue edits
 * only the formula shape for which IsComplexFormula returns false. HasContainer and FindContainer
 * use the same scan, so for the same instance list HasContainer is true exactly when FindContainer
 * returns non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisTool;
using System.Windows.Forms;
using System.Windows;
using WinStudio.VisToolbox;
using System.Drawing;
using WinStudio.Docking;
using WinStudio.VisProperties;
using WinStudio.VisDesigner;
using System.Windows.Media;

namespace WinStudio
{
    public class Utility
    {

        /// <summary>
        /// Checks whether the engine is in one of the design interaction modes
        /// </summary>
        /// <returns></returns>
        public static bool IsDesignMode()
        {
                bool clickedInForm = VisEngine.InteractionMode == VisEngine.interactionModeType.NORMAL_DESIGNMODE;
                bool clickedInParent = VisEngine.InteractionMode == VisEngine.interactionModeType.PARENT_IN_FOCUS;
                bool clickedOutside =  VisEngine.InteractionMode == VisEngine.interactionModeType.OUTSIDE;

                // Only these three modes count as design mode; every other interaction mode
                // returns false.
                return clickedInForm || clickedInParent || clickedOutside;
        }

        /// <summary>
        /// Sets the value of a constant int formula of the property and updates the template's formula
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        public static void ChangeExpressionValue(TemplateProperty property, int value)
        {
            // A missing property or expression leaves the template unchanged.
            if (property == null || property.expr == null)
            {
                return;
            }

            Expression expression = property.expr;
            // Only a PrimitiveTypeConverterExpr whose e is a Constant<int> is edited; any other
            // formula shape is silently ignored.
            if (expression is PrimitiveTypeConverterExpr)
            {
                PrimitiveTypeConverterExpr primitiveExpression = (PrimitiveTypeConverterExpr)expression;
                if (primitiveExpression.e is Constant<int>)
                {
                    Constant<int> constantInt = (Constant<int>)primitiveExpression.e;
                    constantInt.token.val = value.ToString();   //important step in order to avoid state corruption (ExpressionValue, token_value)
                    Template template = property.tpl;
                    string propertyName = property.Name;
                    // The formula text is rebuilt from the tokens after the token value is set, so
                    // it already carries the new number; for example value 120 yields a formula
                    // built with "120", which is then written back to the template under the
                    // property's name.
                    string newformula = VisEngine.GetFormulaFromTokens(property).Trim();
                    VisEngine.SetTemplateFormula(template, propertyName, newformula);
                }
            }           
        }

        /// <summary>
        /// Returns false for a null property or expression, and for a converter wrapping
        /// Constant&lt;int&gt;, which is the only shape ChangeExpressionValue edits; every other
        /// expression returns true.
        /// </summary>
        public static bool IsComplexFormula(TemplateProperty property)
        {
            if(property == null || property.expr == null){
                return false;
            }
            Expression expression = property.expr;

            if (expression is PrimitiveTypeConverterExpr)
            {
                PrimitiveTypeConverterExpr primitiveExpression = (PrimitiveTypeConverterExpr)expression;
                if (primitiveExpression.e is Constant<int>)
                    return false;
            }
            return true;
        }

        public static bool IsDragMovement(System.Drawing.Point p1, System.Drawing.Point p2)
        {
            // Euclidean distance between the two points: (0,0) to (3,4) is exactly 5 and is not a
            // drag, while (0,0) to (4,4) is about 5.66 and is.
            double distance = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
            return distance > 5.0f;
        }

        public static bool HasContainer(System.Windows.Forms.Form form, System.Drawing.Point point)
        {
            SelectionBox box = SelectionBox.Instance();
            List<VisComponent> instances = Hook.GetInstances(form, point);
            foreach(VisComponent instance in instances){
                // Instances already in the selection box and shapes are skipped, so a selected
                // control under the pointer is never reported as its own container.
                if (!box.GetInstances().Contains(instance) && !instance.IsShape)
                {
                    Control c = instance.guiInstance;
                    // IsSubclassOf is strict, so only types derived from ContainerControl or Panel
                    // match (a Form does, as it derives from ContainerControl), not those two
                    // classes themselves.
                    bool container = c.GetType().IsSubclassOf(typeof(ContainerControl)) || c.GetType().IsSubclassOf(typeof(Panel));
                    if (container)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first qualifying instance in the order Hook.GetInstances lists them, or null
        /// when none qualifies.
        /// </summary>
        public static VisComponent FindContainer(System.Windows.Forms.Form form, System.Drawing.Point point)
        {
            SelectionBox box = SelectionBox.Instance();
            List<VisComponent> instances = Hook.GetInstances(form, point);
            foreach(VisComponent instance in instances){
                if (!box.GetInstances().Contains(instance) && !instance.IsShape)
                {
                    Control c = instance.guiInstance;
                    bool container = c.GetType().IsSubclassOf(typeof(ContainerControl)) || c.GetType().IsSubclassOf(typeof(Panel));
                    if (container)
                    {
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the bounds with no range or null checks; the overload below changes only the
        /// position and keeps the size.
        /// </summary>
        public static void MoveOnScreen(VisComponent instance, int x, int y, int width, int height)
        {
            instance.Left = x;
            instance.Top = y;
            instance.Width = width;
            instance.Height = height;
        }

        public static void MoveOnScreen(VisComponent instance, int x, int y)
        {
            instance.Left = x;
            instance.Top = y;
        }

        public static Rectangle GetRectangle(VisComponent instance)
        {
            return new Rectangle(){X = instance.Left, Y = instance.Top, Width = instance.Width, Height = instance.Height};
        }


        /**
         * Gets an unused name such as rectangle1 for a template
         * */
        static public string GetRandomTemplateName(FormTemplate frm, String typeName)
        {
            // Counts up from 1 until the name is not a key in frm.Templates; with rectangle1 and
            // rectangle2 taken, "rectangle" gives rectangle3. The result is deterministic, not
            // random.
            int i = 1;
            while (true)
            {
                Template prev;
                string val = typeName + i;
                if (!frm.Templates.TryGetValue(val, out prev))
                {
                    return val;
                }

                i++;
            }
        }
    }
}
