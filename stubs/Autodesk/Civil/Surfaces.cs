// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): surfaces. A TIN surface keeps its
// definition (points, breaklines and boundaries, in the order they were added) and is triangulated from it
// (Delaunay) when read; a TIN volume surface keeps the difference of two surfaces as its last build made it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;
using AcException = Autodesk.AutoCAD.Runtime.Exception;
using Color = Autodesk.AutoCAD.Colors.Color;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using ErrorStatus = Autodesk.AutoCAD.Runtime.ErrorStatus;

namespace Autodesk.Civil.DatabaseServices
{
    public abstract partial class Surface : Entity
    {
        /// <summary>
        /// Every change to a surface's definition goes through Touch and then Changed. Touch
        /// snapshots the surface in the top transaction, when there is one, and takes a new stamp
        /// from a shared counter. Changed rebuilds the auto-rebuilding volume surfaces that use
        /// this surface as base or comparison. Mesh() triangulates again only when the stored stamp
        /// differs from the one it last built at, so a change made without Touch leaves stale
        /// triangles. A volume surface records its two sources' stamps at each build and reports
        /// itself out of date when either stamp differs or a source is erased. On load the shared
        /// counter is raised to at least the loaded stamp, so later stamps never repeat it.
        /// </summary>
        private static long stamps;

        /// <summary>Stamp of the last change to what the surface is made of; never reused, so an abort that restores it also invalidates the cached triangles.</summary>
        internal long revision;
        internal bool autoRebuild;
        internal List<SurfaceAnalysisSlopeData> slopeData = new List<SurfaceAnalysisSlopeData>();
        internal List<SurfaceAnalysisElevationData> elevationData = new List<SurfaceAnalysisElevationData>();
        internal List<SurfaceAnalysisContourData> contourData = new List<SurfaceAnalysisContourData>();
        internal List<SurfaceAnalysisDirectionData> directionData = new List<SurfaceAnalysisDirectionData>();
        internal List<SurfaceAnalysisSlopeArrowData> slopeArrowData = new List<SurfaceAnalysisSlopeArrowData>();
        internal List<SurfaceAnalysisUserDefinedContourData> userDefinedContourData = new List<SurfaceAnalysisUserDefinedContourData>();
        [NonSerialized] private TinMesh mesh;
        [NonSerialized] private long meshRevision;

        /// <summary>When set, the surface is rebuilt as soon as a surface it is made from changes.</summary>
        public bool AutoRebuild
        {
            get => autoRebuild;
            set
            {
                Snapshot();
                autoRebuild = value;
                if (value && IsOutOfDate) Rebuild();
            }
        }

        public bool IsVolumeSurface => this is TinVolumeSurface;
        public virtual bool IsOutOfDate => false;
        public SurfaceAnalysis Analysis => new SurfaceAnalysis(this);

        /// <summary>Rebuilds the surface from its definition (and the surfaces that depend on it when they rebuild automatically).</summary>
        public virtual void Rebuild()
        {
            Touch();
            Changed();
        }

        /// <summary>The elevation at a plan point, from the triangle under it; throws when the point is off the surface.</summary>
        public double FindElevationAtXY(double x, double y) =>
            Mesh().TryElevation(x, y, out double z) ? z : throw new CivilException("The point (" + x + "," + y + ") is not on the surface " + Name);

