using Valnonex.WorkProcess.Core.Processing;

namespace Valnonex.WorkProcess.Core.Execution
{
    /// <summary>
    /// Runs the registered work queues: a queue runs its items once registered.
    /// </summary>
    public interface IWorkExecutionProvider
    {
        void RegisterQueue(WorkQueue queue);
    }
}
