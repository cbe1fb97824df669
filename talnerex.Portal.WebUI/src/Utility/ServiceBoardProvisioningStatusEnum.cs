using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.Utility
{
    /// <summary>
    /// Provisioning state of a booking as the details views filter on it (ProvisioningStatus
    /// column); Approved is a booking whose provisioning went through, so its service is in use.
    /// </summary>
    public enum ServiceBoardProvisioningStatusEnum
    {
        Approved = (int)BookingProvisioningStatus.Complete
    }
}