        /// <summary>Traces the contours at an elevation as polylines added beside the surface; returns their ids.</summary>
        public ObjectIdCollection ExtractContoursAt(double elevation)
        {
            if (database == null) throw new AcException(ErrorStatus.NotInDatabase);
            var space = ownerId.Target as BlockTableRecord ?? (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(database).Open(OpenMode.ForRead);
            var ids = new ObjectIdCollection();
            foreach (var (points, closed) in Mesh().Contours(elevation))
            {
                var pl = new Polyline();
                for (int i = 0; i < points.Count; i++) pl.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
                pl.Closed = closed;
                pl.Elevation = elevation;
                pl.LayerId = LayerId;
                ids.Add(space.AppendEntity(pl));
                database.TransactionManager.TopTransaction?.Track(pl);
            }
            return ids;
        }

        public GeneralSurfaceProperties GetGeneralProperties()
        {
            var m = Mesh();
            double area = 0, weighted = 0;
            for (int t = 0; t < m.TriangleCount; t++)
            {
                double a = m.Area2d(t);
                area += a;
                weighted += a * (m.Corner(t, 0).Z + m.Corner(t, 1).Z + m.Corner(t, 2).Z) / 3;
            }
            bool any = m.Vertices.Count > 0;
            return new GeneralSurfaceProperties
            {
                NumberOfPoints = m.Vertices.Count,
                MinimumElevation = any ? m.Vertices.Min(v => v.Z) : 0,
                MaximumElevation = any ? m.Vertices.Max(v => v.Z) : 0,
                MeanElevation = area > 0 ? weighted / area : any ? m.Vertices.Average(v => v.Z) : 0,
            };
        }

        public TerrainSurfaceProperties GetTerrainProperties()
        {
            var m = Mesh();
            var p = new TerrainSurfaceProperties { MinimumGradeOrSlope = m.TriangleCount > 0 ? double.MaxValue : 0 };
            double weighted = 0;
            for (int t = 0; t < m.TriangleCount; t++)
            {
                var n = m.Corner(t, 0).GetVectorTo(m.Corner(t, 1)).CrossProduct(m.Corner(t, 0).GetVectorTo(m.Corner(t, 2)));
                double slope = Math.Sqrt(n.X * n.X + n.Y * n.Y) / Math.Abs(n.Z), a = m.Area2d(t);
                p.SurfaceArea2D += a;
                p.SurfaceArea3D += n.Length / 2;
                p.MinimumGradeOrSlope = Math.Min(p.MinimumGradeOrSlope, slope);
                p.MaximumGradeOrSlope = Math.Max(p.MaximumGradeOrSlope, slope);
                weighted += a * slope;
            }
            p.MeanGradeOrSlope = p.SurfaceArea2D > 0 ? weighted / p.SurfaceArea2D : 0;
            return p;
        }

        /// <summary>Stand-in only: the triangles of the surface, cached until its definition changes.</summary>
        internal TinMesh Mesh()
        {
            if (mesh == null || meshRevision != revision)
            {
                mesh = BuildMesh();
                meshRevision = revision;
            }
            return mesh;
        }

        internal virtual TinMesh BuildMesh() => TinMesh.Empty;
        internal virtual void TransformDefinition(Matrix3d transform) { }

        internal void Snapshot() => database?.TransactionManager.TopTransaction?.Snapshot(this);

        /// <summary>Stand-in only: call before the definition changes.</summary>
        internal void Touch()
        {
            Snapshot();
            revision = System.Threading.Interlocked.Increment(ref stamps);
        }

        /// <summary>Stand-in only: call after the definition changed; rebuilds the volume surfaces made from this one that rebuild automatically.</summary>
        internal void Changed()
        {
            if (database == null) return;
            foreach (var v in database.Objects.Values.OfType<TinVolumeSurface>().Where(v => v != this && !v.IsErased && v.autoRebuild && (v.baseSurfaceId == ObjectId || v.comparisonSurfaceId == ObjectId)).ToList())
                v.Rebuild();
        }

        /// <summary>Stand-in only: adds a new surface to the model space of the working drawing under a name.</summary>
        internal static ObjectId AddNew(Surface surface, string name, ObjectId styleId)
        {
            var db = HostApplicationServices.WorkingDatabase ?? throw new AcException(ErrorStatus.NoDatabase);
            var space = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).Open(OpenMode.ForRead);
            surface.styleId = styleId;
            var id = space.AppendEntity(surface);
            try { surface.Name = name; }
            catch { db.RemoveObject(surface); throw; }
            db.TransactionManager.TopTransaction?.Track(surface);
            return id;
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            base.TransformBy(transform);
            TransformDefinition(transform);
            Changed();
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() => Mesh().Vertices;
        protected internal override Type StyleType => typeof(SurfaceStyle);

        /// <summary>Surface names are unique among all surfaces of the drawing.</summary>
        protected internal override IEnumerable<Entity> NameScope() =>
            database == null ? Enumerable.Empty<Entity>() : database.Objects.Values.OfType<Surface>().Where(s => !s.IsErased);

        protected internal override void OnLoaded()
        {
            base.OnLoaded();
            long seen;
            do seen = System.Threading.Interlocked.Read(ref stamps);
            while (seen < revision && System.Threading.Interlocked.CompareExchange(ref stamps, revision, seen) != seen);
        }
    }

