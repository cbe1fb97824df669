using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Integration context of a workflow component (T(PLSLXamlComponentClassBase).IntegrationContext)
    /// as the portal reads it: the service booker workflows are the service provisioning workflows.
    /// </summary>
    public enum WorkflowComponentContext
    {
        ServiceBooker = XamlComponentIntegrationContext.ServiceProvisioning
    }
}
