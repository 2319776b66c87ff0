// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): COGO points and point groups. Points
// are entities in model space; point groups are kept in a dictionary under the named objects dictionary and work
// out their points from their query over the drawing's points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A COGO point: a number, an optional unique name, a raw description and a position that locking protects.</summary>
    public partial class CogoPoint : Entity
    {
        internal Point3d location;
        internal uint pointNumber;
        internal string rawDescription = "";
        internal bool isLocked;
        internal ObjectId pointLabelStyleId;
        /// <summary>The station of the point on its reference alignment, as the host last worked it out.</summary>
        internal double station;

        public uint PointNumber => pointNumber;
        public Point3d Location => location;
        public double Station => station;

        public double Easting { get => location.X; set => Move(new Point3d(value, location.Y, location.Z)); }
        public double Northing { get => location.Y; set => Move(new Point3d(location.X, value, location.Z)); }
        public double Elevation { get => location.Z; set => Move(new Point3d(location.X, location.Y, value)); }

        public bool IsLocked
        {
            get => isLocked;
            set { CorridorsSupport.Changing(this); isLocked = value; }
        }

        public string RawDescription
        {
            get => rawDescription;
            set { CorridorsSupport.Changing(this); rawDescription = value ?? ""; }
        }

        public ObjectId PointLabelStyleId
        {
            get => pointLabelStyleId;
            set { CorridorsSupport.Changing(this); pointLabelStyleId = value; }
        }

        /// <summary>The point's name: may be empty, otherwise unique among the drawing's points.</summary>
        public string PointName
        {
            get => name;
            set
            {
                value = value ?? "";
                if (value.Length > 0 && database != null && !string.Equals(value, name, StringComparison.Ordinal)
                    && CivilDocument.GetCivilDocument(database).Live<CogoPoint>().Any(p => p != this && string.Equals(p.name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new CivilException("The point name " + value + " is already in use");
                CorridorsSupport.Changing(this);
                name = value;
            }
        }

        public override string Name { get => PointName; set => PointName = value; }

        private void Move(Point3d to)
        {
            if (isLocked) throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.NotApplicable, "Point " + pointNumber + " is locked");
            CorridorsSupport.Changing(this);
            location = to;
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { location };
        protected internal override Type StyleType => typeof(PointStyle);
    }

    /// <summary>The COGO points of a drawing.</summary>
    public partial class CogoPointCollection : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal CogoPointCollection(Database db) { Db = db; }

        private IEnumerable<CogoPoint> Points => CivilDocument.GetCivilDocument(Db).Live<CogoPoint>();
        public int Count => Points.Count();

        /// <summary>Makes a point at the location, numbered one past the highest number in use, and returns its id.</summary>
        public ObjectId Add(Point3d location, bool useNextPointNumber)
        {
            uint next = Points.Select(p => p.pointNumber).DefaultIfEmpty(0u).Max() + 1;
            var point = new CogoPoint { location = location, pointNumber = next, styleId = CorridorsSupport.DefaultStyle(Db, "PointStyles") };
            return CorridorsSupport.AddToModelSpace(Db, point);
        }

        public IEnumerator<ObjectId> GetEnumerator() => Points.Select(p => p.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A group of points chosen by a query; its point numbers follow the drawing's points.</summary>
    public partial class PointGroup : DBObject
    {
        internal string name = "";
        internal string description = "";
        internal ObjectId styleId;
        internal ObjectId pointStyleId;
        internal ObjectId pointLabelStyleId;
        internal StandardPointGroupQuery query;

        /// <summary>The group's name, unique among the drawing's point groups (it is the group's key in their dictionary).</summary>
        public string Name
        {
            get => name;
            set
            {
                if (string.IsNullOrWhiteSpace(value)) throw new CivilException("The name cannot be empty");
                if (ownerId.Target is DBDictionary d && !string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
                {
                    if (d.Contains(value)) throw new CivilException("The name " + value + " is already in use");
                    if (d.Contains(name)) d.SetName(name, value);
                }
                CorridorsSupport.Changing(this);
                name = value;
            }
        }

        public string Description
        {
            get => description;
            set { CorridorsSupport.Changing(this); description = value ?? ""; }
        }

        public ObjectId StyleId
        {
            get => styleId;
            set { CorridorsSupport.Changing(this); styleId = value; }
        }

        public string StyleName => styleId.Target is StyleBase s ? s.Name : "";

        public ObjectId PointStyleId
        {
            get => pointStyleId;
            set { CorridorsSupport.Changing(this); pointStyleId = value; }
        }

        public ObjectId PointLabelStyleId
        {
            get => pointLabelStyleId;
            set { CorridorsSupport.Changing(this); pointLabelStyleId = value; }
        }

        /// <summary>The numbers of the drawing's points that the query takes, in increasing order.</summary>
        public uint[] PointNumbers =>
            query == null || database == null ? new uint[0]
                : CivilDocument.GetCivilDocument(database).Live<CogoPoint>().Where(query.Matches).Select(p => p.pointNumber).OrderBy(n => n).ToArray();

        public void SetQuery(StandardPointGroupQuery query)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));
            CorridorsSupport.Changing(this);
            this.query = new StandardPointGroupQuery { IncludeRawDescriptions = query.IncludeRawDescriptions, IncludeNumbers = query.IncludeNumbers };
        }
    }

    /// <summary>The point groups of a drawing, kept in a dictionary under the named objects dictionary.</summary>
    public partial class PointGroupCollection : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal PointGroupCollection(Database db) { Db = db; }

        private IEnumerable<PointGroup> Groups => CivilDocument.GetCivilDocument(Db).Live<PointGroup>();

        public ObjectIdCollection GetPointGroupIds() => new ObjectIdCollection(Groups.Select(g => g.ObjectId));

        /// <summary>Makes an empty point group and returns its id.</summary>
        public ObjectId Add(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new CivilException("The name cannot be empty");
            var dict = CivilDocument.Root(Db, "AECC_POINT_GROUPS");
            if (dict.Contains(name)) throw new CivilException("The name " + name + " is already in use");
            var group = new PointGroup { name = name, styleId = CorridorsSupport.DefaultStyle(Db, "PointGroupStyles") };
            var id = dict.SetAt(name, group);
            Db.TransactionManager.TopTransaction?.Track(group);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Groups.Select(g => g.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A point group query: points whose raw description matches one of the comma-separated patterns
    /// (* and ? wildcards, case ignored), or whose number is in one of the comma-separated numbers or ranges (5, 10-20).
    /// </summary>
    public partial class StandardPointGroupQuery
    {
        public string IncludeRawDescriptions { get; set; } = "";
        public string IncludeNumbers { get; set; } = "";

        internal bool Matches(CogoPoint point) => MatchesDescription(point.rawDescription) || MatchesNumber(point.pointNumber);

        private bool MatchesDescription(string description) =>
            Parts(IncludeRawDescriptions).Any(p => Regex.IsMatch(description ?? "", "^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline));

        private bool MatchesNumber(uint number)
        {
            foreach (var part in Parts(IncludeNumbers))
            {
                var ends = part.Split('-').Select(s => s.Trim()).ToArray();
                if (ends.Length == 1 && uint.TryParse(ends[0], NumberStyles.None, CultureInfo.InvariantCulture, out uint n) && n == number) return true;
                if (ends.Length == 2 && uint.TryParse(ends[0], NumberStyles.None, CultureInfo.InvariantCulture, out uint lo)
                    && uint.TryParse(ends[1], NumberStyles.None, CultureInfo.InvariantCulture, out uint hi) && number >= lo && number <= hi) return true;
            }
            return false;
        }

        private static IEnumerable<string> Parts(string list) =>
            (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
    }
}
