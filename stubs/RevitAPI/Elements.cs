// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
using System.Collections;
using System.Globalization;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
{
    public static ElementId InvalidElementId { get; } = new(-1);

    public ElementId(int id) { IntegerValue = id; }

    public int IntegerValue { get; }

    public bool Equals(ElementId other) => other is not null && IntegerValue == other.IntegerValue;
    public override bool Equals(object obj) => Equals(obj as ElementId);
    public override int GetHashCode() => IntegerValue;
    public int CompareTo(ElementId other) => IntegerValue.CompareTo(other?.IntegerValue ?? int.MinValue);
    public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
}

// Host side: construct an element, then give it to Document.AddElement. Subclasses pick their
// category; parameters and entities live on the element.
public class Element
{
    private List<Parameter> parameters = new();
    private Dictionary<InternalDefinition, Parameter> boundParameters = new();
    private Dictionary<Guid, Entity> entities = new();
    private ElementId typeId = ElementId.InvalidElementId;

    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    public Document Document { get; internal set; }
    public string UniqueId { get; internal set; } = "";
    public Category Category { get; internal set; }
    /// <summary>
    /// Setting Name here needs no transaction and makes no check, while Revit needs an open
    /// transaction to rename an element.
    /// </summary>
    public virtual string Name { get; set; } = "";

    protected internal virtual BuiltInCategory DefaultCategory => BuiltInCategory.INVALID;

    public ElementId GetTypeId() => typeId;

    // Sets the element's type; once the element is in a document this needs a transaction.
    public ElementId ChangeTypeId(ElementId typeId)
    {
        Document?.EnsureModifiable();
        var old = this.typeId;
        Document?.Journal(() => this.typeId = old);
        // A null id becomes InvalidElementId, and nothing checks that the id names a type that
        // fits this element, whereas Revit throws an ArgumentException for a type id that is not
        // valid for the element.
        this.typeId = typeId ?? ElementId.InvalidElementId;
        return Id;
    }

    // Own parameters first, then parameters of project bindings that cover this element's
    // category (type bindings for types, instance bindings for instances).
    public ParameterSet Parameters => new(parameters.Concat(BoundParameters()).ToList());

    public Parameter get_Parameter(BuiltInParameter parameterId) =>
        parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

    public Parameter LookupParameter(string name) =>
        parameters.Concat(BoundParameters()).FirstOrDefault(p => p.Definition.Name == name);

    // Host side (no transaction needed): adds a built-in parameter; the spec decides units for Double values.
    public Parameter AddParameter(BuiltInParameter parameterId, StorageType storageType, ForgeTypeId spec = null, bool isReadOnly = false)
    {
        var parameter = new Parameter(this, new InternalDefinition(parameterId.ToString(), spec, parameterId, null), storageType, isReadOnly);
        parameters.Add(parameter);
        return parameter;
    }

    // Host side (no transaction needed): adds a project parameter of the given spec; storage follows the spec.
    public Parameter AddParameter(string name, ForgeTypeId spec, bool isReadOnly = false)
    {
        var parameter = new Parameter(this, new InternalDefinition(name, spec, BuiltInParameter.INVALID, null), UnitTable.StorageFor(spec), isReadOnly);
        parameters.Add(parameter);
        return parameter;
    }

    private IEnumerable<Parameter> BoundParameters()
    {
        if (Document == null || Category == null) yield break;
        bool isType = this is ElementType;
        foreach (var (definition, binding) in Document.ParameterBindings.Entries)
        {
            bool kindMatches = isType ? binding is TypeBinding : binding is InstanceBinding;
            if (!kindMatches || !binding.Categories.Contains(Category)) continue;
            if (!boundParameters.TryGetValue(definition, out var parameter))
            {
                parameter = new Parameter(this, definition, UnitTable.StorageFor(definition.GetDataType()), false);
                boundParameters.Add(definition, parameter);
            }
            yield return parameter;
        }
    }

