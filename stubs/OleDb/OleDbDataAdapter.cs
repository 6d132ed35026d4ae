// Stand-in for the Access (Jet) OLE DB provider on non-Windows machines, handing the work on to
// SQLite through Mono.Data.Sqlite. Compiled in only when '$(OS)' != 'Windows_NT'.
using System;
using System.Collections.Generic;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Fill opens a closed connection and closes it again, as DbDataAdapter does. Columns get the
    /// .NET types Jet gives for their declared types (JetSql.TypeCode); a computed column gets the
    /// type of its values, with SQLite's 64-bit integers as Int32 (Jet's Long) when they fit.
    /// When two result columns share a name, each is named "Table.Column" as Jet names them.
    /// </summary>
    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
            return Fill(table);
        }

        public int Fill(DataTable dataTable)
        {
            OleDbConnection connection = SelectCommand.Connection;
            bool opened = !connection.IsOpen;
            if (opened)
                connection.Open();
            try
            {
                using (SqliteCommand command = SelectCommand.ToSqlite())
                using (SqliteDataReader reader = command.ExecuteReader())
                    return load(reader, dataTable);
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }

        /// <summary>
        /// Nothing happens here. The library's adapter is a Component, so disposing it also raises
        /// its Disposed event; this one raises none.
        /// </summary>
        public void Dispose()
        {
        }

        private static int load(SqliteDataReader reader, DataTable table)
        {
            int count = reader.FieldCount;
            DataTable schema = reader.GetSchemaTable();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[count];
                reader.GetValues(values);
                rows.Add(values);
            }

            DataColumn[] columns = new DataColumn[count];
            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < count; i++)
            {
                string name = reader.GetName(i);
                string baseTable = "" + schema.Rows[i]["BaseTableName"];
                if (baseTable != "" && isDuplicate(reader, name))
                    name = baseTable + "." + name;
                string unique = name;
                for (int n = 1; !used.Add(unique); n++)
                    unique = name + n;

                Type type = columnType(reader.GetDataTypeName(i), rows, i);
                columns[i] = table.Columns.Contains(unique) ? table.Columns[unique] : table.Columns.Add(unique, type);
            }

            table.BeginLoadData();
            // Every row read is added as a new row. The library's adapter instead updates an
            // existing row whose primary key matches, when the table has a primary key.
            foreach (object[] values in rows)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < count; i++)
                    row[columns[i]] = toJet(values[i], columns[i].DataType);
                table.Rows.Add(row);
                row.AcceptChanges();
            }
            table.EndLoadData();
            return rows.Count;
        }

        private static bool isDuplicate(SqliteDataReader reader, string name)
        {
            int found = 0;
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    found++;
            return found > 1;
        }

        private static Type columnType(string declared, List<object[]> rows, int index)
        {
            Type type;
            long length;
            if (!string.IsNullOrEmpty(declared))
            {
                JetSql.TypeCode(declared, out type, out length);
                return type;
            }

            // A computed column has no declared type: take its values' type.
            type = null;
            bool wide = false;
            foreach (object[] values in rows)
            {
                object value = values[index];
                if (value is long)
                    wide |= (long)value < int.MinValue || (long)value > int.MaxValue;
                if (value is double && type == typeof(long))
                    type = typeof(double);
                if (type == null && value != DBNull.Value)
                    type = value.GetType();
            }
            if (type == typeof(long))
                return wide ? typeof(long) : typeof(int);
            return type ?? typeof(string);
        }

        private static object toJet(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            if (value.GetType() == type)
                return value;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
