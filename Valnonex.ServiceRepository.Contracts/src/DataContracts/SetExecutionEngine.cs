/*
 * Requests an execution engine setting for the listed workflow object ids, with flags for worker
 * use and for allowing cloud workers.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public class SetExecutionEngine
    {      
        public Guid[] WorkflowsObjectId { get; set; }
        public bool UseWorker { get; set; }
        public bool AllowCloudWorker { get; set; }
    }
}
