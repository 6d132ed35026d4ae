using System;
using System.IO;
using System.Text;
using VisLibrary;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VisTool;


using System.Reflection;
using System.Linq;


namespace VisTool
{
    public class Parser
    {
        /// <summary>
        /// Token kinds returned by NextToken. EOL marks the end of a statement line, and also the
        /// end of input when the token's EOF flag is set.
        /// </summary>
        public enum tk { Ident, Long, Double, String, Time, Operator, EOL };
        /// <summary>
        /// Bit flags, so one keyword can carry several roles: "Top" is Sql|Property, which is 4 +
        /// 128 = 132. NextToken copies a keyword's flags into Token.keyType, and the parser tests
        /// single bits with "&amp; flag &gt; 0". For example, queryTail keeps looping while la has
        /// the Sql bit.
        /// </summary>
        public enum KeyType { None = 0, Constant = 1, Operator = 2, Sql = 4, By = 8, AscDesc = 16
                               , Aggregate = 32, Init = 64, Property = 128, Prefix = 256, StatementOnly = 512
                               , AutoChange = 1024 }
        public enum RuntimeState { Default = 0, ValueChange = 1, Requery = 2, FormulaChange = 3, TreeChange = 4, Init = 5 }

        /// <summary>
        /// States of the NextToken scanner loop. Rem swallows a comment up to the line break.
        /// NewLine decides whether a line break ends the statement. Continue, ContinueRem and
        /// ContinueNext handle a "_" line continuation.
        /// </summary>
        enum ScanState { Start, NewLine, Rem, Continue, ContinueRem, ContinueNext, Token, Exit }
        
        /// <summary>
        /// Scanner position, updated by Read; a token copies it when its text starts.
        /// </summary>
        public static int col;
        public static int line;
        /// <summary>
        /// Context names for error(). They are static, so a nested parser started by
        /// VisEngine.LoadForm overwrites them, which is why IsForm saves and restores them around
        /// that call.
        /// </summary>
        public static string frmName;
        public static string tplName;
        public static string propName;


        /// <summary>
        /// Form being built by OpenVisFile. TemplateSpec compares against it to tell the form's own
        /// property lines from a control template's.
        /// </summary>
        FormTemplate frm;
        Template tpl;
        /// <summary>
        /// Only needed while tokens still have to be scanned. A parser replaying a saved startChain
        /// never sets it.
        /// </summary>
        TextReader rd;
        /// <summary>
        /// Names of the public static methods of SystemMethods, collected once for every parser.
        /// IsSystemName matches them without regard to case.
        /// </summary>
        static List<string> systemMethods = typeof(SystemMethods).GetMethods(BindingFlags.Static | BindingFlags.Public).Select(s => s.Name).ToList();


        /// <summary>
        /// c is the character just read and p the next one, peeked but not consumed.
        /// </summary>
        char c;
        char p;
        /// <summary>
        /// Raw values behind c and p. They are negative at end of input, which a char cast alone
        /// cannot show.
        /// </summary>
        int cInt;
        int pInt;

        /// <summary>
        /// Set when a path inside the formula failed and was recovered from. Formula then discards
        /// the whole result after parsing, and queryTail clears it after each clause.
        /// </summary>
        bool formulaError = false;

        /// <summary>
        /// Source text of the formula or name being read. Get appends each consumed token and the
        /// next token's leading space, so spacing and trailing comments are kept.
        /// </summary>
        StringBuilder bOut = new StringBuilder();

        /// <summary>
        /// Token at which Get restarts bOut; set by StartOut.
        /// </summary>
        Token startOut = null;

        /// <summary>
        /// Path resolution state: current template T, data source template Tsource, step state,
        /// last dot and identifier, and the expression built so far in leftNode. Bracketed
        /// sub-expressions swap in a fresh PathInfo and then restore the saved one, so an inner
        /// path cannot disturb the outer path.
        /// </summary>
        public static PathInfo pi;  // public static just for debugging

        /// <summary>
        /// True only while EventHandler is compiling statements. IsSystem rejects StatementOnly
        /// functions when it is false.
        /// </summary>
        bool IsStatement;
        public TemplateProperty tplProp;
        public Template Template;

        /// <summary>
        /// startSnippet is the first token of SQL text not yet sealed into tail. startPath is the
        /// first token of the path being resolved, and it ends the snippet when that path has to be
        /// evaluated in the client.
        /// </summary>
        Token startSnippet;
        Token startPath;
        /// <summary>
        /// True while the expression being parsed is SQL text for a query tail, which decides
        /// whether a path is left in the SQL or evaluated in the client.
        /// </summary>
        public static bool isTail =false;

        /// <summary>
        /// SQL built so far for the current tail clause: constant text snippets concatenated with
        /// client-side values.
        /// </summary>
        Expression tail;

        /// <summary>
        /// Case-insensitive keyword table. NextToken looks up every identifier here, and a name
        /// that is missing gets KeyType.None.
        /// </summary>
        public static Dictionary<string, KeyType> Keywords = new Dictionary<string, KeyType>(StringComparer.OrdinalIgnoreCase) {
            {"True", KeyType.Constant}, {"False", KeyType.Constant}, {"Null", KeyType.Constant},
            {"Mod", KeyType.Operator}, {"Not", KeyType.Operator}, {"And", KeyType.Operator},
            {"Or", KeyType.Operator}, {"Xor", KeyType.Operator}, {"Eqv", KeyType.Operator},
            {"Imp", KeyType.Operator}, {"Like", KeyType.Operator}, {"Top", KeyType.Sql|KeyType.Property},
            {"Where", KeyType.Sql}, {"Having", KeyType.Sql}, {"Group", KeyType.Sql},
            {"By", KeyType.By}, {"Order", KeyType.Sql}, {"In", KeyType.Sql},
            {"Asc", KeyType.AscDesc}, {"Desc", KeyType.AscDesc},
            {"Sum", KeyType.Aggregate}, {"Avg", KeyType.Aggregate}, {"Max", KeyType.Aggregate},
            {"Min", KeyType.Aggregate}, {"Var", KeyType.Aggregate}, {"VarP", KeyType.Aggregate},
            {"StDev", KeyType.Aggregate}, {"StDevP", KeyType.Aggregate}, {"Count", KeyType.Aggregate},
            {"Init", KeyType.Init},
            {"Parent", KeyType.Property|KeyType.Prefix}, {"Me", KeyType.Prefix}, {"Form", KeyType.Prefix},
            {"Forms", KeyType.Prefix},{"Templates", KeyType.Prefix}, {"Map", KeyType.Prefix}, {"System",KeyType.Prefix},
            {"Index", KeyType.Property},
            {"Last", KeyType.Property}, {"Height", KeyType.Property}, {"Bottom", KeyType.Property},
            {"Left", KeyType.Property}, {"Width", KeyType.Property}, {"Right", KeyType.Property},
            {"Name", KeyType.Property}, {"DataSource", KeyType.Property}, {"zOrder", KeyType.Property},
            {"Canvas", KeyType.Property},{"Visible",KeyType.Property}, {"Param", KeyType.Property},{"Style", KeyType.Property},
            {"Refresh", KeyType.StatementOnly}, {"RefreshForm", KeyType.StatementOnly}, {"OpenForm",KeyType.StatementOnly},
            {"Time", KeyType.AutoChange}, {"Now", KeyType.AutoChange}, {"Date", KeyType.AutoChange} };

        /// <summary>
        /// The two-character entries such as "&lt;&gt;", "-&lt;" and "-=" are among the pairs that
        /// NextToken joins into one Operator token.
        /// </summary>
        public static string[] Operators = {
      "^", "+", "-", "*", "/", "\\", "&", "=", "<", ">", "<>", "<=", ">=", "=<", "-<", ">-", "-=","@"
      , "( )", "[ ]"
      , "#24-12-2012 10:55#", "\"abc\"", "123.45", "1234.5E-1"
    };

        /// <summary>
        /// token is the last consumed token and la the lookahead; each Get moves la into token.
        /// </summary>
        public Token token, la;

        /// <summary>
        /// tokens is the chain node that la sits on; ResetPeek returns pt to it. pt is the cursor
        /// Peek advances.
        /// </summary>
        Token tokens;
        Token pt;
        public Parser(Template tpl, TextReader r, TemplateProperty p)
        {
            tplProp = p;
            propName = p.Name;
            tplName = tpl.Name;
            frmName = tpl.FormTpl.Name;
            this.Template = tpl;
            if (p.startChain != null)
            {
                pt = tokens = la = p.startChain;
            }
            else
            {
                this.rd = r;
                line = 1;
                col = 0;
                pt = tokens = la = NextToken();
                p.startChain = la;
            }
            // pi is static, so each parser starts from an empty PathInfo rather than whatever the
            // previous formula left behind.
            pi = new PathInfo();
        }

        /// <summary>
        /// Opens and compiles a whole .vis file into a FormTemplate. When the file cannot be
        /// opened, or its first token cannot be read, the error is shown in a message box and null
        /// is returned. Both frmName and tplName become the file name without extension, so errors
        /// in the form's header lines carry the form name.
        /// </summary>
        public static FormTemplate OpenVisFile(string fullFileName)
        {
            Parser p;
            StreamReader sr;
            try
            {
                sr = new StreamReader(fullFileName);
                p = new Parser(sr);
            }
            catch (Exception ex)
            {
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.MsgBox, frmName, tplName, propName, ex.Message, fullFileName, 0, 0);
                return null;
            }
            
            frmName = tplName = FileHelper.GetFileName_NoExtension(fullFileName);
            p.frm = new FormTemplate(frmName, fullFileName);
            p.VisFile();
            // VisFile catches exceptions inside its main loop, so the reader is closed and the
            // form returned even when the file had errors.
            sr.Close();
            return p.frm;
        }

