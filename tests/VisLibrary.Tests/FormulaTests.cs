using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VisLibrary;
using VisTool;
using VisTool.VisCompiler;
using Xunit;

namespace VisLibrary.Tests
{
    /// <summary>
    /// Formulas compiled by the engine's parser and evaluated by the engine on a copy of the sample project,
    /// one test per rule; each test also holds a formula the engine rejects with a reported error.
    /// </summary>
    public class FormulaTests
    {
        static string dir;

        // Copies examples/Clinic to a new folder, adds the given files (name, text, ...) and opens the form.
        static FormTemplate Open(string form, params string[] files)
        {
            dir = Path.Combine(Path.GetTempPath(), "Formulas" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(MapTests.ClinicMap)))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            for (int i = 0; i < files.Length; i += 2)
                File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            Maps.Hotmap = SerializationHelper.RestoreVism(Path.Combine(dir, "Clinic.vism"), Encoding.Default);
            VisEngine.Forms.Clear();
            int bundle;
            return VisEngine.OpenForm(form, new object[0], out bundle);
        }

        static FormTemplate OpenLabel(string form, string formulas)
        {
            return Open(form, form + ".vis", "Text: \"x\"\n----------\nLabel: a\n" + formulas);
        }

        static ControlInstance[] Instances(FormTemplate frm, string tpl)
        {
            return frm.Templates[tpl].bundles.SelectMany(b => b.Instances).ToArray();
        }

        static string[] Texts(FormTemplate frm, string tpl)
        {
            return Instances(frm, tpl).Select(i => i.guiInstance.Text).ToArray();
        }

        static object[] Values(FormTemplate frm, string tpl, params string[] props)
        {
            return props.Select(p => Instances(frm, tpl)[0].propertyValues[frm.Templates[tpl].Properties[p].IntancePropIndex].Value).ToArray();
        }

        static void AssertError(string form, string tpl, string prop, string message)
        {
            Assert.Contains(ErrorLogging.Errors, e => e.formName == form && e.templateName == tpl && e.propertyName == prop && e.ErrorMessage.StartsWith(message));
        }

        [Fact]
        public void Operators()
        {
            FormTemplate frm = OpenLabel("Ops", "V1: Not False\nV2: False Or True\nV3: True Xor True\nV4: 7.5 \\ 2\nV5: \"Abc\" Like \"a?[a-c]\"\nV6: +5\nV7: 1 +\nV8: 1 = 1.0\nV9: 1 <> 1.0\nV10: True = True\nV11: True <> True\n");
            Assert.Equal(new object[] { true, true, false, 4, true, 5, true, false, true, false }, Values(frm, "a", "V1", "V2", "V3", "V4", "V5", "V6", "V8", "V9", "V10", "V11"));
            AssertError("Ops", "a", "V7", "Operand expected");
            // integers that the host hands in as other numeric types compare as numbers
            File.WriteAllText(Path.Combine(dir, "Host.vis"), "Text: \"x\"\n----------\nLabel: a\nV1: Param[0] = 5\nV2: Param[1] <> 5\n");
            int bundle;
            Assert.Equal(new object[] { true, false }, Values(VisEngine.OpenForm("Host", new object[] { 5m, (short)5 }, out bundle), "a", "V1", "V2"));
        }

