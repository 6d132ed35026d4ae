/*
 * Wraps a parsed expression so its value is converted to the type a property needs: a primitive, a
 * Color, an enum member, a Font or an object array. Each Eval first evaluates the inner expression
 * with the same context, template and runtime state, then converts the result.
 */
namespace VisTool
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;

    public class PrimitiveTypeConverterExpr : Expression
    {
        public Expression e;
        public TargetType type;

        public PrimitiveTypeConverterExpr(Expression node, TargetType type)
        {
            e = node;
            this.type = type;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object operand = e.Eval(context, tpl, runtime);

            switch (type)
            {
                // Convert follows IConvertible rules: null gives false or zero, strings are parsed
                // with the current culture, and a double converted to Int rounds half to even,
                // e.g. 2.5 gives 2.
                case TargetType.Boolean:
                    return Convert.ToBoolean(operand);

                case TargetType.Double:
                    return Convert.ToDouble(operand);

                case TargetType.Int:
                    return Convert.ToInt32(operand);

                case TargetType.String:
                    return operand.ToString();

                case TargetType.DateTime:
                    return Convert.ToDateTime(operand);

                default:
                    return operand;
            }
        }

        public enum TargetType
        {
            Int,
            Boolean,
            DateTime,
            Double,
            String
        }
    }

    public class ColorConverterExpr : Expression
    {
        public Expression e;

        public ColorConverterExpr(Expression node, Token t)
        {
            e = node;
            token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object dynaVal = e.Eval(context, tpl, runtime);
            Color c = Color.White;

            // An array is read as red, green and blue from its first three elements, each 0 to
            // 255, with full opacity; FromArgb throws outside that range.
            if (dynaVal is object[])
            {
                object[] args = dynaVal as object[];
                c = Color.FromArgb(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]), Convert.ToInt32(args[2]));
                return c;
            }
            else
                if (dynaVal is string)
                {
                    // A string picks the first Color property whose name matches ignoring case,
                    // e.g. 'steelblue' gives Color.SteelBlue; First throws when none matches.
                    PropertyInfo pi = typeof(Color).GetProperties()
                        .First(p => p.Name.ToUpperInvariant() == dynaVal.ToString().ToUpperInvariant()); 

                    c = (Color)pi.GetValue(null, null);
                }
            // Any other value leaves the default white.
            return c;
        }
    }

    public class EnumConverterExpr : Expression
    {
        public Expression e;
        private Type enumType;

        public EnumConverterExpr(Expression node, Type enumType)
        {
            e = node;
            this.enumType = enumType;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object dynaVal = e.Eval(context, tpl, runtime);
            // Parsing ignores case and also accepts comma-separated names for flags enums or a
            // numeric string; an unknown name throws.
            return Enum.Parse(enumType, dynaVal.ToString(), true);
        }
    }

    public class FontConverterExpr : Expression
    {
        public Expression e;

        public FontConverterExpr(Expression node, Token t)
        {
            e = node;
            token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object dynaVal = e.Eval(context, tpl, runtime);

            object[] args = dynaVal as object[];
            // Expects an array holding the family name then the size; the size is in points, the
            // Font constructor's default unit.
            System.Drawing.Font font = new System.Drawing.Font(args[0].ToString(), (float)Convert.ToDouble(args[1]));

            return font;
        }
    }

    public class ObjectArrayConverterExpr : Expression
    {
        public List<Expression> e;

        public ObjectArrayConverterExpr(List<Expression> nodes, Token t)
        {
            e = nodes;
            token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object[] ret = new object[e.Count];
            // Elements are evaluated in list order, so their side effects follow that order and
            // each result index matches its expression's index.
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = e[i].Eval(context, tpl, runtime);
            }
            return ret;
        }
    }
}
