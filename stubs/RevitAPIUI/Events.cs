// Stand-in for Revit's API (RevitAPIUI.dll), the host program: a plain in-memory model of the members this add-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

public class ViewActivatedEventArgs : EventArgs
{
    public ViewActivatedEventArgs(Document document, View currentActiveView, View previousActiveView)
    {
        Document = document;
        CurrentActiveView = currentActiveView;
        PreviousActiveView = previousActiveView;
    }

    public Document Document { get; }
    public View CurrentActiveView { get; }
    public View PreviousActiveView { get; }
}
