/*
 * Builds a table's column and key maps from schema DataTables and keeps its relationships by name.
 * The constructor stores the schema inputs and loads columns first, then keys, because each key
 * row is resolved to a column already in the column map. All three dictionaries compare names
 * case-insensitively and are created on first add, so they stay null while empty; the getters
 * reflect that by returning null, zero or false instead of an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;


namespace VisTool
{
    public partial class Table
    {
        private string name;
        private DataTable schema;
        private DataTable keySchema;
        private DataTypeDictionary typeDictionary;
        private Dictionary<string, Relationship> relationships;
        private Dictionary<string, Column> columns;
        private DataMap map;
        private Dictionary<string, Column> keys;

        public string Name
        {
            get { return name; }
        }
        public Dictionary<string, Relationship> Relationships
        {
            get { return relationships; }
        }

        public Dictionary<string, Column> Columns
        {
            get { return columns; }
        }

        public Dictionary<string, Column> Keys
        {
            get { return keys; }
        }

        public Table(string name, DataTable schema, DataTable keySchema, DataTypeDictionary typeDictionary, DataMap map)
        {
            this.name = name;
            this.schema = schema;
            this.keySchema = keySchema;
            this.typeDictionary = typeDictionary;
            this.map = map;
            loadColumns();
            loadKeys();
        }

        public void loadColumns()
        {
            string columnName;
            Column column;

            foreach (DataRow row in schema.Rows)
            {
                // String concatenation converts the cell object, whatever its type, to text.
                columnName = "" + row["COLUMN_NAME"];
                column = new Column(columnName, this, row, typeDictionary);
                addColumn(column);
            }
        }

        private void loadKeys()
        {
            string columnName;
            Column column;

            foreach (DataRow row in keySchema.Rows)
            {
                columnName = "" + row["COLUMN_NAME"];
                // The key is the same Column object stored in Columns, so both maps share it.
                column = getColumn(columnName);
                addKey(column);
            }
        }

        private void addColumn(Column column)
        {
            if (columns == null)
                columns = new Dictionary<string, Column>(StringComparer.InvariantCultureIgnoreCase);

            // Add throws on a duplicate name, including one that differs only in case, such as ID
            // and id.
            columns.Add(column.Name, column);
        }

        private void addKey(Column column)
        {
            if (keys == null)
                keys = new Dictionary<string, Column>(StringComparer.InvariantCultureIgnoreCase);

            keys.Add(column.Name, column);
        }

        public void addRelationship(Relationship relationship)
        {
            if (relationships == null)
                relationships = new Dictionary<string, Relationship>(StringComparer.InvariantCultureIgnoreCase);

            // A name already present keeps its first relationship; the new one is not stored and
            // its FromTable is left as it was.
            if (relationships.ContainsKey(relationship.Name)){
                 relationship = relationships[relationship.Name];
            }
            else
            {
                relationships.Add(relationship.Name, relationship);
                // Only a newly stored relationship is pointed back at this table.
                relationship.FromTable = this;
            }
        }

        public Relationship getRelationship(string relationshipName)
        {
            if (relationships != null)
                if (relationships.ContainsKey(relationshipName))
                    return relationships[relationshipName];
            return null;
        }

        public Column getColumn(string columnName)
        {
            if (columns != null)
                if (columns.ContainsKey(columnName))
                    return columns[columnName];

            return null;
        }

        /// <summary>
        /// Lookup is by name alone, so a Column from another table with the same name returns this
        /// table's column.
        /// </summary>
        public Column getColumn(Column column)
        {
            return getColumn(column.Name);
        }
        
        /// <summary>
        /// The list is a copy of the names; it is null rather than empty when no column was added.
        /// </summary>
        public List<string> getColumns()
        {
            if (columns != null)
                return columns.Keys.ToList();
            else
                return null;
        }

        public int RelationshipCount()
        {
            if (relationships != null)
                return relationships.Count;
            else
                return 0;
        }

        /// <summary>
        /// Tests only whether the map exists, which addRelationship creates on its first call.
        /// </summary>
        public bool hasRelationships()
        {
            return relationships == null ? false : true;
        }

        public bool relationshipExists(string relationshipName)
        {
            if (relationships != null)
                return relationships.ContainsKey(relationshipName);
            else
                return false;
        }
    }
}
