namespace talnerex.Portal.BizLayer.Provisioning
{
    /// <summary>
    /// What a provisioning workflow is started for.
    /// </summary>
    public enum ProvisioningAction
    {
        Installation = 0,
        Uninstallation = 1,
        Repair = 2
    }
}
