namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Provisioning state of a booking, stored as int in the booking's ProvisioningStatus column.
    /// Several names the callers use stand for one state.
    /// </summary>
    public enum BookingProvisioningStatus
    {
        NotSet = 0,
        NotStarted = 1,
        NotProcessed = NotStarted,
        Pending = 2,
        Complete = 3,
        Provisioned = Complete,
        Delivered = Complete,
        Successfull = Complete,
        Error = 4,
        Failed = Error,
        ProvisionFailed = Error,
        NotSupported = 5,
        Skipped = NotSupported,
        Cancelled = 6,
        Rejected = Cancelled,
        // Names the portal's order state and provisioning wizard use: not started yet waits,
        // pending runs (and waits for the provisioning to be finished).
        Waiting = NotStarted,
        Running = Pending,
        WaitingForProvisioning = Pending
    }
}
