// Stand-in for Revit's API (RevitAPI.dll), the host program: a plain in-memory model of the members this add-in calls.
using System.Collections;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB;

// Elements by id; writes are only allowed while a transaction is started, and every write keeps an
// undo step so a rolled-back transaction restores the earlier state.
public class Document
{
    private readonly Dictionary<ElementId, Element> elements = new();
    private int nextId = 1;
    private Transaction openTransaction;

    /// <summary>
    /// Revit's Document has no public constructor, because documents come from the Application.
    /// Here any caller can build one, and it starts with a project information element and an
    /// energy settings element.
    /// </summary>
    public Document(string title = "Project1")
    {
        Title = title;
        Settings = new DocumentSettings();
        ParameterBindings = new BindingMap(this);
        ProjectInformation = AddElement(new ProjectInfo { Name = title });
        AddElement(new EnergyDataSettings());
    }

    public string Title { get; set; }
    public ProjectInfo ProjectInformation { get; }
    public DocumentSettings Settings { get; }
    public BindingMap ParameterBindings { get; }
    public bool IsModifiable => openTransaction != null;

    public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out var element) ? element : null;

    // Removes the element, then runs the updaters with a deletion trigger that matches it.
    public ICollection<ElementId> Delete(ElementId elementId)
    {
        EnsureModifiable();
        var element = GetElement(elementId) ?? throw new ArgumentException($"Element {elementId} is not in this document.");
        elements.Remove(elementId);
        Journal(() => elements.Add(element.Id, element));
        UpdaterRegistry.NotifyDeleted(this, new[] { element });
        // Only the given id comes back here. Revit's Delete also returns the ids of elements
        // removed along with it, such as elements that depend on the deleted one.
        return new List<ElementId> { elementId };
    }

    // Host side: adds an element built outside the document, without a transaction. The category
    // defaults to the one of the element's class.
    public T AddElement<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID) where T : Element
    {
        Register(element, category == BuiltInCategory.INVALID ? null : category);
        return element;
    }

    internal void Register(Element element, BuiltInCategory? category)
    {
        if (element.Document != null) throw new ArgumentException("The element already belongs to a document.");
        element.Id = new ElementId(nextId++);
        element.Document = this;
        element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
        var builtIn = category ?? element.Category?.BuiltInCategory ?? element.DefaultCategory;
        element.Category = builtIn == BuiltInCategory.INVALID ? null : Settings.Categories.Get(builtIn);
        elements.Add(element.Id, element);
        Journal(() => elements.Remove(element.Id));
    }

    internal IEnumerable<Element> AllElements => elements.Values.OrderBy(e => e.Id).ToList();

    internal void EnsureModifiable()
    {
        if (!IsModifiable) throw new ModificationOutsideTransactionException();
    }

    internal void Journal(Action undo) => openTransaction?.UndoSteps.Add(undo);

    internal void Begin(Transaction transaction)
    {
        if (openTransaction != null) throw new InvalidOperationException("Another transaction is already started in this document.");
        openTransaction = transaction;
    }

    internal void End(Transaction transaction)
    {
        if (openTransaction == transaction) openTransaction = null;
    }
}

// Named DocumentSettings here: a type named Settings would clash with the add-in's own Properties.Settings.
public class DocumentSettings
{
    public Categories Categories { get; } = new();
}

public class Categories : IEnumerable
{
    private readonly Dictionary<BuiltInCategory, Category> categories = Enum.GetValues<BuiltInCategory>()
        .Where(c => c != BuiltInCategory.INVALID)
        .ToDictionary(c => c, c => new Category(c));

    public IEnumerator GetEnumerator() => categories.Values.GetEnumerator();

    internal Category Get(BuiltInCategory category) => categories.TryGetValue(category, out var found) ? found : null;
}

public class Transaction : IDisposable
{
    private readonly Document document;
    private readonly string name;
    private TransactionStatus status = TransactionStatus.Uninitialized;

    public Transaction(Document document, string name)
    {
        this.document = document ?? throw new ArgumentNullException(nameof(document));
        this.name = name;
    }

    internal List<Action> UndoSteps { get; } = new();

    public TransactionStatus GetStatus() => status;

    public TransactionStatus Start()
    {
        if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The transaction has already been started.");
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("The transaction has no name.");
        document.Begin(this);
        return status = TransactionStatus.Started;
    }

    /// <summary>
    /// Commit always succeeds here. Revit's Commit also runs regeneration and failure handling, and
    /// it can end with another status, such as RolledBack when errors remain.
    /// </summary>
    public TransactionStatus Commit()
    {
        if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
        document.End(this);
        UndoSteps.Clear();
        return status = TransactionStatus.Committed;
    }

    public TransactionStatus RollBack()
    {
        if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
        for (int i = UndoSteps.Count - 1; i >= 0; i--) UndoSteps[i]();
        UndoSteps.Clear();
        document.End(this);
        return status = TransactionStatus.RolledBack;
    }

    // An uncommitted transaction is rolled back when disposed.
    public void Dispose()
    {
        if (status == TransactionStatus.Started) RollBack();
    }
}

public class FilteredElementCollector : IEnumerable<Element>
{
    private readonly Document document;
    private readonly List<Func<Element, bool>> filters = new();

    public FilteredElementCollector(Document document)
    {
        this.document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.BuiltInCategory == category);
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category != null && e.Category.Id == categoryId);
    /// <summary>
    /// Any class is matched by an instance test here. Revit throws for classes it cannot filter
    /// natively, such as Room, which must be gathered through a category or another filter.
    /// </summary>
    public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
    public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

    public IList<Element> ToElements() => this.ToList();
    public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
    public Element FirstElement() => this.FirstOrDefault();

    /// <summary>
    /// A collector with no filter yields every element here, whereas Revit throws when a collector
    /// is iterated before any filter is applied.
    /// </summary>
    public IEnumerator<Element> GetEnumerator() => document.AllElements.Where(e => filters.All(f => f(e))).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private FilteredElementCollector Where(Func<Element, bool> filter)
    {
        filters.Add(filter);
        return this;
    }
}

public abstract class ElementFilter
{
    public abstract bool PassesFilter(Element element);
}

// Passes elements of the class or of classes derived from it.
public class ElementClassFilter : ElementFilter
{
    public ElementClassFilter(Type type) { ElementClass = type ?? throw new ArgumentNullException(nameof(type)); }

    public Type ElementClass { get; }

    public override bool PassesFilter(Element element) => element != null && ElementClass.IsInstanceOfType(element);
}
