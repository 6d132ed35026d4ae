/*
 * Turns a parsed record-set expression into SQL text, then into a DataTable filled through OLE DB.
 * Eval evaluates the TOP, join, WHERE, ORDER BY, GROUP BY and HAVING sub-expressions into strings.
 * SQLResult joins all of these but TOP, and GetSelect builds the SELECT list from the registered
 * fields. Load fills a table named after Name in the shared Hotmap data set, then renames the
 * result columns to the full names of the columns that BindFields registered. LinkRecordSetExpr
 * relates two loaded record sets through a DataRelation in that same data set, so both must have
 * been loaded first.
 */
namespace VisTool
{
    using static VisTool.Maps;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;

    public class RecordSetExpr : Expression
    {
        private List<ControlJoin> controlJoins = new List<ControlJoin>();
        public Template Tpl;
        private string strSql;
        private List<SQLStatement> SQLs = new List<SQLStatement>();
        private bool SQLConstructed = false;
        public bool bevaluated = false;
        public DataTable RecordSet;
        public Relationship ParentADOLink;
        public Expression Joinlist;
        public string primaryTable;
        private List<Field> fields = new List<Field>();
        private List<Field> dynamicFields;
        private List<Expression> expFields;
        /// <summary>
        /// Schema columns bound from the non-aggregate fields, each with the key info of the first
        /// field that mapped to it; setFields renames result columns from these.
        /// </summary>
        public Dictionary<Column, KeyInfo> Columns = new Dictionary<Column, KeyInfo>();
        private List<string> setNames;
        /// <summary>
        /// Each expr* field holds a parsed clause and the matching str* field holds its text from
        /// the last Eval; SQLResult and GetSelect read only the text.
        /// </summary>
        public Expression exprWhere;
        private string strWhere;
        public Expression exprOrderby;
        private string strOrderBy;
        public Expression exprGroupby;
        private string strGroupby;
        public Expression exprHaving;
        private string strHaving;
        public Expression exprTop;
        private string strTop;

        public List<ControlJoin> GetControlJoins()
        {
            return controlJoins;
        }

        public List<string> GetSetNames()
        {
            return setNames;
        }

        public string ClauseWhere { get { return strWhere; } }
        public string ClauseOrderBy { get { return strOrderBy; } }
        public string ClauseGroupby { get { return strGroupby; } }
        public string ClauseHaving { get { return strHaving; } }
        public string ClauseTop { get { return strTop; } }

        /// <summary>
        /// The adapter is created once with no select text; Load gives it a new command for each
        /// query.
        /// </summary>
        private OleDbDataAdapter adapter;
        private string selectSQL;
        /// <summary>
        /// Only the named constructor sets dataSet, so Load and LinkRecordSetExpr need a record set
        /// built that way.
        /// </summary>
        private DataSet dataSet;
        public bool loaded;
        public string Name;

        /// <summary>
        /// Chains to the parameterless constructor first, so the lists and the adapter exist before
        /// the name and the shared data set are set.
        /// </summary>
        internal RecordSetExpr(string name) : this()
        {
            this.Name = name;
            dataSet = Hotmap.DataSet;
        }

        public RecordSetExpr()
        {
            setNames = new List<string>();
            expFields = new List<Expression>();
            fields = new List<Field>();

            adapter = new OleDbDataAdapter(selectSQL, Hotmap.Connection);
        }

        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            Tpl = tpl;

            // TOP is kept apart from the rest of the SQL text because GetSelect places it right
            // after SELECT.
            if (exprTop != null)
                strTop = exprTop.Eval(context, tpl, runtime).ToString();

            // The join list gives the base text that the clauses are appended to; it is always
            // evaluated, unlike the optional clauses.
            strSql = Joinlist.Eval(context, tpl, runtime).ToString();
            bevaluated = true;

            if (exprWhere != null)
                strWhere = exprWhere.Eval(context, tpl, runtime).ToString();

            if (exprOrderby != null)
                strOrderBy = exprOrderby.Eval(context, tpl, runtime).ToString();

            if (exprGroupby != null)
                strGroupby = exprGroupby.Eval(context, tpl, runtime).ToString();

            if (exprHaving != null)
                strHaving = exprHaving.Eval(context, tpl, runtime).ToString();

            return SQLResult;
        }