    /// <summary>
    /// A null schema gives an empty, invalid entity here, and the schema's read access level is
    /// never checked; Revit throws ArgumentNullException for a null schema and refuses reads its
    /// access level does not grant to the calling add-in.
    /// </summary>
    public Entity GetEntity(Schema schema) =>
        schema != null && entities.TryGetValue(schema.GUID, out var entity) ? entity.Copy() : new Entity();

    /// <summary>
    /// Only entity validity and the transaction are checked here; the schema's write access level,
    /// which Revit enforces against the calling add-in, is ignored.
    /// </summary>
    public void SetEntity(Entity entity)
    {
        if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.");
        Document?.EnsureModifiable();
        var old = new Dictionary<Guid, Entity>(entities);
        Document?.Journal(() => entities = old);
        entities = new Dictionary<Guid, Entity>(entities) { [entity.SchemaGUID] = entity.Copy() };
    }

    public IList<Guid> GetEntitySchemaGuids() => entities.Keys.ToList();

    public bool DeleteEntity(Schema schema)
    {
        if (schema == null) throw new ArgumentNullException(nameof(schema));
        Document?.EnsureModifiable();
        if (!entities.ContainsKey(schema.GUID)) return false;
        var old = new Dictionary<Guid, Entity>(entities);
        Document?.Journal(() => entities = old);
        entities = new Dictionary<Guid, Entity>(entities);
        entities.Remove(schema.GUID);
        return true;
    }

    public static ChangeType GetChangeTypeElementDeletion() => ChangeType.ElementDeletion;

    // A copy with its own parameters and entities, used by ElementType.Duplicate.
    internal virtual Element CopyElement()
    {
        var copy = (Element)MemberwiseClone();
        copy.Id = ElementId.InvalidElementId;
        copy.Document = null;
        copy.UniqueId = "";
        copy.entities = entities.ToDictionary(e => e.Key, e => e.Value.Copy());
        copy.parameters = parameters.Select(p => p.CopyTo(copy)).ToList();
        copy.boundParameters = boundParameters.ToDictionary(p => p.Key, p => p.Value.CopyTo(copy));
        return copy;
    }
}

public class ElementType : Element
{
    // Creates a copy of this type (same class, parameters, entities and structure) under a new id.
    public ElementType Duplicate(string name)
    {
        if (Document == null) throw new InvalidOperationException("The type is not part of a document.");
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("The name must not be empty.", nameof(name));
        Document.EnsureModifiable();
        bool taken = Document.AllElements.OfType<ElementType>()
            .Any(t => t.Category?.Id == Category?.Id && t.Name == name);
        if (taken) throw new ArgumentException($"The name '{name}' is already in use.", nameof(name));
        var copy = (ElementType)CopyElement();
        copy.Name = name;
        Document.Register(copy, null);
        return copy;
    }
}

public class HostObjAttributes : ElementType
{
    private CompoundStructure structure;

    // The identity data text parameters every host type carries.
    public HostObjAttributes()
    {
        foreach (var id in new[] { BuiltInParameter.ALL_MODEL_MODEL, BuiltInParameter.ALL_MODEL_MANUFACTURER, BuiltInParameter.ALL_MODEL_URL, BuiltInParameter.ALL_MODEL_DESCRIPTION })
            AddParameter(id, StorageType.String, SpecTypeId.String.Text);
    }

    public CompoundStructure GetCompoundStructure() => structure?.Copy();

    public void SetCompoundStructure(CompoundStructure value)
    {
        if (value == null) throw new ArgumentNullException(nameof(value));
        Document?.EnsureModifiable();
        var old = structure;
        Document?.Journal(() => structure = old);
        structure = value.Copy();
    }

    internal override Element CopyElement()
    {
        var copy = (HostObjAttributes)base.CopyElement();
        copy.structure = structure?.Copy();
        return copy;
    }
}

