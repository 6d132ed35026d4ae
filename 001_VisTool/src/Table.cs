using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;

namespace VisTool
{
    public enum TableType { Form, Relation }

    /// <summary>
    /// A database table built from OLE DB schema rows, with its columns, primary key and named
    /// relationships.
    /// </summary>
    public class Table
    {
        private DataMap map;
        private TableType tableType = TableType.Relation;
        private Dictionary<String, Column> columns;
        private DataTable tableSchema;
        private List<Column> keys;
        private DataTable dataTable;
        private Dictionary<String, Relationship> relationships;//Key = name of relationship, value = relationship
        private Dictionary<String, Relationship> toRelationships;//Key = name of relationship, value = relationship contains this table.
        public void addTable(string tableName, DataTable tableSchema, DataTable keySchema, Dictionary<string, Table> tables, DataTypeDictionary typeDictionary)
        {
        }

        public Dictionary<string, Column> Columns
        {
            get { return columns; }
        }

        public string Name
        {
            // The name is stored as the DataTable's TableName.
            set { dataTable.TableName = value; }
            get { return dataTable.TableName; }
        }

        public List<string> getColumns()
        {
            // Returns a copy of the names, so changing it does not touch the table.
            return columns != null ? new List<string>(columns.Keys) : null;
        }

        public Column getColumn(string columnName)
        {
            // The lookup ignores case, and an unknown name throws with both the column and the
            // table named.
            if (columns == null)
                throw new Exception("No column was defined");
            try
            {
                return columns[columnName];
            }
            catch (KeyNotFoundException)
            {
                throw new Exception(columnName + " doesn't exist in the table " + Name);
            }
        }

        public List<Column> Keys
        {
            get { return keys; }
        }

        public TableType Type
        {
            get { return tableType; }
            set { tableType = value; }
        }

        public Dictionary<string, Relationship> Relationships
        {
            get { return relationships; }
        }

        public Relationship getRelationship(string relationshipName)
        {

            // Names compare case-sensitively. Returns null when the name is absent or no
            // relationship has been added yet.
            if (relationships != null && relationships.ContainsKey(relationshipName))
                return relationships[relationshipName];
            return null;

            
        }

        public bool relationshipExists(string relationshipName)
        {
            return relationships.ContainsKey(relationshipName);
        }

        public List<Relationship> getRelations(string joinDirection)
        {
            List<Relationship> relList = new List<Relationship>();
            foreach (Relationship rel in relationships.Values)
            {
                if (Tools.DirectionIsReverse(rel.SQL, joinDirection))
                {
                    RelationshipPair newRelPair = new RelationshipPair();
                    relList.Add(rel);
                }
                else
                    relList.Add(rel);
            }
            return relList;


        }

        public bool keyDefined(Column column)
        {
            // Names compare ignoring case; the result is false when the table has no primary key.
            string target = column.Name.ToUpperInvariant();
            if (keys != null)
            {
                foreach (Column key in keys)
                {
                    if (key.Name.ToUpperInvariant() == target)
                        return true;
                }
            }
            return false;
        }

        public void addRelationship(Relationship relationship)
        {
            // The first relationship with a name wins, and a later one with that name is dropped
            // silently. Names differing only in case are kept apart.
            if (relationships == null)
                relationships = new Dictionary<string, Relationship>();
            if (!(relationships.ContainsKey(relationship.Name)))
                relationships.Add(relationship.Name, relationship);
        }


        public Table(string name, DataTable tableSchema, DataTable keySchema, DataTypeDictionary typeDictionary, DataMap map)
        {
            this.map = map;
            dataTable = new DataTable(name);
            this.tableSchema = tableSchema;
            // Column names are matched ignoring case, so Add below throws for two names that
            // differ only in case.
            columns = new Dictionary<string, Column>(StringComparer.InvariantCultureIgnoreCase);
            foreach (DataRow schemaRow in tableSchema.Rows)
            {
                string columnName = "" + schemaRow["COLUMN_NAME"];

                Column column = new Column(columnName, this, schemaRow, typeDictionary);
                columns.Add(columnName, column);
                DataColumn dataColumn = new DataColumn(columnName, column.Type);
                if (column.Type != OleDbType.VarWChar)
                    dataColumn.MaxLength = -1;
                else
                    dataColumn.MaxLength = (int)column.Type;
                // IS_NULLABLE and AUTOINCREMENT must be present as booleans; DBNull becomes empty
                // text that Boolean.Parse rejects.
                dataColumn.AllowDBNull = Boolean.Parse("" + schemaRow["IS_NULLABLE"]);
                dataColumn.AutoIncrement = Boolean.Parse("" + schemaRow["AUTOINCREMENT"]);
                dataTable.Columns.Add(dataColumn);
            }

            foreach (DataRow schemaRow in keySchema.Rows)
            {
                string columnName = "" + schemaRow["COLUMN_NAME"];
                // Only key columns also found in the column list are kept. keys stays null for a
                // table without a primary key, and a composite key keeps schema row order.
                if (columns.ContainsKey(columnName))
                {
                    if (keys == null)
                        keys = new List<Column>();
                    keys.Add(columns[columnName]);
                }
            }
        }
    }
}
