namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// What happens to the tickets related to an order once it is provisioned: nothing, they are
    /// edited again, or they are closed.
    /// </summary>
    public enum TicketHandling
    {
        None = 0,
        AfterProvisioning = 1,
        AfterProvisioningCompleted = 2
    }
}
