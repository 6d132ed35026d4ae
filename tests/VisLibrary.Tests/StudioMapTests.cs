/*
 * Drives the engine the way the studio does: opening a project in design mode, limiting query
 * rows, moving simulated time on at each refresh, and requerying after the database changes.
 * OpenProject turns design mode on, closes the open forms and then reads the map, so it must run
 * before the helpers that read forms from VisEngine.Forms. Every test closes all forms and turns
 * design mode and its own switches off in a finally block, so the engine's static state does not
 * carry over to later tests. CopyOfClinic gives a writable copy for tests that change data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using VisTool;
using VisTool.VisCompiler;
using Xunit;

namespace VisLibrary.Tests
{
    /// <summary>The engine side of the studio's jobs: what the window, the explorer and OpenFileCommand call.</summary>
    public class StudioMapTests
    {
        /// <summary>As OpenFileCommand opens a map: close the open forms, read the map, open its start form in design mode.</summary>
        static FormTemplate OpenProject(string map)
        {
            VisEngine.isDesignMode = true;
            // The previous project's forms are closed before the new map replaces Maps.Hotmap.
            VisEngine.CloseAllForms();
            Maps.Hotmap = SerializationHelper.RestoreVism(map, Encoding.Default);
            int bundle;
            return VisEngine.OpenForm(Maps.Hotmap.StartUpForm, new object[0], out bundle);
        }

        static string[] Names()
        {
            // Needs the Patients form to be open in VisEngine.Forms; the names come back in
            // instance order.
            return VisEngine.Forms["Patients"].Templates["lblName"].bundles.SelectMany(b => b.Instances).Select(i => i.guiInstance.Text).ToArray();
        }

        /// <summary>A copy of the sample project, so that its data can change.</summary>
        static string CopyOfClinic()
        {
            // A fixed folder; overwriting on every call replaces any data an earlier run changed.
            string dir = Path.Combine(Path.GetTempPath(), "StudioClinic");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(MapTests.ClinicMap)))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            return Path.Combine(dir, "Clinic.vism");
        }

        [Fact]
        public void OpeningAProjectShowsItsStartFormToTheDesignerAndClosesTheFormsOfTheOneBefore()
        {
            // The designer's ShowForm handler (FormInteraction) makes each form it is given visible.
            List<Form> shown = new List<Form>();
            // Stands in for the designer: it records each form it is given and makes it visible.
            EventHandler<DesignModeEventArgs> designer = (s, e) => { shown.Add(e.form); e.form.Visible = true; };
            VisEngine.ShowForm += designer;
            try
            {
                OpenProject(MapTests.ClinicMap);
                int bundle;
                VisEngine.OpenForm("Visits", new object[] { 3, "Eva Frost" }, out bundle);
                // Each shown form's Tag is its FormInstance, which leads back to the template's
                // name.
                Assert.Equal(new[] { "Patients", "Visits" }, shown.Select(f => ((FormInstance)f.Tag).Bundle.template.Name).ToArray());

                FormTemplate start = OpenProject(CopyOfClinic());
                // Opening the second project disposed both forms of the first one.
                Assert.True(shown.Take(2).All(f => f.IsDisposed));
                Assert.Equal(new[] { "Patients" }, VisEngine.Forms.Keys.ToArray());
                Assert.Same(start, VisEngine.Forms["Patients"]);
                // The third form shown is the new project's start form.
                Assert.Equal(3, shown.Count);
                VisEngine.CloseAllForms();
                Assert.Empty(VisEngine.Forms);
                Assert.True(shown[2].IsDisposed);
            }
            finally { VisEngine.ShowForm -= designer; VisEngine.isDesignMode = false; }
        }

        [Fact]
        public void LimitRowsLimitsTheQueriesOfTheFormsUntilItIsSwitchedOff()
        {
            VisEngine.LimitedRows = true;
            // With a limit of 2 rows, only the first two patients are loaded.
            VisEngine.MaxRows = 2;
            try
            {
                OpenProject(MapTests.ClinicMap);
                Assert.Equal(new[] { "Anna Berg", "Carl Dahl" }, Names());
                VisEngine.LimitedRows = false;
                SystemMethods.Refresh();
                // After the limit is switched off, a refresh loads all three patients.
                Assert.Equal(new[] { "Anna Berg", "Carl Dahl", "Eva Frost" }, Names());
            }
            finally { VisEngine.LimitedRows = false; VisEngine.CloseAllForms(); VisEngine.isDesignMode = false; }
        }

        [Fact]
        public void SimulatedTimeSetInTheToolbarMovesOnByTheDayIncrementAtEachRefresh()
        {
            try
            {
                OpenProject(MapTests.ClinicMap);
                // Opening the Clinic project turns simulated time on.
                Assert.True(VisEngine.simulatedTime);
                // As the toolbar does it: simulated time off, a date typed, simulated time on again.
                VisEngine.simulatedTime = false;
                // With simulated time off, Now follows the real clock.
                Assert.NotEqual(2012, SystemMethods.Now().Year);
                VisEngine.simulatedDateTime = new DateTime(2013, 5, 6, 8, 0, 0);
                VisEngine.simulatedTime = true;
                Assert.Equal(new DateTime(2013, 5, 6, 8, 0, 0), SystemMethods.Now());
                VisEngine.simulatedTimeIncrement = 1.5;
                SystemMethods.Refresh();
                // Without simulatedUpdate, a refresh leaves the simulated time where it was.
                Assert.Equal(new DateTime(2013, 5, 6, 8, 0, 0), SystemMethods.Now());
                VisEngine.simulatedUpdate = true;
                SystemMethods.Refresh();
                SystemMethods.Refresh();
                // Each refresh with simulatedUpdate adds 1.5 days, so two refreshes move 6 May
                // 08:00 by 3 days to 9 May 08:00.
                Assert.Equal(new DateTime(2013, 5, 9, 8, 0, 0), SystemMethods.Now());
                // Date gives the simulated day with its time cut off.
                Assert.Equal(new DateTime(2013, 5, 9), SystemMethods.Date());
            }
            finally
            {
                VisEngine.simulatedUpdate = false;
                VisEngine.simulatedTimeIncrement = 0;
                VisEngine.CloseAllForms();
                VisEngine.isDesignMode = false;
            }
        }

        [Fact]
        public void RequeryReloadsDataChangedInTheDatabaseWhereRefreshDoesNot()
        {
            string map = CopyOfClinic();
            try
            {
                OpenProject(map);
                // The SQLite provider is found by name among the loaded assemblies; if it is not
                // loaded, First throws InvalidOperationException.
                Type sqlite = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Mono.Data.Sqlite.SqliteConnection")).First(t => t != null);
                using (IDbConnection db = (IDbConnection)Activator.CreateInstance(sqlite, "Data Source=" + Path.Combine(Path.GetDirectoryName(map), "Clinic.mdb")))
                {
                    db.Open();
                    IDbCommand command = db.CreateCommand();
                    command.CommandText = "UPDATE Patient SET Name = @name WHERE Id = 2";
                    IDbDataParameter name = command.CreateParameter();
                    name.ParameterName = "@name"; name.Value = "Carl Moe";
                    command.Parameters.Add(name);
                    // The parameterised update must change exactly the one patient with Id 2.
                    Assert.Equal(1, command.ExecuteNonQuery());
                }
                SystemMethods.Refresh();
                // A plain refresh still shows the old name.
                Assert.Equal(new[] { "Anna Berg", "Carl Dahl", "Eva Frost" }, Names());
                VisEngine.MasterRefresh(Parser.RuntimeState.Requery);
                // A requery reads the database again and shows the new name.
                Assert.Equal(new[] { "Anna Berg", "Carl Moe", "Eva Frost" }, Names());
            }
            finally { VisEngine.CloseAllForms(); VisEngine.isDesignMode = false; }
        }
    }
}
