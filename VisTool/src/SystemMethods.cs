/*
 * Supplies the built-in functions that VisTool expressions call: type conversions, string helpers,
 * date and time functions, math and random numbers. It also calls into the engine to refresh or
 * open forms and to read or set control properties. Every member is static; the Random instance is
 * shared by all Rnd calls, and the date functions read Maps.Hotmap, which must be assigned first.
 * The property helpers work on either a Shape or a Windows Forms control, using reflection to
 * reach the named property.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Reflection;
using VisLibrary;
using System.Linq;

/*
 * The SystemMethods class contains all the methods of the VisTools.
 * For instance, Maths, Strings, DateTime manipulation .... methods
*/

namespace VisTool
{
    public class SystemMethods
    {
        /// <summary>
        /// One generator, created when the class is first used, serves every Rnd call.
        /// </summary>
        private static Random r = new Random();
        // type conversion functions

        
        public static byte CByte(object s)
        {
            return Convert.ToByte(s);
        }

        public static int CInt(object s)
        {
            return Convert.ToInt32(s);
        }

        /// <summary>
        /// Math.Round with no mode rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static double Round(object s)
        {
            return Math.Round(Convert.ToDouble(s), 0);
        }

        public static double CLng(object s)
        {
            // Convert.ToInt64 rounds a fractional value to the nearest integer with halves to
            // even, so CLng(2.5) gives 2; the result is returned as a double.
            return Convert.ToInt64(s);
        }

        public static double CDbl(object s)
        {
            return Convert.ToDouble(s);
        }

        public static DateTime CDate(object s)
        {
            return Convert.ToDateTime(s);
        }

        public static string CStr(object o)
        {
            // A null argument throws NullReferenceException here, as in the other helpers that
            // call ToString.
            return o.ToString();
        }

        public static string Chr(object i)
        {
            // The argument is read through its text, so 65 and "65" both give "A". A value outside
            // the Unicode range or in the surrogate range throws.
            return char.ConvertFromUtf32(int.Parse(i.ToString()));
        }

        //string functions

        public static int Len(object o)
        {
            return o.ToString().Length;
        }

        public static string Left(object o, int count)
        {
            string s = o.ToString();
            // A count past the end returns the whole string, so Left("abc", 5) gives "abc"; a
            // negative count makes Substring throw.
            if (s.Length < count)
                return s;
            return s.Substring(0, count);
        }
        public static string LTrim(object o)
        {
            return o.ToString().TrimStart();
        }
        public static string RTrim(object o)
        {
            return o.ToString().TrimEnd();
        }
        public static string Trim(object o)
        {
            return o.ToString().Trim();
        }
        public static string Lcase(object o)
        {
            // Invariant culture keeps the result the same under every user locale.
            return o.ToString().ToLowerInvariant();
        }
        public static string Ucase(object o)
        {
            return o.ToString().ToUpperInvariant();
        }
        public static string Space(int count)
        {
            // Zero or a negative count gives an empty string.
            string s = "";
            for (int i = 0; i < count; i++)
                s += " ";
            return s;
        }

        //date and time methods

        public static TimeSpan Time()
        {
            // The three time functions share RealOrSimulatedDateTime, so a simulated setting fixes
            // all of them at once.
            return RealOrSimulatedDateTime().TimeOfDay;
        }

        public static DateTime Now()
        {
            return RealOrSimulatedDateTime();
        }

        public static DateTime Date()
        {
            return RealOrSimulatedDateTime().Date;
        }

        /// <summary>
        /// A TimeMode of "simulated," followed by a date-time text, or a bare "simulated" with the
        /// map's SimulatedTime setting, freezes every time function at that value. Any other
        /// TimeMode uses the clock. Maps.Hotmap must be assigned before this runs.
        /// </summary>
        public static DateTime RealOrSimulatedDateTime()
        {
            string timeMode = Maps.Hotmap.TimeMode;
            // A map may also give the time as its own SimulatedTime setting.
            if (timeMode.Trim() == "simulated") timeMode += "," + Maps.Hotmap.SimulatedTime;


            // Matching is case-sensitive, and Replace removes every "simulated," in the text. For
            // "simulated, 12:30" the rest is trimmed and parsed with the current culture as today
            // at 12:30; text that does not parse throws FormatException.
            if (timeMode.Contains("simulated,"))
            {
                string simTime = timeMode.Replace("simulated,",""); // Parse the simulated time from the TimeMode field
                simTime = simTime.Trim();
                return DateTime.Parse(simTime);
            }
            return DateTime.Now;

        }

