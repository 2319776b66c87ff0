/*
 * Tests for the library's surface prompt, its object queries and its geometry calculations. Each
 * test starts from a fresh drawing through Harness.NewDrawing, builds its objects in transactions
 * and answers prompts with queued text, such as an entity handle or "*cancel*". AddTinSurface is
 * the shared fixture: a small TIN whose elevations are known exactly, so the expected minimums and
 * maximums can be worked out by hand.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>The rules of the 003 library that the jobs rest on: picking a surface, object queries, calculations.</summary>
    public class LibraryTests
    {
        /// <summary>A TIN surface over a square 0..100 with elevations rising with X (10 + X/10), in a drawing with a surface style.</summary>
        internal static ObjectId AddTinSurface(Database db, string name, double offsetZ = 0)
        {
            var civil = CivilDocument.GetCivilDocument(db);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Reuses "Standard" when it already exists, so two surfaces in one drawing (Ground
                // and Design in the volume tests) share a single style instead of adding the name
                // twice.
                ObjectId style = civil.Styles.SurfaceStyles.Contains("Standard") ? civil.Styles.SurfaceStyles["Standard"] : civil.Styles.SurfaceStyles.Add("Standard");
                ObjectId id = TinSurface.Create(name, style);
                var surface = (TinSurface)tr.GetObject(id, OpenMode.ForWrite);
                var points = new Point3dCollection();
                // A step of 25 over 0..100 gives a 5 x 5 grid of 25 vertices. The 10.0 keeps the
                // division in floating point: x = 25 gives 12.5, where x / 10 would give 12.
                for (int x = 0; x <= 100; x += 25)
                    for (int y = 0; y <= 100; y += 25)
                        points.Add(new Point3d(x, y, 10 + x / 10.0 + offsetZ));
                // Vertices are added while the surface is open for write, before the commit that
                // makes them stick.
                surface.AddVertices(points);
                tr.Commit();
                return id;
            }
        }

        [Fact]
        public void WithNoDrawingOpen_AHiddenPaletteReportsItsClose_AndTheExtensionStarts()
        {
            Harness.NewDrawing();
            var palette = new LanleLin.PaletteSetWithCloseEvent("T");
            bool closed = false;
            palette.PaletteSetClosed += (s, e) => closed = true;
            palette.Visible = true;
            // From here on there is no document, so hiding the palette, idling and starting the
            // extension all happen in the no-drawing state this test covers.
            Application.DocumentManager.CloseAll();

            palette.Visible = false;
            Application.RaiseIdle();
            // Initialize runs as it would at host start-up. The surface menu it attaches is then
            // detached again so later tests see only the one attached at load.
            new DaldaVel.Extensions().Initialize();
            // Initialize attached a second surface menu; the one attached at load stays.
            TordeLor.SurfaceContextMenu.Detach();
            Harness.NewDrawing();

            Assert.True(closed);
        }

        [Fact]
        public void PickSurface_ReturnsThePickedTinSurface()
        {
            Document doc = Harness.NewDrawing();
            ObjectId id = AddTinSurface(doc.Database, "Ground");
            // The handle string is what the select prompt reads as the picked object.
            Harness.Answer(id.Handle.ToString());

            Surface picked = C3Dprompts.PickSurface();

            Assert.Equal("Ground", picked.Name);
        }

        [Fact]
        public void PickSurface_RejectsOtherObjectsAndReturnsNullOnEsc()
        {
            Document doc = Harness.NewDrawing();
            var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
            Harness.Add(doc.Database, line);
            // The line's handle is read first and refused with the message below. "*cancel*" then
            // ends the prompt, which is what makes PickSurface return null.
            Harness.Answer(line.Handle.ToString(), "*cancel*");

            Assert.Null(C3Dprompts.PickSurface());
            Assert.Contains("The selected object is not a Tin Surface.", Harness.Output);
        }

        [Fact]
        public void PickSurface_OffersVolumeSurfacesOnlyWhenAllowed()
        {
            Document doc = Harness.NewDrawing();
            ObjectId ground = AddTinSurface(doc.Database, "Ground");
            ObjectId design = AddTinSurface(doc.Database, "Design", 2);
            ObjectId volume;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The volume surface compares Ground against Design, which lies 2 higher. Looking
                // up "Standard" by name works because AddTinSurface created it.
                volume = TinVolumeSurface.Create("Volume", ground, design, CivilApplication.ActiveDocument.Styles.SurfaceStyles["Standard"]);
                tr.Commit();
            }

            // Without AllowTinVolume the volume surface is refused like any other object. The
            // queued cancel is reached and the result is null.
            Harness.Answer(volume.Handle.ToString(), "*cancel*");
            Assert.Null(C3Dprompts.PickSurface());

            Harness.Answer(volume.Handle.ToString());
            Assert.Equal("Volume", C3Dprompts.PickSurface(AllowTinVolume: true).Name);
        }

        [Fact]
        public void GetSurfaces_LeavesOutVolumeSurfacesWhenAsked_AndSortsByName()
        {
            Document doc = Harness.NewDrawing();
            ObjectId ground = AddTinSurface(doc.Database, "Ground");
            ObjectId design = AddTinSurface(doc.Database, "Design", 2);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                TinVolumeSurface.Create("Cut and fill", ground, design, CivilApplication.ActiveDocument.Styles.SurfaceStyles["Standard"]);
                tr.Commit();
            }

            // The order is alphabetical by name ("Cut and fill" before "Design" before "Ground"),
            // not the order of creation.
            Assert.Equal(new[] { "Cut and fill", "Design", "Ground" }, C3Dobjects.GetSurfaces().Select(s => s.Name));
            Assert.Equal(new[] { "Design", "Ground" }, C3Dobjects.GetSurfaces(includeVolumeSurface: false).Select(s => s.Name));
        }

        [Fact]
        public void GetAlignments_WithProfilesOnly_DropsAlignmentsWithoutProfiles()
        {
            Document doc = Harness.NewDrawing();
            var civil = CivilApplication.ActiveDocument;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                ObjectId style = civil.Styles.AlignmentStyles.Add("Standard");
                ObjectId profileStyle = civil.Styles.ProfileStyles.Add("Standard");
                ObjectId withProfile = Alignment.Create(civil, "Road A", ObjectId.Null, doc.Database.Clayer, style, ObjectId.Null);
                Alignment.Create(civil, "Road B", ObjectId.Null, doc.Database.Clayer, style, ObjectId.Null);
                // Only Road A gets a profile, so Road B is the one the filter has to drop.
                Profile.CreateByLayout("Road A design", withProfile, doc.Database.Clayer, profileStyle, ObjectId.Null);
                tr.Commit();
            }

            Assert.Equal(new[] { "Road A", "Road B" }, C3Dobjects.GetAlignments().Select(a => a.Name));
            Assert.Equal(new[] { "Road A" }, C3Dobjects.GetAlignments(hasProfiles: true).Select(a => a.Name));
        }

        [Fact]
        public void SurfaceMinMaxInPolyline_ReadsTheVerticesInside_AndLiftsMaxToAHigherPolyline()
        {
            Document doc = Harness.NewDrawing();
            ObjectId id = AddTinSurface(doc.Database, "Ground");
            var outline = new Polyline();
            outline.AddVertexAt(0, new Point2d(20, 20), 0, 0, 0);
            outline.AddVertexAt(1, new Point2d(60, 20), 0, 0, 0);
            outline.AddVertexAt(2, new Point2d(60, 80), 0, 0, 0);
            outline.AddVertexAt(3, new Point2d(20, 80), 0, 0, 0);
            // The closed outline 20..60 by 20..80 encloses the grid vertices at x 25 and 50 and at
            // y 25, 50 and 75.
            outline.Closed = true;
            Harness.Add(doc.Database, outline);
            var surface = (TinSurface)id.GetObject(OpenMode.ForRead);

            // Vertices inside are at x = 25 and 50: elevations 12.5 and 15.
            Assert.Equal(Tuple.Create(12.5, 15.0), C3Dcalc.GetSurfaceMinMaxElevationsInPolyline(surface, outline));

            // Raising the outline to 40, above the highest vertex inside it (15), turns 40 into
            // the maximum. The minimum stays 12.5.
            outline.Elevation = 40;
            Assert.Equal(Tuple.Create(12.5, 40.0), C3Dcalc.GetSurfaceMinMaxElevationsInPolyline(surface, outline));
        }

        [Fact]
        public void FindIntersectionOf2DLines_ExtendsTheLines_AndGivesTheSentinelForParallelOnes()
        {
            var a = new LineSegment2d(new Point2d(0, 0), new Point2d(1, 1));
            var b = new LineSegment2d(new Point2d(4, 0), new Point2d(5, -1));
            // a lies on y = x and b on y = 4 − x. Extended, they meet at (2, 2), which is outside
            // both segments.
            Assert.Equal(new Point2d(2, 2), C3Dcalc.FindIntersectionOf2DLines(a, b));

            // This segment has the same slope as a and is offset by 1, so the lines never meet and
            // the result is (-999, -999).
            var parallel = new LineSegment2d(new Point2d(0, 1), new Point2d(1, 2));
            Assert.Equal(new Point2d(-999, -999), C3Dcalc.FindIntersectionOf2DLines(a, parallel));
        }
    }
}
