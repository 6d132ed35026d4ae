/*
 * Evaluates the nodes of a parsed script tree against a control instance, its template and the
 * runtime state. Depending on the node, Eval returns a plain value, a control instance, a row
 * reference, a method to call or a piece of SQL text. Most nodes evaluate their children first and
 * then write their own token into the shared VisEngine.curExprToken, so after a child returns the
 * shared token points back at the node doing the work; FunctionCall also sets
 * VisEngine.curTemplate, and Subscript briefly sets VisEngine.leftPath. Operator nodes coerce
 * loosely typed operands by their runtime type or their text before computing. Member access
 * produces a MethodObject that FunctionCall invokes, row navigation carries DataRows from control
 * instances through RecordRef values to fields or other instances, and the SQL nodes pass
 * StringBuilder fragments upward, each wrapping or extending the text its child returned.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Data;

namespace VisTool
{
    /// <summary>
    /// Conditional expression: only the branch picked by the condition is evaluated, so the other
    /// branch's side effects and errors never happen.
    /// </summary>
    public class CondExpr : Expression
    {
        public Expression condition;
        public Expression expTrue;
        public Expression expFalse;

        public CondExpr(Expression econdition, Expression etrue, Expression efalse, Token t)
        {
            condition = econdition;
            expTrue = etrue;
            expFalse = efalse;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            bool cond = false;
            object condValue = this.condition.Eval(context, tpl, runtime);
            // The condition's own evaluation may have overwritten the shared token, so it is set
            // back to this node before the conversion, which can throw.
            VisEngine.curExprToken = token;
            // Convert.ToBoolean accepts booleans, numbers (non-zero is true) and the strings
            // "True"/"False" in any case; other text such as "1" or "yes" throws FormatException.
            cond = Convert.ToBoolean(condValue);
            if (cond)
                return expTrue.Eval(context, tpl, runtime);
            else
                return expFalse.Eval(context, tpl, runtime);
        }
    }

    /// <summary>
    /// Binary operator: each operand is classified into a TypeCode, and the pair of codes picks how
    /// the operator computes, falling back to Int32 arithmetic when neither side is a double or a
    /// date.
    /// </summary>
    public class BinOp : Expression
    {

        /// <summary>
        /// Text of an unrecognised operand counts as an integer only if it is all digits, and as a
        /// double if it is only digits and dots such as "3.5"; a sign or exponent means no match,
        /// so "-5" stays Object.
        /// </summary>
        private static Regex regexInteger = new Regex(@"^\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex regexDouble = new Regex(@"^[\d\.]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        //只读变量: 这个变量的值在构造函数中初始化以后就不能够再发生改变，否则编译器会报错
        public readonly Operator op;
        public readonly Expression eLeft;
        public readonly Expression eRight;
        public BinOp(Operator op, Expression e1, Expression e2, Token t)
        {
            this.op = op;
            eLeft = e1;
            eRight = e2;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {

            // Both operands are always evaluated before the operator is looked at, so And and Or
            // do not short-circuit: the right side runs even when the left side already decides
            // the result.
            object v1 = this.eLeft.Eval(context, tpl, runtime);
            object v2 = this.eRight.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;

            //处理左右两边的变量值,根据其具体类型执行不同的运算,默认类型为object
            TypeCode c1 = TypeCode.Object, c2 = TypeCode.Object;
            // Only int, double, string, DateTime and bool are recognised directly; long, decimal,
            // float and other types stay Object and are classified by their text below.
            if (v1 is int)
                c1 = TypeCode.Int32;
            else if (v1 is double)
                c1 = TypeCode.Double;
            else if (v1 is string)
                c1 = TypeCode.String;
            else if (v1 is DateTime)
                c1 = TypeCode.DateTime;
            else if (v1 is bool)
                c1 = TypeCode.Boolean;
            if (v2 is int)
                c2 = TypeCode.Int32;
            else if (v2 is double)
                c2 = TypeCode.Double;
            else if (v2 is string)
                c2 = TypeCode.String;
            else if (v2 is DateTime)
                c2 = TypeCode.DateTime;
            else if (v2 is bool)
                c2 = TypeCode.Boolean;

            // Object operands are reclassified by their text, so a long 5 becomes Int32. Strings
            // are not retested, so "12" stays String. A null operand reaches ToString here and
            // throws NullReferenceException.
            if (c1 == TypeCode.Object)
            {
                if (regexInteger.IsMatch(v1.ToString()))
                    c1 = TypeCode.Int32;
                else if (regexDouble.IsMatch(v1.ToString()))
                    c1 = TypeCode.Double;
            }

            if (c2 == TypeCode.Object)
            {
                if (regexInteger.IsMatch(v2.ToString()))
                    c2 = TypeCode.Int32;
                else if (regexDouble.IsMatch(v2.ToString()))
                    c2 = TypeCode.Double;
            }

            switch (op)
            {
                // Tests run in order: both doubles, then either side a date, then either side a
                // double, then integers. For example 1 + 2.5 gives 3.5, and 1 + "2" gives 3 as an
                // int, but "a" + "b" throws FormatException, because text joins only with
                // StrConcat.
                case Operator.Add:

                    if (c1 == TypeCode.Double && c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) + Convert.ToDouble(v2);
                    }
                    else if (c1 == TypeCode.DateTime || c2 == TypeCode.DateTime)
                    {
                        if (c1 == TypeCode.DateTime)
                        {
                            return Convert.ToDateTime(v1).AddDays(Convert.ToDouble(v2));
                        }
                        else
                        {
                            // With the number on the left the sum is the same: 2 + date is the
                            // date two days later.
                            return Convert.ToDateTime(v2).AddDays(Convert.ToDouble(v1));
                        }
                    }
                    else if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) + Convert.ToDouble(v2);
                    }
                    else
                        return Convert.ToInt32(v1) + Convert.ToInt32(v2);

                // Same order of tests as Add, with the number subtracted as days when a date is
                // involved.
                case Operator.Sub:
                    if (c1 == TypeCode.Double && c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) - Convert.ToDouble(v2);
                    }
                    else if (c1 == TypeCode.DateTime || c2 == TypeCode.DateTime)
                    {
                        if (c1 == TypeCode.DateTime)
                        {
                            return Convert.ToDateTime(v1).AddDays(-Convert.ToDouble(v2));
                        }
                        else
                        {
                            // Here the operands are swapped: 3 - date gives the date minus three
                            // days, not a number.
                            return Convert.ToDateTime(v2).AddDays(-Convert.ToDouble(v1));
                        }
                    }
                    else if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) - Convert.ToDouble(v2);
                    }
                    else
                        return Convert.ToInt32(v1) - Convert.ToInt32(v2);
                // Always a double: 2 ^ 3 returns 8.0, not the integer 8.
                case Operator.Exp:
                    return System.Math.Pow(Convert.ToDouble(v1), Convert.ToDouble(v2));
                case Operator.Mul:
                    // Integers stay integers, 2 * 3 is the int 6, and a double on either side
                    // gives a double.
                    if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) * Convert.ToDouble(v2);
                    }
                    else
                        return Convert.ToInt32(v1) * Convert.ToInt32(v2);
                // And, Or and Xor convert both sides with Convert.ToBoolean, so 0 is false and 2
                // is true.
                case Operator.And:
                    return Convert.ToBoolean(v1) && Convert.ToBoolean(v2);
                case Operator.Or:
                    return Convert.ToBoolean(v1) || Convert.ToBoolean(v2);
                case Operator.Xor:
                    return Convert.ToBoolean(v1) ^ Convert.ToBoolean(v2);
                case Operator.Div:
                    // Two integers divide with truncation, 7 / 2 = 3, while 7 / 2.0 = 3.5; an
                    // integer zero divisor throws DivideByZeroException, and a double zero gives
                    // infinity or NaN.
                    if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                    {
                        return Convert.ToDouble(v1) / Convert.ToDouble(v2);
                    }
                    else
                        return Convert.ToInt32(v1) / Convert.ToInt32(v2);
                case Operator.Mod:
                    // Mod and IntDiv always convert to Int32, and Convert.ToInt32 rounds doubles
                    // half to even, so 7.5 \ 2 computes 8 / 2 = 4 and 2.5 mod 2 computes 2 % 2 =
                    // 0.
                    return Convert.ToInt32(v1) % Convert.ToInt32(v2);
                case Operator.IntDiv:
                    return Convert.ToInt32(v1) / Convert.ToInt32(v2);
                case Operator.Like:
                    // * is any text, ? one character, # one digit and [..] or [!..] a character
                    // list, compared ignoring case as "=" does.
                    return Regex.IsMatch(v1.ToString(), "^" + Regex.Escape(v2.ToString()).Replace(@"\*", ".*").Replace(@"\?", ".")
                        .Replace(@"\#", @"\d").Replace(@"\[!", "[^").Replace(@"\[", "[") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                case Operator.Eq:
                    {

                        // The common type goes by priority: any double, then any integer, then two
                        // dates, then two booleans, then any string; anything else stays Object
                        // and throws below.
                        TypeCode cType = TypeCode.Object;
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.Boolean && c2 == TypeCode.Boolean)
                            cType = TypeCode.Boolean;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;

                        // For example 1 = "1" picks Int32, but the codes differ, so
                        // object.Equals(1, "1") gives false; 1 = 1.0 picks Double and is true.
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                                // two integers, one held as another numeric type, compare as numbers
                                if (c1 == c2)
                                    return Convert.ToDouble(v1) == Convert.ToDouble(v2);
                                return object.Equals(v1, v2);
                            case TypeCode.Boolean:
                            case TypeCode.DateTime:
                                return object.Equals(v1, v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                // an integer and a double compare as numbers; other values compare as objects
                                if ((c1 == TypeCode.Int32 || c1 == TypeCode.Double) && (c2 == TypeCode.Int32 || c2 == TypeCode.Double))
                                    return Convert.ToDouble(v1) == Convert.ToDouble(v2);
                                return object.Equals(v1, v2);
                            case TypeCode.String:
                                // Strings compare ignoring case in the current culture. A date
                                // against text also lands here and compares the date's ToString
                                // output.
                                return string.Compare(v1.ToString(), v2.ToString(), true) == 0;
                            default:
                                // Reached by pairs with no common type, such as a bool and a date,
                                // or two objects whose text is not numeric.
                                throw new Exception("Cannot compare these types");
                        }

                    }
                // Mirrors Eq with the result negated, using the same type choice, so 1 <> "1" is
                // true.
                case Operator.Neq:
                    {
                        TypeCode cType = TypeCode.Object;
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.Boolean && c2 == TypeCode.Boolean)
                            cType = TypeCode.Boolean;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                // two integers, one held as another numeric type, compare as numbers
                                if (c1 == c2)
                                    return Convert.ToDouble(v1) != Convert.ToDouble(v2);
                                return !object.Equals(v1, v2);
                            case TypeCode.Boolean:
                            case TypeCode.DateTime:
                                return !object.Equals(v1, v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                // an integer and a double compare as numbers; other values compare as objects
                                if ((c1 == TypeCode.Int32 || c1 == TypeCode.Double) && (c2 == TypeCode.Int32 || c2 == TypeCode.Double))
                                    return Convert.ToDouble(v1) != Convert.ToDouble(v2);
                                return !object.Equals(v1, v2);
                            case TypeCode.String:
                                return !(string.Compare(v1.ToString(), v2.ToString(), true) == 0);
                            default:
                                throw new Exception("Cannot compare these types");
                        }
                    }
                // The type choice has no Boolean step, so comparing two booleans throws. With
                // Int32 chosen, both sides go through Convert.ToInt32: 2 > "1" is true, while 2 >
                // "abc" throws FormatException.
                case Operator.Gt:
                    {
                        TypeCode cType = TypeCode.Object;
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                return Convert.ToInt32(v1) > Convert.ToInt32(v2);
                            case TypeCode.DateTime:
                                return Convert.ToDateTime(v1) > Convert.ToDateTime(v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                return Convert.ToDouble(v1) > Convert.ToDouble(v2);
                            case TypeCode.String:
                                // Text compares ignoring case, so "b" > "A" is true.
                                return string.Compare(v1.ToString(), v2.ToString(), true) > 0;
                            default:
                                throw new Exception("Cannot compare these types");
                        }

                    }
                case Operator.Ge:
                    {
                        //eg: 1>=0.9 --> true
                        //eg: 1>='0'	  --> true
                        //eg: 1>=1.0 --> true
                        TypeCode cType = TypeCode.Object;
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                return Convert.ToInt32(v1) >= Convert.ToInt32(v2);
                            case TypeCode.DateTime:
                                return Convert.ToDateTime(v1) >= Convert.ToDateTime(v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                return Convert.ToDouble(v1) >= Convert.ToDouble(v2);
                            case TypeCode.String:
                                return string.Compare(v1.ToString(), v2.ToString(), true) >= 0;
                            default:
                                throw new Exception("Cannot compare these types");
                        }
                    }
                case Operator.Lt:
                    {
                        //eg: 1<1.0 --> false
                        //eg: 2<'3' --> true
                        TypeCode cType = TypeCode.Object;
                        // Same type choice as Gt and Ge.
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                return Convert.ToInt32(v1) < Convert.ToInt32(v2);
                            case TypeCode.DateTime:
                                return Convert.ToDateTime(v1) < Convert.ToDateTime(v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                return Convert.ToDouble(v1) < Convert.ToDouble(v2);
                            case TypeCode.String:
                                return string.Compare(v1.ToString(), v2.ToString(), true) < 0;
                            default:
                                throw new Exception("Cannot compare these types");
                        }
                    }
                case Operator.Le:
                    {
                        //eg: 1<=0.9 --> false
                        //eg: 1<='0' --> false
                        //eg: 1<=1.0 --> true
                        TypeCode cType = TypeCode.Object;
                        // Same type choice as Gt and Ge.
                        if (c1 == TypeCode.Double || c2 == TypeCode.Double)
                            cType = TypeCode.Double;
                        else if (c1 == TypeCode.Int32 || c2 == TypeCode.Int32)
                            cType = TypeCode.Int32;
                        else if (c1 == TypeCode.DateTime && c2 == TypeCode.DateTime)
                            cType = TypeCode.DateTime;
                        else if (c1 == TypeCode.String || c2 == TypeCode.String)
                            cType = TypeCode.String;
                        switch (cType)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                                return Convert.ToInt32(v1) <= Convert.ToInt32(v2);
                            case TypeCode.DateTime:
                                return Convert.ToDateTime(v1) <= Convert.ToDateTime(v2);
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                return Convert.ToDouble(v1) <= Convert.ToDouble(v2);
                            case TypeCode.String:
                                return string.Compare(v1.ToString(), v2.ToString(), true) <= 0;
                            default:
                                throw new Exception("Cannot compare these types");
                        }
                    }
                case Operator.StrConcat:

                    // Joins the default text of both sides, so 1 and 2 give "12", not 3.
                    return v1.ToString() + v2.ToString();

                default:
                    throw new Exception("Unknown binary operator");
            }
        }
    }

    /// <summary>
    /// Unary operator; Not converts with Convert.ToBoolean like And and Or.
    /// </summary>
    public class UnOp : Expression
    {

        public readonly Operator op;
        public readonly Expression e1;

        public UnOp(Operator op, Expression e1,Token t)
        {
            this.op = op;
            this.e1 = e1;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object value = this.e1.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;
            switch (op)
            {
                case Operator.Not:
                    return !Convert.ToBoolean(value);

                case Operator.Neg:
                    // Only double and decimal are negated as doubles. Every other type goes
                    // through Convert.ToInt32, so a float 2.5 becomes -2 after half-to-even
                    // rounding, and the string "2.5" throws FormatException. A null value throws
                    // at GetType.
                    switch (Type.GetTypeCode(value.GetType()))
                    {
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            return -Convert.ToDouble(value);

                        default:
                            return -Convert.ToInt32(value);
                    }

                default:
                    throw new Exception("Unknown unary operator");
            }
        }

    }
    /// <summary>
    /// Reads a GUI or shape property of the control instance that exp evaluates to, refreshing the
    /// property before reading it.
    /// </summary>
    public class ControlProperty : Expression
    {
        public PropertyInfo propGUI;
        public Expression exp;
        private Template template;
        public int propIndex=-1;

        public ControlProperty(Expression e, int indexTag, PropertyInfo Prop,Template template,Token t)
        {
            propGUI = Prop;
            exp = e;
            propIndex = indexTag;
            this.template = template;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            // The as cast yields null for anything that is not a ControlInstance, and the next
            // line then throws NullReferenceException.
            ControlInstance CInstance = exp.Eval(context, tpl, runtime) as ControlInstance;
            
            Template itemTemplate = CInstance.Bundle.template;
            VisEngine.curExprToken = token;
            bool isGUIProp = !CInstance.IsShape ;
            object ReturnValue = null;
            // Names compare ignoring case. Only these four get the scroll adjustment, and only on
            // GUI controls, because shapes return earlier.
            bool isPosProp = string.Compare(propGUI.Name, "Left", true) == 0 ||
              string.Compare(propGUI.Name, "Top", true) == 0 ||
              string.Compare(propGUI.Name, "Bottom", true) == 0 ||
              string.Compare(propGUI.Name, "Right", true) == 0;

            // Evaluates and sets the property on the instance first, so the read below sees the
            // current value. It uses the template of the instance's own bundle, not the caller's
            // tpl.
            CInstance.EvalAndSetGuiProperty(CInstance, itemTemplate, propGUI, propIndex);
            if (!isGUIProp)
                return propGUI.GetValue(CInstance.Shape, null);

            ReturnValue = propGUI.GetValue(CInstance.guiInstance, null);
            if (isPosProp)
                return adjustPosProp(propGUI.Name, CInstance, ReturnValue);
            return ReturnValue;
        }

        

        //某些属性如Left/Top/Right/Bottom是相对的，考虑到panel的滚动条，要作调整

        private object adjustPosProp(string propName, ControlInstance instance, Object oldValue)
        {

            int propIntValue=0; 
            System.Windows.Forms.Control curGUI = instance.guiInstance;
            // The adjustment applies only when the control's direct parent is a Panel; any other
            // parent returns the value unchanged.
            if (curGUI.Parent != null && curGUI.Parent is System.Windows.Forms.Panel)
            {

                System.Windows.Forms.Panel parentPanel = (System.Windows.Forms.Panel)curGUI.Parent;
                // The unboxing cast needs an int value, which WinForms Left, Top, Right and Bottom
                // are.
                propIntValue=(int)oldValue;
                if (string.Compare(propName, "Left", true) == 0
                    || string.Compare(propName, "Right", true) == 0)
                    propIntValue -= parentPanel.AutoScrollPosition.X;

                if (string.Compare(propName, "Top", true) == 0
                    || string.Compare(propName, "Bottom", true) == 0)
                    propIntValue -= parentPanel.AutoScrollPosition.Y;

                return propIntValue;
                
            }
            return oldValue;
        }
    }

    /// <summary>
    /// Designer property read through a cache slot in the instance's propertyValues: the slot is
    /// filled on first use and read back afterwards.
    /// </summary>
    public class DesignerProperty : Expression
    {
        public string propName;
        public Expression exp;
        public int index;

        public DesignerProperty(Expression e, int indexTag, string propName,Token t)
        {
            index = indexTag;
            this.propName = propName;
            exp = e;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            ControlInstance ci = exp.Eval(context, tpl, runtime) as ControlInstance;
            VisEngine.curExprToken = token;
            // Only a slot not yet marked Updated is evaluated again, with the caller's template
            // tpl. Later reads return the stored Value without evaluating.
            if ((index >= 0) && !ci.propertyValues[index].Updated)
            {
                ci.EvalAndSetDesignerProperty(ci, tpl, propName, index);
            }

            return ci.propertyValues[index].Value;
        }

    }

    /// <summary>
    /// Extended property: refreshed through the same Updated slot as a designer property, but its
    /// value is read by reflection from the ControlInstance object itself.
    /// </summary>
    public class ExtendedProperty : Expression
    {
        public System.Reflection.PropertyInfo propExtended = null;
        public Expression exp;
        public int index;

        public ExtendedProperty(Expression e, int indexTag, PropertyInfo extendedProp,Token t)
        {
            propExtended = extendedProp;
            index = indexTag;
            exp = e;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            ControlInstance ci = exp.Eval(context, tpl, runtime) as ControlInstance;
            VisEngine.curExprToken = token;
            if ((index >= 0) && (!ci.propertyValues[index].Updated))
            {
                ci.EvalAndSetExtendedProperty(ci, tpl, propExtended, index);
            }
           // The value comes from the property on ci, not from propertyValues.
           return propExtended.GetValue(ci, null);
        }

    }
    /// <summary>
    /// Turns member access on a value into a MethodObject pairing the MethodInfo with the evaluated
    /// target; the method runs only when FunctionCall invokes it.
    /// </summary>
    public class FunctionProperty : Expression
    {
        public Expression exp;
        public MethodInfo MethodInfo;
        public bool thirdParty = false;

        public FunctionProperty(Expression e, MethodInfo method,Token t)
        {
            exp = e;
            MethodInfo = method;
            this.token = t;
        }
        /// <summary>
        /// Used by SystemFunction, which leaves exp unset and has no target to evaluate.
        /// </summary>
        protected FunctionProperty() { }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object instance = exp.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;
            return new MethodObject { Method = MethodInfo, Instance = instance };
        }
    }

    /// <summary>
    /// Pairs a method with its target; a null Instance makes MethodInfo.Invoke call the method as
    /// static.
    /// </summary>
    class MethodObject
    {
        public MethodInfo Method;
        public object Instance;
    }

    /// <summary>
    /// Function with no target object; its Eval returns a MethodObject with Instance left null and
    /// does not touch the shared token.
    /// </summary>
    public class SystemFunction : FunctionProperty
    {
        public SystemFunction(MethodInfo methodInfo,Token t) {
            this.MethodInfo= methodInfo;
            thirdParty = false;            
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            return new MethodObject { Method = MethodInfo };
        }
    }
    /// <summary>
    /// Calls the MethodObject produced by the left node with the evaluated arguments.
    /// </summary>
    public class FunctionCall : Expression
    {
        public List<Expression> param;
        public Expression leftNode;
        
        public FunctionCall(Expression e, List<Expression> parameters,Token t) {
            this.leftNode = e;
            param = parameters;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            // Publishes the caller's template in the shared VisEngine.curTemplate before the
            // method and its arguments are evaluated.
            VisEngine.curTemplate = tpl;
            MethodObject method = leftNode.Eval(context, tpl, runtime) as MethodObject;
            VisEngine.curExprToken = token;
            // If the left node did not yield a MethodObject, method is null and this line throws
            // NullReferenceException.
            MethodInfo mi = method.Method;           
            object[] methodParams = new object[param.Count];
            ParameterInfo[] pars = mi.GetParameters();
            // Arguments are evaluated left to right. Conversion runs only for IConvertible values
            // that are not already of the parameter type, and it uses the current culture; null
            // and non-convertible values pass unchanged. A count that differs from the parameter
            // count makes Invoke throw TargetParameterCountException.
            for (int i = 0; i < param.Count; i++)            
            {
                methodParams[i] = param[i].Eval(context, tpl, runtime);
                // An argument is converted to the parameter's type, so "2012-01-01" can be a DateTime.
                if (methodParams[i] is IConvertible && i < pars.Length && !pars[i].ParameterType.IsInstanceOfType(methodParams[i]))
                    methodParams[i] = Convert.ChangeType(methodParams[i], pars[i].ParameterType);
            }
            object ReturnValue=null;
            try
            {
                ReturnValue = mi.Invoke(method.Instance, methodParams);
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps the called method's exception; rethrowing the inner one lets
                // callers see the function's own exception type and message.
                throw ex.InnerException;
            }
            return ReturnValue; ;
        }
    }

    /// <summary>
    /// Builds a Field describing an SQL aggregate rather than computing a value: the name "SUM" and
    /// a parameter evaluating to "Price" give field "SUM(Price)" with the given alias and
    /// isAggregate set.
    /// </summary>
    public class AggregateField : Expression
    {
        private Expression parameter;
        private string aggregateName;
        private string strAlias;

        public AggregateField(string name, string alias, Expression param,Token t)
        {
            parameter = param;
            aggregateName = name;
            strAlias = alias;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            string fieldName = parameter.Eval(context, tpl, runtime).ToString();
            VisEngine.curExprToken = token;

            Field f = new Field { alias = strAlias, field = aggregateName + "(" + fieldName + ")", isAggregate = true };
            return f;
        }
    }

    /// <summary>
    /// Reads a computed aggregate from the row of a control instance, in the column named by the
    /// alias; a row without that column makes the DataRow indexer throw ArgumentException.
    /// </summary>
    public class AggregateCall : Expression
    {
        private string alias;
        private Expression leftNode;

        public AggregateCall(Expression e, string alias,Token t)
        {
            this.alias = alias;
            this.leftNode = e;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            ControlInstance instance = leftNode.Eval(context, tpl, runtime) as ControlInstance;
            VisEngine.curExprToken = token;
            return instance.Row[alias];
        }
    }

    public class Subscript : Expression
    {
        //Example:
        //    
        //    for (i=0;i<3;i++)
        //        begin
        //       @table{$tableName[i]}=myWorkbook.Worksheets[1];
        //       end
        //    Above, tableName[i] makes an expression for subscript.
        //    Here tableName is a gui control. It refers to a bundle in run time
        //    "i" refers to a number of  int expression. It refers to index of template bundle


        public Expression expCtl;
        public Expression expInteger;

        public Subscript(Expression eCtl, Expression eInt,Token t)
        {
            expCtl = eCtl;
            expInteger = eInt;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            ControlInstance cInstance = expCtl.Eval(context, tpl, runtime) as ControlInstance;
            // leftPath is set to the subscripted control while the index is evaluated, so the
            // index expression can refer to it, and is then restored to its previous value.
            ControlInstance t = VisEngine.leftPath;
            VisEngine.leftPath = cInstance;
            object intValue = expInteger.Eval(context, tpl, runtime);
            VisEngine.leftPath = t;
            // The index expression may have overwritten the shared token, so it is set again
            // before conversion and the range check.
            VisEngine.curExprToken = token;
            int index = Convert.ToInt32(intValue);
            // Valid indexes run from 0 to Count - 1, so a bundle of 3 instances accepts 0, 1 and
            // 2. Convert.ToInt32 rounds a fractional index half to even first, so 2.5 reads
            // instance 2.
            if (index < 0 || index >= cInstance.Bundle.Instances.Count)
                throw new Exception("Index out of range");
            return cInstance.Bundle.Instances[index];
        }
    }
    /// <summary>
    /// Reads one column of the current row; columns are named "table.field", so table Orders and
    /// field Date read "Orders.Date".
    /// </summary>
    public class FieldExpr : Expression
    {
        public readonly string fieldName;
        public readonly string tableName;

        public Expression exp;

        public FieldExpr(Expression e, string table, string field,Token t)
        {
            fieldName = field;
            tableName = table;
            this.token = t;
            this.exp = e;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {

            object left = exp.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;
            // After a many-to-one step the field is read from the joined row of the record.
            DataRow row = left is RecordRef ? ((RecordRef)left).Row : ((ControlInstance)left).Row;
            object ret = row[tableName + "." + fieldName];

            return ret;
        }

    }

    /// <summary>
    /// Steps along a relationship by pairing the current row, taken from a control instance or an
    /// earlier RecordRef, with the relation in a new RecordRef.
    /// </summary>
    public class RecordExpr : Expression
    {
        private Expression leftNode;
        private string foreignTable;
        private Relationship relation;

        public RecordExpr(Expression e, string tableName, Relationship relation,Token t)
        {
            leftNode = e;
            foreignTable = tableName;
            this.relation = relation;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object ret = leftNode.Eval(context, tpl, runtime);
                VisEngine.curExprToken = token;
            if (ret is ControlInstance)
            {
                ControlInstance ci = ret as ControlInstance;
                return new RecordRef(ci.Row, relation);
            }
            else
            {
                // A left value that is neither type leaves rr null, and reading Row throws
                // NullReferenceException.
                RecordRef rr = ret as RecordRef;
                return new RecordRef(rr.Row, relation);
            }

        }
    }

    /// <summary>
    /// Builds a RecordRef like RecordExpr, but uses direct casts, so a wrong left type throws
    /// InvalidCastException instead.
    /// </summary>
    public class RecordRefExpr : Expression
    {
        private Expression leftNode;
        private Relationship relation;

        public RecordRefExpr(Expression e, Relationship relation,Token t)
        {
            leftNode = e;
            this.relation = relation;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object left = leftNode.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;
            // A link after another many-to-one link reads the same joined row.
            return new RecordRef(left is RecordRef ? ((RecordRef)left).Row : ((ControlInstance)left).Row, relation);
        }
    }
    /// <summary>
    /// Finds the control instance of another template that displays the row related to this
    /// instance's row through the named DataRelation.
    /// </summary>
    public class ControlJoinExpr : Expression
    {
        private Expression leftNode;
        private string ADOrelationID;
        private string targetForm;
        private string targetTemplate;

        public ControlJoinExpr(Expression e, string relationID, string frmName, string tplName,Token t)
        {
            leftNode = e;
            ADOrelationID = relationID;
            targetForm = frmName;
            targetTemplate = tplName;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            object ret = leftNode.Eval(context, tpl, runtime);
            VisEngine.curExprToken = token;
            DataRow targetRow = null;
            ControlInstance ci = ret as ControlInstance;
            // Parent rows are tried first, so a many-to-one link yields its single parent; only
            // when there is none are child rows used, and then the first child returned is taken.
            DataRow[] rows = ci.Row.GetParentRows(ADOrelationID);
            if (rows == null || rows.Length == 0)
                rows = ci.Row.GetChildRows(ADOrelationID);
            // No related row means no target instance, so null is returned instead of throwing.
            if (rows.Length == 0)
                return null;
            targetRow = rows[0];
            // The target template is looked up by name among the templates of the caller's form.
            Template target = tpl.FormTpl.Templates[targetTemplate];
            foreach (Bundle b in target.bundles)
            {
                foreach (ControlInstance dstInstance in b.Instances)
                {
                    // DataRow does not overload ==, so this matches the very same row object, not
                    // equal values.
                    if (dstInstance.Row == targetRow)
                        return dstInstance;
                }
            }

            return null;
        }
    }

    
    /// <summary>
    /// Starts an SQL FROM fragment; the trailing space lets the next fragment follow directly, and
    /// each Eval returns a new StringBuilder, so later appends never change strTableName.
    /// </summary>
    public class TableExpr : Expression
    {
        public string strTableName = "";
        public TableExpr(string tableName) { strTableName = tableName; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            return new StringBuilder(strTableName + " ");
        }
    }

    /// <summary>
    /// Wraps the parent template's query as a derived table that selects the relationship's
    /// from-key fields, in the form "(SELECT keys FROM parentQuery) AS n_e_s_t_e_d_N".
    /// </summary>
    public class ParentJoin : Expression
    {
        private Template Tsource;
        private Relationship relationShip;
        private static Regex regexNestedQuery = new Regex(@"AS\s+n_e_s_t_e_d_(?<generation>\d+)\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex regexSpace = new Regex(@"\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public ParentJoin(Template Tsource,Relationship r,Token t)
        {
            this.Tsource = Tsource;
            relationShip = r;
            this.token = t;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            string curAlias = "n_e_s_t_e_d_1";
            VisEngine.curExprToken = token;

            // Climbs to the nearest ancestor template that has a data source, assigning the field
            // itself, so later evaluations start from the template found. The loop stops at null
            // if no ancestor has one.
            while (Tsource !=null&&Tsource.dataSource == null)
                Tsource = Tsource.ParentTemplate;
             object obj=Tsource.dataSource.Eval(context, Tsource, runtime);
            VisEngine.curExprToken = token;
            string sql = obj.ToString();

            // The parent's ORDER BY is cut out because many SQL engines reject ORDER BY inside a
            // derived table.
            if (!String.IsNullOrEmpty(Tsource.dataSource.ClauseOrderBy))
            {
                //删除order by语句
                string str = @"order\s+by\s+";
                // Whitespace in the clause becomes \s+ and dots are escaped, so "t.Name  DESC"
                // becomes the pattern order\s+by\s+t\.Name\s+DESC and matches whatever spacing the
                // SQL text has.
                string orderFiled = regexSpace.Replace(Tsource.dataSource.ClauseOrderBy.Trim(), @"\s+");
                orderFiled = orderFiled.Replace(".", @"\.");
                str += orderFiled;
                Regex regex = new Regex(str, RegexOptions.IgnoreCase);
                sql = regex.Replace(sql, "");
            }

            //the nested query
            if (regexNestedQuery.IsMatch(sql))
            {
                int maxGeneration = (from Match s in regexNestedQuery.Matches(sql) select s.Groups["generation"].Value).Select(s => Convert.ToInt32(s)).Max();
                curAlias = "n_e_s_t_e_d_" + (maxGeneration + 1);
            }
            string strSQL = "(SELECT ";
            List<Field> fList = relationShip.FromKeysFields;
            // Each key's text is followed by a comma, except the last, and then a space, so keys a
            // and b give "(SELECT a, b FROM ".
            for (int i = 0; i < fList.Count; i++)
            {
                strSQL += fList[i];
                if (i != fList.Count - 1)
                    strSQL += ",";
                //添加空格
                strSQL += " ";
            }
            strSQL = strSQL + "FROM " + sql + ") AS " + curAlias + " ";
            StringBuilder sb = new StringBuilder(strSQL);
            return sb;
        }
    }
    /// <summary>
    /// Joins a left query to a relationship: the left text is wrapped in parentheses, followed by
    /// LEFT or INNER and the relationship's SQL.
    /// </summary>
    public class RelationExpr : Expression
    {
        public Expression expr;
        public Operator Op;
        public Relationship r;
        private static Regex regexNestedQuery = new Regex(@"AS\s+n_e_s_t_e_d_(?<generation>\d+)\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
       

        public RelationExpr(Expression exp, Operator op, Relationship relation,Token t)
        {
            expr = exp;
            Op = op;
            r = relation;
            this.token = t;
            
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder query = expr.Eval(context, tpl, runtime) as StringBuilder;
            VisEngine.curExprToken = token;
            string sql = "( " + query.ToString().Trim() + " ) ";
            switch (Op)
            {
                case Operator.LJ:
                    sql += "LEFT ";
                    break;
                case Operator.IJ:
                    sql += "INNER ";
                    break;
                default:
                    //默认选择左联
                    //数据库中默认INNER，程序改为左联
                    sql += "LEFT ";
                    break;
            }
            //已经处理了SQL
            string strFromKeysFields = r.SQL;
            // After a ParentJoin, the keys in the relationship SQL are rewritten to use the
            // derived table's alias. The highest alias is the one ParentJoin just added, so Max
            // always has at least one match.
            if (expr is ParentJoin)
            {
                int maxGeneration = (from Match s in regexNestedQuery.Matches(query.ToString()) select s.Groups["generation"].Value).Select(s => Convert.ToInt32(s)).Max();
                string curAlias = "n_e_s_t_e_d_" + maxGeneration;

                // FromKeys and FromKeysFields are walked with one index, so the two lists run in
                // parallel. For example, a key whose text is Orders.CustID and whose field is
                // CustID, under alias n_e_s_t_e_d_2, is rewritten to n_e_s_t_e_d_2.CustID, matched
                // ignoring case.
                for (int i = 0; i < r.FromKeys.Count; i++)
                {
                    strFromKeysFields = Regex.Replace(strFromKeysFields, r.FromKeysFields[i].ToString().Replace(".", "\\."), curAlias + "." + r.FromKeysFields[i].field, RegexOptions.IgnoreCase);
                }
                sql += strFromKeysFields;
            }
            else
            {
                sql += strFromKeysFields;
            }

            return new StringBuilder(sql);
        }
    }
    /// <summary>
    /// Appends a WHERE clause to the query text from the left node, which must yield a
    /// StringBuilder.
    /// </summary>
    public class WhereExpr : Expression
    {
        public Expression eLeft;
        public Expression eRight;

        public WhereExpr(Expression left,Expression right) { eLeft = left;eRight = right; }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb = eLeft.Eval(context, tpl, runtime) as StringBuilder;
            // Copies into a new builder with trailing whitespace trimmed, so "Orders " and "Qty >
            // 5" give "Orders WHERE Qty > 5" and the left node's builder is left untouched.
            sb = new StringBuilder(sb.ToString().TrimEnd());
            sb.Append(" WHERE ");
            sb.Append(eRight.Eval(context, tpl, runtime).ToString());
            //构造where语句
            return sb;
        }
    }
    /// <summary>
    /// Appends GROUP BY with the trimmed tail text, following the same copy-and-trim pattern as
    /// WhereExpr.
    /// </summary>
    public class GroupbyExpr : Expression
    {
        public Expression exp;
        public Expression tails;

        public GroupbyExpr(Expression e,Expression expTails)
        {
            this.exp = e;
            tails = expTails;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb=exp.Eval(context, tpl, runtime) as StringBuilder;
            sb = new StringBuilder(sb.ToString().TrimEnd());
            sb.Append(" GROUP BY "+ tails.Eval(context, tpl, runtime).ToString().Trim());
            
            //构造group by语句
            return sb;
        }
    }
    /// <summary>
    /// Appends HAVING with the trimmed tail text, following the same copy-and-trim pattern as
    /// WhereExpr.
    /// </summary>
    public class HavingExpr : Expression
    {
        public Expression exp;
        public Expression tails;

        public HavingExpr(Expression e, Expression expTails)
        {
            this.exp = e;
            tails = expTails;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb = exp.Eval(context, tpl, runtime) as StringBuilder;            
            sb = new StringBuilder(sb.ToString().TrimEnd());
            sb.Append(" HAVING " + tails.Eval(context, tpl, runtime).ToString().Trim());            
            //构造having语句
            return sb;
        }
    }
    /// <summary>
    /// Appends ORDER BY with the trimmed tail text, following the same copy-and-trim pattern as
    /// WhereExpr.
    /// </summary>
    public class OrderbyExpr : Expression
    {
        public Expression exp;
        public Expression tails;

        public OrderbyExpr(Expression e, Expression expTails)
        {
            this.exp = e;
            tails = expTails;
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb = exp.Eval(context, tpl, runtime) as StringBuilder;            
            sb = new StringBuilder(sb.ToString().TrimEnd());
            sb.Append(" ORDER BY " + tails.Eval(context, tpl, runtime).ToString().Trim());
            
            //构造order by语句
            return sb;
        }
    }

    /// <summary>
    /// Turns a script value into an SQL literal. Strings are put in double quotes with inner quotes
    /// doubled, so He said "hi" becomes "He said ""hi""", and dates are put between # marks.
    /// </summary>
    public class SQLcontrolProperty : Expression
    {
        public Expression e1;

        public SQLcontrolProperty(Expression e1)
        {
            this.e1 = e1;
        }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb = new StringBuilder();
            string quote = null;
            object obj = e1.Eval(context, tpl, runtime);
            if (obj is string)
                quote = "\"";
            else if (obj is DateTime)
                quote = "#";
            
            // For other values quote stays null, and appending null adds nothing, so numbers and
            // booleans are written bare.
            sb.Append(quote);
            if (obj is string)
                sb.Append(((string)obj).Replace("\"", "\"\""));
            else
                sb.Append(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(quote);

            return sb;
        }
    }

    /// <summary>
    /// Joins the text of two SQL fragments, left then right, with no space added between them.
    /// </summary>
    public class SQLConcatExpr : Expression
    {

        public Expression eLeft;
        public Expression eRight;

        public SQLConcatExpr(Expression left, Expression right) { eLeft = left; eRight = right; }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(eLeft.Eval(context, tpl, runtime).ToString());
            sb.Append(eRight.Eval(context, tpl, runtime).ToString());
            return sb;

        }
    }
}
