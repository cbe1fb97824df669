namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// How a service's uninstallation or repair is provisioned, as set in the service
    /// configuration; stored as int, 0 meaning not supported.
    /// </summary>
    public enum ServiceProvisioningMode
    {
        NotSupported = 0,
        NotUsed = NotSupported,
        Automatic = 1,
        // Provisioned by the rollout plan of the service's provisioning form (Uninstallation-/RepairRolloutPlan).
        RolloutPlan = 2
    }
}
