/*
 * Runs a dedicated STA thread with its own WPF dispatcher loop, so work can be sent to it through
 * a SynchronizationContext. The constructor blocks until that thread's dispatcher exists. Context
 * is then fetched once, on first read, by queuing a callback onto the thread and waiting for it,
 * and is cached afterwards. Dispose shuts the dispatcher down and waits for the thread to end.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;

namespace Garriria.RevitPlugin.Utils
{
    class ThreadDispatcher : IThreadDispatcher, IDisposable
    {
        private Thread dispatchedThread;
        private SynchronizationContext context;

        public ThreadDispatcher()
        {
            // The new thread makes its dispatcher before it runs it, and the constructor waits for
            // that, so Dispatcher.FromThread never returns null afterwards.
            var dispatcherCreated = new ManualResetEventSlim();
            this.dispatchedThread = new Thread(x => { _ = Dispatcher.CurrentDispatcher; dispatcherCreated.Set(); Dispatcher.Run(); });
            this.dispatchedThread.CurrentCulture = new CultureInfo("fr-FR");
            // WPF objects need an STA thread, and the apartment state can only be set before
            // Start.
            this.dispatchedThread.SetApartmentState(ApartmentState.STA);
            this.dispatchedThread.Start();
            dispatcherCreated.Wait();
        }
        public SynchronizationContext Context
        {
            get
            {
                if (this.context != null)
                {
                    return this.context;
                }

                // On the first read, the caller blocks on the event until the dispatcher thread
                // has run the callback and stored its context through the setter. Later reads
                // return the cached value.
                var dispatcher = Dispatcher.FromThread(this.dispatchedThread);
                AutoResetEvent resetEvent = new AutoResetEvent(false);

                dispatcher.BeginInvoke(new System.Action<object>(x =>
                {
                    var contextRead = x as AutoResetEvent;
                    // Inside a dispatcher callback, Current is the context that the dispatcher
                    // installed for its own thread.
                    this.Context = SynchronizationContext.Current;
                    contextRead.Set();
                }), resetEvent);

                resetEvent.WaitOne();

                return this.context;
            }
            set
            {
                this.context = value;
            }
        }

        public void Dispose()
        {
            if (this.dispatchedThread != null)
            {
                // InvokeShutdown makes Dispatcher.Run return, so the thread ends and Join
                // completes. Setting the field to null turns a second Dispose into a no-op.
                Dispatcher.FromThread(this.dispatchedThread).InvokeShutdown();
                this.dispatchedThread.Join();
                this.dispatchedThread = null;
            }
        }
    }
}
