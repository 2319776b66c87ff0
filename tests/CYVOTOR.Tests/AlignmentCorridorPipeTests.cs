/*
 * Drives the plug-in's alignment, corridor and pipe commands and palettes against drawings from
 * Harness, answering their prompts with entity handles and typed text through Harness.Answer. The
 * commands then write to the drawing and to Harness.Output, and each test asserts on both. Helpers
 * build the drawings: polylines and alignments along plan points, Standard styles set as the
 * layout defaults, and speed-zone rectangles carrying map object data records. ModelSpace reads
 * model space after a command and leaves out erased entities, so a test can tell which source
 * objects a command erased. Some tests open the prepared drawing described at PartsDrawing instead
 * of building their own.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using DaldaVel.BatchCreateCorridors;
using LanleLin;
using TordeLor;
using TordeLor.BatchAddSurfaceProfiles;
using TordeLor.BatchCreateAlignments;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CYVOTOR.Tests
{
    /// <summary>The alignment, corridor and pipe jobs: speed zones, polyline conversion, relationship table, surface
    /// profiles, batch alignments and corridors, assembly titles, pipe part families.</summary>
    public class AlignmentCorridorPipeTests
    {
        /// <summary>tests/data/assemblies-pipes.json: assemblies "Road Assembly" at (100,50) (a subassembly with link codes
        /// Top and Datum, point code P2, a surface target) and "Ditch Assembly" at (200,50); network Storm (parts list
        /// Standard: pipe family Concrete Pipe, structure family Concentric Manhole) with pipes P1, P2 and structure S1;
        /// network Sewer (parts list Sewer List) with pipe P3; corridor, code set and profile styles named Standard.</summary>
        private const string PartsDrawing = "assemblies-pipes.json";

        /// <summary>Styles named Standard for alignments, profiles and their label sets, set as the drawing's defaults.</summary>
        private static void AddDefaultStyles(Database db)
        {
            // Writes the style ids into the create-layout command settings, so commands that build
            // alignments or profiles find Standard as the default.
            var civil = CivilDocument.GetCivilDocument(db);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The alignment layout command's style settings; setting Value on each entry
                // changes the drawing's default.
                var alignmentSettings = civil.Settings.GetSettings<SettingsCmdCreateAlignmentLayout>().StyleSettings;
                alignmentSettings.AlignmentStyleId.Value = civil.Styles.AlignmentStyles.Add("Standard");
                alignmentSettings.AlignmentLabelSetId.Value = civil.Styles.LabelSetStyles.AlignmentLabelSetStyles.Add("Standard");
                var profileSettings = civil.Settings.GetSettings<SettingsCmdCreateProfileLayout>().StyleSettings;
                profileSettings.ProfileStyleId.Value = civil.Styles.ProfileStyles.Add("Standard");
                profileSettings.ProfileLabelSetId.Value = civil.Styles.LabelSetStyles.ProfileLabelSetStyles.Add("Standard");
                tr.Commit();
            }
        }

        private static Polyline Polyline(params double[] xy)
        {
            var polyline = new Polyline();
            // Values are read as x,y pairs, so vertex i/2 gets xy[i] and xy[i+1]: Polyline(0, 0,
            // 100, 0) gives vertices (0,0) and (100,0). An odd count reads past the end.
            for (int i = 0; i < xy.Length; i += 2) polyline.AddVertexAt(i / 2, new Point2d(xy[i], xy[i + 1]), 0, 0, 0);
            return polyline;
        }

        /// <summary>An alignment along the plan points, with the alignment style Standard (made when missing).</summary>
        private static ObjectId AddAlignment(Database db, string name, params double[] xy)
        {
            var civil = CivilDocument.GetCivilDocument(db);
            Polyline path = Polyline(xy);
            // The polyline must be in the database first, since the alignment is built from its
            // ObjectId.
            Harness.Add(db, path);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var styles = civil.Styles.AlignmentStyles;
                // Reuses Standard when it is there, so several alignments in one drawing share one
                // style.
                ObjectId style = styles.Contains("Standard") ? styles["Standard"] : styles.Add("Standard");
                // EraseExistingEntities removes the source polyline, so later ModelSpace counts
                // see only polylines the test added for other reasons.
                var options = new PolylineOptions { PlineId = path.ObjectId, EraseExistingEntities = true };
                ObjectId id = Alignment.Create(civil, options, name, ObjectId.Null, db.Clayer, style, ObjectId.Null);
                tr.Commit();
                return id;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the id names an object of another type.
        /// </summary>
        private static T Get<T>(ObjectId id) where T : DBObject => (T)id.GetObject(OpenMode.ForRead);

        private static T[] ModelSpace<T>(Database db) where T : Entity
        {
            var ms = Get<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(db));
            // Erased entities are skipped, since commands that erase their sources leave them in
            // the block table record.
            return ms.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<T>().Where(e => !e.IsErased).ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one named Civil entity in model space has the name, which
        /// keeps a test from picking the wrong part silently.
        /// </summary>
        private static string HandleOf(Database db, string name) =>
            ModelSpace<Autodesk.Civil.DatabaseServices.Entity>(db).Single(e => e.Name == name).Handle.ToString();

        // ---- speed zones ----

        /// <summary>A closed rectangle on the layer, carrying a record of the table (values as text) in its object data.</summary>
        private static string AddZone(Database db, string table, double x0, double x1, params string[] values)
        {
            // A rectangle from x0 to x1 and from y -10 to 10, so an alignment along y = 0 crosses
            // it at x0 and x1.
            Polyline zone = Polyline(x0, -10, x1, -10, x1, 10, x0, 10);
            zone.Closed = true;
            zone.Layer = "SpeedZones";
            Harness.Add(db, zone);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The zone is opened for write before an extension dictionary can be added to it.
                zone.UpgradeOpen();
                zone.CreateExtensionDictionary();
                var ext = (DBDictionary)tr.GetObject(zone.ExtensionDictionary, OpenMode.ForWrite);
                var records = new DBDictionary();
                // The ACMAP_OD dictionary holds one Xrecord per table under key "1". The record
                // holds the table name and then the field values, in table order, all with type
                // code 1 (text).
                ext.SetAt("ACMAP_OD", records);
                tr.AddNewlyCreatedDBObject(records, true);
                var record = new Xrecord { Data = new ResultBuffer(new[] { table }.Concat(values).Select(v => new TypedValue(1, v)).ToArray()) };
                records.SetAt("1", record);
                tr.AddNewlyCreatedDBObject(record, true);
                tr.Commit();
            }
            return zone.Handle.ToString();
        }

        /// <summary>An alignment from 0 to 300 along X, the layer SpeedZones, and the object data table Zones (SPEED, TYPE).</summary>
        private static ObjectId SpeedZoneDrawing(out Database db)
        {
            db = Harness.NewDrawing().Database;
            ObjectId road = AddAlignment(db, "Road", 0, 0, 300, 0);
            // Layer SpeedZones with colour index 1.
            AcadTools.CreateLayer("SpeedZones", 1);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                var tables = new DBDictionary();
                // Table definitions sit under ACMAP_OD_TABLES in the named objects dictionary;
                // Zones lists its fields in the same order that AddZone writes the values.
                nod.SetAt("ACMAP_OD_TABLES", tables);
                tr.AddNewlyCreatedDBObject(tables, true);
                var definition = new Xrecord { Data = new ResultBuffer(new TypedValue(1, "SPEED"), new TypedValue(1, "TYPE")) };
                tables.SetAt("Zones", definition);
                tr.AddNewlyCreatedDBObject(definition, true);
                tr.Commit();
            }
            return road;
        }

        [Fact]
        public void SpeedZones_SetTheDesignSpeedWhereTheAlignmentEntersEachZone()
        {
            ObjectId road = SpeedZoneDrawing(out Database db);
            // The first zone starts at x -10, before the alignment's start, so the alignment
            // begins inside it.
            AddZone(db, "Zones", -10, 100, "60", "Urban");
            AddZone(db, "Zones", 100, 200, "80", "Rural");

            // The answers give, in order: the alignment pick, the zone layer, the speed field and
            // the comment field.
            Harness.Answer(road.Handle.ToString(), "SpeedZones", "SPEED", "TYPE");
            new AlignmentTools().ImportAlignmentSpeedZones();

            DesignSpeed[] speeds = Get<Alignment>(road).DesignSpeeds.ToArray();
            // Speeds are expected at the start (0), at the entry to the second zone (100), at 200
            // and at the end (300). The values are 60, 80, 80 and 0, and the end carries a blank
            // comment.
            Assert.Equal(new[] { 0.0, 100, 200, 300 }, speeds.Select(s => Math.Round(s.Station, 6)));
            Assert.Equal(new[] { 60.0, 80, 80, 0 }, speeds.Select(s => s.Value));
            Assert.Equal(new[] { "Urban", "Rural", "Rural", " \u00A0" }, speeds.Select(s => s.Comment));
            // The command echoes the field values it reads from each zone.
            Assert.Contains("\nSPEED : 60", Harness.Output);
            // The alignment's temporary polyline is erased: only the two zones remain.
            Assert.Equal(2, ModelSpace<Polyline>(db).Length);
        }

        [Fact]
        public void SpeedZones_StopOnEscAWrongObjectAnUnknownLayerOrFieldOrNoPolygons_AndNeedAnAlignment()
        {
            Harness.NewDrawing();
            // An empty drawing stops the command before any prompt is answered.
            new AlignmentTools().ImportAlignmentSpeedZones();
            Assert.Contains("No Alignments Found in drawing", Harness.Output);

            ObjectId road = SpeedZoneDrawing(out Database db);
            // The layer exists but has no closed polylines yet.
            Harness.Answer(road.Handle.ToString(), "SpeedZones");
            new AlignmentTools().ImportAlignmentSpeedZones();
            Assert.Contains("No Polygons found on layer SpeedZones", Harness.Output);

            string zone = AddZone(db, "Zones", 50, 100, "60", "Urban");

            // Picking the zone polyline is rejected, and the cancel answer then ends the command.
            Harness.Answer(zone, "*cancel*");
            new AlignmentTools().ImportAlignmentSpeedZones();
            Assert.Contains("Object is not an Alignment", Harness.Output);

            // The answer names no layer in the drawing.
            Harness.Answer(road.Handle.ToString(), "Zones Layer");
            new AlignmentTools().ImportAlignmentSpeedZones();
            Assert.Contains("Layer does not exist", Harness.Output);

            // LIMIT is not a field of Zones, so the command stops before it writes any speeds.
            Harness.Answer(road.Handle.ToString(), "SpeedZones", "LIMIT");
            new AlignmentTools().ImportAlignmentSpeedZones();
            Assert.Contains("Field does not exist in any of the map tables", Harness.Output);
            // None of the stopped runs left a design speed on the alignment.
            Assert.Empty(Get<Alignment>(road).DesignSpeeds);
        }

        // ---- polyline to alignment ----

        [Fact]
        public void ConvertPolyline_KeepsTheAlignmentBuiltFromA3dPolyline()
        {
            Database db = Harness.NewDrawing().Database;
            AddDefaultStyles(db);
            var points = new Point3dCollection();
            foreach (var p in new[] { (0, 0), (10, 0), (20, 0), (30, 0), (30, 10), (30, 20), (30, 30), (30, 40) })
                points.Add(new Point3d(p.Item1, p.Item2, 5));
            string pick = Harness.Add(db, new Polyline3d(Poly3dType.SimplePoly, points, false));

            Harness.Answer(pick);
            new AlignmentTools().Convert3DPolylineToAlignment();

            Alignment alignment = ModelSpace<Alignment>(db).Single();
            // The alignment is flattened to elevation 0 and runs from the first vertex to the
            // last.
            Assert.Equal("New Alignment", alignment.Name);
            Assert.Equal(new Point3d(0, 0, 0), alignment.StartPoint);
            Assert.Equal(new Point3d(30, 40, 0), alignment.EndPoint);
            // The flattened copy of the 3D polyline is kept beside it.
            Assert.Equal(8, ModelSpace<Polyline>(db).Single().NumberOfVertices);
        }

        [Fact]
        public void ConvertPolyline_RejectsOtherObjects_AndKeepsNothingForA2dOrShortPolyline()
        {
            Database db = Harness.NewDrawing().Database;
            AddDefaultStyles(db);
            // The answers feed two picks: the line is refused, and the prompt is asked again for
            // the three-vertex polyline, which is also refused.
            string line = Harness.Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            var points = new Point3dCollection { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) };
            string shortPolyline = Harness.Add(db, new Polyline3d(Poly3dType.SimplePoly, points, false));

            Harness.Answer(line, shortPolyline);
            new AlignmentTools().Convert3DPolylineToAlignment();
            Assert.Contains("Object is not a 2D/3D polyline", Harness.Output);
            Assert.Contains("Polyline must have more than 3 vertices", Harness.Output);

            // Only 3D polylines are converted: a 2D one leaves the drawing as it was.
            Harness.Answer(Harness.Add(db, Polyline(0, 0, 10, 0, 20, 0, 20, 10, 20, 20)));
            new AlignmentTools().Convert3DPolylineToAlignment();
            Assert.Empty(ModelSpace<Alignment>(db));
            Assert.Single(ModelSpace<Polyline>(db));
        }

        // ---- relationship table ----

        [Fact]
        public void Relationship_TabulatesTheOffsetToTheSecondAlignmentAtEachInterval()
        {
            Database db = Harness.NewDrawing().Database;
            // Main runs along y = 0 from 0 to 100; Side runs 5 units north of it and ends at x 60.
            ObjectId main = AddAlignment(db, "Main", 0, 0, 100, 0);
            ObjectId side = AddAlignment(db, "Side", 0, 5, 60, 5);

            // The answers give the main alignment, the second alignment, a 25-unit interval and
            // the table's insertion point.
            Harness.Answer(main.Handle.ToString(), side.Handle.ToString(), "25", "200,0");
            new AlignmentTools().AlignmentHorizontalRelationship();

            Table table = ModelSpace<Table>(db).Single();
            Assert.Equal(new Point3d(200, 0, 0), table.Position);
            Assert.Equal("Alignment Relationship - Main to Side", table.Cells[0, 0].Value);
            Assert.Equal("Offset to Side", table.Cells[1, 2].Value);
            // Stations 75 lies past the end of Side: it is reported and left out.
            Assert.Equal(5, table.NumRows);
            Assert.Equal(new[] { "50", "50", "5" }, Enumerable.Range(0, 3).Select(c => table.Cells[4, c].Value));
            Assert.Contains("No Alignment to Compare at CH75", Harness.Output);
        }

        [Fact]
        public void Relationship_KeepsDecimalCommasWhole_UnderAGermanCulture()
        {
            Database db = Harness.NewDrawing().Database;
            ObjectId main = AddAlignment(db, "Main", 0, 0, 100, 0);
            ObjectId side = AddAlignment(db, "Side", 0, 2.5, 100, 2.5);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE, a comma is the decimal separator.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Harness.Answer(main.Handle.ToString(), side.Handle.ToString(), "50", "200,0");
                new AlignmentTools().AlignmentHorizontalRelationship();
            }
            finally
            {
                // The culture is restored even on failure, so later tests on this thread format
                // numbers as before.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            Table table = ModelSpace<Table>(db).Single();
            // At a 50-unit interval, row 3 is station 50, and its offset of 2.5 is written with
            // the German comma.
            Assert.Equal(new[] { "50", "50", "2,5" }, Enumerable.Range(0, 3).Select(c => table.Cells[3, c].Value));
        }

        [Fact]
        public void Relationship_ReportsAlignmentsWithNoOffset_AndStopsOnEsc()
        {
            Database db = Harness.NewDrawing().Database;
            ObjectId main = AddAlignment(db, "Main", 0, 0, 100, 0);

            // Comparing an alignment with itself gives zero offset everywhere.
            Harness.Answer(main.Handle.ToString(), main.Handle.ToString(), "25");
            new AlignmentTools().AlignmentHorizontalRelationship();
            Assert.Contains("Alignments have no relatioship", Harness.Output);

            // Cancelling at the second pick ends the command before any table is made.
            Harness.Answer(main.Handle.ToString(), "*cancel*");
            new AlignmentTools().AlignmentHorizontalRelationship();
            Assert.Empty(ModelSpace<Table>(db));
        }

        // ---- surface profiles ----

        [Fact]
        public void SurfaceProfiles_AddAProfileOfEachTickedSurfaceToEachTickedAlignment()
        {
            Database db = Harness.NewDrawing().Database;
            AddDefaultStyles(db);
            ObjectId ground = LibraryTests.AddTinSurface(db, "Ground");
            LibraryTests.AddTinSurface(db, "Design", 2);
            ObjectId along = AddAlignment(db, "Along", 0, 50, 100, 50);
            ObjectId across = AddAlignment(db, "Across", 50, 0, 50, 100);
            AddAlignment(db, "Other", 0, 0, 10, 10);

            var viewModel = new BatchAddSurfaceProfilesViewModel();
            foreach (var alignment in viewModel.Alignments.Where(a => a.Name != "Other")) alignment.IsSelected = true;
            viewModel.Surfaces.Single(s => s.Name == "Ground").IsSelected = true;
            // Two ticked alignments and one ticked surface give two profiles, each named
            // "alignment - surface".
            viewModel.AddSurfaceProfiles();

            Assert.Equal("2 Surface Profiles Created", viewModel.StatusMessage);
            Profile profile = Get<Profile>(Get<Alignment>(along).GetProfileIds()[0]);
            Assert.Equal("Along - Ground", profile.Name);
            Assert.Equal(ProfileType.EG, profile.ProfileType);
            Assert.Equal(ground, profile.DataSourceId);
            // The surface rises with X: 10 + X / 10.
            Assert.Equal(14.0, profile.ElevationAt(40), 6);
            // Across runs along x = 50 from y = 0, so every station has x = 50: 10 + 50 / 10 = 15.
            Assert.Equal(15.0, Get<Profile>(Get<Alignment>(across).GetProfileIds()[0]).ElevationAt(70), 6);

            viewModel.Alignments.Single(a => a.Name == "Along").IsSelected = true;
            viewModel.Surfaces.Single(s => s.Name == "Ground").IsSelected = true;
            viewModel.AddSurfaceProfiles();
            // The same alignment and surface pair a second time is reported as an error and counts
            // as no profile made.
            Assert.Contains("Error Creating Profile Along - Ground", Harness.Output);
            Assert.Equal("0 Surface Profiles Created", viewModel.StatusMessage);
        }

        // ---- batch alignments ----

        [Fact]
        public void BatchAlignments_CreateAnAlignmentAndLayoutProfilePerPolyline()
        {
            Database db = Harness.NewDrawing().Database;
            AddDefaultStyles(db);
            AcadTools.CreateLayer("Roads", 1);
            AcadTools.CreateLayer("Drains", 2);
            Polyline road = Polyline(0, 0, 100, 0);
            // The 2D polyline's elevation 5 becomes a flat layout profile, with 5 at both PVIs.
            road.Elevation = 5;
            road.Layer = "Roads";
            // Each segment is 50 long, so the PVIs fall at stations 0, 50 and 100 with the vertex
            // elevations 1, 2 and 4.
            var points = new Point3dCollection { new Point3d(0, 20, 1), new Point3d(50, 20, 2), new Point3d(50, 70, 4) };
            var drain = new Polyline3d(Poly3dType.SimplePoly, points, false) { Layer = "Drains" };
            string picks = Harness.Add(db, road) + " " + Harness.Add(db, drain);

            var viewModel = new BatchCreateAlignmentsViewModel();
            // The answers give one selection of both handles, then an empty answer.
            Harness.Answer(picks, "");
            viewModel.GetFeaturesForConverting();
            // The <UseLayerName> placeholder is replaced by the source's layer when the alignment
            // is made, with the running number kept (Roads_1, Drains_2).
            Assert.Equal(new[] { "<UseLayerName>_1", "<UseLayerName>_2" }, viewModel.NewAligments.Select(a => a.Name));
            viewModel.BatchCreateAlignments();

            Assert.Equal("2 Alignments Created with 2 profiles", viewModel.StatusMessage);
            Alignment[] made = ModelSpace<Alignment>(db);
            Assert.Equal(new[] { "Roads_1", "Drains_2" }, made.Select(a => a.Name));
            Profile flat = Get<Profile>(made[0].GetProfileIds()[0]);
            Assert.Equal("Roads_1_LAYOUT", flat.Name);
            Assert.Equal(new[] { 5.0, 5.0 }, flat.PVIs.Select(v => v.Elevation));
            Profile levels = Get<Profile>(made[1].GetProfileIds()[0]);
            Assert.Equal(new[] { 0.0, 50, 100 }, levels.PVIs.Select(v => Math.Round(v.Station, 6)));
            Assert.Equal(new[] { 1.0, 2, 4 }, levels.PVIs.Select(v => v.Elevation));
            // The sources are erased.
            Assert.Empty(ModelSpace<Polyline>(db));
            Assert.Empty(ModelSpace<Polyline3d>(db));
        }

        [Fact]
        public void BatchAlignments_SkipRepeatedPicks_RenameRepeatedNames_AndStopOnEsc()
        {
            Database db = Harness.NewDrawing().Database;
            AddDefaultStyles(db);
            AddAlignment(db, "Road", 0, -50, 100, -50);
            string first = Harness.Add(db, Polyline(0, 0, 100, 0));
            string second = Harness.Add(db, Polyline(0, 20, 100, 20));
            var viewModel = new BatchCreateAlignmentsViewModel();

            // Cancelling the pick leaves no rows to convert.
            Harness.Answer("*cancel*");
            viewModel.GetFeaturesForConverting();
            Assert.Equal("No Features Selected", viewModel.StatusMessage);

            // The second call picks the first polyline again, which is already listed, so the rows
            // stay at two.
            Harness.Answer(first + " " + second, "", first, "");
            viewModel.GetFeaturesForConverting();
            viewModel.GetFeaturesForConverting();
            Assert.Equal(2, viewModel.NewAligments.Count);

            foreach (var row in viewModel.NewAligments)
            {
                // Both rows ask for the taken name Road, so they come out as Road_1 and Road_2.
                row.Name = "Road";
                row.CreateDesignProfile = false;
            }
            viewModel.BatchCreateAlignments();
            Assert.Equal(new[] { "Road", "Road_1", "Road_2" }, ModelSpace<Alignment>(db).Select(a => a.Name));
        }

        [Fact]
        public void BatchAlignments_TakeADefaultStyleSetAfterThePaletteOpened()
        {
            Database db = Harness.NewDrawing().Database;
            var viewModel = new BatchCreateAlignmentsViewModel();
            // The styles are set after the view model is built, so the pick must read the default
            // style when it runs.
            AddDefaultStyles(db);
            Harness.Answer(Harness.Add(db, Polyline(0, 0, 100, 0)), "");

            viewModel.GetFeaturesForConverting();

            Assert.Equal("Standard", viewModel.NewAligments.Single().AlignmentStyle.Name);
        }

        // ---- corridors ----

        [Fact]
        public void BatchCorridors_CreateACorridorPerRow_WithSurfaceTargetsAndACorridorSurface()
        {
            Database db = Harness.OpenDrawing(PartsDrawing).Database;
            ObjectId road = AddAlignment(db, "Road", 0, 0, 100, 0);
            ObjectId ground = LibraryTests.AddTinSurface(db, "Ground");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // A layout profile on the alignment is needed before the palette offers a corridor
                // row for it.
                Profile.CreateByLayout("Road FG", road, db.Clayer, CivilApplication.ActiveDocument.Styles.ProfileStyles["Standard"], ObjectId.Null);
                CivilApplication.ActiveDocument.Styles.CorridorStyles.Add("Highway");
                CivilApplication.ActiveDocument.Styles.CodeSetStyles.Add("Highway");
                tr.Commit();
            }

            // The drawing has one alignment with a profile, so a single row is offered.
            var viewModel = new BatchCreateCorridorsViewModel();
            NewCorridor row = viewModel.NewCorridors.Single();
            row.CorridorAssembly = viewModel.Assemblies.Single(a => a.Name == "Road Assembly");
            row.CorridorStyle = viewModel.CorridorStyles.Single(s => s.Name == "Highway");
            row.CorridorCodeSetStyle = viewModel.CodeSetStyles.Single(s => s.Name == "Highway");
            // With a surface requested, the corridor gets a surface of its own name with a
            // CorridorShrinkwrap boundary.
            row.CorridorNeedsSurface = true;
            viewModel.CreateMultipleCorridors();

            Assert.Equal("1 corridors created", viewModel.StatusMessage);
            Corridor corridor = ModelSpace<Corridor>(db).Single();
            Assert.Equal("NewCorridor_1", corridor.Name);
            Assert.Equal(road, corridor.Baselines[0].AlignmentId);
            Assert.Equal(row.CorridorAssembly.ObjectId, corridor.Baselines[0].BaselineRegions[0].AssemblyId);
            // The chosen styles, and the row's own layer.
            Assert.Equal(row.CorridorStyle.ObjectId, corridor.StyleId);
            Assert.Equal(row.CorridorCodeSetStyle.ObjectId, corridor.CodeSetStyleId);
            Assert.Equal(row.CorridorLayer, corridor.Layer);
            // Ground is the only surface in the drawing, and it becomes the target.
            Assert.Equal(new[] { ground }, corridor.GetTargets().Single().TargetIds.Cast<ObjectId>());
            CorridorSurface surface = corridor.CorridorSurfaces.Single();
            Assert.Equal("NewCorridor_1", surface.Name);
            Assert.Equal("CorridorShrinkwrap", surface.Boundaries.Single().Name);

            // The same row again: the name is taken, so the row is skipped.
            viewModel.NewCorridors[0].CorridorName = "NewCorridor_1";
            viewModel.CreateMultipleCorridors();
            Assert.Equal("0 corridors created", viewModel.StatusMessage);
        }

        [Fact]
        public void BatchCorridors_OfferNoRowWithoutAnAlignmentProfileAndAssembly()
        {
            Harness.OpenDrawing(PartsDrawing);
            var viewModel = new BatchCreateCorridorsViewModel();
            Assert.False(viewModel.CanCreateCorridor);
            // The prepared drawing has assemblies but no alignment or profile, so no rows are
            // made.
            Assert.Null(viewModel.NewCorridors);
            Assert.StartsWith("Missing Alignments/Profiles/Assemblies", viewModel.StatusMessage);
        }

        [Fact]
        public void AssemblyTitles_PlaceANameFieldUnderEachAssembly_ReplacingOldTitles()
        {
            Database db = Harness.OpenDrawing(PartsDrawing).Database;
            new CorridorTools().AddAssemblyTitles();
            // Running twice still leaves one title per assembly, so the second run replaced the
            // first run's titles.
            new CorridorTools().AddAssemblyTitles();

            MText[] titles = ModelSpace<MText>(db);
            Assert.Equal(new[] { "Ditch Assembly", "Road Assembly" }, titles.Select(t => t.Text));
            // Each title sits 5 units below its assembly's point: (100,50) gives (100,45).
            Assert.Equal(new[] { new Point3d(200, 45, 0), new Point3d(100, 45, 0) }, titles.Select(t => t.Location));
            Assert.All(titles, t => Assert.Equal("0_CYVOTOR_AssemblyText", t.Layer));
            // Each title's text is a field, so it shows the assembly's name.
            Assert.All(titles, t => Assert.True(t.HasFields));
        }

        [Fact]
        public void AssemblyTitles_LeaveADrawingWithNoAssemblies()
        {
            Database db = Harness.NewDrawing().Database;
            new CorridorTools().AddAssemblyTitles();
            Assert.Contains("No assemblies found in the drawing", Harness.Output);
            // The title layer is made only when there are assemblies.
            Assert.False(Get<LayerTable>(db.LayerTableId).Has("0_CYVOTOR_AssemblyText"));
        }

        // ---- pipes ----

        [Fact]
        public void PipeParts_ListThePartFamiliesOfTheSelectedPartsList()
        {
            Database db = Harness.OpenDrawing(PartsDrawing).Database;
            // P1, P2 and S1 all use the Standard parts list, so its pipe and structure families
            // are listed.
            Harness.Answer(HandleOf(db, "P1") + " " + HandleOf(db, "P2") + " " + HandleOf(db, "S1"), "");
            new PipeTools().SwapMultiplePipeParts();

            // The ids differ from one run to the next, so \S+ matches any id.
            Assert.Matches(@"Pipes\n  =====\nDescription: Circular Concrete Pipe  Name: Concrete Pipe ID=\S+\n  Structures\n  =====\nDescription: Concentric Cylindrical Structure  Name: Concentric Manhole ID=", Harness.Output);
        }

        [Fact]
        public void PipeParts_StopOnEscAndMixedPartsLists_AndTakeAStructuresPartsList()
        {
            Database db = Harness.OpenDrawing(PartsDrawing).Database;
            string line = Harness.Add(db, new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));

            Harness.Answer("*cancel*");
            new PipeTools().SwapMultiplePipeParts();
            Assert.Contains("There are no entities preselected", Harness.Output);

            // P1 uses the Storm network's Standard list and P3 uses Sewer List, so the selection
            // mixes parts lists.
            Harness.Answer(HandleOf(db, "P1") + " " + HandleOf(db, "P3"), "");
            new PipeTools().SwapMultiplePipeParts();
            Assert.Contains("You must select only pipes and structures that use the same parts list", Harness.Output);

            // A selection with no pipe (a structure and a line) takes the structure's parts list.
            Harness.Answer(HandleOf(db, "S1") + " " + line, "");
            new PipeTools().SwapMultiplePipeParts();
            // The structure's parts list supplies the structure family even with no pipe picked.
            Assert.Contains("  Structures\n  =====\nDescription: Concentric Cylindrical Structure", Harness.Output);
        }
    }
}
