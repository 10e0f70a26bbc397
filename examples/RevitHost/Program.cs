// Plays Revit's part with the stand-in: starts the add-in as its manifest asks, opens a small
// document, activates a view and runs the command of the ribbon button named on the command line.
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Garriria.RevitPlugin;

var buttonName = args.Length > 0 ? args[0] : "Neutraal";
var uiApp = new UIApplication(new Application());
var addin = new AddinBase();
addin.OnStartup(new UIControlledApplication(uiApp));

var doc = new Document("Example");
using (var t = new Transaction(doc, "Example types"))
{
    t.Start();
    foreach (var (type, width) in new (HostObjAttributes, double)[] { (new WallType { Name = "Wall 100" }, 100), (new FloorType { Name = "Floor 200" }, 200), (new CeilingType { Name = "Ceiling 50" }, 50) })
    {
        doc.AddElement(type).SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
        {
            new(UnitUtils.ConvertToInternalUnits(width, UnitTypeId.Millimeters), MaterialFunctionAssignment.Structure, ElementId.InvalidElementId),
        }));
    }
    doc.ProjectInformation.Name = "Example project";
    t.Commit();
}
uiApp.ActiveUIDocument = new UIDocument(doc);
uiApp.RaiseViewActivated(doc, doc.AddElement(new View()));

var button = uiApp.GetRibbonPanels(Tab.AddIns).SelectMany(X => X.GetItems()).OfType<PushButton>().FirstOrDefault(X => X.Name == buttonName)
    ?? throw new ArgumentException($"No ribbon button named {buttonName}");
var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
var message = "";
var result = command.Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet());
ExternalEvent.ExecutePendingEvents(uiApp);
Console.WriteLine($"{buttonName}: {result} {message}");
addin.OnShutdown(new UIControlledApplication(uiApp));
