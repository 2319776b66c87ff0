// Stand-in for the CAD host's .NET API (Autodesk.Civil.DatabaseServices): corridors, baselines, regions, corridor
// surfaces, subassembly targets, assemblies and subassemblies. A corridor keeps its definition (baselines,
// regions, targets, surfaces) as plain data in its own fields; the corridor model the host would build is reduced
// to a built / up-to-date state that Rebuild sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AcEntity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>Stand-in only: what the corridor, pipe, point and table classes share.</summary>
    internal static class CorridorsSupport
    {
        /// <summary>Records the object's state in the top transaction before a change, so an abort restores it.</summary>
        internal static void Changing(DBObject o) => o.Database?.TransactionManager.TopTransaction?.Snapshot(o);

        /// <summary>The style named Standard (else the first) of a style collection, without creating anything.</summary>
        internal static ObjectId DefaultStyle(Database db, string collectionKey)
        {
            if (!(db.NamedObjectsDictionaryId.Target is DBDictionary nod) || !nod.Contains("AECC_STYLES")) return ObjectId.Null;
            var root = (DBDictionary)nod.GetAt("AECC_STYLES").Target;
            if (!root.Contains(collectionKey)) return ObjectId.Null;
            var coll = (DBDictionary)root.GetAt(collectionKey).Target;
            return coll.Contains("Standard") ? coll.GetAt("Standard") : coll.Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>Appends a new entity to model space and records it in the top transaction.</summary>
        internal static ObjectId AddToModelSpace(Database db, AcEntity e)
        {
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(db).Target;
            var id = ms.AppendEntity(e);
            db.TransactionManager.TopTransaction?.Track(e);
            return id;
        }

        internal static bool IsLive(ObjectId id) => id.IsValid && !id.IsErased;
    }

    // ---- corridors ----

    public partial class Corridor : Feature
    {
        internal ObjectId codeSetStyleId;
        internal bool rebuildAutomatic;
        /// <summary>The corridor has been built at least once (it has extents).</summary>
        internal bool built;
        /// <summary>The corridor was built after its definition last changed.</summary>
        internal bool upToDate;
        internal List<Baseline> baselines = new List<Baseline>();
        internal List<SubassemblyTargetInfo> targets = new List<SubassemblyTargetInfo>();
        internal List<CorridorSurface> surfaces = new List<CorridorSurface>();

        public ObjectId CodeSetStyleId
        {
            get => codeSetStyleId;
            set { CorridorsSupport.Changing(this); codeSetStyleId = value; }
        }

        /// <summary>Whether the corridor rebuilds itself when its definition changes; turning it on rebuilds an out-of-date corridor.</summary>
        public bool RebuildAutomatic
        {
            get => rebuildAutomatic;
            set
            {
                CorridorsSupport.Changing(this);
                rebuildAutomatic = value;
                if (value && !upToDate) Rebuild();
            }
        }

        public BaselineCollection Baselines => new BaselineCollection(this);
        public CorridorSurfaceCollection CorridorSurfaces => new CorridorSurfaceCollection(this);

        /// <summary>A copy of the targets of the corridor's subassemblies; changes apply through SetTargets.</summary>
        public SubassemblyTargetInfoCollection GetTargets() => new SubassemblyTargetInfoCollection(targets.Select(t => t.Copy()));

        /// <summary>Replaces the corridor's targets; surface targets must be surfaces.</summary>
        public void SetTargets(SubassemblyTargetInfoCollection targetInfos)
        {
            if (targetInfos == null) throw new ArgumentNullException(nameof(targetInfos));
            foreach (var t in targetInfos)
                if (t.targetType == SubassemblyLogicalNameType.Surface && t.targetIds.Any(id => !(id.Target is Surface)))
                    throw new ArgumentException("A surface target must be a surface");
            CorridorsSupport.Changing(this);
            targets = targetInfos.Select(t => t.Copy()).ToList();
            DefinitionChanged();
        }

        /// <summary>Builds the corridor from its definition: targets to erased objects are dropped, corridor extents boundaries follow the corridor.</summary>
        public void Rebuild()
        {
            CorridorsSupport.Changing(this);
            foreach (var t in targets) t.targetIds.RemoveAll(id => !CorridorsSupport.IsLive(id));
            built = true;
            upToDate = true;
            var outline = Outline();
            foreach (var b in surfaces.SelectMany(s => s.boundaries).Where(b => b.corridorExtents)) b.outline = outline;
        }

        internal void DefinitionChanged()
        {
            upToDate = false;
            if (rebuildAutomatic) Rebuild();
        }

        /// <summary>The plan rectangle around the corridor's baselines.</summary>
        internal List<Point3d> Outline()
        {
            var pts = ExtentPoints().ToList();
            if (pts.Count == 0) return new List<Point3d>();
            double x0 = pts.Min(p => p.X), y0 = pts.Min(p => p.Y), x1 = pts.Max(p => p.X), y1 = pts.Max(p => p.Y);
            return new List<Point3d> { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0) };
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() =>
            baselines.Select(b => b.alignmentId.Target).OfType<AcEntity>().Where(e => !e.IsErased).SelectMany(e => e.ExtentPoints()).ToList();

        protected internal override Type StyleType => typeof(CorridorStyle);
    }

    /// <summary>The corridors of a drawing.</summary>
    public partial class CorridorCollection : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal CorridorCollection(Database db) { Db = db; }

        private IEnumerable<Corridor> Corridors => CivilDocument.GetCivilDocument(Db).Live<Corridor>();
        internal bool Contains(string name) => Corridors.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Makes a corridor with one baseline along the alignment and profile, and one region that uses the assembly.</summary>
        public ObjectId Add(string corridorName, string baselineName, ObjectId alignmentId, ObjectId profileId, string baselineRegionName, ObjectId assemblyId)
        {
            if (string.IsNullOrWhiteSpace(corridorName)) throw new CivilException("The name cannot be empty");
            if (Contains(corridorName)) throw new CivilException("The name " + corridorName + " is already in use");
            if (!(alignmentId.Target is Alignment) || alignmentId.IsErased) throw new ArgumentException("The baseline alignment is not an alignment");
            if (!(profileId.Target is Profile) || profileId.IsErased) throw new ArgumentException("The baseline profile is not a profile");
            if (!(assemblyId.Target is Assembly) || assemblyId.IsErased) throw new ArgumentException("The region assembly is not an assembly");

            var corridor = new Corridor
            {
                name = corridorName,
                styleId = CorridorsSupport.DefaultStyle(Db, "CorridorStyles"),
                codeSetStyleId = CorridorsSupport.DefaultStyle(Db, "CodeSetStyles"),
            };
            var region = new BaselineRegion { name = baselineRegionName ?? "", assemblyId = assemblyId };
            corridor.baselines.Add(new Baseline { name = baselineName ?? "", alignmentId = alignmentId, profileId = profileId, regions = new List<BaselineRegion> { region } });
            foreach (var sub in CivilDocument.GetCivilDocument(Db).Live<Subassembly>().Where(s => s.assemblyId == assemblyId))
                foreach (var type in sub.targetTypes)
                    corridor.targets.Add(new SubassemblyTargetInfo { subassemblyId = sub.ObjectId, targetType = type });
            return CorridorsSupport.AddToModelSpace(Db, corridor);
        }

        public IEnumerator<ObjectId> GetEnumerator() => Corridors.Select(c => c.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A corridor baseline: an alignment, its profile and the regions along it.</summary>
    public partial class Baseline
    {
        internal string name = "";
        internal ObjectId alignmentId;
        internal ObjectId profileId;
        internal List<BaselineRegion> regions = new List<BaselineRegion>();

        public string Name => name;
        public ObjectId AlignmentId => alignmentId;
        public ObjectId ProfileId => profileId;
        public BaselineRegionCollection BaselineRegions => new BaselineRegionCollection(regions);
    }

    public partial class BaselineCollection : IEnumerable<Baseline>
    {
        private readonly Corridor corridor;
        internal BaselineCollection(Corridor corridor) { this.corridor = corridor; }
        public int Count => corridor.baselines.Count;
        public Baseline this[int index] => corridor.baselines[index];
        public IEnumerator<Baseline> GetEnumerator() => corridor.baselines.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A stretch of a baseline built with one assembly.</summary>
    public partial class BaselineRegion
    {
        internal string name = "";
        internal ObjectId assemblyId;
        public string Name => name;
        public ObjectId AssemblyId => assemblyId;
    }

    public partial class BaselineRegionCollection : IEnumerable<BaselineRegion>
    {
        private readonly List<BaselineRegion> regions;
        internal BaselineRegionCollection(List<BaselineRegion> regions) { this.regions = regions; }
        public int Count => regions.Count;
        public BaselineRegion this[int index] => regions[index];
        public IEnumerator<BaselineRegion> GetEnumerator() => regions.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A surface defined by a corridor: the link and feature line codes it takes, and its boundaries.</summary>
    public partial class CorridorSurface
    {
        [NonSerialized] internal Corridor corridor;
        internal string name = "";
        internal ObjectId styleId;
        internal List<string> linkCodes = new List<string>();
        internal List<string> breaklineLinkCodes = new List<string>();
        internal List<string> featureLineCodes = new List<string>();
        internal List<CorridorSurfaceBoundary> boundaries = new List<CorridorSurfaceBoundary>();

        public string Name => name;
        public CorridorSurfaceBoundaryCollection Boundaries => new CorridorSurfaceBoundaryCollection(this);

        /// <summary>Adds the links with this code to the surface data; addAsBreakline also takes them as breaklines.</summary>
        public void AddLinkCode(string linkCode, bool addAsBreakline)
        {
            if (string.IsNullOrEmpty(linkCode)) throw new ArgumentException("A link code is needed");
            Changing();
            if (!linkCodes.Contains(linkCode)) linkCodes.Add(linkCode);
            if (addAsBreakline && !breaklineLinkCodes.Contains(linkCode)) breaklineLinkCodes.Add(linkCode);
            corridor?.DefinitionChanged();
        }

        /// <summary>Adds the feature lines of this point code as breaklines of the surface.</summary>
        public void AddFeatureLineCode(string featureLineCode)
        {
            if (string.IsNullOrEmpty(featureLineCode)) throw new ArgumentException("A feature line code is needed");
            Changing();
            if (!featureLineCodes.Contains(featureLineCode)) featureLineCodes.Add(featureLineCode);
            corridor?.DefinitionChanged();
        }

        internal void Changing()
        {
            if (corridor != null) CorridorsSupport.Changing(corridor);
        }
    }

    public partial class CorridorSurfaceCollection : IEnumerable<CorridorSurface>
    {
        private readonly Corridor corridor;
        internal CorridorSurfaceCollection(Corridor corridor) { this.corridor = corridor; }

        private CorridorSurface Bind(CorridorSurface s) { s.corridor = corridor; return s; }
        public int Count => corridor.surfaces.Count;
        public CorridorSurface this[int index] => Bind(corridor.surfaces[index]);

        /// <summary>Adds a surface to the corridor; its name must differ from every surface of the drawing.</summary>
        public CorridorSurface Add(string surfaceName, ObjectId surfaceStyleId)
        {
            if (string.IsNullOrWhiteSpace(surfaceName)) throw new CivilException("The name cannot be empty");
            var db = corridor.Database;
            bool taken = db != null && (db.Objects.Values.OfType<Surface>().Any(s => !s.IsErased && string.Equals(s.Name, surfaceName, StringComparison.OrdinalIgnoreCase))
                || db.Objects.Values.OfType<Corridor>().Where(c => !c.IsErased).SelectMany(c => c.surfaces).Any(s => string.Equals(s.name, surfaceName, StringComparison.OrdinalIgnoreCase)));
            if (taken) throw new CivilException("The name " + surfaceName + " is already in use");
            CorridorsSupport.Changing(corridor);
            var surface = new CorridorSurface { name = surfaceName, styleId = surfaceStyleId };
            corridor.surfaces.Add(surface);
            corridor.DefinitionChanged();
            return Bind(surface);
        }

        public IEnumerator<CorridorSurface> GetEnumerator() => corridor.surfaces.Select(Bind).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A boundary of a corridor surface; a corridor extents boundary follows the outline of the built corridor.</summary>
    public partial class CorridorSurfaceBoundary
    {
        internal string name = "";
        internal bool corridorExtents;
        internal List<Point3d> outline = new List<Point3d>();
        public string Name => name;
    }

    public partial class CorridorSurfaceBoundaryCollection : IEnumerable<CorridorSurfaceBoundary>
    {
        private readonly CorridorSurface surface;
        internal CorridorSurfaceBoundaryCollection(CorridorSurface surface) { this.surface = surface; }
        public int Count => surface.boundaries.Count;
        public CorridorSurfaceBoundary this[int index] => surface.boundaries[index];

        /// <summary>Adds an outer boundary along the corridor's extents; the corridor must have been built.</summary>
        public CorridorSurfaceBoundary AddCorridorExtentsBoundary(string boundaryName)
        {
            if (string.IsNullOrWhiteSpace(boundaryName)) throw new ArgumentException("A boundary name is needed");
            if (surface.boundaries.Any(b => string.Equals(b.name, boundaryName, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A boundary named " + boundaryName + " exists");
            var corridor = surface.corridor;
            if (corridor == null || !corridor.built)
                throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.NotApplicable, "The corridor has not been built, so it has no extents");
            surface.Changing();
            var b = new CorridorSurfaceBoundary { name = boundaryName, corridorExtents = true, outline = corridor.Outline() };
            surface.boundaries.Add(b);
            corridor.DefinitionChanged();
            return b;
        }

        public IEnumerator<CorridorSurfaceBoundary> GetEnumerator() => surface.boundaries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A feature line the host extracts from a corridor automatically.</summary>
    public partial class AutoCorridorFeatureLine : FeatureLine
    {
    }

    // ---- targets ----

    /// <summary>One target parameter of a subassembly in a corridor, and the objects it targets.</summary>
    public partial class SubassemblyTargetInfo
    {
        internal ObjectId subassemblyId;
        internal SubassemblyLogicalNameType targetType;
        internal List<ObjectId> targetIds = new List<ObjectId>();

        public SubassemblyLogicalNameType TargetType => targetType;
        public ObjectIdCollection TargetIds
        {
            get => new ObjectIdCollection(targetIds);
            set => targetIds = value == null ? new List<ObjectId>() : value.Cast<ObjectId>().ToList();
        }

        internal SubassemblyTargetInfo Copy() => new SubassemblyTargetInfo { subassemblyId = subassemblyId, targetType = targetType, targetIds = new List<ObjectId>(targetIds) };
    }

    public partial class SubassemblyTargetInfoCollection : IEnumerable<SubassemblyTargetInfo>
    {
        private readonly List<SubassemblyTargetInfo> items;
        internal SubassemblyTargetInfoCollection(IEnumerable<SubassemblyTargetInfo> infos) { items = infos.ToList(); }
        public int Count => items.Count;
        public SubassemblyTargetInfo this[int index] => items[index];
        public IEnumerator<SubassemblyTargetInfo> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- assemblies ----

    /// <summary>An assembly: the cross-section a corridor region sweeps, placed at a point in plan.</summary>
    public partial class Assembly : Entity
    {
        internal Point3d location;
        internal ObjectId codeSetStyleId;

        public Point3d Location => location;
        public ObjectId CodeSetStyleId
        {
            get => codeSetStyleId;
            set { CorridorsSupport.Changing(this); codeSetStyleId = value; }
        }

        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { location };
        protected internal override Type StyleType => typeof(AssemblyStyle);
    }

    /// <summary>The assemblies of a drawing.</summary>
    public partial class AssemblyCollection : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal AssemblyCollection(Database db) { Db = db; }
        private IEnumerable<Assembly> Assemblies => CivilDocument.GetCivilDocument(Db).Live<Assembly>();
        public IEnumerator<ObjectId> GetEnumerator() => Assemblies.Select(a => a.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A subassembly of an assembly: its links and points with their codes, and the kinds of targets it takes.</summary>
    public partial class Subassembly : Entity
    {
        internal ObjectId assemblyId;
        internal Point3d origin;
        internal List<Link> links = new List<Link>();
        internal List<Point> points = new List<Point>();
        internal List<SubassemblyLogicalNameType> targetTypes = new List<SubassemblyLogicalNameType>();

        public ObjectId AssemblyId => assemblyId;
        public IEnumerable<Link> Links => links.ToList();
        public IEnumerable<Point> Points => points.ToList();
        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { origin };
    }

    /// <summary>The subassemblies of a drawing.</summary>
    public partial class SubassemblyCollection : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal SubassemblyCollection(Database db) { Db = db; }
        private IEnumerable<Subassembly> Subassemblies => CivilDocument.GetCivilDocument(Db).Live<Subassembly>();
        public IEnumerator<ObjectId> GetEnumerator() => Subassemblies.Select(s => s.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A link of a subassembly and its codes.</summary>
    public partial class Link
    {
        internal List<string> codes = new List<string>();
        public string[] Codes => codes.ToArray();
    }

    /// <summary>A point of a subassembly and its codes.</summary>
    public partial class Point
    {
        internal List<string> codes = new List<string>();
        public string[] Codes => codes.ToArray();
    }
}
