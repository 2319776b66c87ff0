// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.DatabaseServices): symbol tables, dictionaries,
// layouts, annotation scales and the default content of a new drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        [Ownership] internal List<long> records = new List<long>();

        protected internal abstract Type RecordType { get; }

        private IEnumerable<SymbolTableRecord> Records =>
            records.Select(h => database != null && database.Objects.TryGetValue(h, out var o) ? o as SymbolTableRecord : null).Where(r => r != null);

        public bool Has(string key) => !string.IsNullOrEmpty(key) && Records.Any(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        public bool Has(ObjectId id) => records.Contains(id.OldId) && id.Database == database && !id.IsErased;

        public ObjectId this[string key]
        {
            get
            {
                var r = Records.FirstOrDefault(x => !x.IsErased && string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase))
                    ?? Records.FirstOrDefault(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase));
                if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
                return r.ObjectId;
            }
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            if (!RecordType.IsInstanceOfType(value)) throw new Runtime.Exception(ErrorStatus.WrongObjectType);
            if (string.IsNullOrEmpty(value.Name) && !(value is BlockTableRecord)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "A record needs a name");
            if (!string.IsNullOrEmpty(value.Name) && Has(value.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value.Name);
            if (database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            var id = database.AddObject(value, ObjectId);
            records.Add(id.OldId);
            database.TransactionManager.TopTransaction?.Snapshot(this);
            return id;
        }

        protected internal override void OnChildRemoved(ObjectId child) => records.Remove(child.OldId);

        public IEnumerator<ObjectId> GetEnumerator() => Records.Select(r => r.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        internal string name = "";
        public virtual string Name
        {
            get => name;
            set
            {
                if (value != name && database != null && ownerId.Target is SymbolTable t && t.Has(value) && !string.Equals(value, name, StringComparison.OrdinalIgnoreCase))
                    throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value);
                name = value;
            }
        }
        public bool IsDependent => name.Contains("|");
        /// <summary>
        /// Always true in this stub, whereas the host reports false for a dependent record whose
        /// external reference did not resolve.
        /// </summary>
        public bool IsResolved => true;
        /// <summary>
        /// Always null in this stub, whereas the host gives the external reference block that a
        /// dependent record comes from.
        /// </summary>
        public ObjectId XrefBlockId => ObjectId.Null;
    }

    public class BlockTable : SymbolTable { protected internal override Type RecordType => typeof(BlockTableRecord); }
    public class LayerTable : SymbolTable
    {
        protected internal override Type RecordType => typeof(LayerTableRecord);
        /// <summary>
        /// Empty in this stub, whereas the host computes the used flags that layer records then
        /// report. IsUsed below instead scans every entity live on each read.
        /// </summary>
        public void GenerateUsageData() { }
    }
    public class TextStyleTable : SymbolTable { protected internal override Type RecordType => typeof(TextStyleTableRecord); }
    public class LinetypeTable : SymbolTable { protected internal override Type RecordType => typeof(LinetypeTableRecord); }
    public class DimStyleTable : SymbolTable { protected internal override Type RecordType => typeof(DimStyleTableRecord); }
    public class RegAppTable : SymbolTable { protected internal override Type RecordType => typeof(RegAppTableRecord); }
    public class ViewTable : SymbolTable { protected internal override Type RecordType => typeof(ViewTableRecord); }
    public class UcsTable : SymbolTable { protected internal override Type RecordType => typeof(UcsTableRecord); }
    public class ViewportTable : SymbolTable { protected internal override Type RecordType => typeof(ViewportTableRecord); }

    public enum XrefStatus { NotAnXref = 0, Resolved = 1, Unloaded = 2, Unreferenced = 3, FileNotFound = 4, Unresolved = 5 }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        [Ownership] internal List<long> entities = new List<long>();
        internal string pathName = "";
        internal bool isOverlay;
        internal XrefStatus xrefStatus = XrefStatus.NotAnXref;
        internal ObjectId layoutId;
        internal List<long> blockReferences = new List<long>();

        public Point3d Origin { get; set; }
        public string Comments { get; set; } = "";
        public bool Explodable { get; set; } = true;
        public UnitsValue Units { get; set; }
        public bool IsLayout => !layoutId.IsNull || SymbolUtilityServices.IsBlockModelSpaceName(name) || SymbolUtilityServices.IsBlockPaperSpaceName(name);
        public ObjectId LayoutId { get => layoutId; set => layoutId = value; }
        public bool IsAnonymous => name.StartsWith("*");
        public bool IsFromExternalReference => xrefStatus != XrefStatus.NotAnXref && !isOverlay;
        public bool IsFromOverlayReference => xrefStatus != XrefStatus.NotAnXref && isOverlay;
        public bool IsUnloaded => xrefStatus == XrefStatus.Unloaded;
        public bool IsResolvedXref => xrefStatus == XrefStatus.Resolved;
        public XrefStatus XrefStatus => xrefStatus;
        public bool HasAttributeDefinitions => this.Select(id => id.Target).OfType<AttributeDefinition>().Any();
        /// <summary>
        /// Always false in this stub, whereas the host reports true for blocks that carry dynamic
        /// block data.
        /// </summary>
        public bool IsDynamicBlock => false;
        public string PathName { get => pathName; set => pathName = value; }
        /// <summary>
        /// The argument is ignored here. In the host, it controls how unresolved external
        /// references are counted while the external drawing loads.
        /// </summary>
        public Database GetXrefDatabase(bool incrementUnresolved) => XrefSupport.Load(this);

        public ObjectId AppendEntity(Entity entity)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            var id = database.AddObject(entity, ObjectId);
            entities.Add(id.OldId);
            entity.ResolvePending();
            return id;
        }

        protected internal override void OnChildRemoved(ObjectId child) => entities.Remove(child.OldId);

        /// <summary>
        /// Both arguments are ignored in this stub, and only live references whose block record is
        /// this one are collected. In the host, passing false for directOnly also returns
        /// references nested inside other blocks.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(database.Objects.Values.OfType<BlockReference>().Where(r => !r.IsErased && r.BlockTableRecord == ObjectId).Select(r => r.ObjectId));
        /// <summary>
        /// Always empty in this stub, whereas the host returns the anonymous blocks made from a
        /// dynamic block definition.
        /// </summary>
        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();

        public IEnumerator<ObjectId> GetEnumerator() =>
            entities.Where(h => database != null && database.Objects.ContainsKey(h) && !database.Objects[h].IsErased).Select(h => new ObjectId(database, h)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public Color Color { get => color; set => color = value; }
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public bool IsPlottable { get; set; } = true;
        public bool IsHidden { get; set; }
        public bool IsUsed => database != null && database.Objects.Values.OfType<Entity>().Any(e => !e.IsErased && e.LayerId == ObjectId);
        public bool ViewportVisibilityDefault { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        public string Description { get; set; } = "";
        public Transparency Transparency { get; set; }
        public ObjectId PlotStyleNameId { get; set; }
        public ObjectId MaterialId { get; set; }
    }

    public struct Transparency
    {
        public byte Alpha { get; set; }
        public Transparency(byte alpha) { Alpha = alpha; }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "txt.shx";
        public string BigFontFileName { get; set; } = "";
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1;
        public double ObliquingAngle { get; set; }
        public double PriorSize { get; set; } = 2.5;
        public bool IsShapeFile { get; set; }
        public bool IsVertical { get; set; }
        public bool Annotative { get; set; }
        public FontDescriptor Font { get; set; }
    }

    public struct FontDescriptor
    {
        public string TypeFace { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public int CharacterSet { get; }
        public int PitchAndFamily { get; }
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        { TypeFace = typeFace; Bold = bold; Italic = italic; CharacterSet = characterSet; PitchAndFamily = pitchAndFamily; }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        public string AsciiDescription { get; set; } = "";
        public string Comments { get; set; } = "";
        public double PatternLength { get; set; }
        public int NumDashes { get; set; }
        public bool IsScaledToFit { get; set; }
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
        public double Dimscale { get; set; } = 1;
        public double Dimtxt { get; set; } = 2.5;
        public double Dimasz { get; set; } = 2.5;
        public ObjectId Dimtxsty { get; set; }
        public bool Annotative { get; set; }
    }

    public class RegAppTableRecord : SymbolTableRecord { }
    public class UcsTableRecord : SymbolTableRecord { }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; } = 100;
        public double Width { get; set; } = 100;
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public double ViewTwist { get; set; }
    }
    public class ViewTableRecord : AbstractViewTableRecord { }
    public class ViewportTableRecord : AbstractViewTableRecord { }

    public struct DBDictionaryEntry
    {
        public string Key { get; }
        public ObjectId Value { get; }
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        [Ownership] internal SortedDictionary<string, long> entries = new SortedDictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public bool TreatElementsAsHard { get; set; }
        public int Count => Live.Count();

        private IEnumerable<KeyValuePair<string, long>> Live =>
            entries.Where(e => database != null && database.Objects.TryGetValue(e.Value, out var o) && !o.IsErased);

        public bool Contains(string key) => key != null && Live.Any(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        public bool Contains(ObjectId id) => Live.Any(e => e.Value == id.OldId);

        public ObjectId GetAt(string key)
        {
            foreach (var e in Live) if (string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)) return new ObjectId(database, e.Value);
            throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
        }

        public ObjectId this[string key] => GetAt(key);

        public string NameAt(ObjectId id) => NameOf(id) ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        internal string NameOf(ObjectId id) => entries.Where(e => e.Value == id.OldId).Select(e => e.Key).FirstOrDefault();

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            database.TransactionManager.TopTransaction?.Snapshot(this);
            var id = newValue.database == database ? newValue.ObjectId : database.AddObject(newValue, ObjectId);
            newValue.ownerId = ObjectId;
            entries[searchKey] = id.OldId;
            return id;
        }

        public ObjectId Remove(string key)
        {
            var id = GetAt(key);
            database.TransactionManager.TopTransaction?.Snapshot(this);
            foreach (var k in entries.Where(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Select(e => e.Key).ToList()) entries.Remove(k);
            return id;
        }

        public void Remove(ObjectId id)
        {
            database?.TransactionManager.TopTransaction?.Snapshot(this);
            foreach (var k in entries.Where(e => e.Value == id.OldId).Select(e => e.Key).ToList()) entries.Remove(k);
        }

        public void SetName(string oldName, string newName)
        {
            var id = GetAt(oldName);
            Remove(oldName);
            entries[newName] = id.OldId;
        }

        protected internal override void OnChildRemoved(ObjectId child)
        {
            foreach (var k in entries.Where(e => e.Value == child.OldId).Select(e => e.Key).ToList()) entries.Remove(k);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Live.Select(e => new DBDictionaryEntry(e.Key, new ObjectId(database, e.Value))).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Material : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class Group : DBObject
    {
        public string Name { get; set; }
        internal List<ObjectId> members = new List<ObjectId>();
        public ObjectId[] GetAllEntityIds() => members.ToArray();
        public void Append(ObjectId id) => members.Add(id);
    }

    public class PlotSettings : DBObject
    {
        public string PlotSettingsName { get; set; }
        public bool ModelType { get; set; }
        public PlotSettings() { }
        public PlotSettings(bool modelType) { ModelType = modelType; }
        /// <summary>
        /// Only the name is copied in this stub, whereas the host copies every plot setting of the
        /// other object.
        /// </summary>
        public void CopyFrom(PlotSettings other) { PlotSettingsName = other.PlotSettingsName; }
    }

    public class Layout : PlotSettings
    {
        internal ObjectId blockTableRecordId;
        public string LayoutName { get; set; }
        public int TabOrder { get; set; }
        public bool TabSelected { get; set; }
        public ObjectId BlockTableRecordId { get => blockTableRecordId; set => blockTableRecordId = value; }
        /// <summary>
        /// Fixed at 420 by 297 in this stub for every layout, whereas the host computes the extents
        /// from the layout's paper and content.
        /// </summary>
        public Extents2d Extents => new Extents2d(0, 0, 420, 297);
        /// <summary>
        /// Fixed at 420 by 297 in this stub, whereas the host reports the paper size of the
        /// layout's plot configuration.
        /// </summary>
        public Point2d PlotPaperSize => new Point2d(420, 297);
        public ObjectIdCollection GetViewports() =>
            new ObjectIdCollection(blockTableRecordId.Target is BlockTableRecord b ? b.Where(id => id.Target is Viewport).ToArray() : new ObjectId[0]);
    }

    public struct Extents2d
    {
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
        public Extents2d(double minX, double minY, double maxX, double maxY) { MinPoint = new Point2d(minX, minY); MaxPoint = new Point2d(maxX, maxY); }
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
    }

    public struct Extents3d
    {
        private bool set;
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public Extents3d(Point3d min, Point3d max)
        {
            set = true;
            MinPoint = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
            MaxPoint = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
        }
        public void AddPoint(Point3d p)
        {
            if (!set) { MinPoint = MaxPoint = p; set = true; return; }
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        public void AddExtents(Extents3d other) { AddPoint(other.MinPoint); AddPoint(other.MaxPoint); }
        public void TransformBy(Matrix3d m)
        {
            var a = MinPoint.TransformBy(m); var b = MaxPoint.TransformBy(m);
            this = new Extents3d(a, b);
        }
        public bool IsPointIn(Point3d p) => p.X >= MinPoint.X && p.X <= MaxPoint.X && p.Y >= MinPoint.Y && p.Y <= MaxPoint.Y;
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        private static Database Db => HostApplicationServices.WorkingDatabase;
        /// <summary>
        /// The setter here only stores the name in the CTAB header value and does not switch the
        /// current space, whereas the host makes the named layout active.
        /// </summary>
        public string CurrentLayout { get => Db.header.TryGetValue("CTAB", out var v) ? (string)v : "Model"; set => Db.header["CTAB"] = value; }
        public int LayoutCount => ((DBDictionary)Db.LayoutDictionaryId.Target).Count;
        public ObjectId GetLayoutId(string name) => ((DBDictionary)Db.LayoutDictionaryId.Target).Contains(name) ? ((DBDictionary)Db.LayoutDictionaryId.Target).GetAt(name) : ObjectId.Null;
        public bool LayoutExists(string name) => ((DBDictionary)Db.LayoutDictionaryId.Target).Contains(name);
        public ObjectId CreateLayout(string name) => DrawingDefaults.AddLayout(Db, name, false);
        public void DeleteLayout(string name)
        {
            var dict = (DBDictionary)Db.LayoutDictionaryId.Target;
            var layout = (Layout)dict.GetAt(name).Target;
            dict.Remove(name);
            layout.Erase();
        }
        public void RenameLayout(string oldName, string newName)
        {
            var dict = (DBDictionary)Db.LayoutDictionaryId.Target;
            var layout = (Layout)dict.GetAt(oldName).Target;
            dict.SetName(oldName, newName);
            layout.LayoutName = newName;
        }
        /// <summary>
        /// The source name and tab order are ignored in this stub, which makes an empty layout with
        /// the new name. The host copies the source layout's settings and content.
        /// </summary>
        public ObjectId CloneLayout(string copyName, string newName, int tabOrder) => CreateLayout(newName);
        /// <summary>
        /// The source name is ignored in this stub, which makes an empty layout. The host copies
        /// the named layout.
        /// </summary>
        public void CopyLayout(string copyName, string newName) => CreateLayout(newName);
    }

    // ---- annotation scales ----

    public class ObjectContext : RXObject
    {
        public string Name { get; set; }
        public IntPtr UniqueIdentifier { get; internal set; }
        public string CollectionName { get; internal set; }
    }

    public class AnnotationScale : ObjectContext
    {
        public double PaperUnits { get; set; } = 1;
        public double DrawingUnits { get; set; } = 1;
        public double Scale => DrawingUnits == 0 ? 0 : PaperUnits / DrawingUnits;
        /// <summary>
        /// Always false in this stub, whereas the host reports true for temporary scales.
        /// </summary>
        public bool IsTemporaryScale => false;
    }

    /// <summary>The scale list: kept in the drawing as an Xrecord per scale under ACAD_SCALELIST.</summary>
    public class ObjectContextCollection : IEnumerable<ObjectContext>
    {
        private readonly Database database;
        public string Name { get; }
        internal ObjectContextCollection(Database db, string name) { database = db; Name = name; }
        private DBDictionary Dict => (DBDictionary)database.ScaleListDictionaryId.Target;

        private IEnumerable<AnnotationScale> Scales =>
            Dict.Select(e => (e.Value.Target as Xrecord)).Where(x => x != null).Select(x =>
            {
                var d = x.data;
                return new AnnotationScale { Name = (string)d[0].Value, PaperUnits = Convert.ToDouble(d[1].Value), DrawingUnits = Convert.ToDouble(d[2].Value), UniqueIdentifier = new IntPtr(x.handle), CollectionName = Name };
            });

        public ObjectContext CurrentContext
        {
            get
            {
                string n = database.header.TryGetValue("CANNOSCALE", out var v) ? (string)v : "1:1";
                return GetContext(n) ?? Scales.FirstOrDefault();
            }
            set => database.header["CANNOSCALE"] = value?.Name;
        }

        public bool HasContext(string name) => Scales.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectContext GetContext(string name) => Scales.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        public void AddContext(ObjectContext context)
        {
            if (HasContext(context.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, context.Name);
            var s = context as AnnotationScale;
            var x = new Xrecord { Data = new ResultBuffer(new TypedValue(300, context.Name), new TypedValue(140, s?.PaperUnits ?? 1.0), new TypedValue(141, s?.DrawingUnits ?? 1.0)) };
            Dict.SetAt("A" + (Dict.Count + 1) + "_" + Guid.NewGuid().ToString("N").Substring(0, 6), x);
            database.TransactionManager.TopTransaction?.Track(x);
        }

        public void RemoveContext(string name)
        {
            var entry = Dict.FirstOrDefault(e => e.Value.Target is Xrecord x && string.Equals((string)x.data[0].Value, name, StringComparison.OrdinalIgnoreCase));
            if (entry.Key == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, name);
            Dict.Remove(entry.Key);
            entry.Value.Target.Erase();
        }

        public IEnumerator<ObjectContext> GetEnumerator() => Scales.Cast<ObjectContext>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ObjectContextManager
    {
        private readonly Database database;
        internal ObjectContextManager(Database db) { database = db; }
        public ObjectContextCollection GetContextCollection(string collectionName) =>
            collectionName == "ACDB_ANNOTATIONSCALES" ? new ObjectContextCollection(database, collectionName) : null;
    }

    /// <summary>Stand-in only: the content of a new drawing (tables, layer 0, model and paper space, dictionaries).</summary>
    internal static class DrawingDefaults
    {
        internal static void Build(Database db)
        {
            T Table<T>() where T : SymbolTable, new() { var t = new T(); db.AddObject(t, ObjectId.Null); t.isNew = false; return t; }
            var bt = Table<BlockTable>(); db.blockTableId = bt.ObjectId;
            var lt = Table<LayerTable>(); db.layerTableId = lt.ObjectId;
            var ts = Table<TextStyleTable>(); db.textStyleTableId = ts.ObjectId;
            var lty = Table<LinetypeTable>(); db.linetypeTableId = lty.ObjectId;
            var ds = Table<DimStyleTable>(); db.dimStyleTableId = ds.ObjectId;
            var ra = Table<RegAppTable>(); db.regAppTableId = ra.ObjectId;
            var vt = Table<ViewTable>(); db.viewTableId = vt.ObjectId;
            var ut = Table<UcsTable>(); db.ucsTableId = ut.ObjectId;
            var vpt = Table<ViewportTable>(); db.viewportTableId = vpt.ObjectId;

            var nod = new DBDictionary(); db.AddObject(nod, ObjectId.Null); db.namedObjectsDictionaryId = nod.ObjectId;
            ObjectId Dict(string key) { var d = new DBDictionary(); return nod.SetAt(key, d); }
            db.layoutDictionaryId = Dict("ACAD_LAYOUT");
            db.groupDictionaryId = Dict("ACAD_GROUP");
            db.mleaderStyleDictionaryId = Dict("ACAD_MLEADERSTYLE");
            db.tableStyleDictionaryId = Dict("ACAD_TABLESTYLE");
            db.plotSettingsDictionaryId = Dict("ACAD_PLOTSETTINGS");
            db.materialDictionaryId = Dict("ACAD_MATERIAL");
            db.plotStyleNameDictionaryId = Dict("ACAD_PLOTSTYLENAME");
            db.colorDictionaryId = Dict("ACAD_COLOR");
            db.visualStyleDictionaryId = Dict("ACAD_VISUALSTYLE");
            db.scaleListDictionaryId = Dict("ACAD_SCALELIST");

            db.clayer = lt.Add(new LayerTableRecord { Name = "0" });
            lty.Add(new LinetypeTableRecord { Name = "ByBlock" });
            lty.Add(new LinetypeTableRecord { Name = "ByLayer" });
            db.celtype = lty["ByLayer"];
            lty.Add(new LinetypeTableRecord { Name = "Continuous", AsciiDescription = "Solid line" });
            db.textstyle = ts.Add(new TextStyleTableRecord { Name = "Standard", FileName = "arial.ttf" });
            db.dimstyle = ds.Add(new DimStyleTableRecord { Name = "Standard" });
            ra.Add(new RegAppTableRecord { Name = "ACAD" });
            vpt.Add(new ViewportTableRecord { Name = "*Active" });

            var ms = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            bt.Add(ms);
            var ps = new BlockTableRecord { Name = BlockTableRecord.PaperSpace };
            bt.Add(ps);
            db.currentSpaceId = ms.ObjectId;
            ms.layoutId = AddLayout(db, "Model", true, ms);
            ps.layoutId = AddLayout(db, "Layout1", false, ps);

            var tsd = (DBDictionary)db.tableStyleDictionaryId.Target;
            db.tablestyle = tsd.SetAt("Standard", new TableStyle { Name = "Standard" });
            var msd = (DBDictionary)db.mleaderStyleDictionaryId.Target;
            db.mleaderstyle = msd.SetAt("Standard", new MLeaderStyle { Name = "Standard" });

            var scales = db.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES");
            scales.AddContext(new AnnotationScale { Name = "1:1", PaperUnits = 1, DrawingUnits = 1 });
            foreach (var o in db.objects.Values) o.isNew = false;
        }

        internal static ObjectId AddLayout(Database db, string name, bool model, BlockTableRecord space = null)
        {
            var dict = (DBDictionary)db.layoutDictionaryId.Target;
            if (dict.Contains(name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, name);
            if (space == null)
            {
                var bt = (BlockTable)db.blockTableId.Target;
                int n = 0;
                while (bt.Has(BlockTableRecord.PaperSpace + n)) n++;
                space = new BlockTableRecord { Name = BlockTableRecord.PaperSpace + n };
                bt.Add(space);
                db.TransactionManager.TopTransaction?.Track(space);
            }
            var layout = new Layout { LayoutName = name, ModelType = model, TabOrder = dict.Count, blockTableRecordId = space.ObjectId };
            var id = dict.SetAt(name, layout);
            db.TransactionManager.TopTransaction?.Track(layout);
            space.layoutId = id;
            return id;
        }
    }
}
