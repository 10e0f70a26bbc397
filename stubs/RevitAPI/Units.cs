// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB;

public class ForgeTypeId : IEquatable<ForgeTypeId>
{
    public ForgeTypeId() : this("") { }
    public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

    public string TypeId { get; set; }

    public bool Empty() => string.IsNullOrEmpty(TypeId);

    // The id without its version suffix, e.g. "autodesk.unit.unit:millimeters".
    internal string BaseId
    {
        get
        {
            int dash = TypeId.LastIndexOf('-');
            return dash > TypeId.IndexOf(':') && dash > 0 ? TypeId.Substring(0, dash) : TypeId;
        }
    }

    public bool Equals(ForgeTypeId other) => other is not null && TypeId == other.TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId.GetHashCode();
    public override string ToString() => TypeId;
    public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
}

public static class SpecTypeId
{
    public static ForgeTypeId Length => new("autodesk.spec.aec:length-2.0.0");
    public static ForgeTypeId Number => new("autodesk.spec.aec:number-2.0.0");

    public static class String
    {
        public static ForgeTypeId Text => new("autodesk.spec:spec.string-2.0.0");
    }

    public static class Int
    {
        public static ForgeTypeId Integer => new("autodesk.spec:spec.int64-2.0.0");
    }
}

public static class UnitTypeId
{
    public static ForgeTypeId Feet => new("autodesk.unit.unit:feet-1.0.1");
    public static ForgeTypeId Meters => new("autodesk.unit.unit:meters-1.0.1");
    public static ForgeTypeId Centimeters => new("autodesk.unit.unit:centimeters-1.0.1");
    public static ForgeTypeId Millimeters => new("autodesk.unit.unit:millimeters-1.0.1");
}

// Measurable specs, their units (first one is the internal unit, then the display default),
// how many units make one internal unit, and each unit's symbol.
internal static class UnitTable
{
    internal record Unit(string Id, double PerInternal, string Symbol);

    private static readonly Dictionary<string, Unit[]> specs = new()
    {
        ["autodesk.spec.aec:length"] = new[]
        {
            new Unit("autodesk.unit.unit:feet-1.0.1", 1.0, "ft"),
            new Unit("autodesk.unit.unit:millimeters-1.0.1", 304.8, "mm"),
            new Unit("autodesk.unit.unit:centimeters-1.0.1", 30.48, "cm"),
            new Unit("autodesk.unit.unit:meters-1.0.1", 0.3048, "m"),
            new Unit("autodesk.unit.unit:inches-1.0.1", 12.0, "in"),
        },
        ["autodesk.spec.aec:number"] = new[] { new Unit("autodesk.unit.unit:general-1.0.1", 1.0, null) },
    };

    internal static Unit[] UnitsOf(ForgeTypeId spec) =>
        spec != null && specs.TryGetValue(spec.BaseId, out var units) ? units : null;

    internal static Unit Find(ForgeTypeId unit) =>
        unit == null ? null : specs.Values.SelectMany(u => u).FirstOrDefault(u => new ForgeTypeId(u.Id).BaseId == unit.BaseId);

    internal static Unit FindSymbol(ForgeTypeId symbol) =>
        symbol == null ? null : specs.Values.SelectMany(u => u).FirstOrDefault(u => u.Symbol != null && SymbolId(u) == symbol.TypeId);

    internal static string SymbolId(Unit unit) => $"autodesk.unit.symbol:{unit.Symbol}-1.0.1";

    internal static Unit DisplayUnit(ForgeTypeId spec)
    {
        var units = UnitsOf(spec);
        return units == null ? null : units.Length > 1 ? units[1] : units[0];
    }

    internal static bool IsValidUnitFor(ForgeTypeId spec, ForgeTypeId unit)
    {
        var units = UnitsOf(spec);
        return units != null && unit != null && units.Any(u => new ForgeTypeId(u.Id).BaseId == unit.BaseId);
    }

    internal static StorageType StorageFor(ForgeTypeId spec)
    {
        string id = spec?.TypeId ?? "";
        if (id.StartsWith("autodesk.spec:spec.string")) return StorageType.String;
        if (id.StartsWith("autodesk.spec:spec.int") || id.StartsWith("autodesk.spec:spec.bool")) return StorageType.Integer;
        if (id.StartsWith("autodesk.spec.aec:reference") || id.StartsWith("autodesk.revit.category")) return StorageType.ElementId;
        return StorageType.Double;
    }
}

public static class UnitUtils
{
    public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Require(unitTypeId).PerInternal;

    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Require(unitTypeId).PerInternal;

    /// <summary>
    /// Only the length and number specs are in this stub's table, so only these two count as
    /// measurable here, unlike Revit, which also has area, volume, angle and many other measurable
    /// specs. Any other spec is not measurable here.
    /// </summary>
    public static bool IsMeasurableSpec(ForgeTypeId specTypeId) => UnitTable.UnitsOf(specTypeId) != null;

    public static IList<ForgeTypeId> GetValidUnits(ForgeTypeId specTypeId)
    {
        var units = UnitTable.UnitsOf(specTypeId) ?? throw new ArgumentException($"'{specTypeId}' is not a measurable spec.");
        return units.Select(u => new ForgeTypeId(u.Id)).ToList();
    }

    private static UnitTable.Unit Require(ForgeTypeId unitTypeId) =>
        UnitTable.Find(unitTypeId) ?? throw new ArgumentException($"'{unitTypeId}' is not a known unit.");
}

public class FormatOptions
{
    // Every unit can also be shown without a symbol, given as an empty id.
    public static IList<ForgeTypeId> GetValidSymbols(ForgeTypeId unitTypeId)
    {
        var result = new List<ForgeTypeId> { new() };
        var unit = UnitTable.Find(unitTypeId);
        if (unit?.Symbol != null) result.Add(new ForgeTypeId(UnitTable.SymbolId(unit)));
        return result;
    }
}

public static class LabelUtils
{
    public static string GetLabelForSymbol(ForgeTypeId symbolTypeId) => UnitTable.FindSymbol(symbolTypeId)?.Symbol ?? "";

    /// <summary>
    /// Revit gives a localized display label for each group, such as "Identity Data"; this stub
    /// only capitalizes the last segment of the id. For example,
    /// "autodesk.parameter.group:identityData-1.0.0" gives "IdentityData".
    /// </summary>
    public static string GetLabelForGroup(ForgeTypeId groupTypeId)
    {
        if (groupTypeId == null || groupTypeId.Empty()) return "Other";
        string name = groupTypeId.BaseId;
        name = name.Substring(name.LastIndexOf(':') + 1);
        return name.Length == 0 ? "Other" : char.ToUpperInvariant(name[0]) + name.Substring(1);
    }
}
