/*
 * Persisted queue for long-running items. Its own queue-object id keeps it apart from the main
 * queue, it has a thread-per-item worker pool, and its ConcurrentLimit is 1.
 */
using Valnonex.WorkProcess.Core.Persistance;
using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Processing
{
    [ExcludeFromCodeCoverage]
    public class LongRunningItemsQueue : PersistedWorkQueue
    {
        public LongRunningItemsQueue()
            : base( new BizLogicPersistanceManager( new Guid ( "4DFC0A1A-C71D-4B65-8595-058BF6BB60FC" ) ) )
        {
            WorkerPool = new LongRunningProcessQueue();
            ConcurrentLimit = 1;
        }
    }
}
