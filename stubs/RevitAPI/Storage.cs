// Stand-in for the Revit API (the host application), not Revit itself: plain in-memory types with
// the members the add-in calls, so it builds and runs without Revit. This file: extensible storage
// (schemas registered once per process, entities kept on elements) and IFC project GUIDs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Checks only that the entity is valid and that the field belongs to its schema and has the
    /// requested type. Revit also enforces the schema's read and write access levels when an entity
    /// is read or written: it refuses a Vendor or Application schema to an add-in without the
    /// matching vendor or application id. This stub lets every caller read and write.
    /// </summary>
    public enum AccessLevel { Public, Vendor, Application }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType, string doc) { Schema = schema; FieldName = name; ValueType = valueType; Documentation = doc; }
        internal Schema Schema { get; private set; }
        internal string FieldName { get; private set; }
        internal Type ValueType { get; private set; }
        internal string Documentation { get; private set; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();
        internal Schema(Guid guid) { GUID = guid; }

        internal Guid GUID { get; private set; }
        internal string SchemaName { get; set; }
        internal string Documentation { get; set; }
        internal string VendorId { get; set; }
        internal AccessLevel ReadAccessLevel { get; set; }
        internal AccessLevel WriteAccessLevel { get; set; }

        public static Schema Lookup(Guid guid)
        {
            lock (Registry) { Schema s; return Registry.TryGetValue(guid, out s) ? s : null; }
        }
        internal static void Register(Schema s)
        {
            lock (Registry)
            {
                if (Registry.ContainsKey(s.GUID)) throw new InvalidOperationException("A schema with this GUID already exists.");
                Registry[s.GUID] = s;
            }
        }

        public Field GetField(string fieldName) { return Fields.FirstOrDefault(f => f.FieldName == fieldName); }

        /// <summary>Removes the schema and its entities from every open document.</summary>
        public static void EraseSchemaAndAllEntities(Schema schema, bool overrideWriteAccessWithUserPermission)
        {
            lock (Registry) Registry.Remove(schema.GUID);
            List<Document> docs;
            lock (Document.Open) { Document.Open.RemoveAll(w => !w.IsAlive); docs = Document.Open.Select(w => w.Target as Document).Where(d => d != null).ToList(); }
            foreach (Document d in docs)
                foreach (Element e in d.Elements) e.EraseEntities(schema.GUID);
        }
    }

    public class FieldBuilder
    {
        internal readonly string Name;
        internal readonly Type ValueType;
        internal string Doc = string.Empty;
        internal FieldBuilder(string name, Type valueType) { Name = name; ValueType = valueType; }
        public FieldBuilder SetDocumentation(string documentation) { Doc = documentation; return this; }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<FieldBuilder> _fields = new List<FieldBuilder>();
        private string _name, _doc = string.Empty, _vendor;
        private AccessLevel _read = AccessLevel.Public, _write = AccessLevel.Public;

        public SchemaBuilder(Guid guid) { _guid = guid; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _read = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _write = level; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { _vendor = vendorId; return this; }
        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { _doc = documentation; return this; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (_fields.Any(f => f.Name == fieldName)) throw new ArgumentException("Field " + fieldName + " already exists.");
            var fb = new FieldBuilder(fieldName, fieldType);
            _fields.Add(fb);
            return fb;
        }

        /// <summary>Registers the schema for the process; a vendor access level needs a vendor id.</summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(_name)) throw new InvalidOperationException("The schema has no name.");
            if ((_read == AccessLevel.Vendor || _write == AccessLevel.Vendor) && string.IsNullOrEmpty(_vendor))
                throw new InvalidOperationException("Vendor access needs a vendor id.");
            var s = new Schema(_guid) { SchemaName = _name, Documentation = _doc, VendorId = _vendor, ReadAccessLevel = _read, WriteAccessLevel = _write };
            foreach (var fb in _fields) s.Fields.Add(new Field(s, fb.Name, fb.ValueType, fb.Doc));
            Schema.Register(s);
            return s;
        }
    }

    /// <summary>Field values of one schema; the default constructor gives an invalid entity.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema schema) { if (schema == null) throw new ArgumentNullException("schema"); Schema = schema; }
        internal Schema Schema { get; private set; }
        public bool IsValid() { return Schema != null; }

        private Field Check(Field field, Type t)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid.");
            if (field == null) throw new ArgumentNullException("field");
            if (field.Schema != Schema) throw new ArgumentException("The field belongs to another schema.");
            if (field.ValueType != t) throw new ArgumentException("The field holds " + field.ValueType.Name + ", not " + t.Name + ".");
            return field;
        }

        public T Get<T>(Field field)
        {
            object v;
            if (_values.TryGetValue(Check(field, typeof(T)).FieldName, out v)) return (T)v;
            return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
        }
        public void Set<T>(Field field, T value) { _values[Check(field, typeof(T)).FieldName] = value; }

        internal Entity Copy()
        {
            var e = new Entity { Schema = Schema };
            foreach (var kv in _values) e._values[kv.Key] = kv.Value;
            return e;
        }
    }
}

namespace Autodesk.Revit.DB.IFC
{
    public enum IFCProjectLevelGUIDType { Building, Project, Site }

    public static class ExporterIFCUtils
    {
        private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// A 22-character IFC GUID, the same each time for one document and type (derived from the
        /// project information's UniqueId).
        /// </summary>
        public static string CreateProjectLevelGUID(Document document, IFCProjectLevelGUIDType guidType)
        {
            byte[] bytes;
            using (var md5 = MD5.Create())
                bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(document.ProjectInformation.UniqueId + ":" + guidType));
            // 128 bits: 2 bits in the first character, then 6 bits in each of 21 more.
            var sb = new StringBuilder();
            int bit = 0;
            for (int i = 0; i < 22; i++)
            {
                int width = i == 0 ? 2 : 6, v = 0;
                for (int k = 0; k < width; k++, bit++) v = (v << 1) | ((bytes[bit / 8] >> (7 - bit % 8)) & 1);
                sb.Append(Chars[v]);
            }
            return sb.ToString();
        }
    }
}
