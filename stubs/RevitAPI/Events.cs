// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB.Events;

public class DocumentClosingEventArgs : EventArgs
{
    public DocumentClosingEventArgs(Document document) { Document = document; }

    public Document Document { get; }
}
