using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// How a portal workflow is tied to the portal: IntegrationLib marks the approval workflows
    /// started through the portal integration, both as the integration context of the workflow
    /// component and as the type of the process instance's related objects.
    /// </summary>
    public enum WorkflowIntegrationType
    {
        IntegrationLib = XamlComponentIntegrationContext.ServiceApproval
    }
}
