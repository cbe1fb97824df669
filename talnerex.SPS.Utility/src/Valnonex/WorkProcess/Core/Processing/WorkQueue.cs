using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Common;

namespace Valnonex.WorkProcess.Core.Processing
{
    /// <summary>
    /// Runs work items through its <see cref="WorkerPool"/>, at most <see cref="ConcurrentLimit"/>
    /// at a time, higher priority first. Items wait until the queue is registered with the work
    /// execution provider (see Execution.IWorkExecutionProvider).
    /// </summary>
    public class WorkQueue
    {
        private static readonly ILog _log = LogFactory.GetLog(typeof(WorkQueue));

        private readonly object _sync = new object();
        private readonly List<IWorkItem> _waiting = new List<IWorkItem>();
        private readonly HashSet<Guid> _runningIds = new HashSet<Guid>();
        private int _running;
        private bool _started;
        private ProcessQueue _workerPool = new ProcessQueue();
        private int _concurrentLimit = Math.Max(2, Environment.ProcessorCount);

        public ProcessQueue WorkerPool
        {
            get { return _workerPool; }
            set { _workerPool = value ?? new ProcessQueue(); }
        }

        public int ConcurrentLimit
        {
            get { return _concurrentLimit; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value));
                _concurrentLimit = value;
            }
        }

        /// <summary>
        /// Items waiting or running.
        /// </summary>
        public int Count
        {
            get { lock (_sync) return _waiting.Count + _running; }
        }

        public void Add(IWorkItem workItem)
        {
            if (workItem == null)
                throw new ArgumentNullException(nameof(workItem));
            OnAdding(workItem);
            lock (_sync)
            {
                _waiting.Add(workItem);
            }
            Dispatch();
        }

        /// <summary>
        /// Takes up the items left over (e.g. from before a restart) and runs them.
        /// </summary>
        public virtual void Resume()
        {
            Dispatch();
        }

        /// <summary>
        /// Lets the queue run its items; called by the work execution provider.
        /// </summary>
        internal void Start()
        {
            lock (_sync)
            {
                _started = true;
            }
            Resume();
        }

        /// <summary>
        /// Whether the item is waiting or running in this queue.
        /// </summary>
        protected bool Contains(Guid workItemId)
        {
            lock (_sync)
            {
                return _runningIds.Contains(workItemId) || _waiting.Any(w => w.Id == workItemId);
            }
        }

        /// <summary>
        /// Puts an item back into the queue without <see cref="OnAdding"/> (it is stored already).
        /// </summary>
        protected void Enqueue(IWorkItem workItem)
        {
            lock (_sync)
            {
                _waiting.Add(workItem);
            }
        }

        protected virtual void OnAdding(IWorkItem workItem)
        {
        }

        protected virtual void OnStarting(IWorkItem workItem)
        {
        }

        /// <summary>
        /// Called after the item ran; <paramref name="error"/> is null when it succeeded.
        /// </summary>
        protected virtual void OnCompleted(IWorkItem workItem, Exception error)
        {
        }

        protected void Dispatch()
        {
            while (true)
            {
                IWorkItem next;
                lock (_sync)
                {
                    if (!_started || _running >= _concurrentLimit || _waiting.Count == 0)
                        return;
                    next = _waiting[0];
                    foreach (var candidate in _waiting)
                    {
                        if (candidate.Priority > next.Priority)
                            next = candidate;
                    }
                    _waiting.Remove(next);
                    _running++;
                    _runningIds.Add(next.Id);
                }
                var item = next;
                try
                {
                    WorkerPool.Run(state => Execute(item));
                }
                catch (Exception ex)
                {
                    lock (_sync)
                    {
                        _running--;
                        _runningIds.Remove(item.Id);
                        _waiting.Insert(0, item);
                    }
                    _log.Error("Work queue: work item '{0}' could not be handed to the worker pool.", ex, item.Name);
                    return;
                }
            }
        }

        private void Execute(IWorkItem workItem)
        {
            Exception error = null;
            try
            {
                OnStarting(workItem);
                workItem.Execute();
            }
            catch (Exception ex)
            {
                error = ex;
                _log.Error("Work queue: work item '{0}' failed.", ex, workItem.Name);
            }
            try
            {
                OnCompleted(workItem, error);
            }
            catch (Exception ex)
            {
                _log.Error("Work queue: completion of work item '{0}' failed.", ex, workItem.Name);
            }
            finally
            {
                lock (_sync)
                {
                    _running--;
                    _runningIds.Remove(workItem.Id);
                }
            }
            Dispatch();
        }
    }
}
