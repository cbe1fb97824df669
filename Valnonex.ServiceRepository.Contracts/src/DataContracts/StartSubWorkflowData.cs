/*
 * Gathers what is passed to start a sub-workflow. This includes its name, workflow and version
 * ids, monitoring level, engine and binaries hash, plus the arguments as one string, the related
 * object references and an activation callback.
 */
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;
using System;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public class StartSubWorkflowData
    {
        public string WorkflowName { get; set; }

        public Guid WorkflowId { get; set; }

        public Guid VersionId { get; set; }

        public WorkflowMonitoringLevel MonitoringLevel { get; set; }

        public WorkflowEngine Engine { get; set; }

        public string BinariesHash { get; set; }

        public string Arguments { get; set; }

        public ObjectReference[] RelatedObjects { get; set; }

        public WorkflowActivationCallback Callback { get; set; }
    }
}
