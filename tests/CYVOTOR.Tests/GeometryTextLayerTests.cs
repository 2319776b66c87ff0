/*
 * Each text, geometry and layer command is run as its command handler would run it, on a new
 * drawing. Harness.Answer supplies, in turn, the picks and typed replies the command prompts for,
 * and Harness.Output collects what it prints. Each test adds its entities with Harness.Add, whose
 * returned string is used as the pick, then calls the command and reads model space back to check
 * what was created, changed or erased.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using DaldaVel;
using LanleLin;
using TordeLor;
using Xunit;

namespace CYVOTOR.Tests
{
    /// <summary>Text, geometry, layer and measuring jobs, called as their command handlers call them.</summary>
    public class GeometryTextLayerTests
    {
        /// <summary>
        /// This returns the entities of type T in model space, in the order the block record holds
        /// them.
        /// </summary>
        private static T[] ModelSpace<T>(Database db) where T : Entity
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
            }
        }

        /// <summary>
        /// This returns the vertex positions in the polyline's order, which is how the join and
        /// merge asserts compare them.
        /// </summary>
        private static Point3d[] Vertices(Polyline3d polyline) =>
            polyline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)id.GetObject(OpenMode.ForRead)).Position).ToArray();

        /// <summary>
        /// This builds an open simple 3D polyline through the points, not yet in any database;
        /// tests close it themselves where needed.
        /// </summary>
        private static Polyline3d Polyline3d(params Point3d[] points) => new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(points), false);

        [Fact]
        public void RemoveMTextFormatting_StripsMTextAndMLeaderText()
        {
            Document doc = Harness.NewDrawing();
            // The font and bold group and the colour code are removed, leaving the plain words and
            // their space: Road edge.
            var text = new MText { Contents = "{\\fArial|b1;Road} \\C1;edge" };
            var leader = new MLeader { MText = new MText { Contents = "{\\H2x;Pipe}" } };
            // A leader whose content is a block has no text and is passed over.
            var blockLeader = new MLeader { ContentType = ContentType.BlockContent, MText = null };
            string t = Harness.Add(doc.Database, text), l = Harness.Add(doc.Database, leader), b = Harness.Add(doc.Database, blockLeader);
            // All three are picked in one selection with the block leader in the middle, and Enter
            // ends the selection.
            Harness.Answer(t + " " + b + " " + l, "");

            new TextTools().RemoveMTextFormatting();

            Assert.Equal("Road edge", text.Contents);
            // The height override around Pipe is removed in the same way.
            Assert.Equal("Pipe", leader.MText.Contents);
        }

        [Fact]
        public void CopyTextToAnotherText_CopiesTheSourceIntoEachPickUntilEnter()
        {
            Document doc = Harness.NewDrawing();
            var source = new DBText { TextString = "CH 100" };
            var target = new MText { Contents = "old" };
            var leader = new MLeader { MText = new MText { Contents = "old" } };
            var line = new Line(new Point3d(1, 1, 0), new Point3d(2, 2, 0));
            // A leader whose content is a block has no text to receive the copy and is passed over.
            var blockLeader = new MLeader { ContentType = ContentType.BlockContent, MText = null };
            // The answers are the source text first, then targets until Enter. The line is refused
            // with a message, the block leader is passed over, and both the MText and the leader
            // receive CH 100.
            Harness.Answer(Harness.Add(doc.Database, source), Harness.Add(doc.Database, line), Harness.Add(doc.Database, blockLeader),
                Harness.Add(doc.Database, target), Harness.Add(doc.Database, leader), "");

            new TextTools().CopyTextToAnotherText();

            Assert.Equal("CH 100", target.Contents);
            Assert.Equal("CH 100", leader.MText.Contents);
            Assert.Contains("Invalid selection. Please select a Text object.", Harness.Output);
        }

        [Fact]
        public void LineConnector_JoinsLinesIntoOneClosed3dPolyline_AndErasesThem()
        {
            Document doc = Harness.NewDrawing();
            var a = new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0));
            var b = new Line(new Point3d(21, 10, 0), new Point3d(30, 20, 5));
            // Both lines are picked and Enter ends picking. Then Y answers each of the two
            // questions that follow, which here close the result and erase the lines.
            Harness.Answer(Harness.Add(doc.Database, a), Harness.Add(doc.Database, b), "", "Y", "Y");

            new GeometryTools().lineConnector();

            Polyline3d joined = Assert.Single(ModelSpace<Polyline3d>(doc.Database));
            Assert.True(joined.Closed);
            // Each line gives both of its ends in pick order, even across the 1-unit gap from
            // (20,10,0) to (21,10,0). Being closed adds the leg from (30,20,5) back to the start.
            Assert.Equal(new[] { new Point3d(10, 10, 0), new Point3d(20, 10, 0), new Point3d(21, 10, 0), new Point3d(30, 20, 5) }, Vertices(joined));
            Assert.Empty(ModelSpace<Line>(doc.Database));
        }

        [Fact]
        public void LineConnectorAcad_JoinsAPolylineAndA3dPolyline_KeepingItOpenAndTheOriginals()
        {
            Document doc = Harness.NewDrawing();
            var flat = new Polyline();
            flat.AddVertexAt(0, new Point2d(10, 10), 0, 0, 0);
            flat.AddVertexAt(1, new Point2d(20, 10), 0, 0, 0);
            // Its vertices run away from the flat polyline, from (40,10,3) to (21,10,2).
            Polyline3d raised = Polyline3d(new Point3d(40, 10, 3), new Point3d(21, 10, 2));
            Harness.Answer(Harness.Add(doc.Database, flat), Harness.Add(doc.Database, raised), "", "N", "N");

            new GeometryTools().lineConnectorACAD();

            // The join is whichever 3D polyline is not the picked one.
            Polyline3d joined = ModelSpace<Polyline3d>(doc.Database).Single(p => p.ObjectId != raised.ObjectId);
            Assert.False(joined.Closed);
            // The 3D polyline is taken in reverse, so (21,10,2) follows (20,10,0), and the flat
            // polyline's vertices take z 0.
            Assert.Equal(new[] { new Point3d(10, 10, 0), new Point3d(20, 10, 0), new Point3d(21, 10, 2), new Point3d(40, 10, 3) }, Vertices(joined));
            // Answered No: the picked polyline and 3D polyline stay beside the join.
            Assert.Single(ModelSpace<Polyline>(doc.Database));
            Assert.Equal(2, ModelSpace<Polyline3d>(doc.Database).Length);
        }

        [Fact]
        public void LineConnector_EscAtTheCloseQuestionKeepsNothing_AndAWrongPickIsRejected()
        {
            Document doc = Harness.NewDrawing();
            var a = new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0));
            var b = new Line(new Point3d(21, 10, 0), new Point3d(30, 10, 0));
            var text = new MText { Contents = "not a line" };
            // The MText is picked first and refused, the two lines are picked after it, and the
            // close question is then cancelled.
            Harness.Answer(Harness.Add(doc.Database, text), Harness.Add(doc.Database, a), Harness.Add(doc.Database, b), "", "*cancel*");

            new GeometryTools().lineConnector();

            Assert.Contains("The selected object is not a line based object.", Harness.Output);
            // Cancelling at that point creates no 3D polyline and leaves both lines in place.
            Assert.Empty(ModelSpace<Polyline3d>(doc.Database));
            Assert.Equal(2, ModelSpace<Line>(doc.Database).Length);
        }

        [Fact]
        public void MergePolygons_MergesTwoSquaresSharingAnEdgeIntoTheirOutline()
        {
            Document doc = Harness.NewDrawing();
            // These are two 10 by 10 squares at z 1 that share the edge at x = 20, from y 10 to y
            // 20.
            Polyline3d left = Polyline3d(new Point3d(10, 10, 1), new Point3d(20, 10, 1), new Point3d(20, 20, 1), new Point3d(10, 20, 1));
            left.Closed = true;
            Polyline3d right = Polyline3d(new Point3d(20, 10, 1), new Point3d(30, 10, 1), new Point3d(30, 20, 1), new Point3d(20, 20, 1));
            right.Closed = true;
            Harness.Answer(Harness.Add(doc.Database, left) + " " + Harness.Add(doc.Database, right), "");

            new GeometryTools().MergePolygons();

            Polyline3d merged = Assert.Single(ModelSpace<Polyline3d>(doc.Database));
            Point3d[] outline = Vertices(merged);
            // The outline has 6 distinct vertices and no point on the shared edge. Its length is
            // 20 + 10 + 20 + 10 = 60, the outer rectangle's perimeter, rather than the 80 of both
            // squares.
            Assert.Equal(6, outline.Distinct().Count());
            Assert.DoesNotContain(new Point3d(20, 15, 1), outline);
            Assert.Equal(60, C3Dcalc.Get3DPolylineLength(merged), 6);

            // A single 3D polyline has nothing to merge with and is kept.
            Harness.Answer(merged.Handle.ToString(), "");
            new GeometryTools().MergePolygons();
            Assert.Equal(merged.ObjectId, Assert.Single(ModelSpace<Polyline3d>(doc.Database)).ObjectId);
        }

        [Fact]
        public void MergePolygons_KeepsTheLegFromAVertexAtTheOrigin_AndReportsAnEmptySelection()
        {
            Document doc = Harness.NewDrawing();
            // These are the same shapes with a corner at (0,0,0). The merged length must still be
            // the 60 of the 20 by 10 outline, so the leg from the origin has to be kept.
            Polyline3d left = Polyline3d(new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0));
            left.Closed = true;
            Polyline3d right = Polyline3d(new Point3d(10, 0, 0), new Point3d(20, 0, 0), new Point3d(20, 10, 0), new Point3d(10, 10, 0));
            right.Closed = true;
            Harness.Answer(Harness.Add(doc.Database, left) + " " + Harness.Add(doc.Database, right), "");

            new GeometryTools().MergePolygons();

            Polyline3d merged = Assert.Single(ModelSpace<Polyline3d>(doc.Database));
            Assert.Equal(60, C3Dcalc.Get3DPolylineLength(merged), 6);

            // Enter with nothing picked selects nothing and the command says so.
            Harness.Answer("");
            new GeometryTools().MergePolygons();
            Assert.Contains("No polylines selected", Harness.Output);
        }

        [Fact]
        public void Get3DPolylineLength_MeasuresAlongTheVertices_IncludingTheClosingLeg()
        {
            Document doc = Harness.NewDrawing();
            // The legs are (10,10,0) to (13,14,0), which is 5, and then 12 straight up to
            // (13,14,12), so the open length is 17.
            Polyline3d polyline = Polyline3d(new Point3d(10, 10, 0), new Point3d(13, 14, 0), new Point3d(13, 14, 12));
            Harness.Add(doc.Database, polyline);
            Assert.Equal(17, C3Dcalc.Get3DPolylineLength(polyline), 9);

            // Closing adds the leg back to the start, sqrt(9 + 16 + 144) = 13.
            polyline.Closed = true;
            Assert.Equal(17 + 13, C3Dcalc.Get3DPolylineLength(polyline), 9);
        }

        [Fact]
        public void LayerAppender_AddsPrefixAndSuffix_ButLeavesLayerZero()
        {
            Document doc = Harness.NewDrawing();
            Database db = doc.Database;
            // Layer Road has colour index 1, while onZero stays on the default layer 0.
            ObjectId road = AcadTools.CreateLayer("Road", 1);
            var onRoad = new Line(new Point3d(1, 1, 0), new Point3d(2, 2, 0)) { LayerId = road };
            var onZero = new Line(new Point3d(3, 3, 0), new Point3d(4, 4, 0));
            string selection = Harness.Add(db, onRoad) + " " + Harness.Add(db, onZero);

            // The first answer is the text to add, then the selection, then Enter. With true the
            // text goes in front and with false at the end, so Road becomes X-Road and then
            // X-Road-OLD.
            Harness.Answer("X-", selection, "");
            new LayerTools().LayerAppender(true);
            Harness.Answer("-OLD", selection, "");
            new LayerTools().LayerAppender(false);

            Assert.Equal("X-Road-OLD", onRoad.Layer);
            // Layer 0 keeps its name and the command prints a message about it.
            Assert.Equal("0", onZero.Layer);
            Assert.Contains("Layer 0 cannot be renamed.", Harness.Output);
        }

        [Fact]
        public void ExportLayersToDXF_WritesTheLayersToTheFileGiven()
        {
            Harness.NewDrawing();
            AcadTools.CreateLayer("Kerb", 3);
            // A unique name in the temp folder keeps runs from colliding, and this path is the
            // only answer the command is given.
            string path = Path.Combine(Path.GetTempPath(), "cyvotor-layers-" + System.Guid.NewGuid().ToString("N") + ".dxf");
            Harness.Answer(path);

            new LayerTools().ExportLayersToDXF();

            // This database has no document and is used only to read the written file back.
            using (var export = new Database(false, true))
            {
                export.ReadDwgFile(path, FileShare.Read, true, null);
                using (Transaction tr = export.TransactionManager.StartTransaction())
                {
                    var layers = (LayerTable)tr.GetObject(export.LayerTableId, OpenMode.ForRead);
                    Assert.True(layers.Has("Kerb"));
                    // Kerb keeps its colour index 3 in the exported file.
                    Assert.Equal(3, ((LayerTableRecord)tr.GetObject(layers["Kerb"], OpenMode.ForRead)).Color.ColorIndex);
                }
            }
            File.Delete(path);
        }
    }
}
