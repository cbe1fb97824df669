namespace talnerex.SPS.DataLayer.Entity
{
    /// <summary>
    /// Approval status of a service booking (ApprovalStatus column); the numbers of the portal's BookingApprovalStatus.
    /// </summary>
    public enum ApprovalState
    {
        Approved = 3
    }
}
