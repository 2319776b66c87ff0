// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.DatabaseServices): entities with real geometry
// computed from their vertices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13,
        LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35,
        LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80,
        LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158,
        LineWeight200 = 200, LineWeight211 = 211
    }
    public enum AttachmentPoint { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9, BaseLeft = 10, BaseCenter = 11, BaseRight = 12 }
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum AnnotativeStates { NotApplicable = 0, True = 1, False = 2 }
    public enum Poly3dType { SimplePoly = 0, QuadSplinePoly = 1, CubicSplinePoly = 2 }
    public enum Poly2dType { SimplePoly = 0, FitCurvePoly = 1, QuadSplinePoly = 2, CubicSplinePoly = 3 }

    public abstract class Entity : DBObject
    {
        internal ObjectId layerId;
        internal string pendingLayer;
        internal ObjectId linetypeId;
        internal string pendingLinetype;
        internal Color color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        internal LineWeight lineWeight = LineWeight.ByLayer;
        internal bool visible = true;

        public double LinetypeScale { get; set; } = 1;
        public ObjectId MaterialId { get; set; }
        public Transparency Transparency { get; set; }
        public bool CastShadows { get; set; }
        public bool ReceiveShadows { get; set; }
        public ObjectId BlockId => ownerId;
        public string BlockName => ownerId.Target is BlockTableRecord b ? b.Name : "";
        public bool Visible { get => visible; set => visible = value; }
        public LineWeight LineWeight { get => lineWeight; set => lineWeight = value; }
        public Color Color { get => color; set => color = value ?? Color.FromColorIndex(ColorMethod.ByLayer, 256); }
        public int ColorIndex { get => color.ColorIndex; set => color = Color.FromColorIndex(value == 256 ? ColorMethod.ByLayer : value == 0 ? ColorMethod.ByBlock : ColorMethod.ByAci, (short)value); }
        public EntityColor EntityColor => new EntityColor(color.ColorMethod, color.ColorIndex);
        public bool IsPlanar => true;
        public virtual bool Annotative => false;
        public virtual bool CloneMeForDragging => true;

        private Database Db => database ?? HostApplicationServices.WorkingDatabase;

        public string Layer
        {
            get => layerId.Target is LayerTableRecord l ? l.Name : pendingLayer ?? "0";
            set
            {
                var db = Db;
                if (db == null) { pendingLayer = value; return; }
                var lt = (LayerTable)db.LayerTableId.Target;
                if (!lt.Has(value)) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "Layer " + value);
                layerId = lt[value];
                pendingLayer = database == null ? value : null;
            }
        }

        public ObjectId LayerId
        {
            get => layerId;
            set { layerId = value; pendingLayer = value.Target is LayerTableRecord l && database == null ? l.Name : null; }
        }

        public string Linetype
        {
            get => linetypeId.Target is LinetypeTableRecord l ? l.Name : pendingLinetype ?? "ByLayer";
            set
            {
                var db = Db;
                if (db == null) { pendingLinetype = value; return; }
                var lt = (LinetypeTable)db.LinetypeTableId.Target;
                if (!lt.Has(value)) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "Linetype " + value);
                linetypeId = lt[value];
                pendingLinetype = database == null ? value : null;
            }
        }

        public ObjectId LinetypeId { get => linetypeId; set => linetypeId = value; }

        public void SetDatabaseDefaults() => SetDatabaseDefaults(Db);
        public void SetDatabaseDefaults(Database db)
        {
            if (db == null) return;
            layerId = db.Clayer;
            pendingLayer = database == null && db.Clayer.Target is LayerTableRecord l ? l.Name : null;
            linetypeId = db.Celtype;
            color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            lineWeight = LineWeight.ByLayer;
        }

        public void SetLayerId(ObjectId id, bool doSubents) => LayerId = id;
        public void SetPropertiesFrom(Entity other)
        {
            layerId = other.layerId; pendingLayer = other.pendingLayer; linetypeId = other.linetypeId; color = other.color;
            lineWeight = other.lineWeight; LinetypeScale = other.LinetypeScale; visible = other.visible;
        }

        /// <summary>Called when the entity joins a database: layer and linetype names set before then are looked up there.</summary>
        internal void ResolvePending()
        {
            var lt = (LayerTable)database.LayerTableId.Target;
            string layer = pendingLayer ?? (layerId.Database != database && layerId.Target is LayerTableRecord l ? l.Name : null);
            if (layer != null) layerId = lt.Has(layer) ? lt[layer] : database.Clayer;
            if (layerId.IsNull) layerId = database.Clayer;
            pendingLayer = null;
            var lty = (LinetypeTable)database.LinetypeTableId.Target;
            string linetype = pendingLinetype ?? (linetypeId.Database != database && linetypeId.Target is LinetypeTableRecord t ? t.Name : null);
            if (linetype != null) linetypeId = lty.Has(linetype) ? lty[linetype] : database.Celtype;
            if (linetypeId.IsNull) linetypeId = database.Celtype;
            pendingLinetype = null;
            OnResolved();
        }

        /// <summary>Called after the entity joined a database and its layer and linetype were looked up.</summary>
        protected internal virtual void OnResolved() { }

        /// <summary>Points that bound the entity; GeometricExtents is their box.</summary>
        protected internal virtual IEnumerable<Point3d> ExtentPoints() => Enumerable.Empty<Point3d>();

        public virtual Extents3d GeometricExtents
        {
            get
            {
                var pts = ExtentPoints().ToList();
                if (pts.Count == 0) throw new Runtime.Exception(ErrorStatus.NotApplicable, "eInvalidExtents");
                var e = new Extents3d(pts[0], pts[0]);
                foreach (var p in pts) e.AddPoint(p);
                return e;
            }
        }

        public Extents3d? Bounds
        {
            get { try { return GeometricExtents; } catch (Runtime.Exception) { return null; } }
        }

        /// <summary>Moves, rotates or scales every point of the entity.</summary>
        public virtual void TransformBy(Matrix3d transform)
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            TransformFields(this, transform);
        }

        internal static void TransformFields(object target, Matrix3d m)
        {
            for (var t = target.GetType(); t != null && t != typeof(Entity); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType == typeof(Point3d)) f.SetValue(target, ((Point3d)f.GetValue(target)).TransformBy(m));
                    else if (f.FieldType == typeof(List<Point3d>) && f.GetValue(target) is List<Point3d> list)
                        for (int i = 0; i < list.Count; i++) list[i] = list[i].TransformBy(m);
                    else if (f.FieldType == typeof(List<PolyVertex>) && f.GetValue(target) is List<PolyVertex> verts)
                        foreach (var v in verts) { var p = new Point3d(v.X, v.Y, v.Z).TransformBy(m); v.X = p.X; v.Y = p.Y; v.Z = p.Z; }
                }
        }

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var c = (Entity)Clone();
            c.TransformBy(transform);
            return c;
        }

        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception(ErrorStatus.NotApplicable, "Cannot explode " + GetType().Name);

        /// <summary>Crossing points of the two entities' paths, in plan.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // Unlike AutoCAD, which intersects the exact geometry, this stub intersects the chord
            // approximations from PathPoints in the XY plane. Crossings on arcs and circles are
            // therefore close but not exact, and an extended end reaches only 1e6 units past the
            // last point.
            var a = (this as Curve)?.PathPoints();
            var b = (entityPointer as Curve)?.PathPoints();
            if (a == null || b == null) return;
            if (intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth) a = Extend(a);
            if (intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth) b = Extend(b);
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    var s1 = new LineSegment2d(new Point2d(a[i].X, a[i].Y), new Point2d(a[i + 1].X, a[i + 1].Y));
                    var s2 = new LineSegment2d(new Point2d(b[j].X, b[j].Y), new Point2d(b[j + 1].X, b[j + 1].Y));
                    var x = s1.IntersectWith(s2);
                    if (x == null) continue;
                    double t = s1.Length == 0 ? 0 : s1.StartPoint.GetDistanceTo(x[0]) / s1.Length;
                    var p = new Point3d(x[0].X, x[0].Y, a[i].Z + (a[i + 1].Z - a[i].Z) * t);
                    bool dup = false;
                    foreach (Point3d q in points) if (q.DistanceTo(p) < 1e-9) dup = true;
                    if (!dup) points.Add(p);
                }
        }

        /// <summary>
        /// This stub ignores the projection plane and gives the same plan crossings as the overload
        /// without it, unlike AutoCAD, which projects both entities onto that plane first.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker, otherGraphicSystemMarker);

        private static List<Point3d> Extend(List<Point3d> pts)
        {
            if (pts.Count < 2) return pts;
            var r = new List<Point3d>(pts);
            const double far = 1e6;
            var d0 = pts[1].GetVectorTo(pts[0]); if (d0.Length > 0) r[0] = pts[0] + d0.GetNormal() * far;
            var d1 = pts[pts.Count - 2].GetVectorTo(pts[pts.Count - 1]); if (d1.Length > 0) r[r.Count - 1] = pts[pts.Count - 1] + d1.GetNormal() * far;
            return r;
        }

        /// <summary>
        /// In this stub highlighting, drawing and the graphics-modified notice do nothing, unlike
        /// AutoCAD, which updates the entity on screen.
        /// </summary>
        public void Highlight() { }
        public void Unhighlight() { }
        public void Draw() { }
        public void RecordGraphicsModified() { }
        public ObjectId[] GetPersistentReactorIds() => new ObjectId[0];

        public void GetGripPoints(Point3dCollection gripPoints, IntegerCollection snapModes, IntegerCollection geometryIds)
        {
            foreach (var p in ExtentPoints()) gripPoints.Add(p);
        }
        public void GetStretchPoints(Point3dCollection points) { foreach (var p in ExtentPoints()) points.Add(p); }
    }

    /// <summary>A vertex of a polyline: position and bulge.</summary>
    public class PolyVertex
    {
        public double X, Y, Z, Bulge, StartWidth, EndWidth;
    }

    public abstract class Curve : Entity
    {
        /// <summary>The curve as points along it (arcs divided into short chords).</summary>
        internal abstract List<Point3d> PathPoints();

        public virtual bool Closed { get; set; }
        public virtual bool IsPeriodic => false;
        public virtual Point3d StartPoint { get => PathPoints().FirstOrDefault(); set { } }
        public virtual Point3d EndPoint { get => PathPoints().LastOrDefault(); set { } }
        /// <summary>
        /// Parameters here run from 0 to Length along the path, unlike AutoCAD arcs and circles,
        /// whose parameters are angles in radians.
        /// </summary>
        public virtual double StartParam => 0;
        public virtual double EndParam => Length;
        public virtual double Length => PathLength(PathPoints());
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        internal static double PathLength(List<Point3d> pts)
        {
            double s = 0;
            for (int i = 0; i + 1 < pts.Count; i++) s += pts[i].DistanceTo(pts[i + 1]);
            return s;
        }

        public virtual double Area
        {
            get
            {
                var p = PathPoints();
                double a = 0;
                // This stub takes the shoelace area of the chord points in XY, so arcs give an
                // approximate value, unlike AutoCAD's exact area; Circle overrides this with the
                // exact formula.
                for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; }
                return Math.Abs(a) / 2;
            }
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() => PathPoints();

        public virtual Point3d GetPointAtDist(double dist)
        {
            var pts = PathPoints();
            if (dist < -1e-9 || dist > PathLength(pts) + 1e-9) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double l = pts[i].DistanceTo(pts[i + 1]);
                if (dist <= l || i + 2 == pts.Count) return l == 0 ? pts[i] : pts[i] + pts[i].GetVectorTo(pts[i + 1]) * (Math.Min(dist, l) / l);
                dist -= l;
            }
            return pts.FirstOrDefault();
        }

        public virtual double GetDistAtPoint(Point3d point)
        {
            var pts = PathPoints();
            double best = double.MaxValue, result = 0, run = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var seg = new LineSegment2d(new Point2d(pts[i].X, pts[i].Y), new Point2d(pts[i + 1].X, pts[i + 1].Y));
                var c = seg.GetClosestPointTo(new Point2d(point.X, point.Y));
                double d = c.GetDistanceTo(new Point2d(point.X, point.Y));
                if (d < best) { best = d; result = run + seg.StartPoint.GetDistanceTo(c) * (seg.Length == 0 ? 0 : pts[i].DistanceTo(pts[i + 1]) / seg.Length); }
                run += pts[i].DistanceTo(pts[i + 1]);
            }
            return result;
        }

        /// <summary>
        /// In this stub a parameter equals a distance for every curve that doesn't override these.
        /// That matches an AutoCAD line, but for an AutoCAD arc or circle the parameter is the
        /// angle.
        /// </summary>
        public virtual double GetParameterAtDistance(double dist) => dist;
        public virtual double GetDistanceAtParameter(double param) => param;
        public virtual Point3d GetPointAtParameter(double param) => GetPointAtDist(GetDistanceAtParameter(param));
        public virtual double GetParameterAtPoint(Point3d point) => GetParameterAtDistance(GetDistAtPoint(point));

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            var pts = PathPoints();
            if (pts.Count == 1) return pts[0];
            Point3d best = pts.FirstOrDefault(); double bd = double.MaxValue;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var d = pts[i].GetVectorTo(pts[i + 1]);
                double l2 = d.DotProduct(d);
                double t = l2 == 0 ? 0 : pts[i].GetVectorTo(givenPoint).DotProduct(d) / l2;
                // With extend set, only a two-point path is extended past its ends; longer paths
                // are clamped to their segments.
                if (!extend || pts.Count > 2) t = Math.Max(0, Math.Min(1, t));
                var c = pts[i] + d * t;
                double dist = new Point3d(c.X, c.Y, 0).DistanceTo(new Point3d(givenPoint.X, givenPoint.Y, 0));
                if (dist < bd) { bd = dist; best = c; }
            }
            return best;
        }
        /// <summary>
        /// This stub ignores the direction and takes the nearest point in plan, unlike AutoCAD,
        /// which projects the point onto the curve along that direction.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend) => GetClosestPointTo(givenPoint, extend);

        public Vector3d GetFirstDerivative(double param)
        {
            var pts = PathPoints();
            double dist = GetDistanceAtParameter(param), run = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double l = pts[i].DistanceTo(pts[i + 1]);
                if (dist <= run + l || i + 2 == pts.Count) return pts[i].GetVectorTo(pts[i + 1]);
                run += l;
            }
            return Vector3d.XAxis;
        }
        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));

        public virtual void ReverseCurve() { }

        /// <summary>
        /// In this stub offsetting and splitting throw NotImplementedYet unless a subclass
        /// overrides them, unlike AutoCAD, which supports them on its curves.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual DBObjectCollection GetSplitCurves(Point3dCollection points) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual DBObjectCollection GetSplitCurves(DoubleCollection values) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }

    [ClassInfo("AcDbLine", "LINE")]
    public class Line : Curve
    {
        internal Point3d start, end;
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { start = pointer1; end = pointer2; }
        public override Point3d StartPoint { get => start; set => start = value; }
        public override Point3d EndPoint { get => end; set => end = value; }
        public Vector3d Delta => start.GetVectorTo(end);
        public double Angle { get { double a = Math.Atan2(end.Y - start.Y, end.X - start.X); return a < 0 ? a + 2 * Math.PI : a; } }
        public double Thickness { get; set; }
        internal override List<Point3d> PathPoints() => new List<Point3d> { start, end };
        public override void ReverseCurve() { var s = start; start = end; end = s; }
    }

    [ClassInfo("AcDbArc", "ARC")]
    public class Arc : Curve
    {
        internal Point3d center;
        public Point3d Center { get => center; set => center = value; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { this.center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public double TotalAngle { get { double a = EndAngle - StartAngle; while (a <= 0) a += 2 * Math.PI; return a; } }
        public override double Length => Radius * TotalAngle;
        internal override List<Point3d> PathPoints()
        {
            int n = Math.Max(2, (int)(TotalAngle / (Math.PI / 90)));
            return Enumerable.Range(0, n + 1).Select(i => StartAngle + TotalAngle * i / n)
                .Select(a => new Point3d(center.X + Radius * Math.Cos(a), center.Y + Radius * Math.Sin(a), center.Z)).ToList();
        }
    }

    [ClassInfo("AcDbCircle", "CIRCLE")]
    public class Circle : Curve
    {
        internal Point3d center;
        public Point3d Center { get => center; set => center = value; }
        public double Radius { get; set; }
        public double Diameter { get => 2 * Radius; set => Radius = value / 2; }
        public double Circumference => 2 * Math.PI * Radius;
        public Circle() { }
        /// <summary>
        /// This stub ignores the normal argument, so the circle lies parallel to XY, unlike
        /// AutoCAD, which uses it as the circle's plane normal.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { this.center = center; Radius = radius; }
        public override bool Closed { get => true; set { } }
        public override double Length => Circumference;
        public override double Area => Math.PI * Radius * Radius;
        internal override List<Point3d> PathPoints() =>
            Enumerable.Range(0, 181).Select(i => 2 * Math.PI * i / 180).Select(a => new Point3d(center.X + Radius * Math.Cos(a), center.Y + Radius * Math.Sin(a), center.Z)).ToList();
    }

    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }

    [ClassInfo("AcDbPolyline", "LWPOLYLINE")]
    public class Polyline : Curve
    {
        internal List<PolyVertex> vertices = new List<PolyVertex>();
        internal bool closed;
        public Polyline() { }
        public Polyline(int vertices) { }
        public int NumberOfVertices => vertices.Count;
        public override bool Closed { get => closed; set => closed = value; }
        public double Elevation { get => vertices.Count > 0 ? vertices[0].Z : elevation; set { elevation = value; foreach (var v in vertices) v.Z = value; } }
        internal double elevation;
        public double ConstantWidth { get; set; }
        public bool Plinegen { get; set; }
        public bool HasBulges => vertices.Any(v => v.Bulge != 0);
        public bool IsOnlyLines => !HasBulges;
        public double Thickness { get; set; }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            vertices.Insert(index, new PolyVertex { X = pt.X, Y = pt.Y, Z = elevation, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }
        public void RemoveVertexAt(int index) => vertices.RemoveAt(index);
        public Point2d GetPoint2dAt(int index) => new Point2d(vertices[index].X, vertices[index].Y);
        public Point3d GetPoint3dAt(int index) => new Point3d(vertices[index].X, vertices[index].Y, vertices[index].Z);
        public void SetPointAt(int index, Point2d pt) { vertices[index].X = pt.X; vertices[index].Y = pt.Y; }
        public double GetBulgeAt(int index) => vertices[index].Bulge;
        public void SetBulgeAt(int index, double bulge) => vertices[index].Bulge = bulge;
        public double GetStartWidthAt(int index) => vertices[index].StartWidth;
        public double GetEndWidthAt(int index) => vertices[index].EndWidth;
        public SegmentType GetSegmentType(int index) =>
            index >= vertices.Count - (closed ? 0 : 1) ? SegmentType.Empty : vertices[index].Bulge != 0 ? SegmentType.Arc : SegmentType.Line;
        public LineSegment2d GetLineSegment2dAt(int index) => new LineSegment2d(GetPoint2dAt(index), GetPoint2dAt((index + 1) % vertices.Count));
        public LineSegment3d GetLineSegmentAt(int index) => new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt((index + 1) % vertices.Count));
        public override Point3d StartPoint => vertices.Count == 0 ? Point3d.Origin : GetPoint3dAt(0);
        public override Point3d EndPoint => vertices.Count == 0 ? Point3d.Origin : closed ? GetPoint3dAt(0) : GetPoint3dAt(vertices.Count - 1);
        public override double EndParam => closed ? vertices.Count : Math.Max(0, vertices.Count - 1);

        /// <summary>Points along one segment; an arc segment (bulge) is divided into short chords.</summary>
        internal static IEnumerable<Point3d> SegmentPoints(Point3d a, Point3d b, double bulge)
        {
            if (bulge == 0) { yield return b; yield break; }
            double theta = 4 * Math.Atan(bulge);
            double chord = a.DistanceTo(b);
            if (chord == 0) { yield return b; yield break; }
            double radius = Math.Abs(chord / (2 * Math.Sin(theta / 2)));
            var mid = new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
            var dir = a.GetVectorTo(b).GetNormal();
            var left = new Vector3d(-dir.Y, dir.X, 0);
            var center = mid + left * (chord / (2 * Math.Tan(theta / 2)));
            double a0 = Math.Atan2(a.Y - center.Y, a.X - center.X);
            int n = Math.Max(2, (int)(Math.Abs(theta) / (Math.PI / 90)));
            for (int i = 1; i <= n; i++)
            {
                double ang = a0 + theta * i / n;
                yield return new Point3d(center.X + radius * Math.Cos(ang), center.Y + radius * Math.Sin(ang), a.Z + (b.Z - a.Z) * i / n);
            }
        }

        internal override List<Point3d> PathPoints()
        {
            var r = new List<Point3d>();
            if (vertices.Count == 0) return r;
            r.Add(GetPoint3dAt(0));
            int segs = closed ? vertices.Count : vertices.Count - 1;
            for (int i = 0; i < segs; i++) r.AddRange(SegmentPoints(GetPoint3dAt(i), GetPoint3dAt((i + 1) % vertices.Count), vertices[i].Bulge));
            return r;
        }

        public override double GetDistanceAtParameter(double param)
        {
            int i = (int)Math.Floor(param);
            double d = 0;
            for (int k = 0; k < i && k < vertices.Count; k++) d += PathLength(new[] { GetPoint3dAt(k) }.Concat(SegmentPoints(GetPoint3dAt(k), GetPoint3dAt((k + 1) % vertices.Count), vertices[k].Bulge)).ToList());
            if (param > i && i < vertices.Count)
                d += (param - i) * PathLength(new[] { GetPoint3dAt(i) }.Concat(SegmentPoints(GetPoint3dAt(i), GetPoint3dAt((i + 1) % vertices.Count), vertices[i].Bulge)).ToList());
            return d;
        }

        public override double GetParameterAtDistance(double dist)
        {
            int segs = closed ? vertices.Count : vertices.Count - 1;
            for (int k = 0; k < segs; k++)
            {
                double l = PathLength(new[] { GetPoint3dAt(k) }.Concat(SegmentPoints(GetPoint3dAt(k), GetPoint3dAt((k + 1) % vertices.Count), vertices[k].Bulge)).ToList());
                if (dist <= l) return k + (l == 0 ? 0 : dist / l);
                dist -= l;
            }
            return segs;
        }

        public override void ReverseCurve()
        {
            var list = vertices.AsEnumerable().Reverse().ToList();
            var bulges = list.Select(v => v.Bulge).ToList();
            for (int i = 0; i < list.Count; i++) list[i].Bulge = -(i + 1 < list.Count ? bulges[i + 1] : 0);
            vertices = list;
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            // This stub gives a Line for every segment, bulged ones included, and drops widths,
            // unlike AutoCAD, which gives an Arc for each bulged segment.
            int segs = closed ? vertices.Count : vertices.Count - 1;
            for (int i = 0; i < segs; i++)
            {
                var l = new Line(GetPoint3dAt(i), GetPoint3dAt((i + 1) % vertices.Count));
                l.SetPropertiesFrom(this);
                entitySet.Add(l);
            }
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            // This stub moves each vertex by offsetDist perpendicular to the chord between its
            // neighbours and keeps the bulges. Corners are not trimmed or joined and arc radii
            // stay the same, unlike AutoCAD's true offset curve.
            var c = (Polyline)Clone();
            int n = vertices.Count;
            for (int i = 0; i < n; i++)
            {
                var prev = GetPoint3dAt(Math.Max(0, i - 1)); var next = GetPoint3dAt(Math.Min(n - 1, i + 1));
                var dir = prev.GetVectorTo(next).GetNormal();
                var left = new Vector3d(dir.Y, -dir.X, 0);
                c.vertices[i].X += left.X * offsetDist; c.vertices[i].Y += left.Y * offsetDist;
            }
            var r = new DBObjectCollection(); r.Add(c); return r;
        }
    }

    [ClassInfo("AcDb2dPolyline", "POLYLINE")]
    public class Polyline2d : Curve, IEnumerable
    {
        internal List<PolyVertex> vertices = new List<PolyVertex>();
        internal bool closed;
        public Polyline2d() { }
        /// <summary>
        /// This stub ignores the type, startWidth and endWidth arguments; AutoCAD keeps them on the
        /// polyline and its vertices.
        /// </summary>
        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            for (int i = 0; i < vertices.Count; i++)
                this.vertices.Add(new PolyVertex { X = vertices[i].X, Y = vertices[i].Y, Z = elevation, Bulge = bulges != null && i < bulges.Count ? bulges[i] : 0 });
            this.closed = closed;
        }
        public override bool Closed { get => closed; set => closed = value; }
        public double Elevation { get; set; }
        internal override List<Point3d> PathPoints()
        {
            var r = new List<Point3d>();
            if (vertices.Count == 0) return r;
            Point3d P(int i) => new Point3d(vertices[i].X, vertices[i].Y, vertices[i].Z);
            r.Add(P(0));
            int segs = closed ? vertices.Count : vertices.Count - 1;
            for (int i = 0; i < segs; i++) r.AddRange(Polyline.SegmentPoints(P(i), P((i + 1) % vertices.Count), vertices[i].Bulge));
            return r;
        }
        /// <summary>
        /// In this stub enumeration yields no vertex ids, unlike AutoCAD, which yields the ids of
        /// the polyline's vertices.
        /// </summary>
        public IEnumerator GetEnumerator() => Enumerable.Empty<ObjectId>().GetEnumerator();
    }

    [ClassInfo("AcDb3dPolyline", "POLYLINE")]
    public class Polyline3d : Curve, IEnumerable
    {
        [Ownership] internal List<long> vertexHandles = new List<long>();
        internal bool closed;
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            this.closed = closed;
            foreach (Point3d p in vertices) pending.Add(p);
        }
        internal List<Point3d> pending = new List<Point3d>();
        public Poly3dType PolyType { get; set; } = Poly3dType.SimplePoly;
        public override bool Closed { get => closed; set => closed = value; }

        private IEnumerable<PolylineVertex3d> Vertices =>
            vertexHandles.Select(h => database != null && database.Objects.TryGetValue(h, out var o) ? o as PolylineVertex3d : null).Where(v => v != null && !v.IsErased);

        protected internal override void OnAddedToDatabase(Database db)
        {
            foreach (var p in pending)
            {
                var v = new PolylineVertex3d(p);
                vertexHandles.Add(db.AddObject(v, ObjectId).OldId);
                db.TransactionManager.TopTransaction?.Track(v);
            }
            pending.Clear();
        }

        protected internal override void OnChildRemoved(ObjectId child) => vertexHandles.Remove(child.OldId);

        public ObjectId AppendVertex(PolylineVertex3d vertex)
        {
            if (database == null) { pending.Add(vertex.Position); return ObjectId.Null; }
            database.TransactionManager.TopTransaction?.Snapshot(this);
            var id = database.AddObject(vertex, ObjectId);
            vertexHandles.Add(id.OldId);
            return id;
        }

        public ObjectId InsertVertexAt(PolylineVertex3d indexVertex, PolylineVertex3d newVertex)
        {
            var id = database.AddObject(newVertex, ObjectId);
            int i = indexVertex == null ? -1 : vertexHandles.IndexOf(indexVertex.handle);
            vertexHandles.Insert(i + 1, id.OldId);
            return id;
        }

        internal override List<Point3d> PathPoints()
        {
            var r = (database == null ? pending : Vertices.Select(v => v.Position)).ToList();
            if (closed && r.Count > 1) r.Add(r[0]);
            return r;
        }

        public override Point3d StartPoint { get { var p = PathPoints(); return p.Count == 0 ? Point3d.Origin : p[0]; } }
        public override Point3d EndPoint { get { var p = PathPoints(); return p.Count == 0 ? Point3d.Origin : p[p.Count - 1]; } }
        public override double EndParam => Math.Max(0, PathPoints().Count - 1);

        /// <summary>A copy with each vertex moved straight onto the plane.</summary>
        public Curve GetOrthoProjectedCurve(Plane plane)
        {
            var n = plane.Normal.GetNormal();
            var pts = (database == null ? pending : Vertices.Select(v => v.Position)).Select(p => p - n * (p - plane.Origin).DotProduct(n));
            return new Polyline3d(PolyType, new Point3dCollection(pts.ToArray()), closed);
        }

        public override double GetDistanceAtParameter(double param)
        {
            var p = PathPoints(); double d = 0; int i = 0;
            for (; i < (int)Math.Floor(param) && i + 1 < p.Count; i++) d += p[i].DistanceTo(p[i + 1]);
            if (i + 1 < p.Count) d += (param - i) * p[i].DistanceTo(p[i + 1]);
            return d;
        }

        public override double GetParameterAtDistance(double dist)
        {
            var p = PathPoints();
            for (int k = 0; k + 1 < p.Count; k++)
            {
                double l = p[k].DistanceTo(p[k + 1]);
                if (dist <= l) return k + (l == 0 ? 0 : dist / l);
                dist -= l;
            }
            return Math.Max(0, p.Count - 1);
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            foreach (var v in Vertices) v.Position = v.Position.TransformBy(transform);
        }

        public override object Clone()
        {
            var c = (Polyline3d)base.Clone();
            c.vertexHandles = new List<long>();
            c.pending = PathPoints();
            if (closed && c.pending.Count > 1) c.pending.RemoveAt(c.pending.Count - 1);
            return c;
        }

        public override void ReverseCurve()
        {
            if (database == null) pending.Reverse(); else vertexHandles.Reverse();
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            var p = PathPoints();
            for (int i = 0; i + 1 < p.Count; i++) { var l = new Line(p[i], p[i + 1]); l.SetPropertiesFrom(this); entitySet.Add(l); }
        }

        /// <summary>
        /// In this stub changing the type only sets PolyType and Straighten does nothing, so
        /// PathPoints always joins vertices with straight segments. AutoCAD instead fits spline
        /// vertices or removes them.
        /// </summary>
        public void ConvertToPolyType(Poly3dType newVal) => PolyType = newVal;
        public void Straighten() { }

        public IEnumerator GetEnumerator() =>
            (database == null ? new List<ObjectId>() : Vertices.Select(v => v.ObjectId).ToList()).GetEnumerator();
    }

    public abstract class Vertex : Entity { }

    [ClassInfo("AcDb3dPolylineVertex", "VERTEX")]
    public class PolylineVertex3d : Vertex
    {
        internal Point3d position;
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { this.position = position; }
        public Point3d Position { get => position; set => position = value; }
        public Vertex3dType VertexType => Vertex3dType.SimpleVertex;
        protected internal override IEnumerable<Point3d> ExtentPoints() { yield return position; }
    }

    public enum Vertex3dType { SimpleVertex = 0, ControlVertex = 1, FitVertex = 2 }

    [ClassInfo("AcDb2dVertex", "VERTEX")]
    public class Vertex2d : Vertex
    {
        internal Point3d position;
        public Vertex2d() { }
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) { this.position = position; Bulge = bulge; }
        public Point3d Position { get => position; set => position = value; }
        public double Bulge { get; set; }
    }

    [ClassInfo("AcDbPoint", "POINT")]
    public class DBPoint : Entity
    {
        internal Point3d position;
        public DBPoint() { }
        public DBPoint(Point3d position) { this.position = position; }
        public Point3d Position { get => position; set => position = value; }
        protected internal override IEnumerable<Point3d> ExtentPoints() { yield return position; }
    }

    [ClassInfo("AcDbFace", "3DFACE")]
    public class Face : Entity
    {
        internal Point3d[] vertices = new Point3d[4];
        public Face() { }
        /// <summary>
        /// This stub ignores the edge-visibility arguments, and IsEdgeVisibleAt always gives true,
        /// unlike AutoCAD, which keeps each edge's visibility.
        /// </summary>
        public Face(Point3d pt0, Point3d pt1, Point3d pt2, Point3d pt3, bool e0vis, bool e1vis, bool e2vis, bool e3vis) { vertices = new[] { pt0, pt1, pt2, pt3 }; }
        public Point3d GetVertexAt(short index) => vertices[index];
        public void SetVertexAt(short index, Point3d point) => vertices[index] = point;
        public bool IsEdgeVisibleAt(short index) => true;
        protected internal override IEnumerable<Point3d> ExtentPoints() => vertices;
        public override void TransformBy(Matrix3d transform)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i] = vertices[i].TransformBy(transform);
        }
    }

    [ClassInfo("AcDbSolid", "SOLID")]
    public class Solid : Entity
    {
        internal Point3d[] vertices = new Point3d[4];
        public Point3d GetPointAt(short index) => vertices[index];
        public void SetPointAt(short index, Point3d point) => vertices[index] = point;
        protected internal override IEnumerable<Point3d> ExtentPoints() => vertices;
    }

    [ClassInfo("AcDbRegion", "REGION")]
    public class Region : Entity
    {
        internal List<Point3d> boundary = new List<Point3d>();
        public double Area
        {
            get
            {
                double a = 0;
                for (int i = 0; i < boundary.Count; i++) { var q = boundary[(i + 1) % boundary.Count]; a += boundary[i].X * q.Y - q.X * boundary[i].Y; }
                return Math.Abs(a) / 2;
            }
        }
        public double Perimeter => Curve.PathLength(boundary.Concat(boundary.Take(1)).ToList());
        protected internal override IEnumerable<Point3d> ExtentPoints() => boundary;

        /// <summary>Regions from closed loops made of the curves (each closed curve, or curves that chain end to start).</summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var result = new DBObjectCollection();
            var open = new List<List<Point3d>>();
            foreach (DBObject o in curveSegments)
            {
                if (!(o is Curve c)) continue;
                var pts = c.PathPoints();
                if (c.Closed || pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) < 1e-6) result.Add(new Region { boundary = pts });
                else open.Add(pts);
            }
            while (open.Count > 0)
            {
                var chain = open[0]; open.RemoveAt(0);
                bool grew = true;
                while (grew && chain[0].DistanceTo(chain[chain.Count - 1]) > 1e-6)
                {
                    grew = false;
                    for (int i = 0; i < open.Count; i++)
                    {
                        var s = open[i];
                        if (s[0].DistanceTo(chain[chain.Count - 1]) < 1e-6) { chain.AddRange(s.Skip(1)); open.RemoveAt(i); grew = true; break; }
                        if (s[s.Count - 1].DistanceTo(chain[chain.Count - 1]) < 1e-6) { chain.AddRange(s.AsEnumerable().Reverse().Skip(1)); open.RemoveAt(i); grew = true; break; }
                    }
                }
                if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) < 1e-6) result.Add(new Region { boundary = chain });
            }
            return result;
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            // In this stub each chord of the boundary becomes a Line, unlike AutoCAD, which
            // explodes a region into its boundary curves, arcs included.
            for (int i = 0; i + 1 < boundary.Count; i++) entitySet.Add(new Line(boundary[i], boundary[i + 1]));
        }
    }

    [ClassInfo("AcDbHatch", "HATCH")]
    public class Hatch : Entity
    {
        internal List<List<Point3d>> loops = new List<List<Point3d>>();
        internal List<ObjectId> associated = new List<ObjectId>();
        public string PatternName { get; private set; } = "SOLID";
        public HatchPatternType PatternType { get; private set; } = HatchPatternType.PreDefined;
        public double PatternScale { get; set; } = 1;
        public double PatternAngle { get; set; }
        public bool Associative { get; set; }
        public int NumberOfLoops => loops.Count;
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Elevation { get; set; }
        public void SetHatchPattern(HatchPatternType type, string name) { PatternType = type; PatternName = name; }
        public void AppendLoop(HatchLoopTypes type, ObjectIdCollection ids)
        {
            foreach (ObjectId id in ids)
                if (id.Target is Curve c) { loops.Add(c.PathPoints()); associated.Add(id); }
        }
        /// <summary>
        /// EvaluateHatch does nothing in this stub, unlike AutoCAD, which computes the pattern
        /// lines or fill from the loops.
        /// </summary>
        public void EvaluateHatch(bool underEstimateNumLines) { }
        /// <summary>
        /// This stub adds the area of every loop, inner islands included, unlike AutoCAD, which
        /// leaves islands out of the hatched area.
        /// </summary>
        public double Area => loops.Sum(l => new Polyline3dArea(l).Area);
        protected internal override IEnumerable<Point3d> ExtentPoints() => loops.SelectMany(l => l);
        private struct Polyline3dArea
        {
            private readonly List<Point3d> p;
            public Polyline3dArea(List<Point3d> p) { this.p = p; }
            public double Area { get { double a = 0; for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; } return Math.Abs(a) / 2; } }
        }
    }
    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }
    [Flags] public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Derived = 4, Textbox = 8, Outermost = 16, NotClosed = 32, SelfIntersecting = 64, TextIsland = 128, Duplicate = 256 }

    [ClassInfo("AcDbText", "TEXT")]
    public class DBText : Entity
    {
        internal Point3d position, alignmentPoint;
        internal ObjectId textStyleId;
        public DBText() { }
        public string TextString { get; set; } = "";
        public Point3d Position { get => position; set => position = value; }
        public Point3d AlignmentPoint { get => alignmentPoint; set => alignmentPoint = value; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public double Oblique { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public AttachmentPoint Justify { get; set; } = AttachmentPoint.BaseLeft;
        public ObjectId TextStyleId { get => textStyleId; set => textStyleId = value; }
        public string TextStyleName => textStyleId.Target is TextStyleTableRecord t ? t.Name : "Standard";
        public bool IsDefaultAlignment => HorizontalMode == TextHorizontalMode.TextLeft && VerticalMode == TextVerticalMode.TextBase;
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Thickness { get; set; }
        /// <summary>
        /// In this stub non-default alignment changes nothing, unlike AutoCAD, which recomputes
        /// Position from AlignmentPoint and the justification.
        /// </summary>
        public void AdjustAlignment(Database alternateDatabaseToUse) { if (IsDefaultAlignment) alignmentPoint = position; }
        public bool HasFields => false;
        /// <summary>Puts each field's value in place of its %&lt;...&gt;% code.</summary>
        public void ConvertFieldToText() =>
            TextString = Regex.Replace(TextString, @"%<\\AcObjProp Object\(%<\\_ObjId -?\d+>%\)\.\w+>%|%<.*?>%", m => new Field(m.Value) { owner = this }.Value);
        protected internal override IEnumerable<Point3d> ExtentPoints()
        {
            yield return position;
            // This stub estimates the width as 0.8 × Height per character rather than from font
            // metrics as AutoCAD does. A 10-character string at height 2.5 spans 20 units along
            // Rotation, plus one Height upward.
            yield return position + new Vector3d(Height * 0.8 * TextString.Length * Math.Cos(Rotation), Height * 0.8 * TextString.Length * Math.Sin(Rotation), 0) + new Vector3d(0, Height, 0);
        }
        protected internal override void OnResolved() { if (textStyleId.IsNull || textStyleId.Database != database) textStyleId = database.Textstyle; }
    }

    [ClassInfo("AcDbAttributeDefinition", "ATTDEF")]
    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
        public bool IsMTextAttributeDefinition { get; set; }
    }

    [ClassInfo("AcDbAttribute", "ATTRIB")]
    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }
        public bool IsMTextAttribute { get; set; }
        public MText MTextAttribute { get; set; }
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            // This stub copies only the tag, text, height and transformed position; AutoCAD also
            // copies the definition's other text properties, such as style, rotation and
            // justification.
            Tag = definition.Tag; TextString = definition.TextString; Height = definition.Height;
            Position = definition.Position.TransformBy(blockTransform);
        }
        public void UpdateMTextAttribute() { }
    }

    [ClassInfo("AcDbMText", "MTEXT")]
    public class MText : Entity
    {
        internal Point3d location;
        internal ObjectId textStyleId;
        internal string contents = "";
        internal Field fieldValue;
        public MText() { }
        public Point3d Location { get => location; set => location = value; }
        public string Contents { get => fieldValue != null ? fieldValue.Value : contents; set { contents = value ?? ""; fieldValue = null; } }
        /// <summary>
        /// This stub returns the raw contents, unlike AutoCAD, which returns them converted to RTF.
        /// </summary>
        public string ContentsRTF => contents;
        /// <summary>The contents without inline formatting codes.</summary>
        public string Text => StripFormatting(Contents);
        public double TextHeight { get; set; } = 2.5;
        public double Height { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// This stub estimates size from TextHeight: one height per line, and 0.8 × height per
        /// character of the longest line. AutoCAD measures the rendered text instead.
        /// </summary>
        public double ActualHeight => TextHeight * Math.Max(1, Text.Split('\n').Length);
        public double ActualWidth => TextHeight * 0.8 * Text.Split('\n').Max(l => l.Length);
        public double Rotation { get; set; }
        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;
        public FlowDirection FlowDirection { get; set; }
        public double LineSpacingFactor { get; set; } = 1;
        public ObjectId TextStyleId { get => textStyleId; set => textStyleId = value; }
        public string TextStyleName => textStyleId.Target is TextStyleTableRecord t ? t.Name : "Standard";
        public Vector3d Direction { get; set; } = Vector3d.XAxis;
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public bool BackgroundFill { get; set; }
        public bool UseBackgroundColor { get; set; }
        internal AnnotativeStates annotative = AnnotativeStates.NotApplicable;
        public new AnnotativeStates Annotative { get => annotative; set => annotative = value; }
        public bool HasFields => fieldValue != null;

        public void SetField(Field field) { fieldValue = field; field.owner = this; }
        public void SetField(string propertyName, Field field) => SetField(field);
        public Field GetField() => fieldValue;
        /// <summary>
        /// This stub always gives ObjectId.Null, even after SetField with a property name, unlike
        /// AutoCAD, which returns the id of the field set for that property.
        /// </summary>
        public ObjectId GetField(string propertyName) => ObjectId.Null;

        internal static string StripFormatting(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // One pass, so an escaped \\, \{ or \} is never read as the start of a code or as grouping.
            return Regex.Replace(s, @"\\([\\{}])|\\[PLlOoKk~]|\\[ACcFfHhQqTtWwpS][^;\\{}]*;?|[{}]", m =>
                m.Groups[1].Success ? m.Groups[1].Value : m.Value == "\\P" ? "\n" : m.Value == "\\~" ? " " :
                m.Value.StartsWith("\\S") ? m.Value.Substring(2).TrimEnd(';').Replace('^', '/').Replace('#', '/') : "");
        }

        protected internal override IEnumerable<Point3d> ExtentPoints()
        {
            yield return location;
            yield return location + new Vector3d(Math.Max(Width, ActualWidth), -ActualHeight, 0);
        }
        protected internal override void OnResolved() { if (textStyleId.IsNull || textStyleId.Database != database) textStyleId = database.Textstyle; }

        public override void Explode(DBObjectCollection entitySet)
        {
            int i = 0;
            foreach (var line in Text.Split('\n'))
                entitySet.Add(new DBText { TextString = line, Position = location - new Vector3d(0, TextHeight * 1.5 * ++i, 0), Height = TextHeight, LayerId = LayerId });
        }
    }

    public enum FlowDirection { LeftToRight = 1, RightToLeft = 2, TopToBottom = 3, BottomToTop = 4, ByStyle = 5 }

    /// <summary>The host's in-place text editor, reduced to what formatting removal needs.</summary>
    public class TextEditor : IDisposable
    {
        private readonly MText text;
        private TextEditor(MText t) { text = t; }
        public static TextEditor CreateTextEditor(MText text) => new TextEditor(text);
        public TextEditorSelection Selection { get; private set; }
        public void SelectAll() => Selection = new TextEditorSelection(text);
        public void Close(ExitStatus status)
        {
            if (status == ExitStatus.ExitSave && Selection?.Cleared == true) text.Contents = Selection.PlainText;
        }
        public void Dispose() { }
        public enum ExitStatus { ExitSave = 0, ExitQuit = 1 }
    }

    public class TextEditorSelection
    {
        private readonly MText text;
        internal bool Cleared;
        internal string PlainText;
        internal TextEditorSelection(MText t) { text = t; }
        public void RemoveAllFormatting()
        {
            PlainText = Regex.Replace(MText.StripFormatting(text.Contents), @"[\\{}]", @"\$0").Replace("\n", "\\P");
            Cleared = true;
        }
    }

    public class Field : DBObject
    {
        [NonSerialized] internal DBObject owner;
        internal string code = "";
        internal string value = "";
        public Field() { }
        public Field(string code) { this.code = code; }
        public Field(string code, bool textField) { this.code = code; }
        public string GetFieldCode() => code;
        public string Value => string.IsNullOrEmpty(value) ? Evaluated() : value;
        public void Evaluate() { value = Evaluated(); }
        public void Evaluate(int context, Database db) => Evaluate();

        /// <summary>Evaluates %&lt;\AcObjProp Object(%&lt;\_ObjId N&gt;%).Property&gt;% against the drawing; other codes are shown as written.</summary>
        private string Evaluated()
        {
            // In this stub only object-property codes are evaluated and any other code comes back
            // as its own text, unlike AutoCAD, which evaluates every field type it supports.
            var m = Regex.Match(code ?? "", @"_ObjId\s+(-?\d+)>%\)\.(\w+)");
            if (!m.Success) return code;
            var db = owner?.Database ?? HostApplicationServices.WorkingDatabase;
            long h = long.Parse(m.Groups[1].Value);
            if (db == null || !db.Objects.TryGetValue(h, out var o)) return "####";
            var p = o.GetType().GetProperty(m.Groups[2].Value);
            return p?.GetValue(o)?.ToString() ?? "####";
        }
        public ObjectId ObjectId2 => ObjectId;
    }

    public enum ContentType { NoneContent = 0, BlockContent = 1, MTextContent = 2, ToleranceContent = 3 }

    [ClassInfo("AcDbMLeader", "MULTILEADER")]
    public class MLeader : Entity
    {
        internal MText mtext;
        internal List<Point3d> vertices = new List<Point3d>();
        public ContentType ContentType { get; set; } = ContentType.MTextContent;
        public MText MText { get => mtext == null ? null : (MText)mtext.Clone(); set => mtext = value == null ? null : (MText)value.Clone(); }
        public Point3d TextLocation { get; set; }
        public ObjectId MLeaderStyle { get; set; }
        public int AddLeaderLine(Point3d point) { vertices.Add(point); return vertices.Count - 1; }
        /// <summary>
        /// In this stub leader and leader-line indexes are ignored and AddLeader always gives 0, so
        /// all vertices form one list. AutoCAD instead keeps separate leaders, each with its own
        /// lines.
        /// </summary>
        public int AddLeader() => 0;
        public void AddFirstVertex(int leaderLineIndex, Point3d point) => vertices.Insert(0, point);
        public void AddLastVertex(int leaderLineIndex, Point3d point) => vertices.Add(point);
        protected internal override IEnumerable<Point3d> ExtentPoints() => vertices.Concat(new[] { TextLocation });
    }

    [ClassInfo("AcDbLeader", "LEADER")]
    public class Leader : Curve
    {
        internal List<Point3d> vertices = new List<Point3d>();
        public double Dimasz { get; set; } = 2.5;
        public bool HasArrowHead { get; set; } = true;
        public ObjectId Annotation { get; set; }
        public int NumVertices => vertices.Count;
        public bool AppendVertex(Point3d pt) { vertices.Add(pt); return true; }
        public Point3d VertexAt(int index) => vertices[index];
        internal override List<Point3d> PathPoints() => new List<Point3d>(vertices);
    }

    public abstract class Dimension : Entity
    {
        public string DimensionText { get; set; } = "";
        public ObjectId DimensionStyle { get; set; }
        public string DimensionStyleName { get; set; } = "Standard";
        public double Measurement { get; protected set; }
        public Point3d TextPosition { get; set; }
        public double Dimscale { get; set; } = 1;
        public double Dimtxt { get; set; } = 2.5;
    }

    [ClassInfo("AcDbAlignedDimension", "DIMENSION")]
    public class AlignedDimension : Dimension
    {
        internal Point3d xLine1Point, xLine2Point, dimLinePoint;
        public AlignedDimension() { }
        public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyle)
        { this.xLine1Point = xLine1Point; this.xLine2Point = xLine2Point; this.dimLinePoint = dimLinePoint; DimensionText = dimText; DimensionStyle = dimStyle; Measurement = xLine1Point.DistanceTo(xLine2Point); }
        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { xLine1Point, xLine2Point, dimLinePoint };
    }

    [ClassInfo("AcDbRotatedDimension", "DIMENSION")]
    public class RotatedDimension : Dimension
    {
        internal Point3d xLine1Point, xLine2Point, dimLinePoint;
        public double Rotation { get; set; }
        public RotatedDimension() { }
        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { xLine1Point, xLine2Point, dimLinePoint };
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public int Count => owner.attributes.Count;
        public ObjectId this[int i] => new ObjectId(owner.Database, owner.attributes[i]);
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            var id = owner.Database.AddObject(attribute, owner.ObjectId);
            owner.attributes.Add(id.OldId);
            attribute.ResolvePending();
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => owner.attributes.Select(h => new ObjectId(owner.Database, h)).Where(id => id.IsValid).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ClassInfo("AcDbBlockReference", "INSERT")]
    public class BlockReference : Entity
    {
        internal Point3d position;
        internal ObjectId blockTableRecord;
        [Ownership] internal List<long> attributes = new List<long>();
        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { this.position = position; this.blockTableRecord = blockTableRecord; }
        public Point3d Position { get => position; set => position = value; }
        public ObjectId BlockTableRecord { get => blockTableRecord; set => blockTableRecord = value; }
        /// <summary>
        /// This stub does not model dynamic blocks: the dynamic record is the block's own record,
        /// and IsDynamicBlock is always false.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => blockTableRecord;
        public ObjectId AnonymousBlockTableRecord => ObjectId.Null;
        public string Name => blockTableRecord.Target is BlockTableRecord b ? b.Name : "";
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public bool IsDynamicBlock => false;
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        /// <summary>
        /// This stub uses only ScaleFactors.X and ignores Normal, unlike AutoCAD, whose block
        /// transform applies all three scale factors and the normal.
        /// </summary>
        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(position.GetAsVector()) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin) *
            Matrix3d.Scaling(ScaleFactors.X, Point3d.Origin);

        [NonSerialized] internal List<AttributeReference> pendingAttributes = new List<AttributeReference>();

        protected internal override void OnChildRemoved(ObjectId child) => attributes.Remove(child.OldId);

        /// <summary>A copy brings copies of its attributes, which join the copy's database with it.</summary>
        public override object Clone()
        {
            var c = (BlockReference)base.Clone();
            c.attributes = new List<long>();
            c.pendingAttributes = AttributeCollection.Select(id => (AttributeReference)id.Target.Clone()).ToList();
            return c;
        }

        protected internal override void OnAddedToDatabase(Database db)
        {
            foreach (var a in pendingAttributes) AttributeCollection.AppendAttribute(a);
            pendingAttributes.Clear();
        }

        public override void Explode(DBObjectCollection entitySet)
        {
            if (!(blockTableRecord.Target is BlockTableRecord btr)) return;
            foreach (ObjectId id in btr)
            {
                if (!(id.Target is Entity e) || e is AttributeDefinition) continue;
                var c = (Entity)e.Clone();
                c.TransformBy(BlockTransform);
                entitySet.Add(c);
            }
        }

        protected internal override IEnumerable<Point3d> ExtentPoints()
        {
            if (!(blockTableRecord.Target is BlockTableRecord btr)) return new[] { position };
            var pts = new List<Point3d> { position };
            foreach (ObjectId id in btr)
                if (id.Target is Entity e) pts.AddRange(e.ExtentPoints().Select(p => p.TransformBy(BlockTransform)));
            return pts;
        }
    }

    [ClassInfo("AcDbViewport", "VIEWPORT")]
    public class Viewport : Entity
    {
        internal Point3d centerPoint;
        public Point3d CenterPoint { get => centerPoint; set => centerPoint = value; }
        public double Width { get; set; } = 100;
        public double Height { get; set; } = 100;
        public Point2d ViewCenter { get; set; }
        public double ViewHeight { get; set; } = 100;
        public double CustomScale { get; set; } = 1;
        public bool Locked { get; set; }
        public bool On { get; set; } = true;
        /// <summary>
        /// In this stub Number is fixed at 2, unlike AutoCAD, which gives each viewport its own
        /// number.
        /// </summary>
        public int Number => 2;
        public string StandardScale { get; set; }
        public AnnotationScale AnnotationScale { get; set; }
        public ObjectId NonRectClipEntityId { get; set; }
        public bool NonRectClipOn { get; set; }
        internal List<ObjectId> frozenLayers = new List<ObjectId>();
        public void FreezeLayersInViewport(IEnumerator layerIds) { while (layerIds.MoveNext()) frozenLayers.Add((ObjectId)layerIds.Current); }
        public void ThawLayersInViewport(IEnumerator layerIds) { while (layerIds.MoveNext()) frozenLayers.Remove((ObjectId)layerIds.Current); }
        public bool IsLayerFrozenInViewport(ObjectId layerId) => frozenLayers.Contains(layerId);
        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { centerPoint - new Vector3d(Width / 2, Height / 2, 0), centerPoint + new Vector3d(Width / 2, Height / 2, 0) };
    }

    [ClassInfo("AcDbWipeout", "WIPEOUT")]
    public class Wipeout : Entity { }

    public class MLeaderStyle : DBObject
    {
        public string Name { get; set; } = "";
        public double TextHeight { get; set; } = 2.5;
        public ObjectId TextStyleId { get; set; }
        public double ArrowSize { get; set; } = 2.5;
        public bool Annotative { get; set; }
        public ObjectId PostMLeaderStyleToDb(Database db, string styleName)
        {
            Name = styleName;
            var dict = (DBDictionary)db.MLeaderStyleDictionaryId.Target;
            return dict.SetAt(styleName, this);
        }
    }

    /// <summary>Stand-in only: how xrefs attach, bind and load (the referenced drawing is a JSON drawing file).</summary>
    internal static class XrefSupport
    {
        internal static ObjectId Attach(Database db, string fileName, string blockName, bool overlay)
        {
            var bt = (BlockTable)db.BlockTableId.Target;
            var btr = new BlockTableRecord { Name = blockName, pathName = fileName, isOverlay = overlay, xrefStatus = XrefStatus.Unresolved };
            var id = bt.Add(btr);
            db.TransactionManager.TopTransaction?.Track(btr);
            db.ResolveXrefs(false, false);
            return id;
        }

        /// <summary>The xref's path; a relative one is taken from the folder of the drawing that holds the xref.</summary>
        internal static string FullPath(BlockTableRecord btr)
        {
            string path = btr.PathName;
            if (!System.IO.Path.IsPathRooted(path) && !string.IsNullOrEmpty(btr.Database.Filename))
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(btr.Database.Filename), path);
            return path;
        }

        /// <summary>The xref's drawing, with its own xrefs resolved.</summary>
        internal static Database Load(BlockTableRecord btr)
        {
            if (!btr.IsFromExternalReference && !btr.IsFromOverlayReference) return null;
            string path = FullPath(btr);
            if (!System.IO.File.Exists(path)) return null;
            var x = new Database(false, true);
            x.ReadDwgFile(path, System.IO.FileShare.Read, true, "");
            x.ResolveXrefs(false, false);
            return x;
        }

        /// <summary>Copies the xref's model space into its block, so the block is an ordinary block; the xref's own
        /// (nested) xrefs are bound first in its drawing, so their blocks come in as ordinary blocks too.</summary>
        internal static void Bind(Database db, ObjectId xrefId, bool insertBind)
        {
            var btr = (BlockTableRecord)xrefId.Target;
            var x = Load(btr) ?? throw new Runtime.Exception(ErrorStatus.FileNotFound, btr.PathName);
            foreach (var nested in x.Objects.Values.OfType<BlockTableRecord>().Where(b => b.IsFromExternalReference && b.IsResolvedXref).ToList())
                Bind(x, nested.ObjectId, insertBind);
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(x).Target;
            var ids = new ObjectIdCollection(ms.Cast<ObjectId>().ToArray());
            btr.xrefStatus = XrefStatus.NotAnXref;
            btr.pathName = "";
            db.CloneInto(x, ids, btr.ObjectId, new IdMapping(), DuplicateRecordCloning.Ignore);
        }

        internal static void Detach(Database db, ObjectId xrefId)
        {
            var btr = (BlockTableRecord)xrefId.Target;
            foreach (ObjectId r in btr.GetBlockReferenceIds(true, false)) r.Target.Erase();
            btr.Erase();
        }
    }

    public class XrefGraph
    {
        private readonly List<XrefGraphNode> nodes = new List<XrefGraphNode>();
        internal XrefGraph(Database db)
        {
            nodes.Add(new XrefGraphNode { Name = System.IO.Path.GetFileNameWithoutExtension(db.Filename), Database = db, BlockTableRecordId = ObjectId.Null, XrefStatus = XrefStatus.NotAnXref });
            var xrefs = XrefsOf(db).ToList();
            foreach (var btr in xrefs)
            {
                var node = new XrefGraphNode { Name = btr.Name, BlockTableRecordId = btr.ObjectId, Database = LoadOrNull(btr), XrefStatus = btr.XrefStatus };
                nodes.Add(node);
                AddNested(node.Database, xrefs);
            }
        }

        private static IEnumerable<BlockTableRecord> XrefsOf(Database db) =>
            db.Objects.Values.OfType<BlockTableRecord>().Where(b => !b.IsErased && (b.IsFromExternalReference || b.IsFromOverlayReference));

        /// <summary>The attached xrefs of an xref's drawing that the host does not hold itself are nested: each follows
        /// its parent, reached through the parent's drawing, with no database of its own (an overlay is not carried).</summary>
        private void AddNested(Database parent, List<BlockTableRecord> hostXrefs)
        {
            if (parent == null) return;
            foreach (var btr in XrefsOf(parent).Where(b => b.IsFromExternalReference && hostXrefs.All(h => h.Name != b.Name) && nodes.All(n => n.Name != b.Name)).ToList())
            {
                nodes.Add(new XrefGraphNode { Name = btr.Name, BlockTableRecordId = btr.ObjectId, XrefStatus = btr.XrefStatus, IsNested = true });
                AddNested(LoadOrNull(btr), hostXrefs);
            }
        }

        // A node whose file cannot be read has no database.
        private static Database LoadOrNull(BlockTableRecord btr)
        {
            try { return XrefSupport.Load(btr); }
            catch (Runtime.Exception) { return null; }
        }
        public int NumNodes => nodes.Count;
        public XrefGraphNode GetXrefNode(int index) => nodes[index];
        public XrefGraphNode GetXrefNode(string name) => nodes.FirstOrDefault(n => n.Name == name);
        public XrefGraphNode RootNode => nodes[0];
        public bool IsEmpty => nodes.Count <= 1;
    }

    public class XrefGraphNode
    {
        public string Name { get; internal set; }
        public ObjectId BlockTableRecordId { get; internal set; }
        public Database Database { get; internal set; }
        public XrefStatus XrefStatus { get; internal set; }
        public bool IsNested { get; internal set; }
    }

}
