// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB.Mechanical;

// The add-in imports this namespace but uses none of its types.
internal static class NamespaceAnchor { }
