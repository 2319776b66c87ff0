/*
 * These tests drive the Civil 3D section exporter through its view model, replay the final
 * exporter's steps for each drawing, and run the layout export on an open drawing. Each works on
 * drawings built in fresh temporary folders and read back from disk. ProfileViewDrawing makes an
 * alignment with two profiles and one profile view. SaveDrawing, Append and Xref save small
 * drawings, and PlanDrawing chains them into a plan that xrefs a site that xrefs a survey. Process
 * reads, audits, binds and saves one drawing, passing along one log list and one
 * XRefProcessingState that a caller can share across drawings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using TordeLor.FinalExporter;
using TordeLor.SectionExporter;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CYVOTOR.Tests
{
    /// <summary>The exporters' jobs: section export through its view model, the final exporter's batch, layout export.</summary>
    public class ExportTests
    {
        /// <summary>
        /// GetRandomFileName gives a new random name on each call, so every call makes a separate
        /// empty folder.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cyvotor-export-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static T[] ModelSpace<T>(Database db) where T : Entity
        {
            // Opens a transaction of its own and filters model space by type, so
            // ModelSpace<Entity> counts everything in it.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
            }
        }

        private static Database Read(string path)
        {
            // The caller owns the returned database; Database(false, true) starts empty for
            // ReadDwgFile to fill.
            var db = new Database(false, true);
            db.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, "");
            return db;
        }

        /// <summary>
        /// A road 100 long with a ground profile (10 to 12) over a design profile (6 to 8), drawn in a profile view at
        /// (1000, 500) with exaggeration 10 and elevations 0 to 20.
        /// </summary>
        private static Database ProfileViewDrawing()
        {
            Database db = Harness.NewDrawing().Database;
            CivilDocument civil = CivilApplication.ActiveDocument;
            ObjectId layer = SymbolUtilityServices.GetLayerZeroId(db);
            // The null site id creates a siteless alignment; the style is added under the name
            // Road.
            ObjectId road = Alignment.Create(civil, "Road", ObjectId.Null, layer, civil.Styles.AlignmentStyles.Add("Road"), ObjectId.Null);
            ObjectId profileStyle = civil.Styles.ProfileStyles.Add("Profile");
            ObjectId ground = Profile.CreateByLayout("Ground", road, layer, profileStyle, ObjectId.Null);
            ObjectId design = Profile.CreateByLayout("Design", road, layer, profileStyle, ObjectId.Null);
            // The view sits at (1000, 500); the export test expects profile coordinates that do
            // not depend on this point.
            ObjectId view = ProfileView.Create(civil, "PV Road", ObjectId.Null, road, new Point3d(1000, 500, 0));
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((Alignment)tr.GetObject(road, OpenMode.ForWrite)).Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
                var pvis = ((Profile)tr.GetObject(ground, OpenMode.ForWrite)).PVIs;
                // AddPVI takes station then elevation: ground rises from 10 to 12, design from 6
                // to 8.
                pvis.AddPVI(0, 10);
                pvis.AddPVI(100, 12);
                pvis = ((Profile)tr.GetObject(design, OpenMode.ForWrite)).PVIs;
                pvis.AddPVI(0, 6);
                pvis.AddPVI(100, 8);
                var pv = (ProfileView)tr.GetObject(view, OpenMode.ForWrite);
                pv.StationEnd = 100;
                pv.StyleId = civil.Styles.ProfileViewStyles.Add("Section");
                // A user-specified range fixes the view's height at 0 to 20 whatever the profiles
                // span, which sets the frame area the test checks.
                pv.ElevationRangeMode = ElevationRangeType.UserSpecified;
                pv.ElevationMin = 0;
                pv.ElevationMax = 20;
                tr.Commit();
            }
            return db;
        }

        [Fact]
        public void SectionExport_WritesEachSelectedProfileViewAtTrueElevationAndLeavesTheDrawingAsItWas()
        {
            Database db = ProfileViewDrawing();
            // Counted before exporting so the last assertion can show that the export leaves no
            // entities behind in the drawing.
            int before = ModelSpace<Entity>(db).Length;
            var vm = new SectionExporterViewModel("CYVOTOR_BATCHEXPORTSECTIONS");
            Assert.Equal("Ready to Export!", vm.StatusMessage);
            Assert.True(vm.CanExportProfileViews);
            vm.ExportPath = NewFolder();
            // DWG output is chosen here, so the file read back ends in .dwg.
            vm.ExportFileType = ExportFileType.DWG;

            vm.ExportSectionToDXFCommand.Execute(null);

            Assert.Equal("Exported 1 of 1 profile views", vm.StatusMessage);
            Assert.Equal("Exported", vm.ProfilesViewsToExport.Single().ExportStatus);
            Database file = Read(Path.Combine(vm.ExportPath, "PV Road.dwg"));
            // Sorting by start Y puts ground, starting at 10, before design, starting at 6.
            var lines = ModelSpace<Polyline>(file).OrderByDescending(p => p.StartPoint.Y).ToArray();
            Assert.Equal(2, lines.Length);
            // Points are station and true elevation, not view coordinates: station 0 at elevation
            // 10 is (0, 10), with no (1000, 500) offset and no exaggeration of 10.
            Assert.Equal(new Point3d(0, 10, 0), lines[0].StartPoint);
            Assert.Equal(new Point3d(100, 12, 0), lines[0].EndPoint);
            Assert.Equal(new Point3d(0, 6, 0), lines[1].StartPoint);
            Assert.Equal(3, ModelSpace<Region>(file).Length);
            // The regions fill the frame, 100 long by 0..20 high, at true elevation like the profiles.
            Assert.Equal(2000, ModelSpace<Region>(file).Sum(r => r.Area), 6);
            Assert.Equal(before, ModelSpace<Entity>(db).Length);
        }

        [Fact]
        public void SectionExport_SkipsUnselectedViewsAndFollowsThePresets()
        {
            // A new drawing with no profile view, so a view model built now finds nothing to
            // export.
            Harness.NewDrawing();
            var empty = new SectionExporterViewModel("CYVOTOR_BATCHEXPORTSECTIONS");
            Assert.Equal("No Profiles Views to Export!", empty.StatusMessage);
            Assert.False(empty.CanExportSections);

            // Builds another drawing with one profile view; the view model constructed next lists
            // that single view.
            ProfileViewDrawing();
            var vm = new SectionExporterViewModel("CYVOTOR_BATCHEXPORTSECTIONS") { ExportPath = NewFolder() };
            // Deselecting the only view should write no file and mark the view Not Exported.
            vm.ProfilesViewsToExport.Single().IsSelected = false;
            vm.ExportSectionToDXF();
            Assert.Empty(Directory.GetFiles(vm.ExportPath));
            Assert.Equal("Not Exported", vm.ProfilesViewsToExport.Single().ExportStatus);

            vm.ProfilesViewsToExport.Single().IsSelected = true;
            // No file type is set here and the file read back is PV Road.dxf; ProfilesOnly keeps
            // the two profile polylines and drops the regions.
            vm.ExportQuickSettings = ExportQuickSettings.ProfilesOnly;
            vm.ExportSectionToDXF();
            Database file = Read(Path.Combine(vm.ExportPath, "PV Road.dxf"));
            Assert.Equal(2, ModelSpace<Polyline>(file).Length);
            Assert.Empty(ModelSpace<Region>(file));

            vm.ExportQuickSettings = ExportQuickSettings.Everything;
            // Everything rewrites the same file; among its polylines, a closed one reaches (100,
            // 20), the top corner of the frame.
            vm.ExportSectionToDXF();
            file = Read(Path.Combine(vm.ExportPath, "PV Road.dxf"));
            Assert.Contains(ModelSpace<Polyline>(file), p => p.Closed && p.GeometricExtents.MaxPoint == new Point3d(100, 20, 0));
        }

        /// <summary>Saves a drawing built by the action (in its own transaction) as a file in the folder.</summary>
        internal static string SaveDrawing(string folder, string name, System.Action<Database, Transaction, BlockTableRecord> build)
        {
            string path = Path.Combine(folder, name);
            // Each build gets a default drawing and its own transaction, committed before SaveAs;
            // the using block disposes the database once it is saved.
            using (var db = new Database(true, true))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    build(db, tr, (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite));
                    tr.Commit();
                }
                db.SaveAs(path, DwgVersion.Current);
            }
            return path;
        }

        internal static void Append(Transaction tr, BlockTableRecord space, Entity entity)
        {
            space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }

        /// <summary>Attaches an xref and, when inserted, places one reference to it in model space.</summary>
        internal static void Xref(Database db, Transaction tr, BlockTableRecord ms, string path, string name, bool inserted = true)
        {
            // AttachXref returns the xref's block id, and a relative path such as survey.dwg is
            // passed as given. With inserted false the xref is attached but has no reference,
            // which the detach test names Unused.
            ObjectId xref = db.AttachXref(path, name);
            if (inserted) Append(tr, ms, new BlockReference(Point3d.Origin, xref));
        }

        /// <summary>
        /// A plan drawing with a line, an inserted xref of the site drawing beside it (by a relative path), which itself
        /// xrefs a survey drawing beside it, and layouts Layout1 and Sheet2.
        /// </summary>
        private static string PlanDrawing(string folder)
        {
            // The survey is saved first and the site second, so each xref'd file exists beside the
            // drawing that points to it.
            SaveDrawing(folder, "survey.dwg", (db, tr, ms) => Append(tr, ms, new Line(Point3d.Origin, new Point3d(0, 9, 0))));
            SaveDrawing(folder, "site.dwg", (db, tr, ms) =>
            {
                Append(tr, ms, new Circle(new Point3d(5, 5, 0), Vector3d.ZAxis, 2));
                Xref(db, tr, ms, "survey.dwg", "Survey");
            });
            return SaveDrawing(folder, "plan.dwg", (db, tr, ms) =>
            {
                Append(tr, ms, new Line(Point3d.Origin, new Point3d(10, 0, 0)));
                Xref(db, tr, ms, "site.dwg", "Site");
                // LayoutManager.Current acts on the working database, so the new drawing is made
                // working for CreateLayout and then cleared; Sheet2 joins the default Layout1.
                HostApplicationServices.WorkingDatabase = db;
                LayoutManager.Current.CreateLayout("Sheet2");
                HostApplicationServices.WorkingDatabase = null;
            });
        }

        private static string[] LayoutNames(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                // The Model layout is dropped through ModelType and the names are sorted, giving
                // Layout1 and Sheet2 for the plan.
                return layouts.Cast<DBDictionaryEntry>().Select(e => (Layout)tr.GetObject(e.Value, OpenMode.ForRead))
                    .Where(l => !l.ModelType).Select(l => l.LayoutName).OrderBy(n => n).ToArray();
            }
        }

        /// <summary>
        /// What the final exporter's ProcessSingleDrawing does with a drawing, less its logging to the WPF debug console
        /// (the view model needs the WPF dispatcher, which Mono lacks): read it, audit it, bind its xrefs, save it.
        /// </summary>
        private static List<string> Process(string path, string exportFolder, XRefProcessingState state, bool stopOnError = false)
        {
            // Every message from the suppressor, binder and exporter goes to this one list through
            // log.Add.
            var log = new List<string>();
            var drawing = new DrawingFile(path);
            using (var db = new Database(false, true))
            using (new AutoCADDialogSuppressor(db, log.Add))
            {
                db.ReadDwgFile(drawing.FilePath, FileOpenMode.OpenForReadAndAllShare, true, "");
                // Audit(true, false) fixes the errors it finds without echoing them.
                db.Audit(true, false);
                // The state passed in collects each xref's result by name, across drawings when
                // the caller shares it; stopOnError decides whether a failure throws.
                XRefBinder.BindAllXRefs(db, false, true, 5, true, state, drawing.FileName, stopOnError, log.Add, C3Dfixers.Civil3DUnitOverride.KeepExisting);
                // Writes one file per layout, named after the drawing and the layout, as the tests
                // check.
                new DrawingExporter(exportFolder, log.Add, stopOnError).SaveAsMultipleLayoutFiles(db, drawing);
            }
            return log;
        }

        [Fact]
        public void FinalExporter_BindsEachDrawingsXrefsAndSavesOneFilePerLayout()
        {
            Harness.NewDrawing();
            string folder = NewFolder(), export = NewFolder();
            string plan = PlanDrawing(folder);
            string other = SaveDrawing(folder, "other.dwg", (db, tr, ms) => Append(tr, ms, new Line(Point3d.Origin, new Point3d(0, 5, 0))));
            // One state serves both drawings, so its results cover the whole batch.
            var state = new XRefProcessingState();

            foreach (string path in new[] { plan, other }) Process(path, export, state);

            // other.dwg has only Layout1, while plan.dwg has Layout1 and Sheet2, giving three
            // files named drawing_layout.
            Assert.Equal(new[] { "other_Layout1.dwg", "plan_Layout1.dwg", "plan_Sheet2.dwg" }, Directory.GetFiles(export).Select(Path.GetFileName).OrderBy(n => n));
            Database sheet = Read(Path.Combine(export, "plan_Sheet2.dwg"));
            // Each per-layout file keeps only its own layout.
            Assert.Equal(new[] { "Sheet2" }, LayoutNames(sheet));
            using (Transaction tr = sheet.TransactionManager.StartTransaction())
            {
                var site = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(sheet.BlockTableId, OpenMode.ForRead))["Site"], OpenMode.ForRead);
                Assert.False(site.IsFromExternalReference);
                // The Site block is now an ordinary block: its first entity is the site's circle
                // and its second the reference to Survey, which is bound as well, down to its one
                // line.
                var bound = site.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).ToArray();
                Assert.IsType<Circle>(bound[0]);
                var survey = (BlockTableRecord)tr.GetObject(((BlockReference)bound[1]).BlockTableRecord, OpenMode.ForRead);
                Assert.Equal("Survey", survey.Name);
                Assert.False(survey.IsFromExternalReference);
                Assert.IsType<Line>(tr.GetObject(survey.Cast<ObjectId>().Single(), OpenMode.ForRead));
            }
            // Only Site is recorded, even though Survey was bound inside it, and other.dwg adds
            // nothing.
            Assert.Equal(new[] { "Site" }, state.XRefResults.Keys);
            Assert.Equal(1, state.GlobalStats.SuccessfullyBound);
            Assert.Equal(BindStatus.Success, state.XRefResults["Site"].Status);
            // FILEDIA reads 1 once processing is over.
            Assert.Equal((short)1, Application.GetSystemVariable("FILEDIA"));
        }

        [Fact]
        public void FinalExporter_DetachesMissingAndUnusedXrefsAndStopsOnOneThatWillNotBind()
        {
            Harness.NewDrawing();
            string folder = NewFolder(), export = NewFolder();
            string broken = Path.Combine(folder, "broken.dwg");
            // A text file under a .dwg name, so the xref to it cannot load.
            File.WriteAllText(broken, "not a drawing");
            // An empty drawing that exists; it is attached below as Unused but never inserted.
            string site = SaveDrawing(folder, "site.dwg", (db, tr, ms) => { });
            string plan = SaveDrawing(folder, "plan.dwg", (db, tr, ms) =>
            {
                // gone.dwg is never written, so this xref is not found.
                Xref(db, tr, ms, Path.Combine(folder, "gone.dwg"), "Gone");
                Xref(db, tr, ms, site, "Unused", inserted: false);
                Xref(db, tr, ms, broken, "Broken");
            });
            var state = new XRefProcessingState();

            List<string> log = Process(plan, export, state);

            Assert.Equal(BindStatus.NotFound, state.XRefResults["Gone"].Status);
            Assert.Equal(BindStatus.Deleted, state.XRefResults["Unused"].Status);
            Assert.Equal(BindStatus.Failed, state.XRefResults["Broken"].Status);
            // All three attached xrefs are counted, whatever their outcome.
            Assert.Equal(3, state.GlobalStats.TotalXRefsFound);
            Assert.Contains(log, l => l.Contains("[Gone] Warning: file not found"));
            using (Transaction tr = Read(Path.Combine(export, "plan_Layout1.dwg")).TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(tr.TransactionManager.Database.BlockTableId, OpenMode.ForRead);
                // The missing xref and the uninserted one are removed from the saved file, while
                // the failed one stays an xref.
                Assert.False(blocks.Has("Gone") || blocks.Has("Unused"));
                Assert.True(((BlockTableRecord)tr.GetObject(blocks["Broken"], OpenMode.ForRead)).IsFromExternalReference);
            }

            // With stopOnError set and a fresh state, the same drawing is expected to throw at the
            // failed bind, naming the component and the xref.
            var stop = Assert.Throws<ProcessingException>(() => Process(plan, NewFolder(), new XRefProcessingState(), stopOnError: true));
            Assert.Equal("XREF Binding", stop.Component);
            Assert.Equal("Broken", stop.FailedItem);
        }

        [Fact]
        public void FinalExporter_SavesBesideTheSourceUnderANewNameAndReportsAFailedSave()
        {
            Harness.NewDrawing();
            string folder = NewFolder();
            string plan = SaveDrawing(folder, "plan.dwg", (db, tr, ms) => { });
            using (Database db = Read(plan))
            {
                // With the export folder the same as the source's, the file is saved as
                // plan_processed.dwg and the source is kept.
                new DrawingExporter(folder).SaveAsSingleFile(db, new DrawingFile(plan));
                Assert.True(File.Exists(Path.Combine(folder, "plan_processed.dwg")));

                string blocked = NewFolder();
                // A directory named plan.dwg takes the place of the file the test expects the save
                // to write in this other folder, so the save fails.
                Directory.CreateDirectory(Path.Combine(blocked, "plan.dwg"));
                // With a null log and stopOnError true, the failure is expected as a
                // ProcessingException naming the step and the file.
                var failed = Assert.Throws<ProcessingException>(() => new DrawingExporter(blocked, null, true).SaveAsSingleFile(db, new DrawingFile(plan)));
                Assert.Equal("File Save", failed.Component);
                Assert.Equal("plan.dwg", failed.FailedItem);
            }
        }

        [Fact]
        public void FinalExporter_ReplacesATextFieldByItsValue()
        {
            Database db = Harness.NewDrawing().Database;
            var layer = new LayerTableRecord { Name = "Kerbs" };
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(layer);
                // Committing gives the layer a handle that the field below can refer to.
                tr.AddNewlyCreatedDBObject(layer, true);
                tr.Commit();
            }
            // A field that reads the layer's Name property, with the object given by its handle
            // value.
            var text = new DBText { TextString = "Name: %<\\AcObjProp Object(%<\\_ObjId " + layer.Handle.Value + ">%).Name>%" };
            Harness.Add(db, text);

            // The field is expected to be replaced by its evaluated text.
            FieldConverter.ConvertAllFields(db);

            Assert.Equal("Name: Kerbs", ModelSpace<DBText>(db).Single().TextString);
        }

        [Fact]
        public void FinalExporter_CopiesSameNamedImagesOfTwoDrawingsUnderTwoNames()
        {
            string a = NewFolder(), b = NewFolder(), export = NewFolder();
            File.WriteAllText(Path.Combine(a, "logo.png"), "a");
            File.WriteAllText(Path.Combine(b, "logo.png"), "b");
            // Both images are named logo.png, and the one in the first folder is made an hour
            // older.
            File.SetLastWriteTime(Path.Combine(a, "logo.png"), System.DateTime.Now.AddHours(-1));
            var copier = new ImageFileCopier(export);

            foreach (string folder in new[] { a, b })
                using (var db = new Database(true, true))
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // CreateImageDictionary returns the image dictionary's id, making the
                        // dictionary if the drawing lacks one.
                        var images = (DBDictionary)tr.GetObject(RasterImageDef.CreateImageDictionary(db), OpenMode.ForWrite);
                        var def = new RasterImageDef { SourceFileName = Path.Combine(folder, "logo.png") };
                        images.SetAt("logo", def);
                        tr.AddNewlyCreatedDBObject(def, true);
                        tr.Commit();
                    }
                    // One copier serves both drawings and copies into one export folder.
                    copier.DiscoverAndCopyImages(db, folder);
                }

            // The first drawing's image keeps its name; the second becomes logo_2.png.
            Assert.Equal("a", File.ReadAllText(Path.Combine(export, "logo.png")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(export, "logo_2.png")));
        }

        [Fact]
        public void ExportLayouts_WritesEachLayoutOfTheOpenDrawingBesideItAndKeepsTheDrawing()
        {
            Harness.NewDrawing();
            string folder = NewFolder();
            // Opening the plan makes it the drawing that ExportLayouts works on.
            Document doc = Application.DocumentManager.Open(PlanDrawing(folder));

            new DaldaVel.ExportTools().ExportLayouts();

            // One file per layout lands beside plan.dwg, and the plan, site and survey files
            // remain.
            Assert.Equal(new[] { "plan.dwg", "plan_Layout1.dwg", "plan_Sheet2.dwg", "site.dwg", "survey.dwg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "Layout1" }, LayoutNames(Read(Path.Combine(folder, "plan_Layout1.dwg"))));
            // The open drawing still has both layouts and its own path.
            Assert.Equal(new[] { "Layout1", "Sheet2" }, LayoutNames(doc.Database));
            Assert.Equal(Path.Combine(folder, "plan.dwg"), doc.Name);

            // A directory takes the name plan_processed.dwg before a second run, which is expected
            // to report an error in the harness output.
            Directory.CreateDirectory(Path.Combine(folder, "plan_processed.dwg"));
            new DaldaVel.ExportTools().ExportLayouts();
            Assert.Contains("Error exporting layouts:", Harness.Output);
        }
    }
}
