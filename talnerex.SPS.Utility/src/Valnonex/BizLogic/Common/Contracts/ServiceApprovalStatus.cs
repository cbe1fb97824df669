namespace Valnonex.BizLogic.Common.Contracts
{
    /// <summary>
    /// Approval status of a service booking (ApprovalStatus column); the numbers of the portal's
    /// BookingApprovalStatus.
    /// </summary>
    public enum ServiceApprovalStatus
    {
        Approved = 3
    }
}
