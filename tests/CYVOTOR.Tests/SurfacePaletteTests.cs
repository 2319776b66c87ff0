/*
 * Tests for the stage-storage, batch-volume, surface-statistics and surface-panel palettes, each
 * driven through a view model created after the drawing is set up and disposed at the end.
 * Surfaces, volume surfaces and the model-space query come from SurfaceToolsTests through the
 * static using. The stage-storage tests answer the surface pick and the polyline pick in that
 * order, then step the view model through its numbered steps.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using DaldaVel.BatchVolumesSurfaces;
using DaldaVel.CalcStageStorage;
using TordeLor.SurfacePanel;
using TordeLor.SurfaceStats;
using Xunit;
using static CYVOTOR.Tests.SurfaceToolsTests;

namespace CYVOTOR.Tests
{
    /// <summary>The surface palettes' jobs, driven through their view models as the palettes create them.</summary>
    public class SurfacePaletteTests
    {
        /// <summary>A bowl 0 deep at (50, 50), rising r²/250, and a square polyline at elevation 5 around it (40 from the centre).</summary>
        private static (TinSurface, string) Basin(Database db)
        {
            // The depth is r²/250 around (50, 50). It reaches 5 at r² = 1250 (r ≈ 35.4), inside
            // the square, so water up to the polyline's elevation stays within it.
            TinSurface basin = Surface(db, "Basin", (x, y) => ((x - 50) * (x - 50) + (y - 50) * (y - 50)) / 250, 100, 5);
            var square = new Polyline { Closed = true, Elevation = 5 };
            // Appending at NumberOfVertices keeps the four corners in the listed order.
            foreach (var (x, y) in new[] { (10, 10), (90, 10), (90, 90), (10, 90) }) square.AddVertexAt(square.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            // The polyline's handle is returned as text, ready to be queued as the answer to the
            // polyline prompt.
            return (basin, Harness.Add(db, square));
        }

        [Fact]
        public void StageStorage_GeneratesTheStages_ReadsTheLegend_AndPlacesTheResultsAsATable()
        {
            Document doc = Harness.NewDrawing();
            var (basin, square) = Basin(doc.Database);
            var vm = new CalcStageStorageViewModel();

            // Two answers are queued for the two calls that follow: the surface handle for
            // PickBasinSurfaceFromModel, then the square's handle for GetBasinPolyline.
            Harness.Answer(basin.Handle.ToString(), square);
            vm.PickBasinSurfaceFromModel();
            vm.GetBasinPolyline();
            Assert.Equal(0.1m, vm.StorageIntervalDecimal);
            vm.StorageIntervalDecimal = 1;
            // With interval 1, the stages run from the polyline's elevation 5 down to the bowl's
            // lowest point 0.
            Assert.Equal(new[] { 5.0, 4, 3, 2, 1, 0 }, vm.StorageIntervals);
            vm.GenerateStageStorage();
            vm.GetElevationTableData();

            // Water 5 deep at the centre over a bowl rising r²/250: the pond is r² < 1250, holding 3125π.
            Assert.Equal(new[] { 5.0, 4, 3, 2, 1 }, vm.StorageCalcs.Select(c => c.ElevationRangeTop));
            // At stage 5 the area is π × 1250. The volume is the integral of (5 − r²/250) × 2πr dr
            // up to r² = 1250, which is 2π(3125 − 1562.5) = 3125π. The 2% margin allows for the
            // faceted TIN.
            Assert.Equal(1250 * Math.PI, vm.StorageCalcs[0].CalcAreaCumulative, 1250 * Math.PI * 0.02);
            Assert.Equal(3125 * Math.PI, vm.StorageCalcs[0].CalcVolumeCumulative, 3125 * Math.PI * 0.02);
            // The lowest band holds water up to 1, over r² < 250: 2π(125 − 62.5) = 125π = π × 250
            // / 2. A wider 10% margin is allowed on this small volume.
            Assert.Equal(Math.PI * 250 / 2, vm.StorageCalcs[4].CalcVolume, Math.PI * 250 / 2 * 0.1);
            Assert.True(vm.Step5TableDataAquired);
            // After generating and reading the legend, only Basin remains in the drawing and no
            // legend table is left behind, yet the table data counts as acquired.
            Assert.Equal(new[] { "Basin" }, CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => ((Surface)id.GetObject(OpenMode.ForRead)).Name));
            Assert.Empty(CivilApplication.ActiveDocument.GetLegendTableIds());

            Harness.Answer("200,0");
            vm.PlaceResultsAsTable();

            Table table = Assert.Single(ModelSpace<Table>(doc.Database));
            // Seven rows: the title in row 0, the headers in row 1, and the five stages 5..1 in
            // rows 2 to 6.
            Assert.Equal(7, table.Rows.Count);
            Assert.Equal("STAGE STORAGE - SSname", table.Cells[0, 0].Value);
            Assert.Equal("5", table.Cells[2, 0].Value);
            Assert.Equal(vm.StorageCalcs[0].CalcVolumeCumulative.ToString(), table.Cells[2, 4].Value);
            vm.Dispose();
        }

        [Fact]
        public void StageStorage_RefusesAMissingSurface_AnIntervalOutOfRange_AndAMissingLegendTable()
        {
            Document doc = Harness.NewDrawing();
            var (basin, square) = Basin(doc.Database);
            var vm = new CalcStageStorageViewModel();

            // Called before any surface is picked, to show that no legend table exists yet.
            vm.GetElevationTableData();
            Assert.StartsWith("No Elevation Legend Table found", vm.StatusMessage);
            Assert.False(vm.Step5TableDataAquired);

            Harness.Answer("*cancel*");
            vm.PickBasinSurfaceFromModel();
            Assert.Equal("No Basin Surface Selected", vm.StatusMessage);
            Assert.False(vm.Step2Enabled);

            // Nothing has been picked, so there are no intervals to calculate with.
            vm.GenerateStageStorage();
            Assert.Equal("Not enough Storage Intervals to Calculate Stage Storage", vm.StatusMessage);

            Harness.Answer(basin.Handle.ToString(), square);
            vm.PickBasinSurfaceFromModel();
            vm.GetBasinPolyline();
            // A zero interval is refused, and step 4 stays disabled.
            vm.StorageIntervalDecimal = 0;
            Assert.Equal("Storage Interval out of range", vm.Step3Text);
            Assert.False(vm.Step4Enabled);
            vm.Dispose();
        }

        [Fact]
        public void BatchVolumeSurfaces_CreatesAVolumeSurfacePerCompleteRow_OnTheSettingsLayer()
        {
            Document doc = Harness.NewDrawing();
            // EG rises from 0 to 10 along x. FG is flat at 5.
            TinSurface eg = Surface(doc.Database, "EG", (x, y) => x / 10), fg = Surface(doc.Database, "FG", (x, y) => 5);
            var vm = new BatchVolumesSurfacesViewModel();
            NewVolumeSurface row = Assert.Single(vm.NewVolumeSurfaces);
            row.BaseSurface = vm.Surfaces.Single(s => s.Name == "EG");
            row.ComparisonSurface = vm.Surfaces.Single(s => s.Name == "FG");
            row.Name = "Pit";
            vm.AddLine();
            // The second row has no comparison surface, so it is incomplete and no volume surface
            // is made from it.
            vm.NewVolumeSurfaces[1].ComparisonSurface = null;

            vm.BatchCreateVolumes();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                TinVolumeSurface volume = CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<TinVolumeSurface>().Single();
                // The name is built from the row's name between "VS-" and "-EW". The layer comes
                // from the drawing's volume-surface layer setting for that name.
                Assert.Equal("VS-Pit-EW", volume.Name);
                Assert.Equal(eg.ObjectId, volume.GetVolumeProperties().BaseSurface);
                Assert.Equal(fg.ObjectId, volume.GetVolumeProperties().ComparisonSurface);
                Assert.Equal(C3Dsettings.GetC3DobjectLayerFormat(SettingsObjectLayerType.VolumeSurface, "VS-Pit-EW"), volume.Layer);
            }
            Assert.Equal("1 volume surfaces created", vm.StatusMessage);
            // After creating, the list holds one row, down from the two it had.
            Assert.Single(vm.NewVolumeSurfaces);
            vm.Dispose();
        }

        [Fact]
        public void BatchVolumeSurfaces_CannotAddRows_WithoutSurfaces()
        {
            Harness.NewDrawing();
            var vm = new BatchVolumesSurfacesViewModel();

            // With no surfaces in the drawing, AddLine adds nothing, and there is not even a
            // starting row.
            vm.AddLine();

            Assert.Empty(vm.NewVolumeSurfaces);
            Assert.False(vm.CanCreateSurfaces);
            Assert.Equal("Missing Surfaces need to create Volume Surfaces", vm.StatusMessage);
            vm.Dispose();
        }

        [Fact]
        public void SurfaceStats_ListsEachSurface_AndFlagsAnOutOfDateVolumeSurfaceOnRefresh()
        {
            Document doc = Harness.NewDrawing();
            TinSurface eg = Surface(doc.Database, "EG", (x, y) => x / 10), fg = Surface(doc.Database, "FG", (x, y) => 5);
            Volume(doc.Database, "V", eg, fg);
            var vm = new SurfaceStatsViewModel();

            Assert.Equal(new[] { "EG", "FG", "V" }, vm.SurfaceList.Select(r => r.SurfaceName));
            Assert.Equal(121, vm.SurfaceList[0].GeneralSurfaceProperties.NumberOfPoints);
            Assert.Equal(10, vm.SurfaceList[0].GeneralSurfaceProperties.MaximumElevation);
            // EG lies above FG where x > 50. The integral of (x/10 − 5) over 50..100 is 125, and
            // times the 100-wide strip that gives a cut of 12500.
            Assert.Equal(12500, vm.SurfaceList[2].VolumeSurfaceProperties.UnadjustedCutVolume, 6);

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                ((TinSurface)tr.GetObject(eg.ObjectId, OpenMode.ForWrite)).AddVertices(new Point3dCollection(new[] { new Point3d(55, 55, 20) }));
                tr.Commit();
            }
            // Only on refresh is the stale state noticed and marked in the name.
            vm.RefreshPaletteCommand.Execute(null);

            Assert.Equal("V(NEEDS REBUILD)", vm.SurfaceList[2].SurfaceName);
            vm.Dispose();
        }

        [Fact]
        public void SurfacePanel_ShowsTheNameOrCountOfTheSelectedSurfaces()
        {
            Document doc = Harness.NewDrawing();
            TinSurface eg = Surface(doc.Database, "EG", (x, y) => x / 10), fg = Surface(doc.Database, "FG", (x, y) => 5);
            var line = new Line(Point3d.Origin, new Point3d(1, 1, 0));
            Harness.Add(doc.Database, line);
            var vm = new SurfacePanelViewModel();

            // Objects that are not surfaces are ignored, so one surface in a mixed selection shows
            // by its name.
            doc.Editor.SetImpliedSelection(new[] { eg.ObjectId, line.ObjectId });
            Assert.Equal("EG", vm.SelectedSurfaceInfo);

            doc.Editor.SetImpliedSelection(new[] { eg.ObjectId, fg.ObjectId });
            Assert.Equal("Surfaces Selected (2)", vm.SelectedSurfaceInfo);

            // An empty selection clears the display back to the no-surface text.
            doc.Editor.SetImpliedSelection(new ObjectId[0]);
            Assert.Equal("No surface selected", vm.SelectedSurfaceInfo);
            vm.Dispose();
        }
    }
}
