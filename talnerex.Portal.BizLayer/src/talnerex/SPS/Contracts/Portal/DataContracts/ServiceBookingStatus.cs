namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Provisioning status of a booking (ProvisioningStatus column): installed means provisioning completed.
    /// </summary>
    public enum ServiceBookingStatus
    {
        Installed = BookingProvisioningStatus.Complete
    }
}
