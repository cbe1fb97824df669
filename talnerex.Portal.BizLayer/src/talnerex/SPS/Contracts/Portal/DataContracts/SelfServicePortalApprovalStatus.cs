namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Approval states of a booking, under the names the order queries use (values of
    /// BookingApprovalStatus).
    /// </summary>
    public enum SelfServicePortalApprovalStatus
    {
        Open = BookingApprovalStatus.Open,
        Cancelled = BookingApprovalStatus.Canceled
    }
}
