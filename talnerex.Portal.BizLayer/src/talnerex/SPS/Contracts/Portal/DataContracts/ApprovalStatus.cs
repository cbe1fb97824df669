namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The decision on a booking as its ApprovalStatus column holds it (the values of
    /// BookingApprovalStatus under the names the order queries use).
    /// </summary>
    public enum ApprovalStatus
    {
        None = BookingApprovalStatus.None,
        Open = BookingApprovalStatus.Open,
        InApproval = BookingApprovalStatus.InApproval,
        Approved = BookingApprovalStatus.Approved,
        Declined = BookingApprovalStatus.Declined,
        NotApproved = Declined,
        Withdrawn = BookingApprovalStatus.Canceled
    }
}