    /// <summary>Stand-in only: one step of a TIN surface's definition (points, breaklines or boundaries from one call).</summary>
    internal class SurfaceOperationRecord
    {
        internal const string Points = "Points", Breaklines = "Breaklines", Boundaries = "Boundaries";
        internal string Kind = Points;
        internal List<List<Point3d>> Shapes = new List<List<Point3d>>();
        internal SurfaceBoundaryType BoundaryType;
        internal bool NonDestructive;
    }

    public partial class TinSurface : Surface
    {
        internal List<SurfaceOperationRecord> operations = new List<SurfaceOperationRecord>();

        /// <summary>Creates an empty TIN surface in the model space of the working drawing.</summary>
        public static ObjectId Create(string surfaceName, ObjectId styleId) => AddNew(new TinSurface(), surfaceName, styleId);

        public SurfaceDefinitionBreaklines BreaklinesDefinition => new SurfaceDefinitionBreaklines(this);
        public SurfaceDefinitionBoundaries BoundariesDefinition => new SurfaceDefinitionBoundaries(this);
        public SurfaceOperations Operations => new SurfaceOperations(this);
        public TinSurfaceVertexCollection Vertices => new TinSurfaceVertexCollection(Mesh().Vertices.Select(v => new TinSurfaceVertex(v)));

        public TinSurfaceTriangleCollection Triangles
        {
            get
            {
                var m = Mesh();
                var vertices = m.Vertices.Select(v => new TinSurfaceVertex(v)).ToList();
                return new TinSurfaceTriangleCollection(Enumerable.Range(0, m.TriangleCount).Select(t =>
                    new TinSurfaceTriangle(vertices[m.Triangles[3 * t]], vertices[m.Triangles[3 * t + 1]], vertices[m.Triangles[3 * t + 2]])));
            }
        }

        public void AddVertices(Point3dCollection points)
        {
            var shape = new List<Point3d>();
            foreach (Point3d p in points) shape.Add(p);
            AddOperation(new SurfaceOperationRecord { Kind = SurfaceOperationRecord.Points, Shapes = { shape } });
        }

        /// <summary>The surface's vertices inside (in plan) any of the closed polylines.</summary>
        public TinSurfaceVertexCollection GetVerticesInsidePolylines(ObjectIdCollection polylineIds)
        {
            var polygons = polylineIds.Select(id => id.Target is Curve c && !c.IsErased && (c.Closed || c.StartPoint.IsEqualTo(c.EndPoint))
                ? c.PathPoints() : throw new ArgumentException("Object " + id + " is not a closed polyline")).ToList();
            return new TinSurfaceVertexCollection(Mesh().Vertices.Where(v => polygons.Any(p => TinMesh.Inside(p, v.X, v.Y))).Select(v => new TinSurfaceVertex(v)));
        }

        public TinSurfaceProperties GetTinProperties()
        {
            var m = Mesh();
            var lengths = m.Edges().Select(e => Math.Sqrt(Math.Pow(m.Vertices[e.Item1].X - m.Vertices[e.Item2].X, 2) + Math.Pow(m.Vertices[e.Item1].Y - m.Vertices[e.Item2].Y, 2))).ToList();
            return new TinSurfaceProperties
            {
                NumberOfTriangles = m.TriangleCount,
                MinimumTriangleLength = lengths.Count > 0 ? lengths.Min() : 0,
                MaximumTriangleLength = lengths.Count > 0 ? lengths.Max() : 0,
            };
        }

        internal void AddOperation(SurfaceOperationRecord operation)
        {
            Touch();
            operations.Add(operation);
            Changed();
        }

