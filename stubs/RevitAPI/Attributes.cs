// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.Attributes;

public enum TransactionMode { Manual, ReadOnly }

[AttributeUsage(AttributeTargets.Class)]
public class TransactionAttribute : Attribute
{
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }

    public TransactionMode Mode { get; }
}
