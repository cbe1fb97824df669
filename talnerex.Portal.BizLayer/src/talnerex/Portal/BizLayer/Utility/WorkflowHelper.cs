/*
 * Stops portal workflows in two ways: it cancels approval bookmarks one by one through
 * IWorkflowBookmark, and it terminates running process instances, found by an ASQL query over
 * orders and their bookings, through the workflow executor. Neither method keeps state between
 * calls. Each resolves its service from ServiceLocator on every call, returns at once on null or
 * empty input, and writes an INFO log entry before each cancel or terminate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.Workflows;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.BizLayer.Utility
{
    /// <summary>
    /// Stops the workflows of the portal: those waiting on approval task bookmarks, and all that
    /// still run for orders.
    /// </summary>
    public static class WorkflowHelper
    {
        /// <summary>
        /// Cancels the workflow bookmarks (the approval steps the workflows wait on), each once.
        /// </summary>
        public static void CancelWorkflows(IEnumerable<Guid> bookmarkIds)
        {
            // Null input counts as empty, empty ids are dropped and duplicates merged, so the ids
            // {A, A, Guid.Empty} give a single cancel for A.
            var bookmarks = bookmarkIds == null ? new Guid[0] : bookmarkIds.Where(id => id != Guid.Empty).Distinct().ToArray();
            if (bookmarks.Length == 0)
            {
                // Returning here means the bookmark service is never resolved when there is
                // nothing to cancel.
                return;
            }
            var bookmarkService = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
            foreach (var bookmarkId in bookmarks)
            {
                LogHelper.WriteFormat(LogType.INFO, "Cancel workflow bookmark (ID = {0})", bookmarkId);
                bookmarkService.CancelBookmark(bookmarkId);
            }
        }

        /// <summary>
        /// Terminates, with the reason, every running workflow process (active or active with an
        /// error) that is related to one of the orders or to one of their bookings.
        /// </summary>
        public static void TerminateOrdersWorkflows(Guid[] orderIds, string reason)
        {
            if (orderIds == null || orderIds.Length == 0)
            {
                return;
            }
            // Selects process instances whose related objects include one of the orders, or a
            // booking whose Order is one of them, in the Active or ActiveWithError state only; the
            // workflow name comes from the process's workflow component.
            var processes = new FragmentRequestBase(PortalConsts.WorkflowProcessInstanceClassBase, ColumnSelectOption.AttributesIDsOnly | ColumnSelectOption.Custom,
                "InstanceID AS WorkflowInstanceId, [Expression-ObjectID] AS ProcessId, Workflow.T(PLSLComponentClassBase).Name AS WFName")
            {
                Where = string.Format("EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND " +
                                      "(rel.ObjectID IN (@OrderIds) OR rel.ObjectID IN SUBQUERY(SVCServiceBookingClassBase AS booking, booking.[Expression-ObjectID], booking.Order.[Expression-ObjectID] IN (@OrderIds))))) AND " +
                                      "T(PLSLProcessInstanceClassBase).State IN ({0}, {1})",
                    (int)WorkflowProcessState.Active, (int)WorkflowProcessState.ActiveWithError)
            };
            // The whole array is bound to the one @OrderIds parameter, which both IN lists in the
            // filter use.
            processes.AsqlParameters.Add("@OrderIds", orderIds);
            processes.Load();

            var executor = ServiceLocator.Current.GetInstance<IWorkflowInstanceFactory>().GetExecuter();
            // Holds the process ids already terminated, so a process id that appears in more than
            // one row is terminated at most once.
            var terminated = new HashSet<Guid>();
            foreach (DataRow row in processes.DataSet.Tables[0].Rows)
            {
                var workflowName = ConvertHelper.ParseString(row["WFName"], string.Empty);
                var instanceId = ConvertHelper.ParseGuid(row["WorkflowInstanceId"], Guid.Empty);
                var processId = ConvertHelper.ParseGuid(row["ProcessId"], Guid.Empty);
                // Terminate needs a name, an instance id and a process id, so rows missing any of
                // them are skipped; terminated.Add runs last, so only rows that pass those checks
                // are recorded.
                if (!string.IsNullOrEmpty(workflowName) && instanceId != Guid.Empty && processId != Guid.Empty && terminated.Add(processId))
                {
                    LogHelper.WriteFormat(LogType.INFO, "Terminate workflow '{0}' (process ID = {1}): {2}", workflowName, processId, reason);
                    executor.Terminate(workflowName, processId, instanceId, reason);
                }
            }
        }
    }
}
