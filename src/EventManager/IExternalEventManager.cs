/*
 * Exposes a single operation: adding a QueueItem to an event queue.
 */
namespace Garriria.RevitPlugin.EventManager
{
    internal interface IExternalEventManager
    {
        void EnqueueItem(QueueItem item);
    }
}