        public string SQLResult
        {
            get
            {
                // Without join text there is no query, so any clauses are dropped and null is
                // returned.
                if (string.IsNullOrEmpty(strSql))
                    return null;

                // Clauses follow SQL order, each trimmed and added only when non-empty; for
                // example join text 'FROM T ' with WHERE ' a = 1' and ORDER BY 'b' gives 'FROM T
                // WHERE a = 1 ORDER BY b'.
                return strSql.Trim()
                    + (string.IsNullOrEmpty(strWhere) ? "" : " WHERE " + strWhere.Trim())
                    + (string.IsNullOrEmpty(strGroupby) ? "" : " GROUP BY " + strGroupby.Trim())
                    + (string.IsNullOrEmpty(strHaving) ? "" : " HAVING " + strHaving.Trim())
                    + (string.IsNullOrEmpty(strOrderBy) ? "" : " ORDER BY " + strOrderBy.Trim());
            }
        }

        public void AddControlJoins(ControlJoin join)
        {
            // Adds the join only when no existing one has the same target form, target template
            // and relation full name, all compared ignoring case, so repeated registration keeps a
            // single entry.
            if (controlJoins.Count(p => p.TargetFormName.ToUpperInvariant() == join.TargetFormName.ToUpperInvariant()
                && p.TargetTemplateName.ToUpperInvariant() == join.TargetTemplateName.ToUpperInvariant()
                && p.Relation.FullName.ToUpperInvariant() == join.Relation.FullName.ToUpperInvariant()) == 0)

                controlJoins.Add(join);
        }

