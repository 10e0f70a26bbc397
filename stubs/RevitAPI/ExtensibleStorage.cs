// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
using System.Collections;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB.ExtensibleStorage;

public enum AccessLevel { Public, Vendor, Application }

public enum ContainerType { Simple, Array, Map }

// Schemas live in a process-wide registry, like the host's session.
public class Schema
{
    private static readonly Dictionary<Guid, Schema> registry = new();
    private readonly List<Field> fields = new();

    internal Schema(Guid guid, string name, string documentation, AccessLevel read, AccessLevel write, string vendorId, Guid applicationGuid)
    {
        GUID = guid;
        SchemaName = name;
        Documentation = documentation;
        ReadAccessLevel = read;
        WriteAccessLevel = write;
        VendorId = vendorId;
        ApplicationGUID = applicationGuid;
    }

    public Guid GUID { get; }
    public string SchemaName { get; }
    public string Documentation { get; }
    /// <summary>
    /// Both access levels are stored, but nothing in this stub enforces them; Revit lets only the
    /// schema's vendor or application read or write its entities when a level is Vendor or
    /// Application.
    /// </summary>
    public AccessLevel ReadAccessLevel { get; }
    public AccessLevel WriteAccessLevel { get; }
    public string VendorId { get; }
    public Guid ApplicationGUID { get; }

    public static Schema Lookup(Guid guid)
    {
        lock (registry) return registry.TryGetValue(guid, out var schema) ? schema : null;
    }

    public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);

    public IList<Field> ListFields() => fields.ToList();

    internal void AddField(Field field) => fields.Add(field);

    internal static void Register(Schema schema)
    {
        lock (registry)
        {
            if (registry.ContainsKey(schema.GUID)) throw new InvalidOperationException($"A schema with GUID {schema.GUID} already exists.");
            registry.Add(schema.GUID, schema);
        }
    }
}

public class SchemaBuilder
{
    internal static readonly Type[] ValueTypes =
    {
        typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(float), typeof(double), typeof(string),
        typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(UV), typeof(ForgeTypeId), typeof(Entity),
    };
    private static readonly Type[] KeyTypes = { typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(string), typeof(Guid), typeof(ElementId) };
    private static readonly Regex ValidName = new("^[A-Za-z_][A-Za-z0-9_]*$");

    private readonly Guid guid;
    private readonly List<FieldBuilder> fields = new();
    private string name;
    private string documentation = "";
    private AccessLevel readAccess = AccessLevel.Public;
    private AccessLevel writeAccess = AccessLevel.Public;
    private string vendorId = "";
    private Guid applicationGuid;

    public SchemaBuilder(Guid guid)
    {
        if (guid == Guid.Empty) throw new ArgumentException("The schema GUID must not be empty.", nameof(guid));
        this.guid = guid;
    }

    public SchemaBuilder SetSchemaName(string schemaName)
    {
        name = CheckName(schemaName);
        return this;
    }

    public SchemaBuilder SetDocumentation(string text)
    {
        documentation = text ?? "";
        return this;
    }

    public SchemaBuilder SetReadAccessLevel(AccessLevel level)
    {
        readAccess = level;
        return this;
    }

    public SchemaBuilder SetWriteAccessLevel(AccessLevel level)
    {
        writeAccess = level;
        return this;
    }

    public SchemaBuilder SetVendorId(string id)
    {
        vendorId = id ?? "";
        return this;
    }

    public SchemaBuilder SetApplicationGUID(Guid id)
    {
        applicationGuid = id;
        return this;
    }

    public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Simple, fieldType, null);

    public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Array, fieldType, null);

    public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType)
    {
        if (!KeyTypes.Contains(keyType)) throw new ArgumentException($"Type {keyType} cannot be a map key.", nameof(keyType));
        return Add(fieldName, ContainerType.Map, valueType, keyType);
    }

    // Registers the schema; a GUID can be registered once per session.
    public Schema Finish()
    {
        if (name == null) throw new InvalidOperationException("The schema has no name.");
        if (fields.FirstOrDefault(f => f.ValueType == typeof(Entity) && f.SubSchemaGuid == Guid.Empty) is { } open)
            throw new InvalidOperationException($"Field '{open.Name}' holds entities but has no sub-schema GUID.");
        var schema = new Schema(guid, name, documentation, readAccess, writeAccess, vendorId, applicationGuid);
        foreach (var field in fields) schema.AddField(field.Build(schema));
        Schema.Register(schema);
        return schema;
    }

    private FieldBuilder Add(string fieldName, ContainerType container, Type valueType, Type keyType)
    {
        CheckName(fieldName);
        if (fields.Any(f => f.Name == fieldName)) throw new ArgumentException($"Field '{fieldName}' already exists.", nameof(fieldName));
        if (!ValueTypes.Contains(valueType)) throw new ArgumentException($"Type {valueType} cannot be stored in a field.", nameof(valueType));
        var field = new FieldBuilder(fieldName, container, valueType, keyType);
        fields.Add(field);
        return field;
    }

    private static string CheckName(string value) =>
        value != null && ValidName.IsMatch(value) ? value : throw new ArgumentException($"'{value}' is not a valid name.");
}

