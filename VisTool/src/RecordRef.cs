/*
 * Pairs a DataRow with the Relationship that links it. The key-field getters pass through the
 * relationship's from-key and to-key field lists, and GetKeyValues reads the row's values for the
 * from-key fields.
 */
using System.Collections.Generic;
using System.Data;

namespace VisTool
{
    public class RecordRef
    {
        public Relationship relation;
        public DataRow Row;
        public RecordRef(DataRow row, Relationship relation)
        {
            this.Row = row;
            this.relation = relation;
        }
        public List<Field> GetFromKeyFields()
        {
            return relation.FromKeysFields;
        }
        public List<Field> GetToKeyFields()
        {
            return relation.ToKeysFields;
        }

		// create a list of the key/identity values
        public List<object> GetKeyValues()
        {
            List<object> values = new List<object>();
            foreach(Field f in relation.FromKeysFields)
            {
                // The column is looked up by the field's ToString(), and values follow
                // FromKeysFields order. A missing column name makes the DataRow indexer throw.
                values.Add(Row[f.ToString()]);
            }
            return values;
        }
    }

}
