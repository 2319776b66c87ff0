/*
 * Tests the surface commands by building TIN and volume surfaces in a fresh drawing, queuing the
 * text answers the editor's prompts will read, and calling each job as its handler does.
 * Afterwards they check model space, surface styles and analyses, shown transients, or the
 * transcript. Each test first calls Harness.NewDrawing, which drops the previous drawing, answers
 * and transcript; it then builds objects, queues answers and runs the job, in that order. The
 * helpers open and commit their own transaction per call, so a job sees committed objects. The
 * tests queue "*cancel*" where a prompt is to be escaped.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using DaldaVel;
using TordeLor;
using TordeLor.SurfaceGrader;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace CYVOTOR.Tests
{
    /// <summary>The surface command jobs, called as their command handlers call them.</summary>
    public class SurfaceToolsTests
    {
        /// <summary>A surface style of the drawing by name, made when missing.</summary>
        internal static ObjectId Style(string name)
        {
            // Returns the style of that name if the drawing has one and adds it otherwise.
            // Repeated calls with one name therefore share a single style: every surface made with
            // the default "Standard" gets the same style id.
            var styles = CivilApplication.ActiveDocument.Styles.SurfaceStyles;
            return styles.Contains(name) ? styles[name] : styles.Add(name);
        }

        /// <summary>A TIN surface from the grid points (step apart, over 0..size) at the heights z gives.</summary>
        internal static TinSurface Surface(Database db, string name, Func<double, double, double> z, double size = 100, double step = 10, string style = "Standard")
        {
            // The surface is committed before it returns. Tests later read only its Handle,
            // ObjectId and the values the job has changed.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Create yields an ObjectId, so the new surface is opened for write before
                // vertices are added.
                var surface = (TinSurface)tr.GetObject(TinSurface.Create(name, Style(style)), OpenMode.ForWrite);
                var points = new Point3dCollection();
                // With the defaults (size 100, step 10), x and y each take 0, 10, …, 100, giving
                // 11 × 11 = 121 points. The basin test's size 120 and step 5 give 25 × 25 = 625.
                for (double x = 0; x <= size; x += step)
                    for (double y = 0; y <= size; y += step) points.Add(new Point3d(x, y, z(x, y)));
                surface.AddVertices(points);
                tr.Commit();
                return surface;
            }
        }

        internal static TinVolumeSurface Volume(Database db, string name, Surface baseSurface, Surface comparison)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The volume surface compares baseSurface with comparison and gets the shared
                // "Volume" style.
                var id = TinVolumeSurface.Create(name, baseSurface.ObjectId, comparison.ObjectId, Style("Volume"));
                tr.Commit();
                // The new volume surface is reopened by id after the commit so the caller gets a
                // readable object.
                return (TinVolumeSurface)id.GetObject(OpenMode.ForRead);
            }
        }

        internal static T[] ModelSpace<T>(Database db) where T : Entity
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                // Every entity in model space is opened and filtered to type T, in model-space
                // order. The basin test reads contours[0], so that test depends on this order.
                return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
            }
        }

        /// <summary>
        /// Vertex positions in drawing order. The boundary checks rely on this order: a closed loop
        /// shows up as equal first and last points.
        /// </summary>
        private static Point3d[] Vertices(Polyline3d polyline) =>
            polyline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)id.GetObject(OpenMode.ForRead)).Position).ToArray();

        /// <summary>
        /// The style is reopened on each call, so an assertion sees the style as the job left it.
        /// </summary>
        private static SurfaceStyle StyleOf(Surface s) => (SurfaceStyle)s.StyleId.GetObject(OpenMode.ForRead);

        /// <summary>Flat at 0 up to x = 30, rising at 50% to 10 at x = 50, flat beyond.</summary>
        private static double Bench(double x, double y) => x <= 30 ? 0 : x >= 50 ? 10 : (x - 30) / 2;

        /// <summary>
        /// Sample values: x = 40 gives (40 − 30) / 2 = 5, and x = 60 gives 10. The slope's toe is
        /// at x = 30 and its top at x = 50.
        /// </summary>
        [Fact]
        public void SurfaceStyleToggler_FlipsTheComponentOncePerStyle_OfTinAndVolumeSurfacesOnly()
        {
            Document doc = Harness.NewDrawing();
            TinSurface a = Surface(doc.Database, "A", (x, y) => x / 10), b = Surface(doc.Database, "B", (x, y) => y / 10);
            TinVolumeSurface v = Volume(doc.Database, "V", a, b);
            string line = Harness.Add(doc.Database, new Line(Point3d.Origin, new Point3d(5, 5, 0)));
            // One answer holds all four handles, separated by spaces. A and B share "Standard", V
            // has "Volume", and the line is not a surface.
            Harness.Answer($"{a.Handle} {b.Handle} {v.Handle} {line}", "");

            new SurfaceTools().SurfaceStyleToggler(SurfaceDisplayStyleType.Triangles);

            // B is not checked because it shares A's style. If that style were flipped once per
            // picked surface, it would flip twice and end up visible again. Border staying visible
            // shows that only the named component changes.
            foreach (Surface s in new Surface[] { a, v })
            {
                Assert.False(StyleOf(s).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Visible);
                Assert.False(StyleOf(s).GetDisplayStyleModel(SurfaceDisplayStyleType.Triangles).Visible);
                Assert.True(StyleOf(s).GetDisplayStylePlan(SurfaceDisplayStyleType.Border).Visible);
            }

            // The second run is escaped at its first prompt. It must report that nothing was
            // preselected and leave Triangles off rather than flip it back on.
            Harness.Answer("*cancel*");
            new SurfaceTools().SurfaceStyleToggler(SurfaceDisplayStyleType.Triangles);
            Assert.Contains("There are no entities preselected", Harness.Output);
            Assert.False(StyleOf(a).GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles).Visible);
        }

        [Fact]
        public void SurfaceAnalysisStyler_GivesEachPickedSurfaceTheGreySlopeBands_AndTheFirstOnesStyle()
        {
            Document doc = Harness.NewDrawing();
            TinSurface a = Surface(doc.Database, "A", (x, y) => x / 10);
            TinSurface b = Surface(doc.Database, "B", (x, y) => y / 10, style: "Other");
            // A is picked first and B second, and the escape ends the picking.
            Harness.Answer(a.Handle.ToString(), b.Handle.ToString(), "*cancel*");

            new SurfaceTools().SurfaceAnalysisStyler();

            foreach (TinSurface s in new[] { a, b })
            {
                var bands = s.Analysis.GetSlopeData();
                // Two slope bands, 0–0.15 and 0.15–1000, with colour indices 254 and 253. These
                // must be set on both surfaces.
                Assert.Equal(new[] { 0.0, 0.15 }, bands.Select(d => d.MinimumSlope));
                Assert.Equal(new[] { 0.15, 1000.0 }, bands.Select(d => d.MaximumSlope));
                Assert.Equal(new short[] { 254, 253 }, bands.Select(d => d.Scheme.ColorIndex));
            }
            // B began with the "Other" style, so equal ids show it took A's style.
            Assert.Equal(a.StyleId, b.StyleId);
        }

        [Fact]
        public void SurfaceAnalysisMatcher_CopiesTheSourceAnalysesAndStyle_ToEachTarget()
        {
            Document doc = Harness.NewDrawing();
            TinSurface source = Surface(doc.Database, "Source", (x, y) => x / 10);
            TinSurface target = Surface(doc.Database, "Target", (x, y) => y / 10, style: "Other");
            TinVolumeSurface volume = Volume(doc.Database, "V", source, target);
            // The source gets one elevation band (0 to 5) and one user contour at 2.5. These are
            // the analyses the job should copy.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var s = (TinSurface)tr.GetObject(source.ObjectId, OpenMode.ForWrite);
                s.Analysis.SetElevationData(new[] { new SurfaceAnalysisElevationData(0, 5, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 3)) });
                s.Analysis.SetUserDefinedContourData(new[] { new SurfaceAnalysisUserDefinedContourData(2.5, Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 1)) });
                tr.Commit();
            }
            // The source is picked first, then each target in turn, until the escape.
            Harness.Answer(source.Handle.ToString(), target.Handle.ToString(), volume.Handle.ToString(), "*cancel*");

            new SurfaceTools().SurfaceAnalysisMatcher();

            foreach (Surface s in new Surface[] { target, volume })
            {
                Assert.Equal(5, s.Analysis.GetElevationData().Single().MaximumElevation);
                Assert.Equal(2.5, s.Analysis.GetUserDefinedContourData().Single().Elevation);
                Assert.Equal(source.StyleId, s.StyleId);
            }
        }

        [Fact]
        public void SurfaceAnalysisMatcher_RefusesASourceWithoutAnalyses()
        {
            Document doc = Harness.NewDrawing();
            TinSurface source = Surface(doc.Database, "Source", (x, y) => x / 10);
            // Only the source's handle is queued; the job must stop with its message once it finds
            // no analyses.
            Harness.Answer(source.Handle.ToString());

            new SurfaceTools().SurfaceAnalysisMatcher();

            Assert.Contains("Surface Selected has no analyses set", Harness.Output);
        }

        [Fact]
        public void ShrinkwrapFaces_JoinsTheOuterEdgesOfTheFaces_IntoOneBoundary()
        {
            Document doc = Harness.NewDrawing();
            // The corners have distinct heights 1 to 4, so ordering by Z lines them up whatever
            // vertex the boundary starts from.
            Point3d p0 = new Point3d(0, 0, 1), p1 = new Point3d(10, 0, 2), p2 = new Point3d(10, 10, 3), p3 = new Point3d(0, 10, 4);
            // Two triangles (the fourth corner repeats the third) share the diagonal p0–p2. Their
            // outer edges p0-p1-p2-p3 form the expected loop, and the shared diagonal is left out.
            string f1 = Harness.Add(doc.Database, new Face(p0, p1, p2, p2, true, true, true, true));
            string f2 = Harness.Add(doc.Database, new Face(p0, p2, p3, p3, true, true, true, true));
            // A line along the diagonal is in the same selection. The single expected polyline
            // shows it adds no boundary of its own.
            string line = Harness.Add(doc.Database, new Line(p0, p2));
            Harness.Answer($"{f1} {f2} {line}", "", "");

            new SurfaceTools().ShrinkwrapFaces(false, 0.001);

            Point3d[] boundary = Vertices(Assert.Single(ModelSpace<Polyline3d>(doc.Database)));
            // Four corners plus the first corner repeated to close the loop.
            Assert.Equal(5, boundary.Length);
            Assert.Equal(boundary.First(), boundary.Last());
            Assert.Equal(new[] { p0, p1, p2, p3 }.OrderBy(p => p.Z), boundary.Skip(1).OrderBy(p => p.Z));
            Assert.Contains("Shrinkwrap completed", Harness.Output);
        }

        [Fact]
        public void SurfaceSlopeZone_TracesTheBoundaryOfThePlaneAroundThePickedPoint()
        {
            Document doc = Harness.NewDrawing();
            // A ridge: it rises at 0.1 up to height 5 at x = 50 and falls at 0.1 beyond. The point
            // 20,40 lies on the rising plane.
            TinSurface ridge = Surface(doc.Database, "Ridge", (x, y) => x <= 50 ? x / 10 : (100 - x) / 10);
            Harness.Answer(ridge.Handle.ToString(), "20,40", "*cancel*", "No");

            new SurfaceTools().SurfaceSlopeZone();

            // That plane covers x 0–50 and y 0–100, so the boundary spans exactly that range. It
            // passes through the crest corner (50, 100, 5), since (100 − 50) / 10 = 5.
            Point3d[] boundary = Vertices(Assert.Single(ModelSpace<Polyline3d>(doc.Database)));
            Assert.Equal(0, boundary.Min(p => p.X));
            Assert.Equal(50, boundary.Max(p => p.X));
            Assert.Equal(new[] { 0.0, 100.0 }, new[] { boundary.Min(p => p.Y), boundary.Max(p => p.Y) });
            Assert.Contains(new Point3d(50, 100, 5), boundary);
            // No Line transients may stay shown after the command ends.
            Assert.Empty(TransientManager.CurrentTransientManager.Shown.OfType<Line>());
        }

        [Fact]
        public void SurfaceSlopeZone_EndsWithoutDrawing_WhenThePickIsEscapedOrOffTheSurface()
        {
            Document doc = Harness.NewDrawing();
            TinSurface ridge = Surface(doc.Database, "Ridge", (x, y) => x / 10);
            string line = Harness.Add(doc.Database, new Line(Point3d.Origin, new Point3d(5, 5, 0)));
            // The line's handle is refused as not a TIN surface. The prompt then takes the ridge,
            // and 500,500 lies outside its 0–100 extent.
            Harness.Answer(line, ridge.Handle.ToString(), "500,500");

            new SurfaceTools().SurfaceSlopeZone();

            Assert.Contains("The selected object is not a Tin Surface.", Harness.Output);
            Assert.Contains("The point is not on the surface", Harness.Output);
            Assert.Empty(ModelSpace<Polyline3d>(doc.Database));

            // Escaping at the surface prompt reports that no surface was selected.
            Harness.Answer("*cancel*");
            new SurfaceTools().SurfaceSlopeZone();
            Assert.Contains("No surface selected", Harness.Output);
        }

        [Fact]
        public void DetectBasin_ExtractsTheContourAtTheRimElevation()
        {
            Document doc = Harness.NewDrawing();
            // A bowl rising to a rim 40 high, 40 to 50 from the centre, falling away outside it.
            TinSurface basin = Surface(doc.Database, "Basin", (x, y) =>
            {
                double r = Math.Sqrt((x - 60) * (x - 60) + (y - 60) * (y - 60));
                // Sample heights: r = 30 gives 30, r = 45 gives 40 (the flat rim), and r = 60
                // gives 90 − 60 = 30, outside the rim.
                return r <= 50 ? Math.Min(r, 40) : 90 - r;
            }, 120, 5);
            Harness.Answer("60,60", "100", basin.Handle.ToString());

            new SurfaceTools().DetectBasin();

            Polyline[] contours = ModelSpace<Polyline>(doc.Database);
            Assert.NotEmpty(contours);
            // The contour sits just at or below the rim height of 40.
            Assert.InRange(contours[0].Elevation, 38, 40);
            // At least one closed contour must enclose more than π·35² ≈ 3848, which lies beyond
            // radius 35.
            Assert.Contains(contours, c => c.Closed && c.Area > Math.PI * 35 * 35);
        }

        [Fact]
        public void DetectBasin_StopsWhenThePointOrSurfaceIsEscaped_OrNoBearingFalls()
        {
            Document doc = Harness.NewDrawing();
            // A bowl centred on (50, 50): within 20 of the centre every bearing keeps rising.
            TinSurface bowl = Surface(doc.Database, "Basin", (x, y) => (x - 50) * (x - 50) + (y - 50) * (y - 50));
            // There are three runs: escaped at the first prompt, escaped at the surface prompt,
            // and a full run in which no bearing falls. None of them may draw a polyline.
            Harness.Answer("*cancel*");
            new SurfaceTools().DetectBasin();

            Harness.Answer("50,50", "20", "*cancel*");
            new SurfaceTools().DetectBasin();

            Harness.Answer("50,50", "20", bowl.Handle.ToString());
            new SurfaceTools().DetectBasin();

            Assert.Empty(ModelSpace<Polyline>(doc.Database));
        }

        /// <summary>
        /// The extracted strings are told apart by layer name only.
        /// </summary>
        private static Polyline3d[] OnLayer(Database db, string layer) => ModelSpace<Polyline3d>(db).Where(p => p.Layer == layer).ToArray();

        private static void AssertBenchStrings(Database db)
        {
            Assert.Contains("strings have been extracted", Harness.Output);
            // The top of the slope runs along its crest (x = 50), the toe along its foot (x = 30).
            foreach ((string layer, double x) in new[] { ("0-CYVOTOR_Top", 50.0), ("0-CYVOTOR_Toe", 30.0) })
                Assert.All(Vertices(Assert.Single(OnLayer(db, layer))), p => Assert.Equal(x, p.X));
            Assert.NotEmpty(OnLayer(db, "0-CYVOTOR_Edge"));
        }

        [Fact]
        public void ExtractGradeSegments_FromATinSurface_DrawsTopToeAndEdgeStrings()
        {
            Document doc = Harness.NewDrawing();
            TinSurface bench = Surface(doc.Database, "Bench", Bench);
            // The first three prompts get empty answers. "TinSurface" chooses the source kind, and
            // the handle picks the surface.
            Harness.Answer("", "", "", "TinSurface", bench.Handle.ToString());

            new StringExtractor().ExtractGradeSegments();

            AssertBenchStrings(doc.Database);
        }

        [Fact]
        public void ExtractGradeSegments_From3dFaces_AsksToClearOldStringsFirst()
        {
            Document doc = Harness.NewDrawing();
            TinSurface bench = Surface(doc.Database, "Bench", Bench);
            // Each TIN triangle becomes a face with its third corner repeated, so the faces carry
            // the same slope as the surface.
            string faces = string.Join(" ", bench.Triangles.Select(t =>
                Harness.Add(doc.Database, new Face(t.Vertex1.Location, t.Vertex2.Location, t.Vertex3.Location, t.Vertex3.Location, true, true, true, true))));
            // A first run from the surface leaves strings on the three layers before the faces
            // run.
            Harness.Answer("", "", "", "TinSurface", bench.Handle.ToString());
            new StringExtractor().ExtractGradeSegments();
            // "Yes" answers the extra first prompt. AssertBenchStrings's Assert.Single then passes
            // only if the earlier top and toe strings are gone.
            Harness.Answer("Yes", "", "", "", "Faces", faces, "");

            new StringExtractor().ExtractGradeSegments();

            AssertBenchStrings(doc.Database);
        }

        [Fact]
        public void ExtractGradeSegments_EscapeAtTheFuzzPrompt_DrawsNothing()
        {
            Document doc = Harness.NewDrawing();
            Harness.Answer("*cancel*");

            new StringExtractor().ExtractGradeSegments();

            Assert.Empty(ModelSpace<Polyline3d>(doc.Database));
        }

        [Fact]
        public void SurfaceGrader_ShowsTheDirectionsAtTheGradeAndItsVariation_AndClearsThem()
        {
            Document doc = Harness.NewDrawing();
            // The slope is x / 5, a grade of 0.2. At 50,50 the surface height is 10, which is
            // every line's start point.
            TinSurface slope = Surface(doc.Database, "Slope", (x, y) => x / 5);
            // Shown transients are cleared first, so the final check sees only what this command
            // leaves behind.
            TransientManager.CurrentTransientManager.Shown.Clear();
            // The default gradient is 10, as typed.
            foreach (string gradient in new[] { "10", "" })
            {
                // Both "10" and an empty answer must give the same six lines.
                var answers = new ShownAtDirectionPrompt(slope.Handle.ToString(), gradient, "", "", "50,50", "*cancel*");
                Autodesk.AutoCAD.EditorInput.Editor.Answers = answers;

                new SurfaceGraderCommand().CreateGradeLine();

                Assert.Equal(6, answers.Lines.Count);
                Assert.All(answers.Lines, l => Assert.Equal(new Point3d(50, 50, 10), l.StartPoint));
                // Each grade is rise over horizontal run, rounded to 6 places. The lines fall from
                // the start point, so the grades are negative.
                var grades = answers.Lines.Select(l => Math.Round(l.Delta.Z / Math.Sqrt(l.Delta.X * l.Delta.X + l.Delta.Y * l.Delta.Y), 6)).OrderBy(g => g);
                // 0.10 and 0.10 ± 0.02, each reached by two directions. This matches two symmetric
                // bearings per grade on a plane.
                Assert.Equal(new[] { -0.12, -0.12, -0.1, -0.1, -0.08, -0.08 }, grades);
                // Escaping the direction prompt must leave nothing shown.
                Assert.Empty(TransientManager.CurrentTransientManager.Shown);
            }
        }

        [Fact]
        public void SurfaceGrader_HighlightsTheDirectionNearestTheCursor_AndAPressThereClicksIt()
        {
            Document doc = Harness.NewDrawing();
            TinSurface slope = Surface(doc.Database, "Slope", (x, y) => x / 5);
            // "cursor" moves onto the first line's end, and "press" then presses the button while
            // that line is highlighted.
            var answers = new ShownAtDirectionPrompt(slope.Handle.ToString(), "", "", "", "50,50", "cursor", "press");
            Autodesk.AutoCAD.EditorInput.Editor.Answers = answers;

            new SurfaceGraderCommand().CreateGradeLine();

            // Only the line under the cursor is highlighted, and the press clicks exactly the
            // highlighted line.
            Assert.Equal(new[] { true, false, false, false, false, false }, answers.Highlighted);
            Assert.Equal(answers.Highlighted, answers.Clicked);
        }

        /// <summary>Queued answers that keep the lines shown when the direction is asked for.</summary>
        private class ShownAtDirectionPrompt : Autodesk.AutoCAD.EditorInput.IAnswerSource
        {
            /// <summary>
            /// Wraps the ordinary answer queue and records what was shown around each answer.
            /// </summary>
            private readonly Autodesk.AutoCAD.EditorInput.QueuedAnswers answers;
            /// <summary>
            /// The lines shown at the most recent prompt containing "leading direction".
            /// </summary>
            public System.Collections.Generic.List<Line> Lines = new System.Collections.Generic.List<Line>();
            public ShownAtDirectionPrompt(params string[] answers) { this.answers = new Autodesk.AutoCAD.EditorInput.QueuedAnswers(answers); }
            public bool[] Highlighted, Clicked;
            /// <summary>"cursor" moves the cursor onto the end of the first line; "press" records the highlighted lines and presses the button.</summary>
            public string Next(string prompt)
            {
                // The snapshot is taken before answering, so it holds what was shown while this
                // prompt waited.
                var shown = TransientManager.CurrentTransientManager.Shown.OfType<TordeLor.Helpers.SelectableTransient>().ToList();
                if (prompt.Contains("leading direction"))
                    Lines = shown.Select(t => (Line)t._ent).ToList();
                string answer = answers.Next(prompt);
                if (answer == "cursor")
                    return FormattableString.Invariant($"{Lines[0].EndPoint.X},{Lines[0].EndPoint.Y},{Lines[0].EndPoint.Z}");
                if (answer != "press")
                    return answer;
                Highlighted = shown.Select(t => t._Highlighted).ToArray();
                // Every shown transient receives the same device input. Only the highlighted one
                // should register a click, as the Clicked array then shows.
                shown.ForEach(t => t.RaiseDeviceInput(new DeviceInputEventArgs(0x0201)));
                Clicked = shown.Select(t => t._clicked).ToArray();
                return "";
            }
        }

        [Fact]
        public void SurfaceGrader_SaysSo_WhenTheSurfaceIsNotSteepEnough()
        {
            Document doc = Harness.NewDrawing();
            TinSurface slope = Surface(doc.Database, "Slope", (x, y) => x / 5);
            // A gradient of 50 asks for more than the surface's 0.2 grade, so no direction can
            // reach it.
            Harness.Answer(slope.Handle.ToString(), "50", "", "", "50,50");

            new SurfaceGraderCommand().CreateGradeLine();

            Assert.Contains("No possible vectors found", Harness.Output);
        }

        [Fact]
        public void BatchExportSurfaces_WritesEachSurfaceToADrawingNamedAfterIt()
        {
            Document doc = Harness.NewDrawing();
            TinSurface eg = Surface(doc.Database, "EG", (x, y) => x / 10, style: "Contours");
            TinSurface fg = Surface(doc.Database, "FG", (x, y) => y / 10);
            // Volumes are read before export to compare with those in the exported file.
            var volume = Volume(doc.Database, "V", eg, fg).GetVolumeProperties();
            // A new GUID makes the folder unique to this run, so old exports cannot satisfy the
            // checks.
            string folder = Path.Combine(Path.GetTempPath(), "cyvotor-export-" + Guid.NewGuid().ToString("N"));
            Harness.Answer(folder);

            new SurfaceTools().BatchExportSurfaces();

            foreach (var (name, style) in new[] { ("EG", "Contours"), ("FG", "Standard"), ("V", "Volume") })
            {
                // Each exported file is read into a separate database without making it the active
                // document.
                var exported = new Database(false, true);
                exported.ReadDwgFile(Path.Combine(folder, name + ".dwg"), FileOpenMode.OpenForReadAndAllShare, false, null);
                using (Transaction tr = exported.TransactionManager.StartTransaction())
                {
                    // Assert.Single requires exactly one surface per exported drawing.
                    var surface = (TinSurface)tr.GetObject(Assert.Single(CivilDocument.GetCivilDocument(exported).GetSurfaceIds().Cast<ObjectId>()), OpenMode.ForRead);
                    Assert.Equal((name, style), (surface.Name, surface.StyleName));
                    // The volume surface holds no id of the source drawing, and still reads back its volumes.
                    if (!(surface is TinVolumeSurface v)) continue;
                    var read = v.GetVolumeProperties();
                    // Both ids read back as null, yet the cut and fill volumes still match the
                    // originals.
                    Assert.Equal((ObjectId.Null, ObjectId.Null), (read.BaseSurface, read.ComparisonSurface));
                    Assert.Equal((volume.UnadjustedCutVolume, volume.UnadjustedFillVolume), (read.UnadjustedCutVolume, read.UnadjustedFillVolume));
                }
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BatchExportSurfaces_SaysSo_WhenTheDrawingHasNoSurface()
        {
            // An empty drawing must produce the message and no export.
            Harness.NewDrawing();

            new SurfaceTools().BatchExportSurfaces();

            Assert.Contains("There are no surfaces in this drawing", Harness.Output);
        }

        [Fact]
        public void SwitchVolumeSurfaces_SwapsBaseAndComparison_SoCutAndFillChangePlaces()
        {
            Document doc = Harness.NewDrawing();
            // The ground runs from 0 to 10 along x, and the design is flat at 5. Each covers half
            // the area above or below the other, so both cut and fill are non-zero.
            TinSurface ground = Surface(doc.Database, "EG", (x, y) => x / 10), design = Surface(doc.Database, "FG", (x, y) => 5);
            TinVolumeSurface volume = Volume(doc.Database, "V", ground, design);
            var before = volume.GetVolumeProperties();
            // The volume surface and the ground are typed together in one selection.
            Harness.Answer($"{volume.Handle} {ground.Handle}", "");

            new SurfaceTools().SwitchVolumeSurfaces();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Single requires exactly one volume surface to be left in the drawing after the
                // switch.
                var switched = CivilApplication.ActiveDocument.GetSurfaceIds().Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<TinVolumeSurface>().Single();
                var after = switched.GetVolumeProperties();
                Assert.Equal("V", switched.Name);
                Assert.Equal(design.ObjectId, after.BaseSurface);
                Assert.Equal(ground.ObjectId, after.ComparisonSurface);
                // Swapping base and comparison should swap cut and fill, compared to 6 decimal
                // places.
                Assert.Equal(before.UnadjustedCutVolume, after.UnadjustedFillVolume, 6);
                Assert.Equal(before.UnadjustedFillVolume, after.UnadjustedCutVolume, 6);
            }
        }
    }
}
