/*
 * Exposes a SynchronizationContext that callers Send or Post work to, plus Dispose.
 */
namespace Garriria.RevitPlugin.Utils
{
    using System.Threading;

    public interface IThreadDispatcher
    {
        SynchronizationContext Context { get; }

        void Dispose();
    }
}
