// Stand-in for the CAD host's .NET API: the drawing file. A drawing on disk is a JSON file of the
// database's object store (Newtonsoft.Json, with type names for the object classes) in place of DWG/DXF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>Reads and writes databases and objects as JSON: every field of a stand-in type, ObjectIds as handles.</summary>
    internal static class DrawingJson
    {
        [ThreadStatic] internal static Database Loading;

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            Formatting = Formatting.Indented,
            FloatFormatHandling = FloatFormatHandling.String,
        };

        internal static string Serialize(object obj) => JsonConvert.SerializeObject(obj, typeof(object), settings);

        private static T WithDatabase<T>(Database db, Func<T> action)
        {
            var previous = Loading;
            Loading = db;
            try { return action(); }
            finally { Loading = previous; }
        }

        internal static object DeepCopy(DBObject obj) =>
            WithDatabase(obj.database, () => JsonConvert.DeserializeObject(Serialize(obj), typeof(object), settings));

        internal static void Restore(DBObject obj, string json) =>
            WithDatabase(obj.database, () => { JsonConvert.PopulateObject(json, obj, settings); return 0; });

        /// <summary>Copies the fields of one object onto another; keepIdentity keeps the target's handle and owner.</summary>
        internal static void CopyFields(DBObject from, DBObject to, bool keepIdentity)
        {
            var db = to.database; long h = to.handle; var owner = to.ownerId;
            WithDatabase(db, () => { JsonConvert.PopulateObject(Serialize(from), to, settings); return 0; });
            if (keepIdentity) { to.database = db; to.handle = h; to.ownerId = owner; }
        }

        internal static void Save(Database db, string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            // This writes the indented JSON object store rather than a DWG file, creating the
            // folder first if it is missing.
            File.WriteAllText(path, JsonConvert.SerializeObject(db, settings));
        }

        internal static void Load(Database db, string path)
        {
            string json = File.ReadAllText(path);
            try
            {
                WithDatabase(db, () => { JsonConvert.PopulateObject(json, db, settings); return 0; });
            }
            catch (JsonException e)
            {
                // A genuine DWG or DXF file is not JSON, so reading one fails here with
                // BadDxfSequence, whereas AutoCAD would read it.
                throw new Runtime.Exception(Runtime.ErrorStatus.BadDxfSequence, "Not a drawing file: " + path + " (" + e.Message + ")");
            }
            Attach(db);
        }

        internal static Database CopyDatabase(Database source)
        {
            var copy = new Database(false, true);
            string json = JsonConvert.SerializeObject(source, settings);
            WithDatabase(copy, () => { JsonConvert.PopulateObject(json, copy, settings); return 0; });
            Attach(copy);
            return copy;
        }

        private static void Attach(Database db)
        {
            foreach (var pair in db.objects)
            {
                pair.Value.database = db;
                pair.Value.isNew = false;
                pair.Value.OnLoaded();
            }
        }

        /// <summary>The handles that objects refer to, leaving out ownership (owners, containers and extension dictionaries).</summary>
        internal static HashSet<long> ReferencedHandles(Database db)
        {
            var found = new HashSet<long>();
            foreach (var o in db.objects.Values.Where(o => !o.IsErased))
                foreach (var id in ReferencesOf(o)) if (!id.IsNull) found.Add(id.OldId);
            return found;
        }

        internal static IEnumerable<ObjectId> ReferencesOf(DBObject o)
        {
            var result = new List<ObjectId>();
            MapReferences(o, id => { result.Add(id); return id; });
            return result;
        }

        /// <summary>Puts what map gives for each ObjectId the object refers to in its place, leaving out ownership.</summary>
        internal static void MapReferences(DBObject o, Func<ObjectId, ObjectId> map)
        {
            foreach (var f in FieldsResolver.FieldsOf(o.GetType()))
            {
                if (f.IsDefined(typeof(OwnershipAttribute)) || f.Name == "ownerId" || f.Name == "extensionDictionary") continue;
                f.SetValue(o, Map(f.GetValue(o), map, 0));
            }
        }

        private static object Map(object value, Func<ObjectId, ObjectId> map, int depth)
        {
            if (value == null || depth > 6) return value;
            if (value is ObjectId id) return map(id);
            if (value is string || value.GetType().IsPrimitive || value is Enum) return value;
            if (value is IDictionary dict) { foreach (var key in dict.Keys.Cast<object>().ToList()) dict[key] = Map(dict[key], map, depth + 1); return value; }
            if (value is IList list) { for (int i = 0; i < list.Count; i++) list[i] = Map(list[i], map, depth + 1); return value; }
            if (value is DBObject) return value;
            if (value.GetType().Assembly != typeof(DrawingJson).Assembly) return value;
            foreach (var f in FieldsResolver.FieldsOf(value.GetType())) f.SetValue(value, Map(f.GetValue(value), map, depth + 1));
            return value;
        }

        /// <summary>Every instance field of a stand-in type, skipping [NonSerialized] ones and events.</summary>
        private class FieldsResolver : DefaultContractResolver
        {
            private static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();

            internal static List<FieldInfo> FieldsOf(Type type)
            {
                lock (cache)
                {
                    if (cache.TryGetValue(type, out var fields)) return fields;
                    fields = new List<FieldInfo>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsDefined(typeof(JsonIgnoreAttribute)))
                                fields.Add(f);
                    cache[type] = fields;
                    return fields;
                }
            }

            private static bool IsStandIn(Type t) => t.Assembly == typeof(DrawingJson).Assembly;

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                IsStandIn(objectType) ? FieldsOf(objectType).Cast<MemberInfo>().ToList() : base.GetSerializableMembers(objectType);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo f && IsStandIn(f.DeclaringType))
                {
                    p.PropertyName = f.DeclaringType.Name + "." + f.Name.Replace("k__BackingField", "").Trim('<', '>');
                    p.Readable = true;
                    p.Writable = true;
                }
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Stand-in classes are written field by field even when they are enumerable (tables, collections).
                if (IsStandIn(objectType) && !objectType.IsEnum && !objectType.IsArray && objectType.GetCustomAttribute<JsonConverterAttribute>() == null)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (IsStandIn(objectType) && !objectType.IsValueType)
                {
                    c.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
                    c.DefaultCreatorNonPublic = false;
                    c.OverrideCreator = null;
                    c.CreatorParameters.Clear();
                }
                else if (IsStandIn(objectType))
                {
                    c.OverrideCreator = null;
                    c.CreatorParameters.Clear();
                    c.DefaultCreator = () => Activator.CreateInstance(objectType);
                }
                return c;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                if (!IsStandIn(type)) return base.CreateProperties(type, memberSerialization);
                return FieldsOf(type).Select(f => CreateProperty(f, memberSerialization)).ToList();
            }
        }
    }

    /// <summary>Stand-in only: marks a field that holds what an object owns, so it does not count as a reference.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class OwnershipAttribute : Attribute { }

    internal class ObjectIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ObjectId);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((ObjectId)value).IsNull ? 0 : ((ObjectId)value).OldId);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            long h = reader.TokenType == JsonToken.Null ? 0 : Convert.ToInt64(reader.Value);
            return h == 0 || DrawingJson.Loading == null ? ObjectId.Null : new ObjectId(DrawingJson.Loading, h);
        }
    }

    internal class HandleConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Handle);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((Handle)value).Value);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => new Handle(Convert.ToInt64(reader.Value));
    }

    /// <summary>Writes a TypedValue as [code, type, value] so the value comes back as the same CLR type.</summary>
    internal class TypedValueConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TypedValue);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var tv = (TypedValue)value;
            writer.WriteStartArray();
            writer.WriteValue((int)tv.TypeCode);
            writer.WriteValue(tv.Value?.GetType().FullName);
            serializer.Serialize(writer, tv.Value, tv.Value?.GetType() ?? typeof(object));
            writer.WriteEndArray();
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var arr = JArray.Load(reader);
            int code = arr[0].Value<int>();
            string typeName = arr[1].Type == JTokenType.Null ? null : arr[1].Value<string>();
            if (typeName == null) return new TypedValue(code);
            Type t = Type.GetType(typeName) ?? typeof(DrawingJson).Assembly.GetType(typeName) ?? typeof(object);
            return new TypedValue(code, arr[2].ToObject(t, serializer));
        }
    }
}
