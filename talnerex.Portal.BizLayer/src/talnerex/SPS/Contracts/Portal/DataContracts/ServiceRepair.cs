namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Repair mode of a service (RepairMode column, values of UninstallationRepairMode).
    /// </summary>
    public enum ServiceRepair
    {
        Deny = UninstallationRepairMode.Deny
    }
}
