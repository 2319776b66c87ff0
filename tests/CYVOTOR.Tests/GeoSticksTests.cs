/*
 * The GeoSticks view model is run with a borehole workbook through connection, worksheet pick,
 * column mapping, validation and confirmation, and then each later job is checked for what it puts
 * in the drawing: COGO points, sticks and labels in a profile view, stick-style library edits, a
 * preview block and the state the drawing keeps. The helpers chain in that order. Connected sets
 * the source and connects, and PickWorksheet repeats the Points tab's steps. Validate and Inserted
 * poll the background jobs, and Confirmed strings the first three together with the confirm
 * command. Every view model made through New goes into one shared static list that is disposed
 * after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using TordeLor.GeoSticks;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>
    /// The GeoSticks palette's jobs, driven through its view model as GeoSticksPaletteSet creates it (its WPF tabs
    /// cannot run here). data/GeoSticksBoreholes.xlsx holds a "Boreholes" sheet (LocationID, Easting, Northing,
    /// Elevation, Depth: BH01 50,5,105,10; BH02 120,-3,102,8; BH03 300,0,100,5) and a "Notes" sheet with a header only.
    /// </summary>
    public class GeoSticksTests : IDisposable
    {
        /// <summary>
        /// It is static so that the static helper New can register view models. xUnit makes a new
        /// instance of the class for each test and calls Dispose after it, which disposes and
        /// empties this list, so no view model outlives its test.
        /// </summary>
        private static readonly List<IDisposable> created = new List<IDisposable>();

        /// <summary>As the palette creates it; disposed after the test so it stops following the drawings of later tests.</summary>
        private static GeoSticksViewModel New()
        {
            var vm = new GeoSticksViewModel();
            created.Add(vm);
            return vm;
        }

        public void Dispose()
        {
            // The view models are disposed before Clear runs, because clearing first would drop
            // them while they are still following drawings.
            created.ForEach(vm => vm.Dispose());
            created.Clear();
        }

        /// <summary>
        /// The workbook is looked up in the data folder next to the built test assembly. The same
        /// full path is later expected back from what the drawing stores.
        /// </summary>
        private static readonly string Workbook = Path.Combine(Path.GetDirectoryName(typeof(GeoSticksTests).Assembly.Location), "data", "GeoSticksBoreholes.xlsx");

        private static GeoSticksViewModel Connected()
        {
            var vm = New();
            // The type is set before the path, and the connect command runs once both are in
            // place. Connect_RefusesABadWorkbookAndANonExcelSource shows that a non-Excel type
            // fails even with this path.
            vm.ConnectionInfo.ConnectionType = ConnectionTypeEnum.EXCEL;
            vm.ConnectionInfo.ConnectionString = Workbook;
            vm.ConnectCommand.Execute(null);
            return vm;
        }

        /// <summary>What the Points tab does when a worksheet is picked.</summary>
        private static void PickWorksheet(GeoSticksViewModel vm, string name)
        {
            // First throws if the connect did not list the named sheet, so a bad connect fails the
            // test here.
            vm.SelectedWorksheet = vm.AvailableWorksheets.First(w => w.WorksheetName == name);
            // This reads the header names from row 1 of the sheet, and they become the choices for
            // every column mapping. For Boreholes, AutoSelectColumns picks the header each role
            // needs, as the point-table test checks.
            List<string> columns = ExcelValidator.ReadColumnHeaders(vm.ConnectionInfo.ConnectionString, name, 1);
            foreach (string column in columns) vm.PointTableDefinition.AvailableColumns.Add(column);
            vm.PointTableDefinition.WorksheetName = name;
            vm.AutoSelectColumns(columns);
            // The preview rows load last, after the worksheet name and the column choices are set.
            vm.LoadPreviewData();
        }

        private static async Task Validate(GeoSticksViewModel vm)
        {
            vm.ValidatePointTableCommand.Execute(null);
            // This polls IsValidating every 10 ms for at most 200 rounds, about two seconds, and
            // returns whether or not validation has finished, which leaves the test's own asserts
            // to decide.
            for (int i = 0; i < 200 && vm.IsValidating; i++) await Task.Delay(10);
        }

        private static async Task Inserted(GeoSticksViewModel vm)
        {
            // This only waits, because the caller starts insertion itself. The loop ends once
            // IsInsertingPoints is false or after about two seconds.
            for (int i = 0; i < 200 && vm.IsInsertingPoints; i++) await Task.Delay(10);
        }

        private static async Task<GeoSticksViewModel> Confirmed()
        {
            GeoSticksViewModel vm = Connected();
            PickWorksheet(vm, "Boreholes");
            await Validate(vm);
            // Confirm can only run after a passed validation. Afterwards the view model is in the
            // DataTables state with the full point table loaded.
            vm.ConfirmPointTableCommand.Execute(null);
            return vm;
        }

        /// <summary>An alignment along X from 0 to 200, and its profile view at (0,500) showing elevations 80 to 120.</summary>
        private static ObjectId AddAlignmentWithProfileView(Document doc, bool withProfileView = true)
        {
            CivilDocument civil = CivilApplication.ActiveDocument;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // A style named Standard is added and the alignment Road is placed on the current
                // layer. One fixed line makes it 200 long, so stations run from 0 to 200 and equal
                // the X coordinate.
                ObjectId alignmentId = Alignment.Create(civil, "Road", ObjectId.Null, doc.Database.Clayer, civil.Styles.AlignmentStyles.Add("Standard"), ObjectId.Null);
                ((Alignment)tr.GetObject(alignmentId, OpenMode.ForWrite)).Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(200, 0, 0));
                if (withProfileView)
                {
                    var view = (ProfileView)tr.GetObject(ProfileView.Create(alignmentId, new Point3d(0, 500, 0)), OpenMode.ForWrite);
                    // A user-specified range fixes the view's lowest elevation at 80, which is the
                    // datum the profile test measures its sticks from.
                    view.ElevationRangeMode = ElevationRangeType.UserSpecified;
                    view.ElevationMin = 80;
                    view.ElevationMax = 120;
                }
                tr.Commit();
                // The alignment id is returned even when no profile view was added.
                return alignmentId;
            }
        }

        private static List<T> ModelSpace<T>(Database db) where T : Autodesk.AutoCAD.DatabaseServices.Entity
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // This lists the model-space entities of type T in the order the block record
                // holds them. Tests index this list, so points[1] is the second point inserted.
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToList();
            }
        }

        [Fact]
        public void Connect_ListsTheWorksheets_KeepsThePathInTheDrawing_AndMovesToThePointTable()
        {
            Harness.NewDrawing();
            GeoSticksViewModel vm = Connected();

            Assert.Equal(ConnectionStateEnum.Connected, vm.ConnectionInfo.ConnectionState);
            Assert.Equal(new[] { "Boreholes", "Notes" }, vm.AvailableWorksheets.Select(w => w.WorksheetName));
            // Notes holds only a header row, so it is listed but marked as not valid.
            Assert.Equal(new[] { true, false }, vm.AvailableWorksheets.Select(w => w.IsValid));
            // A successful connect moves the palette straight to defining the point table.
            Assert.Equal(GeoSticksUIState.DefiningPointTable, vm.CurrentUIState);

            // A palette opened later on the same drawing connects from what the drawing keeps.
            var reopened = New();
            Assert.Equal(Workbook, reopened.ConnectionInfo.ConnectionString);
            Assert.Equal(ConnectionStateEnum.Connected, reopened.ConnectionInfo.ConnectionState);
            Assert.Equal(GeoSticksUIState.DefiningPointTable, reopened.CurrentUIState);
        }

        [Fact]
        public void Connect_RefusesABadWorkbookAndANonExcelSource()
        {
            Harness.NewDrawing();
            // A text file with an .xlsx name gives a path that exists but cannot be read as a
            // workbook.
            string bad = Path.Combine(Path.GetTempPath(), "GeoSticksBad.xlsx");
            File.WriteAllText(bad, "not a workbook");
            var vm = New();
            vm.ConnectionInfo.ConnectionType = ConnectionTypeEnum.EXCEL;
            vm.ConnectionInfo.ConnectionString = bad;
            vm.ConnectCommand.Execute(null);

            Assert.Equal(ConnectionStateEnum.Error, vm.ConnectionInfo.ConnectionState);
            Assert.Equal(GeoSticksUIState.DefiningConnection, vm.CurrentUIState);
            Assert.Contains("No readable worksheet", vm.ConsoleOutput);
            // A failed connect leaves no ConnectionInfo entry under CYVOTOR_GeoSticks in the
            // drawing.
            Assert.Null(C3Dxdata.GetSubXdataDictionary("CYVOTOR_GeoSticks", "ConnectionInfo", false));

            // The good workbook under the SqliteLocal type still fails, and no worksheets are
            // listed.
            vm.ConnectionInfo.ConnectionType = ConnectionTypeEnum.SqliteLocal;
            vm.ConnectionInfo.ConnectionString = Workbook;
            vm.ConnectCommand.Execute(null);
            Assert.Equal(ConnectionStateEnum.Error, vm.ConnectionInfo.ConnectionState);
            Assert.Empty(vm.AvailableWorksheets);
        }

        [Fact]
        public async Task PointTable_MapsValidatesAndConfirmsTheColumns_ThenInsertsLockedCogoPoints()
        {
            Document doc = Harness.NewDrawing();
            GeoSticksViewModel vm = Connected();
            PickWorksheet(vm, "Boreholes");
            Assert.Equal(new[] { "LocationID", "Easting", "Northing", "Elevation", "Depth" }, new[] {
                vm.PointTableDefinition.LocationIdColumn, vm.PointTableDefinition.EastingColumn, vm.PointTableDefinition.NorthingColumn,
                vm.PointTableDefinition.CollarElevationColumn, vm.PointTableDefinition.DepthColumn });
            // Confirm stays off until a validation has passed.
            Assert.False(vm.ConfirmPointTableCommand.CanExecute(null));
            // The Insert button holds the command it read when the palette was made, and follows its CanExecuteChanged.
            var insert = vm.InsertPointsToDrawingCommand;
            bool insertChanged = false;
            insert.CanExecuteChanged += (s, e) => insertChanged = true;

            await Validate(vm);
            Assert.True(vm.ValidationResult.IsValid);
            Assert.True(vm.ConfirmPointTableCommand.CanExecute(null));
            vm.ConfirmPointTableCommand.Execute(null);
            Assert.Equal(GeoSticksUIState.DataTables, vm.CurrentUIState);
            // These are the three Boreholes rows: BH01, BH02 and BH03.
            Assert.Equal(3, vm.FullPointData.Rows.Count);
            // Confirming must both enable Insert and raise CanExecuteChanged on the command object
            // read earlier; otherwise the palette's button would stay disabled.
            Assert.True(insertChanged && insert.CanExecute(null));

            insert.Execute(null);
            await Inserted(vm);
            Assert.Equal("Inserted 3, Updated 0, Skipped 0, Errors 0", vm.InsertionStatusMessage);
            List<CogoPoint> points = ModelSpace<CogoPoint>(doc.Database);
            Assert.Equal(new[] { "BH01", "BH02", "BH03" }, points.Select(p => p.PointName));
            Assert.All(points, p => Assert.True(p.IsLocked));
            // BH02's Easting 120, Northing -3 and Elevation 102 give its location. Its description
            // is the prefix GeoSticks_ followed by the location ID.
            Assert.Equal(new Point3d(120, -3, 102), points[1].Location);
            Assert.Equal("GeoSticks_BH02", points[1].RawDescription);

            // A second run finds them all in place; the refresh counts them.
            vm.InsertPointsToDrawingCommand.Execute(null);
            await Inserted(vm);
            Assert.Equal("Inserted 0, Updated 0, Skipped 3, Errors 0", vm.InsertionStatusMessage);
            vm.RefreshInsertedPointsCommand.Execute(null);
            Assert.Equal("3 of 3 points exist (all at correct location)", vm.InsertionStatusMessage);
        }

        [Fact]
        public async Task PointTable_AMissingColumnFailsValidation_AndKeepsConfirmOff()
        {
            Harness.NewDrawing();
            GeoSticksViewModel vm = Connected();
            PickWorksheet(vm, "Boreholes");
            // This is a depth column name that no header in the sheet carries.
            vm.PointTableDefinition.DepthColumn = "TotalDepth";

            await Validate(vm);

            Assert.False(vm.ValidationResult.IsValid);
            // The error names the unmatched column, the validation panel opens to show it, and
            // confirm stays off.
            Assert.Equal(new[] { "Column 'TotalDepth' not found in data." }, vm.ValidationResult.Errors);
            Assert.True(vm.ShowValidationPanel);
            Assert.False(vm.ConfirmPointTableCommand.CanExecute(null));
        }

        [Fact]
        public async Task ProfileView_ProjectsTheSelectedBoreholesAsSticksWithLabels_Once()
        {
            Document doc = Harness.NewDrawing();
            AddAlignmentWithProfileView(doc);
            GeoSticksViewModel vm = await Confirmed();
            // Alignments that have a profile view fill the tree, and here there is one of each.
            vm.RefreshAlignmentsCommand.Execute(null);
            ProfileViewNode view = vm.AlignmentProfileViewTree.Single().ProfileViews.Single();

            // Picking a view switches to adding mode and gives each borehole a station on its
            // alignment. Eastings 50 and 120 fall on the 0-to-200 line, but BH03's 300 does not,
            // so its station is null.
            vm.OnProfileViewSelectionChanged(new List<ProfileViewNode> { view });
            Assert.True(vm.IsAddingMode);
            Assert.Equal(new double?[] { 50, 120, null }, vm.AvailableGeoSticksPoints.Select(p => p.Station));
            // The view's lowest elevation, 80, comes from the range set in
            // AddAlignmentWithProfileView.
            Assert.Equal(80, vm.ProfileViewElevationMin);
            vm.SelectAllPointsCommand.Execute(null);
            Assert.True(vm.AddToProfileViewCommand.CanExecute(null));
            vm.AddToProfileViewCommand.Execute(null);

            // BH03 lies beyond the end of the alignment, so it has no station and is not drawn.
            Assert.Contains("Added: 2", vm.ConsoleOutput);
            Assert.Contains("WARNING:   BH03: No station value", vm.ConsoleOutput);
            // Worked trace for BH01: station 50 gives x 50. Its collar at 105 is 25 above the 80
            // datum, so the top is at y 500 + 25 = 525, and a depth of 10 puts the bottom at 515.
            Polyline stick = ModelSpace<Polyline>(doc.Database).First();
            Assert.Equal("GeoSticks", stick.Layer);
            Assert.Equal(new Point2d(50, 525), stick.GetPoint2dAt(0));
            Assert.Equal(new Point2d(50, 515), stick.GetPoint2dAt(1));
            // There is one text label for each drawn stick, carrying its location ID.
            Assert.Equal(new[] { "BH01", "BH02" }, ModelSpace<DBText>(doc.Database).Select(t => t.TextString));
            Assert.True(vm.IsViewingMode);
            Assert.Equal(new[] { "BH01", "BH02" }, vm.CurrentGeoSticks.Select(g => g.LocationId));

            // The palette goes back to adding mode with the same boreholes selected. Adding again
            // leaves the count at two, so sticks already drawn are not duplicated.
            vm.IsAddingMode = true;
            vm.AddToProfileViewCommand.Execute(null);
            Assert.Equal(2, ModelSpace<Polyline>(doc.Database).Count);
        }

        [Fact]
        public async Task ProfileView_WithNoProfileViewThereIsNothingToAddTo()
        {
            Document doc = Harness.NewDrawing();
            AddAlignmentWithProfileView(doc, withProfileView: false);
            GeoSticksViewModel vm = await Confirmed();
            vm.RefreshAlignmentsCommand.Execute(null);

            // An alignment without a profile view is left out of the tree, so nothing can be
            // picked and adding stays disabled.
            Assert.Empty(vm.AlignmentProfileViewTree);
            Assert.False(vm.AddToProfileViewCommand.CanExecute(null));
            // Switching to viewing mode with no view selected only logs a warning.
            vm.IsViewingMode = true;
            Assert.Contains("WARNING: No profile view selected", vm.ConsoleOutput);
        }

        [Fact]
        public void StickStyles_CreateRenameDuplicateDeleteInTheLibrary_AndSaveTheEditedStyle()
        {
            Harness.NewDrawing();
            string library = Path.Combine(Path.GetTempPath(), "GeoSticksStyles.xml");
            // A new library holds one style, Default.
            GeoSticksStyleLibrary.CreateNewLibrary(library);
            var vm = New();
            // The command is read before the path is set, as the palette's button does. Setting
            // StyleLibraryPath must then raise its CanExecuteChanged and enable it.
            var validate = vm.ValidateStyleLibraryCommand;
            bool validateChanged = false;
            validate.CanExecuteChanged += (s, e) => validateChanged = true;
            vm.StyleLibraryPath = library;
            Assert.True(validateChanged && validate.CanExecute(null));
            validate.Execute(null);
            Assert.Equal(new[] { "Default" }, vm.AvailableStickStyles);

            // The palette asks for the names in a WPF dialog; the library does the work behind it.
            GeoSticksStyleLibrary.AddStickStyle(library, "Clay");
            GeoSticksStyleLibrary.RenameStickStyle(library, "Clay", "Sand");
            GeoSticksStyleLibrary.DuplicateStickStyle(library, "Sand", "Gravel");
            GeoSticksStyleLibrary.DeleteStickStyle(library, "Default");
            // Validating again rereads the file: Clay became Sand, Sand was copied to Gravel and
            // Default was removed. That leaves Sand and Gravel, with the first one selected.
            vm.ValidateStyleLibraryCommand.Execute(null);
            Assert.Equal(new[] { "Sand", "Gravel" }, vm.AvailableStickStyles);
            Assert.Equal("Sand", vm.SelectedStickStyle);

            // This adds a Text component to the selected style's header and makes it the selected
            // header component. The {LocationId} in its label is filled with each borehole's ID,
            // as the preview test shows.
            vm.CreateHeaderComponentCommand.Execute("Text");
            ((TextComponent)vm.SelectedHeaderComponent).Label = "BH {LocationId}";
            Assert.True(vm.SaveStickStyleCommand.CanExecute(null));
            // Saving writes the edited header into the Sand style in the library file and clears
            // the unsaved flag.
            vm.SaveStickStyleCommand.Execute(null);
            Assert.False(vm.HasUnsavedChanges);
            var saved = (TextComponent)GeoSticksStyleLibrary.LoadComponents(library, "Sand", "Header").Single();
            Assert.Equal("BH {LocationId}", saved.Label);

            // Deleting a style the library does not have throws instead of doing nothing.
            Assert.Throws<InvalidOperationException>(() => GeoSticksStyleLibrary.DeleteStickStyle(library, "Missing"));
            // A path with no file behind it leaves the palette without a library.
            vm.StyleLibraryPath = library + ".missing";
            vm.ValidateStyleLibraryCommand.Execute(null);
            Assert.Equal("Library file not found", vm.StyleLibraryStatusMessage);
            Assert.False(vm.HasStyleLibrary);
        }

        [Fact]
        public async Task PreviewBlock_DrawsTheSelectedStyleForTheSelectedBorehole_AndClearsIt()
        {
            Document doc = Harness.NewDrawing();
            GeoSticksViewModel vm = await Confirmed();
            string library = Path.Combine(Path.GetTempPath(), "GeoSticksPreview.xml");
            GeoSticksStyleLibrary.CreateNewLibrary(library);
            vm.StyleLibraryPath = library;
            vm.ValidateStyleLibraryCommand.Execute(null);
            // The new library's Default style is the one being edited, which is why the preview
            // block is named GEOSTICK_PREVIEW_Default.
            vm.CreateHeaderComponentCommand.Execute("Text");
            ((TextComponent)vm.SelectedHeaderComponent).Label = "BH {LocationId}";
            // A second header component, a line, is added so that the block can be checked for
            // both kinds.
            vm.CreateHeaderComponentCommand.Execute("Line");

            vm.RefreshPreviewGeoSticksCommand.Execute(null);
            Assert.Equal(new[] { "BH01", "BH02", "BH03" }, vm.AvailablePreviewGeoSticks.Select(g => g.Name));
            // Selecting BH02 builds the preview block for that borehole and places one reference
            // to it in model space.
            vm.SelectedPreviewGeoStick = vm.AvailablePreviewGeoSticks[1];

            Assert.True(vm.HasPreviewBlock);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var block = (BlockTableRecord)tr.GetObject(blocks["GEOSTICK_PREVIEW_Default"], OpenMode.ForRead);
                List<DBObject> parts = block.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).ToList();
                // This is the label BH {LocationId} with BH02 filled in.
                Assert.Equal("BH BH02", parts.OfType<MText>().Single().Contents);
                Assert.Single(parts.OfType<Line>());
            }
            Assert.Single(ModelSpace<BlockReference>(doc.Database));

            // Clearing erases both the reference and the block definition.
            vm.ClearPreviewBlockCommand.Execute(null);
            Assert.False(vm.HasPreviewBlock);
            Assert.Empty(ModelSpace<BlockReference>(doc.Database));
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.False(((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead)).Has("GEOSTICK_PREVIEW_Default"));
            }
        }

        [Fact]
        public async Task Settings_ReloadVerifyAndResetTheStateKeptInTheDrawing()
        {
            Document doc = Harness.NewDrawing();
            GeoSticksViewModel fresh = New();
            // On a drawing with no stored GeoSticks state, the check reports that the master
            // dictionary is missing.
            fresh.VerifyXDataPersistenceCommand.Execute(null);
            Assert.Contains("ERROR: Master XData dictionary not found!", fresh.ConsoleOutput);

            // The confirmed view model's state is stored in this drawing. The view model itself is
            // not used again and is disposed with the rest.
            await Confirmed();
            string drawing = Path.Combine(Path.GetTempPath(), "GeoSticksSettings.json");
            // The drawing is saved under a temporary path and then opened as a separate document,
            // so the next view model has only what the saved drawing kept.
            doc.Database.SaveAs(drawing, DwgVersion.Current);

            Harness.NewDrawing();
            Application.DocumentManager.Open(drawing);
            var vm = New();
            // The new view model restores the confirmed state, worksheet and three rows from the
            // opened drawing.
            Assert.Equal(GeoSticksUIState.DataTables, vm.CurrentUIState);
            Assert.Equal("Boreholes", vm.PointTableDefinition.WorksheetName);
            Assert.Equal(3, vm.FullPointData.Rows.Count);

            vm.VerifyXDataPersistenceCommand.Execute(null);
            Assert.Contains("Found PointTableDefinition sub-dictionary", vm.ConsoleOutput);
            // The stored connection string is the workbook path.
            Assert.Contains("Value (String): " + Workbook, vm.ConsoleOutput);

            // Reset returns the palette to the connection step and disconnects. Reloading from the
            // drawing's data then reconnects it and goes back to the tables.
            vm.ResetToConnectionCommand.Execute(null);
            Assert.Equal(GeoSticksUIState.DefiningConnection, vm.CurrentUIState);
            Assert.Equal(ConnectionStateEnum.Disconnected, vm.ConnectionInfo.ConnectionState);
            vm.ReloadXDataCommand.Execute(null);
            Assert.Equal(ConnectionStateEnum.Connected, vm.ConnectionInfo.ConnectionState);
            Assert.Equal(GeoSticksUIState.DataTables, vm.CurrentUIState);
        }
    }
}