        /// <summary>Replays the definition: data points (those after a data clip boundary kept only inside it), a Delaunay
        /// triangulation, then the outer, hide and show boundaries in order, judged at each triangle's centroid.</summary>
        internal override TinMesh BuildMesh()
        {
            var points = new List<Point3d>();
            var boundaries = new List<SurfaceOperationRecord>();
            List<List<Point3d>> clip = null;
            foreach (var op in operations)
            {
                if (op.Kind != SurfaceOperationRecord.Boundaries)
                    points.AddRange(op.Shapes.SelectMany(s => s).Where(p => clip == null || clip.Any(c => TinMesh.Inside(c, p.X, p.Y))));
                else if (op.BoundaryType == SurfaceBoundaryType.DataClip) clip = op.Shapes;
                else boundaries.Add(op);
            }
            var m = TinMesh.Triangulate(points);
            if (boundaries.Count == 0) return m;

            // A non-destructive boundary puts its vertices (at the surface's elevation there) into the triangulation.
            var extra = new List<Point3d>();
            foreach (var p in boundaries.Where(b => b.NonDestructive).SelectMany(b => b.Shapes).SelectMany(s => s))
                if (m.TryElevation(p.X, p.Y, out double z)) extra.Add(new Point3d(p.X, p.Y, z));
            if (extra.Count > 0) m = TinMesh.Triangulate(extra.Concat(points));

            return m.Keep(t =>
            {
                double x = (m.Corner(t, 0).X + m.Corner(t, 1).X + m.Corner(t, 2).X) / 3, y = (m.Corner(t, 0).Y + m.Corner(t, 1).Y + m.Corner(t, 2).Y) / 3;
                bool keep = true;
                foreach (var b in boundaries)
                {
                    bool inside = b.Shapes.Any(s => TinMesh.Inside(s, x, y));
                    if (b.BoundaryType == SurfaceBoundaryType.Outer) keep &= inside;
                    else if (inside) keep = b.BoundaryType == SurfaceBoundaryType.Show;
                }
                return keep;
            });
        }

        internal override void TransformDefinition(Matrix3d transform)
        {
            foreach (var shape in operations.SelectMany(o => o.Shapes))
                for (int i = 0; i < shape.Count; i++) shape[i] = shape[i].TransformBy(transform);
        }

        /// <summary>Stand-in only: the points along a curve (arcs as chords), for breaklines and boundaries.</summary>
        internal static List<Point3d> PathOf(ObjectId id)
        {
            if (!(id.Target is Curve c) || c.IsErased) throw new ArgumentException("Object " + id + " is not a curve");
            var pts = new List<Point3d>();
            foreach (var p in c.PathPoints()) if (pts.Count == 0 || !pts[pts.Count - 1].IsEqualTo(p)) pts.Add(p);
            return pts;
        }
    }

    public partial class TinVolumeSurface : TinSurface
    {
        internal ObjectId baseSurfaceId, comparisonSurfaceId;
        internal long baseRevision, comparisonRevision;
        internal List<Point3d> builtVertices = new List<Point3d>();
        internal List<int> builtTriangles = new List<int>();

        /// <summary>Creates a volume surface (comparison minus base) in the model space of the working drawing and builds it.</summary>
        public static ObjectId Create(string surfaceName, ObjectId baseSurface, ObjectId comparisonSurface, ObjectId styleId)
        {
            if (!(baseSurface.Target is Surface b) || b.IsErased || !(comparisonSurface.Target is Surface c) || c.IsErased)
                throw new ArgumentException("The base and comparison surfaces must be surfaces of the drawing");
            var volume = new TinVolumeSurface { baseSurfaceId = baseSurface, comparisonSurfaceId = comparisonSurface };
            var id = AddNew(volume, surfaceName, styleId);
            volume.Rebuild();
            return id;
        }

        /// <summary>True when the base or comparison surface changed (or was erased) since the last build.</summary>
        public override bool IsOutOfDate => Source(baseSurfaceId)?.revision != baseRevision || Source(comparisonSurfaceId)?.revision != comparisonRevision;

