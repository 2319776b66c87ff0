// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.DatabaseServices): the drawing database as an
// object store keyed by handle, with transactions, and a JSON file in place of DWG/DXF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum DwgVersion { Current = 33, Newest = 33, AC1015 = 23, AC1018 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33, MC0To0 = 0 }
    public enum FileOpenMode { OpenForReadAndAllShare = 3, OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenTryForReadShare = 4 }
    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, XrefMangleName = 3, MangleName = 4, Merge = 5 }

    [JsonConverter(typeof(HandleConverter))]
    public struct Handle : IComparable<Handle>
    {
        public long Value { get; }
        public Handle(long value) { Value = value; }
        public int CompareTo(Handle other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString("X");
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    /// <summary>Refers to an object by (database, handle).</summary>
    [JsonConverter(typeof(ObjectIdConverter))]
    public struct ObjectId : IComparable<ObjectId>
    {
        private readonly Database database;
        private readonly long handle;
        internal ObjectId(Database db, long h) { database = db; handle = h; }
        /// <summary>An id from its raw value (OldIdPtr), in the working drawing.</summary>
        public ObjectId(IntPtr value) { database = HostApplicationServices.WorkingDatabase; handle = value.ToInt64(); }
        public static ObjectId Null => default;
        public Database Database => database;
        public Handle Handle => new Handle(handle);
        public bool IsNull => database == null || handle == 0;
        public bool IsValid => !IsNull && database.Objects.ContainsKey(handle);
        public bool IsErased => IsValid && database.Objects[handle].IsErased;
        /// <summary>
        /// This only copies IsErased, while AutoCAD's IsEffectivelyErased is also true when an
        /// owner of the object is erased.
        /// </summary>
        public bool IsEffectivelyErased => IsErased;
        public bool IsResident => IsValid;
        public bool IsWellBehaved => IsValid;
        public RXClass ObjectClass => IsValid ? RXClass.GetClass(database.Objects[handle].GetType()) : null;
        public IntPtr OldIdPtr => new IntPtr(handle);
        public long OldId => handle;
        internal DBObject Target => IsValid ? database.Objects[handle] : null;

        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);
        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            var tr = database?.TransactionManager.TopTransaction;
            if (tr != null) return tr.GetObject(this, mode, openErased);
            // With no top transaction, this stub falls back to Open, whereas AutoCAD's
            // ObjectId.GetObject throws when no transaction is active.
            return Open(mode, openErased);
        }
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => GetObject(mode, openErased);
        public DBObject Open(OpenMode mode) => Open(mode, false);
        /// <summary>
        /// The mode is ignored and the stored instance itself comes back, with nothing recording
        /// that it is open, so opening it twice for write does not fail as it does in AutoCAD, and
        /// Close is never needed.
        /// </summary>
        public DBObject Open(OpenMode mode, bool openErased)
        {
            var o = Target ?? throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (o.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            return o;
        }
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => Open(mode, openErased);

        public int CompareTo(ObjectId other) => handle.CompareTo(other.handle);
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public static bool operator <(ObjectId a, ObjectId b) => a.handle < b.handle;
        public static bool operator >(ObjectId a, ObjectId b) => a.handle > b.handle;
        public override bool Equals(object obj) => obj is ObjectId o && (o.IsNull && IsNull || o.handle == handle && o.database == database);
        public override int GetHashCode() => IsNull ? 0 : handle.GetHashCode();
        public override string ToString() => "(" + handle + ")";
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>, IList
    {
        private readonly List<ObjectId> items = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
        public ObjectIdCollection(IEnumerable<ObjectId> ids) { items.AddRange(ids); }
        public int Count => items.Count;
        public ObjectId this[int i] { get => items[i]; set => items[i] = value; }
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public void Insert(int i, ObjectId id) => items.Insert(i, id);
        public bool Contains(ObjectId id) => items.Contains(id);
        public int IndexOf(ObjectId id) => items.IndexOf(id);
        public void Remove(ObjectId id) => items.Remove(id);
        public void RemoveAt(int i) => items.RemoveAt(i);
        public void Clear() => items.Clear();
        public void CopyTo(ObjectId[] array, int index) => items.CopyTo(array, index);
        public void Dispose() { }
        public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        object IList.this[int index] { get => items[index]; set => items[index] = (ObjectId)value; }
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        int IList.Add(object value) => Add((ObjectId)value);
        bool IList.Contains(object value) => value is ObjectId o && Contains(o);
        int IList.IndexOf(object value) => value is ObjectId o ? IndexOf(o) : -1;
        void IList.Insert(int index, object value) => Insert(index, (ObjectId)value);
        void IList.Remove(object value) => Remove((ObjectId)value);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    public class DBObjectCollection : IEnumerable<DBObject>, IDisposable
    {
        private readonly List<DBObject> items = new List<DBObject>();
        public int Count => items.Count;
        public DBObject this[int i] { get => items[i]; set => items[i] = value; }
        public int Add(DBObject o) { items.Add(o); return items.Count - 1; }
        public void Remove(DBObject o) => items.Remove(o);
        public void RemoveAt(int i) => items.RemoveAt(i);
        public bool Contains(DBObject o) => items.Contains(o);
        public void Clear() => items.Clear();
        public void Dispose() { }
        public IEnumerator<DBObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class IdPair
    {
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        public bool IsPrimary { get; }
        /// <summary>
        /// This is fixed at true, whereas in AutoCAD it reports whether the owner of the pair was
        /// translated during cloning.
        /// </summary>
        public bool IsOwnerXlated => true;
        public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary = true) { Key = key; Value = value; IsCloned = isCloned; IsPrimary = isPrimary; }
    }

    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        private readonly Dictionary<ObjectId, IdPair> pairs = new Dictionary<ObjectId, IdPair>();
        public IdPair this[ObjectId key] => pairs[key];
        public bool Contains(ObjectId key) => pairs.ContainsKey(key);
        public void Add(IdPair pair) => pairs[pair.Key] = pair;
        public int Count => pairs.Count;
        public Database DestinationDatabase { get; internal set; }
        public void Dispose() { }
        public IEnumerator<IdPair> GetEnumerator() => pairs.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Base of every object kept in a drawing database.</summary>
    public abstract class DBObject : GraphicsInterface.Drawable
    {
        [NonSerialized] internal Database database;
        internal long handle;
        internal ObjectId ownerId;
        internal bool erased;
        internal List<TypedValue> xdata = new List<TypedValue>();
        internal ObjectId extensionDictionary;
        [NonSerialized] internal bool writeEnabled;
        [NonSerialized] internal bool isNew = true;

        public ObjectId ObjectId => database == null ? ObjectId.Null : new ObjectId(database, handle);
        public override ObjectId Id => ObjectId;
        public Handle Handle => new Handle(handle);
        public Database Database => database;
        public ObjectId OwnerId { get => ownerId; set => ownerId = value; }
        public bool IsErased => erased;
        public bool IsNewObject => isNew;
        public bool IsWriteEnabled => writeEnabled || database == null;
        /// <summary>
        /// IsReadEnabled and IsModified are fixed at true here, while AutoCAD's reflect the
        /// object's current open state and whether it has changed.
        /// </summary>
        public bool IsReadEnabled => true;
        public bool IsModified => true;
        /// <summary>
        /// This is true for any object in a database, whereas in AutoCAD it is true only while the
        /// object is open through a transaction.
        /// </summary>
        public bool IsTransactionResident => database != null;
        public bool IsAProxy => false;
        public bool IsPersistent => database != null;
        public ObjectId ExtensionDictionary => extensionDictionary;
        public virtual bool IsCancelling => false;

        public ResultBuffer XData
        {
            get => xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray());
            set
            {
                // Like the host: each application's group replaces that application's earlier data.
                if (value == null) return;
                foreach (var group in SplitXData(value.AsArray()))
                {
                    var existing = SplitXData(xdata.ToArray()).Where(g => !string.Equals((string)g[0].Value, (string)group[0].Value, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (group.Count > 1) existing.Add(group);
                    xdata = existing.SelectMany(g => g).ToList();
                }
            }
        }

        private static List<List<TypedValue>> SplitXData(TypedValue[] values)
        {
            var groups = new List<List<TypedValue>>();
            foreach (var tv in values)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) groups.Add(new List<TypedValue> { tv });
                else if (groups.Count > 0) groups[groups.Count - 1].Add(tv);
            }
            return groups;
        }

        public ResultBuffer GetXDataForApplication(string application)
        {
            var group = SplitXData(xdata.ToArray()).FirstOrDefault(g => string.Equals((string)g[0].Value, application, StringComparison.OrdinalIgnoreCase));
            return group == null ? null : new ResultBuffer(group.ToArray());
        }

        public void CreateExtensionDictionary()
        {
            if (!extensionDictionary.IsNull) return;
            if (database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            var dict = new DBDictionary();
            database.AddObject(dict, ObjectId);
            extensionDictionary = dict.ObjectId;
            database.TransactionManager.TopTransaction?.Track(dict);
        }

        public void ReleaseExtensionDictionary() => extensionDictionary = ObjectId.Null;

        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            database.TransactionManager.TopTransaction?.Snapshot(this);
            erased = erasing;
        }

        public void UpgradeOpen()
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            writeEnabled = true;
        }
        public void DowngradeOpen() => writeEnabled = false;
        public void UpgradeFromNotify() => UpgradeOpen();
        public void DowngradeToNotify(bool wasWritable) { }
        public void Close() { }
        public void Cancel() { }
        /// <summary>
        /// AssertWriteEnabled and AssertReadEnabled do nothing here, while AutoCAD's throw when the
        /// object is not open in that mode; Cancel also does nothing here, so changes are not
        /// undone as AutoCAD's Cancel does.
        /// </summary>
        public void AssertWriteEnabled() { }
        public void AssertReadEnabled() { }
        public void RecordGraphicsModified(bool setModified) { }

        /// <summary>Swaps the handles of two objects, as the host's SwapIdWith does.</summary>
        public void SwapIdWith(ObjectId otherId, bool swapXdata, bool swapExtDict)
        {
            var other = otherId.Target ?? throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (other.database != database) throw new Runtime.Exception(ErrorStatus.WrongObjectType);
            database.SwapHandles(this, other);
            if (!swapXdata) { var x = xdata; xdata = other.xdata; other.xdata = x; }
            if (!swapExtDict) { var d = extensionDictionary; extensionDictionary = other.extensionDictionary; other.extensionDictionary = d; }
        }

        /// <summary>A deep copy that belongs to no database.</summary>
        public virtual object Clone()
        {
            var copy = (DBObject)DrawingJson.DeepCopy(this);
            copy.database = null;
            copy.handle = 0;
            copy.ownerId = ObjectId.Null;
            copy.extensionDictionary = ObjectId.Null;
            copy.isNew = true;
            copy.OnCloned(this);
            return copy;
        }

        /// <summary>Called on a copy made by Clone, before it joins a database.</summary>
        protected internal virtual void OnCloned(DBObject original) { }

        /// <summary>Called after the object was read from a file or copied.</summary>
        protected internal virtual void OnLoaded() { }

        /// <summary>Called when the object is added to a database.</summary>
        protected internal virtual void OnAddedToDatabase(Database db) { }

        /// <summary>Called when a child (entity, record or entry) of this object is removed from the store.</summary>
        protected internal virtual void OnChildRemoved(ObjectId child) { }

        public override string ToString() => GetType().Name + " " + Handle;
    }

    /// <summary>An object store keyed by handle, with the tables and dictionaries of a drawing.</summary>
    public class Database : IDisposable
    {
        internal Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal long nextHandle = 1;
        internal Dictionary<string, object> header = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal ObjectId blockTableId, layerTableId, textStyleTableId, linetypeTableId, dimStyleTableId, regAppTableId, viewTableId,
            ucsTableId, viewportTableId, namedObjectsDictionaryId, layoutDictionaryId, groupDictionaryId, mleaderStyleDictionaryId,
            tableStyleDictionaryId, plotSettingsDictionaryId, materialDictionaryId, plotStyleNameDictionaryId, colorDictionaryId,
            visualStyleDictionaryId, scaleListDictionaryId;
        internal ObjectId clayer, textstyle, dimstyle, tablestyle, mleaderstyle, celtype, currentSpaceId;
        [NonSerialized] private TransactionManager transactionManager;
        [NonSerialized] private ObjectContextManager objectContextManager;
        [NonSerialized] internal string filename = "";
        [NonSerialized] internal string originalFileName = "";
        [NonSerialized] internal bool disposed;

        internal Dictionary<long, DBObject> Objects => objects;

        public Database() : this(true, false) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing) DrawingDefaults.Build(this);
        }

        public TransactionManager TransactionManager => transactionManager ??= new TransactionManager(this);
        public ObjectContextManager ObjectContextManager => objectContextManager ??= new ObjectContextManager(this);

        public ObjectId BlockTableId => blockTableId;
        public ObjectId LayerTableId => layerTableId;
        public ObjectId TextStyleTableId => textStyleTableId;
        public ObjectId LinetypeTableId => linetypeTableId;
        public ObjectId DimStyleTableId => dimStyleTableId;
        public ObjectId RegAppTableId => regAppTableId;
        public ObjectId ViewTableId => viewTableId;
        public ObjectId UcsTableId => ucsTableId;
        public ObjectId ViewportTableId => viewportTableId;
        public ObjectId NamedObjectsDictionaryId => namedObjectsDictionaryId;
        public ObjectId LayoutDictionaryId => layoutDictionaryId;
        public ObjectId GroupDictionaryId => groupDictionaryId;
        public ObjectId MLeaderStyleDictionaryId => mleaderStyleDictionaryId;
        public ObjectId TableStyleDictionaryId => tableStyleDictionaryId;
        public ObjectId PlotSettingsDictionaryId => plotSettingsDictionaryId;
        public ObjectId MaterialDictionaryId => materialDictionaryId;
        public ObjectId PlotStyleNameDictionaryId => plotStyleNameDictionaryId;
        public ObjectId ColorDictionaryId => colorDictionaryId;
        public ObjectId VisualStyleDictionaryId => visualStyleDictionaryId;
        public ObjectId ScaleListDictionaryId => scaleListDictionaryId;

        public ObjectId Clayer { get => clayer; set => clayer = value; }
        public ObjectId Textstyle { get => textstyle; set => textstyle = value; }
        public ObjectId Dimstyle { get => dimstyle; set => dimstyle = value; }
        public ObjectId Tablestyle { get => tablestyle; set => tablestyle = value; }
        public ObjectId MLeaderstyle { get => mleaderstyle; set => mleaderstyle = value; }
        public ObjectId Celtype { get => celtype; set => celtype = value; }
        public ObjectId CurrentSpaceId { get => currentSpaceId; set => currentSpaceId = value; }
        /// <summary>
        /// This is always null here, whereas AutoCAD returns the paper space viewport.
        /// </summary>
        public ObjectId PaperSpaceVportId => ObjectId.Null;

        private T Get<T>(string name, T fallback) => header.TryGetValue(name, out object v) && v != null ? (T)Convert.ChangeType(v, typeof(T)) : fallback;
        private void Set(string name, object value) => header[name] = value;

        public UnitsValue Insunits { get => (UnitsValue)Get("INSUNITS", (int)UnitsValue.Meters); set => Set("INSUNITS", (int)value); }
        public MeasurementValue Measurement { get => (MeasurementValue)Get("MEASUREMENT", 1); set => Set("MEASUREMENT", (int)value); }
        public int Lunits { get => Get("LUNITS", 2); set => Set("LUNITS", value); }
        public int Luprec { get => Get("LUPREC", 4); set => Set("LUPREC", value); }
        public int Aunits { get => Get("AUNITS", 0); set => Set("AUNITS", value); }
        public int Auprec { get => Get("AUPREC", 0); set => Set("AUPREC", value); }
        public double Ltscale { get => Get("LTSCALE", 1.0); set => Set("LTSCALE", value); }
        public double Psltscale { get => Get("PSLTSCALE", 1.0); set => Set("PSLTSCALE", value); }
        public double Textsize { get => Get("TEXTSIZE", 2.5); set => Set("TEXTSIZE", value); }
        public bool TileMode { get => Get("TILEMODE", true); set => Set("TILEMODE", value); }
        public int Pdmode { get => Get("PDMODE", 0); set => Set("PDMODE", value); }
        public double Pdsize { get => Get("PDSIZE", 0.0); set => Set("PDSIZE", value); }
        public bool Visretain { get => Get("VISRETAIN", true); set => Set("VISRETAIN", value); }
        public Point3d Extmin => GetExtents().MinPoint;
        public Point3d Extmax => GetExtents().MaxPoint;
        public AnnotationScale Cannoscale
        {
            get
            {
                var coll = ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES");
                string name = Get("CANNOSCALE", "1:1");
                return (AnnotationScale)(coll?.GetContext(name) ?? coll?.CurrentContext);
            }
            set => Set("CANNOSCALE", value?.Name);
        }

        public string Filename => filename;
        public string OriginalFileName => originalFileName;
        /// <summary>
        /// OriginalFileVersion is fixed at Current, and IsPartiallyOpened and Readonly at false,
        /// whatever file was read, while AutoCAD reports these from the opened file.
        /// </summary>
        public DwgVersion OriginalFileVersion => DwgVersion.Current;
        public bool IsPartiallyOpened => false;
        public bool Readonly => false;
        public Handle Handseed => new Handle(nextHandle);
        public bool UndoRecording { get; set; } = true;

        internal Extents3d GetExtents()
        {
            var ext = new Extents3d();
            bool any = false;
            foreach (var e in objects.Values.OfType<Entity>().Where(e => !e.IsErased))
            {
                try { ext.AddExtents(e.GeometricExtents); any = true; } catch (System.Exception) { }
            }
            return any ? ext : new Extents3d(Point3d.Origin, Point3d.Origin);
        }

        /// <summary>Puts an object in the store under a new handle, owned by ownerId.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId ownerId)
        {
            if (obj.database != null && obj.database != this) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            if (obj.database == this) return obj.ObjectId;
            obj.database = this;
            obj.handle = nextHandle++;
            obj.ownerId = ownerId;
            obj.writeEnabled = true;
            objects[obj.handle] = obj;
            obj.OnAddedToDatabase(this);
            return obj.ObjectId;
        }

        /// <summary>Takes an object (and what it owns) out of the store, as an aborted transaction does.</summary>
        internal void RemoveObject(DBObject obj)
        {
            if (obj.database != this) return;
            objects.Remove(obj.handle);
            if (!obj.ownerId.IsNull && obj.ownerId.Target is DBObject owner) owner.OnChildRemoved(obj.ObjectId);
            foreach (var child in objects.Values.Where(o => o.ownerId == obj.ObjectId).ToList()) RemoveObject(child);
            obj.database = null;
        }

        internal void SwapHandles(DBObject a, DBObject b)
        {
            long ha = a.handle, hb = b.handle;
            a.handle = hb; b.handle = ha;
            objects[hb] = a; objects[ha] = b;
            var owner = a.ownerId; a.ownerId = b.ownerId; b.ownerId = owner;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, so a missing handle always throws,
            // whereas AutoCAD can hand back a new id for the handle when createIfNotFound is true.
            if (objects.ContainsKey(objHandle.Value)) return new ObjectId(this, objHandle.Value);
            throw new Runtime.Exception(ErrorStatus.InvalidKey, "No object with handle " + objHandle);
        }

        // ---- files ----

        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password) => ReadDwgFile(fileName);
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => ReadDwgFile(fileName);
        private void ReadDwgFile(string fileName)
        {
            if (!File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            DrawingJson.Load(this, fileName);
            filename = fileName;
            originalFileName = fileName;
        }
        public void CloseInput(bool closeFile) { }

        public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security)
        {
            DrawingJson.Save(this, fileName);
            filename = fileName;
        }
        public void Save() => SaveAs(filename, DwgVersion.Current);
        public void DxfOut(string fileName, int precision, DwgVersion version) => DrawingJson.Save(this, fileName);
        public void DxfOut(string fileName, int precision, bool saveThumbnailImage) => DrawingJson.Save(this, fileName);
        public void DxfIn(string fileName, string logFilename) => DrawingJson.Load(this, fileName);

        /// <summary>A new database holding copies of the objects (and their owners' tables entries they use).</summary>
        public Database Wblock()
        {
            var copy = DrawingJson.CopyDatabase(this);
            copy.filename = "";
            return copy;
        }

        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var target = new Database(true, true);
            Wblock(target, outObjIds, basePoint, DuplicateRecordCloning.Ignore);
            return target;
        }

        public void Wblock(Database outputDatabase, ObjectIdCollection outObjIds, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            // The base point is the new drawing's insertion base; the copies keep their coordinates.
            outputDatabase.CloneInto(this, outObjIds, SymbolUtilityServices.GetBlockModelSpaceId(outputDatabase), new IdMapping(), cloning);
        }

        public Database Wblock(ObjectId blockId)
        {
            var target = new Database(true, true);
            var btr = (BlockTableRecord)blockId.Target;
            var ids = new ObjectIdCollection(btr.Cast<ObjectId>().ToArray());
            var mapping = new IdMapping();
            target.CloneInto(this, ids, SymbolUtilityServices.GetBlockModelSpaceId(target), mapping, DuplicateRecordCloning.Ignore);
            return target;
        }

        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            id.Database.CloneInto(this, identifiers, id, mapping, cloning);
        }

        /// <summary>Copies objects of source into this database under owner (a block table record, a table or a dictionary),
        /// a block record with its entities; the copies' references are then mapped (see MapReferences).</summary>
        internal void CloneInto(Database source, ObjectIdCollection identifiers, ObjectId owner, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            mapping.DestinationDatabase = this;
            var ownerObj = owner.Target;
            var copies = new List<DBObject>();
            foreach (ObjectId sid in identifiers)
            {
                var src = sid.Target;
                if (src == null || mapping.Contains(sid)) continue;
                if (src is SymbolTableRecord rec && ownerObj is SymbolTable table)
                {
                    if (table.Has(rec.Name))
                    {
                        var existing = table[rec.Name];
                        if (cloning == DuplicateRecordCloning.Replace)
                        {
                            var fresh = (SymbolTableRecord)src.Clone();
                            DrawingJson.CopyFields(fresh, existing.Target, keepIdentity: true);
                            mapping.Add(new IdPair(sid, existing, true));
                            MapReferences(existing.Target, source, mapping, cloning);
                        }
                        else mapping.Add(new IdPair(sid, existing, false));
                        continue;
                    }
                    var c = (SymbolTableRecord)src.Clone();
                    (c as BlockTableRecord)?.entities.Clear();
                    var nid = table.Add(c);
                    mapping.Add(new IdPair(sid, nid, true));
                    copies.Add(c);
                    if (src is BlockTableRecord block) CloneInto(source, new ObjectIdCollection(block), nid, mapping, cloning);
                    continue;
                }
                if (ownerObj is DBDictionary dict)
                {
                    string key = source.Objects.Values.OfType<DBDictionary>().Select(d => d.NameOf(sid)).FirstOrDefault(k => k != null) ?? ("*" + sid.Handle);
                    if (dict.Contains(key) && cloning != DuplicateRecordCloning.Replace) { mapping.Add(new IdPair(sid, dict.GetAt(key), false)); continue; }
                    var c = (DBObject)src.Clone();
                    var nid = dict.SetAt(key, c);
                    mapping.Add(new IdPair(sid, nid, true));
                    copies.Add(c);
                    continue;
                }
                if (ownerObj is BlockTableRecord btr && src is Entity ent)
                {
                    var c = (Entity)ent.Clone();
                    MapReferences(c, source, mapping, cloning, false);
                    if (c is BlockReference copied) foreach (var a in copied.pendingAttributes) MapReferences(a, source, mapping, cloning, false);
                    var nid = btr.AppendEntity(c);
                    mapping.Add(new IdPair(sid, nid, true));
                    copies.Add(c);
                    if (c is BlockReference reference) copies.AddRange(reference.AttributeCollection.Select(a => a.Target));
                    continue;
                }
                var plain = (DBObject)src.Clone();
                var pid = AddObject(plain, owner);
                mapping.Add(new IdPair(sid, pid, true));
                copies.Add(plain);
            }
            foreach (var c in copies)
            {
                MapReferences(c, source, mapping, cloning);
                TransactionManager.TopTransaction?.Track(c);
            }
        }

        /// <summary>Points a copy's references to objects of source at their copies here, as the host's id mapping does: a
        /// table record or dictionary entry (a block record, layer, style) not copied yet is copied, or mapped to the one of
        /// the same name here, as cloning says; a reference to an entity not copied is made null once all are copied (last).</summary>
        private void MapReferences(DBObject copy, Database source, IdMapping mapping, DuplicateRecordCloning cloning, bool last = true) => DrawingJson.MapReferences(copy, id =>
        {
            if (id.Database != source || id.IsNull) return id;
            if (!mapping.Contains(id) && id.Target != null && !(id.Target is Entity))
            {
                var owner = CounterpartOf(id.Target.ownerId, source);
                if (!owner.IsNull) CloneInto(source, new ObjectIdCollection(new[] { id }), owner, mapping, cloning);
            }
            return mapping.Contains(id) ? mapping[id].Value : last ? ObjectId.Null : id;
        });

        /// <summary>The table or dictionary here that stands where owner stands in source (a dictionary is made when missing).</summary>
        private ObjectId CounterpartOf(ObjectId owner, Database source)
        {
            var o = owner.Target;
            if (o is SymbolTable) return objects.Values.OfType<SymbolTable>().First(t => t.GetType() == o.GetType()).ObjectId;
            if (owner == source.namedObjectsDictionaryId) return namedObjectsDictionaryId;
            if (!(o?.ownerId.Target is DBDictionary up) || !(CounterpartOf(o.ownerId, source).Target is DBDictionary here)) return ObjectId.Null;
            string key = up.NameOf(owner);
            return here.Contains(key) ? here.GetAt(key) : here.SetAt(key, new DBDictionary());
        }

        /// <summary>Drops from ids those objects something else in the drawing refers to, as the host's Purge does.</summary>
        public void Purge(ObjectIdCollection ids)
        {
            var used = DrawingJson.ReferencedHandles(this);
            foreach (ObjectId id in ids.Cast<ObjectId>().ToList())
            {
                var o = id.Target;
                bool inUse = used.Contains(id.OldId) || IsCurrentScale(o) || o is LayerTableRecord l && (l.Name == "0" || l.Name.Equals("Defpoints", StringComparison.OrdinalIgnoreCase) || id == clayer)
                    || o is TextStyleTableRecord && id == textstyle || o is DimStyleTableRecord && id == dimstyle
                    || o is LinetypeTableRecord lt && (lt.Name.Equals("Continuous", StringComparison.OrdinalIgnoreCase) || lt.Name.StartsWith("By", StringComparison.OrdinalIgnoreCase))
                    || o is BlockTableRecord b && (b.IsLayout || b.Name.StartsWith("*Model", StringComparison.OrdinalIgnoreCase) || b.Name.StartsWith("*Paper", StringComparison.OrdinalIgnoreCase));
                if (inUse) ids.Remove(id);
            }
        }

        /// <summary>The current annotation scale (CANNOSCALE) is always in use.</summary>
        private bool IsCurrentScale(DBObject o) =>
            o is Xrecord x && o.ownerId == scaleListDictionaryId && x.data.Count > 0 && Equals(x.data[0].Value, Cannoscale?.Name);

        /// <summary>
        /// Audit does nothing here, whereas AutoCAD's checks the drawing and, when fixErrors is
        /// set, repairs what it finds.
        /// </summary>
        public void Audit(bool fixErrors, bool echo) { }

        public void ResolveXrefs(bool useThreadEngine, bool doNewOnly)
        {
            foreach (var btr in objects.Values.OfType<BlockTableRecord>().Where(b => (b.IsFromExternalReference || b.IsFromOverlayReference) && !b.IsUnloaded))
                btr.xrefStatus = File.Exists(XrefSupport.FullPath(btr)) ? XrefStatus.Resolved : XrefStatus.FileNotFound;
        }

        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts) => new XrefGraph(this);

        public void BindXrefs(ObjectIdCollection xrefIds, bool insertBind)
        {
            foreach (ObjectId id in xrefIds) XrefSupport.Bind(this, id, insertBind);
        }

        public void DetachXref(ObjectId xrefId) => XrefSupport.Detach(this, xrefId);
        /// <summary>
        /// The ids are ignored and no file is read again; only the resolved or not-found status of
        /// each loaded xref is checked again, whereas AutoCAD reloads the named xrefs from their
        /// files.
        /// </summary>
        public void ReloadXrefs(ObjectIdCollection ids) => ResolveXrefs(false, false);
        public ObjectId AttachXref(string fileName, string blockName) => XrefSupport.Attach(this, fileName, blockName, false);
        public ObjectId OverlayXref(string fileName, string blockName) => XrefSupport.Attach(this, fileName, blockName, true);

        /// <summary>
        /// UpdateExt does nothing here because Extmin and Extmax are worked out from the entities
        /// on each read, unlike AutoCAD, which recalculates and stores them only when asked;
        /// EvaluateFields also leaves fields unevaluated.
        /// </summary>
        public void UpdateExt(bool bBestFit) { }
        public void EvaluateFields() { }
        public void CloseInput() { }

        /// <summary>
        /// Only a flag is set, and the objects stay in memory and still reachable.
        /// </summary>
        public void Dispose() { disposed = true; }
    }

    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Miles = 3, Millimeters = 4, Centimeters = 5, Meters = 6, Kilometers = 7, Microinches = 8, Mils = 9, Yards = 10, USSurveyFeet = 21 }
    public enum MeasurementValue { English = 0, Metric = 1 }

    public static class HostApplicationServices
    {
        [ThreadStatic] private static Database workingDatabase;
        public static Database WorkingDatabase
        {
            get => workingDatabase ?? ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
            set => workingDatabase = value;
        }
        public static HostApplicationServicesCurrent Current { get; } = new HostApplicationServicesCurrent();
    }

    public class HostApplicationServicesCurrent
    {
        /// <summary>
        /// Only the name as given is checked and the database and hint are ignored, whereas AutoCAD
        /// also searches its support paths for the file.
        /// </summary>
        public string FindFile(string fileName, Database database, FindFileHint hint) =>
            File.Exists(fileName) ? fileName : throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
        public string UserRegistryProductRootKey => "Software\\Autodesk\\AutoCAD";
        public string MachineRegistryProductRootKey => "Software\\Autodesk\\AutoCAD";
    }

    public enum FindFileHint { Default = 0, FontFile, CompiledShapeFile, TrueTypeFontFile, EmbeddedImageFile, XRefDrawing, PatternFile, ArxApplication, FontMapFile, UnderlayFile, DataLinkFile, PhotometricWebFile, MaterialMapFile, CloudOrProjectFile }

    public static class SymbolUtilityServices
    {
        public const string BlockModelSpaceName = "*Model_Space";
        public const string BlockPaperSpaceName = "*Paper_Space";
        public static ObjectId GetBlockModelSpaceId(Database db) => ((BlockTable)db.BlockTableId.Target)[BlockTableRecord.ModelSpace];
        public static ObjectId GetBlockPaperSpaceId(Database db) => ((BlockTable)db.BlockTableId.Target)[BlockTableRecord.PaperSpace];
        public static ObjectId GetLayerZeroId(Database db) => ((LayerTable)db.LayerTableId.Target)["0"];
        public static ObjectId GetLayerDefpointsId(Database db) => ((LayerTable)db.LayerTableId.Target).Has("Defpoints") ? ((LayerTable)db.LayerTableId.Target)["Defpoints"] : ObjectId.Null;
        public static ObjectId GetLinetypeContinuousId(Database db) => ((LinetypeTable)db.LinetypeTableId.Target)["Continuous"];
        public static ObjectId GetLinetypeByLayerId(Database db) => ((LinetypeTable)db.LinetypeTableId.Target)["ByLayer"];
        public static ObjectId GetLinetypeByBlockId(Database db) => ((LinetypeTable)db.LinetypeTableId.Target)["ByBlock"];
        public static ObjectId GetTextStyleStandardId(Database db) => ((TextStyleTable)db.TextStyleTableId.Target)["Standard"];
        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockModelSpaceName, StringComparison.OrdinalIgnoreCase);
        public static bool IsBlockPaperSpaceName(string name) => name != null && name.StartsWith(BlockPaperSpaceName, StringComparison.OrdinalIgnoreCase);
        public static bool IsLayerZeroName(string name) => name == "0";
        public static bool IsLayerDefpointsName(string name) => string.Equals(name, "Defpoints", StringComparison.OrdinalIgnoreCase);
        public static bool IsLinetypeContinuousName(string name) => string.Equals(name, "Continuous", StringComparison.OrdinalIgnoreCase);
        public static bool IsLinetypeByLayerName(string name) => string.Equals(name, "ByLayer", StringComparison.OrdinalIgnoreCase);
        public static bool IsLinetypeByBlockName(string name) => string.Equals(name, "ByBlock", StringComparison.OrdinalIgnoreCase);
        public static bool IsTextStyleStandardName(string name) => string.Equals(name, "Standard", StringComparison.OrdinalIgnoreCase);

        private static readonly char[] invalidChars = "<>/\\\":;?*|,=`".ToCharArray();
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(allowVerticalBar ? invalidChars.Where(c => c != '|').ToArray() : invalidChars) >= 0)
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Invalid symbol name: " + name);
        }
        public static string RepairSymbolName(string name, bool allowVerticalBar)
        {
            var chars = (name ?? "").Select(c => Array.IndexOf(invalidChars, c) >= 0 && !(allowVerticalBar && c == '|') ? '_' : c).ToArray();
            return new string(chars);
        }
    }

    // ---- transactions ----

    public class TransactionManager
    {
        private readonly Database database;
        internal readonly List<Transaction> stack = new List<Transaction>();
        internal TransactionManager(Database db) { database = db; }
        public Database Database => database;
        public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];
        public int NumberOfActiveTransactions => stack.Count;
        public Transaction StartTransaction() { var t = new Transaction(this); stack.Add(t); return t; }
        public OpenCloseTransaction StartOpenCloseTransaction() { var t = new OpenCloseTransaction(this); stack.Add(t); return t; }
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) =>
            TopTransaction != null ? TopTransaction.GetObject(id, mode, openErased) : id.Open(mode, openErased);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction?.AddNewlyCreatedDBObject(obj, add);
        public void QueueForGraphicsFlush() { }
        public void FlushGraphics() { }
        public void EnableGraphicsFlush(bool doIt) { }
        internal void Ended(Transaction t) => stack.Remove(t);
    }

    /// <summary>Hands out objects and records changes; an abort drops the objects it added and restores those it changed.</summary>
    public class Transaction : RXObject
    {
        private readonly TransactionManager manager;
        private readonly List<DBObject> added = new List<DBObject>();
        private readonly Dictionary<DBObject, string> snapshots = new Dictionary<DBObject, string>();
        private bool ended;

        internal Transaction(TransactionManager tm) { manager = tm; }
        public TransactionManager TransactionManager => manager;

        public virtual DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => GetObject(id, mode, openErased);
        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            var obj = id.Target ?? throw new Runtime.Exception(ErrorStatus.InvalidInput, "Object " + id + " is not in the drawing");
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) { Snapshot(obj); obj.writeEnabled = true; }
            else obj.writeEnabled = false;
            return obj;
        }

        public ObjectId[] GetAllObjects() => added.Select(o => o.ObjectId).ToArray();

        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) Track(obj);
            else added.Remove(obj);
        }

        internal void Track(DBObject obj)
        {
            if (!added.Contains(obj)) added.Add(obj);
        }

        internal void Snapshot(DBObject obj)
        {
            if (ended || obj.database == null || snapshots.ContainsKey(obj) || added.Contains(obj)) return;
            snapshots[obj] = DrawingJson.Serialize(obj);
        }

        public virtual void Commit()
        {
            if (ended) throw new Runtime.Exception(ErrorStatus.NotApplicable, "The transaction has ended");
            ended = true;
            var outer = manager.stack.Count > 1 ? manager.stack[manager.stack.Count - 2] : null;
            if (outer != null)
            {
                foreach (var o in added) outer.Track(o);
                foreach (var s in snapshots) if (!outer.snapshots.ContainsKey(s.Key)) outer.snapshots[s.Key] = s.Value;
            }
            foreach (var o in added) o.isNew = false;
            manager.Ended(this);
        }

        public virtual void Abort()
        {
            if (ended) return;
            ended = true;
            foreach (var o in added.AsEnumerable().Reverse()) o.database?.RemoveObject(o);
            foreach (var s in snapshots) DrawingJson.Restore(s.Key, s.Value);
            manager.Ended(this);
        }

        public override void Dispose()
        {
            if (!ended) Abort();
            base.Dispose();
        }
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager tm) : base(tm) { }
    }

    // ---- XData and Xrecords ----

    public enum DxfCode
    {
        Invalid = -9999, XDictionary = -6, PReactors = -5, Operator = -4, XDataStart = -3, FirstEntityId = -2, HeaderId = -2, End = -1,
        Start = 0, Text = 1, XRefPath = 1, ShapeName = 2, BlockName = 2, AttributeTag = 2, SymbolTableName = 2, MlineStyleName = 2,
        SymbolTableRecordName = 2, AttributePrompt = 3, DimStyleName = 3, LinetypeProse = 3, TextFontFile = 3, Description = 3,
        DimPostString = 3, TextBigFontFile = 4, DimensionAlternativePrefixSuffix = 4, CLShapeName = 4, SymbolTableRecordComments = 4,
        Handle = 5, DimensionBlock = 5, LinetypeName = 6, DimBlk1 = 6, DimBlk2 = 7, TextStyleName = 7, LayerName = 8, CLShapeText = 9,
        XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30, Elevation = 38, Thickness = 39, Real = 40, TxtSize = 40, ViewportHeight = 40,
        Angle = 50, ViewportSnapAngle = 50, Visibility = 60, LayerLinetype = 61, Color = 62, HasSubentities = 66, ViewportVisibility = 67,
        ViewportActive = 68, ViewportNumber = 69, Int16 = 70, Int32 = 90, Subclass = 100, ControlString = 102, UcsOrg = 110,
        Int64 = 160, Real2 = 140, LineWeight = 370, PlotStyleNameType = 380, PlotStyleNameId = 390, ExtendedInt16 = 400,
        LayoutName = 410, ColorRgb = 420, ColorName = 430, Alpha = 440, GradientObjType = 450, Comment = 999,
        ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002, ExtendedDataLayerName = 1003,
        ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005, ExtendedDataXCoordinate = 1010, ExtendedDataWorldXCoordinate = 1011,
        ExtendedDataWorldXDisp = 1012, ExtendedDataWorldXDir = 1013, ExtendedDataReal = 1040, ExtendedDataDist = 1041,
        ExtendedDataScale = 1042, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071, Bool = 290, SoftPointerId = 330,
        HardPointerId = 340, SoftOwnershipId = 350, HardOwnershipId = 360, ArbitraryHandle = 320, BinaryChunk = 310
    }

    [JsonConverter(typeof(TypedValueConverter))]
    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public TypedValue(int typeCode) { TypeCode = (short)typeCode; Value = null; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
        public override bool Equals(object obj) => obj is TypedValue t && t.TypeCode == TypeCode && Equals(t.Value, Value);
        public override int GetHashCode() => TypeCode ^ (Value?.GetHashCode() ?? 0);
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public void Add(object value) => values.Add((TypedValue)value);
        public TypedValue[] AsArray() => values.ToArray();
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
        public override string ToString() => string.Join("", values);
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> values;
        private int index = -1;
        internal ResultBufferEnumerator(List<TypedValue> values) { this.values = values; }
        public TypedValue Current => values[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < values.Count;
        public void Reset() => index = -1;
    }

    public class Xrecord : DBObject
    {
        internal List<TypedValue> data = new List<TypedValue>();
        public ResultBuffer Data { get => new ResultBuffer(data.ToArray()); set => data = value == null ? new List<TypedValue>() : value.AsArray().Select(AsStored).ToList(); }
        /// <summary>A handle (group 1005) is kept as a Handle, whether it was given as hex text or as nothing (the null handle).</summary>
        private static TypedValue AsStored(TypedValue v) =>
            v.TypeCode == (int)DxfCode.ExtendedDataHandle && !(v.Value is Handle) ? new TypedValue(v.TypeCode, new Handle(v.Value == null ? 0 : Convert.ToInt64(v.Value.ToString(), 16))) : v;
        public bool XlateReferences { get; set; } = true;
        public DuplicateRecordCloning MergeStyle { get; set; } = DuplicateRecordCloning.Ignore;
    }
}
