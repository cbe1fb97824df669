/*
 * Worker settings: monitoring level, engine kind and a binaries hash string.
 */
using Valnonex.Workflows.Contracts.Monitoring;
using Valnonex.Workflows.Contracts.Process;

namespace Valnonex.Workflows.Contracts
{
    public interface IWorkflowWorkerContext
    {
        WorkflowMonitoringLevel MonitoringLevel { get; set; }

        WorkflowEngine Engine { get; set; }

        string BinariesHash { get; set; }
    }
}