        public override void Rebuild()
        {
            Touch();
            Surface b = Source(baseSurfaceId), c = Source(comparisonSurfaceId);
            var m = Difference(b?.Mesh() ?? TinMesh.Empty, c?.Mesh() ?? TinMesh.Empty);
            builtVertices = m.Vertices;
            builtTriangles = m.Triangles;
            baseRevision = b?.revision ?? -1;
            comparisonRevision = c?.revision ?? -1;
            Changed();
        }

        /// <summary>Cut (comparison below base), fill (comparison above base) and net (fill minus cut) volumes of the last build.</summary>
        public VolumeSurfaceProperties GetVolumeProperties()
        {
            var m = Mesh();
            double cut = 0, fill = 0;
            for (int t = 0; t < m.TriangleCount; t++)
            {
                double a = m.Area2d(t);
                var z = new[] { m.Corner(t, 0).Z, m.Corner(t, 1).Z, m.Corner(t, 2).Z };
                double total = a * z.Sum() / 3;
                if (z.All(v => v >= 0)) { fill += total; continue; }
                if (z.All(v => v <= 0)) { cut -= total; continue; }
                // The level z = 0 crosses the triangle: the corner alone on its side makes a small triangle with the crossings.
                int lone = z.Count(v => v > 0) == 1 ? Array.FindIndex(z, v => v > 0) : Array.FindIndex(z, v => v < 0);
                double zp = z[lone], zq = z[(lone + 1) % 3], zr = z[(lone + 2) % 3];
                double small = a * (zp / (zp - zq)) * (zp / (zp - zr)) * zp / 3, rest = total - small;
                if (zp > 0) { fill += small; cut -= rest; }
                else { cut -= small; fill += rest; }
            }
            return new VolumeSurfaceProperties
            {
                BaseSurface = baseSurfaceId,
                ComparisonSurface = comparisonSurfaceId,
                UnadjustedCutVolume = cut,
                UnadjustedFillVolume = fill,
                UnadjustedNetVolume = fill - cut,
            };
        }

        internal override TinMesh BuildMesh() => new TinMesh(builtVertices, builtTriangles);

        private Surface Source(ObjectId id) => id.Target is Surface s && !s.IsErased ? s : null;

