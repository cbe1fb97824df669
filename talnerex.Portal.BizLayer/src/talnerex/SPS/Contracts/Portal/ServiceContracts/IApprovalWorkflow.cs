/*
 * Declares the approval operations as a contract with no behaviour of its own. Starting and
 * completing a workflow is per order, while whole-order decisions come in single-ID and array
 * forms. Partial approval passes the approved booking IDs, and task creation returns the IDs of
 * the tasks created. Several methods have an overload that only adds a flag or an attachment
 * folder.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// Approval of orders, bookings and approval tasks; implemented by
    /// talnerex.Portal.BizLayer.Components.ApprovalWorkflowService.
    /// </summary>
    public interface IApprovalWorkflow
    {
        void StartApprovalWorkflow(Guid orderObjectID, Guid creatorID);
        void CompleteApprovalWorkflow(Guid orderObjectID, Guid[] serviceBookingIDs, bool isCommonApproval);
        void CompleteApprovalWorkflow(Guid orderObjectID, Guid[] serviceBookingIDs, bool isCommonApproval, bool autoApproval);
        void AutomaticApproveOrder(Guid orderObjectId, Guid workflowId);
        void AutomaticApproveOrder(Guid orderObjectId, Guid workflowId, bool autoApproval);
        void ApproveOrder(Guid orderId);
        void ApproveOrders(Guid[] orderIds);
        void DeclineOrder(Guid orderId, string comments);
        void DeclineOrders(Guid[] orderIds, string comments);
        void ApproveOrderBookings(Guid orderId, string comments, Guid[] approvedBookings);
        void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings);
        void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings, string attachmentFolder);
        /// <summary>
        /// This receives a base task ID together with the IDs of the tasks to close.
        /// </summary>
        void CloseObsoleteApprovalTasks(Guid baseTaskId, Guid[] taskIds);
        /// <summary>
        /// The two CreateApprovalTasks overloads take recipients either as separate role and user
        /// arrays or bundled in an ApprovalTaskInfo. Both return the new task IDs as a list.
        /// </summary>
        List<Guid> CreateApprovalTasks(Guid orderObjectID, Guid creatorID, Guid[] recipientRoles, Guid[] recipientUsers);
        List<Guid> CreateApprovalTasks(ApprovalTaskInfo info);
        /// <summary>
        /// This returns an array, unlike the list-returning methods around it.
        /// </summary>
        Guid[] GetOrderActiveApprovalTasksAssignedToUser(Guid orderId);
        List<Guid> GetUserRepresentatives(Guid userId);
    }
}
