/*
 * Serves the approval workflow contract. It starts the approval workflow for a new order,
 * completes or automatically approves orders and bookings through ApprovalWatcher, and creates and
 * closes approval tasks through ApprovalTask. User decisions are forwarded to a fresh Approval
 * instance per call. Starting picks the rebooking workflow for change-request rebooking orders and
 * otherwise the general workflow. When no general workflow name is configured, the order is marked
 * as processed and completed at once with all its bookings.
 */
using System;
using System.Collections.Generic;
using Valnonex.Common;
using Valnonex.Hosting;
using Valnonex.Services.Workflow;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public class ApprovalWorkflowService : IApprovalWorkflow
    {
        /// <summary>
        /// Start workflow for approval task execution
        /// </summary>
        public void StartApprovalWorkflow(Guid orderObjectID, Guid creatorID)
        {
            // The reads, the update and the workflow start below all run inside this context,
            // which is disposed when the block ends.
            using (new SpsBizLogicSecurityContext())
            {
                var orderType = SelfServiceOrderType.FromServiceCatalog;
                // If the order type cannot be read, the failure is only logged as a warning and
                // the order keeps FromServiceCatalog, so it takes the general path.
                try
                {
                    var orderTypeValueObj =
                        ObjectReader.GetValue(PortalConsts.OrderTypeID, orderObjectID, "RelatedSPSSelfServiceOrderItemClassBase.Type");
                    // ParseInt falls back to 0, and the result is cast to the enum without a range
                    // check.
                    orderType = (SelfServiceOrderType)ConvertHelper.ParseInt(orderTypeValueObj, 0);
                }
                catch (Exception exception)
                {
                    LogHelper.Log.Warning(String.Format("Getting Order Type fails. {0}",exception.InnerException));
                }

                if (orderType == SelfServiceOrderType.ChangeRequestRebooking)
                {
                    ApprovalWatcher.StartApprovalWorkflow(GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.RebookingApprovalWorkflowName, orderObjectID, creatorID);    
                }
                else
                {
                    // With no general workflow configured, approval is skipped: the order's
                    // CommonApprovalProcessIsProcessed flag is set to 1, then all of its bookings
                    // are completed as common approval with autoApproval false.
                    if (String.IsNullOrEmpty(GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.GeneralApprovalWorkflowName))
                    {
                        // Set it to processed as there is no specified workflow for approval
                        var cmd = new UpdateQueryCommand(PortalConsts.OrderClassBaseID, "CommonApprovalProcessIsProcessed",
                            string.Format("'{0}' as CommonApprovalProcessIsProcessed", 1),
                            string.Format("[Expression-ObjectID] = '{0}'", orderObjectID));
                        cmd.Execute();

                        var serviceBookingIDs = ApprovalHelper.GetOrderBookings(orderObjectID);
                        CompleteApprovalWorkflow(orderObjectID, serviceBookingIDs, true, false);
                    }
                    else
                    {
                        ApprovalWatcher.StartApprovalWorkflow(GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.GeneralApprovalWorkflowName, orderObjectID, creatorID);    
                    }
                }
            }
        }

        /// <summary>
        /// Completes without auto approval; the four-argument form lets the caller set that flag.
        /// </summary>
        public void CompleteApprovalWorkflow(Guid orderObjectID, Guid[] serviceBookingIDs, bool isCommonApproval)
        {
            ApprovalWatcher.CompleteApprovalWorkflow(orderObjectID, serviceBookingIDs, isCommonApproval, false);
        }

        public void CompleteApprovalWorkflow(Guid orderObjectID, Guid[] serviceBookingIDs, bool isCommonApproval, bool autoApproval)
        {
            ApprovalWatcher.CompleteApprovalWorkflow(orderObjectID, serviceBookingIDs, isCommonApproval, autoApproval);
        }

        /// <summary>
        /// Automatic approval of the whole order passes an empty booking array with the flag set to
        /// true, whereas AutomaticApproveServiceBookings passes the given booking ids with it
        /// false.
        /// </summary>
        public void AutomaticApproveOrder(Guid orderObjectId, Guid workflowId)
        {
            ApprovalWatcher.AutomaticOrderApprovement(orderObjectId, new Guid[0], true, workflowId, false);
        }

        public void AutomaticApproveOrder(Guid orderObjectId, Guid workflowId, bool autoApproval)
        {
            ApprovalWatcher.AutomaticOrderApprovement(orderObjectId, new Guid[0], true, workflowId, autoApproval);
        }

        public void AutomaticApproveServiceBookings(Guid orderObjectId, Guid[] serviceBookingIds, Guid workflowId)
        {
            ApprovalWatcher.AutomaticOrderApprovement(orderObjectId, serviceBookingIds, false, workflowId, false);
        }

        /// <summary>
        /// Each decision method creates a new Approval, which holds no state, so nothing carries
        /// over between calls.
        /// </summary>
        public void ApproveOrder(Guid orderId)
        {
            new Approval().ApproveOrder(orderId);
        }

        public void ApproveOrders(Guid[] orderIds)
        {
            new Approval().ApproveOrders(orderIds);
        }

        public void DeclineOrder(Guid orderId, string comments)
        {
            new Approval().DeclineOrder(orderId, comments);
        }

        public void DeclineOrders(Guid[] orderIds, string comments)
        {
            new Approval().DeclineOrders(orderIds, comments);
        }

        public void ApproveOrderBookings(Guid orderId, string comments, Guid[] approvedBookings)
        {
            new Approval().ApproveOrderBookings(orderId, comments, approvedBookings);
        }

        public void ApproveTask(Guid approvalID, Guid userID)
        {
            new Approval().ApproveTask(approvalID, userID);
        }

        public void ApproveTasks(Guid[] approvalIDs)
        {
            new Approval().ApproveTasks(approvalIDs);
        }

        public void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings)
        {
            new Approval().ApproveTaskBookings(approvalID, userID, comments, approvedBookings);
        }

        public void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings, string attachmentFolder)
        {
            new Approval().ApproveTaskBookings(approvalID, userID, comments, approvedBookings, attachmentFolder);
        }

        public void DeclineTask(Guid approvalID, Guid userID, string comments)
        {
            new Approval().DeclineTask(approvalID, userID, comments);
        }

        public void DeclineTasks(Guid[] approvalIDs, string comment)
        {
            new Approval().DeclineTasks(approvalIDs, comment);
        }

        public void CloseObsoleteApprovalTasks(Guid baseTaskId, Guid[] taskIds)
        {
            ApprovalTask.CloseObsoleteApprovalTasks(baseTaskId, taskIds);
        }

        /// <summary>
        /// Builds task info for the order. WorkflowID is copied from the order only when the read
        /// value is a Guid; otherwise the info keeps its default.
        /// </summary>
        public List<Guid> CreateApprovalTasks(Guid orderObjectID, Guid creatorID, Guid[] recipientRoles, Guid[] recipientUsers)
        {
            var info = new ApprovalTaskInfo
            {
                CreatorID = creatorID,
                OrderID = orderObjectID,
                RecipientRoles = recipientRoles,
                RecipientUsers = recipientUsers
            };

            var workflowValueobj = ObjectReader.GetValue(PortalConsts.OrderTypeID, orderObjectID,
                "WorkflowID");
            
            if (workflowValueobj is Guid)
            {
                info.WorkflowID = (Guid)workflowValueobj;
            }
            
            return CreateApprovalTasks(info);
        }

        public List<Guid> CreateApprovalTasks(ApprovalTaskInfo info)
        {
            return ApprovalTask.CreateApprovalTasks(info, null);
        }

        /// <summary>
        /// Throws when no interactive user is set or the order id is empty, then returns the user's
        /// active approval tasks on the order, with the same checks Approval.ApproveOrder uses.
        /// </summary>
        public Guid[] GetOrderActiveApprovalTasksAssignedToUser(Guid orderId)
        {
            Guid userID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (userID == Guid.Empty)
            {
                throw new InvalidOperationException("Interactive user is not set");
            }
            if (orderId == Guid.Empty)
            {
                throw new ArgumentNullException("orderId");
            }
            return ApprovalHelper.GetActiveApprovalTasksAssignedToUser(orderId, userID);
        }

        public List<Guid> GetUserRepresentatives(Guid userId)
        {
            return ApprovalHelper.GetUserRepresentatives(userId);
        }
    }
}
