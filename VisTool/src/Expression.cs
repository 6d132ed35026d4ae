using System;

namespace VisTool
{
    /// <summary>
    /// Base of every node of a compiled formula. Init marks a node that is evaluated only when
    /// the instance is initialised; token is the formula token the node was built from.
    /// </summary>
    public abstract class Expression
    {
        public Token token;
        public bool Init;
        public abstract object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime);
    }

    /// <summary>
    /// A token of a formula, made by Parser.NextToken. Tokens are chained by next, so a formula
    /// can be parsed again from its first token. val keeps the source text (strings keep their
    /// quotes), obj the converted literal and space the whitespace and comments before it.
    /// </summary>
    public class Token
    {
        public Parser.tk kind;
        public string val;
        public object obj;
        public int line, col;
        public string space;
        public bool EOF;
        public Token next;
        public Parser.KeyType keyType;
        public bool cutToken;                       // a word cut off where the text being completed ends
        public int pos { get { return col - 1; } }  // 0-based position in its line
    }

    public enum Operator { Unknown, Add, Sub, Mul, Div, Mod, Exp, StrConcat, Eq, Neq, Lt, Gt, Le, Ge, And, Or, Xor, Not, Neg, LJ, IJ, JO, IntDiv, Like }

    /// <summary>How a template property is applied to its instances.</summary>
    public enum ProprtyKind { Standard, GUI, Extended, EventHandler, Designer }

    /// <summary>What the parser expects or has found on the path it is reading.</summary>
    public enum PathState { ExpectPrimary, Init, Unary, Value, Unknown, Control, Forms, Templates, System, Map, RecordSet, Record, Field, Aggregate, Property, stop }

    /// <summary>Thrown after Parser.error has logged the message, to skip the rest of the formula.</summary>
    public class LoggedException : Exception { }

    /// <summary>The role of a column in the keys of its table.</summary>
    public enum KeyInfo { None, Primary, Foreign }

    public enum AccessMode { ReadWrite, ReadOnly }

    /// <summary>Access rules for a property of a control type, and how the studio shows it.</summary>
    public class PropSpec
    {
        public string PropName;
        public AccessMode Mode;
        public enum PropertyType { Normal, Formula, Static }
        public PropertyType PropType;
        public string DefaultFormula, PropertyCategory, ShortHelp, LongHelp;
        public bool ShowInitially, Exposed = true;
        public int Position;
        public bool ReadOnly { get { return Mode == AccessMode.ReadOnly; } set { Mode = value ? AccessMode.ReadOnly : AccessMode.ReadWrite; } }
        public PropSpec() { }
        public PropSpec(PropertyType propType, string defaultFormula) { PropType = propType; DefaultFormula = defaultFormula; }
    }
}