        /// <summary>
        /// File layout: optional leading comment lines, the form's own "Prop: formula" lines up to
        /// a "--" line, then any number of blocks, each a "Type: Name" header followed by property
        /// lines up to the next "--" line. Each block becomes a Template registered in
        /// frm.Templates.
        /// </summary>
        void VisFile()
        {
            string tplType = null;
            string space = null;
            Token tErrorPoint=null;

            // When the file starts with comment or blank lines, the first token is an EOL whose
            // space holds that text, and it becomes the form's comment.
            if (la.kind == tk.EOL)
            {
                frm.Comment = la.space;
                Get();
            }
            try
            {
                TemplateSpec(frm);
                while (!la.EOF)
                {
                    try
                    {
                        tplName = propName = null;
                        tpl = null;
                        tplType = null;

                        this.StartOut(la);
                        // token here is the EOL that closed the previous block's "--" line. Its
                        // space holds the comment and blank lines before this header, which become
                        // the template's comment.
                        space = token.space.Trim();
                        tErrorPoint = la;
                        Expect(tk.Ident);
                        tplType = token.val;
                        Expect(tk.Operator, ":");
                        this.StartOut(la);
                        Expect(tk.Ident);
                        tplName = token.val;
                        Expect(tk.EOL);
                    }
                    catch (LoggedException)
                    {
                        // Recovery after an error already logged: skip to the end of the line and
                        // consume the EOL, so parsing resumes at the first property line.
                        while (la.kind != tk.EOL)
                            Get();
                        // after reporting an error eat up the rest(detailed error info)
                        Get();
                    }
                    // The header failed before its name was read. The Name formula becomes Dummy,
                    // and the quote makes the scanner read any collected header text after it as a
                    // comment.
                    if (tplName == null)
                    {
                        bOut.Insert(0, "Dummy ' ");
                        tplName = "Dummy";
                    }
                    // tplType stays null when the header itself failed, and then no second error
                    // is logged below.
                    if (tplType != null)
                        tpl = CreateControlTemplate(tplType, tplName, frm);

                    if (tpl == null)
                    {
                        if (tplType != null)
                            error("Control type doesn't exist", tErrorPoint);
                        //When the template cannot be created, a yellow Label marked "Error" takes its place.
                        tpl = CreateControlTemplate("Label", tplName, frm);
                        VisEngine.SetTemplateFormula(tpl, "BackColor", "\"yellow\"");
                        VisEngine.SetTemplateFormula(tpl, "Text", "\"Error\"");
                    }
                    tpl.Comment = space;
                    TemplateSpec(tpl);

                    // Indexed by the template's name, so a later block with the same name replaces
                    // the earlier entry.
                    frm.Templates[tpl.Name] = tpl;
                    tpl.FormTpl = frm;
                }
            }

            catch (Exception ex)
            {
                // Any exception not handled per line ends the parsing of the rest of the file. It
                // is logged at the lookahead token's position.
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, frmName, tplName, null, ex.Message, la.val, la.line, la.col);
            }
        }

        /// <summary>
        /// Reads "Prop: formula" lines until a line starting with "--" or end of file. Formulas are
        /// not parsed here; their tokens are consumed while bOut gathers their text, which goes to
        /// VisEngine.SetTemplateFormula. The first formula token is kept as startChain for later
        /// parsing. Parent is the one property resolved here, by reading a single identifier as the
        /// parent's name.
        /// </summary>
        void TemplateSpec(Template tplOrFrm)
        {
            // A form has no Name formula; its name is the file name.
            if (tplOrFrm != frm)
            {
                VisEngine.SetTemplateFormula(tplOrFrm, "Name", bOut.ToString().Trim());
            }

            // "--" is a single token because the scanner joins two dashes.
            while ((la.kind != tk.Operator || la.val != "--") && !la.EOF)
            {
                try
                {
                    Expect(tk.Ident);
                    propName = token.val;

                    Expect(tk.Operator, ":");
                    TemplateProperty p;

                    Token tplFormulaStart = la;
                    this.StartOut(la);
                    // Only an identifier right after "Parent:" becomes ParentName; the formula
                    // text is still stored below like any other property.
                    if (propName.ToUpper() == "PARENT")
                    {
                        if (tplOrFrm == frm)
                        {
                            error("A Form cannot have a parent", token);
                            throw new LoggedException();
                        }
                        if (la.kind == tk.Ident)
                        {
                            Get();
                            tplOrFrm.ParentName = token.val;
                        }
                    }
                    else
                    {
                        // Index and Last are computed at run time and cannot be given a formula. A
                        // form line named Form is rejected as well.
                        if (propName.ToUpper() == "INDEX")
                        {
                            error("Index is read-only", token);
                            throw new LoggedException();
                        }
                        if (propName.ToUpper() == "LAST")
                        {
                            error("Last is read-only", token);
                            throw new LoggedException();
                        }
                        if (tplOrFrm == frm && propName.ToUpper() == "FORM")
                        {
                            error("The Form name is not a property. It is the form's file name", token);
                            throw new LoggedException();
                        }
                        // The formula's tokens are consumed only so bOut collects their text and
                        // the token chain reaches the EOL.
                        while (la.kind != tk.EOL)
                            Get();
                    }

                    Expect(tk.EOL);
                    //tpl and tplName were set by the parser when encountering tpl names.
                    //In case such property was unknown in vis but exist in .net properties, it is only detected
                    //at the property assignment time, so an exception will be thrown and the tpl would not be mapped.

                    p = VisEngine.SetTemplateFormula(tplOrFrm, propName, bOut.ToString().Trim());
                    // Later parsers of this property replay tokens from here instead of rescanning
                    // the file.
                    p.startChain = tplFormulaStart;
                    // token is the EOL just consumed. Pointing its next at itself ends this
                    // formula's chain: a parser replaying it gets the same EOL back from Get,
                    // instead of running into the next line's tokens or calling NextToken without
                    // a reader. la already holds the next line's first token, so this parse
                    // continues as before.
                    token.next = token;
                }
                catch (LoggedException)
                {
                    while (la.kind != tk.EOL)
                        Get();
                    // after reporting an error eat up the rest(detailed error info)
                    Get();
                }
            }
            // The end line may be any run of dashes. For example "-----" scans as "--", "--", "-".
            while (la.kind == tk.Operator && (la.val == "--" || la.val == "-"))
                Get();
            if (la.kind != tk.EOL)
            {
                // Anything else after the dashes is reported and skipped; the Get after it
                // consumes the EOL.
                error("End-of-line expected", token);
                while (la.kind != tk.EOL)
                    Get();
            }
            Get();
        }
        /// <summary>
        /// Resolves the assembly and type configured for tplType through TemplateAssemblyManager,
        /// loads them by reflection and wraps the type in a new Template on frmTpl. Any failure is
        /// logged and gives null, which VisFile replaces with an error label.
        /// </summary>
        public static Template CreateControlTemplate(string tplType, string tplName, FormTemplate frmTpl)
        {
            Type cType;
            Assembly gasm;
            try
            {
                gasm = Assembly.Load(TemplateAssemblyManager.GetConfigLibrary(tplType));
                cType = gasm.GetType(TemplateAssemblyManager.GetConfigType(tplType));

                return new Template(tplName, cType, frmTpl);
            }
            catch (Exception ex)
            {
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, frmTpl.Name, tplName, null, ex.Message, tplName, 0, 0);
            }
            return null;
        }

        /// <summary>
        /// Interprets the identifier in pi.ident, given the current state and the dot operator
        /// before it in pi.dot. A matching try extends pi.leftNode and moves pi.state on. The order
        /// of tries depends on the dot: after "!" or "-=" control meanings come before data,
        /// otherwise fields and relations win. For example, "Me!Total" tries a template or property
        /// named Total before a field named Total.
        /// </summary>
        bool CheckStep()
        {
            // First step of a path: start at the template owning the formula.
            if (pi.T == null)
            {
                pi.T = this.Template;
                PrepareTsource();
            }
            switch (pi.state)
            {
                case PathState.Forms:
                case PathState.Templates:
                    // After "Forms." only a form name is accepted, after "Templates." only a
                    // template name.
                    if ((pi.dot == null || IsDot(pi.dot, ".", "!")) && (pi.state == PathState.Templates ? IsTemplate() : IsForm()))
                    {
                        pi.state = PathState.Control;
                        return true;
                    }
                    return false;
                case PathState.Unknown:
                    // Global steps are tried only here, for the first identifier of a path.
                    if (IsDot(pi.dot, "!", "-="))
                        return IsControlStep() || IsDataStep() || IsGlobalStep();
                    return IsDataStep() || IsControlStep() || IsGlobalStep();
                case PathState.Control:
                    if (IsDot(pi.dot, "!", "-="))
                        return IsControlStep() || IsDataStep();
                    return IsDataStep() || IsControlStep();
                case PathState.Map:
                    // After "Map." only a table name is accepted, which starts a record set.
                    if (IsDot(pi.dot, ".", "!") && IsSet())
                    {
                        pi.state = PathState.RecordSet;
                        return true;
                    }
                    return false;
                case PathState.RecordSet:
                    // A record set can only be followed by a relation.
                    return IsPrefixedRelation() || IsRelation();
                case PathState.Record:
                    // After a to-one relation the path stands on a single record: a field of the
                    // related table ends it, and another to-one relation goes further.
                    if (IsPrefixedField() || IsField())
                    {
                        pi.state = PathState.Field;
                        return true;
                    }
                    if (IsPrefixedRecordOneRelation() || IsRecordOneRelation())
                        return true;
                    if (IsControlJoin())
                    {
                        pi.state = PathState.Control;
                        return false;
                    }
                    return false;
                case PathState.System:
                    // After "System." only a system function name is accepted.
                    return (pi.dot == null || IsDot(pi.dot, ".", "!")) && IsSystem();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets pi.Tsource to the template whose data source fields are resolved against: pi.T
        /// itself or its nearest ancestor with a DataSource, or null when there is none. While the
        /// owning template's DataSource formula is compiled outside a query tail, Tsource is null,
        /// so plain names there cannot resolve as fields of the set being defined. Inside the tail,
        /// Tsource keeps what queryTail set.
        /// </summary>
        void PrepareTsource()
        {
            if (pi.T == this.Template && tplProp.Name.ToUpper() == "DATASOURCE")
            {
                if (!isTail)
                    pi.Tsource = null;
            }
            else
            {
                Template Tsource = pi.T;
                while (Tsource != null && Tsource.DataSource == null)
                {
                    Tsource = Tsource.ParentTemplate;
                }
                pi.Tsource = Tsource;
            }
        }

        /// <summary>
        /// Prefixed forms are tried first because they look past the identifier for "Table.":
        /// otherwise the bare name could be taken by a later try. A name that is both a field and a
        /// relation resolves as the field.
        /// </summary>
        bool IsDataStep()
        {
            if (IsPrefixedField())
            {
                pi.state = PathState.Field;
                return true;
            }
            if (IsPrefixedRecordOneRelation())
            {
                pi.state = PathState.Record;
                return true;
            }
            if (IsPrefixedRelation())
            {
                pi.state = PathState.RecordSet;
                return true;
            }
            if (IsAggregate())
            {
                pi.state = PathState.Aggregate;
                return true;
            }
            if (IsField())
            {
                pi.state = PathState.Field;
                return true;
            }
            if (IsRecordOneRelation())
            {
                pi.state = PathState.Record;
                return true;
            }
            if (IsRelation())
            {
                pi.state = PathState.RecordSet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A property whose type is ControlInstance or a subclass keeps the path in Control state,
        /// so further steps can go on into that control. Any other property value ends in Property
        /// state.
        /// </summary>
        bool IsControlStep()
        {
            if (IsControlJoin() || IsPrefixedControlJoin())
            {
                pi.state = PathState.Control;
                return true;
            }
            if (IsTemplate())
            {
                pi.state = PathState.Control;
                return true;
            }
            Type resultType;
            if (IsProperty(out resultType))
            {
                if (resultType != null && (resultType == typeof(ControlInstance) || resultType.IsSubclassOf(typeof(ControlInstance))))
                    pi.state = PathState.Control;
                else
                    pi.state = PathState.Property;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tried only for the first identifier of a path. In order: another form's name, a field of
        /// an ancestor's data source, a table name, a system function.
        /// </summary>
        bool IsGlobalStep()
        {
            if (IsForm())
            {
                pi.state = PathState.Control;
                return true;
            }
            if (IsParentField())
            {
                pi.state = PathState.Control;
                return true;
            }
            if (IsSet())
            {
                pi.state = PathState.RecordSet;
                return true;
            }
            if (IsSystem())
            {
                pi.state = PathState.System;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A table name is accepted only as the first step of a path, or right after "Map.". It
        /// starts a new record set whose join list is that single table.
        /// </summary>
        bool IsSet()
        {
            if ((pi.dot == null || pi.state == PathState.Map) && IsSetName(pi.ident.val))
            {
                TableExpr table = new TableExpr(pi.ident.val);
                // The new record set belongs to the template whose formula is being compiled.
                RecordSetExpr rse = new RecordSetExpr(this.Template.Name);
                rse.Joinlist = table;
                rse.AddSetName(pi.ident.val);
                rse.primaryTable = pi.ident.val;
                pi.leftNode = rse;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts a SystemMethods name in any letter case. With overloads, First takes whichever
        /// GetMethods lists first. A StatementOnly function such as Refresh is an error outside an
        /// event handler.
        /// </summary>
        bool IsSystem()
        {
            string functionName = pi.ident.val;
            if (!IsSystemName(functionName))
                return false;
            if (!IsStatement && (pi.ident.keyType & KeyType.StatementOnly) > 0)
            {
                error("Cannot be used in expressions", pi.ident);
                throw new LoggedException();
            }
            MethodInfo method = typeof(SystemMethods).GetMethods().Where(m => m.Name.ToUpperInvariant() == functionName.ToUpperInvariant()).First();
            // token is the identifier just consumed, so the node reports errors at the function
            // name.
            pi.leftNode = new SystemFunction(method, token);
            return true;
        }

        bool IsSystemName(string name)
        {
            return systemMethods.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        //adds the many-to-one joins collected in the path to the data source unless they are already there
        void JoinRecordRelations()
        {
            // The data source's join list is a left-nested chain of RelationExpr, each holding its
            // left side in expr. The walk stops at the first node that is not a RelationExpr, and
            // table names are compared without regard to case.
            foreach (Relationship link in pi.JoinOne)
            {
                bool joined = false;
                for (RelationExpr re = pi.Tsource.dataSource.Joinlist as RelationExpr; re != null && !joined; re = re.expr as RelationExpr)
                    joined = re.r.ToTableName.ToUpperInvariant() == link.ToTableName.ToUpperInvariant()
                          && re.r.FromTableName.ToUpperInvariant() == link.FromTableName.ToUpperInvariant()
                          && re.r.Cardinality == link.Cardinality;
                if (!joined)
                {
                    // The new join wraps the existing list. Its target table becomes a set name,
                    // so later fields can be prefixed with it.
                    pi.Tsource.dataSource.Joinlist = new RelationExpr(pi.Tsource.dataSource.Joinlist, Operator.JO, link, token);
                    pi.Tsource.dataSource.AddSetName(link.ToTableName);
                }
            }
        }

        /// <summary>
        /// This handles "Table.Field". The next token must be "." and the table must be one of the
        /// data source's set names. It consumes the dot and the field name. A relation name after
        /// the prefix is left to the relation tries, and any other unknown name after a valid prefix
        /// is a hard error, not a fallback to other tries.
        /// </summary>
        bool IsPrefixedField()
        {
            if (pi.Tsource == null)
                return false;
            // next is the token after the identifier, which must be the dot. Peek after ResetPeek
            // gives the token after that dot, the candidate field name, without consuming
            // anything.
            Token next = la;
            ResetPeek();
            Token fieldToken = Peek();
            string prefix = pi.ident.val;
            string fieldName = fieldToken.val;
            // Cleared so a try that fails leaves no stale prefix behind.
            pi.prefix = null;

            if (pi.dot != null && !IsDot(pi.dot, ".", "!"))
                return false;
            if (!IsDot(next, "."))
                return false;
            if (!pi.Tsource.dataSource.GetSetNames().Contains(prefix, StringComparer.OrdinalIgnoreCase))
                return false;
            // "Customer.Orders" where Orders is a relation of Customer is left to the relation
            // tries.
            if (IsRelationName(fieldName, prefix, out _))
                return false;

            // From here the dot and the field name are consumed, so any failure below is a hard
            // error rather than a fallback.
            pi.prefix = pi.ident;
            dotOps();
            Expect(tk.Ident);
            pi.ident = token;

            // After a to-one relation, the prefix must be the relation's target table. The pending
            // joins are added to the data source only now that one of its fields is used.
            if (pi.state == PathState.Record)
            {
                Relationship relation = pi.JoinOne.Last();
                if (prefix.ToUpper() == relation.ToTableName.ToUpper() && IsFieldName(prefix, fieldName))
                {
                    JoinRecordRelations();
                    pi.leftNode = new FieldExpr(pi.leftNode, prefix, fieldName, fieldToken);
                    // Fields are added to the data source only for paths in this form; a path into
                    // another form adds no columns to that form's query.
                    if (pi.foreignForm == null)
                        pi.Tsource.dataSource.AddField(new Field { field = fieldName, prefix = prefix });
                    dotOps();
                    Get();
                    pi.ident = fieldToken;
                    return true;
                }
            }
            // A plain prefixed field is accepted only while the path is still at the data-source
            // template itself. For example, "Orders.Amount" works in a list whose DataSource
            // includes Orders.
            if (pi.T == pi.Tsource && fieldToken.kind == tk.Ident && IsFieldName(prefix, fieldName))
            {
                if (pi.foreignForm == null)
                    pi.Tsource.dataSource.AddField(new Field { field = fieldName, prefix = prefix });
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new FieldExpr(pi.leftNode, prefix, fieldName, fieldToken);
                return true;
            }
            error("Unknown field name", token);
            throw new LoggedException();
        }

        /// <summary>
        /// Resolves an unprefixed field name. After a to-one relation it is looked up in that
        /// relation's target table. Otherwise every set name of the data source is searched, the
        /// matching table becomes the prefix, and a name found in two tables is an error.
        /// </summary>
        bool IsField()
        {
            if (pi.Tsource == null)
                return false;
            string fieldName = pi.ident.val;
            string tableName;
            if (pi.state == PathState.Record)
            {
                Relationship relation = pi.JoinOne.Last();
                if (IsFieldName(relation.ToTableName, fieldName))
                {
                    JoinRecordRelations();
                    pi.leftNode = new FieldExpr(pi.leftNode, relation.ToTableName, fieldName, token);
                    if (pi.foreignForm == null)
                        pi.Tsource.dataSource.AddField(new Field { field = fieldName, prefix = relation.ToTableName });
                    return true;
                }
            }
            if (pi.T == pi.Tsource && IsFieldName(pi.Tsource.dataSource.GetSetNames(), fieldName, out tableName))
            {
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new FieldExpr(pi.leftNode, tableName, fieldName, token);
                if (pi.foreignForm == null)
                    pi.Tsource.dataSource.AddField(new Field { field = fieldName, prefix = tableName });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for the field in ancestors' data sources, starting at pi.T's parent. The walk
        /// moves up while each ancestor has a data source without the field, and stops at an
        /// ancestor with no data source, where the search fails. level counts the steps up: the
        /// parent is 1.
        /// </summary>
        bool IsParentField()
        {
            string fieldName = pi.ident.val;
            string tableName = null;
            Template parent = pi.T.ParentTemplate;
            int level = 1;
            while (parent != null && parent.dataSource != null && !IsFieldName(parent.dataSource.GetSetNames(), fieldName, out tableName))
            {
                parent = parent.ParentTemplate;
                level++;
            }
            // tableName is set only when the loop stopped because the field was found.
            if (parent != null && tableName != null)
            {
                // One step up for each level: the parent, then the parent's parent.
                pi.leftNode = new ParentExpr(token);
                // Example: a field found in the grandparent's set gives level 2, so the path is
                // ParentExpr wrapped once in ParentPropertyExpr, then FieldExpr.
                for (int i = 1; i < level; i++)
                {
                    pi.leftNode = new ParentPropertyExpr(pi.leftNode, token);
                }
                pi.leftNode = new FieldExpr(pi.leftNode, tableName, fieldName, token);
                if (pi.foreignForm == null)
                    parent.dataSource.AddField(new Field { field = fieldName, prefix = tableName });
                // Later steps resolve against the ancestor that owns the field.
                pi.Tsource = parent;
                return true;
            }
            return false;
        }

        //joins the relation to the record set on the left side of the path
        void JoinRelation(Relationship relation, Operator joinOp)
        {
            // The join extends the left record set's join list; any other left side starts a new
            // record set owned by this template.
            Expression joinLeft = null;
            RecordSetExpr rse = pi.leftNode as RecordSetExpr;
            if (rse == null)
                rse = new RecordSetExpr(this.Template.Name);
            else
                joinLeft = rse.Joinlist;

            // A relation after Parent starts from the parent's current record. The parent's data
            // source must fetch the relation's from-key fields, and the new set its to-key fields,
            // so rows can be matched.
            if (pi.leftNode is ParentExpr)
            {
                rse.ParentADOLink = relation;
                joinLeft = new ParentJoin(pi.Tsource, relation, token);
                foreach (Field f in relation.FromKeysFields)
                    pi.Tsource.dataSource.AddField(f);
                foreach (Field f in relation.ToKeysFields)
                    rse.AddField(f);
            }
            else if (!(pi.leftNode is RecordSetExpr))
            {
                // A left side that is neither a record set nor Parent is rejected; a null left
                // side, as at the very start of a path, is rejected too.
                error("Cannot join with the left side", token);
                throw new LoggedException();
            }
            RelationExpr join = new RelationExpr(joinLeft, joinOp, relation, token);
            // The join's target table becomes the primary table and a set name of the result.
            rse.primaryTable = relation.ToTableName;
            rse.Joinlist = join;
            rse.AddSetName(relation.ToTableName);
            pi.leftNode = rse;
        }

        /// <summary>
        /// Handles "Set.Relation", where Set is one of the path's set names. The prefix and dot are
        /// consumed before the relation is checked, so an unknown relation after a valid prefix is
        /// a hard error.
        /// </summary>
        bool IsPrefixedRelation()
        {
            Token next = la;
            ResetPeek();
            Token relationToken = Peek();
            string setName = pi.ident.val;
            string relationName = relationToken.val;
            pi.prefix = null;

            if (pi.dot != null && !IsDot(pi.dot, "-<", "=<", ">-", ">=", "."))
                return false;
            if (!IsDot(next, "."))
                return false;
            if (!pi.GetSetNames().Contains(setName))
                return false;

            pi.prefix = pi.ident;
            dotOps();
            Expect(tk.Ident);
            pi.ident = token;

            Relationship relation;
            if (!IsRelationName(relationName, setName, out relation))
            {
                error("Unknown relation name", token);
                throw new LoggedException();
            }
            Operator joinOp = Operator.LJ;
            if (pi.dot.val == "=<" || pi.dot.val == ">=")
                joinOp = Operator.IJ;
            JoinRelation(relation, joinOp);
            return true;
        }

        /// <summary>
        /// Looks up the relation name among all set names of the path; exactly one match is joined.
        /// The dot picks the join type: "-&lt;" left join, "=&lt;" or "&gt;=" inner join, "&gt;-"
        /// inner join unless the target side is ONE, and "." or no dot an inner join only for MANY.
        /// For example, ".Customer" with cardinality ONE gives a left join.
        /// </summary>
        bool IsRelation()
        {
            if (pi.dot != null && !IsDot(pi.dot, "-<", "=<", ">-", ">=", "."))
                return false;
            string relationName = pi.ident.val;
            List<Relationship> relations = Maps.Hotmap.GetRelations(pi.GetSetNames(), relationName);
            if (relations.Count == 1)
            {
                string dot = pi.dot?.val;
                CardinalityType cardinality = relations[0].Cardinality;
                Operator joinOp = Operator.LJ;
                switch (dot)
                {
                    case "-<":
                        break;
                    case "=<":
                    case ">=":
                        joinOp = Operator.IJ;
                        break;
                    case ">-":
                        if (cardinality != CardinalityType.ONE)
                            joinOp = Operator.IJ;
                        break;
                    default:
                        if (cardinality == CardinalityType.MANY)
                            joinOp = Operator.IJ;
                        break;
                }
                JoinRelation(relations[0], joinOp);
                return true;
            }
            // The same name reached from two sets cannot be resolved.
            if (relations.Count > 1)
            {
                error("Ambiguous relation name", token);
                throw new LoggedException();
            }
            return false;
        }

        /// <summary>
        /// Prefixed form of a to-one relation step, with the prefix taken from the path's link
        /// tables. The relation is not joined yet; it is queued in pi.JoinOne and joined only when
        /// a field of its target is used. The from-key fields are added so the data source fetches
        /// what the link needs.
        /// </summary>
        bool IsPrefixedRecordOneRelation()
        {
            if (pi.Tsource == null)
                return false;
            Token next = la;
            ResetPeek();
            Token relationToken = Peek();
            string setName = pi.ident.val;
            string relationName = relationToken.val;
            pi.prefix = null;

            if (pi.dot != null && !IsDot(pi.dot, ">-", ">=", "-<", "=<", "."))
                return false;
            if (!IsDot(next, "."))
                return false;
            if (!pi.GetLinkTables().Contains(setName))
                return false;

            pi.prefix = pi.ident;
            dotOps();
            Expect(tk.Ident);
            pi.ident = token;

            Relationship relation;
            if (!IsRelationName(relationName, setName, out relation))
            {
                error("Unknown relation name", token);
                throw new LoggedException();
            }
            if (relation.Cardinality != CardinalityType.ONE)
                return false;
            pi.JoinOne.Add(relation);
            pi.Tsource.dataSource.primaryTable = relation.ToTableName;
            if (pi.foreignForm == null)
            {
                foreach (Field f in relation.FromKeysFields)
                    pi.Tsource.dataSource.AddField(f);
            }
            // tempRecordRefExpr is kept so Path can return the record reference when the path ends
            // on the relation itself.
            pi.leftNode = pi.tempRecordRefExpr = new RecordRefExpr(pi.leftNode ?? new MeExpr(token), relation, relationToken);
            return true;
        }

        /// <summary>
        /// Unprefixed to-one relation step. A match that is not to-one gives false, so IsRelation
        /// can take it as a record-set join. As in the prefixed form, the join waits in pi.JoinOne
        /// until a field is used.
        /// </summary>
        bool IsRecordOneRelation()
        {
            if (pi.Tsource == null)
                return false;
            if (pi.dot != null && !IsDot(pi.dot, "-<", "=<", ">-", ">=", "."))
                return false;
            string relationName = pi.ident.val;
            List<Relationship> relations = Maps.Hotmap.GetRelations(pi.GetLinkTables(), relationName);
            if (relations.Count == 1)
            {
                if (relations[0].Cardinality != CardinalityType.ONE)
                    return false;
                pi.JoinOne.Add(relations[0]);
                pi.Tsource.dataSource.primaryTable = relations[0].ToTableName;
                if (pi.foreignForm == null)
                {
                    foreach (Field f in relations[0].FromKeysFields)
                        pi.Tsource.dataSource.AddField(f);
                }
                pi.leftNode = pi.tempRecordRefExpr = new RecordRefExpr(pi.leftNode ?? new MeExpr(token), relations[0], token);
                return true;
            }
            if (relations.Count > 1)
            {
                error("Ambiguous relation name", token);
                throw new LoggedException();
            }
            return false;
        }

        bool IsPrefixedControlJoin()
        {
            return false;
        }

        /// <summary>
        /// Handles "-=Name", where Name is a template on the same form. It links the path's current
        /// rows to that control's rows through the single relation between the path's sets and the
        /// target's primary table (or the last to-one target when standing on a record). With zero
        /// or several relations it gives false.
        /// </summary>
        bool IsControlJoin()
        {
            if (IsDot(pi.dot, "-=") && pi.T.FormTpl.Templates.ContainsKey(pi.ident.val))
            {
                Template target = pi.T.FormTpl.Templates[pi.ident.val];
                string tableName;
                if (pi.state == PathState.Control)
                    tableName = target.dataSource.primaryTable;
                else if (pi.state == PathState.Record)
                    tableName = pi.JoinOne.Last().ToTableName;
                else
                    return false;

                List<Relationship> relations = Maps.Hotmap.GetRelations(pi.GetSetNames(), tableName);
                if (relations.Count == 1)
                {
                    Relationship relation = relations[0];
                    ControlJoin join = new ControlJoin(target.FormTpl.Name, pi.ident.val, relation);
                    // The join is registered on pi.T's data source, and both sides fetch their key
                    // fields so rows can be matched.
                    pi.T.dataSource.AddControlJoins(join);
                    foreach (Field f in relation.ToKeysFields)
                        target.dataSource.AddField(f);
                    foreach (Field f in relation.FromKeysFields)
                        pi.T.dataSource.AddField(f);
                    if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                    pi.leftNode = new ControlJoinExpr(pi.leftNode, join.ADORelationID, target.FormTpl.Name, target.Name, token);
                    // Pending to-one relations belong to the template being left and are dropped;
                    // the path continues at the target control.
                    pi.JoinOne.Clear();
                    pi.T = target;
                    PrepareTsource();
                    return true;
                }
            }
            return false;
        }

        bool IsFieldName(string tableName, string fieldName)
        {
            return Maps.Hotmap.Tables[tableName].Columns.ContainsKey(fieldName);
        }

        /// <summary>
        /// Counts the tables that contain the field. Example: Amount only in Orders gives true with
        /// defaultTableName Orders; Amount in Orders and Lines is an error; no table gives false.
        /// </summary>
        bool IsFieldName(List<string> tableNames, string fieldName, out string defaultTableName)
        {
            int count = 0;
            defaultTableName = null;
            foreach (string tableName in tableNames)
            {
                int found = Maps.Hotmap.Tables[tableName].Columns.ContainsKey(fieldName) ? 1 : 0;
                count += found;
                if (found > 0)
                    defaultTableName = tableName;
            }
            if (count == 1)
                return true;
            if (count == 0)
                return false;
            error("Field name occurs in more than one table", token);
            throw new LoggedException();
        }

        /// <summary>
        /// Sum, Avg, Count and the other aggregates, with "." or "!" or no dot before them. They
        /// need this form's data source with a Group By. The name waits in pi.aggregateName until
        /// Primary reads the parenthesized argument and registers the matching AggregateField.
        /// </summary>
        bool IsAggregate()
        {
            if ((pi.dot == null || IsDot(pi.dot, "!", ".")) && (pi.ident.keyType & KeyType.Aggregate) > 0)
            {
                if (pi.foreignForm != null)
                {
                    error("Not possible to aggregate data from another form. Use a Designer property in the other form.", token);
                    throw new LoggedException();
                }
                if (pi.Tsource == null)
                {
                    error(pi.ident.val + " needs a data source", token);
                    throw new LoggedException();
                }
                if (pi.Tsource.dataSource.exprGroupby == null)
                {
                    error("The data source needs a Group By", token);
                    throw new LoggedException();
                }
                pi.aggregateName = pi.ident.val;
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                // The generated name is the fixed prefix plus the number of dynamic fields plus
                // one. Primary computes it again before AddDynamicField, so both get the same
                // number: with two dynamic fields both use 3.
                pi.leftNode = new AggregateCall(pi.leftNode, "A_G_G_R_E_G_T_E_" + (pi.Tsource.dataSource.GetDynamicFieldExpressions().Count + 1).ToString(), token);
                return true;
            }
            return false;
        }

        bool IsRelationName(string relationName, string setName, out Relationship relation)
        {
            relation = Maps.Hotmap.getRelationship(relationName, setName);
            return relation != null;
        }

        /// <summary>
        /// Tries property meanings in order: standard names, designer properties, public properties
        /// of the control instance type, properties of the GUI control type, instance methods (only
        /// when "(" follows) and static methods of the form's own DLL. resultType tells
        /// IsControlStep whether the path may continue into a control.
        /// </summary>
        bool IsProperty(out Type resultType)
        {
            resultType = null;
            if (pi.dot != null && !IsDot(pi.dot, "!", "."))
                return false;

            Template target = pi.T;
            string propNameUpper = pi.ident.val.ToUpperInvariant();
            int propIndex;
            TemplateProperty tp;

            if (IsStandardPropName(propNameUpper))
            {
                switch (propNameUpper)
                {
                    case "INDEX":
                        pi.leftNode = new IndexExpr(pi.leftNode, token);
                        break;
                    case "LAST":
                        pi.leftNode = new LastExpr(pi.leftNode, token);
                        break;
                    // Moves the path to the parent template and recomputes Tsource, so following
                    // fields resolve against the parent's data source.
                    case "PARENT":
                        if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                        pi.leftNode = new ParentPropertyExpr(pi.leftNode, token);
                        pi.T = pi.T.ParentTemplate;
                        PrepareTsource();
                        break;
                    case "PARAM":
                        if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                        Expression paramIndex = null;
                        // The index is parsed with a fresh PathInfo so its own paths cannot
                        // disturb this one, and the bracket is pushed on the outer stack, which
                        // Formula's debug output shows.
                        if (la.val == "[")
                        {
                            pi.brackets.Push("[");
                            PathInfo bak = pi;
                            pi = new PathInfo();
                            Get();
                            simpleExpr(ref paramIndex);
                            pi = bak;
                            Expect(tk.Operator, "]");
                            pi.brackets.Pop();
                        }
                        pi.leftNode = new ParamExpr(pi.leftNode, paramIndex, token);
                        break;
                    case "NAME":
                        // Name is folded into a constant: the template's name is known at compile
                        // time.
                        pi.leftNode = new Constant<string>(pi.T.Name);
                        break;
                    case "DATASOURCE":
                        // DataSource is not read as a property here; the name is left to the other
                        // tries.
                        return false;
                }
                resultType = typeof(object);
                return true;
            }
            if (IsDesignerPropName(pi.ident.val))
            {
                propIndex = target.Properties[pi.ident.val].IntancePropIndex;
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new DesignerProperty(pi.leftNode, propIndex, propNameUpper, token);
                resultType = typeof(object);
                return true;
            }
            PropertyInfo extendPropInfo;
            // A public property of the control instance type. propIndex stays -1 when the
            // template's Properties has no entry under the upper-cased name.
            if (IsExtendedPropName(target, pi.ident.val, out extendPropInfo))
            {
                tp = null;
                propIndex = -1;
                if (target.Properties.TryGetValue(propNameUpper, out tp))
                    propIndex = tp.IntancePropIndex;
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new ExtendedProperty(pi.leftNode, propIndex, extendPropInfo, token);
                resultType = extendPropInfo.PropertyType;
                return true;
            }
            PropertyInfo guiPropInfo;
            // A property of the GUI control that the instance type names in its static GuiType and
            // GuiLibrary fields, with the same -1 rule for propIndex.
            if (IsGUIPropName(target, pi.ident.val, out guiPropInfo))
            {
                tp = null;
                propIndex = -1;
                if (target.Properties.TryGetValue(propNameUpper, out tp))
                    propIndex = tp.IntancePropIndex;
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new ControlProperty(pi.leftNode, propIndex, guiPropInfo, pi.T, token);
                resultType = guiPropInfo.PropertyType;
                return true;
            }
            List<MethodInfo> funcPropInfo;
            // Taken only when "(" follows, and the first matching overload is used;
            // functionParameters may swap it for one whose parameter count fits the arguments.
            if (la.kind == tk.Operator && la.val == "(" && IsFuncPropName(target, pi.ident.val, out funcPropInfo))
            {
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                pi.leftNode = new FunctionProperty(pi.leftNode, funcPropInfo[0], token);
                resultType = funcPropInfo[0].ReturnType;
                return true;
            }
            MethodInfo userMethod;
            if (IsUserEventHandlerName(target, out userMethod))
            {
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                FunctionProperty f = new FunctionProperty(pi.leftNode, userMethod, token);
                // Marked thirdParty, so functionParameters does not wrap the handler in a
                // FunctionCall.
                f.thirdParty = true;
                pi.leftNode = f;
                resultType = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive. Public and static, so checks outside the parser can use the same list.
        /// </summary>
        public static bool IsStandardPropName(string propName)
        {
            string upper = propName.ToUpperInvariant();
            return upper == "INDEX" || upper == "LAST" || upper == "PARENT" || upper == "NAME" || upper == "DATASOURCE" || upper == "PARAM";
        }

        bool IsDesignerPropName(string propName)
        {
            TemplateProperty tp = null;
            return pi.T.Properties.TryGetValue(propName, out tp) && tp.PropertyType == ProprtyKind.Designer;
        }

        /// <summary>
        /// Tries the exact name first, then scans public instance properties comparing upper-cased
        /// names, so "width" finds Width.
        /// </summary>
        public static bool IsExtendedPropName(Template tpl, string propName, out PropertyInfo extendPropInfo)
        {
            extendPropInfo = tpl.typeControlInstance.GetProperty(propName);
            if (extendPropInfo != null)
                return true;
            string upper = propName.ToUpperInvariant();
            foreach (PropertyInfo prop in tpl.typeControlInstance.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.Name.ToUpperInvariant() == upper)
                {
                    extendPropInfo = prop;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The GUI type comes from the static GuiType and GuiLibrary fields of the control instance
        /// type, read by reflection and resolved through Reflector.GetType. The name is matched
        /// exactly first, then without regard to case.
        /// </summary>
        public static bool IsGUIPropName(Template tpl, string propName, out PropertyInfo guiPropInfo)
        {
            guiPropInfo = null;
            string upper = propName.ToUpperInvariant();
            string guiType = tpl.typeControlInstance.GetField("GuiType").GetValue(null).ToString();
            string guiLibrary = tpl.typeControlInstance.GetField("GuiLibrary").GetValue(null).ToString();
            Type gui = Reflector.GetType(guiLibrary, guiType);
            guiPropInfo = gui.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public);
            if (guiPropInfo != null)
                return true;
            foreach (PropertyInfo prop in gui.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.Name.ToUpperInvariant() == upper)
                {
                    guiPropInfo = prop;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every public instance method whose name matches without regard to case, so all
        /// overloads are returned.
        /// </summary>
        public static bool IsFuncPropName(Template tpl, string propName, out List<MethodInfo> funcPropInfo)
        {
            string upper = propName.ToUpperInvariant();
            funcPropInfo = new List<MethodInfo>();
            foreach (MethodInfo method in tpl.typeControlInstance.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name.ToUpperInvariant() == upper)
                    funcPropInfo.Add(method);
            }
            return funcPropInfo.Count > 0;
        }

        /// <summary>
        /// Recognizes "CS.Method()" or "CS!Method()": the current token must be CS and la a dot.
        /// The method is a public static method of type Name.Name in Name.dll in the form's folder,
        /// where Name is the form's name. An exact name match consumes the dot, the name, "(" and
        /// ")", so such a handler takes no arguments.
        /// </summary>
        public bool IsUserEventHandlerName(Template targetTemplate, out MethodInfo funcEventInfo)
        {
            ResetPeek();
            // Peek after ResetPeek returns the token after the dot, the method name, without
            // consuming it.
            Token methodToken = Peek();
            funcEventInfo = null;
            if (targetTemplate != null && token.val.ToUpper() == "CS" && IsDot(la, "!", "."))
            {
                string dllFile = targetTemplate.FormTpl.FormDir + "\\" + targetTemplate.FormTpl.Name + ".dll";
                if (File.Exists(dllFile))
                {
                    Assembly asm = Assembly.LoadFile(dllFile);
                    Type formType = asm.GetType(targetTemplate.FormTpl.Name + "." + targetTemplate.FormTpl.Name);
                    if (formType == null)
                        return false;
                    funcEventInfo = formType.GetMethod(methodToken.val, BindingFlags.Static | BindingFlags.Public);
                    if (funcEventInfo != null)
                    {
                        Get();
                        Get();
                        Expect(tk.Operator, "(");
                        Expect(tk.Operator, ")");
                        return true;
                    }
                    string methodNameUpper = methodToken.val.ToUpperInvariant();
                    foreach (MethodInfo method in formType.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    {
                        if (method.Name.ToUpperInvariant() == methodNameUpper)
                        {
                            funcEventInfo = method;
                            Get();
                            Get();
                            break;
                        }
                    }
                }
            }
            return false;
        }

        bool IsForm()
        {
            string formName = pi.ident.val;
            if (!IsFormName(formName))
                return false;
            // A name counts as a form only if its .vis file exists and loads. An optional "(arg)"
            // after it is parsed as a separate expression. Loading compiles the other form, which
            // overwrites the parser's static context, so it is saved and restored around it.
            PathInfo path = pi;
            string pfrm = frmName, ptmpl = tplName, pprop = propName;
            FormTemplate form = VisEngine.LoadForm(formName);
            pi = path; frmName = pfrm; tplName = ptmpl; propName = pprop;
            // Once the form is loaded, later steps resolve in it, and foreignForm makes IsTemplate
            // build name-based references and keeps the field tries from adding columns.
            if (form == null)
                return false;
            Expression formArg = null;
            if (la.val == "(")
            {
                pi.brackets.Push("(");
                PathInfo bak = pi;
                pi = new PathInfo();
                Get();
                simpleExpr(ref formArg);
                pi = bak;
                Expect(tk.Operator, ")");
                pi.brackets.Pop();
            }
            pi.leftNode = new FormExpr(formName, formArg, token);
            pi.T = form;
            PrepareTsource();
            pi.foreignForm = formName;
            return true;
        }

        /// <summary>
        /// Resolves a template name on pi.T's form and makes it the path's current template. In
        /// this form the node holds the Template; in a foreign form it holds only the name.
        /// </summary>
        bool IsTemplate()
        {
            Template target;
            if ((pi.dot == null || IsDot(pi.dot, ".", "!")) && pi.T.FormTpl.Templates.TryGetValue(pi.ident.val, out target))
            {
                pi.T = target;
                PrepareTsource();
                if (pi.leftNode == null) pi.leftNode = new MeExpr(token);
                if (pi.foreignForm == null)
                    pi.leftNode = new TemplateRefExpr(pi.leftNode, pi.T, token);
                else
                    pi.leftNode = new ForeignTemplateRef(pi.leftNode, pi.ident.val, token);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks ahead without consuming: after a dot the template name is the token following it,
        /// otherwise la itself.
        /// </summary>
        bool IsTemplateProperty()
        {
            Token next = la;
            Token nameToken = Peek();
            Peek();
            string templateName = null;
            if (IsDot(next, "!", ".") && nameToken.kind == tk.Ident)
                templateName = nameToken.val;
            else if (next.kind == tk.Ident)
                templateName = next.val;
            return pi.T.FormTpl.Templates.ContainsKey(templateName);
        }

        /// <summary>
        /// A null token or a non-operator is never a dot, so at the start of a path, where pi.dot
        /// is null, any IsDot test on it is false.
        /// </summary>
        bool IsDot(Token t, params string[] dot)
        {
            if (t == null || t.kind != tk.Operator)
                return false;
            foreach (string d in dot)
            {
                if (t.val == d)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Table names are compared without regard to case.
        /// </summary>
        bool IsSetName(string tableName)
        {
            string tableNameUpper = tableName.ToUpperInvariant();
            return Maps.Hotmap.Tables.Any(t => t.Key.ToUpperInvariant() == tableNameUpper);
        }

        /// <summary>
        /// The name counts as a form when a .vis file of that name exists in this form's folder.
        /// </summary>
        bool IsFormName(string frmName)
        {
            string formDir = this.Template.FormTpl.FormDir;
            return File.Exists(formDir + frmName + ".vis");
        }

        /// <summary>
        /// Compiles one property formula into p.expr. Event handlers go to EventHandler. Otherwise
        /// the formula is one expression or a comma-separated list, each optionally led by Init.
        /// Example: "init 0, x + 1" gives an ExpressionList with 0 marked Init and x + 1 not, so
        /// the list itself is not Init. Errors leave p.expr null.
        /// </summary>
        public void Formula(TemplateProperty p)
        {
            try
            {
                if (p.PropertyType == ProprtyKind.EventHandler)
                {
                    EventHandler(p);
                    return;
                }
                IsStatement = false;
                pi.state = PathState.Init;

                Expression e = null;
                bool init = false;
                p.expr = null;

                // An empty formula leaves p.expr null.
                if (la.kind == tk.EOL)
                    return; //empty formula

                //handles 'init' keyword
                if (la.kind == tk.Ident && la.val.ToUpper() == "INIT")
                {
                    Get();
                    init = true;
                }

                pi.state = PathState.Unary;
                expression(ref e);
                // A single expression is stored as it is, without a list.
                if (la.kind == tk.EOL)
                {
                    Get();
                    p.expr = e;
                }
                else
                {
                    p.expr = new ExpressionList();
                    if (e != null)
                        e.Init = init;
                    (p.expr as ExpressionList).Add(e);
                    while (la.kind == tk.Operator && la.val == ",")
                    {
                        pi.state = PathState.Init;
                        Get();
                        init = false;
                        //handles 'init' keyword
                        if (la.kind == tk.Ident && la.val.ToUpper() == "INIT")
                        {
                            Get();
                            init = true;
                        }


                        pi.state = PathState.Unary;
                        expression(ref e);
                        if (e != null)
                            e.Init = init;
                        (p.expr as ExpressionList).Add(e);
                    }
                    // The list itself is Init only when every item is, so that its other items
                    // are evaluated again.
                    init = (p.expr as ExpressionList).expressions.All(x => x != null && x.Init);
                }
                // Path errors are logged and recovered from so the rest can still be checked, but
                // a formula with any such error is discarded as a whole.
                if (formulaError)
                    throw new LoggedException();
                SetTypeConversionNode(p);
                // The flag goes on the outermost node, which after SetTypeConversionNode may be
                // the converter wrapping the expression.
                p.expr.Init = init;
                Expect(tk.EOL);
            }
            catch (LoggedException)
            {
                p.expr = null;
            }
            catch (Exception ex)
            {
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, frmName, tplName, p.Name, ex.Message, token.val, token.line, token.col);
                p.expr = null;
            }
            // Debug output for properties whose names start with TEXT or DATA: the last path's
            // prefix, dot, identifier, whether it completed, the open bracket and the state.
            if (p.Name.StartsWith("TEXT") || p.Name.StartsWith("DATA"))
            {
                System.Diagnostics.Debug.Print(p.Name + ": " + p.Formula + ": "
                    + (pi.prefix == null ? "null " : pi.prefix.val)
                    + (pi.dot == null ? "null " : pi.dot.val)
                    + (pi.ident == null ? "null " : pi.ident.val)
                    + (pi.identOK ? "" : " incomplete") + " "
                    + (pi.brackets.Count > 0 ? pi.brackets.Peek() : "") + " "
                    + pi.state.ToString());
                System.Diagnostics.Debug.Print("");
            }
        }
        /// <summary>
        /// queryTail does something only when the expression resolved to a record set.
        /// </summary>
        void expression(ref Expression e)
        {
            simpleExpr(ref e);
            queryTail(ref e);
        }

        /// <summary>
        /// Compiles a comma-separated list of statements into a StatementList named after the
        /// property. IsStatement lets StatementOnly functions such as Refresh be called.
        /// </summary>
        void EventHandler(TemplateProperty p)
        {
            IsStatement = true;

            Expression stmt = null;
            p.expr = null;

            if (la.kind == tk.EOL)
                return; //empty formula

            statement(ref stmt);

            p.expr = new StatementList(p.Name);
            (p.expr as StatementList).Add(stmt);
            while (la.kind == tk.Operator && la.val == ",")
            {
                Get();
                statement(ref stmt);
                (p.expr as StatementList).Add(stmt);
            }
            Expect(tk.EOL);
        }

        /// <summary>
        /// A path followed by "=" becomes an assignment of the expression on the right; any other
        /// path, such as a function call, is itself the statement.
        /// </summary>
        void statement(ref Expression stmt)
        {
            stmt = null;

            Expression path = null;
            Expression e = null;

            Path(out path);

            //left is template
            if (la.kind == tk.Operator && la.val == "=")
            {
                Get();
                Token t = token;
                CheckPathAssignable();
                simpleExpr(ref e);
                stmt = new Assignment(path, e, t);
            }
            else
            {
                stmt = pi.leftNode;
            }
        }

        /// <summary>
        /// Resolves one dotted path into pi.leftNode, starting again at the owning template. Me,
        /// Parent and Form give a control to start from, which may be indexed, and go straight to
        /// the dotted steps. Forms, Templates, System and Map demand a dot and set the state for
        /// the name after it. Example: "Me.Width" is MeExpr, then Width resolved as a property in
        /// Control state.
        /// </summary>
        void Path(out Expression e)
        {
            
            pi.dot = pi.ident = null;
            pi.leftNode = e = null;
            pi.JoinOne.Clear();
            pi.state = PathState.Unknown;
            pi.T = this.Template;
            PrepareTsource();

            // Whether this path started inside a query tail. isTail is turned off below once the
            // path is sealed as client-side, so its inner steps are not sealed again, and it is
            // restored at the end.
            bool tailBefore = isTail;
            startPath = la;

            try
            {
                object parameters = new List<Expression>();
                bool controlPrefix = false;
                bool dotPrefix = false;
                if (la.kind == tk.Ident)
                {
                    switch (la.val.ToUpper())
                    {
                        case "ME":
                            Get();
                            pi.state = PathState.Control;
                            pi.leftNode = new MeExpr(token);
                            index();
                            controlPrefix = true;
                            break;
                        case "PARENT":
                            Get();
                            pi.state = PathState.Control; 
                            pi.leftNode = new ParentExpr(token);
                            pi.T = this.Template.ParentTemplate;
                            PrepareTsource();
                            index();
                            controlPrefix = true;
                            break;
                        case "FORM":
                            Get();
                            pi.state = PathState.Control;
                            pi.leftNode = new FrmCtrlExpr(token);
                            pi.T = this.Template.FormTpl;
                            PrepareTsource();
                            index();
                            controlPrefix = true;
                            break;
                        case "FORMS":
                            Get();
                            pi.state = PathState.Forms;
                            dotPrefix = true;
                            break;
                        case "TEMPLATES":
                            Get();
                            pi.state = PathState.Templates;
                            dotPrefix = true;
                            break;
                        case "SYSTEM":
                            Get();
                            pi.state = PathState.System;
                            dotPrefix = true;
                            break;
                        case "MAP":
                            Get();
                            pi.state = PathState.Map;
                            dotPrefix = true;
                            break;
                    }
                    if (dotPrefix && !dotOps())
                    {
                        error("Dot-operator expected", la);
                        throw new LoggedException();
                    }
                }
                else
                    //the begining of the path starts with the first part in linear order, or the first part in parenthesized expression
                    dotOps();

                if (!controlPrefix)
                {
                    Expect(tk.Ident);
                    pi.ident = token;

                    if (!CheckStep())
                    {
                        error("Unknown identifier", token);
                        throw new LoggedException();
                    }
                    index();
                }

                // Inside a query tail, a path that is not a field, an aggregate or a system function is
                // evaluated in the client rather than in SQL. The SQL text read so far is sealed
                // as a snippet, and the path's value is concatenated after it.
                if (isTail && pi.state != PathState.Field&& pi.state != PathState.System && pi.state != PathState.Aggregate)
                {
                    Expression snippet = new Constant<string>(MakeSnippet(startSnippet, startPath));
                    if (tail == null) tail = snippet; else tail = new SQLConcatExpr(tail, snippet);
                    isTail = false;
                    // The client-side path resolves fields against the nearest ancestor of pi.T
                    // with a data source, leaving pi.T itself out.
                    Template Tsource = pi.T.ParentTemplate;
                    while (Tsource != null && Tsource.dataSource == null)
                    {
                        Tsource = Tsource.ParentTemplate;
                    }
                    pi.Tsource = Tsource;
                }

                while (dotOps())
                {
                    Expect(tk.Ident);
                    pi.ident = token;
                    if (!CheckStep())
                    {
                        error("Unknown identifier", token);
                        throw new LoggedException();
                    }
                    index();
                }

                functionParameters(ref e, ref  parameters);
                // A path ending on a to-one relation yields the record reference kept by the
                // relation step.
                if (pi.state == PathState.Record) pi.leftNode = pi.tempRecordRefExpr;
                e = pi.leftNode;

                // The path was sealed as client-side: its value is appended to the tail, the next
                // snippet starts at la, and the path context goes back to the owning template.
                if (tailBefore && !isTail)
                {
                    if (tail == null) tail = new SQLcontrolProperty(e); else tail = new SQLConcatExpr(tail, new SQLcontrolProperty(e));
                    startSnippet = la;
                    pi.Tsource = pi.T = this.Template;
                }

                isTail = tailBefore;
                pi.identOK = true;
            }
            catch (LoggedException)
            {
                // Recovery: mark the formula as failed and skip the remaining "dot identifier"
                // pairs, so parsing resumes after the broken path with whatever node was built.
                formulaError = true;
                while (dotOps()) if (la.kind == tk.Ident) Get(); else break;
                e = pi.leftNode;
                pi.identOK = false;
             }
        }

        /// <summary>
        /// "[expr]" after a control selects one instance of it. The index is parsed with a fresh
        /// PathInfo, and the result stays in Control state.
        /// </summary>
        void index()
        {
            if (la.kind == tk.Operator && la.val == "[")
            {
                if (pi.state != PathState.Control)
                {
                    error("Only controls can have an index", token);
                    throw new LoggedException();
                }
                pi.brackets.Push("[");
                PathInfo bak = pi;
                pi = new PathInfo();
                Get();
                Expression arg = null;

                simpleExpr(ref arg);
                pi = bak;
                Expect(tk.Operator, "]");
                pi.brackets.Pop();

                pi.leftNode = new Subscript(pi.leftNode, arg, token);
                pi.state = PathState.Control;
            }
        }

        /// <summary>
        /// Reads "(args)" after a function-valued step. When the argument count does not match, an
        /// overload with exactly that count is used if it is the only one. Font and Color
        /// parameters get converter nodes. An object[] parameter packs that argument and all later
        /// ones into one ObjectArrayConverterExpr: for (string, object[]) called with ("a", 1, 2)
        /// the arguments become "a" and an array of 1 and 2.
        /// </summary>
        void functionParameters(ref Expression e, ref object parameters)
        {
            if (la.kind != tk.Operator || la.val != "(") return;
            if (!(pi.leftNode is FunctionProperty) && !(pi.leftNode is SystemFunction)) return;
            pi.brackets.Push("(");
            PathInfo bak = pi;
            pi = new PathInfo();
            Expression arg = null;

            Get();
            // "()" leaves the argument list empty.
            if (la.kind != tk.Operator || la.val != ")")
            {
                //At least one parameter

                expression(ref arg);
                (parameters as List<Expression>).Add(arg);

                while (la.kind == tk.Operator && la.val == ",")
                {
                    Get();
                    pi.state = PathState.Unary;
                    expression(ref arg);
                    (parameters as List<Expression>).Add(arg);
                }
            } 
            // The outer path state comes back before ")" is expected, so the closing bracket is
            // checked in the caller's context.
            pi = bak;
            Expect(tk.Operator, ")");
            pi.brackets.Pop();

            Token t = token;

            MethodInfo targetMethod = (pi.leftNode as FunctionProperty).MethodInfo;
            int paramLength = (parameters as List<Expression>).Count;
            ParameterInfo[] methodParams = targetMethod.GetParameters();
            if(targetMethod!=null && methodParams.Length != (parameters as List<Expression>).Count )
            {
                // Overloads are looked up on the declaring type by exact name and parameter count.
                IEnumerable<MethodInfo> methodOverloads = targetMethod.DeclaringType.GetMethods().Where(p=>p.Name==targetMethod.Name && p.GetParameters().Length==paramLength);
                if (methodOverloads != null && methodOverloads.Count() == 1)
                {
                    targetMethod = (pi.leftNode as FunctionProperty).MethodInfo = methodOverloads.First();
                    methodParams = targetMethod.GetParameters();
                }
            }

            List<Expression> args = parameters as List<Expression>;
            for(int i=0; i<methodParams.Length; i++)
            {
                if (methodParams[i].ParameterType == typeof(Font))
                {
                    args[i] = new FontConverterExpr(args[i], t);
                }
                else if (methodParams[i].ParameterType == typeof(Color))
                {
                    args[i] = new ColorConverterExpr(args[i], t);
                }
                else if (methodParams[i].ParameterType == typeof(object[]))
                {
                    List<Expression> objParams = new List<Expression>();
                    for (int j = i; j < args.Count; j++)
                    {
                        //Generate ObjectArrayConverterExpr
                        objParams.Add(args[j]);
                    }
                    List<Expression> packedArgs= new List<Expression>();
                    for (int j = 0; j < i; j++)
                    {
                        packedArgs.Add(args[j]);
                    }
                    packedArgs.Add(new ObjectArrayConverterExpr(objParams, t));
                    args= packedArgs;
                    break;
                }
            }
            parameters = args;

            //For thirdPartControl, the handler is separated out during functionparameter generation in path() function
            FunctionProperty f = pi.leftNode as FunctionProperty;
            // A third-party handler stays as the FunctionProperty itself, with no FunctionCall
            // around it.
            if (f != null && f.thirdParty) return;
            e = pi.leftNode = new FunctionCall(pi.leftNode, args, t);
        }

        /// <summary>
        /// Top of the precedence chain, from lowest to highest: "?:", Xor, Or, And, Not,
        /// comparisons and Like, "+ - &amp;", "* / \ Mod", "^", unary sign, primary. For example "1
        /// + 2 * 3" builds Add(1, Mul(2, 3)). pi.state is set to Unary before each operand and to
        /// Value after it; checkDotOps reads it.
        /// </summary>
        void simpleExpr(ref Expression e)
        {
            Expression e2 = null;
            Expression e3 = null;
            pi.state = PathState.Unary;
            XOr(out e);
            while (la.kind == tk.Operator && la.val == "?")
            {
                Get();
                Token t = token;
                pi.state = PathState.Unary;
                // The branches are parsed by simpleExpr, so a nested "a ? b : c" can stand in
                // either branch.
                simpleExpr(ref e2);
                Expect(tk.Operator, ":");
                t = token;
                pi.state = PathState.Unary;
                simpleExpr(ref e3);
                // t is the ":" token, where the node reports its errors.
                e = new CondExpr(e, e2, e3, t);
                pi.state = PathState.Value;
            }
        }

        void XOr(out Expression e)
        {
            Expression e2 = null;
            Or(out e);
            // Xor, Or and And each loop, so chains group from the left: "a Or b Or c" is (a Or b)
            // Or c.
            while (la.kind == tk.Ident && la.val.ToUpper() == "XOR")
            {
                Get();
                Token t = token;
                pi.state = PathState.Unary;
                Or(out e2);
                e = new BinOp(Operator.Xor, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        void Or(out Expression e)
        {
            Expression e2 = null;
            And(out e);
            while (la.kind == tk.Ident && la.val.ToUpper() == "OR")
            {
                Get();
                Token t = token;
                pi.state = PathState.Unary;
                And(out e2);
                e = new BinOp(Operator.Or, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        void And(out Expression e)
        {
            Expression e2 = null;
            Not(out e);
            while (la.kind == tk.Ident && la.val.ToUpper() == "AND")
            {
                Get();
                Token t = token;
                pi.state = PathState.Unary;
                Not(out e2);
                e = new BinOp(Operator.And, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        /// <summary>
        /// A single optional Not applied to a whole comparison: "Not a = b" is Not(a = b).
        /// </summary>
        void Not(out Expression e)
        {
            //Not expression
            bool Not = false;
            Token t = null;
            if (la.kind == tk.Ident && la.val.ToUpper() == "NOT")
            {
                Get();
                t = token;
                Not = true;
            }

            //State must be unaryprefix, on left of Not operator
            pi.state = PathState.ExpectPrimary;
            Compare(out e);
            if (Not)
            {
                e = new UnOp(Operator.Not, e, t);
                pi.state = PathState.Value;
            }
        }

        /// <summary>
        /// Comparisons group from the left, so "a &lt; b &lt; c" compares (a &lt; b) with c.
        /// Operators such as "=&lt;" or "-&lt;" are not comparisons and end the loop through the
        /// default case.
        /// </summary>
        void Compare(out Expression e)
        {
            Expression e2 = null;
            Operator opr = Operator.Unknown;
            Add(out e);
            while (true)
            {
                Token t = la;
                if (la.kind == tk.Operator)
                {
                    switch (la.val.ToUpper())
                    {
                        case "=":
                            Get();
                            opr = Operator.Eq;
                            break;
                        case "<>":
                            Get();
                            opr = Operator.Neq;
                            break;
                        case "<":
                            Get();
                            opr = Operator.Lt;
                            break;
                        case ">":
                            Get();
                            opr = Operator.Gt;
                            break;
                        case "<=":
                            Get();
                            opr = Operator.Le;
                            break;
                        case ">=":
                            Get();
                            opr = Operator.Ge;
                            break;
                        default:
                            return;
                    }
                }
                else if (la.kind == tk.Ident && la.val.ToUpper() == "LIKE")
                {
                    Get();
                    opr = Operator.Like;
                }
                else
                    return;
                pi.state = PathState.Unary;
                Add(out e2);
                e = new BinOp(opr, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        /// <summary>
        /// "+", "-" and "&amp;" share one level and group from the left: "a - b + c" is (a - b) +
        /// c.
        /// </summary>
        void Add(out Expression e)
        {
            Expression e2 = null;
            Operator opr = Operator.Unknown;
            Mult(out e);
            while (true)
            {
                Token t = la;
                if (la.kind == tk.Operator && la.val == "-")
                {
                    Get();
                    opr = Operator.Sub;
                }
                else if (la.kind == tk.Operator && la.val == "+")
                {
                    Get();
                    opr = Operator.Add;
                }
                else if (la.kind == tk.Operator && la.val == "&")
                {
                    Get();
                    opr = Operator.StrConcat;
                }
                else
                    return;
                pi.state = PathState.Unary;
                Mult(out e2);
                e = new BinOp(opr, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        /// <summary>
        /// "/", "*", "\" and Mod share one level and group from the left.
        /// </summary>
        void Mult(out Expression e)
        {
            Expression e2 = null;
            Operator opr = Operator.Unknown;
            Exponent(out e);
            while (true)
            {
                if (la.kind == tk.Operator && la.val == "/")
                {
                    Get();
                    opr = Operator.Div;
                }
                else if (la.kind == tk.Operator && la.val == "*")
                {
                    Get();
                    opr = Operator.Mul;
                }
                else if (la.kind == tk.Operator && la.val == "\\")
                {
                    Get();
                    opr = Operator.IntDiv;
                }
                else if (la.kind == tk.Ident && la.val.ToUpper() == "MOD")
                {
                    Get();
                    opr = Operator.Mod;
                }
                else
                    return;
                Token t = token;
                pi.state = PathState.Unary;
                Exponent(out e2);
                e = new BinOp(opr, e, e2, t);
                pi.state = PathState.Value;
            }
        }

        /// <summary>
        /// Unary plus leaves its operand as it is; only unary minus builds a Neg node.
        /// </summary>
        void Unary(out Expression e)
        {
            bool minus = false;
            bool plus = false;
            Token t = la;
            if (la.kind == tk.Operator && la.val == "-")
            {
                Get();
                minus = true;
                pi.state = PathState.ExpectPrimary;
            }
            else if (la.kind == tk.Operator && la.val == "+")
            {
                Get();
                plus = true;
                pi.state = PathState.ExpectPrimary;
            }
            Primary(out e);
            if (minus || plus)
            {
                if (minus) e = new UnOp(Operator.Neg, e, t);
                pi.state = PathState.Value;
            }
        }

        /// <summary>
        /// "^" groups from the right through recursion: "2^3^2" is 2^(3^2). The sign belongs to the
        /// base, since Unary is parsed first: "-2^2" is (-2)^2.
        /// </summary>
        void Exponent(out Expression e)
        {
            Expression e2 = null;
            Unary(out e);
            while (la.kind == tk.Operator && la.val == "^")
            {
                Get();
                pi.state = PathState.Unary;
                Token t = token;
                Exponent(out e2);
                e = new BinOp(Operator.Exp, e, e2, t);
                pi.state = PathState.Value;
            }
        }
        /// <summary>
        /// A constant, a bracketed expression or a path. A "(" after a path that functionParameters
        /// did not take, such as an aggregate's, is read as a query-tail expression. For an
        /// aggregate, that argument becomes the AggregateField registered on the data source.
        /// </summary>
        void Primary(out Expression e)
        {
            e = null;
            if (constant(out e))
            {
            }
            else if (la.kind == tk.Operator && la.val == "(")
            {
                pi.brackets.Push("(");
                Get();
                expression(ref e);
                Expect(tk.Operator, ")");
                pi.brackets.Pop();
                pi.state = PathState.Value;
            }
            else if (la.kind == tk.Ident || checkDotOps())
            {
                Path(out e);
                //Function call, for rarely used control. For popular controls, their functions shall be part of the Control instance
                if (la.kind == tk.Operator && la.val == "(")
                {
                    pi.brackets.Push("(");
                    Get();
                    Expression addon = null;

                    //for aggregate, the parameter could be a tail
                    queryTailExpr(ref addon);
                    Expect(tk.Operator, ")");
                    pi.brackets.Pop();
                    pi.state = PathState.Value;

                    if (pi.aggregateName != null)
                    {
                        AggregateField agg = new AggregateField(pi.aggregateName, "A_G_G_R_E_G_T_E_" + (pi.Tsource.dataSource.GetDynamicFieldExpressions().Count + 1).ToString(), addon, la);
                        pi.aggregateName = null;
                        pi.Tsource.dataSource.AddDynamicField(agg);
                    }
                }
            }
            else
            {
                error("Operand expected", la);
                throw new LoggedException();
            }
        }
        /// <summary>
        /// Consumes la only when it is a literal or True, False or Null. Long tokens already hold
        /// an Int32 from the scanner, and Null becomes a string constant holding null.
        /// </summary>
        bool constant(out Expression e)
        {
            e = null;
            if (la.kind == tk.Long)
            {
                e = new Constant<int>((int)la.obj);
            }
            else if (la.kind == tk.Double)
            {
                e = new Constant<double>((double)la.obj);
            }
            else if (la.kind == tk.String)
            {
                e = new Constant<string>((string)la.obj);
            }
            else if (la.kind == tk.Time)
            {
                e = new Constant<DateTime>((DateTime)la.obj);
            }
            else if (la.kind == tk.Ident && la.val.ToUpper() == "TRUE")
            {
                e = new Constant<bool>(true);
            }
            else if (la.kind == tk.Ident && la.val.ToUpper() == "FALSE")
            {
                e = new Constant<bool>(false);
            }
            else if (la.kind == tk.Ident && la.val.ToUpper() == "NULL")
            {
                e= new Constant<string>(null);
            }
            else return false;

            pi.state = PathState.Value;
            Get();
            return true;
        }

        /// <summary>
        /// Only the value is checked, not the token kind, which dotOps checks before calling this.
        /// Because of this, Primary lets an expression start with a dot operator, as in
        /// "-&lt;Orders". "&gt;=" counts as a dot only right after a record set, so "Amount &gt;=
        /// 5" stays a comparison.
        /// </summary>
        bool checkDotOps()
        {
            switch (la.val)
            {
                case ".":
                case "!":
                    return true;
                case "=<":
                case "-<":
                case ">-":
                    return true;   //stop here because there is something like "x = n-<related"
                case ">=":
                    if (pi.state == PathState.RecordSet) return true;  //stop here because there is something like "x= n >=related"
                    return false;
                case "-=":
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Consumes a dot operator into pi.dot and clears pi.ident, ready for the identifier that
        /// should follow.
        /// </summary>
        bool dotOps()
        {
            if (la.kind != tk.Operator) return false;
            if (checkDotOps())
            {
                Get();
                pi.dot = token;
                pi.ident = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only for an expression that resolved to a record set. It becomes this template's data
        /// source, and the Sql keywords after it fill its clauses. Each clause may occur once. "In"
        /// carries the Sql flag but reaches the default case and is reported.
        /// </summary>
        void queryTail(ref Expression e)
        {
            RecordSetExpr rse = e as RecordSetExpr;
            if (rse == null) return;

            this.Template.dataSource = rse;  //form datasource get physically set here
            //base rse will not be attached to control but cloned rses will, so here is the only chance to get T.dataSource physically set
            this.Template.DataSourceCompiled = true;
            pi.Tsource = this.Template;
            while ((la.keyType & KeyType.Sql) > 0)
            {
                Get();
                switch (token.val.ToUpper())
                {
                    case "TOP":
                        if (rse.exprTop != null) { error("Top occurs twice", token); throw new LoggedException(); }
                        // Top is read as a plain expression, not as query-tail SQL.
                        simpleExpr(ref rse.exprTop);
                        break;

                    case "WHERE":
                        if (rse.exprWhere != null) { error("Where occurs twice", token); throw new LoggedException(); }
                        queryTailExpr(ref rse.exprWhere);
                        // After a failed Where, Top is set to the constant 1.
                        if (formulaError) rse.exprTop = new Constant<int>(1);
                        break;

                    case "GROUP":
                        if (rse.exprGroupby != null) { error("Group By occurs twice", token); throw new LoggedException(); }
                        Expect(tk.Ident, "BY");

                        Expression gr = null;
                        queryTailExpr(ref gr);
                        // Group By items are joined with the "," token's text.
                        while (la.val == ",")
                        {
                            Get();
                            gr = new SQLConcatExpr(gr, new Constant<string>(token.val));
                            Expression gr2 = null;
                            queryTailExpr(ref gr2);
                            gr = new SQLConcatExpr(gr, gr2);
                        }
                        rse.exprGroupby = gr;
                        break;

                    case "HAVING":
                        if (rse.exprHaving != null) { error("Having occurs twice", token); throw new LoggedException(); }
                        queryTailExpr(ref rse.exprHaving);
                        if (formulaError) rse.exprTop = new Constant<int>(1);
                        break;

                    case "ORDER":
                        if (rse.exprOrderby != null) { error("Order By occurs twice", token); throw new LoggedException(); }
                        Expect(tk.Ident, "BY");

                        Expression orderTxt = null;
                        queryTailExpr(ref orderTxt);
                        // An optional Asc or Desc is appended after each Order By item, with a
                        // space before it and in its original letter case.
                        if ((la.keyType & KeyType.AscDesc) > 0)
                        {
                            Get();
                            orderTxt = new SQLConcatExpr(orderTxt, new Constant<string>(" " + token.val));
                        }
                        while (la.val == ",")
                        {
                            Get();
                            orderTxt = new SQLConcatExpr(orderTxt, new Constant<string>(","));
                            Expression orderTxtTmp = null;
                            queryTailExpr(ref orderTxtTmp);
                            orderTxt = new SQLConcatExpr(orderTxt, orderTxtTmp);
                            if ((la.keyType & KeyType.AscDesc) > 0)
                            {
                                Get();
                                orderTxt = new SQLConcatExpr(orderTxt, new Constant<string>(" " + token.val));
                            }
                        }
                        rse.exprOrderby = orderTxt;
                        break;

                    default:
                        error("Unexpected keyword", token); throw new LoggedException();
                }
                // Cleared after each clause, so a failed Where or Having does not discard the
                // whole formula in Formula.
                formulaError = false;                
            }
        }

        /// <summary>
        /// Parses one expression as SQL text. Names left for SQL stay as text; a path that must be
        /// evaluated in the client is spliced in by Path as a value. Example: "Amount &gt;
        /// Me.Limit" gives the snippet " Amount &gt;", then Me.Limit's value, then an empty closing
        /// snippet. The caller's tail state is saved at the start and restored at the end, and the
        /// result is returned through the tail parameter.
        /// </summary>
        void queryTailExpr(ref Expression tail)
        {
            // an aggregate's argument is read by a nested call, which gives back the caller's tail state
            Token outerStart = startSnippet;
            Expression outerTail = this.tail;
            bool outerIsTail = isTail;
            //record the snippet start, the token type and flag this is a tailing expression
            startSnippet = la;
            isTail = true;
            this.tail = null;
            Expression e = null;
            try
            {
                simpleExpr(ref e);
            }
            catch (LoggedException)
            {
                // On a failed parse the result is null and tail mode is switched off.
                formulaError = true;
                tail = null;
                isTail = false;
                return;
            }

            // Seals the text from the last snippet start up to the current lookahead.
            Expression end = new Constant<string>(MakeSnippet(startSnippet, la));
            if (this.tail == null) this.tail = end;
            else this.tail = new SQLConcatExpr(this.tail, end);
            tail = this.tail;
            startSnippet = outerStart;
            this.tail = outerTail;
            isTail = outerIsTail;
            if (formulaError) tail = null;
        }

        /// <summary>
        /// Rebuilds source text from the tokens between start and top, top excluded, following next
        /// links. Each token gets a leading space, except "," and "." and the token right after a
        /// ".". Example: Orders . Amount , Qty gives " Orders.Amount, Qty". String tokens keep
        /// their quotes because val is the raw text.
        /// </summary>
        string MakeSnippet(Token start, Token top)
        {
            Token token = start;
            StringBuilder b = new StringBuilder();
            bool dotOK = false;
            for ( ; token != top; token = token.next)
            {
                if (token.val == ".")
                {
                    b.Append(token.val);
                    dotOK = true;
                }
                else if (dotOK)
                {
                    b.Append(token.val);
                    dotOK = false;
                }
                else
                    if (token.val == ",")
                    b.Append(token.val);
                else
                    b.Append(" " + token.val);
            }        
            return b.ToString();
        }

        string GetTemplateName(Object Tpl)
        {
            return Tpl.GetType().GetProperty("Name").GetValue(this.Template, null).ToString();
        }

        void CheckPathAssignable()
        {
        }

        /// <summary>
        /// Wraps p.expr in a converter for the property's value type. Type.GetTypeCode reports an
        /// enum by its underlying type, so Int16, Int32 and Int64 enums reach the integer case and
        /// get EnumConverterExpr. Color and Font are handled in the default case, and other types
        /// are left unconverted.
        /// </summary>
        void SetTypeConversionNode(TemplateProperty p)
        {
            switch (Type.GetTypeCode(p.PropertyValueType))
            {
                case TypeCode.Boolean:
                    p.expr = new PrimitiveTypeConverterExpr(p.expr, PrimitiveTypeConverterExpr.TargetType.Boolean);
                    break;
                case TypeCode.DateTime:
                    p.expr = new PrimitiveTypeConverterExpr(p.expr, PrimitiveTypeConverterExpr.TargetType.DateTime);
                    break;
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    if(p.PropertyValueType.BaseType != typeof(Enum))
                        p.expr = new PrimitiveTypeConverterExpr(p.expr, PrimitiveTypeConverterExpr.TargetType.Int);
                    else
                        p.expr = new EnumConverterExpr(p.expr, p.PropertyValueType);
                    break;
                case TypeCode.Double:
                    p.expr = new PrimitiveTypeConverterExpr(p.expr, PrimitiveTypeConverterExpr.TargetType.Double);
                    break;
                case TypeCode.String:
                    p.expr = new PrimitiveTypeConverterExpr(p.expr, PrimitiveTypeConverterExpr.TargetType.String);
                    break;
                default:
                    if (p.PropertyValueType == typeof(Color))
                    {
                        p.expr = new ColorConverterExpr(p.expr, token);
                    }
                    else if (p.PropertyValueType == typeof(Font))
                    {
                        p.expr = new FontConverterExpr(p.expr, token);
                    }
                    break;
            }
        }

        /// <summary>
        /// Whole-file parser. The first token is scanned at once, so a read failure is caught by
        /// OpenVisFile's try block.
        /// </summary>
        public Parser(TextReader r)
        {
            this.rd = r;
            line = 1;
            col = 0;
            pt = tokens = la = NextToken();
        }

        /// <summary>
        /// Logs a compile-time error with the static context names; a null token logs position 1,1
        /// and empty text. It does not throw, so callers throw LoggedException themselves when
        /// parsing must stop.
        /// </summary>
        public static void error(string message, Token t)
        {
            if(t==null)
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, frmName, tplName, propName, message, "", 1, 1);
            else
                ErrorLogging.Log(ErrorMode.CompileTime, Priority.Error, frmName, tplName, propName, message, t.val, t.line, t.col);
        }

        char Read()
        {
            cInt = rd.Read();
            c = (char)cInt;
            pInt = rd.Peek();
            p = (char)pInt;

            if (c == '\n') { line++; col = 0; }
            else col++;
            return c;
        }
        /// <summary>
        /// Returns one token. Whitespace, comments and continuations before it are collected into
        /// its space, which keeps comments for bOut and the Comment properties. A line break ends
        /// the statement as an EOL token, and any blank or comment lines after it are folded into
        /// that EOL's space. End of input gives an EOL with EOF set.
        /// </summary>
        Token NextToken()
        {
            Token t = new Token();
            StringBuilder s = new StringBuilder(); //token value
            StringBuilder space = new StringBuilder();
            StringBuilder str = new StringBuilder();  //actual string body of a "string"
            ScanState state = ScanState.Start;

            while (state != ScanState.Exit)
            {
                switch (state)
                {
                    case ScanState.Start:
                        while (true)
                        {
                            if (Read() == '\n') { space.Append(c); state = ScanState.NewLine; break; }
                            if (cInt < 0) { t.kind = tk.EOL; t.EOF = true; state = ScanState.Exit; break; }
                            if (!char.IsWhiteSpace(c))
                            {
                                // "_" before a token means the statement continues on the next
                                // line; "'" starts a comment.
                                if (c == '_') { space.Append(c); state = ScanState.Continue; }
                                else if (c == '\'') { space.Append(c); state = ScanState.Rem; }
                                else state = ScanState.Token;
                                break;
                            }
                            space.Append(c);
                        }
                        break;

                    case ScanState.NewLine:
                        //skip blank lines and comment lines, otherwise the statement ends here
                        while (true)
                        {
                            // Works on the peeked character and reads it only when it is consumed.
                            // When the next line has content, its first character is left for the
                            // next call's Start state.
                            if (p == '\n' || char.IsWhiteSpace(p)) { Read(); space.Append(c); }
                            else if (pInt < 0) { Read(); t.kind = tk.EOL; t.EOF = true; state = ScanState.Exit; break; }
                            else if (p == '\'') { Read(); space.Append(c); state = ScanState.Rem; break; }
                            else { t.kind = tk.EOL; state = ScanState.Exit; break; } //end statement
                        }
                        break;

                    case ScanState.Rem:
                        while (Read() != '\n' && cInt >= 0) space.Append(c);
                        if (c == '\n')
                            space.Append(c);
                        state = ScanState.NewLine;
                        break;

                    case ScanState.Continue:
                        //check if the rest of the line is empty
                        while (true)
                        {
                            if (Read() == '\n') { space.Append(c); state = ScanState.ContinueNext; break; }
                            if (c == '\'') { space.Append(c); state = ScanState.ContinueRem; break; }
                            // Only whitespace or a comment may follow a continue mark; otherwise
                            // the rest is swallowed as a comment after the error.
                            if (cInt < 0) { error("Expects a continuation line after the continue mark", t); state = ScanState.Rem; break; }
                            if (!char.IsWhiteSpace(c)) { error("Only comments are allowed after a continue mark", t); state = ScanState.Rem; break; }
                        }
                        break;

                    case ScanState.ContinueRem:
                        //check the comments
                        state = ScanState.ContinueNext;
                        while (Read() != '\n')
                        {
                            space.Append(c);
                            if (cInt < 0) { error("Expects a continuation line after the continue mark", t); state = ScanState.Rem; break; }
                        }
                        if (state == ScanState.ContinueNext)
                            space.Append(c);
                        break;

                    case ScanState.ContinueNext:
                        // Leading whitespace and blank lines of a continuation are skipped. A
                        // comment line or another "_" line keeps the continuation going, and the
                        // first other character starts the token.
                        while (true)
                        {
                            if (Read() == '\'') { space.Append(c); state = ScanState.ContinueRem; break; }
                            if (c == '_') { space.Append(c); state = ScanState.Continue; break; }
                            if (cInt < 0) { error("Expects a continuation line after the continue mark", t); state = ScanState.Rem; break; }
                            if (!char.IsWhiteSpace(c)) { state = ScanState.Token; break; }
                        }
                        break;

                    case ScanState.Token:
                        state = ScanState.Exit;
                        t.line = line;
                        t.col = col;

                        // An identifier is a letter followed by letters, digits or underscores,
                        // such as "Order_Date2".
                        if (char.IsLetter(c))
                        {
                            t.kind = tk.Ident;
                            s.Append(c);
                            while (char.IsLetterOrDigit(p) || p == '_') { Read();  s.Append(c); }
                        }
                        else if (char.IsDigit(c))
                        {
                            t.kind = tk.Long;
                            s.Append(c);
                            while (char.IsDigit(p) || p == '.' || p == 'E' || p == 'e') {
                                Read(); s.Append(c);
                                if (c == 'E' || c== 'e'){
                                    t.kind = tk.Double ; 
                                    if (p == '-' || p == '+') { Read(); s.Append(c); }
                                }
                                if (c == '.') t.kind = tk.Double;
                            }

                            t.val = s.ToString();
                            try
                            {
                                // A Long becomes an Int32. Text that is too large, such as
                                // "3000000000", or malformed, such as "1.2.3", fails to convert.
                                // It is then logged, and the rest of the line is swallowed as a
                                // comment. "." is the decimal point whatever the current culture.
                                t.obj = (t.kind == tk.Double) ? (object)Convert.ToDouble(t.val, System.Globalization.CultureInfo.InvariantCulture) : (object)Convert.ToInt32(t.val);
                            }
                            catch { space.Append(t.val); error("Wrong number", t); state = ScanState.Rem; }
                        }
                        else if (c == '#')
                        {
                            // A date runs from "#" to the next "#" on the same line.
                            t.kind = tk.Time;
                            s.Append(c);
                            while (p != '#')
                            {
                                if (p == '\n' || pInt < 0) { t.val = s.ToString(); error("DateTime cannot continue across line break", t); state = ScanState.Rem; break; }
                                Read(); s.Append(c);
                            }
                            if (state == ScanState.Exit)
                            {
                                Read(); s.Append(c);
                                t.val = s.ToString();
                                try
                                {
                                    // The enclosing '#' characters are removed before conversion.
                                    // For example "#24-12-2012 10:55#" is converted from
                                    // "24-12-2012 10:55", day first whatever the current culture.
                                    t.obj = Convert.ToDateTime(t.val.Substring(1, t.val.Length - 2), new System.Globalization.DateTimeFormatInfo { ShortDatePattern = "dd-MM-yyyy" });
                                }
                                catch { space.Append(t.val); error("Wrong DateTime format", t); state = ScanState.Rem; }
                            }
                        }
                        else if (c == '"')
                        {
                            // A string runs to the closing quote on the same line, and a doubled
                            // quote stands for one quote. For "say ""hi""" the value in obj is say
                            // "hi", while val keeps the raw text with its quotes.
                            t.kind = tk.String;
                            s.Append(c);
                            while (true)
                            {
                                if (p == '\n' || pInt < 0) { t.val = s.ToString(); error("Text cannot continue across line break", t); state = ScanState.Rem; break; }
                                Read(); s.Append(c);
                                if (c == '"')
                                {
                                    if (p != '"') break;
                                    Read(); s.Append(c);
                                }
                                str.Append(c);
                            }
                            if (state == ScanState.Exit)
                                t.obj = str.ToString();
                        }
                        else
                        {
                            // Single-character operator, or one of the pairs "--", "-<", "-=",
                            // "=<", ">-", ">=", "<=" and "<>".
                            t.kind = tk.Operator;
                            s.Append(c);
                            if ((c == '-' && (p == '-' || p == '<' || p == '=')) || (c == '=' && p == '<') || (c == '>' && (p == '-' || p == '=')) || (c == '<' && (p == '=' || p == '>')))
                            { Read(); s.Append(c); }
                        }
                        break;
                }
            }

            t.val = s.ToString();
            t.space = space.ToString();
            // Identifiers that are not keywords get KeyType.None from TryGetValue.
            if (t.kind == tk.Ident)
                Keywords.TryGetValue(s.ToString(), out t.keyType);
            return t;
        }

        /// <summary>
        /// Consumes la. Before moving on, the token being left and la's leading space are appended
        /// to bOut, so bOut rebuilds the source text. Reaching startOut restarts bOut with only
        /// that token's space. A new token is scanned only when the chain has no next yet, so saved
        /// chains are replayed and tokens found by Peek are reused. The peek cursor follows la.
        /// </summary>
        public void Get()
        {
            if (token != null)
            {
                if(la==startOut)
                {
                    bOut = new StringBuilder();
                    bOut.Append(la.space);
                }
                else
                {
                    bOut.Append(token.val);
                    bOut.Append(la.space);
                }
            }
            token = la;
            if (tokens.next == null) { pt = la = tokens = tokens.next = NextToken(); }
            else { pt = la = tokens = tokens.next; }
        }

        /// <summary>
        /// Starts a fresh bOut right away when t is already the current token; otherwise Get
        /// restarts it on reaching t.
        /// </summary>
        public void StartOut(Token t)
        {
            startOut = t;
            if (t == token) bOut = new StringBuilder();
        }

        /// <summary>
        /// Consumes a token of kind n, or logs "Expects ..." at la and throws LoggedException. The
        /// callers' catch blocks then skip to the end of the line.
        /// </summary>
        public void Expect(tk n)
        {
            if (la.kind == n) Get();
            else
            {
                string s;
                switch (n)
                {
                    case tk.EOL: s = "end-of-line"; break;
                    case tk.Ident: s = "identifier"; break;
                    case tk.Long: s = "number"; break;
                    case tk.Double: s = "number"; break;
                    case tk.Operator: s = "operator"; break;
                    case tk.String: s = "text string"; break;
                    default: s = "time"; break;
                }
                    
                
                error("Expects " + s, la);
                throw new LoggedException();
            }
        }
        public void Expect(tk n, string s)
        {
            // The value is compared with la.val upper-cased, so s must be written in upper case,
            // as in "BY"; operator values such as ":" are unaffected.
            if (la.kind == n && s == la.val.ToUpper()) Get();
            else
            {
                error("Expects " + s, la);
                throw new LoggedException();
            }
        }

        /// <summary>
        /// Looks further ahead without consuming: each call moves pt one token on, scanning and
        /// linking a new token when the chain ends, so a later Get reuses it.
        /// </summary>
        public Token Peek()
        {
            if (pt.next == null)
            {
                pt = pt.next = NextToken();
            }
            else
            {
                pt = pt.next;
            }
            return pt;
        }
        /// <summary>
        /// pt returns to la, so the next Peek gives the token right after la.
        /// </summary>
        public void ResetPeek() { pt = tokens; }
    }
}
