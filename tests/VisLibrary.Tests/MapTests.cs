/*
 * Reads the sample Clinic map and opens its start form against its database, checking tables,
 * relations, per-record instances and the button that opens the second form. The last test shows
 * that bad map text and an unknown table are logged in ErrorLogging.Errors and not thrown. The
 * assembly attribute turns off parallel test runs for the whole assembly, because the tests share
 * static engine state such as Maps.Hotmap, VisEngine.Forms and ErrorLogging.Errors. The other test
 * classes copy and read the sample project through ClinicMap.
 */
using System.IO;
using System.Linq;
using System.Text;
using VisLibrary;
using VisTool;
using VisTool.VisCompiler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisLibrary.Tests
{
    public class MapTests
    {
        /// <summary>
        /// The Clinic folder has to sit next to the test binaries.
        /// </summary>
        public static string ClinicMap = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Clinic", "Clinic.vism");

        [Fact]
        public void OpeningTheMapReadsTablesColumnsKeysAndRelations()
        {
            DataMap map = SerializationHelper.RestoreVism(ClinicMap, Encoding.Default);
            Assert.Equal("Patients", map.StartUpForm);
            // The keys are sorted before they are compared, so the assertion does not depend on
            // the dictionary's order.
            Assert.Equal(new[] { "Doctor", "Patient", "Visit" }, map.Tables.Keys.OrderBy(k => k).ToArray());
            Table visit = map.Tables["Visit"];
            Assert.Equal(new[] { "VisitId", "PatientId", "DoctorId", "Day", "Reason" }, visit.getColumns());
            Assert.Equal(new[] { "VisitId" }, visit.Keys.Keys.ToArray());
            Assert.Equal(CardinalityType.ONE, visit.getRelationship("Owner").Cardinality);
            Assert.Equal("Patient", visit.getRelationship("Owner").ToTableName);
            Assert.Equal(CardinalityType.MANY, map.Tables["Patient"].getRelationship("Visits").Cardinality);
            Maps.Hotmap = map;
            // With this map as Maps.Hotmap, SystemMethods.Now gives this fixed time instead of the
            // clock.
            Assert.Equal(new System.DateTime(2012, 3, 1, 9, 0, 0), SystemMethods.Now());
        }

        static FormTemplate OpenStartForm()
        {
            // The map is restored and the forms cleared on every call, so each test starts with a
            // freshly opened start form.
            Maps.Hotmap = SerializationHelper.RestoreVism(ClinicMap, Encoding.Default);
            VisEngine.Forms.Clear();
            int bundle;
            return VisEngine.OpenForm(Maps.Hotmap.StartUpForm, new object[0], out bundle);
        }

        static string[] Texts(FormTemplate frm, string template)
        {
            return frm.Templates[template].bundles.SelectMany(b => b.Instances).Select(i => i.guiInstance.Text).ToArray();
        }

        [Fact]
        public void StartFormHasOneInstancePerRecordWithComputedValues()
        {
            FormTemplate frm = OpenStartForm();
            Assert.Equal(new[] { "Anna Berg", "Carl Dahl", "Eva Frost" }, Texts(frm, "lblName"));
            Assert.Equal(new[] { "Check-up, Dr. Hansen", "Flu, Dr. Lund", "Back pain, Dr. Hansen", "Allergy, Dr. Lund", "Follow-up, Dr. Hansen" }, Texts(frm, "lblVisit"));
            // One button per patient, with tops stepping by 40 from 10.
            Assert.Equal(new[] { 10, 50, 90 }, frm.Templates["btnVisits"].bundles.SelectMany(b => b.Instances).Select(i => i.guiInstance.Top).ToArray());
        }

        [Fact]
        public void ButtonHandlerOpensTheSecondFormWithTheMatchingRecords()
        {
            FormTemplate frm = OpenStartForm();
            // The last instance belongs to the third patient.
            ControlInstance eva = frm.Templates["btnVisits"].bundles.SelectMany(b => b.Instances).Last();
            // OnClick is protected, so it is invoked by reflection to run the button's handler the
            // way a click would.
            typeof(System.Windows.Forms.Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(eva.guiInstance, new object[] { System.EventArgs.Empty });
            FormTemplate visits = VisEngine.Forms["Visits"];
            Assert.Equal(new[] { "Allergy", "Follow-up" }, Texts(visits, "lblReason"));
            // The form's own first instance carries the window title built from the clicked
            // record.
            Assert.Equal("Visits of Eva Frost", visits.bundles[0].Instances[0].guiInstance.Text);
        }

        [Fact]
        public void MapSyntaxErrorAndUnknownTableAreReportedNotThrown()
        {
            // The same folder is reused on every run; the database copy overwrites any earlier
            // one.
            string dir = Path.Combine(Path.GetTempPath(), "BadMap");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Path.GetDirectoryName(ClinicMap), "Clinic.mdb"), Path.Combine(dir, "Clinic.mdb"), true);
            string map = Path.Combine(dir, "Bad.vism");
            // The table line has no colon, unlike the table lines of the Clinic map that
            // FormulaTests extends.
            File.WriteAllText(map, "StartUpForm: Main\ndatabase: Data Source=Clinic.mdb\n----------\ntable Patient\nVisits: many, JOIN Visit ON Patient.Id = Visit.PatientId\n");
            Assert.NotNull(SerializationHelper.RestoreVism(map, Encoding.Default));
            // The error is logged under the map's file name.
            Assert.Contains(ErrorLogging.Errors, e => e.formName == "Bad.vism" && e.ErrorMessage.Contains("expected"));

            // The good map is set again before compiling, so the unknown table Nobody is looked up
            // in a real map.
            Maps.Hotmap = SerializationHelper.RestoreVism(ClinicMap, Encoding.Default);
            File.WriteAllText(Path.Combine(dir, "Nowhere.vis"), "Text: \"x\"\n----------\nLabel: lbl\nDataSource: Nobody\nText: \"y\"\n");
            // Parsing, building the parent tree and compiling are called in this order, so the
            // DataSource error is logged at compile time.
            FormTemplate frm = Parser.OpenVisFile(Path.Combine(dir, "Nowhere.vis"));
            VisEngine.CreateParentTree(frm);
            VisEngine.CompileTemplates(frm);
            Assert.Contains(ErrorLogging.Errors, e => e.formName == "Nowhere" && e.templateName == "lbl" && e.propertyName == "DataSource");
        }
    }
}
