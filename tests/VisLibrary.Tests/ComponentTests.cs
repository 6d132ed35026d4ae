/*
 * Opens the sample project's Components form through the engine and checks the controls and shapes
 * it builds per record, then builds shapes, canvases, time scales and panel grids directly to test
 * their geometry, repainting, mouse dispatch and cell layout. The form is opened once and kept in
 * a static field, so every test that reads it shares the same instances. Inst flattens a
 * template's bundles into instances, and Gui and Shapes cast each instance's control or shape.
 * Expected shape positions come from the fixed Days array through HPos on the form's own time
 * scale, so they follow that scale's borders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DataLayer.interaction;
using VisTool;
using VisTool.VisCompiler;
using Xunit;
using ShapeLabel = DataLayer.interaction.ShapeLabel;
using Triangle = DataLayer.interaction.Triangle;
using TreeNodeView = DataLayer.interaction.TreeNodeView;

namespace VisLibrary.Tests
{
    /// <summary>
    /// The components of 003 on the Components form of the sample project, and the rules they rest on.
    /// </summary>
    public class ComponentTests
    {
        /// <summary>
        /// Null until Form is first read, then the cached form.
        /// </summary>
        static FormTemplate form;
        static FormTemplate Form
        {
            get
            {
                // Later reads return the cached form without reopening it, even after other tests
                // have replaced Maps.Hotmap or cleared VisEngine.Forms.
                if (form != null) return form;
                // The map is restored and the form table emptied before opening, so the form is
                // opened against the sample map and not against what an earlier test left behind.
                Maps.Hotmap = SerializationHelper.RestoreVism(MapTests.ClinicMap, Encoding.Default);
                VisEngine.Forms.Clear();
                // The bundle number from OpenForm is not used here.
                int bundle;
                return form = VisEngine.OpenForm("Components", new object[0], out bundle);
            }
        }

        /// <summary>
        /// Instances come in bundle order, then instance order; the assertions compare against that
        /// order.
        /// </summary>
        static ControlInstance[] Inst(string template)
        {
            return Form.Templates[template].bundles.SelectMany(b => b.Instances).ToArray();
        }

        static T[] Gui<T>(string template)
        {
            // Casting through object lets T be any type; an instance whose control is not a T
            // throws InvalidCastException.
            return Inst(template).Select(i => (T)(object)i.guiInstance).ToArray();
        }

        static T[] Shapes<T>(string template) where T : Shape
        {
            // An instance whose shape is not a T throws InvalidCastException.
            return Inst(template).Select(i => (T)i.Shape).ToArray();
        }

        /// <summary>
        /// The expected data in record order: Patients by patient, Reasons and Days by visit.
        /// </summary>
        static readonly string[] Patients = { "Anna Berg", "Carl Dahl", "Eva Frost" };
        static readonly string[] Reasons = { "Check-up", "Flu", "Back pain", "Allergy", "Follow-up" };
        static readonly DateTime[] Days = { new DateTime(2012, 1, 2, 9, 0, 0), new DateTime(2012, 2, 14, 10, 30, 0),
            new DateTime(2012, 3, 5, 8, 15, 0), new DateTime(2012, 3, 20, 13, 0, 0), new DateTime(2012, 4, 2, 11, 0, 0) };
        /// <summary>
        /// Bar height is the day of the month times 4, for example 2 January gives 8 and 20 March
        /// gives 80.
        /// </summary>
        static readonly int[] BarHeights = Days.Select(d => d.Day * 4).ToArray();

        /// <summary>
        /// Reads the position from the first instance of the form's ts template, so expected x
        /// values follow that scale's borders.
        /// </summary>
        static int HPos(DateTime day)
        {
            return ((TimeScaleInstance)Inst("ts")[0]).HPos(day);
        }

        /// <summary>
        /// Each case pairs a template with its expected texts joined by '|', which the test splits
        /// and compares in instance order.
        /// </summary>
        [Theory]
        [InlineData("txtName", "Anna Berg|Carl Dahl|Eva Frost")]                           // text box, from its Value
        [InlineData("lblBorn", "born 1970|born 1985|born 1992")]                           // label
        [InlineData("cboDoctor", "Dr. Hansen|Dr. Lund|Dr. Hansen|Dr. Lund|Dr. Hansen")]    // combo box, through Visit.Doctor
        [InlineData("btnOwner", "Anna Berg|Anna Berg|Carl Dahl|Eva Frost|Eva Frost")]      // button, through Visit.Owner
        public void ControlShowsItsBoundText(string template, string texts)
        {
            // Every control is read through Control.Text, so each control type is compared the
            // same way.
            Assert.Equal(texts.Split('|'), Gui<Control>(template).Select(c => c.Text));
        }

        [Fact]
        public void CheckBoxIsCheckedByItsValue()
        {
            Assert.Equal(new[] { true, false, false }, Gui<System.Windows.Forms.CheckBox>("chkBorn").Select(c => c.Checked));
        }

        [Fact]
        public void TrackBarShowsItsValue()
        {
            Assert.Equal(new[] { 3, 7, 11 }, Gui<System.Windows.Forms.TrackBar>("trkMonth").Select(t => t.Value));
        }

        [Fact]
        public void PanelHoldsTheControlsPlacedOnIt()
        {
            Control panel = Inst("pnl")[0].guiInstance;
            // The Where keeps only labels whose parent is the panel, so matching all five reasons
            // also shows that every label stands on it.
            Assert.Equal(Reasons, Gui<Label>("lblReason").Where(l => l.Parent == panel).Select(l => l.Text));
            // The tops step by 26 from 5.
            Assert.Equal(new[] { 5, 31, 57, 83, 109 }, Gui<Label>("lblReason").Select(l => l.Top));
        }

        [Fact]
        public void BoxesStandOnTheCanvasAtTheTimeScalePositionOfTheirDay()
        {
            ShapeCanvas canvas = (ShapeCanvas)Inst("cnv")[0].guiInstance;
            VisBox[] boxes = Shapes<VisBox>("bxDay");
            Assert.All(boxes, b => Assert.Same(canvas, b.Canvas));
            Assert.Equal(BarHeights, boxes.Select(b => b.Rec.Height));
            // Each box's left edge is 8 pixels left of its day's position on the scale.
            Assert.Equal(Days.Select(d => HPos(d) - 8), boxes.Select(b => b.Rec.X));
            // Y is 150 minus the height, so every box ends at 150; for 2 January the height is 8
            // and Y is 142.
            Assert.Equal(BarHeights.Select(h => 150 - h), boxes.Select(b => b.Rec.Y));
        }

        [Fact]
        public void TrianglesSitOnTopOfTheBoxes()
        {
            Triangle[] triangles = Shapes<Triangle>("triDay");
            // Points[1] is the apex; for 2 January it is at 150 - 8 - 14 = 128, which is 14 above
            // the box top at 142.
            Assert.Equal(Days.Select(d => new Point(HPos(d), 150 - d.Day * 4 - 14)), triangles.Select(t => t.Points[1]));
        }

        [Fact]
        public void SplineRunsThroughOnePointPerVisit()
        {
            CurveLine[] lines = Shapes<CurveLine>("splDay");
            // Each spline point is 30 above its box top; for 2 January that is 120 - 8 = 112.
            Point[] expected = Days.Select(d => new Point(HPos(d), 120 - d.Day * 4)).ToArray();
            Assert.Equal(expected, lines.Select(l => l.Point));
            // Each line's Point is its own visit's point, while the line at index 3 holds the
            // points of all five visits.
            Assert.Equal(expected, lines[3].Points);
        }

        [Fact]
        public void GlyphsMarkTheSplinePoints()
        {
            CurvePoint[] glyphs = Shapes<CurvePoint>("glyDay");
            // Each glyph is an 8 by 8 square centred on its spline point: for 2 January, from 108
            // to 116 around 112.
            Assert.Equal(Days.Select(d => new Rectangle(HPos(d) - 4, 116 - d.Day * 4, 8, 8)), glyphs.Select(g => Rectangle.Round(g.Path.GetBounds())));
        }

        [Fact]
        public void LinesJoinTheirPoints()
        {
            uVisLine[] lines = Shapes<uVisLine>("lnDay");
            // Each line is a vertical segment of zero width from y 150 to 175 at its day's x.
            Assert.Equal(Days.Select(d => new RectangleF(HPos(d), 150, 0, 25)), lines.Select(l => l.Path.GetBounds()));
        }

        [Fact]
        public void ShapeLabelsShowTheReasons()
        {
            ShapeLabel[] labels = Shapes<ShapeLabel>("slReason");
            Assert.Equal(Reasons, labels.Select(l => l.Text));
            // Each label is 76 wide centred on its day, with its top at 176, just below the line's
            // end at 175.
            Assert.Equal(Days.Select(d => new Rectangle(HPos(d) - 38, 176, 76, 18)), labels.Select(l => Rectangle.Round(l.Path.GetBounds())));
        }

        [Fact]
        public void TimeScaleHasTheIntervalOfItsBorders()
        {
            HorizontalTimeScale scale = (HorizontalTimeScale)Inst("ts")[0].guiInstance;
            Interval interval = scale.Canvas.Intervals.Single();
            Assert.Equal(new DateTime(2012, 1, 1), interval.LeftBorder.BorderVal);
            Assert.Equal(new DateTime(2012, 5, 1), interval.RightBorder.BorderVal);
            // These pixel borders are the ones TimeScaleMapsTimesLinearlyBetweenItsBorders sets
            // directly.
            Assert.Equal(new[] { 40, 890 }, new[] { interval.LeftBorder.BorderPx, interval.RightBorder.BorderPx });
        }

        [Fact]
        public void PanelGridHoldsARowPerPatient()
        {
            VisTool.PanelGrid grid = (VisTool.PanelGrid)Inst("grd")[0];
            // The row index from Select picks the grid cell; a label not in the first-column cell
            // of its row turns into null and fails the comparison.
            Assert.Equal(Patients, Gui<Label>("lblCell").Select((l, row) => l.Parent == grid.Cell(0, row).guiInstance ? l.Text : null));
            VisBox[] bars = Shapes<VisBox>("bxMonth");
            // Each row's bar stands on the second-column cell of that row.
            Assert.Equal(new[] { 0, 1, 2 }.Select(row => grid.Cell(1, row).guiInstance), bars.Select(b => (Control)b.Canvas));
            // The widths step by 60 from 45.
            Assert.Equal(new[] { 45, 105, 165 }, bars.Select(b => b.Rec.Width));
        }

        [Fact]
        public void TreeNodesHoldThePatientsAndTheirVisits()
        {
            TreeNodeView root = (TreeNodeView)Inst("tvRoot")[0].guiInstance;
            Assert.Equal("Patients", root.NodeText);
            Assert.Equal(Patients, root.Nodes.Select(n => n.NodeText));
            // The third patient has two visits.
            Assert.Equal(new[] { "Allergy", "Follow-up" }, root.Nodes[2].Nodes.Select(n => n.NodeText));
            // a node paints its grandparent's trunk in its parent's line colour before the parent has painted
            TreeNodeView visit = root.Nodes[2].Nodes[0];
            using (Bitmap bitmap = new Bitmap(visit.Width, visit.Height))
            {
                visit.DrawToBitmap(bitmap, new Rectangle(0, 0, visit.Width, visit.Height));
                // The pixel at the bottom-left of the visit node must be gray.
                Assert.Equal(Color.Gray.ToArgb(), bitmap.GetPixel(0, visit.Height - 1).ToArgb());
            }
        }

        /// <summary>
        /// Exposes the protected mouse handlers so tests can feed mouse events without real input.
        /// </summary>
        class Surface : ShapeCanvas
        {
            public void Mouse(bool click, int x, int y)
            {
                // Left button, one click, no wheel delta.
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                if (click) OnMouseClick(e); else OnMouseMove(e);
            }
        }

        /// <summary>
        /// Paints the shape onto a new 50 by 70 bitmap, which the caller owns.
        /// </summary>
        static Bitmap Paint(Shape shape)
        {
            Bitmap bitmap = new Bitmap(50, 70);
            using (Graphics g = Graphics.FromImage(bitmap))
                shape.Paint(new PaintEventArgs(g, new Rectangle(0, 0, 50, 70)));
            return bitmap;
        }

        [Fact]
        public void ShapesRebuildFromTheBaseGeometryAndHitTestTheirArea()
        {
            // From left 10, top 20, width 30 and height 40, the points are bottom-left (10,60),
            // apex (25,20) and bottom-right (40,60).
            Triangle triangle = new Triangle { Left = 10, Top = 20, Width = 30, Height = 40 };
            Assert.Equal(new[] { new Point(10, 60), new Point(25, 20), new Point(40, 60) }, triangle.Points);
            Paint(triangle);
            Assert.True(triangle.IsVisible(25, 50));
            // At y 25 the left edge runs through x 10 + 15 × 35/40 ≈ 23.1, so x 12 is outside.
            Assert.False(triangle.IsVisible(12, 25));
            VisBox box = new VisBox { Left = 10, Top = 20, Width = 30, Height = 40 };
            // The top-left corner counts as inside; x 40, which is Left + Width, does not.
            Assert.True(box.IsVisible(10, 20));
            Assert.False(box.IsVisible(40, 30));
            ShapeLabel label = new ShapeLabel { Left = 5, Top = 6, Width = 50, Height = 20 };
            Assert.Equal(new RectangleF(5, 6, 50, 20), label.Path.GetBounds());
            box.Location = new Point(50, 60);
            // Setting Top after Location changes only Y and keeps X at 50.
            box.Top = 20;
            Assert.Equal(new Point(50, 20), box.Location);
        }

        [Fact]
        public void ColourAndSizeChangesRepaintTheCanvas()
        {
            using (Form window = new Form())
            {
                Surface surface = new Surface();
                window.Controls.Add(surface);
                // Showing the window creates the surface's handle; WinForms raises Invalidated
                // only for a control whose handle exists.
                window.Show();
                VisBox box = new VisBox { Width = 10, Height = 10, Canvas = surface };
                int repaints = 0;
                // The counter is attached after the box is put on the canvas, so placing the box
                // is not counted.
                surface.Invalidated += (s, e) => repaints++;
                box.BackColor = Color.Red;
                box.BackColor = Color.Blue;
                box.Height = 20;
                box.Width = 20;
                // Each of the four changes raises exactly one invalidation.
                Assert.Equal(4, repaints);
                // Point (15,15) lies inside the box only after it has grown to 20 by 20, and it
                // shows the last colour set.
                Assert.Equal(Color.Blue.ToArgb(), Paint(box).GetPixel(15, 15).ToArgb());
            }
        }

        [Fact]
        public void CanvasClicksTheTopShapeAndTellsTheShapeTheMouseLeft()
        {
            Surface surface = new Surface();
            // The two boxes overlap from 10 to 20 on both axes.
            VisBox under = new VisBox { Width = 20, Height = 20 }, over = new VisBox { Left = 10, Top = 10, Width = 20, Height = 20 };
            List<string> log = new List<string>();
            foreach (VisBox box in new[] { under, over })
            {
                string name = box == under ? "under" : "over";
                box.Canvas = surface;
                box.MouseClick += (s, e) => log.Add(name + " click");
                box.MouseLeave += (s, e) => log.Add(name + " leave");
            }
            surface.Mouse(false, 15, 15);
            surface.Mouse(true, 15, 15);
            surface.Mouse(false, 5, 5);
            surface.Mouse(false, 50, 50);
            // The move and click at (15,15) reach only over; the move to (5,5) leaves over; the
            // move to (50,50) leaves under.
            Assert.Equal(new[] { "over click", "over leave", "under leave" }, log);
            // a shape taken off its canvas and put back is clicked again
            under.Canvas = null;
            under.Canvas = surface;
            surface.Mouse(true, 5, 5);
            // Under is clicked again after it is taken off its canvas and put back.
            Assert.Equal("under click", log.Last());
        }

        [Fact]
        public void TimeScaleMapsTimesLinearlyBetweenItsBorders()
        {
            HorizontalTimeScale scale = new HorizontalTimeScale();
            scale.BorderValues = new List<DateTime> { new DateTime(2012, 1, 1), new DateTime(2012, 5, 1) };
            scale.BorderPixels = new List<int> { 40, 890 };
            Assert.Equal(40, scale.HPos(new DateTime(2012, 1, 1)));
            Assert.Equal(890, scale.HPos(new DateTime(2012, 5, 1)));
            int march = scale.HPos(new DateTime(2012, 3, 1));
            // In 2012, 1 January to 1 March is 60 days and 1 January to 1 May is 121 days, so 40 +
            // round(60 × 850 / 121) = 40 + 421 = 461.
            Assert.Equal(40 + (int)Math.Round(60 * 850 / 121.0), march);
            // Converting the pixel back to a time and back again returns the same pixel.
            Assert.Equal(march, scale.HPos(scale.CalculateDateTime(march)));
            // A time past the right border maps to 0.
            Assert.Equal(0, scale.HPos(new DateTime(2012, 6, 1)));
            // with borders given as times alone, the pixels are filled in from the intervals
            HorizontalTimeScale times = new HorizontalTimeScale();
            times.BorderValues = new List<DateTime> { new DateTime(2012, 1, 1), new DateTime(2012, 5, 1) };
            times.HPos(new DateTime(2012, 3, 1));
            Assert.Equal(2, times.BorderPixels.Count);
            // a periodic scale of years puts each year one period length further
            HorizontalTimeScale years = new HorizontalTimeScale { Periodic = true, PeriodicPresentation = PeriodicPresentationType.Years,
                PeriodStartTime = new DateTime(2010, 1, 1), PeriodEndTime = new DateTime(2015, 1, 1), PeriodLength = 100, PeriodicSteps = 1 };
            // 2011 is one year after PeriodStartTime, so it is one PeriodLength of 100 from the
            // start.
            Assert.Equal(100, years.HPos(new DateTime(2011, 1, 1)));
        }

        [Fact]
        public void PanelGridFindsTheCellByColumnAndRow()
        {
            DataLayer.interaction.PanelGrid grid = new DataLayer.interaction.PanelGrid();
            grid.ColumnsWidth = new List<int> { 100, 50 };
            grid.RowsHeight = new List<int> { 30, 40, 5 };
            // x 104 is 4 past the 100-pixel first column and y 34 is 4 past the 30-pixel first
            // row.
            Assert.Equal(new Rectangle(104, 34, 43, 36), grid.Cell(1, 1).guiInstance.Bounds);
            // Row 2 starts after 30 + 40 = 70, so y is 74 and the 5-pixel row leaves a height of
            // 3.
            Assert.Equal(new Rectangle(4, 74, 96, 3), grid.Cell(0, 2).guiInstance.Bounds);
            // Only columns 0 and 1 exist, so column 2 throws.
            Assert.Throws<IndexOutOfRangeException>(() => grid.Cell(2, 0));
            // a row added after the first paint keeps the cells and what stands in them
            VisTool.Canvas cell = grid.Cell(0, 0);
            using (Bitmap bitmap = new Bitmap(200, 100))
                grid.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 100));
            grid.RowsHeight = new List<int> { 30, 40, 5, 20 };
            Assert.Same(cell, grid.Cell(0, 0));
            Assert.False(cell.guiInstance.IsDisposed);
        }
    }
}
