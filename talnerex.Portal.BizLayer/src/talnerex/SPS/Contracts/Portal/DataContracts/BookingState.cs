namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// State (SPSCommonClassBase.State) of a booking or its order, under the names the booking queries use (values of OrderState).
    /// </summary>
    public enum BookingState
    {
        Installed = OrderState.Provisioned,
        Failed = OrderState.ProvisioningFailed,
        Withdrawn = OrderState.Withdrawn
    }
}