public class FieldBuilder
{
    private string documentation = "";
    private ForgeTypeId spec;

    internal FieldBuilder(string name, ContainerType container, Type valueType, Type keyType)
    {
        Name = name;
        Container = container;
        ValueType = valueType;
        KeyType = keyType;
    }

    internal string Name { get; }
    internal ContainerType Container { get; }
    internal Type ValueType { get; }
    internal Type KeyType { get; }
    internal Guid SubSchemaGuid { get; private set; }

    public FieldBuilder SetDocumentation(string text)
    {
        documentation = text ?? "";
        return this;
    }

    public FieldBuilder SetSubSchemaGUID(Guid guid)
    {
        if (ValueType != typeof(Entity)) throw new InvalidOperationException($"Field '{Name}' does not hold entities.");
        SubSchemaGuid = guid;
        return this;
    }

    // Only floating-point fields take a spec, and only a measurable one.
    public FieldBuilder SetSpec(ForgeTypeId specTypeId)
    {
        if (ValueType != typeof(double) && ValueType != typeof(float)) throw new InvalidOperationException($"Field '{Name}' is not a floating-point field.");
        if (!UnitUtils.IsMeasurableSpec(specTypeId)) throw new ArgumentException($"'{specTypeId}' is not a measurable spec.", nameof(specTypeId));
        spec = specTypeId;
        return this;
    }

    internal Field Build(Schema schema) => new(schema, Name, Container, ValueType, KeyType, SubSchemaGuid, documentation, spec);
}

public class Field
{
    private readonly ForgeTypeId spec;

    internal Field(Schema schema, string name, ContainerType container, Type valueType, Type keyType, Guid subSchemaGuid, string documentation, ForgeTypeId spec)
    {
        Schema = schema;
        FieldName = name;
        ContainerType = container;
        ValueType = valueType;
        KeyType = keyType;
        SubSchemaGUID = subSchemaGuid;
        Documentation = documentation;
        this.spec = spec;
    }

    public Schema Schema { get; }
    public string FieldName { get; }
    public ContainerType ContainerType { get; }
    public Type ValueType { get; }
    public Type KeyType { get; }
    public Guid SubSchemaGUID { get; }
    public Schema SubSchema => Schema.Lookup(SubSchemaGUID);
    public string Documentation { get; }

    public ForgeTypeId GetSpecTypeId() => spec ?? new ForgeTypeId();

    internal bool HasSpec => spec != null;

    // Simple fields are read as the value type, arrays as IList<value>, maps as IDictionary<key, value>.
    internal Type AccessType => ContainerType switch
    {
        ContainerType.Array => typeof(IList<>).MakeGenericType(ValueType),
        ContainerType.Map => typeof(IDictionary<,>).MakeGenericType(KeyType, ValueType),
        _ => ValueType,
    };
}

// Field values by name. Floating-point fields with a spec are stored in internal units and need a
// unit on every read and write. Reading an unset field gives default(T), or an empty list / map.
public class Entity
{
    private Dictionary<string, object> values = new();

    public Entity() { }

    public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

