using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Engines.Workers.WorkflowEngine
{
    /// <summary>
    /// The decision on an approval task that resumes the approval workflow waiting on it: the
    /// task, its new state and close reason, who decided, the approved bookings and all tasks
    /// decided together with it.
    /// </summary>
    [Serializable]
    public class TaskApprovalParams
    {
        public TaskApprovalParams(Guid taskObjectId, ApprovalTaskState state, ApprovalTaskCloseReason reason, Guid userId, Guid[] approvedBookings, Guid[] approvalTasksIds)
        {
            TaskObjectId = taskObjectId;
            State = state;
            Reason = reason;
            UserId = userId;
            ApprovedBookings = approvedBookings;
            ApprovalTasksIds = approvalTasksIds;
        }

        public Guid TaskObjectId { get; private set; }

        public ApprovalTaskState State { get; private set; }

        public ApprovalTaskCloseReason Reason { get; private set; }

        public Guid UserId { get; private set; }

        public Guid[] ApprovedBookings { get; private set; }

        public Guid[] ApprovalTasksIds { get; private set; }
    }
}
