// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
using System.Collections;
using System.Globalization;
using System.Text;

namespace Autodesk.Revit.DB;

// Holds one value of its storage type. Double values are in internal units (feet for lengths);
// the value-string members use the spec's display unit (millimetres for lengths).
public class Parameter
{
    private object value;

    internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly)
    {
        Element = element;
        Definition = definition;
        StorageType = storageType;
        IsReadOnly = isReadOnly;
    }

    public Element Element { get; }
    public Definition Definition { get; }
    public StorageType StorageType { get; }
    public bool IsReadOnly { get; }
    public bool HasValue => value != null;

    public bool Set(string value) => Write(StorageType.String, value);
    public bool Set(double value) => Write(StorageType.Double, value);
    public bool Set(int value) => Write(StorageType.Integer, value);
    public bool Set(ElementId value) => Write(StorageType.ElementId, value);

    public string AsString() => value as string;
    public double AsDouble() => value is double d ? d : 0.0;
    public int AsInteger() => value is int i ? i : 0;
    public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

    /// <summary>
    /// Unlike Revit, which formats the value by the document's unit settings, this stub always uses
    /// the table's fixed display unit and up to three decimals in invariant culture, so the text
    /// does not follow any project unit changes.
    /// </summary>
    public string AsValueString()
    {
        if (!HasValue) return null;
        switch (StorageType)
        {
            case StorageType.Double:
                var unit = UnitTable.DisplayUnit(Definition.GetDataType());
                string text = (unit == null ? AsDouble() : AsDouble() * unit.PerInternal).ToString("0.###", CultureInfo.InvariantCulture);
                return unit?.Symbol == null ? text : $"{text} {unit.Symbol}";
            case StorageType.Integer:
                return AsInteger().ToString(CultureInfo.InvariantCulture);
            case StorageType.ElementId:
                return Element.Document?.GetElement(AsElementId())?.Name ?? AsElementId().ToString();
            default:
                return AsString();
        }
    }

    // Reads the text in the display unit (a trailing unit symbol is allowed).
    public bool SetValueString(string text)
    {
        if (text == null) return false;
        text = text.Trim();
        switch (StorageType)
        {
            case StorageType.String:
                return Set(text);
            case StorageType.Integer:
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) && Set(i);
            case StorageType.Double:
                var unit = UnitTable.DisplayUnit(Definition.GetDataType());
                if (unit?.Symbol != null && text.EndsWith(unit.Symbol)) text = text.Substring(0, text.Length - unit.Symbol.Length).Trim();
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
                    && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return false;
                return Set(unit == null ? d : d / unit.PerInternal);
            default:
                return false;
        }
    }

    // Throws for parameters whose spec has no units (text, integers...).
    public ForgeTypeId GetUnitTypeId()
    {
        var unit = StorageType == StorageType.Double ? UnitTable.DisplayUnit(Definition.GetDataType()) : null;
        if (unit == null) throw new InvalidOperationException($"Parameter '{Definition.Name}' has no unit.");
        return new ForgeTypeId(unit.Id);
    }

    public ForgeTypeId GetTypeId() => Definition.ParameterTypeId;

    /// <summary>
    /// Revit's Parameter has no such member; it sets the value with no storage-type, read-only or
    /// transaction check and writes nothing to the document's journal.
    /// </summary>
    public Parameter Store(object initialValue)
    {
        value = initialValue;
        return this;
    }

    internal Parameter CopyTo(Element owner) => new Parameter(owner, Definition, StorageType, IsReadOnly).Store(value);

    private bool Write(StorageType type, object newValue)
    {
        if (StorageType != type) return false;
        if (IsReadOnly) throw new InvalidOperationException($"Parameter '{Definition.Name}' is read-only.");
        Element.Document?.EnsureModifiable();
        var old = value;
        Element.Document?.Journal(() => value = old);
        value = newValue;
        return true;
    }
}

public class ParameterSet : IEnumerable
{
    private readonly List<Parameter> parameters;

    internal ParameterSet(List<Parameter> parameters) { this.parameters = parameters; }

    public int Size => parameters.Count;
    public bool IsEmpty => parameters.Count == 0;
    public IEnumerator GetEnumerator() => parameters.GetEnumerator();
}

public abstract class Definition
{
    private readonly ForgeTypeId dataType;
    private readonly ForgeTypeId groupTypeId;

    private protected Definition(string name, ForgeTypeId dataType, ForgeTypeId groupTypeId)
    {
        Name = name;
        this.dataType = dataType;
        this.groupTypeId = groupTypeId;
    }

    public string Name { get; }
    public ForgeTypeId GetDataType() => dataType ?? new ForgeTypeId();
    public ForgeTypeId GetGroupTypeId() => groupTypeId ?? new ForgeTypeId();

    internal virtual Guid? SharedGuid => null;
    internal abstract ForgeTypeId ParameterTypeId { get; }
}

// A definition inside a document: built-in parameters, and project parameters bound through the
// document's BindingMap (those keep the shared parameter's GUID).
public class InternalDefinition : Definition
{
    private readonly Guid? sharedGuid;

    internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtInParameter, Guid? sharedGuid, ForgeTypeId groupTypeId = null)
        : base(name, dataType, groupTypeId)
    {
        BuiltInParameter = builtInParameter;
        this.sharedGuid = sharedGuid;
    }

    public BuiltInParameter BuiltInParameter { get; }

    internal override Guid? SharedGuid => sharedGuid;

    // e.g. WALL_USER_HEIGHT_PARAM -> "autodesk.revit.parameter:wallUserHeightParam-1.0.0"
    internal override ForgeTypeId ParameterTypeId
    {
        get
        {
            if (BuiltInParameter != BuiltInParameter.INVALID)
            {
                var words = BuiltInParameter.ToString().ToLowerInvariant().Split('_', StringSplitOptions.RemoveEmptyEntries);
                string camel = words[0] + string.Concat(words.Skip(1).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
                return new ForgeTypeId($"autodesk.revit.parameter:{camel}-1.0.0");
            }
            return sharedGuid is Guid guid ? new ForgeTypeId($"revit.sharedparameter:{guid}") : new ForgeTypeId($"revit.projectparameter:{Name}");
        }
    }
}

// A definition from a shared parameter file.
public class ExternalDefinition : Definition
{
    internal ExternalDefinition(ExternalDefinitionCreationOptions options, DefinitionGroup ownerGroup)
        : base(options.Name, options.Type, null)
    {
        GUID = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        Visible = options.Visible;
        Description = options.Description ?? "";
        UserModifiable = options.UserModifiable;
        OwnerGroup = ownerGroup;
    }

    public Guid GUID { get; }
    public bool Visible { get; }
    public string Description { get; }
    public bool UserModifiable { get; }
    public DefinitionGroup OwnerGroup { get; }

    internal override Guid? SharedGuid => GUID;
    internal override ForgeTypeId ParameterTypeId => new($"revit.sharedparameter:{GUID}");
}

public class ExternalDefinitionCreationOptions
{
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
    {
        Name = name;
        Type = dataType;
    }

    public string Name { get; set; }
    public ForgeTypeId Type { get; set; }
    public Guid GUID { get; set; }
    public bool Visible { get; set; } = true;
    public string Description { get; set; } = "";
    public bool UserModifiable { get; set; } = true;
}

// An opened shared parameter file; creating groups or definitions writes the file at once.
// File lines (tab separated): "GROUP id name" and "PARAM guid name datatype groupId visible description userModifiable".
public class DefinitionFile
{
    private DefinitionFile(string filename)
    {
        Filename = filename;
        Groups = new DefinitionGroups(this);
    }

    public string Filename { get; }
    public DefinitionGroups Groups { get; }

    internal static DefinitionFile Load(string filename)
    {
        var file = new DefinitionFile(filename);
        var groupsById = new Dictionary<string, DefinitionGroup>();
        foreach (var line in File.ReadAllLines(filename))
        {
            var cells = line.Split('\t');
            if (cells[0] == "GROUP" && cells.Length >= 3)
            {
                groupsById[cells[1]] = file.Groups.Add(cells[2]);
            }
            else if (cells[0] == "PARAM" && cells.Length >= 5 && groupsById.TryGetValue(cells[4], out var group))
            {
                var options = new ExternalDefinitionCreationOptions(cells[2], new ForgeTypeId(cells[3]))
                {
                    GUID = Guid.Parse(cells[1]),
                    Visible = cells.Length <= 5 || cells[5] != "0",
                    Description = cells.Length > 6 ? cells[6] : "",
                    UserModifiable = cells.Length <= 7 || cells[7] != "0",
                };
                group.Definitions.Add(new ExternalDefinition(options, group));
            }
        }
        return file;
    }

    internal void Save()
    {
        // Revit's own shared parameter files also carry a META section and a DATACATEGORY column
        // before GROUP, so files written here differ from them. A Revit-written file read by Load
        // would have its columns shifted.
        var text = new StringBuilder("# Shared parameter file\n*GROUP\tID\tNAME\n");
        var groups = Groups.ToList();
        for (int i = 0; i < groups.Count; i++) text.Append($"GROUP\t{i + 1}\t{groups[i].Name}\n");
        text.Append("*PARAM\tGUID\tNAME\tDATATYPE\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\n");
        for (int i = 0; i < groups.Count; i++)
            foreach (ExternalDefinition d in groups[i].Definitions)
                text.Append($"PARAM\t{d.GUID}\t{d.Name}\t{d.GetDataType().TypeId}\t{i + 1}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}\n");
        File.WriteAllText(Filename, text.ToString());
    }
}

public class DefinitionGroups : IEnumerable<DefinitionGroup>
{
    private readonly DefinitionFile file;
    private readonly List<DefinitionGroup> groups = new();

    internal DefinitionGroups(DefinitionFile file) { this.file = file; }

    public DefinitionGroup get_Item(string name) => groups.FirstOrDefault(g => g.Name == name);

