/*
 * Keeps one map's settings together with the database schema it describes. Assigning
 * ConnectionString may rewrite a bare .mdb data source so it points beside the map file. It then
 * opens the database and builds a case-insensitive registry of Table objects from the tables,
 * columns and primary keys. Relationships are later registered against those tables, and the
 * lookup methods search them by table and relationship name. So the map file path has to be set
 * before the connection string, and the connection string before any Relationship is created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;


namespace VisTool
{
    /// <summary>
    /// Summary description for DataMap.
    /// </summary>
    public class DataMap
    {
        // Define the additional attributes of the Map file

        private string _DataView = "";
        private string _InteractionMode = "";
        private string _TimeMode = "";
        private string _SimulatedTime;
        private string _ScreenSize = "";
        private string _ScreenWidth;
        private string _ScreenHeight;
        private string _UpdateMode = "";
        private string _startUpForm = "";
        /// <summary>
        /// Filled by each Relationship constructor. The outer key is the from-table name as given,
        /// compared with case; the inner key is the relationship name, and the value is text such
        /// as "MANY, join ...".
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _TableRelationDict = new Dictionary<string, Dictionary<string, string>>();

        public string DataView
        {
            get { return _DataView; }
            set { _DataView = value; }
        }

        public string InteractionMode
        {
            get { return _InteractionMode; }
            set { _InteractionMode = value; }
        }

        public string TimeMode
        {
            get { return _TimeMode; }
            set { _TimeMode = value; }
        }

        public string SimulatedTime
        {
            get { return _SimulatedTime; }
            set { _SimulatedTime = value; }
        }

        public string ScreenSize
        {
            get { return _ScreenSize; }
            set { _ScreenSize = value; }
        }

        public string ScreenWidth
        {
            get { return _ScreenWidth; }
            set { _ScreenWidth = value; }
        }

        public string ScreenHeight
        {
            get { return _ScreenHeight; }
            set { _ScreenHeight = value; }
        }

        public string UpdateMode
        {
            get { return _UpdateMode; }
            set { _UpdateMode = value; }
        }

        public string StartUpForm
        {
            get { return _startUpForm; }
            set { _startUpForm = value; }
        }

        public Dictionary<string, Dictionary<string, string>> TableRelationDict
        {
            get { return _TableRelationDict; }
            set { _TableRelationDict = value; }
        }

        private string _connectionString;
        private string filePath = "";

        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                // For example, "Provider=...;Data Source=sales.mdb" becomes "...Data
                // Source=X\maps\sales.mdb" when there is no sales.mdb in the working directory but
                // there is one in the map folder "X\maps". A name with a folder or drive part
                // fails the pattern and is left as written.
                if (regexDataSource.IsMatch(value))
                {
                    string dataSource = regexDataSource.Match(value).Groups["matched"].Value;
                    if (!string.IsNullOrEmpty(dataSource))
                    {
                        // File.Exists resolves the bare name against the process's current
                        // directory, so a file found there wins over the map folder.
                        if (!File.Exists(dataSource + ".mdb"))
                        {
                            string fullDataSource = GetMapFileDirectory() + "\\" + dataSource + ".mdb";
                            if (File.Exists(fullDataSource))
                                _connectionString = _connectionString.Replace(dataSource + ".mdb", fullDataSource);
                        }
                    }
                }

                // Runs on every assignment, even when nothing was rewritten, so the database must
                // be reachable whenever this property is set.
                loadSchema();
            }
        }

        /// <summary>
        /// Captures only names made of word characters before ".mdb". "Data" and "Source" must be
        /// separated by whitespace, in any letter case.
        /// </summary>
        private static Regex regexDataSource = new Regex(@"Data\s+Source\s*=\s*(?<matched>[_\w\d]+)\.mdb", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public string GetMapFilePath()
        {
            return filePath;
        }

        /// <summary>
        /// A path without any separator, including the empty path left by the parameterless
        /// constructor, gives LastIndexOfAny -1, and Substring then throws.
        /// </summary>
        public string GetMapFileDirectory()
        {
            // For example, "X\maps\a.map" gives "X\maps"; a path written with '/' is cut at its last '/'.
            return filePath.Substring(0,filePath.LastIndexOfAny(new[] { '\\', '/' }));
        }

        private DataSet dataSet;

        public DataSet DataSet
        {
            get { return dataSet; }
        }

        private DataTypeDictionary typeDictionary;
        private Dictionary<string, DataTable> schema;

        public Dictionary<string, DataTable> Schema
        {
            get { return schema; }
        }
        private Dictionary<string, Table> tables;

        public Dictionary<string, Table> Tables
        {
            get { return tables; }
        }

        /// <summary>
        /// Each call replaces the connection and the schema dictionary, but tables is kept and
        /// addTable skips names already present. A reload therefore keeps the existing Table
        /// objects and only adds newly found tables.
        /// </summary>
        public void loadSchema()
        {
            connection = new OleDbConnection(_connectionString);

            // Table names match ignoring case here, so two database tables that differ only in
            // case would make schema.Add throw.
            schema = new Dictionary<string, DataTable>(StringComparer.InvariantCultureIgnoreCase);
            object[] restrictions;
            DataTable tableTable;

            // Restrictions are catalog, schema, table name and table type; "TABLE" leaves out
            // views and system tables.
            restrictions = new Object[] { null, null, null, "TABLE" };
            connection.Open();
            tableTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, restrictions);

            foreach (DataRow schemaRow in tableTable.Rows)
            {

                string tableName = "" + schemaRow["TABLE_NAME"];

                // The third restriction limits the column rows to this one table.
                restrictions = new object[] { null, null, tableName, null };
                DataTable columnTable, keyTable;

                columnTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, restrictions);
                // Primary key restrictions stop at the table name, the third position.
                keyTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName });
                schema.Add(tableName, columnTable);

                addTable(tableName, columnTable, keyTable);
            }

            connection.Close();
        }

        public OleDbConnection Connection
        {
            get { return connection; }
        }

        private OleDbConnection connection;

        public DataMap()
        {
            typeDictionary = new DataTypeDictionary();
            dataSet = new DataSet("DataSet");
        }

        /// <param name="table"></param>
        public void addTable(Table table)
        {
            // When a table of the same name, ignoring case, is already registered, that one stays
            // and the argument is not stored.
            if (tables == null)
                tables = new Dictionary<string, Table>(StringComparer.InvariantCultureIgnoreCase);

            if (tables.ContainsKey(table.Name))
                table = tables[table.Name];
            else
                tables.Add(table.Name, table);
        }

        /// <summary>
        /// Collects every relationship of the from table whose target table name equals toTableName
        /// ignoring case, in the dictionary's order, and gives an empty list when none match.
        /// getTable throws for an unknown table.
        /// </summary>
        public List<Relationship> GetRelations(string fromTableName, string toTableName)
        {
            List<Relationship> pathRelations = new List<Relationship>();

            Table fromTable = getTable(fromTableName);
            if (fromTable == null) return pathRelations;//how did you get here?

            var relationsEnumerator = fromTable.Relationships.GetEnumerator();
            while (relationsEnumerator.MoveNext())
            {
                if (relationsEnumerator.Current.Value.ToTableName.ToUpperInvariant() == toTableName.ToUpperInvariant())
                {
                    pathRelations.Add(relationsEnumerator.Current.Value);
                }
            }
            return pathRelations;
        }

        /// <summary>
        /// This method takes a table and a relationship name and return you the relationship from the table. This method makes sense only if there is no ambiguity.
        /// </summary>
        /// <param name="fromTableName"></param>
        /// <param name="relationshipName"></param>
        public Relationship GetRelation(string fromTableName, string relationshipName)
        {
            // Relationship names match ignoring case, and the result is null when the table has
            // none by that name.
            Table fromTable = getTable(fromTableName);
            if (fromTable != null)
                return fromTable.getRelationship(relationshipName);
            return null;
        }

        /// <summary>
        /// This overload of the GetRelations method takes a List of tables and a relationship name as parameters, searches for any table that has a relationship whose name matches the relationship name input variable and returns that relationship or a list of relationship with the same name from multiple.
        /// </summary>
        /// <param name="fromTableNames"></param>
        /// <param name="relName"></param>
        /// <returns></returns>
        public List<Relationship> GetRelations(List<string> fromTableNames, string relName)
        {
            // Names compare ignoring case, as in GetRelation. Matches come back in list order,
            // and an unknown table name throws.
            List<Relationship> pathRelations = new List<Relationship>();

            foreach (string fromTableName in fromTableNames)
            {
                Table fromTable = getTable(fromTableName);
                // A table without relationships has none to match.
                if (!fromTable.hasRelationships()) continue;
                Dictionary<string, Relationship>.Enumerator relationsEnumerator = fromTable.Relationships.GetEnumerator();
                while (relationsEnumerator.MoveNext())
                {
                    if (relationsEnumerator.Current.Value.Name.ToUpperInvariant() == relName.ToUpperInvariant())
                    {
                        pathRelations.Add(relationsEnumerator.Current.Value);
                    }
                }

            }
            return pathRelations;
        }
       /**********************************************
        * Added to retrieve a DataMap directly
        * from the path to the .MAP file
        **********************************************/
        public DataMap(string filePath) : this()
        {
            // Set here so that a later ConnectionString assignment can find a bare .mdb name in
            // the map file's folder. The chained constructor supplies the type dictionary and the
            // DataSet.
            this.filePath = filePath;
        }

        /// <summary>
        /// A missing table name becomes a general Exception. If no table was ever added, tables is
        /// null and the indexer throws NullReferenceException instead.
        /// </summary>
        public Relationship getRelationship(string relationshipName, string tableName)
        {
            Table table = null;
            try
            {
                table = tables[tableName];
            }
            catch (KeyNotFoundException)
            {
                throw new Exception("The table doesn't exist in the map");
            }
            return table.getRelationship(relationshipName);
        }

        public Relationship getRelationship(string relationshipName, Table table)
        {
            try
            {
                // Swaps the argument for the registered Table of the same name, so the registry's
                // instance answers even when another object with that name is passed.
                table = tables[table.Name];
            }
            catch (KeyNotFoundException)
            {
                throw new Exception("The table doesn't exist in the map");
            }
            return table.getRelationship(relationshipName);
        }

        /// <summary>
        /// Never returns null: an empty registry and an unknown name both throw, with different
        /// messages.
        /// </summary>
        public Table getTable(string tableName)
        {
            if (tables == null)
                throw new Exception("No table has been defined");
            try
            {
                return tables[tableName];
            }
            catch (KeyNotFoundException)
            {
                throw new Exception("The table doesn't exist in the map");
            }
        }

        public bool FieldExists(String tableName, String columnName)
        {
            // The table name matches ignoring case; a table whose Columns is null counts as having
            // no fields.
            if (tables != null)
                if (tables.ContainsKey(tableName))
                    if (tables[tableName].Columns != null && tables[tableName].Columns.ContainsKey(columnName))
                        return true;
            return false;
        }

        public bool FieldExists(string tableName, Column column)
        {
            return FieldExists(tableName, column.Name);
        }

        public bool FieldExists(Table table, Column column)
        {
            return FieldExists(table.Name, column.Name);
        }

        public bool TableExists(string tableName)
        {
            // Gives false rather than an exception when nothing has been loaded.
            if (tables == null) return false;
            return tables.ContainsKey(tableName);
        }

        public bool TableExists(Table table)
        {
            return TableExists(table.Name);
        }

        public List<string> getTableNames()
        {
            // Returns a new list copied from the keys, or null rather than an empty list when no
            // table was loaded.
            if (tables != null)
                return tables.Keys.ToList<string>();
            return null;
        }

        public Dictionary<string, List<string>> getColumnNames()
        {
            // The result uses the default comparer, so unlike tables its keys match with case.
            // Tables whose getColumns gives null are left out, and null comes back when nothing
            // was loaded.
            Dictionary<string, List<string>> columnNames = null;
            if (tables != null)
            {
                columnNames = new Dictionary<string, List<string>>();
                foreach (Table table in tables.Values)
                    if (table.getColumns() != null)
                        columnNames.Add(table.Name, table.getColumns());
            }
            return columnNames;
        }

        public void addTable(string tableName, DataTable tableSchema, DataTable keySchema)
        {
            Table table = null;
            if (tables == null)
                tables = new Dictionary<string, Table>(StringComparer.InvariantCultureIgnoreCase);
            // An existing entry wins and the given schema tables are ignored for it. A new Table
            // is built with the shared type dictionary and this map.
            if (tables.ContainsKey(tableName))
                table = tables[tableName];
            else
            {
                table = new Table(tableName, tableSchema, keySchema, typeDictionary, this);
                tables.Add(table.Name, table);
            }
        }

        /// <summary>
        /// Headings are joined to names with no space, so a table named Orders prints as
        /// "TableOrders". Reading ConnectionString here does not reload the schema.
        /// </summary>
        public string Print()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("StartForm:" + StartUpForm);
            sb.AppendLine("Database connection:" + ConnectionString);

            if (tables != null)
            {
                foreach (Table table in tables.Values)
                {
                    sb.Append(Environment.NewLine + Environment.NewLine + "Table" + table.Name + " has the following relationships: " + Environment.NewLine);

                    foreach (Relationship relationship in table.Relationships.Values)
                    {
                        sb.Append("Relationship Name" + relationship.Name + Environment.NewLine);

                        foreach (Column column in relationship.FromKeys)
                            sb.Append("From keys" + column.Name + Environment.NewLine);

                        foreach (Column column in relationship.ToKeys)
                            sb.Append("To keys" + column.Name + Environment.NewLine);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first match in list order, skipping names not in the registry, and null when
        /// no listed table has the relationship.
        /// </summary>
        public Relationship getFirstRelationship(List<string> tableNames, string relationshipName)
        {
            foreach (string tableName in tableNames)
            {
                if (tables.ContainsKey(tableName))
                {
                    Table table = tables[tableName];
                    if (table.relationshipExists(relationshipName))
                        return table.getRelationship(relationshipName);
                }
            }
            return null;
        }

        /// <summary>
        /// Counts tables, not relationships. For ["A", "B", "Z"], where A and B each have the name
        /// and Z is unknown, the result is 2; a name listed twice counts twice.
        /// </summary>
        public int getRelationshipCount(List<string> tableNames, string relationshipName)
        {
            int count = 0;
            foreach (string tableName in tableNames)
            {
                if (tables.ContainsKey(tableName))
                    if (tables[tableName].relationshipExists(relationshipName))
                        count++;
            }
            return count;
        }
    }
}
