// Stand-in for Revit's API (RevitAPIUI.dll), the host program: a plain in-memory model of the members this add-in calls.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}

public interface IExternalCommandAvailability
{
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}

// Host side: built around an Application; the host sets ActiveUIDocument and raises ViewActivated.
// It owns the ribbon, which UIControlledApplication shares.
public class UIApplication
{
    internal const string AddInsTab = "Add-Ins";
    private readonly Dictionary<string, List<RibbonPanel>> tabs = new()
    {
        [AddInsTab] = new List<RibbonPanel>(),
        [nameof(Tab.Analyze)] = new List<RibbonPanel>(),
    };

    public UIApplication(Application application) { Application = application ?? throw new ArgumentNullException(nameof(application)); }

    public Application Application { get; }

    public UIDocument ActiveUIDocument { get; set; }

    public event EventHandler<ViewActivatedEventArgs> ViewActivated;

    public void CreateRibbonTab(string tabName)
    {
        // Unlike Revit, which refuses more than 20 custom tabs, this stub puts no limit on their
        // number.
        if (string.IsNullOrWhiteSpace(tabName) || tabs.ContainsKey(tabName)) throw new ArgumentException($"Cannot create tab '{tabName}'.", nameof(tabName));
        tabs.Add(tabName, new List<RibbonPanel>());
    }

    public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(AddInsTab, panelName);

    public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => CreateRibbonPanel(TabName(tab), panelName);

    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        var panels = Panels(tabName);
        if (string.IsNullOrWhiteSpace(panelName) || panels.Any(p => p.Name == panelName))
            throw new ArgumentException($"Cannot create panel '{panelName}' on tab '{tabName}'.", nameof(panelName));
        var panel = new RibbonPanel(panelName);
        panels.Add(panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels() => Panels(AddInsTab).ToList();

    public List<RibbonPanel> GetRibbonPanels(Tab tab) => Panels(TabName(tab)).ToList();

    public List<RibbonPanel> GetRibbonPanels(string tabName) => Panels(tabName).ToList();

    // Host side.
    public void RaiseViewActivated(Document document, View currentActiveView, View previousActiveView = null) =>
        ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, currentActiveView, previousActiveView));

    private List<RibbonPanel> Panels(string tabName) =>
        tabName != null && tabs.TryGetValue(tabName, out var panels) ? panels : throw new ArgumentException($"There is no tab '{tabName}'.", nameof(tabName));

    private static string TabName(Tab tab) => tab == Tab.AddIns ? AddInsTab : tab.ToString();
}

// What an add-in sees at startup: the ribbon and events of the UIApplication it wraps.
public class UIControlledApplication
{
    private readonly UIApplication uiApplication;

    public UIControlledApplication(UIApplication uiApplication)
    {
        this.uiApplication = uiApplication ?? throw new ArgumentNullException(nameof(uiApplication));
        ControlledApplication = new ControlledApplication(uiApplication.Application);
    }

    public ControlledApplication ControlledApplication { get; }

    // Host side: settable; the add-in's id.
    public AddInId ActiveAddInId { get; set; } = new(Guid.Empty);

    public event EventHandler<ViewActivatedEventArgs> ViewActivated
    {
        add => uiApplication.ViewActivated += value;
        remove => uiApplication.ViewActivated -= value;
    }

    public void CreateRibbonTab(string tabName) => uiApplication.CreateRibbonTab(tabName);
    public RibbonPanel CreateRibbonPanel(string panelName) => uiApplication.CreateRibbonPanel(panelName);
    public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => uiApplication.CreateRibbonPanel(tab, panelName);
    public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => uiApplication.CreateRibbonPanel(tabName, panelName);
    public List<RibbonPanel> GetRibbonPanels() => uiApplication.GetRibbonPanels();
    public List<RibbonPanel> GetRibbonPanels(Tab tab) => uiApplication.GetRibbonPanels(tab);
    public List<RibbonPanel> GetRibbonPanels(string tabName) => uiApplication.GetRibbonPanels(tabName);
}

public class UIDocument
{
    public UIDocument(Document document) { Document = document ?? throw new ArgumentNullException(nameof(document)); }

    public Document Document { get; }

    public Selection.Selection Selection { get; } = new();

    // Nothing to zoom to without a screen; the ids must exist in the document.
    public void ShowElements(ICollection<ElementId> elementIds)
    {
        if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
        if (elementIds.Any(id => Document.GetElement(id) == null)) throw new ArgumentException("An id is not an element of this document.", nameof(elementIds));
    }
}

// Host side: create one with the UIApplication the command runs in.
public class ExternalCommandData
{
    public UIApplication Application { get; set; }
}
