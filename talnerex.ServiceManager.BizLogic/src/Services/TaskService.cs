/*
 * Closes, creates and finds tasks through ActivityTask components. Search turns a TaskFilter into
 * a where-string over SPSActivityClassBase and returns the matching object IDs. Both Close
 * overloads converge on the info-based one, which closes each task and flattens the IDs that each
 * Close call returns.
 */
using System;
using System.Linq;
using System.Text;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Components;

namespace talnerex.ServiceManager.BizLogic.Services {
    public class TaskService : BaseActivityFacade<ActivityTask>, ITaskService {
        public Guid[] Close(Guid[] taskIds, string solution, int reason, bool sendMailToUsers, bool disableProceedWorkflow) {
            // Only these four settings are filled; SendMailToInitiator and the other notification
            // flags keep their TaskCloseInfo defaults.
            var info = new TaskCloseInfo();
            info.SolutionText = solution;
            info.ClosingReason = reason;
            info.SendMailToUsers = sendMailToUsers;
            info.DisableProceedWorkflow = disableProceedWorkflow;
            return Close(taskIds, info);
        }

        public Guid CreateTask(TaskInfo info) {
            var task = CreateBusinessComponent(info.ObjectID);
            task.Create(info);
            return task.ObjectId;
        }

        public Guid[] Search(TaskFilter filter) {
            StringBuilder where = new StringBuilder();
            where.Append("UsedInTypeSPSActivityTypeBase IS NOT NULL");
            if (filter.Category != Guid.Empty) {
                where.AppendFormat(" AND Category = '{0}'", filter.Category);
            }
            // The lower bound is exclusive and the upper bound inclusive; both are formatted as
            // #yyyy-MM-dd#, so the time of day is dropped.
            if (filter.CreatedFrom.HasValue) {
                where.AppendFormat(" AND CreatedDate > #{0:yyyy}-{0:MM}-{0:dd}#", filter.CreatedFrom.Value);
            }
            if (filter.CreatedTill.HasValue) {
                where.AppendFormat(" AND CreatedDate <= #{0:yyyy}-{0:MM}-{0:dd}#", filter.CreatedTill.Value);
            }
            if (filter.Responsible != Guid.Empty) {
                where.AppendFormat(" AND Recipient = '{0}'", filter.Responsible);
            }
            if (filter.ResponsibleRole != Guid.Empty) {
                where.AppendFormat(" AND RecipientRole = '{0}'", filter.ResponsibleRole);
            }
            // States become a numeric list; states with values 1 and 3 produce " AND
            // T(SPSCommonClassBase).State IN (1,3)". A null or empty array adds no state filter.
            if (filter.States != null && filter.States.Length > 0) {
                where.Append(" AND T(SPSCommonClassBase).State IN (");
                for (int i = 0; i < filter.States.Length; i++) {
                    if (i > 0) {
                        where.Append(",");
                    }
                    where.Append((int)filter.States[i]);
                }
                where.Append(")");
            }

            var rows = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"),
                "[Expression-ObjectID] As ObjID", where.ToString()).Rows;
            var tasks = new Guid[rows.Count];
            for (int i = 0; i < rows.Count; i++) {
                // Each row's ObjID is cast directly to Guid, in the order the load returned the
                // rows.
                tasks[i] = (Guid)rows[i]["ObjID"];
            }
            return tasks;
        }

        public Guid[] Close(Guid[] taskIds, TaskCloseInfo info) {
            // Each task's Close returns an array of IDs; SelectMany joins them in task order. The
            // query is deferred, and ToArray is what actually closes the tasks.
            return taskIds.SelectMany<Guid, Guid>(id => {
                var task = new ActivityTask(id);
                task.SendMailToAttachedUsers = info.SendMailToUsers;
                task.SendMailToInitiator = info.SendMailToInitiator;
                task.SendMailToRelatedResponsibleUsersOnClose = info.SendMailToRelatedResponsibleUsers;
                task.InformFurtherUsers = info.InformFurtherUsers;
                return task.Close(info);
            }).ToArray();
        }
    }
}
