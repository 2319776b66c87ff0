// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): sites and what they hold (feature lines,
// parcels), intersections, and the sample lines, sections and section views of alignments.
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
    /// <summary>A named group of alignments, feature lines and parcels that interact.</summary>
    public partial class Site : Entity
    {
        protected internal override Type StyleType => typeof(SiteStyle);

        public static ObjectId Create(CivilDocument document, string siteName)
        {
            if (string.IsNullOrWhiteSpace(siteName)) throw new ArgumentException("The site needs a name");
            return AlignmentsCommon.Add(document.Database, new Site(), ObjectId.Null, siteName, ObjectId.Null);
        }

        public ObjectIdCollection GetAlignmentIds() => Members<Alignment>(a => a.siteId);
        public ObjectIdCollection GetFeatureLineIds() => Members<FeatureLine>(f => f.siteId);
        public ObjectIdCollection GetParcelIds() => Members<Parcel>(p => p.siteId);

        private ObjectIdCollection Members<T>(Func<T, ObjectId> site) where T : DBObject =>
            database == null ? new ObjectIdCollection()
                : new ObjectIdCollection(CivilDocument.GetCivilDocument(database).Live<T>().Where(o => site(o) == ObjectId).Select(o => o.ObjectId));
    }

    /// <summary>A 3D line of points with elevations (segments may be arcs, as polyline bulges).</summary>
    public partial class FeatureLine : Feature
    {
        internal ObjectId siteId;
        public ObjectId SiteId => siteId;

        internal List<PolyVertex> vertices = new List<PolyVertex>();
        internal bool closed;

        protected internal override Type StyleType => typeof(FeatureLineStyle);

        public static ObjectId Create(string featureLineName, ObjectId entityId) => Create(featureLineName, entityId, ObjectId.Null);

        /// <summary>Makes a feature line from a polyline, 3D polyline or line, on its layer, in a site (none when null).</summary>
        public static ObjectId Create(string featureLineName, ObjectId entityId, ObjectId siteId)
        {
            var source = entityId.Target as Curve ?? throw new ArgumentException("The object is not a line");
            if (!siteId.IsNull && !(siteId.Target is Site)) throw new ArgumentException("The site id is not a site");
            var f = new FeatureLine { siteId = siteId, closed = source.Closed };
            if (source is Polyline pl)
                for (int i = 0; i < pl.NumberOfVertices; i++)
                {
                    var p = pl.GetPoint3dAt(i);
                    f.vertices.Add(new PolyVertex { X = p.X, Y = p.Y, Z = p.Z, Bulge = pl.GetBulgeAt(i) });
                }
            else
                foreach (var p in source.PathPoints()) f.vertices.Add(new PolyVertex { X = p.X, Y = p.Y, Z = p.Z });
            if (f.closed && f.vertices.Count > 1 && Same(f.vertices[0], f.vertices[f.vertices.Count - 1])) f.vertices.RemoveAt(f.vertices.Count - 1);
            return AlignmentsCommon.AddToModelSpace(source.Database, f, string.IsNullOrEmpty(featureLineName) ? null : featureLineName, source.LayerId);
        }

        private static bool Same(PolyVertex a, PolyVertex b) => Math.Abs(a.X - b.X) < 1e-9 && Math.Abs(a.Y - b.Y) < 1e-9 && Math.Abs(a.Z - b.Z) < 1e-9;

        public bool Closed => closed;

        private int SegmentCount => closed ? vertices.Count : Math.Max(0, vertices.Count - 1);

        /// <summary>The plan length of segment i: its chord, or its arc for a bulge.</summary>
        private double PlanLength(int i, out PolyVertex a, out PolyVertex b)
        {
            a = vertices[i]; b = vertices[(i + 1) % vertices.Count];
            double chord = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (a.Bulge == 0 || chord == 0) return chord;
            double theta = Math.Abs(4 * Math.Atan(a.Bulge));
            return chord * theta / (2 * Math.Sin(theta / 2));
        }

        public double Length2D => Enumerable.Range(0, SegmentCount).Sum(i => PlanLength(i, out _, out _));

        /// <summary>The length along the slope: each segment's plan length with its rise.</summary>
        public double Length3D => Enumerable.Range(0, SegmentCount).Sum(i =>
        {
            double l = PlanLength(i, out var a, out var b);
            return Math.Sqrt(l * l + (b.Z - a.Z) * (b.Z - a.Z));
        });

        /// <summary>The plan area inside the line (as if closed), arcs included.</summary>
        public double Area
        {
            get
            {
                int n = vertices.Count;
                double a = 0;
                for (int i = 0; i < n; i++)
                {
                    PolyVertex p = vertices[i], q = vertices[(i + 1) % n];
                    a += (p.X * q.Y - q.X * p.Y) / 2;
                    if (p.Bulge == 0 || (!closed && i == n - 1)) continue;
                    double chord = Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y));
                    double theta = 4 * Math.Atan(p.Bulge), r = chord / (2 * Math.Sin(Math.Abs(theta) / 2));
                    a += Math.Sign(theta) * r * r / 2 * (Math.Abs(theta) - Math.Sin(Math.Abs(theta)));
                }
                return Math.Abs(a);
            }
        }

        protected internal override IEnumerable<Point3d> ExtentPoints()
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                var a = vertices[i];
                var p = new Point3d(a.X, a.Y, a.Z);
                yield return p;
                if (i < SegmentCount && a.Bulge != 0)
                {
                    var b = vertices[(i + 1) % vertices.Count];
                    foreach (var q in Polyline.SegmentPoints(p, new Point3d(b.X, b.Y, b.Z), a.Bulge)) yield return q;
                }
            }
        }
    }

    /// <summary>A feature line that a corridor makes from its point codes.</summary>
    public partial class AutoCorridorFeatureLine : FeatureLine
    {
    }

    public partial class Parcel : Entity
    {
        internal ObjectId siteId;
        protected internal override Type StyleType => typeof(ParcelStyle);
    }

    public partial class Intersection : Entity
    {
        protected internal override Type StyleType => typeof(IntersectionStyle);
    }

    /// <summary>The sample lines of an alignment, and the groups of section views drawn from them.</summary>
    public partial class SampleLineGroup : Entity
    {
        internal ObjectId alignmentId;
        internal List<SectionViewGroup> sectionViewGroups = new List<SectionViewGroup>();

        /// <summary>Group names differ within one alignment.</summary>
        protected internal override IEnumerable<Entity> NameScope() => base.NameScope().OfType<SampleLineGroup>().Where(g => g.alignmentId == alignmentId);

        public static ObjectId Create(string groupName, ObjectId alignmentId)
        {
            var alignment = alignmentId.Target as Alignment ?? throw new ArgumentException("The id is not an alignment");
            if (string.IsNullOrWhiteSpace(groupName)) throw new ArgumentException("The group needs a name");
            return AlignmentsCommon.Add(alignment.Database, new SampleLineGroup { alignmentId = alignmentId }, alignmentId, groupName, alignment.LayerId);
        }

        public ObjectId ParentAlignmentId => alignmentId;

        public ObjectIdCollection GetSampleLineIds() =>
            database == null ? new ObjectIdCollection()
                : new ObjectIdCollection(CivilDocument.GetCivilDocument(database).Live<SampleLine>().Where(l => l.groupId == ObjectId).OrderBy(l => l.station).Select(l => l.ObjectId));

        public SectionViewGroupCollection SectionViewGroups => new SectionViewGroupCollection(this);
    }

    /// <summary>A line across an alignment at a station, where sections are cut.</summary>
    public partial class SampleLine : Entity
    {
        internal ObjectId groupId;
        internal double station;
        internal List<Point3d> vertices = new List<Point3d>();

        protected internal override Type StyleType => typeof(SampleLineStyle);

        /// <summary>Sample line names differ within one group.</summary>
        protected internal override IEnumerable<Entity> NameScope() => base.NameScope().OfType<SampleLine>().Where(l => l.groupId == groupId);

        /// <summary>Makes a sample line through plan points; its station is where it crosses the group's alignment.</summary>
        public static ObjectId Create(string sampleLineName, ObjectId groupId, Point2dCollection points)
        {
            var group = groupId.Target as SampleLineGroup ?? throw new ArgumentException("The id is not a sample line group");
            var alignment = group.alignmentId.Target as Alignment ?? throw new ArgumentException("The group has no alignment");
            if (string.IsNullOrWhiteSpace(sampleLineName)) throw new ArgumentException("The sample line needs a name");
            if (points.Count < 2) throw new ArgumentException("A sample line needs two points");
            var pts = Enumerable.Range(0, points.Count).Select(i => points[i]).ToList();
            var line = new SampleLine { groupId = groupId, station = CrossingStation(alignment, pts) };
            line.vertices.AddRange(pts.Select(p => new Point3d(p.X, p.Y, 0)));
            return AlignmentsCommon.AddToModelSpace(group.Database, line, sampleLineName, group.LayerId);
        }

        /// <summary>The station where the points cross the alignment (offset changes side), else that of the first point.</summary>
        private static double CrossingStation(Alignment alignment, List<Point2d> pts)
        {
            var located = pts.Select(p => alignment.Locate(p, true, out double s, out double o, out _) ? new[] { s, o } : null).ToList();
            if (located.Any(l => l == null)) throw new ArgumentException("The alignment has no geometry");
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                double o0 = located[i][1], o1 = located[i + 1][1];
                if (o0 == 0) return located[i][0];
                if (Math.Sign(o0) == Math.Sign(o1)) continue;
                double t = o0 / (o0 - o1);
                var q = pts[i] + pts[i].GetVectorTo(pts[i + 1]) * t;
                if (alignment.Locate(q, true, out double sq, out _, out _)) return sq;
            }
            return located[0][0];
        }

        public double Station => station;
        public ObjectId GroupId => groupId;

        public ObjectIdCollection GetSectionIds() =>
            database == null ? new ObjectIdCollection()
                : new ObjectIdCollection(CivilDocument.GetCivilDocument(database).Live<Section>().Where(s => s.sampleLineId == ObjectId).Select(s => s.ObjectId));

        protected internal override IEnumerable<Point3d> ExtentPoints() => vertices;
    }

    /// <summary>The cut of a surface or corridor along a sample line, as kept in the drawing.</summary>
    public partial class Section : Entity
    {
        internal ObjectId sampleLineId;
        internal SectionSourceType sourceType;

        protected internal override Type StyleType => typeof(SectionStyle);

        public ObjectId SampleLineId => sampleLineId;
        public SectionSourceType SourceType => sourceType;
    }

    /// <summary>A graph of the sections of one sample line.</summary>
    public partial class SectionView : Entity
    {
        internal ObjectId sampleLineId;
        internal Point3d location;

        protected internal override Type StyleType => typeof(SectionViewStyle);

        /// <summary>Makes a section view of a sample line at a point, in the last section view group of its sample line group.</summary>
        public static ObjectId Create(string sectionViewName, ObjectId sampleLineId, Point3d location)
        {
            var line = sampleLineId.Target as SampleLine ?? throw new ArgumentException("The id is not a sample line");
            var group = line.groupId.Target as SampleLineGroup ?? throw new ArgumentException("The sample line has no group");
            if (string.IsNullOrWhiteSpace(sectionViewName)) throw new ArgumentException("The section view needs a name");
            var db = line.Database;
            var id = AlignmentsCommon.AddToModelSpace(db, new SectionView { sampleLineId = sampleLineId, location = location }, sectionViewName, ObjectId.Null);
            db.TransactionManager.TopTransaction?.Snapshot(group);
            if (group.sectionViewGroups.Count == 0)
                group.sectionViewGroups.Add(new SectionViewGroup { name = "Section View Group - (1)" });
            group.sectionViewGroups[group.sectionViewGroups.Count - 1].viewIds.Add(id);
            return id;
        }

        public ObjectId SampleLineId => sampleLineId;
        public Point3d Location { get => location; set { database?.TransactionManager.TopTransaction?.Snapshot(this); location = value; } }

        protected internal override IEnumerable<Point3d> ExtentPoints() { yield return location; }
    }

    /// <summary>Section views made together from one sample line group.</summary>
    public partial class SectionViewGroup
    {
        internal string name = "";
        internal List<ObjectId> viewIds = new List<ObjectId>();

        public string Name => name;
        public ObjectIdCollection GetSectionViewIds() => new ObjectIdCollection(viewIds.Where(id => id.IsValid && !id.IsErased));
    }

    public partial class SectionViewGroupCollection : IEnumerable<SectionViewGroup>
    {
        private readonly SampleLineGroup group;
        internal SectionViewGroupCollection(SampleLineGroup g) { group = g; }
        public int Count => group.sectionViewGroups.Count;
        public SectionViewGroup this[int index] => group.sectionViewGroups[index];
        public IEnumerator<SectionViewGroup> GetEnumerator() => group.sectionViewGroups.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
