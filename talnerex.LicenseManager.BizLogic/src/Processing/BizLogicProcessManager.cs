/*
 * A single process-wide instance routes work items into two persisted queues. Each queue is
 * created lazily and registered with the work execution provider on first access. Add gives every
 * item normal priority and sends it to the long-running queue when the item reports
 * IsLongRunningProcess; any other item goes to the main queue, and bare IWork is wrapped in a
 * BatchWorkItem first. License and demand activation requests become descriptors that are bundled
 * into one ActivateWithinProcessWorkItem on the main queue. Both queues share one lock, so their
 * first creations are serialized.
 */
namespace talnerex.LicenseManager.BizLogic.Processing
{
    using System;
    using System.Diagnostics;
    using Valnonex.WorkProcess.Core.Components;
    using talnerex.LicenseManager.BizLogic.Components;
    using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
    using Valnonex.WorkProcess.Core.Processing;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class BizLogicProcessManager : IBizlogicProcessManager
    {
        private WorkQueue _queue;
        private LongRunningItemsQueue _longRunningQueue;
        /// <summary>
        /// Shared by both lazy getters and held only while a queue is being created and registered.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Private, so the only instance is the one held by SingleToneProvider.
        /// </summary>
        private BizLogicProcessManager()
        {
        }

        public static BizLogicProcessManager Instance
        {
            [DebuggerStepThrough]
            get
            {
                return SingleToneProvider._instance;
            }
        }

        public WorkQueue Queue
        {
            [DebuggerStepThrough]
            get
            {
                // Double-checked locking. The outer test skips the lock once the queue exists, and
                // the inner test stops a thread that waited on the lock from creating and
                // registering a second queue.
                if (_queue == null)
                {
                    lock (_locker)
                    {
                        if (_queue == null)
                        {
                            _queue = new BizLogicWorkQueue();
                            Component<Valnonex.WorkProcess.Core.Execution.IWorkExecutionProvider>.Instance.RegisterQueue(_queue);
                        }
                    }
                }

                return _queue;
            }

            [DebuggerStepThrough]
            internal set
            {
                // Assigns and registers the given queue directly, without the lock the getter
                // uses.
                _queue = value;
                Component<Valnonex.WorkProcess.Core.Execution.IWorkExecutionProvider>.Instance.RegisterQueue(_queue);
            }
        }

        public LongRunningItemsQueue LongRunningItemsQueue
        {
            [DebuggerStepThrough]
            get
            {
                if (_longRunningQueue == null)
                {
                    lock (_locker)
                    {
                        if (_longRunningQueue == null)
                        {
                            // Same double-checked pattern as Queue, guarded by the same lock
                            // object.
                            _longRunningQueue = new LongRunningItemsQueue();
                            Component<Valnonex.WorkProcess.Core.Execution.IWorkExecutionProvider>.Instance.RegisterQueue(_longRunningQueue);
                        }
                    }
                }

                return _longRunningQueue;
            }

            [DebuggerStepThrough]
            internal set
            {
                _longRunningQueue = value;
                Component<Valnonex.WorkProcess.Core.Execution.IWorkExecutionProvider>.Instance.RegisterQueue(_longRunningQueue);
            }
        }

        public void Add(IWorkItem workItem)
        {
            // Any priority the caller set is overwritten, so every item enters at normal priority.
            workItem.Priority = WorkItemPriority.Normal;
            if (workItem.IsLongRunningProcess)
                LongRunningItemsQueue.Add(workItem);
            else
                Queue.Add(workItem);
        }

        public void Add(IWork work)
        {
            // Wraps the work so it follows the same routing, including the IsLongRunningProcess
            // check on the wrapper.
            Add(new BatchWorkItem(work));
        }

        public void Resume()
        {
            // The long-running queue resumes first. Either getter creates and registers its queue
            // if this is the first access.
            LongRunningItemsQueue.Resume();
            Queue.Resume();
        }

        public void ActivateLicenseWithinProcess(Guid processId, string additionalCondition = null)
        {
            ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId, additionalCondition));
        }

        public void ActivateDemandWithinProcess(Guid processId, string additionalCondition = null, bool forceActivate = false)
        {
            ActivateObjectWithinProcess(new DemandActivationDescriptor(processId, additionalCondition, forceActivate));
        }

        public void ActivateObjectWithinProcess(params ObjectActivationDescriptor[] descriptors)
        {
            // All descriptors go into one work item on the main queue, never the long-running one,
            // so one PerformWork call handles them in order.
            Queue.Add(new ActivateWithinProcessWorkItem(descriptors));
        }
        
        /// <summary>
        /// The nested holder creates the instance during its own static initialization, which the
        /// runtime runs once and makes thread-safe.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private class SingleToneProvider
        {
            /// <summary>
            /// The instance is static to ensure it loads before any static fields are accessed. 
            /// It doesn't depend on any other instances.
            /// </summary>
            internal static readonly BizLogicProcessManager _instance = new BizLogicProcessManager();
        }
    }
}
