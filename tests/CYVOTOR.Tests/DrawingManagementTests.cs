/*
 * Exercises the drawing-management commands end to end against live drawings built through
 * Harness: annotation scale reset, wblock clean of a saved file, conversion of a Civil legend
 * table into a plain table, drawing settings, the find-and-replace form, handle swapping, xref
 * reference rows and rebuild-state toggling. Small helpers read an object by id, list the unerased
 * entities of model space and edit one object in its own committed transaction. Commands that
 * prompt get their answers beforehand through Harness.Answer, and their messages are checked in
 * Harness.Output. The find-and-replace tests reach the form through a timer that fires once it is
 * showing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using DaldaVel.XrefRenamer;
using TordeLor;
using TordeLor.FindReplaceObjects;
using Xunit;
using ColumnStyle = Autodesk.Civil.DatabaseServices.Styles.ColumnStyle;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using TableStyle = Autodesk.Civil.DatabaseServices.Styles.TableStyle;

namespace CYVOTOR.Tests
{
    /// <summary>The drawing management jobs: annotation scales, wblock clean, legend table conversion, drawing
    /// settings, find and replace, id swap, xref references, rebuild states.</summary>
    public class DrawingManagementTests
    {
        /// <summary>
        /// The cast throws InvalidCastException when the id holds another type, so a test fails
        /// loudly instead of getting null.
        /// </summary>
        private static T Get<T>(ObjectId id) where T : DBObject => (T)id.GetObject(OpenMode.ForRead);

        /// <summary>
        /// Erased entities are filtered out, so Assert.Single counts only live objects in model
        /// space.
        /// </summary>
        private static T[] ModelSpace<T>(Database db) where T : Entity =>
            Get<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db)).Cast<ObjectId>()
                .Select(id => id.GetObject(OpenMode.ForRead)).OfType<T>().Where(e => !e.IsErased).ToArray();

        /// <summary>
        /// The edit commits before returning, so the command under test sees it; if change throws,
        /// the transaction is disposed uncommitted and the edit is rolled back.
        /// </summary>
        private static void Edit<T>(ObjectId id, Action<T> change) where T : DBObject
        {
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                change((T)tr.GetObject(id, OpenMode.ForWrite));
                tr.Commit();
            }
        }

        // ---- annotation scales ----

        private static ObjectContextCollection Scales(Database db) => db.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES");

        /// <summary>A drawing with the given Civil and insertion units, an unused scale 1:33 and the current scale 1:7.</summary>
        private static Database ScaleDrawing(DrawingUnitType civilUnits, UnitsValue insertionUnits)
        {
            Database db = Harness.NewDrawing().Database;
            // Insertion units and Civil drawing units are set independently so the tests can tell
            // which one each reset command reads.
            db.Insunits = insertionUnits;
            CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits = civilUnits;
            // Nothing references 1:33, so a purge may remove it.
            Scales(db).AddContext(new AnnotationScale { Name = "1:33", PaperUnits = 1, DrawingUnits = 33 });
            Scales(db).AddContext(new AnnotationScale { Name = "1:7", PaperUnits = 1, DrawingUnits = 7 });
            // Making 1:7 the current scale puts it in use, so it cannot be purged.
            db.Cannoscale = (AnnotationScale)Scales(db).GetContext("1:7");
            return db;
        }

        [Fact]
        public void ResetScales_PurgesUnusedScales_KeepsTheCurrentOne_AndAddsTheMetricList()
        {
            Database db = ScaleDrawing(DrawingUnitType.Meters, UnitsValue.Meters);

            // ResetScales works on the active document, which Harness.NewDrawing has just made
            // this drawing.
            new DrawingManagementTools().ResetScales();

            var names = Scales(db).Select(s => s.Name).ToList();
            Assert.DoesNotContain("1:33", names);
            Assert.Contains("1:7", names);
            // The total of 13 pins the exact size of the list after the reset, the kept 1:7
            // included.
            Assert.Equal(13, names.Count);
            Assert.Equal(500, ((AnnotationScale)Scales(db).GetContext("1:500")).DrawingUnits);
            // EndsWith confirms this message is the last thing the command wrote.
            Assert.EndsWith("Scales have been reset to metric, Currently used scales can not be deleted", Harness.Output);
        }

        [Fact]
        public void ResetScales_ReadsTheCivilUnits_AndResetScalesACAD_TheInsertionUnits()
        {
            // Civil units Feet with insertion units Meters: ResetScales follows the Civil setting,
            // so the imperial list is added and the metric 1:500 is absent.
            Database civil = ScaleDrawing(DrawingUnitType.Feet, UnitsValue.Meters);
            new DrawingManagementTools().ResetScales();
            Assert.Contains("1\" = 40'", Scales(civil).Select(s => s.Name));
            Assert.DoesNotContain("1:500", Scales(civil).Select(s => s.Name));
            Assert.Contains("reset to imperial", Harness.Output);

            // Units reversed: ResetScalesACAD reads insertion units Feet and goes imperial
            // although the Civil setting says Meters.
            Database acad = ScaleDrawing(DrawingUnitType.Meters, UnitsValue.Feet);
            new DrawingManagementTools().ResetScalesACAD();
            Assert.Contains("1\" = 40'", Scales(acad).Select(s => s.Name));
            Assert.Contains("reset to imperial", Harness.Output);
        }

        // ---- wblock clean ----

        [Fact]
        public void WblockClean_RewritesTheFileFromModelSpace_KeepsABackup_AndForcesTheUnits()
        {
            // A unique temp folder keeps repeated or parallel runs apart; the finally block
            // removes it with everything written into it.
            string folder = Path.Combine(Path.GetTempPath(), "cyvotor-wblock-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "site.dwg");
            try
            {
                Database db = Harness.NewDrawing().Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                    // C-USED will hold the line, C-UNUSED stays empty so the clean should drop it,
                    // and C-ANNO holds only the title attribute.
                    foreach (string name in new[] { "C-USED", "C-UNUSED", "C-ANNO" })
                    {
                        var layer = new LayerTableRecord { Name = name };
                        layers.Add(layer);
                        tr.AddNewlyCreatedDBObject(layer, true);
                    }
                    ((LayerTableRecord)tr.GetObject(layers["0"], OpenMode.ForWrite)).Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                    var romans = new TextStyleTableRecord { Name = "ROMANS" };
                    ((TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite)).Add(romans);
                    tr.AddNewlyCreatedDBObject(romans, true);
                    var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                    var titleBlock = new BlockTableRecord { Name = "TB" };
                    blocks.Add(titleBlock);
                    tr.AddNewlyCreatedDBObject(titleBlock, true);
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    var sheet = new BlockReference(new Point3d(5, 5, 0), titleBlock.ObjectId);
                    ms.AppendEntity(sheet);
                    tr.AddNewlyCreatedDBObject(sheet, true);
                    // The attribute sits on C-ANNO with ROMANS so both can be checked after
                    // cloning.
                    sheet.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "TITLE", TextString = "Sheet 1", Position = new Point3d(6, 5, 0), Layer = "C-ANNO", TextStyleId = romans.ObjectId });
                    tr.Commit();
                }
                Harness.Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) { Layer = "C-USED" });
                // A relative xref beside the drawing, which itself xrefs a grid drawing beside it.
                ExportTests.SaveDrawing(folder, "grid.dwg", (d, tr, ms) => { });
                // survey.dwg attaches grid.dwg, so the host gets a nested xref through survey.
                ExportTests.SaveDrawing(folder, "survey.dwg", (d, tr, ms) => ExportTests.Xref(d, tr, ms, "grid.dwg", "Grid"));
                // The xref path is just a file name, resolved against the folder the host is saved
                // to.
                Harness.Add(db, new BlockReference(Point3d.Origin, db.AttachXref("survey.dwg", "Survey")));
                // WblockCleanDrawing works on a file on disk, so the drawing is saved first.
                db.SaveAs(file, DwgVersion.Current);

                // A fresh drawing's editor receives the messages; ForceImperial should leave the
                // rewritten file with Civil units in Feet.
                var result = C3Dfixers.WblockCleanDrawing(file, Harness.NewDrawing().Editor, C3Dfixers.Civil3DUnitOverride.ForceImperial);

                Assert.True(result.Success, result.ErrorMessage);
                Assert.True(File.Exists(result.BackupFilePath));
                // The backup goes into an SS subfolder beside the original file.
                Assert.Equal(Path.Combine(folder, "SS"), Path.GetDirectoryName(result.BackupFilePath));
                // A side database with no default contents and no document, so the file on disk is
                // read as written.
                using (var cleaned = new Database(false, true))
                {
                    cleaned.ReadDwgFile(file, FileOpenMode.OpenForReadAndAllShare, true, "");
                    Line line = Assert.Single(ModelSpace<Line>(cleaned));
                    Assert.Equal("C-USED", line.Layer);
                    Assert.False(Get<LayerTable>(cleaned.LayerTableId).Has("C-UNUSED"));
                    Assert.Equal(DrawingUnitType.Feet, CivilDocument.GetCivilDocument(cleaned).Settings.DrawingSettings.UnitZoneSettings.DrawingUnits);
                    // Resolving after reading shows that the relative path still finds survey.dwg
                    // beside the rewritten file.
                    cleaned.ResolveXrefs(true, false);
                    var survey = Get<BlockTableRecord>(Get<BlockTable>(cleaned.BlockTableId)["Survey"]);
                    Assert.Equal(("survey.dwg", XrefStatus.Resolved), (survey.PathName, survey.XrefStatus));
                    Assert.Contains(survey.ObjectId, ModelSpace<BlockReference>(cleaned).Select(r => r.BlockTableRecord));
                    // IsNested shows Grid still arrives through Survey and was not attached to the
                    // host directly.
                    Assert.True(cleaned.GetHostDwgXrefGraph(true).GetXrefNode("Grid").IsNested);
                    // The copied title block keeps its attribute on its own layer and text style, and layer 0 keeps the source's colour (Replace).
                    var title = Get<AttributeReference>(Assert.Single(ModelSpace<BlockReference>(cleaned).Single(r => r.Name == "TB").AttributeCollection.Cast<ObjectId>()));
                    Assert.Equal(("TITLE", "Sheet 1", new Point3d(6, 5, 0)), (title.Tag, title.TextString, title.Position));
                    Assert.Equal(("C-ANNO", "ROMANS"), (title.Layer, title.TextStyleName));
                    // Colour index 1 is the red set on layer 0 in the source.
                    Assert.Equal(1, Get<LayerTableRecord>(Get<LayerTable>(cleaned.LayerTableId)["0"]).Color.ColorIndex);
                }
                // The three cloned objects are the model-space contents: the line, the title block
                // reference and the survey xref reference.
                Assert.Contains("Cloned 3 object(s)", Harness.Output);

                // A missing file gives a failed result with a message rather than an exception.
                var missing = C3Dfixers.WblockCleanDrawing(Path.Combine(folder, "none.dwg"), Harness.NewDrawing().Editor);
                Assert.False(missing.Success);
                Assert.StartsWith("File not found", missing.ErrorMessage);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // ---- legend table ----

        [Fact]
        public void ConvertCivilTable_PlacesAPlainTableWithTheLegendsTitleHeadersAndRows_ToItsRight()
        {
            Database db = Harness.NewDrawing().Database;
            CivilDocument civil = CivilApplication.ActiveDocument;
            ObjectId surface = LibraryTests.AddTinSurface(db, "Ground");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ground = (TinSurface)tr.GetObject(surface, OpenMode.ForWrite);
                Color red = Color.FromColorIndex(ColorMethod.ByAci, 1);
                // Two elevation ranges, 10 to 15 and 15 to 20, give the legend two data rows.
                ground.Analysis.SetElevationData(new[] { new SurfaceAnalysisElevationData(10, 15, red), new SurfaceAnalysisElevationData(15, 20, red) });
                var style = (TableStyle)tr.GetObject(civil.Styles.TableStyles.SurfaceElevationTableStyles.Add("Elevations"), OpenMode.ForWrite);
                style.Title = "Elevations Table";
                foreach (string header in new[] { "No.", "Min", "Max", "Area", "Volume" }) style.ColumnStyles.Add(new ColumnStyle(header));
                tr.Commit();
            }
            // The legend is made by the Civil command itself, answered with the surface handle,
            // the style name, the Dynamic mode and the insertion point 0,0.
            Harness.Run("AECCADDSURFACELEGENDTABLE", surface.Handle.ToString(), "Elevations", "Dynamic", "0,0");
            LegendTable legend = Assert.Single(ModelSpace<LegendTable>(db));

            // The legend's handle answers ConvertCivilTable's pick prompt.
            Harness.Answer(legend.Handle.ToString());
            new DrawingManagementTools().ConvertCivilTable();

            Table table = Assert.Single(ModelSpace<Table>(db));
            // Four rows are the title, the headers and the two ranges; row 3 is the second range,
            // numbered 2, from 15 to 20.
            Assert.Equal(4, table.Rows.Count);
            Assert.Equal(5, table.Columns.Count);
            Assert.Equal("Elevations Table", table.Cells[0, 0].Value);
            Assert.Equal(new object[] { "No.", "Min", "Max", "Area", "Volume" }, Enumerable.Range(0, 5).Select(c => table.Cells[1, c].Value));
            Assert.Equal(new object[] { "2", "15", "20" }, Enumerable.Range(0, 3).Select(c => table.Cells[3, c].Value));
            // The new table is placed beyond the right edge of the legend's extents.
            Assert.True(table.Position.X > legend.Bounds.Value.MaxPoint.X);
            Assert.Contains("Table Data Copied to clipboard", Harness.Output);

            // A cancelled pick ends the command with a message and adds no second table.
            Harness.Answer("*cancel*");
            new DrawingManagementTools().ConvertCivilTable();
            Assert.EndsWith("Nothing Selected..", Harness.Output);
            Assert.Single(ModelSpace<Table>(db));
        }

        // ---- drawing settings ----

        [Fact]
        public void FixDrawingSettings_SetsTheGridScaleFactor()
        {
            Harness.NewDrawing();

            new DrawingManagementTools().FixDrawingSettings();

            // The comparison is exact, so the setting must hold this literal value.
            Assert.Equal(1.001, CivilApplication.ActiveDocument.Settings.DrawingSettings.TransformationSettings.GridScaleFactor);
        }

        // ---- find and replace ----

        /// <summary>Opens the find-and-replace form as its command does, and works it once it is on screen; returns the
        /// form's status line as it was when the work ended.</summary>
        private static string WithForm(Action<Form> work)
        {
            // The status is captured inside the tick, because the form is closed by the Done click
            // before the command returns.
            string status = null;
            // FindReplaceObjects returns only once the form closes, so this timer, running on the
            // same thread's message loop, drives the form while it is open.
            var timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                // Stopping first makes the tick run only once, even if the work pumps messages.
                timer.Stop();
                // Single throws unless exactly one find-and-replace form is open.
                Form form = System.Windows.Forms.Application.OpenForms.OfType<FindReplaceUserControl>().Single();
                work(form);
                status = Control<Label>(form, "label_result").Text;
                // Clicking Done closes the form and lets FindReplaceObjects return.
                Control<Button>(form, "button_done").PerformClick();
            };
            timer.Start();
            new DrawingManagementTools().FindReplaceObjects();
            return status;
        }

        /// <summary>
        /// Find searches nested containers too, and Single requires exactly one control with that
        /// name.
        /// </summary>
        private static T Control<T>(Form form, string name) where T : System.Windows.Forms.Control => (T)form.Controls.Find(name, true).Single();

        private static void ReplaceAll(Form form, string find, string replace)
        {
            Control<TextBox>(form, "textBox_find").Text = find;
            Control<TextBox>(form, "textBox_replace").Text = replace;
            Control<Button>(form, "button_replaceAll").PerformClick();
        }

        /// <summary>A point described MH-1, surfaces MH Ground and MH Top, alignments MH Road and Road.</summary>
        private static (ObjectId point, ObjectId ground, ObjectId top, ObjectId mhRoad, ObjectId road) NamesDrawing()
        {
            Database db = Harness.NewDrawing().Database;
            CivilDocument civil = CivilApplication.ActiveDocument;
            ObjectId point = civil.CogoPoints.Add(new Point3d(1, 1, 0), true);
            Edit<CogoPoint>(point, p => p.RawDescription = "MH-1");
            ObjectId style = civil.Styles.AlignmentStyles.Add("Standard");
            // Only the first alignment's name contains MH, so Road checks that other names are
            // left alone.
            return (point, LibraryTests.AddTinSurface(db, "MH Ground"), LibraryTests.AddTinSurface(db, "MH Top"),
                Alignment.Create(civil, "MH Road", ObjectId.Null, db.Clayer, style, ObjectId.Null),
                Alignment.Create(civil, "Road", ObjectId.Null, db.Clayer, style, ObjectId.Null));
        }

        [Fact]
        public void FindReplace_RenamesPointsSurfacesAndAlignmentsAcrossTheDrawing()
        {
            var d = NamesDrawing();

            string status = WithForm(form => ReplaceAll(form, "MH", "SMH"));

            // Four renamed: the point description, both surfaces and the MH Road alignment.
            Assert.Equal("Find Replace Complete...4 Objects Renamed", status);
            Assert.Equal("SMH-1", Get<CogoPoint>(d.point).RawDescription);
            Assert.Equal("SMH Ground", Get<Surface>(d.ground).Name);
            Assert.Equal("SMH Top", Get<Surface>(d.top).Name);
            Assert.Equal("SMH Road", Get<Alignment>(d.mhRoad).Name);
            Assert.Equal("Road", Get<Alignment>(d.road).Name);

            // Renumbered points are counted with the renamed objects.
            status = WithForm(form =>
            {
                Control<CheckBox>(form, "checkBox_pointRenumbering").Checked = true;
                Control<TextBox>(form, "textBox_startNumber").Text = "7";
                ReplaceAll(form, "SMH", "MH");
            });
            Assert.Equal("Find Replace Complete...4 Objects Renamed", status);
            // With renumbering on, the description takes the start number rather than a replaced
            // text.
            Assert.Equal("7", Get<CogoPoint>(d.point).RawDescription);
        }

        [Fact]
        public void FindReplace_ASecondRunOnTheSameForm_TakesOnlyTheTypesTickedNow()
        {
            var d = NamesDrawing();

            string status = WithForm(form =>
            {
                // The first run renames all four MH objects to X.
                ReplaceAll(form, "MH", "X");
                var types = Control<CheckedListBox>(form, "checkedListBox_objectTypes");
                types.SetItemChecked(types.Items.IndexOf("Surfaces"), false);
                ReplaceAll(form, "X", "Y");
            });

            // Six is the four from the first run plus the point and the alignment from the second,
            // so the count carries across runs on one form.
            Assert.Equal("Find Replace Complete...6 Objects Renamed", status);
            // The ground surface kept X because Surfaces was unticked before the second run.
            Assert.Equal("X Ground", Get<Surface>(d.ground).Name);
            Assert.Equal("Y Road", Get<Alignment>(d.mhRoad).Name);
            Assert.Equal("Y-1", Get<CogoPoint>(d.point).RawDescription);
        }

        [Fact]
        public void FindReplace_InAPickedSelection_RenamesOnlyThePickedObjects()
        {
            var d = NamesDrawing();
            // The two handles answer the pick prompt and the empty answer ends it.
            Harness.Answer(d.top.Handle + " " + d.mhRoad.Handle, "");
            string picked = null;

            string status = WithForm(form =>
            {
                Control<Button>(form, "button_pickobjects").PerformClick();
                picked = Control<Label>(form, "label_result").Text;
                ReplaceAll(form, "MH", "SMH");
            });

            Assert.Equal("2 Objects Selected", picked);
            Assert.Equal("Find Replace Complete...2 Objects Renamed", status);
            Assert.Equal("SMH Top", Get<Surface>(d.top).Name);
            Assert.Equal("SMH Road", Get<Alignment>(d.mhRoad).Name);
            Assert.Equal("MH Ground", Get<Surface>(d.ground).Name);
            Assert.Equal("MH-1", Get<CogoPoint>(d.point).RawDescription);
        }

        [Fact]
        public void FindReplace_APickedPipe_IsRenamedOnce_InADrawingWithTwoNetworks()
        {
            // A drawing with two pipe networks, described by the JSON file.
            Database db = Harness.OpenDrawing("assemblies-pipes.json").Database;
            Pipe p1 = ModelSpace<Pipe>(db).Single(p => p.Name == "P1");

            // The view model is called directly with only P1 in the set, so a pipe found through
            // both networks would show as a count above 1.
            int renamed = new FindReplaceViewModel().FindAndReplacePipe("1", "11", false, new ObjectIdCollection { p1.ObjectId }, "", "");

            Assert.Equal(1, renamed);
            // The 1 in P1 is replaced once by 11.
            Assert.Equal("P11", Get<Pipe>(p1.ObjectId).Name);
        }

        [Fact]
        public void FindReplace_EscAtThePick_FallsBackToTheWholeDrawing_AndABadStartNumberRenamesNothing()
        {
            var d = NamesDrawing();
            // The cancel answer stands for Esc at the pick prompt.
            Harness.Answer("*cancel*");
            string picked = null;
            int mode = -1;

            string status = WithForm(form =>
            {
                Control<Button>(form, "button_pickobjects").PerformClick();
                picked = Control<Label>(form, "label_result").Text;
                mode = Control<ComboBox>(form, "comboBox_selectionMode").SelectedIndex;
                Control<CheckBox>(form, "checkBox_pointRenumbering").Checked = true;
                Control<TextBox>(form, "textBox_startNumber").Text = "one";
                ReplaceAll(form, "MH", "SMH");
            });

            Assert.Equal("No Objects Selected!", picked);
            // Index 0 of the selection mode is the whole-drawing mode the form falls back to.
            Assert.Equal(0, mode);
            // The bad start number stops the run before anything is renamed, as the unchanged
            // names show.
            Assert.Equal("Start Number must be a number", status);
            Assert.Equal("MH Ground", Get<Surface>(d.ground).Name);
            Assert.Equal("MH-1", Get<CogoPoint>(d.point).RawDescription);
        }

        // ---- swap ids ----

        [Fact]
        public void SwapObjectIds_SwapsTheHandlesOfTwoEntities()
        {
            Database db = Harness.NewDrawing().Database;
            var first = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
            var second = new Circle(new Point3d(5, 5, 0), Vector3d.ZAxis, 2);
            string firstHandle = Harness.Add(db, first), secondHandle = Harness.Add(db, second);
            // The ids are kept so that, after the swap, each can be opened to see which entity it
            // now holds.
            ObjectId firstId = first.ObjectId, secondId = second.ObjectId;
            Harness.Answer(firstHandle, secondHandle);

            new DrawingManagementTools().SwapObjectIds();

            // The first id now opens the circle, so the two handles traded entities.
            Assert.IsType<Circle>(firstId.GetObject(OpenMode.ForRead));
            Assert.IsType<Line>(secondId.GetObject(OpenMode.ForRead));
            Assert.Contains("swapped with Entity 2", Harness.Output);

            Harness.Answer("*cancel*");
            new DrawingManagementTools().SwapObjectIds();
            // A cancelled first pick ends the command with this message.
            Assert.EndsWith("First Object is Null, try again", Harness.Output);
        }

        // ---- xref references (the repather's palette view model holds WPF types: its rows are tested) ----

        [Fact]
        public void XrefReference_FlagsNewPathsAndNames_AndChecksPathsAgainstTheHostFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cyvotor-xref-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "refs"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "refs", "base.dwg"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "local.dwg"), "");
            try
            {
                // Separators are forced to backslashes to match the relative paths used below.
                string hostPath = Path.Combine(folder, "sub", "host.dwg").Replace('/', '\\');
                var host = new DrawingFile("host.dwg", hostPath, true);
                // A new DrawingFile is not read until asked.
                Assert.Equal(ReadStatus.NotRead, host.ReadStatus);

                // The relative path climbs from sub to refs\base.dwg, which exists, so it is valid
                // and unchanged.
                var reference = new DrawingReference(host, @"..\refs\base.dwg", "base", false, false, "Resolved");
                Assert.True(reference.DrawingPathChangeValid);
                Assert.False(reference.DrawingPathChanged);

                // moved.dwg does not exist, so the path is marked changed but invalid and
                // StatusNew reports it.
                reference.DrawingPathNew = @"..\refs\moved.dwg";
                Assert.True(reference.DrawingPathChanged);
                Assert.False(reference.DrawingPathChangeValid);
                Assert.Equal("New Path Not Found!", reference.StatusNew);

                // Setting the old path again clears the changed flag and StatusNew returns to the
                // given status.
                reference.DrawingPathNew = @"..\refs\base.dwg";
                Assert.False(reference.DrawingPathChanged);
                Assert.Equal("Resolved", reference.StatusNew);

                reference.ReferenceNameNew = "base-v2";
                Assert.True(reference.ReferenceNameChanged);
                // A path starting with .\ is resolved in the host's own folder, where local.dwg
                // exists.
                Assert.True(new DrawingReference(host, @".\local.dwg", "local", true, false, "Resolved").DrawingPathChangeValid);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // ---- rebuild states ----

        [Fact]
        public void ToggleRebuilds_TurnsEditableSurfacesAndCorridorsOff_ThenRestoresEachOnesState()
        {
            Database db = Harness.OpenDrawing("assemblies-pipes.json").Database;
            CivilDocument civil = CivilApplication.ActiveDocument;
            // Ground starts with rebuild on, Manual with it off, and Shortcut is a data-shortcut
            // reference with it on.
            ObjectId ground = LibraryTests.AddTinSurface(db, "Ground"), manual = LibraryTests.AddTinSurface(db, "Manual"), shortcut = LibraryTests.AddTinSurface(db, "Shortcut");
            Edit<Surface>(ground, s => s.AutoRebuild = true);
            Edit<Surface>(manual, s => s.AutoRebuild = false);
            Edit<Surface>(shortcut, s => { s.AutoRebuild = true; s.IsReferenceObject = true; });
            ObjectId corridor;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId road = Alignment.Create(civil, "Road", ObjectId.Null, db.Clayer, civil.Styles.AlignmentStyles.Add("Standard"), ObjectId.Null);
                ObjectId profile = Profile.CreateByLayout("Road FG", road, db.Clayer, civil.Styles.ProfileStyles["Standard"], ObjectId.Null);
                ObjectId assembly = ModelSpace<Assembly>(db).First().ObjectId;
                corridor = civil.CorridorCollection.Add("Road", "Baseline", road, profile, "Region", assembly);
                ((Corridor)tr.GetObject(corridor, OpenMode.ForWrite)).RebuildAutomatic = true;
                tr.Commit();
            }

            new DrawingManagementTools().ToggleRebuildStates();

            Assert.Contains("Rebuild turned OFF for 3 objects.", Harness.Output);
            // The data-shortcut surface is skipped and keeps its rebuild on.
            Assert.Contains("Skipped 1 data shortcut(s)", Harness.Output);
            Assert.False(Get<Surface>(ground).AutoRebuild);
            Assert.False(Get<Surface>(manual).AutoRebuild);
            Assert.True(Get<Surface>(shortcut).AutoRebuild);
            Assert.False(Get<Corridor>(corridor).RebuildAutomatic);

            // The second call restores instead of turning off again, so the state saved by the
            // first call is shared between calls.
            new DrawingManagementTools().ToggleRebuildStates();

            Assert.Contains("Rebuild states restored for 3 objects.", Harness.Output);
            Assert.True(Get<Surface>(ground).AutoRebuild);
            // Manual returns to off: each object gets back its own saved state rather than
            // everything being turned on.
            Assert.False(Get<Surface>(manual).AutoRebuild);
            Assert.True(Get<Corridor>(corridor).RebuildAutomatic);
        }

        [Fact]
        public void ToggleRebuilds_SaysSoWhenThereIsNothingToToggle()
        {
            Harness.NewDrawing();

            new DrawingManagementTools().ToggleRebuildStates();

            // A fresh drawing has no surfaces or corridors, so only this message is written.
            Assert.EndsWith("No Surfaces or Corridors found in the drawing.", Harness.Output);
        }
    }
}
