namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// How a service is uninstalled or repaired (UninstallationMode/RepairMode column, values of ServiceProvisioningMode): by default provisioning is deactivated and the life cycle kept.
    /// </summary>
    public enum UninstallationRepairMode
    {
        Deny = talnerex.Portal.Common.DataContracts.ServiceProvisioningMode.NotSupported,
        DeactivateProvisioningAndKeepLifeCycle = talnerex.Portal.Common.DataContracts.ServiceProvisioningMode.Automatic
    }
}
