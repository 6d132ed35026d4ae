/*
 * Describes one named join from a table, parsed out of its SQL join text into key Fields and key
 * Columns. The constructor records it in the map's TableRelationDict, and also on the from table
 * when that table is registered. The SQL setter resolves the join's tables and columns through the
 * map. Both tables must therefore be loaded into the map before a Relationship is built.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace VisTool
{
    public enum CardinalityType { ONE, MANY, Unknown }

    public class Relationship
    {
        public CardinalityType Cardinality;
        private DataMap map;
        private List<Field> fromKeysFields;
        private List<Field> toKeysFields;

        public string Name
        {
            get;
            set;
        }

        public string FullName
        {
            get { return FromTable.Name + "." + Name; }
        }

        private string _sql = "";
        private string _from = "";
        private string _to = "";

        public Relationship(string relationName, string fromTable, CardinalityType cardinality, string SQL, DataMap map)
        {
            this.map = map;
            _from = fromTable;
            fromKeysFields = new List<Field>();
            toKeysFields = new List<Field>();

            this.Name = relationName;
            this.Cardinality = cardinality;
            // Runs before FromTable is looked up, and throws if either table named in the join is
            // missing from the map.
            this.SQL = SQL;

            // A from table not in the map leaves FromTable null, and FullName would then throw.
            if (map.TableExists(fromTable))
            {
                FromTable = map.getTable(fromTable);
                FromTable.addRelationship(this);
            }
            Dictionary<string, string> relationshipHelper = new Dictionary<string, string>();
            relationshipHelper.Add(relationName, cardinality.ToString() + ", " + SQL);
            // assuming no duplicate relationship names appear in VisTool, otherwise error
            // will be triggered : Undefined error when first creating the datamap file
            if (!map.TableRelationDict.ContainsKey(fromTable))
                map.TableRelationDict.Add(fromTable, relationshipHelper);
            else
            {
                relationshipHelper = (Dictionary<string, string>)map.TableRelationDict[fromTable];
                relationshipHelper.Add(relationName, cardinality.ToString() + ", " + SQL);
            }
        }

        public string SQL
        {
            get { return _sql; }
            set
            {
                _sql = value;
                // Only the first "join X on a.b = c.d" is read. For "join Customer on
                // Orders.CustId = Customer.Id" the target is Customer and p1 is Orders, so
                // Orders.CustId is the from key and Customer.Id the to key. Written the other way
                // round, p1 equals the target and the sides swap, giving the same keys.
                Regex regexp = new Regex(@"join\s+(?<totable>[_]*[_a-zA-Z\d]+)\s+on\s+(?<prefix1>[_]*[_a-zA-Z\d]+)\s*\.\s*(?<field1>[_]*[_a-zA-Z\d]+)\s*=\s*(?<prefix2>[_]*[_a-zA-Z\d]+)\s*\.\s*(?<field2>[_]*[_a-zA-Z\d]+)\s*", RegexOptions.IgnoreCase);
                // Text with no match leaves every group empty, and getTable("") then throws.
                Match m = regexp.Match(value);
                _to = m.Groups["totable"].Value;
                string p1 = m.Groups["prefix1"].Value;
                string f1 = m.Groups["field1"].Value;
                string p2 = m.Groups["prefix2"].Value;
                string f2 = m.Groups["field2"].Value;

                Field fromField;
                Field toField;
                // Compares with case, so a prefix that differs from the join target only in case
                // is taken as the from side.
                if (p1 == _to)
                {
                    fromField = new Field() { prefix = p2, field = f2 };
                    toField = new Field() { prefix = p1, field = f1 };
                }
                else
                {
                    fromField = new Field() { prefix = p1, field = f1 };
                    toField = new Field() { prefix = p2, field = f2 };
                }
                // Each assignment appends to the key lists rather than replacing them.
                fromKeysFields.Add(fromField);
                toKeysFields.Add(toField);
                Column fromKey = map.getTable(fromField.prefix).getColumn(fromField.field);
                Column toKey = map.getTable(toField.prefix).getColumn(toField.field);
                // The column lists skip an entry already present; Column defines no Equals, so
                // only a repeat of the same instance is dropped.
                addFromKeys(fromKey);
                addToKeys(toKey);
            }
        }

        public Table FromTable { set; get; }

        public Table ToTable { set; get; }

        public string FromTableName
        {
            get { return _from; }
        }

        public string ToTableName
        {
            get { return _to; }
        }

        public List<Field> FromKeysFields
        {
            get { return fromKeysFields; }
        }

        public List<Field> ToKeysFields
        {
            get { return toKeysFields; }
        }

        public List<Column> FromKeys { set; get; }

        public List<Column> ToKeys { set; get; }

        public void addFromKeys(Column column)
        {
            if (FromKeys == null)
                FromKeys = new List<Column>();
            if (!FromKeys.Contains(column))
                FromKeys.Add(column);
        }

        public void addToKeys(Column column)
        {
            if (ToKeys == null)
                ToKeys = new List<Column>();
            if (!ToKeys.Contains(column))
                ToKeys.Add(column);
        }
    }
}
