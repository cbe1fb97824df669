using System;
using Valnonex.WorkProcess.Core.Processing;

namespace Valnonex.WorkProcess.Core.Persistance
{
    /// <summary>
    /// A work queue that stores each item before it runs and marks it processed afterwards;
    /// <see cref="Resume"/> takes up the stored items that were not processed (e.g. after a
    /// restart).
    /// </summary>
    public class PersistedWorkQueue : WorkQueue
    {
        private readonly ObjectPersistanceManager _persistanceManager;

        public PersistedWorkQueue(ObjectPersistanceManager persistanceManager)
        {
            if (persistanceManager == null)
                throw new ArgumentNullException(nameof(persistanceManager));
            _persistanceManager = persistanceManager;
        }

        public ObjectPersistanceManager PersistanceManager
        {
            get { return _persistanceManager; }
        }

        public override void Resume()
        {
            foreach (var workItem in _persistanceManager.LoadPending())
            {
                if (!Contains(workItem.Id))
                    Enqueue(workItem);
            }
            base.Resume();
        }

        protected override void OnAdding(IWorkItem workItem)
        {
            _persistanceManager.Save(workItem);
        }

        protected override void OnStarting(IWorkItem workItem)
        {
            _persistanceManager.SetState(workItem.Id, WorkItemState.Running);
        }

        /// <summary>
        /// A failed item is marked processed too (its error is logged by the queue), so it does
        /// not run again on every resume.
        /// </summary>
        protected override void OnCompleted(IWorkItem workItem, Exception error)
        {
            _persistanceManager.SetState(workItem.Id, WorkItemState.Processed);
        }
    }
}
