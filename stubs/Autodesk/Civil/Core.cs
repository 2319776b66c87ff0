// Stand-in for the CAD host's .NET API (Civil 3D): the Civil document, the base of Civil objects, styles and
// settings. Civil objects live in the drawing's object store like any other object; styles and settings are
// kept under the named objects dictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;
using AcEntity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.Civil
{
    public enum StyleConflictResolverType { Ignore = 0, Override = 1, Rename = 2, UseDestinationStyle = 3 }
    public enum SurfaceBoundaryType { Outer = 0, Hide = 1, Show = 2, DataClip = 3 }
    public enum AlignmentType { Centerline = 0, Offset = 1, CurbReturn = 2, Utility = 3, Rail = 4 }

    /// <summary>Stand-in only: raised where the host reports that a Civil object cannot be given a name.</summary>
    public class CivilException : System.ArgumentException
    {
        public CivilException(string message) : base(message) { }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument
        {
            get
            {
                var doc = AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                return doc == null ? null : CivilDocument.GetCivilDocument(doc.Database);
            }
        }
    }

    /// <summary>The Civil view of a drawing: object queries by kind, styles and settings.</summary>
    public class CivilDocument
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Database, CivilDocument> documents =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Database, CivilDocument>();

        public Database Database { get; }
        private CivilDocument(Database db) { Database = db; }

        public static CivilDocument GetCivilDocument(Database db) => documents.GetValue(db, d => new CivilDocument(d));

        public AutoCAD.EditorInput.Editor Editor => AutoCAD.ApplicationServices.Application.DocumentManager.GetDocument(Database)?.Editor;
        public StylesRoot Styles => new StylesRoot(Database);
        public SettingsRoot Settings => new SettingsRoot(Database);

        internal IEnumerable<T> Live<T>() where T : DBObject => Database.Objects.Values.OfType<T>().Where(o => !o.IsErased).OrderBy(o => o.Handle.Value);
        private ObjectIdCollection Ids<T>() where T : DBObject => new ObjectIdCollection(Live<T>().Select(o => o.ObjectId));

        public ObjectIdCollection GetAlignmentIds() => new ObjectIdCollection(Live<Alignment>().Where(a => a.SiteId.IsNull).Select(a => a.ObjectId));
        public ObjectIdCollection GetSitelessAlignmentIds() => GetAlignmentIds();
        public ObjectIdCollection GetSurfaceIds() => Ids<DatabaseServices.Surface>();
        public ObjectIdCollection GetSiteIds() => Ids<Site>();
        public ObjectIdCollection GetPipeNetworkIds() => Ids<Network>();
        /// <summary>
        /// Always gives an empty collection in this stub, unlike Civil 3D, which returns the ids of
        /// the drawing's pressure pipe networks.
        /// </summary>
        public ObjectIdCollection GetPressurePipeNetworkIds() => new ObjectIdCollection();
        public ObjectIdCollection GetIntersectionIds() => Ids<Intersection>();
        public ObjectIdCollection GetLegendTableIds() => Ids<LegendTable>();
        public ObjectIdCollection GetPointTableIds() => Ids<PointTable>();
        public ObjectIdCollection GetSitelessFeatureLineIds() => new ObjectIdCollection(Live<FeatureLine>().Where(f => f.SiteId.IsNull).Select(f => f.ObjectId));
        public ObjectIdCollection GetAllPointIds() => Ids<CogoPoint>();
        public ObjectIdCollection GetCogoPointIds() => Ids<CogoPoint>();
        /// <summary>
        /// Always gives an empty collection in this stub, unlike Civil 3D, which returns the
        /// drawing's view frame group ids.
        /// </summary>
        public ObjectIdCollection GetViewFrameGroupIds() => new ObjectIdCollection();
        /// <summary>
        /// Always gives an empty collection in this stub, unlike Civil 3D, which returns the
        /// drawing's general segment label ids.
        /// </summary>
        public ObjectIdCollection GetGeneralSegmentLabelIds() => new ObjectIdCollection();

        public CogoPointCollection CogoPoints => new CogoPointCollection(Database);
        public PointGroupCollection PointGroups => new PointGroupCollection(Database);
        public PointGroupCollection CogoPointGroups => PointGroups;
        public CorridorCollection CorridorCollection => new CorridorCollection(Database);
        public AssemblyCollection AssemblyCollection => new AssemblyCollection(Database);
        public SubassemblyCollection SubassemblyCollection => new SubassemblyCollection(Database);

        /// <summary>Stand-in only: a dictionary under the named objects dictionary (made when missing).</summary>
        internal static DBDictionary Root(Database db, string key)
        {
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Open(OpenMode.ForRead);
            if (nod.Contains(key)) return (DBDictionary)nod.GetAt(key).Open(OpenMode.ForRead);
            var d = new DBDictionary();
            nod.SetAt(key, d);
            return d;
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public enum SubassemblyLogicalNameType { Surface = 0, Alignment = 1, Profile = 2, Elevation = 3, Offset = 4 }
    public enum DomainType { Pipe = 0, Structure = 1 }
    public enum PartType { Pipe = 0, Structure = 1 }
    public enum SectionSourceType { Undefined = 0, TinSurface = 1, Corridor = 2, Pipe = 3, Material = 4, Structure = 5, Surface = 6, SurfaceProjection = 7, Both = 8 }
    public enum ProfileEntityType { None = 0, Tangent = 1, Circular = 2, ParabolaSymmetric = 3, ParabolaAsymmetric = 4 }
    public enum ProfileType { EG = 0, FG = 1, File = 2, CorridorFeature = 3, OffsetProfile = 4, QuickProfile = 5, SuperimposedProfile = 6, StaticProfile = 7 }

    /// <summary>The base of Civil entities: a name, a description and a style.</summary>
    public abstract class Entity : AcEntity
    {
        internal string name = "";
        internal ObjectId styleId;
        public virtual string Name
        {
            get => name;
            set
            {
                if (string.IsNullOrWhiteSpace(value)) throw new CivilException("The name cannot be empty");
                if (database != null && !string.Equals(value, name, StringComparison.Ordinal) && NameScope().Any(o => o != this && string.Equals(o.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new CivilException("The name " + value + " is already in use");
                database?.TransactionManager.TopTransaction?.Snapshot(this);
                name = value;
            }
        }
        public string Description { get; set; } = "";
        public virtual ObjectId StyleId { get => styleId; set => styleId = value; }
        public string StyleName
        {
            get => styleId.Target is StyleBase s ? s.Name : "";
            set => styleId = StylesRoot.Find(database ?? HostApplicationServices.WorkingDatabase, StyleType, value);
        }
        public bool IsReferenceObject { get; set; }
        public bool IsReferenceSubObject { get; set; }
        /// <summary>
        /// This stub uses fixed values: a reference is never reported stale and never names a
        /// source object, whereas in Civil 3D both come from the data reference behind the object.
        /// </summary>
        public bool IsReferenceStale => false;
        public ObjectId ReferenceSourceId => ObjectId.Null;

        /// <summary>Objects whose names must differ from this one's (same kind, in the same drawing).</summary>
        protected internal virtual IEnumerable<Entity> NameScope() =>
            database == null ? Enumerable.Empty<Entity>() : database.Objects.Values.OfType<Entity>().Where(e => !e.IsErased && e.GetType() == GetType());

        /// <summary>The style class this entity takes.</summary>
        protected internal virtual Type StyleType => typeof(StyleBase);
    }

    public abstract class Feature : Entity { }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public abstract class StyleBase : DBObject
    {
        internal string name = "";
        public string Name
        {
            get => name;
            set
            {
                if (ownerId.Target is DBDictionary d && !string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
                {
                    if (d.Contains(value)) throw new CivilException("A style named " + value + " exists");
                    if (d.Contains(name)) d.SetName(name, value);
                }
                name = value;
            }
        }
        public string Description { get; set; } = "";
        public string CreatedBy { get; set; } = "";
        public string LastEditedBy { get; set; } = "";
        public bool IsUsed => database != null && database.Objects.Values.OfType<Entity>().Any(e => !e.IsErased && e.StyleId == ObjectId);

        public static void ExportTo(ObjectIdCollection styleIds, Database destinationDb, StyleConflictResolverType resolver)
        {
            foreach (ObjectId id in styleIds) ((StyleBase)id.Open(OpenMode.ForRead)).ExportTo(destinationDb, resolver);
        }

        /// <summary>Copies the style into the same collection of another drawing.</summary>
        public void ExportTo(Database destinationDb, StyleConflictResolverType resolver)
        {
            var coll = StylesRoot.CollectionOf(destinationDb, GetType(), ((DBDictionary)ownerId.Open(OpenMode.ForRead)).NameAt(ObjectId) == null ? name : CollectionKey);
            if (coll.Contains(name))
            {
                if (resolver != StyleConflictResolverType.Override) return;
                coll.Remove(name);
            }
            var copy = (StyleBase)Clone();
            coll.Dict.SetAt(name, copy);
            destinationDb.TransactionManager.TopTransaction?.Track(copy);
        }

        internal string CollectionKey => ownerId.Target is DBDictionary d && d.ownerId.Target is DBDictionary root ? root.NameOf(d.ObjectId) : GetType().Name + "s";
    }

    /// <summary>A named collection of styles of one class, kept as a dictionary in the drawing.</summary>
    public class StyleCollectionBase : IEnumerable<ObjectId>
    {
        internal readonly Database Db;
        internal readonly string Key;
        internal readonly Type StyleType;
        internal StyleCollectionBase(Database db, string key, Type styleType) { Db = db; Key = key; StyleType = styleType; }
        internal DBDictionary Dict
        {
            get
            {
                var root = CivilDocumentRoot.Styles(Db);
                if (root.Contains(Key)) return (DBDictionary)root.GetAt(Key).Open(OpenMode.ForRead);
                var d = new DBDictionary();
                root.SetAt(Key, d);
                return d;
            }
        }
        public int Count => Dict.Count;
        public bool Contains(string name) => Dict.Contains(name);
        public bool Contains(ObjectId id) => Dict.Contains(id);
        public ObjectId this[string name] => Dict.Contains(name) ? Dict.GetAt(name) : throw new ArgumentException("No style named " + name);
        public ObjectId this[int index] => this.ElementAt(index);

        /// <summary>Adds a new style of the collection's class and returns its id.</summary>
        public ObjectId Add(string name)
        {
            if (Dict.Contains(name)) throw new ArgumentException("A style named " + name + " exists");
            var style = (StyleBase)Activator.CreateInstance(StyleType, true);
            style.name = name;
            var id = Dict.SetAt(name, style);
            Db.TransactionManager.TopTransaction?.Track(style);
            return id;
        }
        public void Remove(string name)
        {
            var id = Dict.Remove(name);
            id.Open(OpenMode.ForWrite).Erase();
        }
        public void Remove(ObjectId id) { Dict.Remove(id); id.Open(OpenMode.ForWrite).Erase(); }
        public IEnumerator<ObjectId> GetEnumerator() => Dict.Select(e => e.Value).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class CivilDocumentRoot
    {
        internal static DBDictionary Styles(Database db) => ApplicationServices.CivilDocument.Root(db, "AECC_STYLES");
    }
}

namespace Autodesk.Civil.Settings
{
    /// <summary>A settings value, kept in the drawing.</summary>
    public class Property<T>
    {
        private readonly SettingsStore store;
        private readonly string key;
        private readonly T fallback;
        internal Property(SettingsStore store, string key, T fallback) { this.store = store; this.key = key; this.fallback = fallback; }
        public T Value { get => store.Get(key, fallback); set => store.Set(key, value); }
        public bool Locked { get; set; }
        public override string ToString() => Value?.ToString() ?? "";
    }

    public class PropertyObjectId : Property<ObjectId> { internal PropertyObjectId(SettingsStore s, string k) : base(s, k, ObjectId.Null) { } }
    public class PropertyString : Property<string> { internal PropertyString(SettingsStore s, string k, string d) : base(s, k, d) { } }
    public class PropertyDouble : Property<double> { internal PropertyDouble(SettingsStore s, string k, double d) : base(s, k, d) { } }
    public class PropertyBoolean : Property<bool> { internal PropertyBoolean(SettingsStore s, string k, bool d) : base(s, k, d) { } }

    /// <summary>Stand-in only: the settings of a drawing, kept as an Xrecord of name/value pairs.</summary>
    public class SettingsStore
    {
        private readonly Database db;
        internal SettingsStore(Database db) { this.db = db; }
        private Xrecord Record
        {
            get
            {
                var root = ApplicationServices.CivilDocument.Root(db, "AECC_SETTINGS");
                if (root.Contains("Values")) return (Xrecord)root.GetAt("Values").Open(OpenMode.ForRead);
                var x = new Xrecord();
                root.SetAt("Values", x);
                return x;
            }
        }
        internal T Get<T>(string key, T fallback)
        {
            var d = Record.data;
            for (int i = 0; i + 1 < d.Count; i += 2)
                if ((string)d[i].Value == key) return d[i + 1].Value is T t ? t : fallback;
            return fallback;
        }
        internal void Set<T>(string key, T value)
        {
            var r = Record;
            db.TransactionManager.TopTransaction?.Snapshot(r);
            var d = r.data;
            for (int i = 0; i + 1 < d.Count; i += 2)
                if ((string)d[i].Value == key) { d[i + 1] = new TypedValue(1, value); return; }
            d.Add(new TypedValue(1, key));
            d.Add(new TypedValue(1, value));
        }
        internal Database Database => db;
    }

    public abstract class TreeOidWrapper
    {
        internal SettingsStore Store;
        internal string Prefix;
        internal void Bind(SettingsStore store, string prefix) { Store = store; Prefix = prefix; OnBind(); }
        protected virtual void OnBind() { }
        protected PropertyObjectId Id(string k) => new PropertyObjectId(Store, Prefix + k);
        protected PropertyString Text(string k, string d) => new PropertyString(Store, Prefix + k, d);
        protected PropertyDouble Number(string k, double d) => new PropertyDouble(Store, Prefix + k, d);
    }

    public class SettingsRoot
    {
        private readonly SettingsStore store;
        internal SettingsRoot(Database db) { store = new SettingsStore(db); }
        public SettingsDrawing DrawingSettings { get { var s = new SettingsDrawing(); s.Bind(store, "Drawing."); return s; } }
        public T GetSettings<T>() where T : TreeOidWrapper, new()
        {
            var s = new T();
            s.Bind(store, typeof(T).Name + ".");
            return s;
        }
        public SettingsAmbient AmbientSettings => GetSettings<SettingsAmbient>();
    }

    public class SettingsAmbient : TreeOidWrapper { }
    public class SettingsAmbientGeneral : SettingsAmbient { }
}
