/*
 * Process-wide singleton holding the BizLogic work queue. The queue is created on first read and
 * registered with the work execution provider. Assigning one through the internal setter registers
 * it as well.
 */
using System.Diagnostics;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.Execution;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.Portal.BizLayer.Processing
{
    ///<summary>
    /// BizLogic process manager
    ///</summary>
    public class BizLogicProcessManager
    {
        /// <summary>
        /// Static lock used only when the queue is first created.
        /// </summary>
        private static readonly object _locker = new object();
        private WorkQueue _queue;

        #region Construction & Singletone

        private class SingleToneProvider
        {
            /// <summary>
            /// Static field of a nested class, so the single instance is built when Instance is
            /// first read.
            /// </summary>
            internal static readonly BizLogicProcessManager _instance = new BizLogicProcessManager();
        }

        ///<summary>
        /// Creates new instance of this type
        ///</summary>
        private BizLogicProcessManager()
        {}

        #endregion

        #region Properties

        ///<summary>
        /// Gets queue that is used to process the work items.
        ///</summary>
        public WorkQueue Queue
        {
            [DebuggerStepThrough]
            internal set
            {
                _queue = value;
                Component<IWorkExecutionProvider>.Instance.RegisterQueue(_queue);
            }
            [DebuggerStepThrough]
            get
            {
                // Checked again inside the lock so that two threads reading at once create and
                // register only one BizLogicWorkQueue.
                if (_queue == null)
                {
                    lock (_locker)
                    {
                        if (_queue == null)
                        {
                            _queue = new BizLogicWorkQueue();
                            Component<IWorkExecutionProvider>.Instance.RegisterQueue(_queue);
                        }
                    }
                }
                return _queue;
            }
        }

        /// <summary>
        /// Singletone object
        /// </summary>
        public static BizLogicProcessManager Instance
        {
            [DebuggerStepThrough]
            get{ return SingleToneProvider._instance;}
        }
        #endregion
    }
}
