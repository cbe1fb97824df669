using System;
using System.Collections.Generic;
using Valnonex.WorkProcess.Core.Processing;

namespace Valnonex.WorkProcess.Core.Execution
{
    /// <summary>
    /// In-process execution: a registered queue starts running its items (and those stored
    /// before) at once.
    /// </summary>
    public class WorkExecutionProvider : IWorkExecutionProvider
    {
        private readonly List<WorkQueue> _queues = new List<WorkQueue>();

        public void RegisterQueue(WorkQueue queue)
        {
            if (queue == null)
                throw new ArgumentNullException(nameof(queue));
            lock (_queues)
            {
                if (_queues.Contains(queue))
                    return;
                _queues.Add(queue);
            }
            queue.Start();
        }
    }
}
