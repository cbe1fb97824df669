namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Uninstallation mode of a service (UninstallationMode column, values of UninstallationRepairMode).
    /// </summary>
    public enum ServiceUninstallation
    {
        Deny = UninstallationRepairMode.Deny,
        NeverUninstalled = Deny
    }
}
