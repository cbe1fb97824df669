namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Acceptance state of a booking, stored as int in the booking's AcceptanceStatus column.
    /// Canceled and Cancelled stand for one state.
    /// </summary>
    public enum BookingAcceptanceStatus
    {
        Pending = 0,
        Accepted = 1,
        Deny = 2,
        FulFilled = 3,
        Failed = 4,
        Canceled = 5,
        Cancelled = Canceled,
        NotAccepted = Pending,
        Rejected = Deny
    }
}