        /// <summary>
        /// Format codes are single lowercase letters, with "n" for minutes, and any other code
        /// returns the date unchanged. "y" and "m" drop the fraction of the increment, so
        /// DateAdd("m", 1.9, d) adds one month, while the others keep it, so DateAdd("h", 1.5, d)
        /// adds 90 minutes.
        /// </summary>
        public static DateTime DateAdd(string format, object increment, object dateToAdd)
        {
            DateTime d = CDate(dateToAdd);
            double inc = System.Convert.ToDouble(increment);
            switch (format)
            {
                case "y":
                    d = d.AddYears((int)inc);
                    break;
                case "m":
                    d = d.AddMonths((int)inc);
                    break;
                case "d":
                    d = d.AddDays(inc);
                    break;
                case "h":
                    d = d.AddHours(inc);
                    break;
                case "n":
                    d = d.AddMinutes(inc);
                    break;
                case "s":
                    d = d.AddSeconds(inc);
                    break;
            }
            return d;
        }
        //day  returns the day of the month of the date.
        // date is of type DateTime.
        public static int Day(DateTime d)
        {


            return d.Day;

        }

        //month  returns the month of the year. date is of type DateTime.
        public static int Month(DateTime d)
        {
            return d.Month;


        }

        //year	returns the year of the date. date is of type DateTime.
        public static int Year(DateTime d)
        {
            return d.Year;


        }

        //math functions
        public static object Sqr(object o)
        {
            // A negative argument gives NaN, and the double comes back boxed as object.
            return Math.Sqrt(Convert.ToDouble(o));
        }

        public static double Pow(double x, double y)
        {
            return Math.Pow(x, y);
        }

        public static double Sin(double d)
        {
            return Math.Sin(d); ;
        }

        public static double Asin(double d)
        {
            return Math.Asin(d);
        }

        public static double Cos(double d)
        {
            return Math.Cos(d);
        }

        public static double Acos(double d)
        {
            return Math.Acos(d);
        }

        public static double Tan(double d)
        {
            return Math.Tan(d);
        }

        public static double Atan(double d)
        {
            return Math.Atan(d);
        }

        public static double Log(double a, double newcase)
        {
            // Logarithm of a in the base given by the second argument: Log(8, 2) gives 3.
            return Math.Log(a, newcase);
        }

        public static double Rnd()
        {
            return r.NextDouble();
        }
        public static int Rnd(int min, int max)
        {
            // The upper bound is excluded: Rnd(1, 6) gives 1 to 5, and a min greater than max
            // throws.
            return r.Next(min, max);
        }

        // to avoid rounding decimals to integers, unnecessarily, we need to know the type of the variable o
        // can be determined using the type we need TypeConversion
        public static double Abs(object o)
        {
            // Int32 and Double keep their exact values. Any other type goes through
            // Convert.ToInt32, which rounds, so a float -2.7 gives 3, and a long outside the int
            // range throws OverflowException.
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Int32:
                    return Math.Abs(Convert.ToInt32(o));
                case TypeCode.Double:
                    return Math.Abs(Convert.ToDouble(o));
                default:
                    return Math.Abs(Convert.ToInt32(o));
            }
        }

        public static string Hex(int i)
        {
            // Lowercase hex, with negatives in two's complement: Hex(255) gives "ff" and Hex(-1)
            // gives "ffffffff".
            return i.ToString("x");
        }

        public static string Oct(int number)
        {
            // Base-8 text, so Oct(8) gives "10".
            return Convert.ToString(number, 8);
        }


        public static void Refresh()
        {
            // Asks the engine for a refresh of everything, tagged as a value change.
            VisEngine.MasterRefresh(Parser.RuntimeState.ValueChange);


        }

        // this method resembles the Refresh () with a difference that its
        // refresh only a specific form, not the current form as in Refresh()