        public void AddSetName(string name)
        {
            // Each name is kept once, ignoring case; the first spelling seen is the one stored.
            if (!setNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                setNames.Add(name);
        }

        /// <summary>
        /// Emits "SELECT [TOP n] f1, f2" or "SELECT [TOP n] *" when there are no fields; with
        /// VisEngine.LimitedRows, a select without its own TOP gets TOP MaxRows. The caller
        /// appends the FROM/WHERE text from SQLResult.
        /// </summary>
        public string GetSelect(Template tpl)
        {
            string select = @"SELECT ";

            // An explicit TOP wins over the engine-wide row limit; for example with no TOP,
            // LimitedRows on, MaxRows 500 and no fields, the result is 'SELECT TOP 500 *'.
            if (!string.IsNullOrEmpty(strTop))
                select += @"TOP " + strTop.Trim() + @" ";
            else if (VisEngine.LimitedRows)
                select += @"TOP " + VisEngine.MaxRows + @" ";

            List<Field> fieldlist = GetFields(tpl);

            if (fieldlist.Count > 0)
            {
                for (int i = 0; i < fieldlist.Count; i++)
                {
                    // Each field goes in through its string form, separated by ', ' with nothing
                    // after the last one.
                    select += fieldlist[i];
                    if (i != fieldlist.Count - 1)
                        select += @", ";
                }
            }
            else select = select.Trim() + " *";
            return select.Trim();
        }

        private List<Field> GetFields(Template tpl)
        {
            // Columns are bound from the fields list as it stands before the dynamic expressions
            // below add to it.
            BindFields();

            // With no dynamic field expressions, the statically added fields are the whole list.
            if (expFields == null || expFields.Count == 0)
                return fields;

            if (dynamicFields == null)
            {
                Field field;
                foreach (Expression fieldExpr in expFields)
                {
                    // Each dynamic expression is evaluated with no control instance in the Init
                    // state and must yield a Field; it is added unless a field with the same name,
                    // alias and aggregate flag (ignoring case) is already present.
                    field = (Field)fieldExpr.Eval(null, tpl, Parser.RuntimeState.Init);
                    if (fields.Count(p => p.@field.ToUpperInvariant() == field.@field.ToUpperInvariant()
                        && p.alias.ToUpperInvariant() == field.alias.ToUpperInvariant()
                        && p.isAggregate == field.isAggregate) == 0)
                        fields.Add(field);
                }
            }
            return fields;
        }

        public void AddField(Field field)
        {
            if (Parser.isTail) return;  // 尾部模版不计算记录集
            // Duplicates are matched by table prefix, field name (both ignoring case) and
            // aggregate flag, so the same column taken once plain and once aggregated is kept
            // twice.
            if (fields.Count(p => p.prefix.ToUpperInvariant() == field.prefix.ToUpperInvariant()
                && p.@field.ToUpperInvariant() == field.@field.ToUpperInvariant()
                && p.isAggregate == field.isAggregate) == 0)
                fields.Add(field);
        }

        public List<Expression> GetDynamicFieldExpressions()
        {
            return expFields;
        }

        public void AddDynamicField(Expression field)
        {
            // Skips an expression already in the list by List.Contains, that is by the
            // expression's Equals.
            if (!expFields.Contains(field))
                expFields.Add(field);
        }

        public void BindFields()
        {
            Table table = null;
            Column column = null;

            // Aggregate fields are skipped; every other field is resolved with its prefix as the
            // table name and its field name as the column, then registered with its key.
            foreach (Field field in fields)
                if (!field.isAggregate)
                {
                    table = Hotmap.getTable(field.prefix);
                    column = table.getColumn(field.@field);
                    AddColumn(column, field.Key);
                }
        }

        public void AddColumn(Column column, KeyInfo key)
        {
            // The first key registered for a column is kept; later ones are ignored.
            if (!Columns.ContainsKey(column))
                Columns.Add(column, key);
        }

        public bool SQLChanged(string sql)
        {
            // Compares case-sensitively with the text of the last Load; before any Load selectSQL
            // is null, so any non-null text counts as changed.
            if (string.Compare(sql, selectSQL, false) != 0)
                return true;
            else return false;
        }

        public void Unload()
        {
            if (loaded)
            {
                // Relations are cleared before the columns they use, then the rows, leaving an
                // empty table that the next Fill gives a fresh schema.
                RecordSet.ParentRelations.Clear();
                RecordSet.ChildRelations.Clear();
                RecordSet.Columns.Clear();
                RecordSet.Clear();
                loaded = false;
            }
        }
        public void Load(string sql)
        {
            // Unloading first makes Fill rebuild the table from the new query instead of merging
            // rows into the old schema.
            Unload();

            selectSQL = sql;
            adapter.SelectCommand = new OleDbCommand(selectSQL, Hotmap.Connection);
            // Fill writes into the table named Name in the shared data set and creates it on first
            // use.
            adapter.Fill(dataSet, @Name);

            RecordSet = dataSet.Tables[@Name];

            loaded = true;
            // Runs after every fill, because Unload dropped the columns renamed last time.
            setFields();
        }

        private void setFields()
        {
            foreach (Column col in Columns.Keys)
            {
                // Matches result columns to bound columns by bare name, ignoring case, and renames
                // them to the full name; a result column that matches no bound column keeps its
                // name.
                foreach (DataColumn dc in RecordSet.Columns)
                    if (string.Compare(dc.ColumnName, col.Name, true) == 0)
                        dc.ColumnName = col.FullName;
            }
        }

        private Column getColumn(Field field)
        {
            Table table = Hotmap.getTable(field.prefix);
            if (table != null)
                return table.getColumn(field.@field);
            else return null;
        }

        private List<Column> getColumns(List<Field> fields)
        {
            List<Column> list = new List<Column>();
            Column col = null;

            foreach (Field field in fields)
            {
                col = getColumn(field);
                if (col != null)
                    list.Add(col);
            }
            return list;
        }

        private bool columnExists(string columnFullName)
        {
            foreach (Column c in Columns.Keys)
                if (string.Compare(c.FullName, columnFullName, true) == 0)
                    return true;

            return false;
        }

        public DataRelation LinkRecordSetExpr(RecordSetExpr toBeLinkedRecordSetExpr,
            List<Field> fromKeyFields, List<Field> toKeyFields, string linkName, CardinalityType cardinality)
        {
            DataColumn[] fromColumns, toColumns;
            DataColumn[] parentColumns = null;
            DataColumn[] childColumns = null;
            DataRelation relation;

            DataTable fromTable = RecordSet;
            DataTable toTable = toBeLinkedRecordSetExpr.RecordSet;

            fromColumns = new DataColumn[fromKeyFields.Count];
            // Key columns are looked up in each loaded table by prefix, a dot and the field name;
            // the string indexer returns null for a name it does not find.
            for (int i = 0; i < fromKeyFields.Count; i++)
                fromColumns[i] = fromTable.Columns[fromKeyFields[i].prefix + "." + fromKeyFields[i].@field];

            toColumns = new DataColumn[toKeyFields.Count];
            for (int i = 0; i < toKeyFields.Count; i++)
                toColumns[i] = toTable.Columns[toKeyFields[i].prefix + "." + toKeyFields[i].@field];

            // ONE makes the linked record set the parent and this one the child; MANY reverses
            // that, so this record set's rows own the linked rows.
            switch (cardinality)
            {
                case CardinalityType.ONE:
                    parentColumns = toColumns;
                    childColumns = fromColumns;
                    break;

                case CardinalityType.MANY:
                    parentColumns = fromColumns;
                    childColumns = toColumns;
                    break;
            }

            // A relation of the same name from an earlier link is removed, so relinking after a
            // reload does not fail on a duplicate name.
            if (dataSet.Relations.Contains(linkName))
                dataSet.Relations.Remove(linkName);

            // Passing false creates no unique or foreign-key constraints, so duplicate parent keys
            // or child rows without a parent do not make the relation fail.
            relation = new DataRelation(linkName, parentColumns, childColumns, false);

            dataSet.Relations.Add(relation);
            return relation;
        }
    }
}
