using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VisTool
{
    /// <summary>One name that can come next in a formula, and the group it is shown in.</summary>
    public class Suggestion
    {
        public string name, category, prefix, tblPrefix, dotOperator, shortExplanation, longExplanation;
        public int position;
    }

    /// <summary>
    /// The names that can follow a formula's text, found from where the parser's path stood when the
    /// text ended (PathInfo), the template and the open map.
    /// </summary>
    public static class VisIntelliSense
    {
        /// <summary>The lower-case start of the word being typed; the caller filters by it.</summary>
        public static string match = "";

        /// <summary>The names by their lower-case text; a name found in several places has one entry for each.</summary>
        public static Dictionary<string, List<Suggestion>> GetSuggestions(PathInfo pi, Template tpl, TemplateProperty prop, string text)
        {
            var result = new Dictionary<string, List<Suggestion>>();
            Template T = pi.T ?? tpl;
            switch (pi.state)
            {
                case PathState.stop:
                case PathState.Field:
                case PathState.Property:
                case PathState.Value:
                case PathState.Aggregate:
                    return result;
                case PathState.Control:
                    AddTemplateNames(result, T, pi.dot == null ? "." : "");
                    return result;
                case PathState.Map:
                    foreach (string table in Maps.Hotmap.Tables.Keys) Add(result, table, "Table", null, null);
                    return result;
                case PathState.Record:
                case PathState.RecordSet:
                    // After a many-to-one step the record is one of the relation's target table, as
                    // the parser reads it.
                    foreach (string table in pi.GetLinkTables())
                        AddTable(result, table, pi.state == PathState.Record);
                    return result;
                case PathState.System:
                    AddSystem(result);
                    return result;
            }
            // At the start of a path: the record's fields and relations, the templates of the form,
            // the template's own names, the forms, tables, system functions and keywords. Before the
            // first name the record is found as the parser finds it (PrepareTsource).
            Template Tsource = pi.Tsource;
            if (Tsource == null && !prop.Name.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                for (Tsource = tpl; Tsource != null && Tsource.DataSource == null; Tsource = Tsource.ParentTemplate) ;
            if (Tsource != null)
                foreach (string table in Tsource.dataSource.GetSetNames())
                    AddTable(result, table, true);
            foreach (string name in tpl.FormTpl.Templates.Keys) Add(result, name, "Template", null, null);
            AddTemplateNames(result, tpl, null);
            if (Maps.Hotmap != null)
            {
                foreach (string file in Directory.GetFiles(Maps.Hotmap.GetMapFileDirectory(), "*.vis"))
                    Add(result, Path.GetFileNameWithoutExtension(file), "Form", null, null);
                foreach (string table in Maps.Hotmap.Tables.Keys) Add(result, table, "Table", null, null);
            }
            AddSystem(result);
            foreach (string keyword in Parser.Keywords.Keys) Add(result, keyword, "Keyword", null, null);
            return result;
        }

        static void AddTemplateNames(Dictionary<string, List<Suggestion>> result, Template T, string dot)
        {
            foreach (TemplateProperty p in T.Properties.Values.Where(p => p.PropertyType == ProprtyKind.Designer))
                Add(result, p.Name, "Designer", dot, null);
            foreach (TemplateProperty p in T.Info.PropertyByName.Values.Where(p => p.VisAttribute.Exposed || p.PropertyType == ProprtyKind.Standard))
                Add(result, p.Name, p.VisAttribute.PropertyCategory, dot, p.VisAttribute.ShortHelp);
        }

        static void AddTable(Dictionary<string, List<Suggestion>> result, string table, bool fields)
        {
            Table t;
            if (!Maps.Hotmap.Tables.TryGetValue(table, out t)) return;
            if (fields)
                foreach (string column in t.Columns.Keys) Add(result, column, "Field", null, null).tblPrefix = table;
            if (t.hasRelationships())
                foreach (string relation in t.Relationships.Keys) Add(result, relation, "Relation", null, null).tblPrefix = table;
        }

        static void AddSystem(Dictionary<string, List<Suggestion>> result)
        {
            foreach (MethodInfo m in typeof(SystemMethods).GetMethods(BindingFlags.Public | BindingFlags.Static))
                Add(result, m.Name, "System", null, "(" + string.Join(", ", m.GetParameters().Select(a => a.Name)) + ")");
        }

        static Suggestion Add(Dictionary<string, List<Suggestion>> result, string name, string category, string dot, string help)
        {
            List<Suggestion> list;
            if (!result.TryGetValue(name.ToLower(), out list)) result.Add(name.ToLower(), list = new List<Suggestion>());
            Suggestion s = list.Find(x => x.name == name && x.category == category);
            if (s == null) list.Add(s = new Suggestion { name = name, category = category, dotOperator = dot, prefix = "", shortExplanation = help, longExplanation = help });
            return s;
        }
    }
}
