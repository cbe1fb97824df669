/*
 * Three parameter states: not available, required or configured.
 */
namespace Valnonex.Workflows.Activities.Common.Data
{
    public enum ParametersState
    {
        NotAvailable,
        Required,
        Configured
    }
}
