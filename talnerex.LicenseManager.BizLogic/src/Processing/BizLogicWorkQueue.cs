/*
 * Main persisted work queue. It persists through a BizLogicPersistanceManager with the default
 * queue-object id and runs items on a BizLogicProcessQueue.
 */
using Valnonex.WorkProcess.Core.Persistance;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Processing
{
    [ExcludeFromCodeCoverage]
    public class BizLogicWorkQueue : PersistedWorkQueue
    {
        public BizLogicWorkQueue()
            : base ( new BizLogicPersistanceManager() )
        {
            WorkerPool = new BizLogicProcessQueue();
        }
    }
}
