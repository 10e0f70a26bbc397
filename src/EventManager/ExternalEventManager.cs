/*
 * Funnels work from any thread into Revit's API context through one ExternalEvent. Callers enqueue
 * QueueItems under a lock and raise the event; when Revit calls Execute, the handler drains the
 * queue, running each item and storing a thrown exception on that item instead of stopping.
 * Callers wait on each item's Completed signal for the outcome.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Garriria.RevitPlugin.EventManager
{
    internal class ExternalEventManager : IExternalEventHandler, IExternalEventManager
    {
        protected string name;

        private readonly object syncLock = new object();
        private Queue<QueueItem> queueItems;
        private ExternalEvent currentEvent;
        private Dispatcher revitDispatcher;
        public AutoResetEvent NeedsExecution { get; set; }
        public ExternalEventManager(string name)
        {
            // Invoke in the enqueue methods targets whichever thread constructs the manager.
            revitDispatcher = Dispatcher.CurrentDispatcher;
            this.currentEvent = ExternalEvent.Create(this);
            this.name = name;
            queueItems = new Queue<QueueItem>();
        }

        public void EnqueueItems(IEnumerable<QueueItem> items)
        { lock (syncLock) { items.ToList().ForEach(X => queueItems.Enqueue(X)); } this.currentEvent.Raise(); revitDispatcher.Invoke(() => { }); }

        public void EnqueueItem(QueueItem item)
        {
            lock (syncLock)
            {
                queueItems.Enqueue(item);
            }
            this.currentEvent.Raise();
            // Raise only asks Revit to call Execute later; the empty Invoke blocks the caller
            // until the captured dispatcher has processed it.
            revitDispatcher.Invoke(() => { });
        }

        public void Execute(UIApplication app)
        {
            QueueItem item = null;
            lock (syncLock)
            {
                if (queueItems.Count > 0)
                {
                    item = queueItems.Dequeue();
                }
            }
            while (item != null)
            {
                try
                {
                    item.Execute(app);
                    item = null;
                }
                catch (Exception ex)
                {
                    item.SetError(ex);
                    item = null;
                }

                // The lock covers only dequeueing, so items enqueued while one runs are still
                // picked up in this same Execute call.
                lock (syncLock)
                {
                    if (queueItems.Count > 0)
                    {
                        item = queueItems.Dequeue();
                    }
                }
            }
        }

        public string GetName()
        {
            return name;
        }
    }
}
