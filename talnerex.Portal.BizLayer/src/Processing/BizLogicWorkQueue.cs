using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.Portal.BizLayer.Processing
{
    ///<summary>
    /// Provides the ability to process statuses that is based on <see cref="WorkQueue"/> mechanism.
    ///</summary>
    public class BizLogicWorkQueue : PersistedWorkQueue
    {
        #region Construction

        ///<summary>
        /// Creates new instance of this type.
        ///</summary>
        public BizLogicWorkQueue() : base(new BizLogicPersistanceManager())
        {
            // Items of this queue are processed by the BizLogic process queue.
            WorkerPool = new BizLogicProcessQueue();
        }
        #endregion
    }
}
