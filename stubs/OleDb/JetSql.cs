// Stand-in for the Access (Jet) OLE DB provider on non-Windows machines, handing the work on to
// SQLite through Mono.Data.Sqlite. Compiled in only when '$(OS)' != 'Windows_NT'.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// The Jet syntax the engine itself writes, turned into SQLite's, and Jet's types for declared
    /// column types. Syntax that only a user's formula brings (&amp;, Mod, VBA functions) is left
    /// as it is.
    /// </summary>
    internal static class JetSql
    {
        /// <summary>
        /// How a date is stored in the SQLite file and how a #date# literal is written, so that
        /// text comparison orders dates. Mono.Data.Sqlite writes DateTime parameters the same way.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly Regex selectTop = new Regex(@"\GSELECT\s+TOP\s+(?<n>\d+)\b\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Outside '...', [...] and `...`: "text" becomes 'text' ("" is one ", ' is doubled),
        /// #date# becomes 'yyyy-MM-dd HH:mm:ss' (read in the invariant culture, month first as Jet
        /// reads it, then the current one; left as it is when neither reads it), and SELECT TOP n
        /// drops TOP n and ends that SELECT, at its own parenthesis level, with LIMIT n.
        /// </summary>
        internal static string Translate(string sql)
        {
            StringBuilder text = new StringBuilder(sql.Length + 16);
            // The LIMIT owed at the end of each open parenthesis level.
            Stack<string> limits = new Stack<string>();
            limits.Push(null);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                Match top;
                if (c == '\'' || c == '[' || c == '`')
                {
                    int end = sql.IndexOf(c == '[' ? ']' : c, i + 1);
                    if (end < 0)
                        end = sql.Length - 1;
                    text.Append(sql, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '"')
                {
                    text.Append('\'');
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == '"' && (i + 1 == sql.Length || sql[i + 1] != '"'))
                            break;
                        if (sql[i] == '"')
                            i++;
                        text.Append(sql[i] == '\'' ? "''" : sql[i].ToString());
                    }
                    text.Append('\'');
                    i++;
                }
                else if (c == '#')
                {
                    int end = sql.IndexOf('#', i + 1);
                    DateTime date;
                    if (end > 0 && readDate(sql.Substring(i + 1, end - i - 1), out date))
                    {
                        text.Append('\'').Append(date.ToString(DateFormat, CultureInfo.InvariantCulture)).Append('\'');
                        i = end + 1;
                    }
                    else
                        text.Append(sql[i++]);
                }
                else if (c == '(')
                {
                    limits.Push(null);
                    text.Append(sql[i++]);
                }
                else if (c == ')' && limits.Count > 1)
                {
                    appendLimit(text, limits.Pop());
                    text.Append(sql[i++]);
                }
                else if ((i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_'))
                    && (top = selectTop.Match(sql, i)).Success)
                {
                    text.Append(sql, i, 6).Append(' ');
                    limits.Pop();
                    limits.Push(top.Groups["n"].Value);
                    i += top.Length;
                }
                else
                    text.Append(sql[i++]);
            }
            while (limits.Count > 0)
                appendLimit(text, limits.Pop());
            return text.ToString();
        }

        private static void appendLimit(StringBuilder text, string limit)
        {
            if (limit != null)
                text.Append(" LIMIT ").Append(limit);
        }

        private static bool readDate(string text, out DateTime date)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date);
        }

        /// <summary>
        /// The OLE DB DBTYPE code Jet reports for a declared column type, with the .NET type of its
        /// values and the declared length ("TEXT(50)" gives 50, else 0). Unknown names are text.
        /// </summary>
        internal static int TypeCode(string declared, out Type type, out long length)
        {
            string name = (declared ?? "").Trim().ToUpperInvariant();
            length = 0;
            int paren = name.IndexOf('(');
            if (paren >= 0)
            {
                long.TryParse(name.Substring(paren + 1).TrimEnd(')', ' ').Split(',')[0], out length);
                name = name.Substring(0, paren).Trim();
            }
            switch (name)
            {
                case "INT": case "INTEGER": case "LONG": case "COUNTER": case "AUTOINCREMENT":
                    type = typeof(int); return 3;
                case "SMALLINT": case "SHORT":
                    type = typeof(short); return 2;
                case "BYTE": case "TINYINT":
                    type = typeof(byte); return 17;
                case "SINGLE":
                    type = typeof(float); return 4;
                case "DOUBLE": case "REAL": case "FLOAT":
                    type = typeof(double); return 5;
                case "CURRENCY": case "MONEY":
                    type = typeof(decimal); return 6;
                case "DECIMAL": case "NUMERIC":
                    type = typeof(decimal); return 131;
                case "BIT": case "YESNO": case "BOOLEAN": case "LOGICAL":
                    type = typeof(bool); return 11;
                case "DATE": case "DATETIME": case "TIME": case "TIMESTAMP":
                    type = typeof(DateTime); return 7;
                case "GUID":
                    type = typeof(Guid); return 72;
                case "BLOB": case "BINARY": case "VARBINARY": case "IMAGE": case "OLEOBJECT":
                    type = typeof(byte[]); return 128;
                default:
                    type = typeof(string); return 130;
            }
        }
    }
}
