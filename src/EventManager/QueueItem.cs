/*
 * Base for work units run by ExternalEventManager: Execute does the work and signals Completed, or
 * the manager calls SetError, which stores the exception and signals. The waiting thread then
 * calls ReThrowIfNeeded and, for QueueItemFunction, reads Result.
 */
using Autodesk.Revit.UI;
using System;
using System.Threading;

namespace Garriria.RevitPlugin.EventManager
{
    internal abstract class QueueItem
    {
        /// <summary>
        /// AutoResetEvent starts unsignalled and releases one waiter per Set, so each item suits a
        /// single waiting thread.
        /// </summary>
        public AutoResetEvent Completed { get; set; }
        Exception exception;

        public QueueItem()
        {
            Completed = new AutoResetEvent(false);
        }

        public abstract void Execute(UIApplication application);

        internal void SetError(Exception ex)
        {
            exception = ex;
            Completed.Set();
        }

        public void ReThrowIfNeeded()
        {
            if (exception != null)
            {
                throw exception;
            }
        }
    }

    internal class QueueItemAction : QueueItem
    {
        public Action<UIApplication> ActionToExecute { get; set; }

        public override void Execute(UIApplication application)
        {
            ActionToExecute.Invoke(application);
            Completed.Set();
        }
    }

    internal class QueueItemFunction<T1> : QueueItem
    {
        public Func<UIApplication, T1> FunctionToExecute { get; set; }
        public T1 Result { get; set; }

        public override void Execute(UIApplication application)
        {
            Result = FunctionToExecute.Invoke(application);
            Completed.Set();
        }
    }
}
