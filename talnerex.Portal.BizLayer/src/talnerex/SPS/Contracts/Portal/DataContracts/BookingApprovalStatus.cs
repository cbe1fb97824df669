namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Approval state of a booking, stored as int in the booking's ApprovalStatus column.
    /// Several names the callers use stand for one state.
    /// </summary>
    public enum BookingApprovalStatus
    {
        None = 0,
        Open = 1,
        Pending = Open,
        PendingApproval = Open,
        NotDecided = Open,
        InApproval = 2,
        Approved = 3,
        Declined = 4,
        Denied = Declined,
        NotApproved = Declined,
        AllBookingsRejected = Declined,
        ApprovalDeclined = Declined,
        Canceled = 5,
        Cancelled = Canceled,
        // Names the portal's order state uses: an open approval waits, a declined one is rejected,
        // a cancelled one has failed (the order is terminated).
        Waiting = Open,
        Rejected = Declined,
        Failed = Canceled,
        // The decide wizard's name for a booking whose approval is running (still required).
        Required = InApproval
    }
}
