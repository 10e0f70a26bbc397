/*
 * Reads and writes one T stored in a Document; T must have a public parameterless constructor.
 */
namespace Garriria.RevitPlugin.Utils.EntityGuards
{
    using Autodesk.Revit.DB;

    public interface IEntityGuard<T> where T : class, new()
    {
        T GetEntity(Document doc);

        void SetEntity(T entity, Document doc);
    }
}
