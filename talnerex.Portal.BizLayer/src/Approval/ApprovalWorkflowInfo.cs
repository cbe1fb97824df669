using System;

namespace talnerex.Portal.BizLayer.Approval
{
    /// <summary>
    /// The order (object ID) and booking fragments an approval workflow runs for, and whether the
    /// common approval of the order is still open.
    /// </summary>
    internal class ApprovalWorkflowInfo
    {
        public Guid OrderId { get; set; }

        public Guid[] BookingFragmentIds { get; set; }

        public bool CreateForOrder { get; set; }
    }
}
