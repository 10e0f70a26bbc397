// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.Exceptions;

// Thrown when a document is changed while no transaction is started.
public class ModificationOutsideTransactionException : InvalidOperationException
{
    public ModificationOutsideTransactionException()
        : base("Attempt to modify the model outside of transaction.") { }
}
