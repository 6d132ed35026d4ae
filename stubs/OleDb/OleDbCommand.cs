// Stand-in for the Access (Jet) OLE DB provider on non-Windows machines, handing the work on to
// SQLite through Mono.Data.Sqlite. Compiled in only when '$(OS)' != 'Windows_NT'.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand
    {
        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        /// <summary>
        /// The text with the engine's Jet syntax turned into SQLite's (JetSql.Translate), on the
        /// connection's open SQLite connection.
        /// </summary>
        internal SqliteCommand ToSqlite()
        {
            return new SqliteCommand(JetSql.Translate(CommandText), Connection.Sqlite);
        }
    }
}
