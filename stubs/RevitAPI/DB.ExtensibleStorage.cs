// Stand-in for the host CAD application's API: extensible storage. Schemas are built once and
// kept for the session; an entity holds a value for each field of its schema, and an element
// keeps one entity per schema. Lengths are kept in internal units and converted on the way in
// and out when a unit is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel { Public }

  /// <summary>A field by its name; an entity keeps whatever value it is given, converted by the unit the call names.</summary>
  public class FieldBuilder
  {
    internal FieldBuilder(string name) { Name = name; }
    internal string Name { get; }
    public FieldBuilder SetSpec(ForgeTypeId specTypeId) => this;
  }

  public class Field
  {
    internal Field(FieldBuilder builder) { FieldName = builder.Name; }
    public string FieldName { get; }
  }

  public class SchemaBuilder
  {
    private readonly Guid _guid;
    private string _name;
    private readonly List<FieldBuilder> _fields = new List<FieldBuilder>();

    public SchemaBuilder(Guid guid) { _guid = guid; }
    public SchemaBuilder SetSchemaName(string schemaName) { _name = schemaName; return this; }
    public SchemaBuilder SetVendorId(string vendorId) => this;
    public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) => this;
    public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) => this;
    public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName);
    public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName);
    public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(fieldName);

    private FieldBuilder Add(string fieldName)
    {
      if (_fields.Any(f => f.Name == fieldName)) throw new Exceptions.ArgumentException("A field of that name already exists.");
      var field = new FieldBuilder(fieldName);
      _fields.Add(field);
      return field;
    }

    /// <summary>Makes the schema and keeps it for the session; a schema with the same guid must not exist yet.</summary>
    public Schema Finish()
    {
      if (Schema.Lookup(_guid) != null) throw new Exceptions.InvalidOperationException("A schema with this guid already exists.");
      var schema = new Schema(_guid, _name);
      foreach (var f in _fields) schema.Fields.Add(new Field(f));
      Schema.All.Add(schema);
      return schema;
    }
  }

  public class Schema
  {
    internal static readonly List<Schema> All = new List<Schema>();
    internal Schema(Guid guid, string name) { GUID = guid; SchemaName = name; }

    public Guid GUID { get; }
    public string SchemaName { get; }
    internal List<Field> Fields { get; } = new List<Field>();

    public static Schema Lookup(Guid guid) => All.FirstOrDefault(s => s.GUID == guid);
    public static IList<Schema> ListSchemas() => All.ToList();
    public Field GetField(string fieldName) => Fields.FirstOrDefault(f => f.FieldName == fieldName);
    public IList<Field> ListFields() => Fields.ToList();
  }

  public class Entity
  {
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

    public Entity() { }
    public Entity(Schema schema) { Schema = schema; }

    public Schema Schema { get; }
    public bool IsValid() => Schema != null;

    public T Get<T>(string fieldName) => Get<T>(Schema?.GetField(fieldName));
    public T Get<T>(Field field) => Get<T>(field, null);
    public T Get<T>(Field field, ForgeTypeId unitTypeId)
    {
      if (field == null) throw new Exceptions.ArgumentException("The field is not in the entity's schema.");
      if (!_values.TryGetValue(field.FieldName, out object value))
      {
        // an unset array or map field reads as an empty one
        Type t = typeof(T);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>))
          return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetGenericArguments()));
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>))
          return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(t.GetGenericArguments()));
        return default(T);
      }
      return (T)Convert(value, unitTypeId, false);
    }

    public void Set<T>(string fieldName, T value) => Set(Schema?.GetField(fieldName), value, null);
    public void Set<T>(Field field, T value) => Set(field, value, null);
    public void Set<T>(Field field, T value, ForgeTypeId unitTypeId)
    {
      if (field == null) throw new Exceptions.ArgumentException("The field is not in the entity's schema.");
      _values[field.FieldName] = Convert(value, unitTypeId, true);
    }

    /// <summary>A copy of the value, with its lengths brought to or from internal units.</summary>
    private static object Convert(object value, ForgeTypeId unit, bool toInternal)
    {
      Func<double, double> c = d => unit == null ? d : toInternal ? UnitUtils.ConvertToInternalUnits(d, unit) : UnitUtils.ConvertFromInternalUnits(d, unit);
      switch (value)
      {
        case double d: return c(d);
        case XYZ p: return new XYZ(c(p.X), c(p.Y), c(p.Z));
        case IList<double> list: return list.Select(c).ToList();
        case IList<XYZ> points: return points.Select(p => new XYZ(c(p.X), c(p.Y), c(p.Z))).ToList();
        case IDictionary map when map.GetType().IsGenericType:
          var copy = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(map.GetType().GetGenericArguments()));
          foreach (DictionaryEntry e in map) copy[e.Key] = e.Value;
          return copy;
        case IList other when other.GetType().IsGenericType:
          var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(other.GetType().GetGenericArguments()));
          foreach (var e in other) items.Add(e);
          return items;
        default: return value;
      }
    }
  }

  public class DataStorage : Element
  {
    public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
  }

  public class ExtensibleStorageFilter : ElementFilter
  {
    private readonly Guid _schemaGuid;
    public ExtensibleStorageFilter(Guid schemaGuid) { _schemaGuid = schemaGuid; }
    public override bool PassesFilter(Element element) => element.GetEntitySchemaGuids().Contains(_schemaGuid);
  }
}
