// Stand-in for the Access (Jet) OLE DB provider on non-Windows machines, handing the work on to
// SQLite through Mono.Data.Sqlite. Compiled in only when '$(OS)' != 'Windows_NT'.
using System;

namespace System.Data.OleDb
{
    public sealed class OleDbCommandBuilder
    {
        /// <summary>
        /// Jet's brackets, which SQLite reads the same way (neither allows ']' inside a name).
        /// </summary>
        public string QuoteIdentifier(string unquotedIdentifier, OleDbConnection connection)
        {
            return "[" + unquotedIdentifier + "]";
        }
    }
}
