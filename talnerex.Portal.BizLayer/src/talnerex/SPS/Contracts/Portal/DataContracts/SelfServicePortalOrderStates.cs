namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Order states (values of OrderState) as cancelling bookings moves an order: cancelled, or
    /// still open with its remaining bookings partly or fully provisioned.
    /// </summary>
    public enum SelfServicePortalOrderStates
    {
        Cancelled = OrderState.Canceled,
        OpenProvisioningPartiallyDone = OrderState.Provisioning,
        OpenProvisioningComplete = OrderState.Provisioned
    }
}
