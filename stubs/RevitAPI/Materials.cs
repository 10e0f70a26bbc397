// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB;

// Carries the colour, structural-asset text and thermal conductivity parameters the add-in writes.
public class Material : Element
{
    public Material()
    {
        AddParameter(BuiltInParameter.MATERIAL_PARAM_COLOR, StorageType.Integer, SpecTypeId.Int.Integer);
        AddParameter(BuiltInParameter.STRUCTURAL_ASSET_CLASS, StorageType.String, SpecTypeId.String.Text);
        AddParameter(BuiltInParameter.STRUCTURAL_ASSET_NAME, StorageType.String, SpecTypeId.String.Text);
        AddParameter(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE_TEXT, StorageType.String, SpecTypeId.String.Text);
        AddParameter(BuiltInParameter.PHY_MATERIAL_PARAM_THERMAL_CONDUCT, StorageType.Double, SpecTypeId.Number);
    }

    protected internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Materials;

    public ElementId StructuralAssetId { get; private set; } = ElementId.InvalidElementId;
    public ElementId ThermalAssetId { get; private set; } = ElementId.InvalidElementId;

    public static ElementId Create(Document document, string name)
    {
        if (document == null) throw new ArgumentNullException(nameof(document));
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("The name must not be empty.", nameof(name));
        document.EnsureModifiable();
        if (document.AllElements.OfType<Material>().Any(m => m.Name == name))
            throw new ArgumentException($"A material named '{name}' already exists.", nameof(name));
        var material = new Material { Name = name };
        document.Register(material, null);
        return material.Id;
    }

    public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
    {
        if (Document?.GetElement(propertySetId) is not PropertySetElement)
            throw new ArgumentException("The id is not a property set element of this document.", nameof(propertySetId));
        Document.EnsureModifiable();
        var (oldStructural, oldThermal) = (StructuralAssetId, ThermalAssetId);
        Document.Journal(() => (StructuralAssetId, ThermalAssetId) = (oldStructural, oldThermal));
        if (aspect == MaterialAspect.Thermal) ThermalAssetId = propertySetId;
        else StructuralAssetId = propertySetId;
    }
}

public class PropertySetElement : Element
{
    private ThermalAsset thermalAsset;

    /// <summary>
    /// Revit also has a structural-asset overload of Create and GetStructuralAsset; here a property
    /// set only ever carries a thermal asset, though SetMaterialAspectByPropertySet still accepts
    /// it for the structural aspect.
    /// </summary>
    public static PropertySetElement Create(Document document, ThermalAsset thermalAsset)
    {
        if (document == null) throw new ArgumentNullException(nameof(document));
        if (thermalAsset == null) throw new ArgumentNullException(nameof(thermalAsset));
        document.EnsureModifiable();
        var element = new PropertySetElement { Name = thermalAsset.Name, thermalAsset = thermalAsset };
        document.Register(element, null);
        return element;
    }

    public ThermalAsset GetThermalAsset() => thermalAsset;
}

public class ThermalAsset
{
    public ThermalAsset(string name, ThermalMaterialType type)
    {
        Name = name;
        ThermalMaterialType = type;
    }

    public string Name { get; set; }
    public ThermalMaterialType ThermalMaterialType { get; }
    public double ThermalConductivity { get; set; }
}
