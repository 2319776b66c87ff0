// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): alignments. An alignment is a chain of
// lines and arcs in plan with a starting station; stations and offsets are measured along that chain (offsets are
// positive to the right of the direction of travel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    public partial class Alignment : Feature
    {
        internal ObjectId siteId;
        public ObjectId SiteId => siteId;

        internal List<AlignmentEntity> entities = new List<AlignmentEntity>();
        internal List<DesignSpeed> designSpeeds = new List<DesignSpeed>();
        internal double startingStation;
        internal int nextEntityId = 1;

        protected internal override Type StyleType => typeof(AlignmentStyle);

        /// <summary>Makes an alignment with no geometry in model space, naming its site, layer, style and label set.</summary>
        public static ObjectId Create(CivilDocument document, string alignmentName, string siteName, string layerName, string styleName, string labelSetName)
        {
            var db = document.Database;
            ObjectId siteId = ObjectId.Null;
            if (!string.IsNullOrEmpty(siteName))
                siteId = document.Live<Site>().FirstOrDefault(s => string.Equals(s.Name, siteName, StringComparison.OrdinalIgnoreCase))?.ObjectId
                    ?? throw new ArgumentException("No site named " + siteName);
            var layers = (LayerTable)db.LayerTableId.Open(OpenMode.ForRead);
            if (!layers.Has(layerName)) throw new ArgumentException("No layer named " + layerName);
            ObjectId styleId = StylesRoot.Find(db, typeof(AlignmentStyle), styleName);
            ObjectId labelSetId = string.IsNullOrEmpty(labelSetName) ? ObjectId.Null : document.Styles.LabelSetStyles.AlignmentLabelSetStyles[labelSetName];
            return Create(document, alignmentName, siteId, layers[layerName], styleId, labelSetId);
        }

        /// <summary>Makes an alignment with no geometry in model space.</summary>
        public static ObjectId Create(CivilDocument document, string alignmentName, ObjectId siteId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            if (string.IsNullOrWhiteSpace(alignmentName)) throw new ArgumentException("The alignment needs a name");
            var a = new Alignment();
            AlignmentsCommon.CheckStyle(styleId, typeof(AlignmentStyle));
            if (!siteId.IsNull && !(siteId.Target is Site)) throw new ArgumentException("The site id is not a site");
            a.siteId = siteId;
            a.styleId = styleId;
            // The label set id is never used in this stub, so the new alignment gets no label set;
            // the string overload looks up the label set by name and then passes it here, where it
            // is dropped. In Civil 3D the new alignment is labelled with the label set given.
            return AlignmentsCommon.AddToModelSpace(document.Database, a, alignmentName, layerId);
        }

        /// <summary>Makes an alignment from a polyline (its lines and arcs, or the straight segments of a 3D polyline).</summary>
        public static ObjectId Create(CivilDocument document, PolylineOptions polylineOptions, string alignmentName, ObjectId siteId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            var source = polylineOptions.PlineId.Open(OpenMode.ForRead) as Curve ?? throw new ArgumentException("The object is not a polyline");
            var chain = AlignmentEntity.FromCurve(source);
            if (chain.Count == 0) throw new ArgumentException("The polyline has no segments");
            if (polylineOptions.AddCurvesBetweenTangents) chain = AlignmentEntity.Fillet(chain, AlignmentEntity.DefaultRadius);
            var id = Create(document, alignmentName, siteId, layerId, styleId, labelSetId);
            var a = (Alignment)id.Target;
            foreach (var e in chain) a.Append(e);
            if (polylineOptions.EraseExistingEntities) source.Erase();
            return id;
        }

        internal void Append(AlignmentEntity e)
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            e.id = nextEntityId++;
            entities.Add(e);
        }

        public AlignmentEntityCollection Entities => new AlignmentEntityCollection(this);
        public DesignSpeedCollection DesignSpeeds => new DesignSpeedCollection(this);

        public double StartingStation => startingStation;
        public double EndingStation => startingStation + Length;
        public double Length => entities.Sum(e => e.Length);

        /// <summary>The station of the start point; setting it moves every station along.</summary>
        public double ReferencePointStation
        {
            get => startingStation;
            set { database?.TransactionManager.TopTransaction?.Snapshot(this); startingStation = value; }
        }

        public Point3d StartPoint
        {
            get
            {
                if (entities.Count == 0) throw new InvalidOperationException("The alignment has no geometry");
                var p = entities[0].StartPoint; return new Point3d(p.X, p.Y, 0);
            }
        }

        public Point3d EndPoint
        {
            get
            {
                if (entities.Count == 0) throw new InvalidOperationException("The alignment has no geometry");
                var p = entities[entities.Count - 1].EndPoint; return new Point3d(p.X, p.Y, 0);
            }
        }

        /// <summary>The plan point at a station and offset (right positive); throws outside the station range.</summary>
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            const double tol = 1e-8;
            // This stub throws ArgumentException for a station outside the alignment or for an
            // alignment with no geometry; Civil 3D throws Autodesk.Civil.PointNotOnEntityException
            // when the station is out of range.
            if (entities.Count == 0 || station < StartingStation - tol || station > EndingStation + tol)
                throw new ArgumentException("Station " + station + " is outside the alignment");
            double run = startingStation;
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                if (station <= run + e.Length || i == entities.Count - 1)
                {
                    var p = e.At(Math.Max(0, Math.Min(e.Length, station - run)), offset);
                    easting = p.X; northing = p.Y;
                    return;
                }
                run += e.Length;
            }
        }

        /// <summary>The station and offset of a plan point; throws when no station of the alignment is square to it.</summary>
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            // This stub throws ArgumentException for a point beyond the ends; Civil 3D throws
            // Autodesk.Civil.PointNotOnEntityException in that case.
            if (!Locate(new Point2d(easting, northing), false, out double s, out double o, out _))
                throw new ArgumentException("The point is beyond the ends of the alignment");
            station = s; offset = o;
        }

        /// <summary>As StationOffset, but past the ends the station runs on along the end tangents.</summary>
        public void StationOffsetAcceptOutOfRange(double easting, double northing, ref double station, ref double offset, ref bool outOfRange)
        {
            if (!Locate(new Point2d(easting, northing), true, out double s, out double o, out bool outside))
                throw new InvalidOperationException("The alignment has no geometry");
            station = s; offset = o; outOfRange = outside;
        }

        /// <summary>The nearest station whose normal passes through the point: on an entity, at the outside of a bend, or (when allowed) on the extended end tangents.</summary>
        internal bool Locate(Point2d p, bool extendEnds, out double station, out double offset, out bool outside)
        {
            station = offset = 0; outside = false;
            double best = double.MaxValue;
            double run = startingStation;
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                if (e.Project(p, out double s, out double o) && Math.Abs(o) < best)
                {
                    best = Math.Abs(o); station = run + s; offset = o; outside = false;
                }
                run += e.Length;
                if (i + 1 < entities.Count && e.EndPoint.GetDistanceTo(entities[i + 1].StartPoint) < 1e-6)
                {
                    var t1 = e.DirAt(e.Length); var t2 = entities[i + 1].DirAt(0);
                    var v = e.EndPoint.GetVectorTo(p);
                    if (v.DotProduct(t1) >= 0 && v.DotProduct(t2) <= 0 && v.Length < best)
                    {
                        var t = t1 + t2;
                        best = v.Length; station = run; offset = t.X * v.Y - t.Y * v.X > 0 ? -v.Length : v.Length; outside = false;
                    }
                }
            }
            if (extendEnds && entities.Count > 0)
            {
                var first = entities[0]; var last = entities[entities.Count - 1];
                var t0 = first.DirAt(0); var v0 = first.StartPoint.GetVectorTo(p);
                double along0 = v0.DotProduct(t0), side0 = v0.X * t0.Y - v0.Y * t0.X;
                if (along0 < 0 && Math.Abs(side0) < best) { best = Math.Abs(side0); station = startingStation + along0; offset = side0; outside = true; }
                var tn = last.DirAt(last.Length); var vn = last.EndPoint.GetVectorTo(p);
                double alongN = vn.DotProduct(tn), sideN = vn.X * tn.Y - vn.Y * tn.X;
                if (alongN > 0 && Math.Abs(sideN) < best) { best = Math.Abs(sideN); station = EndingStation + alongN; offset = sideN; outside = true; }
            }
            return best < double.MaxValue;
        }

        /// <summary>Draws the alignment as a new polyline (arcs as bulges) beside it in the drawing.</summary>
        public ObjectId GetPolyline()
        {
            if (database == null) throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.NotInDatabase);
            var pl = new Polyline();
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                pl.AddVertexAt(pl.NumberOfVertices, e.StartPoint, e.Bulge, 0, 0);
                if (i + 1 == entities.Count || e.EndPoint.GetDistanceTo(entities[i + 1].StartPoint) > 1e-9)
                    pl.AddVertexAt(pl.NumberOfVertices, e.EndPoint, 0, 0, 0);
            }
            pl.LayerId = LayerId;
            var owner = ownerId.Target as BlockTableRecord ?? (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(database).Open(OpenMode.ForRead);
            var id = owner.AppendEntity(pl);
            database.TransactionManager.TopTransaction?.Track(pl);
            return id;
        }

        /// <summary>Turns the alignment round: its entities run the other way from the same starting station.</summary>
        public void Reverse()
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            entities.Reverse();
            foreach (var e in entities) e.Reverse();
        }

        public ObjectIdCollection GetProfileIds() => Children<Profile>(p => p.alignmentId);
        public ObjectIdCollection GetProfileViewIds() => Children<ProfileView>(v => v.alignmentId);
        public ObjectIdCollection GetSampleLineGroupIds() => Children<SampleLineGroup>(g => g.alignmentId);

        private ObjectIdCollection Children<T>(Func<T, ObjectId> parent) where T : DBObject =>
            database == null ? new ObjectIdCollection()
                : new ObjectIdCollection(CivilDocument.GetCivilDocument(database).Live<T>().Where(o => parent(o) == ObjectId).Select(o => o.ObjectId));

        protected internal override IEnumerable<Point3d> ExtentPoints() =>
            entities.SelectMany(e => e.SamplePoints()).Select(p => new Point3d(p.X, p.Y, 0));

        /// <summary>Moves the entities' points; a mirror turns the arcs the other way.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            Point2d T(Point2d p) { var q = new Point3d(p.X, p.Y, 0).TransformBy(transform); return new Point2d(q.X, q.Y); }
            Vector3d ux = transform.ApplyVector(Vector3d.XAxis), uy = transform.ApplyVector(Vector3d.YAxis);
            bool mirrored = ux.X * uy.Y - ux.Y * uy.X < 0;
            foreach (var e in entities)
            {
                e.start = T(e.start); e.end = T(e.end);
                if (e is AlignmentArc arc) { arc.center = T(arc.center); if (mirrored) arc.clockwise = !arc.clockwise; }
            }
        }
    }

    /// <summary>One line or arc of an alignment, in plan.</summary>
    public abstract partial class AlignmentEntity
    {
        internal int id;
        internal Point2d start, end;

        /// <summary>Stand-in only: the radius of the curves put between tangents when an alignment is made from a polyline.</summary>
        internal const double DefaultRadius = 100;

        public int EntityId => id;
        public Point2d StartPoint => start;
        public Point2d EndPoint => end;
        public abstract double Length { get; }

        /// <summary>The point at a distance along the entity and an offset (right positive).</summary>
        internal abstract Point2d At(double s, double offset);
        /// <summary>The unit direction of travel at a distance along the entity.</summary>
        internal abstract Vector2d DirAt(double s);
        /// <summary>The foot of the normal through p, when it falls on the entity.</summary>
        internal abstract bool Project(Point2d p, out double s, out double offset);
        internal abstract void Reverse();
        internal virtual double Bulge => 0;
        internal virtual IEnumerable<Point2d> SamplePoints() { yield return start; yield return end; }

        /// <summary>The lines and arcs of a curve: bulged polyline segments become arcs, other curves their straight segments.</summary>
        internal static List<AlignmentEntity> FromCurve(Curve curve)
        {
            var r = new List<AlignmentEntity>();
            if (curve is Polyline pl)
            {
                int n = pl.NumberOfVertices, segs = pl.Closed ? n : n - 1;
                for (int i = 0; i < segs; i++)
                {
                    Point2d a = pl.GetPoint2dAt(i), b = pl.GetPoint2dAt((i + 1) % n);
                    if (a.GetDistanceTo(b) < 1e-9) continue;
                    double bulge = pl.GetBulgeAt(i);
                    r.Add(bulge == 0 ? (AlignmentEntity)new AlignmentLine(a, b) : AlignmentArc.FromBulge(a, b, bulge));
                }
                return r;
            }
            var pts = curve.PathPoints().Select(p => new Point2d(p.X, p.Y)).ToList();
            for (int i = 0; i + 1 < pts.Count; i++)
                if (pts[i].GetDistanceTo(pts[i + 1]) >= 1e-9) r.Add(new AlignmentLine(pts[i], pts[i + 1]));
            return r;
        }

        /// <summary>Puts an arc between each two lines that meet at an angle, of the given radius or smaller where the lines are short.</summary>
        internal static List<AlignmentEntity> Fillet(List<AlignmentEntity> chain, double radius)
        {
            var r = new List<AlignmentEntity>();
            var lengths = chain.Select(e => e.Length).ToList();
            for (int i = 0; i < chain.Count; i++)
            {
                var e = chain[i];
                r.Add(e);
                if (i + 1 == chain.Count || !(e is AlignmentLine l1) || !(chain[i + 1] is AlignmentLine l2) || l1.end.GetDistanceTo(l2.start) > 1e-9) continue;
                Vector2d t1 = l1.DirAt(0), t2 = l2.DirAt(0);
                double delta = Math.Acos(Math.Max(-1, Math.Min(1, t1.DotProduct(t2))));
                if (delta < 1e-9 || Math.PI - delta < 1e-9) continue;
                double tan = Math.Tan(delta / 2);
                double rad = Math.Min(radius, Math.Min(lengths[i], lengths[i + 1]) / 2 / tan);
                double t = rad * tan;
                var corner = l1.end;
                l1.end = corner - t1 * t;
                l2.start = corner + t2 * t;
                bool left = t1.X * t2.Y - t1.Y * t2.X > 0;
                var normal = left ? new Vector2d(-t1.Y, t1.X) : new Vector2d(t1.Y, -t1.X);
                r.Add(new AlignmentArc(l1.end, l2.start, l1.end + normal * rad, !left));
            }
            return r.Where(e => e.Length > 1e-9).ToList();
        }
    }

    public partial class AlignmentEntityCollection : IEnumerable<AlignmentEntity>
    {
        private readonly Alignment alignment;
        internal AlignmentEntityCollection(Alignment a) { alignment = a; }
        public int Count => alignment.entities.Count;
        public AlignmentEntity this[int index] => alignment.entities[index];
        /// <summary>The id of the entity added last.</summary>
        public int LastEntity => alignment.entities.Count == 0 ? 0 : alignment.entities.Max(e => e.id);

        /// <summary>Adds a line between two points at the end of the chain.</summary>
        public AlignmentLine AddFixedLine(Point3d startPoint, Point3d endPoint)
        {
            var l = new AlignmentLine(new Point2d(startPoint.X, startPoint.Y), new Point2d(endPoint.X, endPoint.Y));
            if (l.Length < 1e-9) throw new ArgumentException("The line has no length");
            alignment.Append(l);
            return l;
        }

        public IEnumerator<AlignmentEntity> GetEnumerator() => alignment.entities.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class AlignmentLine : AlignmentEntity
    {
        internal AlignmentLine() { }
        internal AlignmentLine(Point2d a, Point2d b) { start = a; end = b; }
        public override double Length => start.GetDistanceTo(end);
        internal override Vector2d DirAt(double s) => start.GetVectorTo(end).GetNormal();
        internal override Point2d At(double s, double offset)
        {
            var t = DirAt(0);
            return start + t * s + new Vector2d(t.Y, -t.X) * offset;
        }
        internal override bool Project(Point2d p, out double s, out double offset)
        {
            var t = DirAt(0); var v = start.GetVectorTo(p);
            s = v.DotProduct(t); offset = v.X * t.Y - v.Y * t.X;
            if (s < -1e-9 || s > Length + 1e-9) return false;
            s = Math.Max(0, Math.Min(Length, s));
            return true;
        }
        internal override void Reverse() { var s = start; start = end; end = s; }
    }

    public partial class AlignmentArc : AlignmentEntity
    {
        internal Point2d center;
        internal bool clockwise;

        internal AlignmentArc() { }
        internal AlignmentArc(Point2d a, Point2d b, Point2d c, bool cw) { start = a; end = b; center = c; clockwise = cw; }

        /// <summary>The arc of a polyline segment with a bulge (positive turns left).</summary>
        internal static AlignmentArc FromBulge(Point2d a, Point2d b, double bulge)
        {
            double theta = 4 * Math.Atan(bulge), chord = a.GetDistanceTo(b);
            var dir = a.GetVectorTo(b).GetNormal();
            var mid = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            var c = mid + new Vector2d(-dir.Y, dir.X) * (chord / (2 * Math.Tan(theta / 2)));
            return new AlignmentArc(a, b, c, theta < 0);
        }

        public Point2d CenterPoint => center;
        public double Radius => center.GetDistanceTo(start);
        public bool Clockwise => clockwise;
        /// <summary>The angle the arc turns through.</summary>
        public double Delta
        {
            get
            {
                double a0 = center.GetVectorTo(start).Angle, a1 = center.GetVectorTo(end).Angle;
                double d = clockwise ? a0 - a1 : a1 - a0;
                while (d <= 1e-12) d += 2 * Math.PI;
                return d;
            }
        }
        public override double Length => Radius * Delta;
        private double Sign => clockwise ? -1 : 1;
        private double StartAngle => center.GetVectorTo(start).Angle;
        internal override double Bulge => Math.Tan(Sign * Delta / 4);

        internal override Point2d At(double s, double offset)
        {
            double a = StartAngle + Sign * s / Radius;
            return center + new Vector2d(Math.Cos(a), Math.Sin(a)) * (Radius + Sign * offset);
        }
        internal override Vector2d DirAt(double s)
        {
            double a = StartAngle + Sign * s / Radius;
            return new Vector2d(-Math.Sin(a), Math.Cos(a)) * Sign;
        }
        internal override bool Project(Point2d p, out double s, out double offset)
        {
            s = offset = 0;
            var v = center.GetVectorTo(p);
            if (v.Length < 1e-12) return false;
            double d = Sign * (v.Angle - StartAngle);
            d %= 2 * Math.PI; if (d < 0) d += 2 * Math.PI;
            double sweep = Delta, eps = 1e-9 / Math.Max(Radius, 1e-9);
            if (d > 2 * Math.PI - eps) d = 0;
            if (d > sweep + eps) return false;
            s = Math.Min(sweep, d) * Radius;
            offset = Sign * (v.Length - Radius);
            return true;
        }
        internal override void Reverse() { var s = start; start = end; end = s; clockwise = !clockwise; }
        internal override IEnumerable<Point2d> SamplePoints()
        {
            int n = Math.Max(2, (int)(Delta / (Math.PI / 90)));
            for (int i = 0; i <= n; i++) yield return At(Length * i / n, 0);
        }
    }

    /// <summary>A design speed that applies from its station on.</summary>
    public partial class DesignSpeed
    {
        internal double station, value;
        internal string comment = "";
        public double Station => station;
        public double Value { get => value; set => this.value = value; }
        public string Comment { get => comment; set => comment = value ?? ""; }
    }

    public partial class DesignSpeedCollection : IEnumerable<DesignSpeed>
    {
        private readonly Alignment alignment;
        internal DesignSpeedCollection(Alignment a) { alignment = a; }
        private List<DesignSpeed> List => alignment.designSpeeds;
        public int Count => List.Count;
        public DesignSpeed this[int index] => List[index];

        /// <summary>Sets the design speed from a station on (replacing one at the same station).</summary>
        public DesignSpeed Add(double station, double value)
        {
            const double tol = 1e-6;
            if (station < alignment.StartingStation - tol || station > alignment.EndingStation + tol)
                throw new ArgumentException("Station " + station + " is outside the alignment");
            alignment.Database?.TransactionManager.TopTransaction?.Snapshot(alignment);
            var d = List.FirstOrDefault(x => Math.Abs(x.station - station) < tol);
            if (d == null)
            {
                d = new DesignSpeed { station = station };
                List.Add(d);
                List.Sort((a, b) => a.station.CompareTo(b.station));
            }
            d.value = value;
            return d;
        }

        public void Remove(int index)
        {
            alignment.Database?.TransactionManager.TopTransaction?.Snapshot(alignment);
            List.RemoveAt(index);
        }

        /// <summary>The design speed in force at a station, or null before the first one.</summary>
        public DesignSpeed GetDesignSpeed(double station) => List.LastOrDefault(d => d.station <= station + 1e-9);

        public IEnumerator<DesignSpeed> GetEnumerator() => List.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>How an alignment is made from a polyline.</summary>
    public partial class PolylineOptions
    {
        public ObjectId PlineId { get; set; }
        public bool AddCurvesBetweenTangents { get; set; }
        public bool EraseExistingEntities { get; set; }
    }

    /// <summary>Stand-in only: creation steps shared by the Civil objects of this area.</summary>
    internal static class AlignmentsCommon
    {
        internal static void CheckStyle(ObjectId styleId, Type styleType)
        {
            if (!styleType.IsInstanceOfType(styleId.Target)) throw new ArgumentException("The style id is not a " + styleType.Name);
        }

        /// <summary>Appends a new entity to model space under a unique name (none when null), on a layer (current layer when null).</summary>
        internal static ObjectId AddToModelSpace(Database db, Entity e, string name, ObjectId layerId)
        {
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).Open(OpenMode.ForRead);
            e.LayerId = layerId.IsNull ? db.Clayer : layerId;
            var id = ms.AppendEntity(e);
            Name(db, e, name);
            return id;
        }

        /// <summary>Puts a new object in the store, owned by ownerId, under a unique name (none when null).</summary>
        internal static ObjectId Add(Database db, Entity e, ObjectId ownerId, string name, ObjectId layerId)
        {
            e.LayerId = layerId.IsNull ? db.Clayer : layerId;
            var id = db.AddObject(e, ownerId);
            e.ResolvePending();
            Name(db, e, name);
            return id;
        }

        private static void Name(Database db, Entity e, string name)
        {
            try
            {
                if (name != null) e.Name = name;
            }
            catch
            {
                db.RemoveObject(e);
                throw;
            }
            db.TransactionManager.TopTransaction?.Track(e);
        }

        /// <summary>A name "prefix (n)" not yet used by the objects given.</summary>
        internal static string NextName(string prefix, IEnumerable<Entity> taken)
        {
            var names = new HashSet<string>(taken.Select(t => t.Name), StringComparer.OrdinalIgnoreCase);
            int n = 1;
            while (names.Contains(prefix + "(" + n + ")")) n++;
            return prefix + "(" + n + ")";
        }
    }
}
