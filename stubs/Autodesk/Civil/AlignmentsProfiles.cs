// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): profiles of alignments and the profile
// views that draw them. A profile is a list of PVIs (station, elevation); its entities are the tangents between
// them and, where a PVI kept in the drawing carries a vertical curve length, the curve over that PVI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.DatabaseServices
{
    public enum ElevationRangeType { Automatic = 0, UserSpecified = 1 }

    public partial class Profile : Feature
    {
        internal ObjectId alignmentId;
        internal ProfileType profileType = ProfileType.FG;
        internal ObjectId dataSourceId;
        internal List<ProfilePVI> pvis = new List<ProfilePVI>();

        protected internal override Type StyleType => typeof(ProfileStyle);

        /// <summary>Profile names differ within one alignment.</summary>
        protected internal override IEnumerable<Entity> NameScope() => base.NameScope().OfType<Profile>().Where(p => p.alignmentId == alignmentId);

        /// <summary>Makes a layout (design) profile with no PVIs on an alignment.</summary>
        public static ObjectId CreateByLayout(string profileName, ObjectId alignmentId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            var alignment = alignmentId.Target as Alignment ?? throw new ArgumentException("The id is not an alignment");
            AlignmentsCommon.CheckStyle(styleId, typeof(ProfileStyle));
            if (string.IsNullOrWhiteSpace(profileName)) throw new ArgumentException("The profile needs a name");
            var p = new Profile { alignmentId = alignmentId, profileType = ProfileType.FG, styleId = styleId };
            return AlignmentsCommon.Add(alignment.Database, p, alignmentId, profileName, layerId);
        }

        public ObjectId AlignmentId => alignmentId;
        public ProfileType ProfileType => profileType;

        /// <summary>The surface a profile was sampled from; profiles with no data source throw.</summary>
        public ObjectId DataSourceId => dataSourceId.IsNull ? throw new InvalidOperationException("The profile has no data source") : dataSourceId;

        public ProfilePVICollection PVIs => new ProfilePVICollection(this);
        public ProfileEntityCollection Entities => new ProfileEntityCollection(BuildEntities());

        /// <summary>The elevation at a station, on the tangents and vertical curves; throws outside the profile.</summary>
        public double ElevationAt(double station)
        {
            const double tol = 1e-8;
            var sorted = pvis.OrderBy(v => v.station).ToList();
            if (sorted.Count == 0) throw new InvalidOperationException("The profile has no PVIs");
            if (station < sorted[0].station - tol || station > sorted[sorted.Count - 1].station + tol)
                throw new ArgumentException("Station " + station + " is outside the profile");
            if (sorted.Count == 1) return sorted[0].elevation;
            var ents = BuildEntities();
            var e = ents.FirstOrDefault(x => station <= x.endStation + tol) ?? ents[ents.Count - 1];
            return e.ElevationAt(Math.Max(e.startStation, Math.Min(e.endStation, station)));
        }

        /// <summary>Stand-in only: the lowest and highest elevation between two stations, or null where the profile has none.</summary>
        internal double[] ElevationRange(double from, double to)
        {
            var values = new List<double>();
            foreach (var e in BuildEntities())
            {
                double a = Math.Max(from, e.startStation), b = Math.Min(to, e.endStation);
                if (a > b + 1e-9) continue;
                values.Add(e.ElevationAt(a));
                values.Add(e.ElevationAt(b));
                double dg = e.gradeOut - e.gradeIn, len = e.endStation - e.startStation;
                if (Math.Abs(dg) > 1e-12)
                {
                    double turn = e.startStation - e.gradeIn * len / dg;
                    if (turn > a && turn < b) values.Add(e.ElevationAt(turn));
                }
            }
            return values.Count == 0 ? null : new[] { values.Min(), values.Max() };
        }

        /// <summary>Tangents between the PVIs, with a curve over each inner PVI that has one (kept within half of each neighbouring tangent).</summary>
        internal List<ProfileEntity> BuildEntities()
        {
            var v = pvis.OrderBy(x => x.station).ToList();
            var r = new List<ProfileEntity>();
            int n = v.Count;
            if (n < 2) return r;
            var half = new double[n];
            for (int i = 1; i + 1 < n; i++)
                if (v[i].curveType != ProfileEntityType.None && v[i].curveLength > 0)
                    half[i] = Math.Min(v[i].curveLength / 2, Math.Min(v[i].station - v[i - 1].station, v[i + 1].station - v[i].station) / 2);
            double Grade(int i) => (v[i + 1].elevation - v[i].elevation) / (v[i + 1].station - v[i].station);
            for (int i = 0; i + 1 < n; i++)
            {
                double g = Grade(i);
                if (i > 0 && half[i] > 0)
                {
                    double gIn = Grade(i - 1);
                    r.Add(ProfileEntity.Make(v[i].curveType, v[i].station - half[i], v[i].elevation - gIn * half[i], v[i].station + half[i], v[i].elevation + g * half[i], gIn, g));
                }
                double s0 = v[i].station + half[i], s1 = v[i + 1].station - half[i + 1];
                if (s1 - s0 > 1e-9)
                    r.Add(ProfileEntity.Make(ProfileEntityType.Tangent, s0, v[i].elevation + g * half[i], s1, v[i + 1].elevation - g * half[i + 1], g, g));
            }
            return r;
        }
    }

    /// <summary>A point of vertical intersection of a profile.</summary>
    public partial class ProfilePVI
    {
        internal double station, elevation;
        /// <summary>Stand-in only: the vertical curve over this PVI (None for none) and its length, as kept in the drawing.</summary>
        internal ProfileEntityType curveType;
        internal double curveLength;

        public double Station => station;
        public double Elevation => elevation;
    }

    public partial class ProfilePVICollection : IEnumerable<ProfilePVI>
    {
        private readonly Profile profile;
        internal ProfilePVICollection(Profile p) { profile = p; }
        private List<ProfilePVI> Sorted => profile.pvis.OrderBy(v => v.station).ToList();
        public int Count => profile.pvis.Count;
        public ProfilePVI this[int index] => Sorted[index];

        /// <summary>Adds a PVI; a PVI at the same station already there throws.</summary>
        public ProfilePVI AddPVI(double station, double elevation)
        {
            if (profile.pvis.Any(v => Math.Abs(v.station - station) < 1e-8)) throw new ArgumentException("A PVI exists at station " + station);
            profile.Database?.TransactionManager.TopTransaction?.Snapshot(profile);
            var pvi = new ProfilePVI { station = station, elevation = elevation };
            profile.pvis.Add(pvi);
            return pvi;
        }

        public IEnumerator<ProfilePVI> GetEnumerator() => Sorted.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A tangent or vertical curve of a profile, from one station and elevation to another.</summary>
    public abstract partial class ProfileEntity
    {
        internal double startStation, endStation, startElevation, endElevation, gradeIn, gradeOut;

        public double StartStation => startStation;
        public double EndStation => endStation;
        public double StartElevation => startElevation;
        public double EndElevation => endElevation;
        public double Length => endStation - startStation;
        public abstract ProfileEntityType EntityType { get; }

        /// <summary>The elevation at a station of the entity: a straight grade, or a parabola from the grade in to the grade out.</summary>
        internal double ElevationAt(double station)
        {
            double x = station - startStation, len = endStation - startStation;
            return len <= 0 ? startElevation : startElevation + gradeIn * x + (gradeOut - gradeIn) * x * x / (2 * len);
        }

        internal static ProfileEntity Make(ProfileEntityType type, double s0, double e0, double s1, double e1, double gIn, double gOut)
        {
            ProfileEntity e;
            switch (type)
            {
                case ProfileEntityType.Circular: e = new ProfileCircular(); break;
                case ProfileEntityType.ParabolaAsymmetric: e = new ProfileParabolaAsymmetric(); break;
                case ProfileEntityType.ParabolaSymmetric: e = new ProfileParabolaSymmetric(); break;
                default: e = new ProfileTangent(); break;
            }
            e.startStation = s0; e.startElevation = e0; e.endStation = s1; e.endElevation = e1; e.gradeIn = gIn; e.gradeOut = gOut;
            return e;
        }
    }

    public partial class ProfileTangent : ProfileEntity
    {
        public override ProfileEntityType EntityType => ProfileEntityType.Tangent;
    }

    /// <summary>A circular vertical curve (its elevations follow the parabola between the same grades).</summary>
    public partial class ProfileCircular : ProfileEntity
    {
        public override ProfileEntityType EntityType => ProfileEntityType.Circular;
    }

    public partial class ProfileParabolaSymmetric : ProfileEntity
    {
        public override ProfileEntityType EntityType => ProfileEntityType.ParabolaSymmetric;
    }

    public partial class ProfileParabolaAsymmetric : ProfileEntity
    {
        public override ProfileEntityType EntityType => ProfileEntityType.ParabolaAsymmetric;
    }

    public partial class ProfileEntityCollection : IEnumerable<ProfileEntity>
    {
        private readonly List<ProfileEntity> items;
        internal ProfileEntityCollection(List<ProfileEntity> list) { items = list; }
        public int Count => items.Count;
        public ProfileEntity this[int index] => items[index];
        public IEnumerator<ProfileEntity> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A graph of an alignment's profiles: station runs along X from Location, elevation up Y from the minimum elevation, exaggerated by the style.</summary>
    public partial class ProfileView : Entity
    {
        internal ObjectId alignmentId;
        internal Point3d location;
        internal double stationStart, stationEnd, elevationMin, elevationMax;
        internal ElevationRangeType elevationRangeMode = ElevationRangeType.Automatic;

        protected internal override Type StyleType => typeof(ProfileViewStyle);

        /// <summary>Makes a profile view of an alignment with the style of the create-profile-view settings.</summary>
        public static ObjectId Create(ObjectId alignmentId, Point3d insertPosition)
        {
            var alignment = alignmentId.Target as Alignment ?? throw new ArgumentException("The id is not an alignment");
            var doc = CivilDocument.GetCivilDocument(alignment.Database);
            return Create(doc, AlignmentsCommon.NextName("PV - ", doc.Live<ProfileView>()), ObjectId.Null, alignmentId, insertPosition);
        }

        /// <summary>Makes a profile view over the whole station range of an alignment, its elevations set automatically.</summary>
        public static ObjectId Create(CivilDocument document, string profileViewName, ObjectId bandSetId, ObjectId alignmentId, Point3d insertPosition)
        {
            var alignment = alignmentId.Target as Alignment ?? throw new ArgumentException("The id is not an alignment");
            var styleId = document.Settings.GetSettings<SettingsCmdCreateProfileView>().StyleSettings.ProfileViewStyleId.Value;
            var v = new ProfileView
            {
                alignmentId = alignmentId,
                location = insertPosition,
                stationStart = alignment.StartingStation,
                stationEnd = alignment.EndingStation,
                styleId = styleId.Target is ProfileViewStyle ? styleId : ObjectId.Null,
            };
            var id = AlignmentsCommon.AddToModelSpace(document.Database, v, profileViewName, ObjectId.Null);
            var auto = v.AutomaticRange();
            if (auto != null) { v.elevationMin = auto[0]; v.elevationMax = auto[1]; }
            return id;
        }

        public ObjectId AlignmentId => alignmentId;

        /// <summary>The lower left corner of the graph (start station, minimum elevation).</summary>
        public Point3d Location
        {
            get => location;
            set { Snapshot(); location = value; }
        }

        public double StationStart { get => stationStart; set { Snapshot(); stationStart = value; } }
        public double StationEnd { get => stationEnd; set { Snapshot(); stationEnd = value; } }

        /// <summary>Automatic: the range of the alignment's profiles over the view's stations; switching to user-specified keeps the range in force.</summary>
        public ElevationRangeType ElevationRangeMode
        {
            get => elevationRangeMode;
            set
            {
                Snapshot();
                if (elevationRangeMode == ElevationRangeType.Automatic && value == ElevationRangeType.UserSpecified)
                {
                    elevationMin = ElevationMin; elevationMax = ElevationMax;
                }
                elevationRangeMode = value;
            }
        }

        public double ElevationMin
        {
            get => elevationRangeMode == ElevationRangeType.Automatic ? AutomaticRange()?[0] ?? elevationMin : elevationMin;
            set { CheckUserRange(); Snapshot(); elevationMin = value; }
        }

        public double ElevationMax
        {
            get => elevationRangeMode == ElevationRangeType.Automatic ? AutomaticRange()?[1] ?? elevationMax : elevationMax;
            set { CheckUserRange(); Snapshot(); elevationMax = value; }
        }

        private void CheckUserRange()
        {
            if (elevationRangeMode == ElevationRangeType.Automatic) throw new InvalidOperationException("The elevation range is automatic");
        }

        private void Snapshot() => database?.TransactionManager.TopTransaction?.Snapshot(this);

        private double[] AutomaticRange()
        {
            double[] r = null;
            foreach (var p in Profiles())
            {
                var e = p.ElevationRange(Math.Min(stationStart, stationEnd), Math.Max(stationStart, stationEnd));
                if (e == null) continue;
                r = r == null ? e : new[] { Math.Min(r[0], e[0]), Math.Max(r[1], e[1]) };
            }
            return r;
        }

        internal IEnumerable<Profile> Profiles() =>
            alignmentId.Target is Alignment a ? a.GetProfileIds().Cast<ObjectId>().Select(id => (Profile)id.Target) : Enumerable.Empty<Profile>();

        private double Exaggeration => styleId.Target is ProfileViewStyle s && s.GraphStyle.VerticalExaggeration > 0 ? s.GraphStyle.VerticalExaggeration : 1;

        /// <summary>The drawing point of a station and elevation; false when it lies outside the graph.</summary>
        public bool FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            double min = ElevationMin, max = ElevationMax;
            x = location.X + (station - stationStart);
            y = location.Y + (elevation - min) * Exaggeration;
            return Inside(station, elevation, min, max);
        }

        /// <summary>The station and elevation at a drawing point; false when it lies outside the graph.</summary>
        public bool FindStationAndElevationAtXY(double x, double y, ref double station, ref double elevation)
        {
            double min = ElevationMin, max = ElevationMax;
            station = stationStart + (x - location.X);
            elevation = min + (y - location.Y) / Exaggeration;
            return Inside(station, elevation, min, max);
        }

        private bool Inside(double station, double elevation, double min, double max) =>
            station >= Math.Min(stationStart, stationEnd) - 1e-9 && station <= Math.Max(stationStart, stationEnd) + 1e-9 && elevation >= min - 1e-9 && elevation <= max + 1e-9;

        /// <summary>The profiles of the alignment that the view draws.</summary>
        public ProfileOverrideCollection GraphOverrides => new ProfileOverrideCollection(Profiles().Select(p => new ProfileOverride { profileId = p.ObjectId }).ToList());

        protected internal override IEnumerable<Point3d> ExtentPoints()
        {
            yield return location;
            yield return new Point3d(location.X + Math.Abs(stationEnd - stationStart), location.Y + (ElevationMax - ElevationMin) * Exaggeration, location.Z);
        }
    }

    /// <summary>How a profile view draws one profile.</summary>
    public partial class ProfileOverride
    {
        internal ObjectId profileId;
        public ObjectId ProfileId => profileId;
    }

    public partial class ProfileOverrideCollection : IEnumerable<ProfileOverride>
    {
        private readonly List<ProfileOverride> items;
        internal ProfileOverrideCollection(List<ProfileOverride> list) { items = list; }
        public int Count => items.Count;
        public ProfileOverride this[int index] => items[index];
        public IEnumerator<ProfileOverride> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Profile
    {
        /// <summary>Makes an existing-ground profile of a surface along an alignment: a PVI at the ends of the alignment's
        /// entities and wherever it crosses a triangle edge (arcs followed in short chords); stations off the surface are left out.</summary>
        public static ObjectId CreateFromSurface(string profileName, ObjectId alignmentId, ObjectId surfaceId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            var alignment = alignmentId.Target as Alignment ?? throw new ArgumentException("The id is not an alignment");
            var surface = surfaceId.Target as Surface ?? throw new ArgumentException("The id is not a surface");
            AlignmentsCommon.CheckStyle(styleId, typeof(ProfileStyle));
            if (string.IsNullOrWhiteSpace(profileName)) throw new ArgumentException("The profile needs a name");
            var mesh = surface.Mesh();
            var stations = new SortedSet<double>();
            double run = alignment.StartingStation;
            foreach (var e in alignment.entities)
            {
                var pts = e.SamplePoints().ToList();
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    double s0 = run + e.Length * i / (pts.Count - 1), s1 = run + e.Length * (i + 1) / (pts.Count - 1);
                    Point2d a = pts[i], b = pts[i + 1];
                    stations.Add(s0); stations.Add(s1);
                    foreach (var (u, v) in mesh.EdgesNear(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)))
                        if (Crossing(a, b, mesh.Vertices[u], mesh.Vertices[v], out double t)) stations.Add(s0 + t * (s1 - s0));
                }
                run += e.Length;
            }
            var p = new Profile { alignmentId = alignmentId, profileType = ProfileType.EG, styleId = styleId, dataSourceId = surfaceId };
            foreach (double s in stations)
            {
                double x = 0, y = 0;
                alignment.PointLocation(s, 0, ref x, ref y);
                if (mesh.TryElevation(x, y, out double z) && (p.pvis.Count == 0 || s - p.pvis[p.pvis.Count - 1].station > 1e-6))
                    p.pvis.Add(new ProfilePVI { station = s, elevation = z });
            }
            return AlignmentsCommon.Add(alignment.Database, p, alignmentId, profileName, layerId);
        }

        /// <summary>Where plan segment a-b crosses segment c-d, as a fraction along a-b.</summary>
        private static bool Crossing(Point2d a, Point2d b, Point3d c, Point3d d, out double t)
        {
            double rx = b.X - a.X, ry = b.Y - a.Y, sx = d.X - c.X, sy = d.Y - c.Y, den = rx * sy - ry * sx;
            t = 0;
            if (Math.Abs(den) < 1e-12) return false;
            t = ((c.X - a.X) * sy - (c.Y - a.Y) * sx) / den;
            double u = ((c.X - a.X) * ry - (c.Y - a.Y) * rx) / den;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }
}
