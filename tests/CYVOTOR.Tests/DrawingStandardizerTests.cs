/*
 * Each test runs on two drawings that the constructor saves into a temporary folder of its own.
 * The standard holds the target layer and styles, and the source's layers and styles are used by
 * four lines, a text, a dimension and an MLeader. The tests drive DrawingStandardizerViewModel in
 * this order: set the standard path, add the source, call LoadDrawings, build mappings, then save,
 * load or apply them. They check the view model's lists and status text, or the source file
 * written back to disk. xUnit builds a fresh instance for each test, so every test gets freshly
 * saved files, and Dispose removes the folder afterwards.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using TordeLor.DrawingStandardizer;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>The drawing standardizer's jobs, driven through its view model as its palette creates it, on drawings saved to disk.</summary>
    public class DrawingStandardizerTests : System.IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) for each instance keeps concurrent
        /// tests from sharing or deleting each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cyvotor-standardizer-" + System.Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both paths are assigned inside the SaveAs calls in the constructor, which readonly
        /// fields allow.
        /// </summary>
        private readonly string standardPath, sourcePath;

        public DrawingStandardizerTests()
        {
            Directory.CreateDirectory(folder);
            Harness.NewDrawing();

            // The standard: layer A-WALL (red), text style Arial, dim style DIM-100, MLeader style Notes
            var standard = new Database(true, true);
            using (Transaction tr = standard.TransactionManager.StartTransaction())
            {
                AddRecord(tr, standard.LayerTableId, new LayerTableRecord { Name = "A-WALL", Color = Color.FromColorIndex(ColorMethod.ByAci, 1) });
                AddRecord(tr, standard.TextStyleTableId, new TextStyleTableRecord { Name = "Arial" });
                AddRecord(tr, standard.DimStyleTableId, new DimStyleTableRecord { Name = "DIM-100" });
                // MLeader styles live in a dictionary, not a symbol table, so AddRecord cannot add
                // them; PostMLeaderStyleToDb files the style under the given name and returns its
                // id.
                new MLeaderStyle().PostMLeaderStyleToDb(standard, "Notes");
                tr.Commit();
            }
            standard.SaveAs(standardPath = Path.Combine(folder, "standard.dwg"), DwgVersion.Current);

            // The source: two lines on Walls, one on A-WALL (green), one on Hatch-1; a text, a dimension and an MLeader in old styles
            var source = new Database(true, true);
            using (Transaction tr = source.TransactionManager.StartTransaction())
            {
                // A-WALL exists in both drawings under different colour indexes, so loading
                // auto-matches it by name and applying must replace the source's 3 with the
                // standard's 1.
                AddRecord(tr, source.LayerTableId, new LayerTableRecord { Name = "A-WALL", Color = Color.FromColorIndex(ColorMethod.ByAci, 3) });
                ObjectId walls = AddRecord(tr, source.LayerTableId, new LayerTableRecord { Name = "Walls" });
                ObjectId hatch = AddRecord(tr, source.LayerTableId, new LayerTableRecord { Name = "Hatch-1" });
                ObjectId text = AddRecord(tr, source.TextStyleTableId, new TextStyleTableRecord { Name = "OldText" });
                ObjectId dim = AddRecord(tr, source.DimStyleTableId, new DimStyleTableRecord { Name = "OldDim" });
                ObjectId notes = new MLeaderStyle().PostMLeaderStyleToDb(source, "OldNotes");
                // The A-WALL record's id was not kept when it was added, so it is looked up by
                // name for the third line.
                var layers = (LayerTable)tr.GetObject(source.LayerTableId, OpenMode.ForRead);
                AddEntity(tr, source, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)) { LayerId = walls });
                // Two lines on Walls give the occurrence count of 2 that the first test expects;
                // after mapping, A-WALL holds them plus its own line, 3 in all.
                AddEntity(tr, source, new Line(new Point3d(0, 5, 0), new Point3d(10, 5, 0)) { LayerId = walls });
                AddEntity(tr, source, new Line(new Point3d(0, 9, 0), new Point3d(10, 9, 0)) { LayerId = layers["A-WALL"] });
                // No explicit mapping covers Hatch-1, so this line stays where it is unless the
                // wildcard "*-1" catches it.
                AddEntity(tr, source, new Line(new Point3d(0, 7, 0), new Point3d(10, 7, 0)) { LayerId = hatch });
                AddEntity(tr, source, new DBText { TextString = "Room", TextStyleId = text });
                // The empty text string leaves the dimension showing its measured value; only its
                // style matters here.
                AddEntity(tr, source, new AlignedDimension(new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(5, -2, 0), "", dim));
                AddEntity(tr, source, new MLeader { MLeaderStyle = notes });
                tr.Commit();
            }
            // ApplyStandards writes its changes back to this same file, which the apply test
            // reopens.
            source.SaveAs(sourcePath = Path.Combine(folder, "source.dwg"), DwgVersion.Current);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private static ObjectId AddRecord(Transaction tr, ObjectId tableId, SymbolTableRecord record)
        {
            // The table must be open for write before Add; AddNewlyCreatedDBObject then hands the
            // record to the transaction so the commit keeps it.
            var table = (SymbolTable)tr.GetObject(tableId, OpenMode.ForWrite);
            ObjectId id = table.Add(record);
            tr.AddNewlyCreatedDBObject(record, true);
            return id;
        }

        private static void AddEntity(Transaction tr, Database db, Entity entity)
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            ms.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }

        /// <summary>The view model with both drawings chosen and read, as the Drawings tab leaves it.</summary>
        private DrawingStandardizerViewModel ReadDrawings()
        {
            // The standard path and the source must both be set before LoadDrawings, which reads
            // both files.
            var vm = new DrawingStandardizerViewModel { StandardDrawingPath = standardPath };
            vm.AddSourceDrawing(sourcePath);
            vm.LoadDrawings();
            return vm;
        }

        /// <summary>Maps Walls to A-WALL and each old style to the standard one, as the tabs do.</summary>
        private static void MapAll(DrawingStandardizerViewModel vm)
        {
            // Each step puts the items picked by name into the selection, sets the target name,
            // then calls the matching Map method, one step per tab.
            vm.SelectedSourceLayers = vm.SourceLayers.Where(l => l.Name == "Walls").ToList();
            vm.SelectedTargetLayer = "A-WALL";
            vm.MapSelectedLayers();
            vm.SelectedSourceTextStyles = vm.SourceTextStyles.Where(s => s.Name == "OldText").ToList();
            vm.SelectedTargetTextStyle = "Arial";
            vm.MapSelectedTextStyles();
            vm.SelectedSourceDimStyles = vm.SourceDimStyles.Where(s => s.Name == "OldDim").ToList();
            vm.SelectedTargetDimStyle = "DIM-100";
            vm.MapSelectedDimStyles();
            vm.SelectedSourceMLeaderStyles = vm.SourceMLeaderStyles.Where(s => s.Name == "OldNotes").ToList();
            vm.SelectedTargetMLeaderStyle = "Notes";
            vm.MapSelectedMLeaderStyles();
        }

        /// <summary>
        /// Casts the opened object; a wrong type argument ends in an InvalidCastException.
        /// </summary>
        private static T Read<T>(Transaction tr, ObjectId id) where T : DBObject => (T)tr.GetObject(id, OpenMode.ForRead);

        [Fact]
        public void LoadDrawings_ListsSourceItemsWithTheirUseAndAutoMatchesStandardNames()
        {
            DrawingStandardizerViewModel vm = ReadDrawings();
            // Four layers: the default 0 plus A-WALL, Walls and Hatch-1.
            Assert.StartsWith("Read 1 source drawing(s): 4 layers", vm.StatusMessage);
            Assert.Equal(2, vm.SourceLayers.Single(l => l.Name == "Walls").OccurrenceCount);
            // The colour is shown as the source's own ACI index, 3, not the standard's.
            Assert.Equal("3", vm.SourceLayers.Single(l => l.Name == "A-WALL").Color);
            Assert.Equal(1, vm.SourceTextStyles.Single(s => s.Name == "OldText").OccurrenceCount);
            Assert.Equal(1, vm.SourceDimStyles.Single(s => s.Name == "OldDim").OccurrenceCount);
            Assert.Equal(1, vm.SourceMLeaderStyles.Single(s => s.Name == "OldNotes").OccurrenceCount);
            Assert.Contains("Arial", vm.StandardTextStyles);
            LayerMapping auto = vm.LayerMappings.Single(m => m.SourceLayerName == "A-WALL");
            Assert.True(auto.IsAutoMatched);
            // Walls has no layer of the same name in the standard, so nothing maps it until MapAll
            // does.
            Assert.DoesNotContain(vm.LayerMappings, m => m.SourceLayerName == "Walls");

            MapAll(vm);
            Assert.Equal("A-WALL", vm.LayerMappings.Single(m => m.SourceLayerName == "Walls").TargetLayerName);
            Assert.Equal("Arial", vm.TextStyleMappings.Single(m => m.SourceStyleName == "OldText").TargetStyleName);
        }

        [Fact]
        public void SaveAndLoadConfiguration_BringsBackTheStandardDrawingAndMappings()
        {
            DrawingStandardizerViewModel vm = ReadDrawings();
            MapAll(vm);
            string config = Path.Combine(folder, "mapping.json");
            vm.SaveConfiguration(config);

            // A fresh view model that never read the drawings gets the standard path and all four
            // mapping lists from the file alone.
            var loaded = new DrawingStandardizerViewModel();
            loaded.LoadConfiguration(config);

            Assert.Equal("Mappings loaded from " + config, loaded.StatusMessage);
            Assert.Equal(standardPath, loaded.StandardDrawingPath);
            // The tuples are compared in sequence, so the loaded layer mappings must keep the
            // saved order as well as their auto-match flags.
            Assert.Equal(vm.LayerMappings.Select(m => (m.SourceLayerName, m.TargetLayerName, m.IsAutoMatched)),
                loaded.LayerMappings.Select(m => (m.SourceLayerName, m.TargetLayerName, m.IsAutoMatched)));
            Assert.Equal("DIM-100", loaded.DimStyleMappings.Single(m => m.SourceStyleName == "OldDim").TargetStyleName);
            Assert.Equal("Arial", loaded.TextStyleMappings.Single(m => m.SourceStyleName == "OldText").TargetStyleName);
            Assert.Equal("Notes", loaded.MLeaderStyleMappings.Single(m => m.SourceStyleName == "OldNotes").TargetStyleName);
        }

        [Fact]
        public void ApplyStandards_MovesObjectsOntoTheStandardLayersAndStylesAndSavesTheDrawing()
        {
            DrawingStandardizerViewModel vm = ReadDrawings();
            MapAll(vm);

            vm.ApplyStandards();

            // Database(false, true) starts empty so that ReadDwgFile can fill it; shared read
            // access leaves the file open to others.
            var db = new Database(false, true);
            db.ReadDwgFile(sourcePath, FileOpenMode.OpenForReadAndAllShare, true, "");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var entities = Read<BlockTableRecord>(tr, SymbolUtilityServices.GetBlockModelSpaceId(db)).Cast<ObjectId>().Select(id => Read<Entity>(tr, id)).ToList();
                // Lines come in model-space order, the order the constructor appended them: both
                // Walls lines and the A-WALL line end up on A-WALL, and the Hatch-1 line is
                // untouched.
                Assert.Equal(new[] { "A-WALL", "A-WALL", "A-WALL", "Hatch-1" }, entities.OfType<Line>().Select(l => l.Layer));
                Assert.Equal("Arial", Read<TextStyleTableRecord>(tr, entities.OfType<DBText>().Single().TextStyleId).Name);
                Assert.Equal("DIM-100", Read<DimStyleTableRecord>(tr, entities.OfType<AlignedDimension>().Single().DimensionStyle).Name);
                Assert.Equal("Notes", Read<MLeaderStyle>(tr, entities.OfType<MLeader>().Single().MLeaderStyle).Name);
                var layers = Read<LayerTable>(tr, db.LayerTableId);
                // Index 1 is the standard's colour, replacing the source's 3.
                Assert.Equal(1, Read<LayerTableRecord>(tr, layers["A-WALL"]).Color.ColorIndex);
            }
            // The source lists are refreshed after applying: the 2 moved lines plus the one
            // already there make 3.
            Assert.Equal(3, vm.SourceLayers.Single(l => l.Name == "A-WALL").OccurrenceCount);
            // The 5 objects are the two Walls lines, the text, the dimension and the MLeader; the
            // lines already on A-WALL or on Hatch-1 are not counted.
            Assert.Equal("Standards applied to 1 drawing(s), 5 object(s) changed", vm.StatusMessage);
        }

        [Fact]
        public void Mappings_WildcardsCountAndApplyAutoMatchesStayAndAMissingStandardDrawingIsRefused()
        {
            DrawingStandardizerViewModel vm = ReadDrawings();
            LayerMapping auto = vm.LayerMappings.Single(m => m.SourceLayerName == "A-WALL");
            // An auto-matched mapping is expected to survive RemoveMapping.
            vm.RemoveMapping(auto);
            Assert.Contains(auto, vm.LayerMappings);

            // Of the four layers only Hatch-1 ends in "-1", so the wildcard matches one.
            vm.WildcardPattern = "*-1";
            vm.SelectedTargetLayer = "A-WALL";
            vm.AddWildcardLayerMapping();
            LayerMapping wildcard = vm.LayerMappings.Single(m => m.IsWildcard);
            Assert.Equal(1, wildcard.MatchedCount);

            // The file's contents before applying, kept to show that a refused run leaves the
            // source untouched.
            string before = File.ReadAllText(sourcePath);
            vm.StandardDrawingPath = Path.Combine(folder, "missing.dwg");
            vm.ApplyStandards();
            Assert.Equal("Standard drawing not found: " + vm.StandardDrawingPath, vm.StatusMessage);
            Assert.Equal(before, File.ReadAllText(sourcePath));
            // LoadDrawings is expected to refuse the missing standard too.
            vm.LoadDrawings();
            Assert.StartsWith("Standard drawing not found", vm.StatusMessage);

            vm.StandardDrawingPath = standardPath;
            // Only the auto-match and the wildcard remain, so only the Hatch-1 line moves, which
            // is 1 object; the line already on A-WALL needs no change.
            vm.ApplyStandards();
            Assert.Equal("Standards applied to 1 drawing(s), 1 object(s) changed", vm.StatusMessage);
            Assert.DoesNotContain(vm.SourceLayers, l => l.Name == "Hatch-1" && l.OccurrenceCount > 0);
        }
    }
}
