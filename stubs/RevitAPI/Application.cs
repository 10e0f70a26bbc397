// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices;

// The session. The host raises document events through the Raise methods.
public class Application
{
    public string VersionNumber { get; set; } = "2025";

    public string SharedParametersFilename { get; set; } = "";

    public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

    // Null when no file is set or the file does not exist.
    public DefinitionFile OpenSharedParameterFile() =>
        string.IsNullOrWhiteSpace(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
            ? null
            : DefinitionFile.Load(SharedParametersFilename);

    // Host side.
    public void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
}

// The session as seen by an add-in at startup; it shares the Application's state and events.
public class ControlledApplication
{
    private readonly Application application;

    public ControlledApplication(Application application) { this.application = application ?? throw new ArgumentNullException(nameof(application)); }

    public string VersionNumber => application.VersionNumber;

    public string SharedParametersFilename
    {
        get => application.SharedParametersFilename;
        set => application.SharedParametersFilename = value;
    }

    public event EventHandler<DocumentClosingEventArgs> DocumentClosing
    {
        add => application.DocumentClosing += value;
        remove => application.DocumentClosing -= value;
    }

    public DefinitionFile OpenSharedParameterFile() => application.OpenSharedParameterFile();
}
