using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin.EventManager;

namespace Garriria.RevitPlugin.Tests;

/// <summary>
/// Plays Revit's part for the tests: the services registered once as AddinBase registers them
/// (less those that need WPF), and documents with wall, floor and ceiling types and walls.
/// </summary>
internal static class RevitHost
{
    public static UIApplication UiApp { get; }

    public static UIControlledApplication Controlled { get; }

    public static string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "garriria-tests-" + Guid.NewGuid().ToString("N"));

    static RevitHost()
    {
        UiApp = new UIApplication(new Application());
        Controlled = new UIControlledApplication(UiApp);
        new AddinBase().RegisterServices(Controlled, DataFolder);
        ServiceLocator.Instance.RegisterServiceByInstance<IExternalEventManager>(new SyncEventManager());
    }

    /// <summary>
    /// A new document, active and tracked by the entity guards, with the types "Wall 100",
    /// "Floor 200" and "Ceiling 50" (one layer each) and two walls of the wall type.
    /// </summary>
    public static Document OpenDocument()
    {
        var doc = new Document("Test");
        using (var t = new Transaction(doc, "setup"))
        {
            t.Start();
            var wallType = AddType(doc, new WallType { Name = "Wall 100" }, 100);
            AddType(doc, new FloorType { Name = "Floor 200" }, 200);
            AddType(doc, new CeilingType { Name = "Ceiling 50" }, 50);
            AddWall(doc, wallType, 3000, 5000);
            AddWall(doc, wallType, 2500, 4000);
            t.Commit();
        }
        var view = doc.AddElement(new Autodesk.Revit.DB.View());
        UiApp.ActiveUIDocument = new UIDocument(doc);
        UiApp.RaiseViewActivated(doc, view);
        return doc;
    }

    public static Wall AddWall(Document doc, ElementType type, double heightMm, double lengthMm)
    {
        var wall = doc.AddElement(new Wall());
        wall.ChangeTypeId(type.Id);
        wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(Mm(heightMm));
        wall.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).Store(Mm(lengthMm));
        return wall;
    }

    public static ElementType TypeNamed(Document doc, string name) =>
        new FilteredElementCollector(doc).WhereElementIsElementType().OfType<ElementType>().Single(X => X.Name == name);

    public static double Mm(double value) => UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Millimeters);

    private static T AddType<T>(Document doc, T type, double widthMm) where T : HostObjAttributes
    {
        doc.AddElement(type);
        type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
        {
            new CompoundStructureLayer(Mm(widthMm), MaterialFunctionAssignment.Structure, ElementId.InvalidElementId),
        }));
        return type;
    }
}

/// <summary>
/// Runs each queued item at once against the host's UIApplication, recording a failure on the
/// item as ExternalEventManager.Execute does.
/// </summary>
internal class SyncEventManager : IExternalEventManager
{
    public void EnqueueItem(QueueItem item)
    {
        try
        {
            item.Execute(RevitHost.UiApp);
        }
        catch (Exception ex)
        {
            item.SetError(ex);
        }
    }
}
