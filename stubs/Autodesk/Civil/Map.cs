// Stand-in for the CAD host's .NET API (Autodesk.Gis.Map): object data tables, kept in the drawing.
//
// A table's definition is an Xrecord in the dictionary "ACMAP_OD_TABLES" under the named objects dictionary, keyed
// by the table's name; its values are the field names in order, each a TypedValue of code 1 (text).
// The records attached to an entity are Xrecords in the dictionary "ACMAP_OD" of the entity's extension dictionary
// (any keys, read in key order); each record's first value (code 1) names its table and the rest are the field
// values in the table's field order (text, real, integer...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Gis.Map
{
    public static class HostMapApplicationServices
    {
        public static MapApplication Application { get; } = new MapApplication();
    }

    public class MapApplication
    {
        internal MapApplication() { }

        /// <summary>The project of the active drawing.</summary>
        public ProjectModel ActiveProject
        {
            get
            {
                var doc = global::Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument
                    ?? throw new InvalidOperationException("No drawing is active");
                return new ProjectModel(doc.Database);
            }
        }
    }

    public class ProjectModel
    {
        private readonly Database db;
        internal ProjectModel(Database db) { this.db = db; }
        public ObjectData.Tables ODTables => new ObjectData.Tables(db);
    }
}

namespace Autodesk.Gis.Map.Constants
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
}

namespace Autodesk.Gis.Map.Utilities
{
    /// <summary>One value of an object data record.</summary>
    public class MapValue
    {
        private readonly object value;
        internal MapValue(object value) { this.value = value; }
        public string StrValue => Convert.ToString(value) ?? "";
    }
}

namespace Autodesk.Gis.Map.ObjectData
{
    using Autodesk.Gis.Map.Utilities;

    /// <summary>The object data tables of a drawing.</summary>
    public class Tables
    {
        internal const string TablesKey = "ACMAP_OD_TABLES";
        internal const string RecordsKey = "ACMAP_OD";
        private readonly Database db;
        internal Tables(Database db) { this.db = db; }

        private DBDictionary Definitions =>
            db.NamedObjectsDictionaryId.Target is DBDictionary nod && nod.Contains(TablesKey) ? nod.GetAt(TablesKey).Target as DBDictionary : null;

        internal bool IsTableDefined(string name) => Definitions?.Contains(name) == true;

        public Table this[string name]
        {
            get
            {
                if (!IsTableDefined(name)) throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.KeyNotFound, "No object data table named " + name);
                var rec = (Xrecord)Definitions.GetAt(name).Target;
                return new Table(Definitions.NameAt(rec.ObjectId), rec.data.Select(v => Convert.ToString(v.Value)).ToList());
            }
        }

        /// <summary>The records of the defined tables attached to the object.</summary>
        public Records GetObjectRecords(uint context, ObjectId id, Constants.OpenMode openMode, bool openXRecords)
        {
            var obj = id.Target ?? throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.NullObjectId);
            var records = new List<Record>();
            if (obj.ExtensionDictionary.Target is DBDictionary ext && ext.Contains(RecordsKey) && ext.GetAt(RecordsKey).Target is DBDictionary dict)
                foreach (var entry in dict)
                {
                    if (!(entry.Value.Target is Xrecord x) || x.data.Count == 0) continue;
                    string table = Convert.ToString(x.data[0].Value);
                    if (IsTableDefined(table)) records.Add(new Record(this[table].Name, x.data.Skip(1).Select(v => new MapValue(v.Value)).ToList()));
                }
            return new Records(records);
        }
    }

    public class Table
    {
        private readonly List<string> fields;
        internal Table(string name, List<string> fields) { Name = name; this.fields = fields; }
        public string Name { get; }
        public FieldDefinitions FieldDefinitions => new FieldDefinitions(fields.Select(f => new FieldDefinition(f)).ToList());
    }

    public class FieldDefinitions
    {
        private readonly List<FieldDefinition> items;
        internal FieldDefinitions(List<FieldDefinition> items) { this.items = items; }
        public int Count => items.Count;
        public FieldDefinition this[int index] => items[index];
    }

    public class FieldDefinition
    {
        internal FieldDefinition(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The object data records of one object.</summary>
    public class Records : IEnumerable<Record>, IDisposable
    {
        private readonly List<Record> items;
        internal Records(List<Record> items) { this.items = items; }
        public int Count => items.Count;
        public Record this[int index] => items[index];
        public IEnumerator<Record> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    /// <summary>One record: the values of a table's fields for one object.</summary>
    public class Record
    {
        private readonly List<MapValue> values;
        internal Record(string tableName, List<MapValue> values) { TableName = tableName; this.values = values; }
        public string TableName { get; }
        public int Count => values.Count;
        public MapValue this[int index] => values[index];
    }
}