        [Fact]
        public void StatementsAndEvents()
        {
            FormTemplate frm = Open("Code", "Code.vis", "Text: \"x\"\n----------\nLabel: a\nClick: CS.OnClick()\n----------\nLabel: b\nClick: !CS.OnClick()\n"
                    + "----------\nButton: c\nClicks: Init 0\nClick: Me.Text = \"clicked\", Me.Clicks = Me.Clicks + 1, Parent.Text = \"form\"\nV1: Refresh()\n"
                    + "----------\nLabel: d\nMouseEnter: Me.Text = \"entered\"\n----------\nTrackBar: e\nMoves: Init 0\nScroll: Me.Moves = Me.Moves + 1\n",
                "Code.cs", "#warning a warning alone is no failure\nnamespace Code { public class Code { public static void OnClick(object sender, System.EventArgs e) { ((System.Windows.Forms.Control)sender).Text = \"by code\"; } } }",
                "Code.csproj", "<Project><ItemGroup><Reference Include=\"System\" /><Reference Include=\"System.Windows.Forms\" /><Reference Include=\"VisLibrary\" /></ItemGroup></Project>");
            MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string t in new[] { "a", "b", "c" })
                onClick.Invoke(Instances(frm, t)[0].guiInstance, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "by code", "by code", "clicked", "form" }, new[] { "a", "b", "c", "Code" }.SelectMany(t => Texts(frm, t)));
            Assert.Equal(new object[] { 1 }, Values(frm, "c", "Clicks"));
            typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Instances(frm, "d")[0].guiInstance, new object[] { EventArgs.Empty });
            typeof(System.Windows.Forms.TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Instances(frm, "e")[0].guiInstance, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "entered" }, Texts(frm, "d"));
            Assert.Equal(new object[] { 1 }, Values(frm, "e", "Moves"));
            Assert.True(VisEngine.CompileUserCode(dir + "\\Code.vis"));
            AssertError("Code", "c", "V1", "Cannot be used in expressions");
        }

        [Fact]
        public void InitLists()
        {
            FormTemplate frm = OpenLabel("Lists", "V1: 5, Init 6\nV2: Init 5, 6\nV3: Init\n");
            Assert.Equal(new object[] { new object[] { 5, 6 }, new object[] { 5, 6 } }, Values(frm, "a", "V1", "V2"));
            Assert.DoesNotContain(ErrorLogging.Errors, e => e.formName == "Lists" && e.propertyName != "V3");
            // A later evaluation skips the Init items and leaves their slots null.
            VisEngine.FormRefresh(frm, Parser.RuntimeState.ValueChange);
            Assert.Equal(new object[] { new object[] { 5, null }, new object[] { null, 6 } }, Values(frm, "a", "V1", "V2"));
            AssertError("Lists", "a", "V3", "Operand expected");
            Assert.True(Instances(frm, "a")[0].IsAssignable("V3"));
        }

        [Fact]
        public void Functions()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                FormTemplate frm = OpenLabel("Funcs", "V1: Rnd(1, 2)\nV2: Day(\"2012-01-05\")\nV3: 1.5 * 2\nV4: #24-12-2012 10:55#\nV5: Day(\"someday\")\nV6: System.Left(\"abc\", 4)\n");
                Assert.Equal(new object[] { 1, 5, 3.0, new DateTime(2012, 12, 24, 10, 55, 0), "abc" }, Values(frm, "a", "V1", "V2", "V3", "V4", "V6"));
                AssertError("Funcs", "a", "V5", "");  // Mono words this message by culture
                // a date and a number put into a query are written as Jet reads them, whatever the culture
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
                frm = Open("Query", "Query.vis", "Text: \"x\"\nD: #2012-03-04#\nN: 2.5\n----------\nLabel: a\nDataSource: Visit Where Day < Parent.D Order By Day\nText: Reason\n"
                    + "----------\nLabel: b\nDataSource: Visit Where VisitId < Parent.N Order By Day\nText: Reason\n");
                Assert.Equal(new[] { "Check-up", "Flu", "Check-up", "Flu" }, Texts(frm, "a").Concat(Texts(frm, "b")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NamesAndPaths()
        {
            FormTemplate frm = Open("Names", "Names.vis", "Text: Name\n----------\nLabel: pat\nDataSource: Map.Patient Order By Name\n"
                + "Text: Templates.vis.Text & \"/\" & Name\nV1: Visits\nV2: DataSource\n----------\nLabel: vis\nDataSource: Visit Order By Day\nText: Visit.Doctor.Name & \"/\" & Owner.Name\n"
                + "----------\nLabel: own\nDataSource: Visit Order By Day\nText: Owner.Name\nV3: Owner.Gp.Name\n----------\nLabel: gp\nDataSource: Visit Order By Day\nText: Owner.Gp.Name\n----------\nLabel: gp2\nDataSource: Visit Order By Day\nText: Owner.Patient.Gp.Name\n----------\nLabel: rsn\nParent: pat\nDataSource: Parent.Visits\n----------\nLabel: yr\nParent: rsn\nText: Year(Born)\n"
                + "----------\nLabel: doc\nDataSource: Doctor Order By Id\nText: Name\n----------\nLabel: cj\nDataSource: Patient Order By Id\nText: Me-=doc.Text\n",
                "Clinic.vism", File.ReadAllText(MapTests.ClinicMap) + "----------\ntable: Patient\nGp: one, JOIN Doctor ON Patient.Id = Doctor.Id\nDoctor: one, JOIN Doctor ON Patient.Id = Doctor.Id\n");
            Assert.Equal(new[] { "Names" }, Texts(frm, "Names"));
            Assert.Equal(new[] { "Dr. Hansen/Anna Berg/Anna Berg", "Dr. Hansen/Anna Berg/Carl Dahl", "Dr. Hansen/Anna Berg/Eva Frost" }, Texts(frm, "pat"));
            // two many-to-one relations in one formula, each joined once
            Assert.Equal(new[] { "Dr. Hansen/Anna Berg", "Dr. Lund/Anna Berg", "Dr. Hansen/Carl Dahl", "Dr. Lund/Eva Frost", "Dr. Hansen/Eva Frost" }, Texts(frm, "vis"));
            // a chain of two many-to-one links: the visit's patient, then that patient's doctor
            Assert.Equal(new object[] { "Dr. Hansen" }, Values(frm, "own", "V3"));
            // the same chain as the formula's first path, plain and with the table as prefix
            foreach (string t in new[] { "gp", "gp2" })
                Assert.Equal(new[] { "Dr. Hansen", "Dr. Hansen", "Dr. Lund", "", "" }, Texts(frm, t));
            // a field of the grandparent's record, two levels up
            Assert.Equal(new[] { "1970", "1970", "1985", "1992", "1992" }, Texts(frm, "yr"));
            // a control join finds the doctor's label of the same id, and none for the third patient
            Assert.Equal(new[] { "Dr. Hansen", "Dr. Lund", "" }, Texts(frm, "cj"));
            Assert.DoesNotContain(ErrorLogging.Errors, e => e.templateName == "cj" && e.ErrorMessage.StartsWith("Index"));
            AssertError("Names", "pat", "V1", "Cannot join with the left side");
            AssertError("Names", "pat", "V2", "Unknown identifier");
        }

        [Fact]
        public void Queries()
        {
            FormTemplate frm = OpenLabel("Sums", "DataSource: Patient Order By Name\nWidth: Sum(Id)\nText: Name\n----------\nLabel: v\nParent: a\nDataSource: Parent.Visits\nText: Reason\n"
                + "----------\nLabel: h\nDataSource: Patient.Visits Group By Patient.Name Having Count(VisitId) > 1 Order By Patient.Name\nText: Name\n");
            Assert.Equal(new[] { "Anna Berg", "Carl Dahl", "Eva Frost" }, Texts(frm, "a"));
            Assert.Equal(new[] { "Check-up", "Flu", "Back pain", "Allergy", "Follow-up" }, Texts(frm, "v"));
            // Having with an aggregate reaches the SQL as written: the patients with more than one visit
            Assert.Equal(new[] { "Anna Berg", "Eva Frost" }, Texts(frm, "h"));
            // v's query nests the query of a, without a's Order By.
            Assert.DoesNotContain("ORDER BY", frm.Templates["v"].SQLstring.ToUpperInvariant());
            AssertError("Sums", "a", "Width", "The data source needs a Group By");
        }

        [Fact]
        public void ErrorReporting()
        {
            Open("Errs", "Errs.vis", "Text: \"x\"\n----------\nFoo: odd\nText: \"y\"\n----------\nLabel: b\nText: Forms.Second.Width & Nope\n----------\nLabel: c\nDataSource: Patient Order By Id\nTop: 10 \\ (Id - 2)\n----------\nLabel: d\nText: Rnd(2, 1)\n",
                "Second.vis", "Text: \"x\"\n----------\nLabel: a\nTop: (10 +\n");
            AssertError("Errs", "odd", null, "Control type doesn't exist");
            Assert.DoesNotContain(ErrorLogging.Errors, e => e.formName == "Errs" && e.ErrorMessage.StartsWith("Object reference"));
            // b's formula loads and compiles Second before it reaches Nope, and its error still carries b's names.
            AssertError("Errs", "b", "Text", "Unknown identifier");
            // A run-time error names the row of the instance that failed: Id 2 is the second patient.
            Assert.Equal(1, ErrorLogging.GetError("Errs", "c", "Top").Index);
            // An error inside a system function is reported with its own message.
            AssertError("Errs", "d", "Text", Assert.ThrowsAny<Exception>(() => SystemMethods.Rnd(2, 1)).Message);
            // Second is compiled after Errs was read, and its error carries its own name.
            FormTemplate second = Parser.OpenVisFile(Path.Combine(dir, "Second.vis"));
            Parser.OpenVisFile(Path.Combine(dir, "Errs.vis"));
            VisEngine.CreateParentTree(second);
            VisEngine.CompileTemplates(second);
            AssertError("Second", "a", "Top", "Operand expected");
        }
    }
}
