/*
 * Builds a query fragment from separately held clause texts: TOP first, then the table text, then
 * WHERE, GROUP BY, HAVING and ORDER BY when each is non-empty.
 */
namespace VisTool
{
    using System;

    public class SQLStatement
    {
        public string TableExpr;
        public string WhereExpr;
        public string GroupByExpr;
        public string HavingExpr;
        public string OrderByExpr;
        public string TopExpr;

        public string SQL()
        {
            // Without table text there is nothing to attach the clauses to, so null is returned.
            if (string.IsNullOrEmpty(TableExpr))
                return null;

            return (string.IsNullOrEmpty(TopExpr) ? "" : " TOP " + TopExpr.Trim())
                + TableExpr.TrimEnd()
                + (string.IsNullOrEmpty(WhereExpr) ? "" : " WHERE " + WhereExpr.Trim())
                + (string.IsNullOrEmpty(GroupByExpr) ? "" : " GROUP BY " + GroupByExpr.Trim())
                + (string.IsNullOrEmpty(HavingExpr) ? "" : " HAVING " + HavingExpr.Trim())
                + (string.IsNullOrEmpty(OrderByExpr) ? "" : " ORDER BY " + OrderByExpr.Trim());
        }
    }
}
