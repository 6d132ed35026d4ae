/*
 * Drives the engine calls behind the studio's designer and property grid commands against a live
 * form. Each test opens a fresh copy of a small form over the Clinic sample database and edits
 * templates, properties or formulas through VisEngine. It then forces a tree-change refresh and
 * checks the resulting formulas, the rebuilt GUI controls and the error list. Open resets the
 * static state the engine keeps (the map, the open forms and the errors of "Design"), so every
 * test starts from the same form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VisLibrary;
using VisTool;
using VisTool.VisCompiler;
using Xunit;

namespace VisLibrary.Tests
{
    /// <summary>The studio's designer and property grid commands (Studio/src/uVisStudio/UndoManager.cs), each ending
    /// with a TreeChange refresh (UndoManager.Refresh), its formula popup and its save, through the engine calls they make.</summary>
    public class StudioTests
    {
        /// <summary>
        /// Records are separated by dashed lines: the form, panel pnl, label lbl on pnl, then
        /// lblVisit under lbl. In lbl, Top is a plain number, Left is a formula (5 * 6 = 30) and
        /// "note" is an extra property holding 3. lblVisit is bound to Visit and its Top grows by
        /// 20 per row, so row 2 sits at 40 + 2 * 20 = 80.
        /// </summary>
        const string Design = "' the form's comment\nText: \"Design\"\nWidth: 400\n----------\n"
            + "Panel: pnl\nTop: 10\nLeft: 10\nWidth: 200\nHeight: 100\n----------\n"
            + "' a label in the panel\nLabel: lbl\nCanvas: pnl\nText: \"a\"\nTop: 5\nLeft: 5 * 6\nWidth: 50\nnote: 3\n----------\n"
            + "Label: lblVisit\nParent: lbl\nDataSource: Visit\nText: Reason\nTop: 40 + Index * 20\nLeft: 10\nClick: Refresh()\n";

        /// <summary>
        /// Builds a fresh form per test: it copies the database and map next to a newly written
        /// Design.vis, loads the map, clears earlier forms and errors, and opens Design with no
        /// arguments, ignoring the bundle number.
        /// </summary>
        static FormTemplate Open()
        {
            // One shared folder is used by every test; CreateDirectory returns the existing
            // folder, and the copies overwrite the previous test's files.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "StudioTests")).FullName;
            foreach (string file in new[] { "Clinic.mdb", "Clinic.vism" })
                File.Copy(Path.Combine(Path.GetDirectoryName(MapTests.ClinicMap), file), Path.Combine(dir, file), true);
            File.WriteAllText(Path.Combine(dir, "Design.vis"), Design);
            Maps.Hotmap = SerializationHelper.RestoreVism(Path.Combine(dir, "Clinic.vism"), Encoding.Default);
            // Clearing before opening keeps a form left over from another test out of
            // VisEngine.Forms.
            VisEngine.Forms.Clear();
            ErrorLogging.ClearAllErrors("Design");
            int bundle;
            return VisEngine.OpenForm("Design", new object[0], out bundle);
        }

        /// <summary>
        /// Takes row 0 of bundle 0, so it throws if the template produced no instances.
        /// </summary>
        static ControlInstance First(FormTemplate frm, string template) { return frm.Templates[template].bundles[0].Instances[0]; }
        /// <summary>
        /// TreeChange is the refresh level the studio uses after an edit; it rebuilds instances, so
        /// ControlInstance objects taken before it go stale.
        /// </summary>
        static void Refresh(FormTemplate frm) { VisEngine.FormRefresh(frm, Parser.RuntimeState.TreeChange); }

        [Fact]
        public void DrawnTemplateIsPlacedInItsContainer()        // TemplateDrawnCommand.Execute
        {
            FormTemplate frm = Open();
            // Cleared here so the final assertion proves that adding the template set IsDirty.
            frm.IsDirty = false;
            Template btn = VisEngine.CreateTemplate("Button1", Reflector.GetType("ThirdParty", "VisTool.Button"), frm);
            foreach (string[] f in new[] { new[] { "Top", "30" }, new[] { "Left", "40" }, new[] { "Width", "60" }, new[] { "Canvas", "pnl" } })
                VisEngine.SetTemplateFormula(btn, f[0], f[1]);
            // A second template under a name already taken is refused with null.
            Assert.Null(VisEngine.CreateTemplate("Button1", btn.typeControlInstance, frm));
            Refresh(frm);
            System.Windows.Forms.Control gui = First(frm, "Button1").guiInstance;
            // Rectangle takes x, y, width, height, so Left 40, Top 30, Width 60, and whatever
            // height the button chose.
            Assert.True(gui.Parent == First(frm, "pnl").guiInstance && gui.Bounds == new System.Drawing.Rectangle(40, 30, 60, gui.Height));
            // The Name formula is filled in from the name given to CreateTemplate.
            Assert.True(btn.Properties["Name"].Formula == "Button1" && frm.IsDirty);
        }

        [Fact]
        public void SelectionFindsItsInstanceAgainAfterTheRefresh()   // SelectionBox.OnShowForm, PropertyBoxTemplate.cmp
        {
            FormTemplate frm = Open();
            // Row 2 of the first bundle; this relies on the sample data having at least three
            // visits.
            ControlInstance old = frm.Templates["lblVisit"].bundles[0].Instances[2];
            // The address stores the position rather than the object, so it can be resolved again
            // after a refresh replaces the instances.
            var address = new VisEngine.ControlAddress(old);
            string text = old.guiInstance.Text;
            Refresh(frm);
            ControlInstance again = address.GetControl();
            // The refresh detaches the old instance's control, while the address finds the new
            // instance at the same bundle and row with the same text.
            Assert.True(old.guiInstance == null && again.guiInstance != null);
            Assert.Equal(new object[] { 0, 2, text }, new object[] { frm.Templates["lblVisit"].bundles.IndexOf(again.Bundle), again.Index, again.guiInstance.Text });
            VisEngine.DeleteTemplate(frm.Templates["lblVisit"]);
            Refresh(frm);
            // Once the template is gone, resolving the address yields null instead of throwing.
            Assert.Null(address.GetControl());
        }

        [Fact]
        public void MoveAndResizeWriteTheNewPlaceIntoTheFormulas()   // TemplatesMovedCommand, TemplatesResizedCommand, MoveOneStep
        {
            FormTemplate frm = Open();
            Template lbl = frm.Templates["lbl"];
            VisEngine.SetTemplateFormula(lbl, "Top", 15, 5);                  // a number becomes the new number
            VisEngine.SetTemplateFormula(lbl, "Left", 32, 30);                // another formula gets the difference
            VisEngine.SetTemplateFormula(lbl, "Width", 45, 50);
            VisEngine.SetTemplateFormula(lbl, "Height", 20, 23);              // no formula: the number
            // Left was 30 and becomes 32, so the difference of 2 is appended to the existing
            // formula rather than replacing it.
            Assert.Equal(new[] { "15", "5 * 6 + 2", "45", "20" }, new[] { "Top", "Left", "Width", "Height" }.Select(p => lbl.Properties[p].Formula));
            Refresh(frm);
            // Rectangle(Left 32, Top 15, Width 45, Height 20) from the formulas written above.
            Assert.Equal(new System.Drawing.Rectangle(32, 15, 45, 20), First(frm, "lbl").guiInstance.Bounds);
        }

        [Fact]
        public void CopyKeepsFormulasAndParentUnderAFreeName()          // TemplatesCopiedCommand (Ctrl-drag)
        {
            FormTemplate frm = Open();
            // The copy takes the first free name after lblVisit and keeps the same parent and
            // formulas.
            Template copy = VisEngine.CopyTemplate(frm.Templates["lblVisit"], frm);
            VisEngine.SetTemplateFormula(copy, "Left", 110, 10);
            Assert.Equal(new[] { "lbl", "lblVisit1", "Visit", "Reason", "40 + Index * 20", "110", "Refresh()" },
                new[] { copy.ParentName }.Concat(new[] { "Name", "DataSource", "Text", "Top", "Left", "Click" }.Select(p => copy.Properties[p].Formula)));
            Refresh(frm);
            // Bound to the same DataSource, the copy gets as many rows as the original.
            Assert.Equal(frm.Templates["lblVisit"].bundles.Sum(b => b.Instances.Count), copy.bundles.Sum(b => b.Instances.Count));
            Assert.Equal(110, First(frm, "lblVisit1").guiInstance.Left);
        }

        [Fact]
        public void DeleteRemovesTheTemplateWithItsChildrenAndUndoPutsItBack()   // DeleteTemplateCommand
        {
            FormTemplate frm = Open();
            Template lbl = frm.Templates["lbl"];
            Assert.True(VisEngine.DeleteTemplate(lbl));
            // Deleting lbl also removes its child lblVisit, and a second delete of the same
            // template returns false.
            Assert.False(frm.Templates.ContainsKey("lbl") || frm.Templates.ContainsKey("lblVisit") || VisEngine.DeleteTemplate(lbl));
            Refresh(frm);
            // Passing the deleted template object back reinserts that same instance, as undo does.
            Assert.Same(lbl, VisEngine.CreateTemplate(lbl, frm));
            Refresh(frm);
            // The restored label again shows its original "a".
            Assert.Equal("a", First(frm, "lbl").guiInstance.Text);
        }

        [Fact]
        public void ChangedFormulaIsShownAndAWrongOneGoesToTheErrorList()   // ChangePropertyCommand
        {
            FormTemplate frm = Open();
            Template lbl = frm.Templates["lbl"];
            // & concatenates, so "b" & 2 shows as "b2".
            VisEngine.SetTemplateFormula(lbl, "Text", "\"b\" & 2");
            Refresh(frm);
            Assert.Equal("b2", First(frm, "lbl").guiInstance.Text);
            // An unbalanced formula is only reported after the refresh, keyed by form, template
            // and property.
            VisEngine.SetTemplateFormula(lbl, "Text", "(\"b\" &");
            Refresh(frm);
            Assert.Contains(ErrorLogging.Errors, e => e.formName == "Design" && e.templateName == "lbl" && e.propertyName == "Text");
            // a mended formula, the DataSource too, leaves the error list
            Template visits = frm.Templates["lblVisit"];
            // A DataSource naming no known table is logged under DataSource.
            VisEngine.SetTemplateFormula(visits, "DataSource", "Nobody");
            Refresh(frm);
            Assert.Contains(ErrorLogging.Errors, e => e.formName == "Design" && e.templateName == "lblVisit" && e.propertyName == "DataSource");
            VisEngine.SetTemplateFormula(lbl, "Text", "\"c\"");
            VisEngine.SetTemplateFormula(visits, "DataSource", "Visit");
            Refresh(frm);
            Assert.DoesNotContain(ErrorLogging.Errors, e => e.formName == "Design" && (e.templateName == "lbl" || e.templateName == "lblVisit"));
        }

        [Fact]
        public void RenamedPropertyKeepsItsFormula()                     // ChangePropertyNameCommand
        {
            FormTemplate frm = Open();
            Template lbl = frm.Templates["lbl"];
            // Renaming onto a property name the template already has fails.
            Assert.False(VisEngine.RenameTemplateProperty(lbl, lbl.Properties["note"], "Text"));
            Assert.True(VisEngine.RenameTemplateProperty(lbl, lbl.Properties["note"], "BackColor") && !lbl.Properties.ContainsKey("note"));
            // Renamed to a property the control has, it becomes GUI kind; at 141 a name it lacks
            // becomes Designer kind.
            Assert.True(lbl.Properties["BackColor"].Formula == "3" && lbl.Properties["BackColor"].PropertyType == ProprtyKind.GUI);
            Assert.True(VisEngine.RenameTemplateProperty(lbl, lbl.Properties["BackColor"], "Speed"));
            Assert.Equal(ProprtyKind.Designer, lbl.Properties["Speed"].PropertyType);
            // a renamed template is found under its new name only
            VisEngine.RenameTemplate(lbl, "lblNote");
            Assert.True(frm.Templates["lblNote"] == lbl && !frm.Templates.ContainsKey("lbl"));
        }

        [Fact]
        public void ChangedTypeKeepsTheFormulas()                        // ChangeTemplateTypeCommand
        {
            FormTemplate frm = Open();
            Template lbl = frm.Templates["lbl"];
            Assert.True(VisEngine.ChangeTemplateType(lbl, "Button"));
            // The form itself cannot change type, and an unknown type name is refused.
            Assert.False(VisEngine.ChangeTemplateType(frm, "Button") || VisEngine.ChangeTemplateType(lbl, "NoSuchType"));
            Assert.Equal(new[] { "Button", "5 * 6" }, new[] { lbl.Info.Name, lbl.Properties["Left"].Formula });
            Refresh(frm);
            // After the refresh the control is rebuilt as a WinForms Button that keeps the label's
            // text formula.
            Assert.Equal("a", Assert.IsType<System.Windows.Forms.Button>(First(frm, "lbl").guiInstance).Text);
        }

        [Fact]
        public void AddedAndRemovedPropertiesTakeEffectOnTheOpenForm()   // AddPropertyCommand, RemovePropertyCommand
        {
            FormTemplate frm = Open();
            VisEngine.SetTemplateFormula(frm, "BackColor", "\"Red\"");
            // An empty formula under an unknown name is stored in DesignProperties.
            VisEngine.SetTemplateFormula(frm.Templates["lbl"], "des", "");
            Assert.True(VisEngine.DeleteTemplateProperty(frm, frm.Properties["Width"]));
            Refresh(frm);
            // The string "Red" is converted to Color.Red, and removing Width leaves no error for
            // the form.
            Assert.True(!ErrorLogging.Errors.Any(e => e.formName == "Design") && frm.bundles[0].Instances[0].guiInstance.BackColor == System.Drawing.Color.Red);
            Assert.True(frm.Templates["lbl"].DesignProperties["des"].Formula == "" && !frm.Properties.ContainsKey("Width"));
        }

        [Fact]
        public void PopupOffersTheNamesThatCanComeNext()                 // PropertyGridLine.BuildSuggestions
        {
            Template t = Open().Templates["lblVisit"];
            // Sets Text to the typed text and parses it to fill Parser.pi; incomplete text such as
            // "Owner." throws LoggedException, which is ignored because suggestions still come
            // from what was parsed so far.
            Func<string, ICollection<string>> names = text =>
            {
                TemplateProperty p = VisEngine.SetTemplateFormula(t, "Text", text);
                try { new Parser(t, new StringReader(text), p).Formula(p); } catch (LoggedException) { }
                return VisIntelliSense.GetSuggestions(Parser.pi, t, p, text).Keys;
            };
            // For empty text, the lowercase keys mix row fields, related records, template names,
            // properties and functions.
            Assert.True(new[] { "reason", "owner", "lbl", "text", "refresh" }.All(names("").Contains));
            Assert.Equal(new[] { "born", "id", "name", "visits" }, names("Owner.").OrderBy(k => k));   // the fields and relations of Patient
            Assert.Equal(new[] { "id", "name" }, names("Doctor.").OrderBy(k => k));                     // Doctor has no relations
        }
    }
}
