using System.Threading;

namespace Valnonex.WorkProcess.Core.Processing
{
    /// <summary>
    /// The worker pool of a <see cref="WorkQueue"/>: runs each dispatched item; by default on a
    /// thread-pool thread.
    /// </summary>
    public class ProcessQueue
    {
        internal void Run(WaitCallback workItem)
        {
            Process(workItem);
        }

        protected virtual void Process(WaitCallback workItem)
        {
            ThreadPool.QueueUserWorkItem(workItem);
        }
    }
}
