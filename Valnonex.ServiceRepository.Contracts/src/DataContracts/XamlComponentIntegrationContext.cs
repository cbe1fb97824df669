namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// Integration context
    /// </summary>
    public enum XamlComponentIntegrationContext
    {
        ServiceApproval = 1,
        ServiceProvisioning = 2,
        ServiceCatalogWorkflow = 3,
        LicenseManagerWorkflow = 4,
        SystemWorkflow = 5,
        CustomWorkflow = 6,
        /// <summary>
        /// Values from 10001 upwards form a separate range from the lower values 1 to 6.
        /// </summary>
        ChangeManagement = 10001, //ChangeManagement specific value to not colide with OE values
        ComplianceRules = 10003,
        Actions = 10004,
        EngineActivations = 10005
    }
}
