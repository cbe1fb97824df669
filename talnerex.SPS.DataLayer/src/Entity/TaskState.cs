namespace talnerex.SPS.DataLayer.Entity
{
    /// <summary>
    /// Provisioning status of a service booking while its provisioning task runs (ProvisioningStatus column); the numbers of the portal's BookingProvisioningStatus.
    /// </summary>
    public enum TaskState
    {
        Waiting = 1,
        InProgress = 2
    }
}