        /// <summary>Stand-in only: comparison minus base where both exist, triangulated from the vertices of both and the crossings of their edges.</summary>
        internal static TinMesh Difference(TinMesh b, TinMesh c)
        {
            var pts = new List<Point3d>();
            foreach (var v in b.Vertices) if (c.TryElevation(v.X, v.Y, out double z)) pts.Add(new Point3d(v.X, v.Y, z - v.Z));
            foreach (var v in c.Vertices) if (b.TryElevation(v.X, v.Y, out double z)) pts.Add(new Point3d(v.X, v.Y, v.Z - z));
            foreach (var (i, j) in b.Edges())
            {
                Point3d p = b.Vertices[i], q = b.Vertices[j];
                foreach (var (k, l) in c.EdgesNear(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y)))
                {
                    Point3d r = c.Vertices[k], s = c.Vertices[l];
                    if (Math.Max(p.X, q.X) < Math.Min(r.X, s.X) || Math.Min(p.X, q.X) > Math.Max(r.X, s.X) ||
                        Math.Max(p.Y, q.Y) < Math.Min(r.Y, s.Y) || Math.Min(p.Y, q.Y) > Math.Max(r.Y, s.Y)) continue;
                    double d = (q.X - p.X) * (s.Y - r.Y) - (q.Y - p.Y) * (s.X - r.X);
                    if (Math.Abs(d) < 1e-12) continue;
                    double t = ((r.X - p.X) * (s.Y - r.Y) - (r.Y - p.Y) * (s.X - r.X)) / d;
                    double u = ((r.X - p.X) * (q.Y - p.Y) - (r.Y - p.Y) * (q.X - p.X)) / d;
                    if (t <= 1e-9 || t >= 1 - 1e-9 || u <= 1e-9 || u >= 1 - 1e-9) continue;
                    pts.Add(new Point3d(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y), r.Z + u * (s.Z - r.Z) - (p.Z + t * (q.Z - p.Z))));
                }
            }
            var m = TinMesh.Triangulate(pts);
            return m.Keep(t =>
            {
                double x = (m.Corner(t, 0).X + m.Corner(t, 1).X + m.Corner(t, 2).X) / 3, y = (m.Corner(t, 0).Y + m.Corner(t, 1).Y + m.Corner(t, 2).Y) / 3;
                return b.FindTriangle(x, y) >= 0 && c.FindTriangle(x, y) >= 0;
            });
        }
    }

    public partial class GridSurface : Surface
    {
    }

    public partial class TinSurfaceVertex
    {
        internal TinSurfaceVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    public partial class TinSurfaceTriangle
    {
        internal TinSurfaceTriangle(TinSurfaceVertex vertex1, TinSurfaceVertex vertex2, TinSurfaceVertex vertex3)
        {
            Vertex1 = vertex1; Vertex2 = vertex2; Vertex3 = vertex3;
        }
        public TinSurfaceVertex Vertex1 { get; }
        public TinSurfaceVertex Vertex2 { get; }
        public TinSurfaceVertex Vertex3 { get; }
    }

    public partial class TinSurfaceEdge
    {
    }

    public partial class TinSurfaceVertexCollection : IEnumerable<TinSurfaceVertex>
    {
        private readonly List<TinSurfaceVertex> items;
        internal TinSurfaceVertexCollection(IEnumerable<TinSurfaceVertex> vertices) { items = vertices.ToList(); }
        public int Count => items.Count;
        public TinSurfaceVertex this[int index] => items[index];
        public IEnumerator<TinSurfaceVertex> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class TinSurfaceTriangleCollection : IEnumerable<TinSurfaceTriangle>
    {
        private readonly List<TinSurfaceTriangle> items;
        internal TinSurfaceTriangleCollection(IEnumerable<TinSurfaceTriangle> triangles) { items = triangles.ToList(); }
        public int Count => items.Count;
        public TinSurfaceTriangle this[int index] => items[index];
        public IEnumerator<TinSurfaceTriangle> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Elevations of the surface's vertices; the mean is weighted by plan area.</summary>
    public partial class GeneralSurfaceProperties
    {
        internal GeneralSurfaceProperties() { }
        public int NumberOfPoints { get; internal set; }
        public double MinimumElevation { get; internal set; }
        public double MaximumElevation { get; internal set; }
        public double MeanElevation { get; internal set; }
    }

    /// <summary>Areas and slopes (rise over run) of the triangles; the mean slope is weighted by plan area.</summary>
    public partial class TerrainSurfaceProperties
    {
        internal TerrainSurfaceProperties() { }
        public double SurfaceArea2D { get; internal set; }
        public double SurfaceArea3D { get; internal set; }
        public double MinimumGradeOrSlope { get; internal set; }
        public double MaximumGradeOrSlope { get; internal set; }
        public double MeanGradeOrSlope { get; internal set; }
    }

    /// <summary>Triangle count and plan lengths of the triangle edges.</summary>
    public partial class TinSurfaceProperties
    {
        internal TinSurfaceProperties() { }
        public int NumberOfTriangles { get; internal set; }
        public double MinimumTriangleLength { get; internal set; }
        public double MaximumTriangleLength { get; internal set; }
    }

    public partial class VolumeSurfaceProperties
    {
        internal VolumeSurfaceProperties() { }
        public ObjectId BaseSurface { get; internal set; }
        public ObjectId ComparisonSurface { get; internal set; }
        public double UnadjustedCutVolume { get; internal set; }
        public double UnadjustedFillVolume { get; internal set; }
        public double UnadjustedNetVolume { get; internal set; }
    }

    /// <summary>The analysis ranges of a surface, kept with the surface.</summary>
    public partial class SurfaceAnalysis
    {
        private readonly Surface surface;
        internal SurfaceAnalysis(Surface surface) { this.surface = surface; }

        public SurfaceAnalysisSlopeData[] GetSlopeData() => surface.slopeData.ToArray();
        public SurfaceAnalysisElevationData[] GetElevationData() => surface.elevationData.ToArray();
        public SurfaceAnalysisContourData[] GetContourData() => surface.contourData.ToArray();
        public SurfaceAnalysisDirectionData[] GetDirectionData() => surface.directionData.ToArray();
        public SurfaceAnalysisSlopeArrowData[] GetSlopeArrowData() => surface.slopeArrowData.ToArray();
        public SurfaceAnalysisUserDefinedContourData[] GetUserDefinedContourData() => surface.userDefinedContourData.ToArray();

        public void SetSlopeData(SurfaceAnalysisSlopeData[] data) => Set(ref surface.slopeData, data);
        public void SetElevationData(SurfaceAnalysisElevationData[] data) => Set(ref surface.elevationData, data);
        public void SetContourData(SurfaceAnalysisContourData[] data) => Set(ref surface.contourData, data);
        public void SetDirectionData(SurfaceAnalysisDirectionData[] data) => Set(ref surface.directionData, data);
        public void SetSlopeArrowData(SurfaceAnalysisSlopeArrowData[] data) => Set(ref surface.slopeArrowData, data);
        public void SetUserDefinedContourData(SurfaceAnalysisUserDefinedContourData[] data) => Set(ref surface.userDefinedContourData, data);

        private void Set<T>(ref List<T> list, T[] data)
        {
            surface.Snapshot();
            list = (data ?? new T[0]).Where(d => d != null).ToList();
        }
    }

    public partial class SurfaceAnalysisSlopeData
    {
        public SurfaceAnalysisSlopeData(double minimumSlope, double maximumSlope, Color scheme) { MinimumSlope = minimumSlope; MaximumSlope = maximumSlope; Scheme = scheme; }
        public double MinimumSlope { get; private set; }
        public double MaximumSlope { get; private set; }
        public Color Scheme { get; private set; }
    }

    public partial class SurfaceAnalysisElevationData
    {
        public SurfaceAnalysisElevationData(double minimumElevation, double maximumElevation, Color scheme) { MinimumElevation = minimumElevation; MaximumElevation = maximumElevation; Scheme = scheme; }
        public double MinimumElevation { get; private set; }
        public double MaximumElevation { get; private set; }
        public Color Scheme { get; private set; }
    }

    public partial class SurfaceAnalysisContourData
    {
        public SurfaceAnalysisContourData(double minimumElevation, double maximumElevation, Color scheme) { MinimumElevation = minimumElevation; MaximumElevation = maximumElevation; Scheme = scheme; }
        public double MinimumElevation { get; private set; }
        public double MaximumElevation { get; private set; }
        public Color Scheme { get; private set; }
    }

    public partial class SurfaceAnalysisDirectionData
    {
        public SurfaceAnalysisDirectionData(double minimumDirection, double maximumDirection, Color scheme) { MinimumDirection = minimumDirection; MaximumDirection = maximumDirection; Scheme = scheme; }
        public double MinimumDirection { get; private set; }
        public double MaximumDirection { get; private set; }
        public Color Scheme { get; private set; }
    }

    public partial class SurfaceAnalysisSlopeArrowData
    {
        public SurfaceAnalysisSlopeArrowData(double minimumSlope, double maximumSlope, Color scheme) { MinimumSlope = minimumSlope; MaximumSlope = maximumSlope; Scheme = scheme; }
        public double MinimumSlope { get; private set; }
        public double MaximumSlope { get; private set; }
        public Color Scheme { get; private set; }
    }

    public partial class SurfaceAnalysisUserDefinedContourData
    {
        public SurfaceAnalysisUserDefinedContourData(double elevation, Color color) { Elevation = elevation; Color = color; }
        public double Elevation { get; private set; }
        public Color Color { get; private set; }
    }

    public partial class SurfaceDefinitionBoundaries
    {
        private readonly TinSurface surface;
        internal SurfaceDefinitionBoundaries(TinSurface surface) { this.surface = surface; }

        /// <summary>Adds the closed curves as boundaries of one kind (arcs are followed by short chords).</summary>
        public void AddBoundaries(ObjectIdCollection boundaryEntities, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline) =>
            surface.AddOperation(new SurfaceOperationRecord
            {
                Kind = SurfaceOperationRecord.Boundaries,
                Shapes = boundaryEntities.Select(TinSurface.PathOf).ToList(),
                BoundaryType = boundaryType,
                NonDestructive = useNonDestructiveBreakline,
            });
    }

    public partial class SurfaceDefinitionBreaklines
    {
        private readonly TinSurface surface;
        internal SurfaceDefinitionBreaklines(TinSurface surface) { this.surface = surface; }

        /// <summary>Adds the curves' vertices as surface data: vertices closer than the weeding distance that turn less than the
        /// weeding angle (radians) are dropped, then points are added so none are further apart than the maximum distance.</summary>
        public void AddStandardBreaklines(ObjectIdCollection entities, double midOrdinateDistance, double maximumDistance, double weedingDistance, double weedingAngle) =>
            surface.AddOperation(new SurfaceOperationRecord
            {
                Kind = SurfaceOperationRecord.Breaklines,
                Shapes = entities.Select(id => Supplement(Weed(TinSurface.PathOf(id), weedingDistance, weedingAngle), maximumDistance)).ToList(),
            });

        /// <summary>
        /// AddStandardBreaklines and AddBoundaries ignore their mid-ordinate distance in this stub,
        /// because arcs arrive from PathOf already split into chords. The real API uses that
        /// distance to set how finely arc segments are tessellated.
        /// </summary>
        private static List<Point3d> Weed(List<Point3d> pts, double distance, double angle)
        {
            var kept = new List<Point3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                if (kept.Count > 0 && i + 1 < pts.Count)
                {
                    var a = kept[kept.Count - 1];
                    var turn = new Vector2d(pts[i].X - a.X, pts[i].Y - a.Y).GetAngleTo(new Vector2d(pts[i + 1].X - pts[i].X, pts[i + 1].Y - pts[i].Y));
                    if (Plan(a, pts[i]) < distance && turn < angle) continue;
                }
                kept.Add(pts[i]);
            }
            return kept;
        }

        private static List<Point3d> Supplement(List<Point3d> pts, double maximum)
        {
            if (maximum <= 0 || pts.Count < 2) return pts;
            var r = new List<Point3d> { pts[0] };
            for (int i = 1; i < pts.Count; i++)
            {
                int n = (int)Math.Ceiling(Plan(pts[i - 1], pts[i]) / maximum - 1e-9);
                for (int k = 1; k < n; k++) r.Add(pts[i - 1] + pts[i - 1].GetVectorTo(pts[i]) * ((double)k / n));
                r.Add(pts[i]);
            }
            return r;
        }

        private static double Plan(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }

    /// <summary>The steps of a TIN surface's definition.</summary>
    public partial class SurfaceOperations
    {
        private readonly TinSurface surface;
        internal SurfaceOperations(TinSurface surface) { this.surface = surface; }
        public int Count => surface.operations.Count;
    }

    public partial class SurfaceContourLabelGroup : Entity
    {
        internal ObjectId minorContourLabelStyleId, majorContourLabelStyleId;

        public ObjectId MinorContourLabelStyleId
        {
            get => minorContourLabelStyleId;
            set { database?.TransactionManager.TopTransaction?.Snapshot(this); minorContourLabelStyleId = value; }
        }

        public ObjectId MajorContourLabelStyleId
        {
            get => majorContourLabelStyleId;
            set { database?.TransactionManager.TopTransaction?.Snapshot(this); majorContourLabelStyleId = value; }
        }
    }
    public partial class TinSurface
    {
        /// <summary>The triangle under a plan point; throws when the point is off the surface.</summary>
        public TinSurfaceTriangle FindTriangleAtXY(double x, double y)
        {
            var m = Mesh();
            int t = m.FindTriangle(x, y);
            if (t < 0) throw new CivilException("The point (" + x + "," + y + ") is not on the surface " + Name);
            return new TinSurfaceTriangle(new TinSurfaceVertex(m.Corner(t, 0)), new TinSurfaceVertex(m.Corner(t, 1)), new TinSurfaceVertex(m.Corner(t, 2)));
        }
    }

}