        public static void RefreshForm(string frmName)
        {

            // An unknown form name is logged against the current template and its form instead of
            // throwing. The name must match a key of VisEngine.Forms.
            if (VisEngine.Forms.ContainsKey(frmName))
                VisEngine.FormRefresh(VisEngine.Forms[frmName], Parser.RuntimeState.ValueChange);
            else
                VisLibrary.ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, VisEngine.curTemplate.FormTpl.Name, VisEngine.curTemplate.Name, "", "Form " + frmName + " is not open", "", 0, 0);

        }
        /*Note: this method is only used in the regression file to test the RefreshTest method*/
        public static void RefreshTest(long i){
            FormTemplate regression = VisEngine.Forms["regression"];
            Template crit = regression.Templates["crit"];
            // Each call flips the template's ParentName between "lblPatientNames" and null before
            // refreshing as a tree change. A missing "regression" form or "crit" template makes
            // the lookup fail.
            crit.ParentName = crit.ParentName == null ? "lblPatientNames" : null;




                VisEngine.MasterRefresh(Parser.RuntimeState.TreeChange);
        }

        /*When this method is called, two parameters should be included: FormName - the name of the form
         * And parameters: array of parameter values as an array of objects.
         **/
        public static int OpenForm(string FormName, object[] parameters)
        {
            int frmId;
            // The engine reports the new form's id through the out parameter, which becomes the
            // result.
            VisEngine.OpenForm(FormName, parameters, out frmId);
            return frmId;
        }

        public static string NewLine()
        {
            // Always a single line feed, not Environment.NewLine.
            return "\n";
        }

        /*If debugging, to display the exact object info*/
        public static void MsgBox(string msg)
        {
            // MessageBox.Show is modal, so the caller waits until the box is closed.
            MessageBox.Show(msg);
        }

        /******************** For visual controls ****************/
        public static int Pos(ControlInstance instance, string propName, ControlInstance Canvas)
        {
            //right, top, left, bottom
            int p = 0;

            // Only these four names, in any case, produce a position; every other property name
            // returns 0.
            bool topBotLeftRight = string.Compare("Top", propName, true) == 0 || string.Compare("Bottom", propName, true) == 0
                || string.Compare("Left", propName, true) == 0 || string.Compare("Right", propName, true) == 0;

            bool sameParent = false;
            bool hasScrollPanel = false;
            Panel scrollPanel = null;

            bool isShape = instance.IsShape;
            System.Windows.Forms.Control instanceControl = null;
            System.Windows.Forms.Control canvasControl = null;
            System.Windows.Forms.Control currentObj = null;

            Shape shapeObj = null;

            PropertyInfo propInfo = null;
            object propValue = null;

            if (isShape)
            {
                shapeObj = instance.Shape;
                // For a shape, the ancestor walk starts at its Canvas control rather than at the
                // shape.
                currentObj = shapeObj.Canvas;
                propInfo = typeof(Shape).GetProperty(propName);
                propValue = propInfo.GetValue(shapeObj, null);

            }
            else
            {
                instanceControl = instance.guiInstance;
                canvasControl = Canvas.guiInstance;
                currentObj = instanceControl;
                propInfo = typeof(System.Windows.Forms.Control).GetProperty(propName);
                propValue = propInfo.GetValue(instanceControl, null);


            }
            if (topBotLeftRight)
            {
                p = Convert.ToInt32(propValue);
                // Climbs to the topmost ancestor. scrollPanel is overwritten at each Panel met, so
                // it ends as the outermost Panel.
                while (currentObj.Parent != null)
                {
                    if (currentObj.Parent == canvasControl)
                        sameParent = true;

                    if (currentObj.Parent is Panel)
                    {
                        hasScrollPanel = true;
                        scrollPanel = (Panel)currentObj.Parent;
                    }
                    currentObj = currentObj.Parent;
                }
            }

            if (hasScrollPanel)
            {
                if (string.Compare("Top", propName, true) == 0 || string.Compare("Bottom", propName, true) == 0)
                {
                    // AutoScrollPosition is negative once scrolled, so a Top of 300 in a panel
                    // scrolled down by 120 gives 300 + (-120) = 180, the position in the visible
                    // area.
                    p = p + scrollPanel.AutoScrollPosition.Y;


                }
                if (string.Compare("Left", propName, true) == 0 || string.Compare("Right", propName, true) == 0)
                {
                    p = p + scrollPanel.AutoScrollPosition.X;

                }
            }

            return p;

        }

        public static void SetPropertyVal(ControlInstance instance, string propertyName, object val)
        {
            // An unknown property name throws from the Properties lookup. The value is first
            // stored in the instance's property slot.
            TemplateProperty prop = instance.Bundle.template.Properties[propertyName];
            InstanceProp ip = instance.propertyValues[prop.IntancePropIndex];
            ip.Value = val;


            // Only GUI-kind properties are also pushed onto the live Shape or Control by
            // reflection; val must fit that property's type or SetValue throws.
            if (prop.PropertyType == ProprtyKind.GUI)
            {
                bool isShape = instance.IsShape;
                Shape shapeObj = null;
                System.Windows.Forms.Control instanceControl = null;
                PropertyInfo propInfo = null;
                if (isShape)
                {
                    shapeObj = instance.Shape;
                    propInfo = typeof(Shape).GetProperty(propertyName);
                    propInfo.SetValue(shapeObj, val, new object[] { });
                }
                else
                {
                    instanceControl = instance.guiInstance;
                    propInfo = typeof(System.Windows.Forms.Control).GetProperty(propertyName);
                    propInfo.SetValue(instanceControl, val, new object[] { });
                }
            }



        }

        public static object GetPropertyVal(ControlInstance instance, string propertyName)
        {
            // Template properties answer from the stored value, not from the live control; any
            // other name is read from the Shape or Control by reflection.
            if (instance.Bundle.template.Properties.ContainsKey(propertyName))
            {
                TemplateProperty prop = instance.Bundle.template.Properties[propertyName];
                InstanceProp ip = instance.propertyValues[prop.IntancePropIndex];

                return ip.Value;
            }
            else
            {
                bool isShape = instance.IsShape;
                Shape shapeObj = null;
                System.Windows.Forms.Control instanceControl = null;
                PropertyInfo propInfo = null;
                object propValue = null;
                if (isShape)
                {
                    shapeObj = instance.Shape;
                    propInfo = typeof(Shape).GetProperty(propertyName);
                    propValue = propInfo.GetValue(shapeObj, null);


                }
                else
                {
                    instanceControl = instance.guiInstance;
                    propInfo = typeof(System.Windows.Forms.Control).GetProperty(propertyName);
                    propValue = propInfo.GetValue(instanceControl, null);
                }

                return propValue;
            }


        }


    }

}
