/*
 * Builds autocomplete suggestion lists for a formula and property editor from the parser's
 * position data, the current templates and the first data map's tables, columns and relations.
 * startFormulaIntelliSense turns the parser's PathState into a list of candidate
 * IntelliSenseStates, narrows that list by the node left of the cursor, the edited property's type
 * and an SQL keyword check, and then collects matching names for each state.
 * startPropertyIntellisense is a separate, simpler path that completes property and event names by
 * prefix and returns them sorted. Both write into the same static listOfMatches and reuse one
 * static curStruct, and each returns that shared list, so a caller's list changes when either
 * method runs again.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using VisTool;

namespace WinStudio.VisPropertyBox.TemplateProperties
{
    /// <summary>
    /// Holds only static state, so every editor that asks for suggestions shares the same match
    /// list, table list and candidate states.
    /// </summary>
    public class VisIntelliSense
    {
        /// <summary>
        /// Maps lowercase SQL clause words to the casing they are shown with.
        /// </summary>
        public static Dictionary<string, string> dictOfSQL = new Dictionary<string, string>()
        {
            {"where", "Where"},
            {"group by", "Group By" },
            {"order by", "Order By" },
            {"top","Top" },
            {"last","Last" },
            {"or","Or" },
            {"and","And" }
        };

        /// <summary>
        /// Read once, when the class is first used, so VisEngine.curTemplatesDict must already be
        /// set by then; a later reassignment of that field is not seen here.
        /// </summary>
        public static Dictionary<string, Template> dictOfTempl = VisEngine.curTemplatesDict;

        /// <summary>
        /// Read once, when the class is first used, so VisEngine.DataMaps must hold at least one
        /// map by then; the Field and Table lookups below that go through this field keep using
        /// that dictionary even if DataMaps[0] is later replaced.
        /// </summary>
        public static Dictionary<string, Table> dictOfTbl = VisEngine.DataMaps[0].Tables;



        /// <summary>
        /// Shared result list, cleared at the start of each public entry point and returned by
        /// reference to the caller.
        /// </summary>
        public static List<IntelliSenseStruct> listOfMatches = new List<IntelliSenseStruct>();
        /// <summary>
        /// One reusable buffer: each case sets Name and State (and sometimes Priority) on it and
        /// then adds it to listOfMatches. Fields a case does not set, such as Priority, keep
        /// whatever the previous match left there.
        /// </summary>
        public static IntelliSenseStruct curStruct = new IntelliSenseStruct();

        /// <summary>
        /// Nested map from a state to per-state priority values.
        /// </summary>
        private static Dictionary<IntelliSenseState, Dictionary<IntelliSenseState, int>> dictPriority
            = new Dictionary<IntelliSenseState, Dictionary<IntelliSenseState, int>>();
        /// <summary>
        /// Tags each suggestion with its kind and also selects which source the switch in
        /// startFormulaIntelliSense draws candidates from.
        /// </summary>
        public enum IntelliSenseState { Unknown, Forms, Control, Property, Map, Prefix, RecordSet, Field, Templates, FromTpl, Template, System, Keyword, TemplProperty, VisControlProperty,
            Table,TblRelation/*like rs.tabName*/,Function,SQLKeyword, Enum}
        public static IntelliSenseState prevState;

        //map of possible state names
        private static Dictionary<PathState, List<IntelliSenseState>> stateDictionary = new Dictionary<PathState, List<IntelliSenseState>>
            (){
                { 
                    PathState.Prefix,
                    new List<IntelliSenseState>{ IntelliSenseState.FromTpl}
                },
                { 
                    PathState.DotComplete,
                    new List<IntelliSenseState>{ IntelliSenseState.Property}
                },
                {
                    PathState.Map,
                    new List<IntelliSenseState>{ IntelliSenseState.RecordSet}
                },
                {
                    PathState.ParentExpr,
                    new List<IntelliSenseState>{ IntelliSenseState.Field,IntelliSenseState.Table,IntelliSenseState.TblRelation,IntelliSenseState.SQLKeyword}
                },
                { 
                    PathState.Field,
                    new List<IntelliSenseState>{ IntelliSenseState.Field, IntelliSenseState.RecordSet,IntelliSenseState.SQLKeyword}
                },
                { 
                    /*FromTpl gives List of possible templates*/
                    PathState.FromTpl,
                    new List<IntelliSenseState>{IntelliSenseState.Template}
                },
                {PathState.MeExpr ,new List<IntelliSenseState>{IntelliSenseState.Template,IntelliSenseState.TemplProperty,IntelliSenseState.VisControlProperty}},
                /*property gives us list common templ proparty and control property*/
                {PathState.TemplProperty,new List<IntelliSenseState>{IntelliSenseState.Property,IntelliSenseState.TemplProperty,IntelliSenseState.VisControlProperty}},
                /*property gives us list of fields and tables*/
                {PathState.VisCtrlProperty,new List<IntelliSenseState>{IntelliSenseState.Field,IntelliSenseState.Table}},
                {PathState.Function,new List<IntelliSenseState>{IntelliSenseState.Function}},
                {PathState.startSQLState,new List<IntelliSenseState>{IntelliSenseState.Template,IntelliSenseState.Property,IntelliSenseState.Table ,IntelliSenseState.Field,IntelliSenseState.Keyword,IntelliSenseState.System,IntelliSenseState.Map,IntelliSenseState.Forms} },
                {PathState.SQLPropertyComplete,new List<IntelliSenseState>()},
                {PathState.TblRel,new List<IntelliSenseState>(){IntelliSenseState.TblRelation,IntelliSenseState.Property,IntelliSenseState.Field,IntelliSenseState.Function} },
                {PathState.start,new List<IntelliSenseState>(){} },
                {PathState.Dot, new List<IntelliSenseState>()},
                {PathState.Ident,new List<IntelliSenseState>{IntelliSenseState.Template,IntelliSenseState.Property,IntelliSenseState.Table ,IntelliSenseState.Field,IntelliSenseState.Keyword,IntelliSenseState.System,IntelliSenseState.Map,IntelliSenseState.Forms}},
                {PathState.RecordSet,new List<IntelliSenseState>{IntelliSenseState.Template,IntelliSenseState.Forms,IntelliSenseState.Map,IntelliSenseState.System,IntelliSenseState.Keyword,IntelliSenseState.Property,IntelliSenseState.Table} },
                { 
                    PathState.EnumValue,
                    new List<IntelliSenseState>()
                }
            };
        // Possible found match in one of state
       private static List<IntelliSenseState> possibleStates= new List<IntelliSenseState>();
       /// <summary>
       /// Table names in scope for the current formula, replaced on every startFormulaIntelliSense
       /// call and read by the Table and Field cases.
       /// </summary>
       private static List<string> tableNamesList = new List<string>();


        /// <summary>
        /// Clears the shared lists, gathers the table names in scope, rewrites pi.state in place
        /// for several left-node cases (so the caller's PathInfo is changed), and copies the
        /// candidate states for that state from stateDictionary. It then overrides those candidates
        /// for Parent/Me member access, enum-typed properties and SQL keyword positions. Finally it
        /// appends matches for each candidate in list order, with no sorting. Matching lowercases
        /// each candidate but uses curToken as given, so the token "nam" matches "FirstName" while
        /// "Nam" does not; a current token of "." or "!" or a pending space matches every name.
        /// </summary>
        public static List<IntelliSenseStruct> startFormulaIntelliSense(PathInfo pi, string curToken, bool isSpace, TemplateProperty selectedTplProperty, Template selectedTemplate,string exactFormula)
        {
            

            //clean lists
            listOfMatches.Clear();
            // Cleared here because the list persists between calls and is rebuilt from
            // stateDictionary below.
            possibleStates.Clear();

            // The returned list is scoped to the data sources of the source template and its
            // ancestors.
            tableNamesList = getTableNameList(pi);
            // When the DataSource property itself is being edited and no ancestor template has a
            // data source yet, every table of the first data map is offered instead, so the first
            // source can be chosen.
            if(selectedTplProperty.Name.ToLower() == "datasource" && tableNamesList.Count == 0)
            {
                foreach (KeyValuePair<string, Table> table in VisEngine.DataMaps[0].Tables)
                {
                    // Skips names already in the list, so the table list stays free of duplicates.
                    if(!tableNamesList.Contains(table.Key))
                    {
                        tableNamesList.Add(table.Key);
                    }
                }
            }

            
            // Routes Parent expressions, Me followed by "." or "!", system functions, and a
            // recordset seen in RecordSet state to the ParentExpr candidate set: fields, tables,
            // relations and SQL keywords.
            if((pi.leftNode is ParentExpr && (pi.leftNode.token.next.val != "." || pi.leftNode.token.next.val != "!"))
                || (pi.leftNode is MeExpr && (pi.leftNode.token.next.val == "." || pi.leftNode.token.next.val == "!"))
                || pi.leftNode is SystemFunction || (pi.leftNode is RecordSetExpr && pi.state == PathState.RecordSet))
            {
                pi.state = PathState.ParentExpr;
            }

            if(pi.leftNode is SystemFunction && pi.state == PathState.Function )
            {
                pi.state = PathState.startSQLState;
            }

             // An identifier typed after a recordset expression switches to TblRel, which offers
             // relations, properties, fields and functions.
             if(pi.state == PathState.Ident && pi.leftNode is RecordSetExpr)
            {
                    pi.state = PathState.TblRel;
            }


            // An enum value position reuses the broad startSQLState candidate set. The enum-typed
            // property check further down can still narrow it to Enum.
            if (pi.state == PathState.EnumValue)
            {
                pi.state = PathState.startSQLState;
            }

            // ToList makes a copy, so the Clear, Add and Remove calls below change only this
            // call's list and never the shared stateDictionary entries.
            possibleStates = stateDictionary[pi.state].ToList();


            // Member access on Parent or Me, that is "Parent." or "Me!", replaces all candidates
            // with just fields and properties.
            if(pi.leftNode is ParentExpr && (pi.leftNode.token.next.val == "." || pi.leftNode.token.next.val == "!")
                || pi.leftNode is MeExpr && (pi.leftNode.token.next.val == "." || pi.leftNode.token.next.val == "!"))
            {
                possibleStates.Clear();
                possibleStates.Add(IntelliSenseState.Field);
                possibleStates.Add(IntelliSenseState.Property);
            }

            if(pi.state == PathState.ParentExpr)
            {
                // Right after typing "." or "!" in ParentExpr state, whole tables are dropped and
                // only members are offered.
                if(curToken == "." || curToken == "!")
                {
                    possibleStates.Remove(IntelliSenseState.Table);
                }

            }
            // A completed dot after Parent or Me also offers tables; after Me, fields are added
            // too by the next check.
            if(  (pi.leftNode is ParentExpr && pi.state == PathState.DotComplete)
               ||(pi.leftNode is MeExpr && pi.state == PathState.DotComplete))  
            {
                    possibleStates.Add(IntelliSenseState.Table);
            }

            if((pi.leftNode is MeExpr && pi.state == PathState.DotComplete))
            {
                possibleStates.Add(IntelliSenseState.Field);
            }

            // An enum-typed property overrides every other candidate: BaseType equals typeof(Enum)
            // exactly when the value type is an enum, and then only its members are suggested.
            if (selectedTplProperty.PropertyValueType != null && selectedTplProperty.PropertyValueType.BaseType == typeof(Enum))
            {
                possibleStates.Clear();
                possibleStates.Add(IntelliSenseState.Enum);
            }

            // Checked last, so an SQL keyword position wins over every earlier narrowing,
            // including the enum case.
            if(IsSQLKeywords(pi))
            {
                possibleStates.Clear();
                possibleStates.Add(IntelliSenseState.SQLKeyword);
            }

            // The order of possibleStates decides the order of the returned matches, because this
            // method does not sort them.
            foreach (IntelliSenseState state in possibleStates)
            {
                IntelliSenseState curstate = state;
                switch (curstate)
                {
                    case IntelliSenseState.Keyword:
                        // Compares the keyword to curToken with case, unlike the other cases,
                        // which lowercase the candidate first.
                        foreach (KeyValuePair<string, Parser.KeyType> curPair in VisTool.Parser.Keywords)
                        {
                            string curKey = curPair.Key;
                            if (curKey.Contains(curToken))
                            {
                                // Nonterminal keywords are shown with a leading "!", and
                                // Prefix-type keywords are tagged Prefix so they can be told apart
                                // from ordinary keywords.
                                curStruct.Name = curPair.Value == Parser.KeyType.Nonterminal ? "!" + curPair.Key : curPair.Key;
                                curStruct.State = curPair.Value == VisTool.Parser.KeyType.Prefix ? IntelliSenseState.Prefix : curstate;
                                curStruct.Priority = curstate== IntelliSenseState.Control? 1 : 9;
                                // The duplicate check compares the stored Name with the bare key,
                                // so a name already stored with a "!" prefix does not count as a
                                // match for it.
                                if (!listOfMatches.Exists(t => t.Name == curKey))
                                {
                                    listOfMatches.Add(curStruct);
                                }
                            }
                        }

                        break;

                    case IntelliSenseState.Property:
                        // Property suggestions need the template the path resolved to; with pi.T
                        // null this case adds nothing.
                        if (pi.T != null)
                        {
                            Template curTmpl = pi.T;
                            

                            Dictionary<string, TemplateProperty> curProps = curTmpl.Properties;
                            foreach (KeyValuePair<string, TemplateProperty> curPair in curProps)
                            {
                                string curKey = curPair.Key;
                                if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                {
                                    // After a space, the name is prefixed with "!" so that
                                    // inserting it forms member-access syntax.
                                    curStruct.Name = isSpace? "!" + curKey : curKey;
                                    curStruct.State = IntelliSenseState.TemplProperty;
                                    curStruct.Priority = curstate == IntelliSenseState.Control ? 2: 9;
                                    if (!listOfMatches.Exists(t => t.Name == curKey))
                                    {
                                        listOfMatches.Add(curStruct);
                                    }
                                }
                            }
                            // Public properties come by reflection from the GUI object of the
                            // first instance of the first bundle. An empty bundles or Instances
                            // list throws here, and this case has no catch, so the exception
                            // reaches the caller.
                            PropertyInfo[] visCompProps = curTmpl.bundles[0].Instances[0].guiInstance.GetType().GetProperties();
                            foreach (PropertyInfo curProp in visCompProps)
                            {
                                string curKey = curProp.Name;
                                if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                {
                                    curStruct.Name = isSpace ? "!" + curKey : curKey;
                                    curStruct.State = IntelliSenseState.VisControlProperty;
                                    curStruct.Priority = curstate == IntelliSenseState.Control ? 3 : 9;
                                    if (!listOfMatches.Exists(t => t.Name == curKey))
                                    {
                                        listOfMatches.Add(curStruct);
                                    }
                                }
                            }
                            // Only nonterminal keywords are offered alongside properties.
                            foreach (KeyValuePair<string, Parser.KeyType> curPair in Parser.Keywords)
                            {
                                
                                string curKey = curPair.Key;
                                if (curPair.Value == Parser.KeyType.Nonterminal)
                                {
                                    if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                    {
                                        curStruct.Name = isSpace ? "!" + curKey : curKey;
                                        curStruct.State = IntelliSenseState.Keyword;
                                        if (!listOfMatches.Exists(t => t.Name == curKey))
                                        {
                                            listOfMatches.Add(curStruct);
                                        }
                                    }

                                }
                            }

                            // Events of the GUI object are offered as Function entries under the
                            // same matching rule.
                            EventInfo[] propEvents = curTmpl.bundles[0].Instances[0].guiInstance.GetType().GetEvents(BindingFlags.Public);
                            foreach (EventInfo curEvent in propEvents)
                            {
                                
                                string curKey = curEvent.Name;
                                if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                {
                                    curStruct.Name = isSpace ? "!" + curKey : curKey;
                                    curStruct.State = IntelliSenseState.Function;
                                    if (!listOfMatches.Exists(t => t.Name == curKey))
                                    {
                                        listOfMatches.Add(curStruct);
                                    }
                                }
                            }

                            // Methods defined for the component instance
                            MethodInfo[] visCompMethods = curTmpl.bundles[0].Instances[0].GetType().GetMethods();
                            // Uses the instance's own type here, not guiInstance. GetMethods also
                            // returns inherited public methods such as ToString, and overloads
                            // each appear because no duplicate check is made in this loop.
                            foreach (MethodInfo method in visCompMethods)
                            {
                                string name = method.Name;
                                if(name.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                {
                                    string par = "";
                                    ParameterInfo[] parameters = method.GetParameters();
                                    foreach (ParameterInfo parameter in parameters)
                                    {
                                        // Joins parameter type names with "\",\"" and wraps them
                                        // in ("..."): a method Foo(string, int) becomes
                                        // Foo("String","Int32"), and a method with no parameters
                                        // becomes Foo("").
                                        par = par != "" ? par + "\",\"" + parameter.ParameterType.Name : parameter.ParameterType.Name;
                                    }
                                    curStruct.Name = isSpace ? "!" + name +
                                        "(\"" + par +"\")" : name + "(\"" + par + "\")";
                                    curStruct.State = IntelliSenseState.Function;
                                    listOfMatches.Add(curStruct);
                                }
                            }
                            
                        }
                        break;
                    case IntelliSenseState.Control:
                        // Lists the templates of the resolved template's form and tags them
                        // TemplProperty; this requires pi.T to be non-null.
                        FormTemplate curTmpl1 = pi.T.FormTpl;

                        foreach (KeyValuePair<string, Template> curPair in curTmpl1.Templates)
                        {
                            string curKey = curPair.Key;
                            if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                            {
                                curStruct.Name = isSpace ? "!" + curKey : curKey;
                                curStruct.State = IntelliSenseState.TemplProperty;
                                listOfMatches.Add(curStruct);
                            }
                        }
                        break;

                    case IntelliSenseState.Table:
                        // Table names come from tableNamesList as built at the start of the call,
                        // so they are limited to the data sources in scope or to every table for
                        // DataSource.
                        foreach (string curKey in tableNamesList)
                        {
                            if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                            {
                                // After a space, tables are prefixed with "." rather than the "!"
                                // used for properties.
                                curStruct.Name = isSpace ? "." + curKey : curKey ;
                                curStruct.State = IntelliSenseState.Table;
                                listOfMatches.Add(curStruct);
                            }
                        }
                        break;

                    case IntelliSenseState.Field:
                        // Any exception in this case, such as a KeyNotFoundException from a prefix
                        // that is not a table name, is swallowed by the catch, and the call then
                        // simply returns no field suggestions.
                        try
                        {
                            // Fields after Parent or Me come from the first data map directly,
                            // qualified by table name when no table prefix was typed.
                            if (pi.leftNode is MeExpr || pi.leftNode is ParentExpr) /*front field*/
                            {
                                // With a typed prefix such as "Orders", only that table's columns
                                // are listed, and they are listed without a table qualifier.
                                if (pi.prefix != null)
                                {
                                    Table curTbl = VisEngine.DataMaps[0].Tables[pi.prefix.val];
                                    Dictionary<string, Column> listOfExistFields = curTbl.Columns;
                                    foreach (KeyValuePair<string, Column> curPair in listOfExistFields)
                                    {
                                        string curKey = curPair.Key;
                                        if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                        {
                                            // The leading "." is left off when editing the
                                            // DataSource property, even after a space.
                                            curStruct.Name = isSpace && selectedTplProperty.Name.ToLower() != "datasource" ? "." + curKey : curKey;
                                            curStruct.State = IntelliSenseState.Field;
                                            listOfMatches.Add(curStruct);
                                        }
                                    }
                                }
                                else //no tablenames
                                {
                                    foreach (string curTblName in tableNamesList)
                                    {

                                        Table curTbl = VisEngine.DataMaps[0].Tables[curTblName];
                                        Dictionary<string, Column> listOfExistFields = curTbl.Columns;
                                        foreach (KeyValuePair<string, Column> curPair in listOfExistFields)
                                        {
                                            string curKey = curPair.Key;
                                            if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                            {
                                                // Without a prefix, every in-scope table contributes
                                                // "Table.Column" names; for example, Orders with
                                                // column Id gives "Orders.Id", or ".Orders.Id" after
                                                // a space.
                                                curStruct.Name = isSpace && selectedTplProperty.Name.ToLower() != "datasource" ? "." + curTbl.Name + "." + curKey : curTbl.Name + "." + curKey;
                                                curStruct.State = IntelliSenseState.Field;
                                                listOfMatches.Add(curStruct);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Other left nodes use dictOfTbl, the table dictionary
                                    // captured when the class was first used, rather than reading
                                    // DataMaps again.
                                    if (pi.prefix != null)
                                    {
                                        Table curTbl = dictOfTbl[pi.prefix.val];
                                        if (curTbl != null)
                                        {
                                            Dictionary<string, Column> listOfFields = curTbl.Columns;
                                            foreach (KeyValuePair<string, Column> curPair in listOfFields)
                                            {
                                                string curKey = curPair.Key;
                                                if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                                {
                                                    curStruct.Name = isSpace && selectedTplProperty.Name.ToLower() != "datasource" ? "." + curKey : curKey;
                                                    curStruct.State = IntelliSenseState.Field;
                                                    listOfMatches.Add(curStruct);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (string tblName in tableNamesList)
                                        {
                                            // Without a source template, the qualifier below
                                            // cannot be worked out, so the loop ends with no
                                            // fields added.
                                            if(pi.Tsource == null) break;
                                            // The qualifier is empty when the source template's
                                            // data source lists this table and the resolved
                                            // template has a data source, or when DataSource is
                                            // being edited; otherwise it is "Parent.". For
                                            // example, table Orders with column Id outside the
                                            // source's sets gives "Parent.Orders.Id".
                                            string prefix = pi.Tsource.DataSource != null && pi.Tsource.DataSource.setNames.Contains(tblName)
                                                          && pi.T.DataSource != null 
                                                          || selectedTplProperty.Name.ToLower() == "datasource" ? "" : "Parent.";
                                            Table curTbl = dictOfTbl[tblName];

                                            if (curTbl != null)
                                            {
                                                Dictionary<string, Column> listOfFields = curTbl.Columns;
                                                foreach (KeyValuePair<string, Column> curPair in listOfFields)
                                                {
                                                    string curKey = curPair.Key;
                                                    if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                                                    {
                                                        // After a space, outside DataSource editing, the
                                                        // result gets a leading ".", so the example above
                                                        // becomes ".Parent.Orders.Id".
                                                        curStruct.Name = isSpace && selectedTplProperty.Name.ToLower() != "datasource" ? "." + prefix + tblName + "." + curKey : prefix + tblName + "." + curKey;
                                                        curStruct.State = IntelliSenseState.Field;
                                                        listOfMatches.Add(curStruct);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                        catch { }
                        break;

                    case IntelliSenseState.Templates:
                        // Offers the fixed word "Templates" tagged Prefix when it contains the
                        // token.
                        string templatesName = "Templates";
                        if (templatesName.ToLower().Contains(curToken))
                        {
                            curStruct.Name = templatesName;
                            curStruct.State = IntelliSenseState.Prefix;
                            listOfMatches.Add(curStruct);
                        }
                        break;

                    case IntelliSenseState.FromTpl:
                        // Looks up the selected template's form in VisEngine.Forms by form name; a
                        // form missing from Forms throws here, and this case has no catch.
                        Template p = VisEngine.Forms[selectedTemplate.FormTpl.Name];
                        // The && binds tighter than ||, so the form name is offered when it
                        // contains the token, or when a dot was parsed and a space is pending.
                        if (p.Name.ToLower().Contains(curToken) || pi.dot != null && isSpace == true)
                        {
                            curStruct.Name = p.Name;
                            curStruct.State = IntelliSenseState.Template;
                            listOfMatches.Add(curStruct);
                        }
                        string me = "Me";
                        // "Me" and "Parent" are offered as Prefix entries under the same rule as
                        // the form name.
                        if (me.ToLower().Contains(curToken) || pi.dot != null && isSpace == true)
                        {
                            curStruct.Name = me;
                            curStruct.State = IntelliSenseState.Prefix;
                            listOfMatches.Add(curStruct);
                        }
                        string prnt = "Parent";
                        if (prnt.ToLower().Contains(curToken) || pi.dot != null && isSpace == true)
                        {
                            curStruct.Name = prnt;
                            curStruct.State = IntelliSenseState.Prefix;
                            listOfMatches.Add(curStruct);
                        }

                        break;

                    case IntelliSenseState.Template:
                        // Offers every template on the selected template's form whose key contains
                        // the token; no prefix is added after a space.
                        Dictionary<string, Template> curForm = VisEngine.Forms[selectedTemplate.FormTpl.Name].Templates;
                        foreach (KeyValuePair<string, Template> curPair in curForm)
                        {
                            string curKey = curPair.Key;
                            if (curKey.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                            {
                                curStruct.Name = curKey;
                                curStruct.State = IntelliSenseState.Template;
                                listOfMatches.Add(curStruct);
                            }
                        }
                        break;
                    case IntelliSenseState.Function:
                        ///default system funtions
                        MethodInfo[] propertyMethodsSys = typeof(SystemMethods).GetMethods();
                        foreach (MethodInfo method in propertyMethodsSys)
                        {
                            string name1 = method.Name;
                            if (name1.ToLower().Contains(curToken) || ("!" == curToken) || ("." == curToken) || isSpace)
                            {
                                string par = "";
                                ParameterInfo[] parameters = method.GetParameters();
                                foreach (ParameterInfo parameter in parameters)
                                {
                                    par = par != "" ? par + "\",\"" + parameter.ParameterType.Name : parameter.ParameterType.Name;
                                }
                                curStruct.Name = isSpace ? "!" + name1 +
                                    "(\"" + par + "\")" : name1 + "(\"" + par + "\")";
                                curStruct.State = IntelliSenseState.Function;
                                listOfMatches.Add(curStruct);
                            }
                        }
                        break;

                    case IntelliSenseState.TblRelation:
                        try
                        {
                            // Relations are offered only for recordset or Parent left nodes. The
                            // catch below drops every relation suggestion if any lookup, null
                            // access or index fails.
                            if(pi.leftNode is RecordSetExpr)
                            {
                                RecordSetExpr rs = (RecordSetExpr)pi.leftNode;
                                // Goes on only if the recordset or the source template's data
                                // source names a primary table.
                                if(  (
                                        pi.leftNode is ParentExpr
                                        || pi.leftNode is RecordSetExpr
                                     )
                                   &&    
                                    (   
                                        pi.Tsource.DataSource.primaryTable != null
                                        || rs.primaryTable != null
                                    )
                                )
                                {
                                    Table curRsTbl ;

                                    if(pi.leftNode is RecordSetExpr && pi.leftNode != null)
                                    {
                                        curRsTbl = VisEngine.DataMaps[0].Tables[rs.primaryTable];
                                    }
                                    else
                                    {
                                        curRsTbl = VisEngine.DataMaps[0].Tables[pi.Tsource.DataSource.primaryTable];
                                    }

                                    // TableRelationDict maps a table name to its relations: each
                                    // key is a relation name, and each value is a description
                                    // string that is searched for the table name and for
                                    // "onemany".
                                    Dictionary<string, string> dictOfRelations = VisEngine.DataMaps[0].TableRelationDict[curRsTbl.Name];
                                    foreach (KeyValuePair<string, string> curPair in dictOfRelations)
                                    {
                                        string TableNameOfR = curPair.Value;
                                        // A relation is offered when its description mentions the
                                        // current table and the formula ends in "-" or ">" (or the
                                        // dot token is "-<" or ">-"), or whenever a space is
                                        // pending. An empty exactFormula makes the index -1 and
                                        // throws, which the catch absorbs.
                                        if(TableNameOfR.ToLower().Contains(curRsTbl.Name.ToLower())
                                            &&
                                            (
                                             exactFormula[exactFormula.Length-1] == '-' || exactFormula[exactFormula.Length - 1] == '>' || pi.dot.val == "-<" || pi.dot.val == ">-"
                                            )
                                            || isSpace
                                        )
                                        {
                                            // One-to-many relations get the "-<" arrow and all
                                            // others ">-"; for example, key Lines whose value
                                            // contains "onemany" is shown as "-<Lines".
                                            string relName = curPair.Value.Contains("onemany") ? "-<" : ">-";
                                            curStruct.Name = relName + curPair.Key;
                                            curStruct.State = IntelliSenseState.TblRelation;
                                            listOfMatches.Add(curStruct);
                                        }
                                    }
                                }
                            }
                            else if(pi.leftNode is ParentExpr)
                            {
                                // For Parent, relations come from the source template's primary
                                // table, and the left token must read "parent" unless a space is
                                // pending.
                                Table curTbl = VisEngine.DataMaps[0].Tables[pi.Tsource.DataSource.primaryTable];

                                Dictionary<string, string> dictOfRelations = VisEngine.DataMaps[0].TableRelationDict[curTbl.Name];
                                foreach (KeyValuePair<string, string> curPair in dictOfRelations)
                                {
                                    string TableNameOfR = curPair.Value;
                                    if (TableNameOfR.ToLower().Contains(curTbl.Name.ToLower())
                                        && pi.leftNode.token.val.ToLower() == "parent" && pi.leftNode.token.next.val.ToLower() != ""
                                        || isSpace
                                    )
                                    {
                                        string relName = curPair.Value.Contains("onemany") ? "-<" : ">-";
                                        curStruct.Name = relName + curPair.Key;
                                        curStruct.State = IntelliSenseState.TblRelation;
                                        listOfMatches.Add(curStruct);
                                    }
                                }
                            }
                        }
                        catch { }
                        break;
                    case IntelliSenseState.SQLKeyword:
                        foreach (KeyValuePair<string, Parser.KeyType> curPair in VisTool.Parser.Keywords)
                        {
                            string curKey = curPair.Key;

                            // Precedence matters here: an exact lowercase match is always
                            // accepted, while a partial match, or a dot followed by a space,
                            // counts only for Name and Keyword entries.
                            if(curKey.ToLower() == curToken || (curKey.ToLower().Contains(curToken) || pi.dot != null && isSpace == true) && (curPair.Value == Parser.KeyType.Name || curPair.Value == VisTool.Parser.KeyType.Keyword) )
                            {
                                // Group and Order are completed as the two-word clauses "Group by"
                                // and "Order by".
                                curStruct.Name = curPair.Key == "Group" || curPair.Key == "Order" ? curPair.Key + " by" : curPair.Key;
                                curStruct.State = IntelliSenseState.SQLKeyword;
                                listOfMatches.Add(curStruct);
                            }
                        }
                        break;
                    case IntelliSenseState.Enum:
                        // Reads the edited property from the GUI object of the first instance by
                        // name; if that object has no such property, GetProperty returns null and
                        // the next line throws, which this case does not catch.
                        VisComponent firstInstance = selectedTemplate.bundles[0].Instances[0];

                        PropertyInfo property = firstInstance.guiInstance.GetType().GetProperty(selectedTplProperty.Name);
               

                        if(property.PropertyType.IsEnum)
                        {
                            if(property.PropertyType.IsPublic)
                            {
                                // Static public fields of an enum type are exactly its members,
                                // and each is shown in quotes, for example "\"Left\"", so that it
                                // can be inserted as a string literal.
                                foreach (var inf in property.PropertyType.GetFields(BindingFlags.Static | BindingFlags.Public))
                                {
                                    if (inf.Name.ToLower().Contains(curToken))
                                    {
                                        curStruct.Name = "\"" + inf.Name + "\"";
                                        curStruct.State = IntelliSenseState.Enum;
                                        listOfMatches.Add(curStruct);
                                    }
                                }
                            }
                        }
                        break;

                    case IntelliSenseState.Unknown:
                        break;

                    case IntelliSenseState.Forms:
                        break;
                }
            }
            return listOfMatches;
        }

        /// <summary>
        /// Returns true when the identifier names a table of the first data map and is followed by
        /// a token with a single space before it that is not a terminal, so after "Orders " the
        /// next word is completed as a clause.
        /// </summary>
        private static bool IsSQLKeywords(PathInfo pi)
        {
            if(pi.ident != null && VisEngine.DataMaps[0].Tables.ContainsKey(pi.ident.val)
                && pi.ident.next.space == " " && pi.ident.next.keyType != Parser.KeyType.Terminal)
            {
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks from the source template up through its parents and collects the set names of
        /// every data source on the way; Union drops duplicates. A null Tsource gives an empty
        /// list.
        /// </summary>
        public static List<string> getTableNameList(PathInfo pi)
        {
            List<string> tableNamesList = new List<string>();
            if (pi.Tsource != null)
            {
                Template current = pi.Tsource/*the template,ehere current node is*/;
                do
                {
                    if (current.DataSource != null)
                    {
                        /*suntax- sourceAndSetSimple || setName directly from dataSet Simple*/
                        tableNamesList = tableNamesList.Union(current.DataSource.setNames).ToList();
                    }
                    // Stops at the root template. The while condition also ends the walk at a
                    // parent that has neither a data source nor a parent of its own.
                    if (current.ParentTemplate == null) break;
                    current = current.ParentTemplate;
                }
                while (current.DataSource != null || current.ParentTemplate != null);
            }
            return tableNamesList;
        }

        /// <summary>
        /// Completes property and event names by prefix rather than substring. DataSource is
        /// offered first, followed by the writable properties of the template's component type and
        /// of its GUI control, and then the events of both. An empty token matches every name,
        /// because any string starts with "". The result is the shared list, sorted in place.
        /// </summary>
        public static List<IntelliSenseStruct> startPropertyIntellisense(Template curTemplate, string curToken)
        {
            listOfMatches.Clear();
            if ("datasource".StartsWith(curToken))
            {
                curStruct.Name = "DataSource";
                curStruct.State = IntelliSenseState.Template;
                listOfMatches.Add(curStruct);
            }
            // Get properties and events to autocomplete.
            foreach (PropertyInfo eachProperty in curTemplate.typeVisComponent.GetProperties())
            {
                String propertyName = eachProperty.Name;
                if (propertyName.ToLower().StartsWith(curToken) && eachProperty.CanWrite)
                {
                    curStruct.Name = propertyName;
                    curStruct.State = IntelliSenseState.Template;
                    if (eachProperty.CanWrite)
                    {
                        listOfMatches.Add(curStruct);
                    }
                }
            }

            // Requires at least one bundle with at least one instance; otherwise the indexing
            // throws and nothing is returned.
            var control = curTemplate.bundles[0].Instances[0].guiInstance;
            foreach (PropertyInfo eachProperty in control.GetType().GetProperties())
            {
                String propertyName = eachProperty.Name;
                if (propertyName.ToLower().StartsWith(curToken) && eachProperty.CanWrite)
                {
                    curStruct.Name = propertyName;
                    curStruct.State = IntelliSenseState.VisControlProperty;
                    listOfMatches.Add(curStruct);
                }
            }

            /*event info int for control*/
            foreach (EventInfo eachProperty in curTemplate.bundles[0].Instances[0].guiInstance.GetType().GetEvents())
            {
                String propertyName = eachProperty.Name;
                if (propertyName.ToLower().StartsWith(curToken))
                {
                    curStruct.Name = propertyName;
                    curStruct.State = IntelliSenseState.VisControlProperty; 
                    listOfMatches.Add(curStruct);
                }
            }
            /*event info int for template*/
            foreach (EventInfo eachProperty in curTemplate.typeVisComponent.GetEvents())
            {
                String propertyName = eachProperty.Name;
                if (propertyName.ToLower().StartsWith(curToken))
                {
                    curStruct.Name = propertyName;
                    curStruct.State = IntelliSenseState.Template;
                    listOfMatches.Add(curStruct);
                }
            }

            return SortListByName(listOfMatches);
        }

        //alphabet comparere
        private static List<IntelliSenseStruct> SortListByName(List<IntelliSenseStruct> cList)
        {
            // Sorts in place with culture-sensitive string comparison; List.Sort is not stable, so
            // equal names such as a property and an event with the same name may come back in
            // either order.
            cList.Sort(delegate(IntelliSenseStruct i1, IntelliSenseStruct i2) { return i1.Name.CompareTo(i2.Name); });
            return cList;
        }
        /// <summary>
        /// Builds a local map that gives Property priority 1; nothing from it is stored in a field.
        /// </summary>
        private static void createPrioprityDictionary()
        {
            Dictionary<IntelliSenseState, int> prop2Todic = new Dictionary<IntelliSenseState, int>
            {
                { IntelliSenseState.Property, 1 }
            };
        }
    }

}