public class WallType : HostObjAttributes
{
    public WallType()
    {
        // Every WallType here reports the family name Basic Wall, so curtain and stacked wall
        // types, which carry their own family names in Revit, cannot be told apart by this
        // parameter.
        AddParameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, StorageType.String, SpecTypeId.String.Text, true).Store("Basic Wall");
        AddParameter(BuiltInParameter.FIRE_RATING, StorageType.String, SpecTypeId.String.Text);
    }

    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;
}

public class FloorType : HostObjAttributes
{
    public FloorType()
    {
        AddParameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, StorageType.String, SpecTypeId.String.Text, true).Store("Floor");
        AddParameter(BuiltInParameter.FIRE_RATING, StorageType.String, SpecTypeId.String.Text);
    }

    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Floors;
}

public class CeilingType : HostObjAttributes
{
    /// <summary>
    /// Every ceiling type reports Compound Ceiling here; Revit also has Basic Ceiling types.
    /// </summary>
    public CeilingType() => AddParameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, StorageType.String, SpecTypeId.String.Text, true).Store("Compound Ceiling");
    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Ceilings;
}

public class HostObject : Element { }

public class Wall : HostObject
{
    public Wall()
    {
        AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, SpecTypeId.Length);
        // Nothing here sets this read-only length, while Revit computes it from the wall's
        // location curve.
        AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, StorageType.Double, SpecTypeId.Length, true);
    }

    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Walls;
}

public class Floor : HostObject
{
    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Floors;
}

public class Ceiling : HostObject
{
    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Ceilings;
}

public class Family : Element { }

public class FamilySymbol : ElementType
{
    public FamilySymbol(Family family) { Family = family; }

    public Family Family { get; }
}

public class View : Element { }

public class ProjectInfo : Element
{
    /// <summary>
    /// These properties change without a transaction here; Revit requires one for any change to
    /// project information.
    /// </summary>
    public string Number { get; set; } = "";
    public string Address { get; set; } = "";
    public string ClientName { get; set; } = "";
    public string BuildingName { get; set; } = "";
    public string Author { get; set; } = "";
    public string OrganizationName { get; set; } = "";
    public string OrganizationDescription { get; set; } = "";
    public string IssueDate { get; set; } = "";
    public string Status { get; set; } = "";

    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_ProjectInformation;
}

public class Category
{
    internal Category(BuiltInCategory builtInCategory)
    {
        BuiltInCategory = builtInCategory;
        Id = new ElementId((int)builtInCategory);
        // OST_ProjectInformation gives ProjectInformation here, whereas Revit's Name is the
        // localized display name, such as Project Information in English.
        Name = builtInCategory.ToString().Replace("OST_", "");
    }

    public ElementId Id { get; }
    public string Name { get; }
    public BuiltInCategory BuiltInCategory { get; }

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.Get(categoryId);
}

public class CategorySet : IEnumerable
{
    private readonly List<Category> categories = new();

    public int Size => categories.Count;
    public bool IsEmpty => categories.Count == 0;

    public bool Insert(Category category)
    {
        if (category == null || Contains(category)) return false;
        categories.Add(category);
        return true;
    }

    public bool Contains(Category category) => category != null && categories.Any(c => c.Id == category.Id);

    public IEnumerator GetEnumerator() => categories.GetEnumerator();

    internal CategorySet Copy()
    {
        var copy = new CategorySet();
        copy.categories.AddRange(categories);
        return copy;
    }
}

public class ElementSet : IEnumerable
{
    private readonly List<Element> elements = new();

    public int Size => elements.Count;
    public bool IsEmpty => elements.Count == 0;

    public bool Insert(Element element)
    {
        if (element == null || elements.Contains(element)) return false;
        elements.Add(element);
        return true;
    }

    public bool Contains(Element element) => elements.Contains(element);

    public IEnumerator GetEnumerator() => elements.GetEnumerator();
}

public class XYZ
{
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
}

public class UV
{
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; }
    public double V { get; }
}

// Named by the add-in (a using alias) but not otherwise used.
public class Line { }
