// Stand-in for the Access (Jet) OLE DB provider on non-Windows machines, handing the work on to
// SQLite through Mono.Data.Sqlite. Compiled in only when '$(OS)' != 'Windows_NT'.
using System;
using System.Data.Common;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// The connection string's Data Source names a SQLite database file (backslashes are read as
    /// folder separators); Provider and every other key are ignored. Schema rowsets come from
    /// SQLite's catalogue with Jet's column names and DBTYPE codes.
    /// </summary>
    public sealed class OleDbConnection : IDisposable
    {
        private readonly string connectionString;
        private SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        internal bool IsOpen
        {
            get { return sqlite != null; }
        }

        internal SqliteConnection Sqlite
        {
            get { return sqlite; }
        }

        public void Open()
        {
            if (IsOpen)
                throw new InvalidOperationException("The connection is already open.");

            DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
            settings.ConnectionString = connectionString;
            object value;
            if (!settings.TryGetValue("Data Source", out value) || string.IsNullOrEmpty("" + value))
                throw new ArgumentException("The connection string names no Data Source.");
            string file = ("" + value).Replace('\\', Path.DirectorySeparatorChar);

            // SQLite would create a missing file, and reads another file's bytes only at the
            // first query, so both are refused here with a plain message.
            if (!File.Exists(file))
                throw new FileNotFoundException("Could not find file '" + file + "'.", file);
            byte[] header = new byte[16];
            int read;
            using (FileStream stream = File.OpenRead(file))
                read = stream.Read(header, 0, header.Length);
            // An empty file passes this check, and SQLite opens it as an empty database, whereas
            // the Jet provider refuses a zero-length file as an unrecognized format.
            if (read > 0 && Encoding.ASCII.GetString(header, 0, read) != "SQLite format 3\0")
                throw new NotSupportedException("'" + file + "' is not a SQLite database. On this machine the Access provider is a stand-in that reads SQLite files only.");

            SqliteConnectionStringBuilder target = new SqliteConnectionStringBuilder();
            target.DataSource = file;
            target.FailIfMissing = true;
            sqlite = new SqliteConnection(target.ConnectionString);
            sqlite.Open();
        }

        public void Close()
        {
            if (sqlite != null)
                sqlite.Dispose();
            sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Answers Tables (restrictions: [2] table name, [3] table type), Columns ([2] table,
        /// [3] column) and Primary_Keys ([2] table); names are compared ignoring case, as Jet does.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (!IsOpen)
                throw new InvalidOperationException("GetOleDbSchemaTable requires an open connection.");

            string table = restriction(restrictions, 2);
            if (schema == OleDbSchemaGuid.Tables)
                return getTables(table, restriction(restrictions, 3));
            if (schema == OleDbSchemaGuid.Columns)
                return getColumns(table, restriction(restrictions, 3), false);
            if (schema == OleDbSchemaGuid.Primary_Keys)
                return getColumns(table, null, true);
            throw new NotSupportedException("The SQLite stand-in for OLE DB answers only the Tables, Columns and Primary_Keys schema rowsets.");
        }

        private static string restriction(object[] restrictions, int index)
        {
            if (restrictions == null || restrictions.Length <= index || restrictions[index] == null || restrictions[index] == DBNull.Value)
                return null;
            return restrictions[index].ToString();
        }

        private DataTable getTables(string table, string type)
        {
            // The real Tables rowset also carries TABLE_CATALOG, TABLE_SCHEMA, TABLE_TYPE and
            // other columns; this stub builds only TABLE_NAME, so reading any other column of a
            // returned row fails here.
            DataTable result = newRowset("TABLE_NAME", typeof(string));

            using (SqliteCommand command = new SqliteCommand(
                "SELECT name, type FROM sqlite_master WHERE type IN ('table', 'view')"
                + " AND (@table IS NULL OR name = @table COLLATE NOCASE) ORDER BY name", sqlite))
            {
                command.Parameters.AddWithValue("@table", (object)table ?? DBNull.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        string tableType = reader.GetString(1) == "view" ? "VIEW"
                            : name.StartsWith("sqlite_", StringComparison.OrdinalIgnoreCase) ? "SYSTEM TABLE" : "TABLE";
                        if (type == null || string.Equals(type, tableType, StringComparison.OrdinalIgnoreCase))
                            result.Rows.Add(name);
                    }
            }
            return result;
        }

        /// <summary>
        /// Both the Columns and the Primary_Keys rowset, from pragma_table_info, with the columns
        /// the engine reads. A key is the pk &gt; 0 columns in key order.
        /// </summary>
        private DataTable getColumns(string table, string column, bool keys)
        {
            // The real Columns rowset also has TABLE_NAME, ORDINAL_POSITION, IS_NULLABLE and more,
            // and the real Primary_Keys rowset has TABLE_NAME, ORDINAL and PK_NAME; here only the
            // listed columns are made, so with no table restriction nothing in a row names its
            // table.
            DataTable result = keys
                ? newRowset("COLUMN_NAME", typeof(string))
                : newRowset("COLUMN_NAME", typeof(string), "DATA_TYPE", typeof(int), "CHARACTER_MAXIMUM_LENGTH", typeof(long));

            using (SqliteCommand command = new SqliteCommand(
                "SELECT p.name, p.type"
                + " FROM sqlite_master AS m, pragma_table_info(m.name) AS p"
                + " WHERE m.type IN ('table', 'view') AND (@table IS NULL OR m.name = @table COLLATE NOCASE)"
                + " AND (@column IS NULL OR p.name = @column COLLATE NOCASE) AND (@keys = 0 OR p.pk > 0)"
                + " ORDER BY m.name, CASE WHEN @keys = 0 THEN p.cid ELSE p.pk END", sqlite))
            {
                command.Parameters.AddWithValue("@table", (object)table ?? DBNull.Value);
                command.Parameters.AddWithValue("@column", (object)column ?? DBNull.Value);
                command.Parameters.AddWithValue("@keys", keys ? 1 : 0);
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        if (keys)
                        {
                            result.Rows.Add(reader.GetString(0));
                            continue;
                        }
                        Type type;
                        long length;
                        int code = JetSql.TypeCode(reader.IsDBNull(1) ? null : reader.GetString(1), out type, out length);
                        result.Rows.Add(reader.GetString(0), code, code == 130 ? (object)length : DBNull.Value);
                    }
            }
            return result;
        }

        private static DataTable newRowset(params object[] namesAndTypes)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < namesAndTypes.Length; i += 2)
                table.Columns.Add((string)namesAndTypes[i], (Type)namesAndTypes[i + 1]);
            return table;
        }
    }
}
