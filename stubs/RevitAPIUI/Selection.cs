// Stand-in for Revit's API (RevitAPIUI.dll), the host program: a plain in-memory model of the members this add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection;

public class Selection
{
    private List<ElementId> selected = new();

    public ICollection<ElementId> GetElementIds() => selected.ToList();

    public void SetElementIds(ICollection<ElementId> elementIds) =>
        selected = (elementIds ?? throw new ArgumentNullException(nameof(elementIds))).Distinct().ToList();
}
