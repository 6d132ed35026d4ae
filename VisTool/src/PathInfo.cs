using System;
using System.Collections.Generic;
using System.Linq;

namespace VisTool
{
    /// <summary>
    /// Holds the state of one path expression while it is parsed; state starts at ExpectPrimary.
    /// </summary>
    public class PathInfo
    {
        public string foreignForm;

        // A Boolean variable to determine if the identifier is OK
        public bool identOK;

        // The type of variable in the VisTool path expression
        public Type operandType;

        public PathState state = PathState.ExpectPrimary;
        public Template T = null;
        public Template Tsource = null;
        public Expression leftNode = null;
        public Token dot = null;
        public Token prefix = null;
        public Token ident = null;
        public Stack<string> brackets = new Stack<string>();
        public List<Relationship> JoinOne = new List<Relationship>();
        public string aggregateName;

        public RecordRefExpr tempRecordRefExpr;

        /// <summary>
        /// Union of the table names from Tsource's data source and from a RecordSetExpr left node,
        /// deduplicated ignoring case. Tsource's names come first and the first spelling seen is
        /// kept. The list is empty when neither source is present.
        /// </summary>
        public List<string> GetSetNames()
        {
            List<string> ret = new List<string>();
            if (Tsource != null)
            {
                foreach (string tableName in Tsource.dataSource.GetSetNames())
                {
                    if (!ret.Contains(tableName, StringComparer.OrdinalIgnoreCase))
                        ret.Add(tableName);
                }
            }
            if (leftNode != null && leftNode is RecordSetExpr)
            {
                foreach (string tableName in ((RecordSetExpr)leftNode).GetSetNames())
                {
                    if (!ret.Contains(tableName, StringComparer.OrdinalIgnoreCase))
                        ret.Add(tableName);
                }
            }
            return ret;
        }

        /// <summary>
        /// The tables the next link starts from: after a many-to-one step, that step's target table.
        /// </summary>
        public List<string> GetLinkTables()
        {
            return state == PathState.Record ? new List<string> { JoinOne.Last().ToTableName } : GetSetNames();
        }
    }
}
