using System;
using System.Drawing;
using VisTool;

namespace WinStudio
{
    /// <summary>
    /// provides utility static methods commonly used
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// True in any of the three design modes.
        /// </summary>
        public static bool IsDesignMode()
        {

            bool is_in_design_time = (VisEngine.InteractionMode == VisEngine.interactionModeType.MODE_DESIGN);
            bool is_in_image_design_time = (VisEngine.InteractionMode == VisEngine.interactionModeType.MODE_IMAGE_DESIGN);
            bool is_in_template_design_time = (VisEngine.InteractionMode == VisEngine.interactionModeType.MODE_TEMPLATE_DESIGN);

            bool result = is_in_design_time || is_in_image_design_time || is_in_template_design_time;

            return result;
        }

        /// <summary>
        /// Writes a new integer into the constant token of a formula and stores the property again;
        /// formulas of any other shape are left unchanged.
        /// </summary>
        public static void ChangeExpressionValue(TemplateProperty property, int value)
        {
            if (property == null || property.expr == null) return;

            Expression expression = property.expr;
            if (expression is TypeConvert)
            {
                TypeConvert conversion = (TypeConvert)expression;
                if (conversion.e is Constant<int>)
                {
                    Constant<int> intConstant = (Constant<int>)conversion.e;
                    intConstant.token.val = value.ToString();
                    // The formula text is rebuilt from the changed tokens, so any text around the
                    // constant is kept.
                    VisEngine.CreateOrSetTemplateProperty(property.tpl, property.Name, VisTool.Parser.GetFormulaFromTokens(property.startChain).Trim());
                }
                else if (conversion.e is UnOp)
                {
                    UnOp unop = (UnOp)conversion.e;
                    if (unop.e1 is Constant<int>)
                    {
                        Constant<int> intConstant = (Constant<int>)unop.e1;
                        intConstant.token.val = value.ToString();
                        // For a unary form only the bare number is stored, so the operator in the
                        // formula is dropped.
                        VisEngine.CreateOrSetTemplateProperty(property.tpl, property.Name, value.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Only a type conversion of a plain integer constant counts as simple; a missing property
        /// or formula counts as not complex.
        /// </summary>
        public static bool IsComplexFormula(TemplateProperty property)
        {
            if (property == null || property.expr == null) return false;

            Expression expression = property.expr;
            if (expression is TypeConvert)
            {
                TypeConvert conversion = (TypeConvert)expression;
                if (conversion.e is Constant<int>) return false;
            }
            return true;
        }

        // returns true, if the distance between points is greater than 5; else returns false.
        public static bool IsDragMovement(Point p1, Point p2)
        {
            // Example: from (0,0) to (3,4) the distance is exactly 5, which is not yet a drag.
            double distance = Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
            return distance > 5;
        }

        /// <param name="container">container to search in</param>
        /// <param name="screenPoint">point in screen coordinates</param>
        /// <summary>
        /// used in "drag" method while dragging thumb on screen
        /// finds the innermost container that holds some absolute point
        /// </summary>
        public static VisTool.ContainerComponent FindContainer(VisTool.ContainerComponent container, Point screenPoint)
        {
            // find on which container screenPoint lies.
            for (int i = 0; i < container.visComponents.Length; i++)
            {
                // Only nested containers are searched; other components are skipped.
                VisTool.ContainerComponent c = container.visComponents[i] as VisTool.ContainerComponent;
                if (c != null)
                {
                    // The child's top-left is turned into screen coordinates so it can be compared
                    // with the screen point; edges count as inside.
                    Point p = c.GuiInstance.PointToScreen(new System.Drawing.Point(0, 0));
                    if (p.X <= screenPoint.X && (p.X + c.width) >= screenPoint.X && p.Y <= screenPoint.Y && (p.Y + c.height) >= screenPoint.Y)
                    {
                        // The first child that holds the point wins and the search goes deeper
                        // into it; with no hit the current container is returned.
                        return Utility.FindContainer(c, screenPoint);
                    }
                }
            }
            return container;
        }

        // called when components absolute position has changed
        /// <param name="instance">component to move</param>
        /// <param name="x">new left point</param>
        /// <param name="y">new top point</param>
        /// <param name="width">new width</param>
        /// <param name="height">new height</param>
        public static void MoveOnScreen(VisTool.VisComponent instance, int x, int y, int width, int height)
        {
            instance.Left = x;
            instance.Top = y;
            instance.Width = width;
            instance.Height = height;
        }

        public static void MoveOnScreen(VisTool.VisComponent instance, int x, int y)
        {
            instance.Left = x;
            instance.Top = y;
        }

        public static Rectangle GetRectangle(VisTool.VisComponent cmp)
        {
            // Y goes through RelativeY while X uses left as it is.
            return new Rectangle()
            {
                X = cmp.left,
                Y = cmp.RelativeY(cmp.top),
                Width = cmp.width,
                Height = cmp.height
            };
        }

        public static string GetRandomTemplateName(VisTool.FormTemplate frm, string typeName)
        {
            // try to append different integers until the name is unused
            int i = 1;
            // Numbering starts at 1 and goes on until a free name is found, so the first button is
            // "button1", and the loop always ends once a gap appears.
            while (true)
            {
                string nameToTry = typeName + i;
                VisTool.Template template;
                if (!frm.Templates.TryGetValue(nameToTry, out template))
                {
                    return nameToTry; // unique name has been formed (e.g.: button1, listbox3, etc)
                }
                i++;
            }
        }
    }
}
