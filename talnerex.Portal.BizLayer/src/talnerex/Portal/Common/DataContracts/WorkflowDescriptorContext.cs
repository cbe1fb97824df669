using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Context of a workflow descriptor (T(PLWEWorkflowDescriptorClassBase).Context); it shares its
    /// numbers with the XAML components' integration context (the service dialog's approval
    /// process filter uses 1 for both).
    /// </summary>
    public enum WorkflowDescriptorContext
    {
        ProvisioningWorkflow = XamlComponentIntegrationContext.ServiceProvisioning
    }

    /// <summary>
    /// Kind of a managed component (T(PLSLComponentClassBase).Type), as the repository's component types.
    /// </summary>
    public enum ManagableComponentType
    {
        Workflow = ComponentType.Workflow
    }
}
