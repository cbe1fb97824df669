/*
 * Records an approver's decision on approval tasks of catalog orders, whether for whole orders,
 * for selected bookings or for explicit task ids. The order-level entry points look up the
 * interactive user's active tasks on the order. The task-level methods split several tasks into
 * groups per workflow, and each group goes through ChangeApprovalStatus one task at a time. Within
 * a group, every task but the last is only marked as proceeded, and the last one drives the
 * workflow or the non-workflow order approval. Files from an optional folder are copied to each
 * decided task afterwards, and the class keeps no instance state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Hosting;
using Valnonex.Resources;
using Valnonex.Services.Workflow;
using Valnonex.WorkProcess.Core;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.CatalogOrder;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;

namespace talnerex.Portal.BizLayer.Components
{
    public class Approval
    {
        public void ApproveOrder(Guid orderId)
        {
            ApproveOrder(orderId, null, null);
        }

        public void ApproveOrder(Guid orderId, string comments)
        {
            ApproveOrder(orderId, comments, null);
        }

        /// <summary>
        /// Approves every active task the interactive user holds on the order, with the same
        /// comment for each. If the user has no active task there, the empty array reaches
        /// ApproveTasks, which throws ArgumentNullException for "approvalIDs".
        /// </summary>
        public void ApproveOrder(Guid orderId, string comments, string attachmentFolder)
        {
            Guid userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (userId == Guid.Empty)
            {
                throw new InvalidOperationException("Interactive user is not set");
            }
            if (orderId == Guid.Empty)
            {
                throw new ArgumentNullException("orderId");
            }
            Guid[] approvalTaskObjectIDs = ApprovalHelper.GetActiveApprovalTasksAssignedToUser(orderId, userId);
            ApproveTasks(approvalTaskObjectIDs, comments);
            // Attachments are copied only after the decision succeeds, so an exception while
            // approving leaves the folder uncopied; a null or empty folder copies nothing.
            CopyApprovalAttachments(attachmentFolder, approvalTaskObjectIDs);
        }

        public void ApproveOrders(Guid[] orderIds)
        {
            ApproveOrders(orderIds, null, null);
        }

        public void ApproveOrders(Guid[] orderIds, string comments)
        {
            ApproveOrders(orderIds, comments, null);
        }

        /// <summary>
        /// Orders are decided one after another; an exception on one order stops the loop, and the
        /// orders before it stay approved.
        /// </summary>
        public void ApproveOrders(Guid[] orderIds, string comments, string attachmentFolder)
        {
            if (orderIds == null || orderIds.Length == 0)
            {
                throw new ArgumentNullException("orderIds");
            }
            foreach (var orderId in orderIds)
            {
                ApproveOrder(orderId, comments, attachmentFolder);
            }
        }

        public void DeclineOrder(Guid orderId, string comments)
        {
            DeclineOrder(orderId, comments, null);
        }

        /// <summary>
        /// Mirrors ApproveOrder but refuses the user's active tasks; an order with no such task
        /// likewise ends in ArgumentNullException from DeclineTasks.
        /// </summary>
        public void DeclineOrder(Guid orderId, string comments, string attachmentFolder)
        {
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (userId == Guid.Empty)
            {
                throw new InvalidOperationException("Interactive user is not set");
            }
            if (orderId == Guid.Empty)
            {
                throw new ArgumentNullException("orderId");
            }
            var approvalTaskObjectIDs = ApprovalHelper.GetActiveApprovalTasksAssignedToUser(orderId, userId);
            DeclineTasks(approvalTaskObjectIDs, comments);
            CopyApprovalAttachments(attachmentFolder, approvalTaskObjectIDs);
        }

        public void DeclineOrders(Guid[] orderIds, string comments)
        {
            DeclineOrders(orderIds, comments, null);
        }

        public void DeclineOrders(Guid[] orderIds, string comments, string attachmentFolder)
        {
            if (orderIds == null || orderIds.Length == 0)
            {
                throw new ArgumentNullException("orderIds");
            }
            foreach (var orderId in orderIds)
            {
                DeclineOrder(orderId, comments, attachmentFolder);
            }
        }

        /// <summary>
        /// Approves only the bookings listed in the request. When the user holds several tasks on
        /// the order, they are grouped by workflow and each group is decided with the same
        /// bookings; a single task goes through ApproveTaskBookings, which derives the same flags
        /// itself.
        /// </summary>
        public void ApproveOrderBookings(OrderDecisionRequest orderDecisionRequest)
        {
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (userId == Guid.Empty)
            {
                throw new InvalidOperationException("Interactive user is not set");
            }
            if (orderDecisionRequest.OrderObjectId == Guid.Empty)
            {
                throw new ArgumentException("order object id is empty");
            }
            Guid[] approvalTaskObjectIDs = ApprovalHelper.GetActiveApprovalTasksAssignedToUser(orderDecisionRequest.OrderObjectId, userId);
            if (approvalTaskObjectIDs.Length > 1)
            {
                var approvalTasksGroupedByWorkflow = ApprovalTask.GroupApprovalTasksByWorkflowId(approvalTaskObjectIDs);
                foreach (var appTaskForWorkflow in approvalTasksGroupedByWorkflow)
                {
                    // The last argument becomes isApproved, so with no bookings listed the tasks
                    // close as Refused rather than Approved. DecideRelatedBookings decides whether
                    // child bookings are added to the list.
                    ApproveTasksBookingsGroupedByWorkflow(appTaskForWorkflow.Value.ToArray(), userId, orderDecisionRequest.Comments, 
                        orderDecisionRequest.DecideBookings, orderDecisionRequest.DecideRelatedBookings, orderDecisionRequest.DecideBookings != null && orderDecisionRequest.DecideBookings.Length != 0);
                }
            }
            else
            {
                // The array is indexed at 0 without a length check, so the order must have at
                // least one active task for the user here.
                ApproveTaskBookings(approvalTaskObjectIDs[0], userId, orderDecisionRequest.Comments, orderDecisionRequest.DecideBookings, orderDecisionRequest.DecideRelatedBookings);
            }
            CopyApprovalAttachments(orderDecisionRequest.AttachmentFolder, approvalTaskObjectIDs);
        }

        /// <summary>
        /// This convenience form always asks for child bookings to be decided along with the listed
        /// ones.
        /// </summary>
        public void ApproveOrderBookings(Guid orderId, string comments, Guid[] approvedBookings)
        {
            var orderDecisionRequest = new OrderDecisionRequest
            {
                OrderObjectId = orderId,
                Comments = comments,
                DecideBookings = approvedBookings,
                DecideRelatedBookings = true
            };
            ApproveOrderBookings(orderDecisionRequest);
        }

        public void ApproveTask(Guid approvalID, Guid userID)
        {
            ApproveTasksGroupedByWorkflow(new Guid[] { approvalID }, userID, string.Empty);
        }

        /// <summary>
        /// Approves or refuses tasks that belong to one workflow. Each task's own undecided
        /// bookings are looked up and used as its booking set, so the caller names no bookings.
        /// </summary>
        public static void ApproveTasksGroupedByWorkflow(Guid[] approvalIDs, Guid userID, string comments,
            bool approveChildBookings = true, bool isApproved = true)
        {
            for (var i = 0; i < approvalIDs.Length; i++)
            {
                var approvalId = approvalIDs[i];
                // Only the last task advances the workflow. For three tasks, i = 0 and 1 give true
                // (skip, mark as proceeded) and i = 2 gives false, so the workflow is advanced
                // once per group.
                var processWorkflow = i != approvalIDs.Length - 1; 
                var approvedBookings = ApprovalHelper.GetApprovalTaskNotDecidedBookings(approvalId);
                var closeReason = isApproved
                    ? ApprovalTaskCloseReason.Approved
                    : ApprovalTaskCloseReason.Refused;
                ChangeApprovalStatus(approvalId, userID, closeReason, comments, approvedBookings, processWorkflow, approvalIDs, approveChildBookings);
            }
        }

        public void ApproveTasks(Guid[] approvalIDs)
        {
            ApproveTasks(approvalIDs, null);
        }

        /// <summary>
        /// An empty or null array throws. More than one id is split by workflow so that each group
        /// advances its own workflow once, and a single id goes straight through.
        /// </summary>
        public void ApproveTasks(Guid[] approvalIDs, string comments)
        {
            if (approvalIDs == null || approvalIDs.Length == 0)
            {
                throw new ArgumentNullException("approvalIDs");
            }

            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (approvalIDs.Length > 1)
            {
                var approvalTasksGroupedByWorkflow = ApprovalTask.GroupApprovalTasksByWorkflowId(approvalIDs);
                foreach (var appTaskForWorkflow in approvalTasksGroupedByWorkflow)
                {
                    ApproveTasksGroupedByWorkflow(appTaskForWorkflow.Value.ToArray(), userId, comments);
                }
            }
            else
            {
                ApproveTasksGroupedByWorkflow(approvalIDs, userId, comments);
            }
        }

        public void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings)
        {

            // isApproved is true only when bookings are given, so calling this with null or an
            // empty array closes the task as Refused.
            ApproveTasksBookingsGroupedByWorkflow(new Guid[] { approvalID }, userID, comments, approvedBookings, true, approvedBookings != null && approvedBookings.Length != 0);
        }

        public void ApproveTaskBookings(Guid approvalId, Guid userId, string comments, Guid[] approvedBookings, bool approveChildBookings)
        {

            ApproveTasksBookingsGroupedByWorkflow(new Guid[] { approvalId }, userId, comments, approvedBookings, approveChildBookings, approvedBookings != null && approvedBookings.Length != 0);
        }

        public void ApproveTaskBookings(Guid approvalID, Guid userID, string comments, Guid[] approvedBookings, string attachmentFolder)
        {
            var approvalTaskIDs = new Guid[] { approvalID };
            ApproveTasksBookingsGroupedByWorkflow(approvalTaskIDs, userID, comments, approvedBookings, true, approvedBookings != null && approvedBookings.Length != 0);
            CopyApprovalAttachments(attachmentFolder, approvalTaskIDs);
        }

        /// <summary>
        /// Decides the tasks of one workflow with one caller-given booking set shared by all of
        /// them. A null set is treated as empty, and child bookings are collected once before the
        /// loop rather than once per task.
        /// </summary>
        public static void ApproveTasksBookingsGroupedByWorkflow(Guid[] approvalIds, Guid userId, string comments, Guid[] approvedBookings, bool approveChildBookings = true, bool isApproved = true)
        {
            if (approvedBookings == null)
            {
                approvedBookings = new Guid[0];
            }
            
            // Children are looked up only when there is something to expand and the caller asks
            // for it; for example [A], with B a child of A, becomes [A, B].
            if (approvedBookings.Length != 0 & approveChildBookings)
            {
                approvedBookings = CollectChildBookings(approvedBookings);
            }
            
            for (var i = 0; i < approvalIds.Length; i++)
            {
                // As in ApproveTasksGroupedByWorkflow, only the last id advances the workflow,
                // while the whole id array goes to every call as the affected tasks.
                var processWorkflow = i != approvalIds.Length - 1;
                var closeReason = isApproved
                    ? ApprovalTaskCloseReason.Approved
                    : ApprovalTaskCloseReason.Refused;
                ChangeApprovalStatus(approvalIds[i], userId, closeReason, comments, approvedBookings, processWorkflow, approvalIds, approveChildBookings);
            }
        }

        public void DeclineTask(Guid approvalID, Guid userID, string comments)
        {
            DeclineTasksGroupedByWorkflow(new Guid[] { approvalID }, userID, comments);
        }
        
        public void DeclineTasks(Guid[] approvalIDs, string comment)
        {
            if (approvalIDs == null || approvalIDs.Length == 0)
            {
                throw new ArgumentNullException("approvalIDs");
            }
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            if (approvalIDs.Length > 1)
            {
                var approvalTasksGroupedByWorkflow = ApprovalTask.GroupApprovalTasksByWorkflowId(approvalIDs);
                foreach (var appTaskForWorkflow in approvalTasksGroupedByWorkflow)
                {
                    DeclineTasksGroupedByWorkflow(appTaskForWorkflow.Value.ToArray(), userId, comment);
                }
            }
            else
            {
                DeclineTasksGroupedByWorkflow(approvalIDs, userId, comment);
            }
        }

        /// <summary>
        /// Refuses each task with no booking set and with related set bookings declined; only the
        /// last task of the group advances the workflow.
        /// </summary>
        private static void DeclineTasksGroupedByWorkflow(Guid[] approvalIds, Guid userId, string comments)
        {
            for (var i = 0; i < approvalIds.Length; i++)
            {
                var approvalId = approvalIds[i];
                var processWorkflow = i != approvalIds.Length - 1;
                const ApprovalTaskCloseReason closeReason = ApprovalTaskCloseReason.Refused;
                ChangeApprovalStatus(approvalId, userId, closeReason, comments, null, processWorkflow, approvalIds, true);
            }
        }

        /// <summary>
        /// Closes one task with the given reason, then either advances its workflow or marks it as
        /// proceeded. skipProcessing receives the callers' processWorkflow value, so true means the
        /// task is not the last of its group, and affectedApprovalTasks lists the whole group for
        /// the workflow step.
        /// </summary>
        private static void ChangeApprovalStatus(Guid approvalID, Guid userID, ApprovalTaskCloseReason closingReason, string comments, Guid[] bookings, bool skipProcessing, Guid[] affectedApprovalTasks, bool declineRelatedSetBookings)
        {
            ApprovalLogHelper.Info("Changing approval status. Approval ID = {0}, user ID = {1}, State = Closed, closing reason = {2}",
                approvalID, userID, closingReason);

            var fr = new FragmentRequestBase("SVCApprovalTaskClassBase", ColumnSelectOption.SimpleColumns,
                  @"WorkflowID as WorkflowID, T(SPSCommonClassBase).State As TaskState, WorkflowQueueName")
            {
                Where = string.Format(@"[Expression-ObjectID] = '{0}'", approvalID)
            };

            fr.Load();
            // The row is read without a count check, so approvalID must name an existing approval
            // task.
            var row = fr.DataSet.Tables[fr.SelectTableName].Rows[0];
            // A task whose state is 10024 is rejected with the resource message for an already
            // processed task, before anything is changed.
            if (row["TaskState"] is int && (int)row["TaskState"] == 10024)
            {
                throw new InvalidOperationException(GRM.GetString(typeof(Approval), @"Error.TaskAlreadyProcessed"));
            }
            // Guid.Empty is the fallback given to ParseGuid; an empty workflow id selects the
            // CatalogOrderApproval path below.
            var workflowInstanceId = ConvertHelper.ParseGuid(row["WorkflowID"], Guid.Empty);
            var workflowQueueName = row["WorkflowQueueName"].ToString();
            ApprovalLogHelper.Info("Workflow instance ID = {0}", workflowInstanceId);
            // The task is closed before the workflow is touched, so the decision is already
            // recorded when the workflow step runs.
            ApprovalTask.ProcessTaskApproval(approvalID, closingReason, comments, userID, bookings, declineRelatedSetBookings);

            if (skipProcessing == false)
            {
                if (workflowInstanceId == Guid.Empty)
                {
                    CatalogOrderApproval approval = new CatalogOrderApproval();
                    approval.ProcessApprovalWorkflowTaskDecision(approvalID, true);
                }
                else
                {
                    ApprovalTask.ProceedApprovalTaskInWorkflow(workflowInstanceId, approvalID, closingReason, userID, bookings,
                        workflowQueueName, affectedApprovalTasks);
                }
            }
            else
            {
                ApprovalTask.MarkApprovalTaskAsProceeded(approvalID);
            }
        }

        /// <summary>
        /// Collects children of the approvedBookings
        /// </summary>
        /// <param name="bookings"> approved bookings</param>
        /// <returns> approved bookings including children</returns>
        private static Guid[] CollectChildBookings(Guid[] bookings)
        {
            // Selects bookings outside the list whose parent, or any ancestor up to four levels
            // up, is in the list, so descendants deeper than four levels are not collected.
            // Example: with A in the list, B a child of A and C a child of B, the query returns B
            // and C.
            DataTable dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID",
                string.Format(@"ID NOT {0} AND (ParentBooking {0} OR ParentBooking.ParentBooking {0} OR ParentBooking.ParentBooking.ParentBooking {0} OR ParentBooking.ParentBooking.ParentBooking.ParentBooking {0})",
                    AsqlHelper.BuildInCondition(String.Empty, bookings).ToString()));
            // With no descendants the input array is returned unchanged; otherwise new ids are
            // appended after the originals, and ids already present are skipped.
            if (dt.Rows.Count > 0)
            {
                var bookingsList = new List<Guid>(bookings);
                foreach (DataRow row in dt.Rows)
                {
                    Guid id = (Guid)row["ID"];
                    if (!bookingsList.Contains(id))
                    {
                        bookingsList.Add(id);
                    }
                }
                bookings = bookingsList.ToArray();
            }
            return bookings;
        }

        /// <summary>
        /// Copies the files of the attachment folder into the storage folder of each approval task,
        /// reusing one copy source for all of them; a null or empty folder name does nothing.
        /// </summary>
        public static void CopyApprovalAttachments(string attachmentFolder, Guid[] approvalTaskObjectIDs)
        {
            if (!String.IsNullOrEmpty(attachmentFolder))
            {
                var storageService = new StorageService();
                var copyAttachmentSource = new CopyAttachmentSource(attachmentFolder);

                foreach (var approvalTaskId in approvalTaskObjectIDs)
                {
                    var folderName = StorageService.GetFolderName(PortalConsts.ApprovalTypeID, approvalTaskId);
                    storageService.CopyAttachments(folderName, copyAttachmentSource);
                }
            }
        }
    }
}
