// Stand-in for Revit's API (RevitAPIUI.dll), the host program: a plain in-memory model of the members this add-in calls.
namespace Autodesk.Revit.UI;

public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

public interface IExternalEventHandler
{
    void Execute(UIApplication app);
    string GetName();
}

// Raise only queues the event; the host runs the queue with ExecutePendingEvents, as the host
// program would when idle. Raising an event that is still queued returns Pending.
public class ExternalEvent : IDisposable
{
    private static readonly List<ExternalEvent> queue = new();
    private readonly IExternalEventHandler handler;
    private bool disposed;

    private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

    public static ExternalEvent Create(IExternalEventHandler handler) =>
        new(handler ?? throw new ArgumentNullException(nameof(handler)));

    public bool IsPending
    {
        get { lock (queue) return queue.Contains(this); }
    }

    public ExternalEventRequest Raise()
    {
        lock (queue)
        {
            if (disposed) return ExternalEventRequest.Denied;
            if (queue.Contains(this)) return ExternalEventRequest.Pending;
            queue.Add(this);
            Monitor.PulseAll(queue);
            return ExternalEventRequest.Accepted;
        }
    }

    public void Dispose()
    {
        lock (queue)
        {
            disposed = true;
            queue.Remove(this);
        }
    }

    // Host side: number of raised events not yet executed.
    public static int PendingCount
    {
        get { lock (queue) return queue.Count; }
    }

    // Host side: calls Execute(application) on each queued handler once, in raise order, on the
    // calling thread, and returns how many ran. Events raised meanwhile wait for the next call.
    public static int ExecutePendingEvents(UIApplication application)
    {
        List<ExternalEvent> due;
        lock (queue)
        {
            due = queue.ToList();
            queue.Clear();
        }
        foreach (var externalEvent in due) externalEvent.handler.Execute(application);
        return due.Count;
    }

    // Host side: waits until an event is raised or the timeout passes; true if one is queued.
    public static bool WaitForPendingEvent(TimeSpan timeout)
    {
        lock (queue) return queue.Count > 0 || Monitor.Wait(queue, timeout) && queue.Count > 0;
    }
}
