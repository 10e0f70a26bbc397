// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB;

public class CompoundStructureLayer
{
    public CompoundStructureLayer() { }

    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
        Width = width;
        Function = function;
        MaterialId = materialId;
    }

    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    public bool LayerCapFlag { get; set; }

    internal CompoundStructureLayer Copy() => (CompoundStructureLayer)MemberwiseClone();
}

// Layers run from the exterior side to the interior side; the exterior shell is the first layers,
// the interior shell the last ones, and the core lies between.
public class CompoundStructure
{
    private List<CompoundStructureLayer> layers = new();
    private int exteriorShellLayers;
    private int interiorShellLayers;

    private CompoundStructure() { }

    public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
    {
        var structure = new CompoundStructure();
        structure.SetLayers(layers);
        return structure;
    }

    public int LayerCount => layers.Count;
    public EndCapCondition EndCap { get; set; }
    public OpeningWrappingCondition OpeningWrapping { get; set; }

    public IList<CompoundStructureLayer> GetLayers() => layers.Select(l => l.Copy()).ToList();

    public void SetLayers(IList<CompoundStructureLayer> layers)
    {
        if (layers == null) throw new ArgumentNullException(nameof(layers));
        if (layers.Any(l => l == null || l.Width < 0)) throw new ArgumentException("Layers must exist and have a width of zero or more.", nameof(layers));
        this.layers = layers.Select(l => l.Copy()).ToList();
        exteriorShellLayers = interiorShellLayers = 0;
    }

    public double GetWidth() => layers.Sum(l => l.Width);

    public int GetNumberOfShellLayers(ShellLayerType shellLayerType) =>
        shellLayerType == ShellLayerType.Exterior ? exteriorShellLayers : interiorShellLayers;

    // At least one layer must stay in the core.
    public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
    {
        int other = shellLayerType == ShellLayerType.Exterior ? interiorShellLayers : exteriorShellLayers;
        if (numLayers < 0 || numLayers + other >= layers.Count)
            throw new ArgumentException($"{numLayers} {shellLayerType} shell layers leave no core layer.", nameof(numLayers));
        if (shellLayerType == ShellLayerType.Exterior) exteriorShellLayers = numLayers;
        else interiorShellLayers = numLayers;
    }

    public int GetFirstCoreLayerIndex() => exteriorShellLayers;
    public int GetLastCoreLayerIndex() => layers.Count - interiorShellLayers - 1;

    internal CompoundStructure Copy()
    {
        var copy = (CompoundStructure)MemberwiseClone();
        copy.layers = layers.Select(l => l.Copy()).ToList();
        return copy;
    }
}
