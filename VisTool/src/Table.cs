/*
 * Adds to the Table class a form-or-relation type flag, a way to list its relationships with a
 * join-direction check, and a case-insensitive test of whether a column is one of its keys.
 * Tools.DirectionIsReverse reads the first JOIN in a relationship's SQL and compares its target
 * with a given table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace VisTool
{
    public enum TableType { Form, Relation }

    public partial class Table
    {
        private TableType tableType = TableType.Relation;
        public void addTable(string tableName, DataTable tableSchema, DataTable keySchema, Dictionary<string, Table> tables, DataTypeDictionary typeDictionary)
        {
        }

        public TableType Type
        {
            get { return tableType; }
            set { tableType = value; }
        }

        /// <summary>
        /// Each relationship is added whichever way the direction test goes, so the result holds
        /// all of them in dictionary order.
        /// </summary>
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
            // Keys are matched by name ignoring case, not by Column instance; a table without keys
            // gives false.
            string target = column.Name.ToUpperInvariant();
            if (keys != null)
            {
                foreach (Column key in keys.Values)
                {
                    if (key.Name.ToUpperInvariant() == target)
                        return true;
                }
            }
            return false;
        }
    }

    public class RelationshipPair { }

    public static class Tools
    {
        /// <summary>
        /// True when the join text of a relationship goes to the table named by joinDirection,
        /// that is, when the relationship is read from its far side.
        /// </summary>
        public static bool DirectionIsReverse(string sql, string joinDirection)
        {
            // Only the first JOIN counts, and null text counts as empty. "inner join Customer on
            // ..." with joinDirection "customer" gives true.
            Match m = Regex.Match(sql ?? "", @"\bJOIN\s+(\w+)", RegexOptions.IgnoreCase);
            return m.Success && string.Equals(m.Groups[1].Value, joinDirection, StringComparison.OrdinalIgnoreCase);
        }
    }
}
