/*
 * Monitoring detail level; ErrorsOnly is zero, the default of an unset field.
 */
namespace Valnonex.Workflows.Contracts.Monitoring
{
    public enum WorkflowMonitoringLevel
    {
        ErrorsOnly,

        Troubleshooting
    }
}