    public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid) ?? throw new ArgumentException($"No schema with GUID {schemaGuid} is registered.", nameof(schemaGuid))) { }

    public Schema Schema { get; }
    public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;

    public bool IsValid() => Schema != null;

    public T Get<T>(string fieldName) => Read<T>(FieldNamed(fieldName), null);
    public T Get<T>(Field field) => Read<T>(OwnField(field), null);
    public T Get<T>(string fieldName, ForgeTypeId unitTypeId) => Read<T>(FieldNamed(fieldName), unitTypeId ?? throw new ArgumentNullException(nameof(unitTypeId)));
    public T Get<T>(Field field, ForgeTypeId unitTypeId) => Read<T>(OwnField(field), unitTypeId ?? throw new ArgumentNullException(nameof(unitTypeId)));

    public void Set<T>(string fieldName, T value) => Write(FieldNamed(fieldName), value, null);
    public void Set<T>(Field field, T value) => Write(OwnField(field), value, null);
    public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Write(FieldNamed(fieldName), value, unitTypeId ?? throw new ArgumentNullException(nameof(unitTypeId)));
    public void Set<T>(Field field, T value, ForgeTypeId unitTypeId) => Write(OwnField(field), value, unitTypeId ?? throw new ArgumentNullException(nameof(unitTypeId)));

    public void Clear(string fieldName) => values.Remove(FieldNamed(fieldName).FieldName);

    internal Entity Copy()
    {
        var copy = Schema == null ? new Entity() : new Entity(Schema);
        copy.values = values.ToDictionary(v => v.Key, v => CopyValue(v.Value));
        return copy;
    }

    private T Read<T>(Field field, ForgeTypeId unit)
    {
        CheckAccess<T>(field, unit);
        if (!values.TryGetValue(field.FieldName, out var stored))
        {
            return field.ContainerType == ContainerType.Simple
                ? default
                : (T)Activator.CreateInstance(field.ContainerType == ContainerType.Array
                    ? typeof(List<>).MakeGenericType(field.ValueType)
                    : typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
        }
        if (unit != null) return (T)Convert.ChangeType(UnitUtils.ConvertFromInternalUnits(Convert.ToDouble(stored), unit), typeof(T));
        return (T)CopyValue(stored);
    }

    private void Write<T>(Field field, T value, ForgeTypeId unit)
    {
        CheckAccess<T>(field, unit);
        if (value == null) throw new ArgumentNullException(nameof(value), $"Use Clear to remove field '{field.FieldName}'.");
        if (field.ValueType == typeof(Entity) && field.SubSchemaGUID != Guid.Empty)
        {
            var entities = value is Entity single ? new[] { single } : ((IEnumerable)value).OfType<Entity>();
            if (entities.Any(e => e.SchemaGUID != field.SubSchemaGUID))
                throw new ArgumentException($"Field '{field.FieldName}' only holds entities of schema {field.SubSchemaGUID}.", nameof(value));
        }
        object stored = value;
        if (unit != null)
        {
            double inInternal = UnitUtils.ConvertToInternalUnits(Convert.ToDouble(value), unit);
            stored = typeof(T) == typeof(float) ? (float)inInternal : inInternal;
        }
        values[field.FieldName] = CopyValue(stored);
    }

    private void CheckAccess<T>(Field field, ForgeTypeId unit)
    {
        if (typeof(T) != field.AccessType)
            throw new ArgumentException($"Field '{field.FieldName}' is accessed as {field.AccessType}, not {typeof(T)}.");
        if (field.HasSpec && unit == null)
            throw new ArgumentException($"Field '{field.FieldName}' has a spec; a unit is required.");
        if (!field.HasSpec && unit != null)
            throw new ArgumentException($"Field '{field.FieldName}' has no spec; no unit is allowed.");
        if (unit != null && !UnitTable.IsValidUnitFor(field.GetSpecTypeId(), unit))
            throw new ArgumentException($"Unit '{unit}' does not fit the spec of field '{field.FieldName}'.");
    }

    private Field FieldNamed(string fieldName)
    {
        if (Schema == null) throw new InvalidOperationException("The entity is not valid.");
        return Schema.GetField(fieldName) ?? throw new ArgumentException($"Schema '{Schema.SchemaName}' has no field '{fieldName}'.", nameof(fieldName));
    }

    private Field OwnField(Field field)
    {
        if (Schema == null) throw new InvalidOperationException("The entity is not valid.");
        if (field == null || field.Schema?.GUID != Schema.GUID) throw new ArgumentException("The field belongs to another schema.", nameof(field));
        return field;
    }

    // Lists, maps and sub-entities are copied so an entity never shares them with its caller.
    private static object CopyValue(object value)
    {
        switch (value)
        {
            case Entity entity:
                return entity.Copy();
            case IDictionary map when map.GetType().IsGenericType:
                var mapCopy = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(map.GetType().GetGenericArguments()));
                foreach (DictionaryEntry entry in map) mapCopy.Add(entry.Key, CopyValue(entry.Value));
                return mapCopy;
            case IList list when value is not string:
                var elementType = value.GetType().IsArray ? value.GetType().GetElementType() : value.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var listCopy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in list) listCopy.Add(CopyValue(item));
                return listCopy;
            default:
                return value;
        }
    }
}
