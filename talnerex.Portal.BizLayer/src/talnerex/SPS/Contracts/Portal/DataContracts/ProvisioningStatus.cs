namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The provisioning states of a booking that is still to be provisioned, under the names the
    /// booking queries use (values of BookingProvisioningStatus).
    /// </summary>
    public enum ProvisioningStatus
    {
        NotStarted = BookingProvisioningStatus.NotStarted,
        Started = BookingProvisioningStatus.Pending
    }
}