    public DefinitionGroup Create(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || get_Item(name) != null) throw new ArgumentException($"Cannot create group '{name}'.", nameof(name));
        var group = Add(name);
        file.Save();
        return group;
    }

    internal DefinitionGroup Add(string name)
    {
        var group = new DefinitionGroup(name, file);
        groups.Add(group);
        return group;
    }

    public IEnumerator<DefinitionGroup> GetEnumerator() => groups.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class DefinitionGroup
{
    internal DefinitionGroup(string name, DefinitionFile file)
    {
        Name = name;
        Definitions = new Definitions(this, file);
    }

    public string Name { get; }
    public Definitions Definitions { get; }
}

public class Definitions : IEnumerable<Definition>
{
    private readonly DefinitionGroup group;
    private readonly DefinitionFile file;
    private readonly List<Definition> definitions = new();

    internal Definitions(DefinitionGroup group, DefinitionFile file)
    {
        this.group = group;
        this.file = file;
    }

    public Definition get_Item(string name) => definitions.FirstOrDefault(d => d.Name == name);

    public Definition Create(ExternalDefinitionCreationOptions options)
    {
        if (options == null || string.IsNullOrWhiteSpace(options.Name) || options.Type == null || options.Type.Empty())
            throw new ArgumentException("A definition needs a name and a data type.", nameof(options));
        if (get_Item(options.Name) != null) throw new ArgumentException($"Definition '{options.Name}' already exists.", nameof(options));
        var definition = new ExternalDefinition(options, group);
        definitions.Add(definition);
        file.Save();
        return definition;
    }

    internal void Add(Definition definition) => definitions.Add(definition);

    public IEnumerator<Definition> GetEnumerator() => definitions.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class Binding { }

public abstract class ElementBinding : Binding
{
    private protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }

    public CategorySet Categories { get; set; }

    internal abstract ElementBinding Copy();
}

public class InstanceBinding : ElementBinding
{
    public InstanceBinding(CategorySet categories) : base(categories) { }
    internal override ElementBinding Copy() => new InstanceBinding(Categories.Copy());
}

public class TypeBinding : ElementBinding
{
    public TypeBinding(CategorySet categories) : base(categories) { }
    internal override ElementBinding Copy() => new TypeBinding(Categories.Copy());
}

// The document's project parameters. Keys are the document's own definitions; an external
// (shared) definition is matched by GUID, other definitions by name. Bindings are copied in and out,
// so a changed binding counts only after ReInsert.
public class BindingMap
{
    private readonly Document document;
    private List<(InternalDefinition Definition, ElementBinding Binding)> entries = new();

    internal BindingMap(Document document) { this.document = document; }

    internal IEnumerable<(InternalDefinition Definition, ElementBinding Binding)> Entries => entries;

    public bool Contains(Definition key) => Find(key) >= 0;

    public Binding get_Item(Definition key)
    {
        int i = Find(key);
        return i < 0 ? null : entries[i].Binding.Copy();
    }

    public bool Insert(Definition key, Binding item)
    {
        var binding = Check(key, item);
        if (Find(key) >= 0) return false;
        var definition = key as InternalDefinition
            ?? new InternalDefinition(key.Name, key.GetDataType(), BuiltInParameter.INVALID, key.SharedGuid, key.GetGroupTypeId());
        Change(list => list.Add((definition, binding.Copy())));
        return true;
    }

    public bool ReInsert(Definition key, Binding item)
    {
        var binding = Check(key, item);
        int i = Find(key);
        if (i < 0) return Insert(key, item);
        Change(list => list[i] = (list[i].Definition, binding.Copy()));
        return true;
    }

    public bool Remove(Definition key)
    {
        document.EnsureModifiable();
        int i = Find(key);
        if (i < 0) return false;
        Change(list => list.RemoveAt(i));
        return true;
    }

    public DefinitionBindingMapIterator ForwardIterator() =>
        new(entries.Select(e => ((Definition)e.Definition, (Binding)e.Binding.Copy())).ToList());

    private ElementBinding Check(Definition key, Binding item)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        if (item is not ElementBinding binding) throw new ArgumentException("The binding must be an instance or type binding.", nameof(item));
        document.EnsureModifiable();
        return binding;
    }

    private int Find(Definition key) => key == null ? -1 : entries.FindIndex(e =>
        ReferenceEquals(e.Definition, key)
        || (e.Definition.SharedGuid != null && key.SharedGuid != null ? e.Definition.SharedGuid == key.SharedGuid : e.Definition.Name == key.Name));

    private void Change(Action<List<(InternalDefinition Definition, ElementBinding Binding)>> change)
    {
        var old = entries;
        document.Journal(() => entries = old);
        entries = new List<(InternalDefinition Definition, ElementBinding Binding)>(entries);
        change(entries);
    }
}

public class DefinitionBindingMapIterator
{
    private readonly List<(Definition Key, Binding Binding)> entries;
    private int position = -1;

    internal DefinitionBindingMapIterator(List<(Definition, Binding)> entries) { this.entries = entries; }

    public Definition Key => entries[position].Key;
    public object Current => entries[position].Binding;

    public bool MoveNext() => ++position < entries.Count;
    public void Reset() => position = -1;
}
