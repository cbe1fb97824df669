namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The final provisioning states of a booking, under the names the order queries use
    /// (values of BookingProvisioningStatus).
    /// </summary>
    public enum SelfServicePortalProvisioningStatus
    {
        Successful = BookingProvisioningStatus.Complete,
        Failed = BookingProvisioningStatus.Error,
        Cancelled = BookingProvisioningStatus.Cancelled
    }
}
