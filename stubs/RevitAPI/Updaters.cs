// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.DB;

public class AddInId : IEquatable<AddInId>
{
    private readonly Guid guid;

    public AddInId(Guid guid) { this.guid = guid; }

    public Guid GetGUID() => guid;

    public bool Equals(AddInId other) => other is not null && guid == other.guid;
    public override bool Equals(object obj) => Equals(obj as AddInId);
    public override int GetHashCode() => guid.GetHashCode();
}

public class UpdaterId : IEquatable<UpdaterId>
{
    private readonly AddInId addInId;
    private readonly Guid guid;

    public UpdaterId(AddInId addInId, Guid guid)
    {
        this.addInId = addInId;
        this.guid = guid;
    }

    public AddInId GetAddInId() => addInId;
    public Guid GetGUID() => guid;

    public bool Equals(UpdaterId other) => other is not null && guid == other.guid && Equals(addInId, other.addInId);
    public override bool Equals(object obj) => Equals(obj as UpdaterId);
    public override int GetHashCode() => guid.GetHashCode();
}

public class FailureDefinitionId
{
    public FailureDefinitionId(Guid guid) { Guid = guid; }

    public Guid Guid { get; }
}

public class ChangeType
{
    internal static readonly ChangeType ElementDeletion = new();

    private ChangeType() { }
}

public interface IUpdater
{
    void Execute(UpdaterData data);
    string GetAdditionalInformation();
    ChangePriority GetChangePriority();
    UpdaterId GetUpdaterId();
    string GetUpdaterName();
}

public class UpdaterData
{
    private readonly Document document;
    private readonly List<ElementId> deleted;

    internal UpdaterData(Document document, List<ElementId> deleted)
    {
        this.document = document;
        this.deleted = deleted;
    }

    public Document GetDocument() => document;
    public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
    /// <summary>
    /// These two lists are always empty in this stub, unlike Revit, which lists the added and
    /// modified elements that matched the updater's triggers.
    /// </summary>
    public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>();
    public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>();
}

// Process-wide, like the host's session. Only deletion triggers are fired (by Document.Delete).
public static class UpdaterRegistry
{
    private static readonly List<IUpdater> updaters = new();
    private static readonly List<(UpdaterId Id, ElementFilter Filter, ChangeType Change)> triggers = new();

    public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);

    public static void RegisterUpdater(IUpdater updater, bool isOptional)
    {
        if (updater == null) throw new ArgumentNullException(nameof(updater));
        lock (updaters)
        {
            if (updaters.Any(u => u.GetUpdaterId().Equals(updater.GetUpdaterId())))
                throw new InvalidOperationException($"Updater '{updater.GetUpdaterName()}' is already registered.");
            updaters.Add(updater);
        }
    }

    public static bool IsUpdaterRegistered(UpdaterId id)
    {
        lock (updaters) return updaters.Any(u => u.GetUpdaterId().Equals(id));
    }

    public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
    {
        if (filter == null || change == null) throw new ArgumentNullException(filter == null ? nameof(filter) : nameof(change));
        lock (updaters)
        {
            if (!updaters.Any(u => u.GetUpdaterId().Equals(id))) throw new ArgumentException("The updater is not registered.", nameof(id));
            triggers.Add((id, filter, change));
        }
    }

    public static void RemoveAllTriggers(UpdaterId id)
    {
        lock (updaters) triggers.RemoveAll(t => t.Id.Equals(id));
    }

    public static void UnregisterUpdater(UpdaterId id)
    {
        lock (updaters)
        {
            if (updaters.RemoveAll(u => u.GetUpdaterId().Equals(id)) == 0) throw new ArgumentException("The updater is not registered.", nameof(id));
            triggers.RemoveAll(t => t.Id.Equals(id));
        }
    }

    internal static void NotifyDeleted(Document document, IList<Element> deletedElements)
    {
        List<(IUpdater Updater, List<ElementId> Ids)> calls;
        lock (updaters)
        {
            calls = updaters
                .Select(u => (u, deletedElements
                    .Where(e => triggers.Any(t => t.Id.Equals(u.GetUpdaterId()) && t.Change == ChangeType.ElementDeletion && t.Filter.PassesFilter(e)))
                    .Select(e => e.Id).ToList()))
                .Where(c => c.Item2.Count > 0)
                .ToList();
        }
        // Updaters run at once here, inside the deleting call, whereas Revit runs them at the end
        // of the transaction, before it commits.
        foreach (var (updater, ids) in calls) updater.Execute(new UpdaterData(document, ids));
    }
}
