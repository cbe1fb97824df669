/*
 * Creates approval tasks for an order's service bookings and closes, withdraws or removes them,
 * spreading a decline to the bookings tied to it. CreateApprovalTasks narrows the bookings to
 * those still open, auto-closes bookings that a decider, or a user standing for that decider,
 * already approved, and opens user and role tasks for the rest. CreateApprovalTask builds every
 * task. Closing, whether here or through CloseApprovalTask or CompletelyApproveApprovalTask, runs
 * PrepareApprovalTaskForClosing, which records approvals and declines the remainder with its set
 * members, additional installations, adjustment pairs and required or requiring services. Each
 * close is saved before AddJournalEntryToApprovalTask reads it back.
 */
using Valnonex.BizLogic.Common.Components;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using AsqlHelper = Valnonex.Common.AsqlHelper;
using Valnonex.Common.Extensions;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.WorkProcess.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.Portal.BizLayer.Components;
using ServiceHelper = talnerex.Portal.BizLayer.Components.ServiceHelper;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Engines.Workers.WorkflowEngine;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using ConvertHelper = Valnonex.Common.ConvertHelper;

namespace talnerex.Portal.BizLayer.Approval
{
    /// <summary>
    /// Contains methiods for handling approval tasks
    /// </summary>
    public static class ApprovalTask
    {
        /// <summary>
        /// Order type codes compared only in DeclineRelatedAdjustmentBookings. The order's own Type
        /// must equal ServiceAdjustmentOrderType. Each booking's OrderType then decides whether it
        /// is handled as the CreateServiceOrderType side or the RemoveServiceOrderType side of an
        /// adjustment pair.
        /// </summary>
        private const int CreateServiceOrderType = 10;
        private const int RemoveServiceOrderType = 20;
        private const int ServiceAdjustmentOrderType = 40;

        /// <summary>
        /// Creates approval tasks.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="allApprovalTasks">Regroup all approval tasks create for the info </param>
        /// <returns>Individually opened tasks</returns>
        public static List<Guid> CreateApprovalTasks(ApprovalTaskInfo info, List<Guid> allApprovalTasks = null)
        {
            // A list passed by the caller is appended to, not replaced, so it ends up holding both
            // auto-closed tasks and open tasks. The return value holds open tasks only.
            if (allApprovalTasks == null)
                allApprovalTasks = new List<Guid>();
            // Auto-closed task IDs gathered here are later passed one by one to
            // CatalogOrderApproval together with the open tasks.
            var autoClosedTasks = new List<Guid>();
            ApprovalLogHelper.Debug("Creating approval tasks for order {0}", info.OrderID);

            var tasksObjectIds = new List<Guid>();
            // Only bookings whose ApprovalStatus is still Open take part. If none remain, nothing
            // is created and allApprovalTasks is left untouched.
            var openedBookings = GetOpennedServiceBookings(info.ServiceBookings);
            if (openedBookings.Length == 0)
                return tasksObjectIds;

            // fragment id of order fragment
            var orderFragment = FragmentRequestBase.SimpleLoad(
                PortalConsts.OrderClassBaseID,
                "Requestor, ID",
                "[Expression-ObjectID] = '" + info.OrderID + "'").Rows[0];
            // The order row is looked up by object ID, and Rows[0] throws when no row is found.
            // Requestor seeds the approval history, and the fragment ID ties every task to the
            // order and to its ownership data.
            var orderRequestor = (Guid)orderFragment["Requestor"];
            var orderFragmentId = (Guid)orderFragment["ID"];

            // Create tasks for direct recipients
            if ((info.RecipientRoles == null || info.RecipientRoles.Length == 0) &&
                (info.RecipientUsers == null || info.RecipientUsers.Length == 0))
            {
                // With neither users nor roles given, a single closed task with empty recipient
                // and role is created over all open bookings. The wrapper allows an empty
                // recipient, so the current user is not put in as decider. The comment is
                // formatted with the local time in RFC 1123 form. The method then returns an empty
                // list because no open task exists.
                LogHelper.WriteFormat(LogType.WARN, "No deciders for Approval tasks are specified.");
                // If no decider specified - close approval with the comments about autoapproval
                var approvalTask = CreateApprovalTask(
                    Guid.Empty,
                    Guid.Empty,
                    ApprovalTaskState.Closed,
                    string.Format(
                        ApprovalHelper.GetResourceString("AutoApprovement.Comment.NoDeciders"),
                        DateTime.Now.ToString("r")),
                    orderFragmentId,
                    openedBookings,
                    info);
                allApprovalTasks.Add(approvalTask.ObjectID);
                autoClosedTasks.Add(approvalTask.ObjectID);
            }
            else
            {
                //Check if deciders have related booking 
                var bookingIdsWithDeciders = new List<Guid>();
                // bookingIdsWithDeciders gathers the open bookings that appear in any user's or
                // role's explicit booking list. Duplicates do no harm because the list is only
                // used with Contains.
                if (info.DecisionMakersWithRelatedBookings != null)
                {
                    bookingIdsWithDeciders.AddRange(openedBookings.Where(b => info.DecisionMakersWithRelatedBookings.SelectMany(rb => rb.Value).Contains(b)));
                }
                if (info.DecisionMakerRolesWithRelatedBookings != null)
                {
                    bookingIdsWithDeciders.AddRange(openedBookings.Where(b => info.DecisionMakerRolesWithRelatedBookings.SelectMany(rb => rb.Value).Contains(b)));
                }

                // When at least one open booking is mapped to a decider, bookings mapped to nobody
                // are dropped from this round. Example: open {B1,B2,B3} and user map {U:[B1]}
                // leave {B1}. If none of the open bookings is mapped, all three stay.
                if (bookingIdsWithDeciders.Any())
                {
                    openedBookings = openedBookings.Where(b => bookingIdsWithDeciders.Contains(b)).ToArray();
                }

                // With this flag off, representedUsersMap stays null, GetApprover returns the
                // recipient unchanged, and no task is auto-closed for a user or role member.
                bool skipSameDeciderApprovals = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.SkipSameDeciderApprovals;

                // Maps each user to the bookings they approved in earlier tasks. The requestor is
                // seeded with every booking of this round.
                var orderApprovalHistory = GetOrderApprovalHistory(openedBookings, orderRequestor);

                // Map of proxy users
                Dictionary<Guid, List<Guid>> representedUsersMap = null;

                // allApprovalTaskBookings maps each auto-closed task to its bookings.
                // createdPersonalTasks and createdRoleTasks map each open task to its bookings and
                // its user or role, for the delegation pass further down.
                var allApprovalTaskBookings = new Dictionary<Guid, List<Guid>>();
                var createdPersonalTasks = new Dictionary<Guid, Tuple<List<Guid>, Guid>>();
                var createdRoleTasks = new Dictionary<Guid, Tuple<List<Guid>, Guid>>();

                if (skipSameDeciderApprovals)
                {
                    // we will make separate approvals for every represented user represented useres
                    // e.g. if this task was created for user A and A is represent by user B,
                    // then if user B have already made approval we will create autoapproved tasks for user B to fix A
                    representedUsersMap = ProxyPerson.RepresentedUsersMap(orderApprovalHistory.Keys.ToList());
                }

                // notDecidedBookings is shared by all recipients. Bookings auto-approved for one
                // user or role member are removed from it, so later recipients start from what is
                // left. Once it is empty, the remaining recipients get no task at all.
                var notDecidedBookings = new List<Guid>(openedBookings);
                var proxyUsersWhoApprovedOrder = new List<Guid>();
                //Create personal approval tasks
                if (info.RecipientUsers != null && info.RecipientUsers.Any())
                {
                    foreach (var recipient in info.RecipientUsers)
                    {
                        if (notDecidedBookings.Count == 0)
                        {
                            continue;
                        }
                        // A recipient with an explicit booking list gets that list object itself,
                        // not a copy and not narrowed to notDecidedBookings, so removals made
                        // below also change the list held in info. Otherwise the user filter, if
                        // one is set, narrows the undecided bookings.
                        var taskBookings = new List<Guid>(notDecidedBookings);
                        if (info.DecisionMakersWithRelatedBookings != null && info.DecisionMakersWithRelatedBookings.ContainsKey(recipient))
                        {
                            taskBookings = info.DecisionMakersWithRelatedBookings[recipient];
                        }
                        else if (!string.IsNullOrEmpty(info.BookingFilterForUser))
                        {
                            taskBookings = FilterBookingsByResponsible(taskBookings, recipient, false, info.BookingFilterForUser);
                        }

                        // A recipient whose list or filter leaves no booking is skipped without
                        // any task.
                        if (taskBookings.Count <= 0)
                        {
                            continue;
                        }

                        // reset list of proxy users for new task
                        proxyUsersWhoApprovedOrder.Clear();
                        List<Guid> autoApprovedBookings = null;

                        // check if recipient is proxy for some user who already approved this order
                        var approver = GetApprover(recipient, representedUsersMap, orderApprovalHistory, taskBookings);

                        if (skipSameDeciderApprovals)
                        {
                            // list of bookings that are approved by proxy person
                            autoApprovedBookings = GetBookingsPreviouslyApproved(recipient, representedUsersMap, orderApprovalHistory, taskBookings, notDecidedBookings, proxyUsersWhoApprovedOrder);
                        }

                        // The auto-closed task is closed as Approved in the name of approver and
                        // covers only the bookings found in the history. Its comment names the
                        // recipient and, for proxy approvals, the users whose approvals were
                        // reused.
                        if (autoApprovedBookings != null && autoApprovedBookings.Count > 0)
                        {
                            var comment = GetAutoApprovalComment(Guid.Empty, recipient, proxyUsersWhoApprovedOrder, orderRequestor);

                            var approvalTask = CreateApprovalTask(
                                Guid.Empty,
                                recipient,
                                ApprovalTaskState.Closed,
                                comment,
                                orderFragmentId,
                                autoApprovedBookings.ToArray(),
                                info,
                                approver);

                            allApprovalTasks.Add(approvalTask.ObjectID);
                            autoClosedTasks.Add(approvalTask.ObjectID);

                            allApprovalTaskBookings.Add(approvalTask.ObjectID, autoApprovedBookings);
                        }

                        // taskBookings now holds only bookings nobody approved earlier, and an
                        // open task is made for them, so one recipient can receive both a closed
                        // and an open task. Example: taskBookings {B1,B2}, with B1 approved by a
                        // represented user, gives closed task {B1} and open task {B2}.
                        if (taskBookings.Count > 0)
                        {
                            var approval = CreateApprovalTask(Guid.Empty, recipient, ApprovalTaskState.Open, null, orderFragmentId, taskBookings.ToArray(), info);
                            tasksObjectIds.Add(approval.ObjectID);
                            createdPersonalTasks.Add(approval.ObjectID, new Tuple<List<Guid>, Guid>(taskBookings, recipient));
                        }
                    }
                }

                //Create role approval records
                if (info.RecipientRoles != null && info.RecipientRoles.Any())
                {
                    foreach (var recipientRoleID in info.RecipientRoles)
                    {
                        if (notDecidedBookings.Count == 0)
                        {
                            continue;
                        }
                        // Role recipients follow the same booking selection as users, using the
                        // role map and the role filter.
                        var taskBookings = new List<Guid>(notDecidedBookings);
                        if (info.DecisionMakerRolesWithRelatedBookings != null && info.DecisionMakerRolesWithRelatedBookings.ContainsKey(recipientRoleID))
                        {
                            taskBookings = info.DecisionMakerRolesWithRelatedBookings[recipientRoleID];
                        }
                        else if (!string.IsNullOrEmpty(info.BookingFilterForRole))
                        {
                            taskBookings = FilterBookingsByResponsible(taskBookings, recipientRoleID, true, info.BookingFilterForRole);
                        }

                        if (taskBookings.Count <= 0)
                        {
                            continue;
                        }

                        // Only role members who are keys of representedUsersMap are loaded, each
                        // with their ProxyPerson. Every member may take bookings out of
                        // taskBookings and notDecidedBookings, so the role's open task below
                        // covers only what no member's history already approved.
                        if (skipSameDeciderApprovals)
                        {
                            var roleMembers = FragmentRequestBase.SimpleLoad(
                                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                                "ID, ProxyPerson",
                                $"MemberOf.T(SPSScRoleClassBase).ID = '{recipientRoleID}' AND {AsqlHelper.BuildInCondition("ID", representedUsersMap.Keys)}");

                            foreach (DataRow memberRow in roleMembers.Rows)
                            {
                                var memberId = (Guid)memberRow["ID"];
                                var memberProxy = memberRow.GetField<Guid>("ProxyPerson");

                                proxyUsersWhoApprovedOrder.Clear();
                                var memberAutoApprovedBookings = GetBookingsPreviouslyApproved(memberId, representedUsersMap, orderApprovalHistory, taskBookings, notDecidedBookings, proxyUsersWhoApprovedOrder);
                                if (memberAutoApprovedBookings.Count > 0)
                                {
                                    var comment = GetAutoApprovalComment(recipientRoleID, memberId, proxyUsersWhoApprovedOrder, orderRequestor);

                                    // The closing user is the member when the member is among the
                                    // users whose approval was found, otherwise the member's
                                    // ProxyPerson. An empty ProxyPerson falls back to the member
                                    // inside CreateApprovalTask.
                                    var approvalTask = CreateApprovalTask(recipientRoleID, memberId, ApprovalTaskState.Closed, comment,
                                        orderFragmentId, memberAutoApprovedBookings.ToArray(), info, proxyUsersWhoApprovedOrder.Contains(memberId) ? memberId : memberProxy);

                                    allApprovalTasks.Add(approvalTask.ObjectID);
                                    autoClosedTasks.Add(approvalTask.ObjectID);

                                    allApprovalTaskBookings.Add(approvalTask.ObjectID, memberAutoApprovedBookings);
                                }
                            }
                        }

                        // An open role task has an empty user recipient and is reached through its
                        // role.
                        if (taskBookings.Count > 0)
                        {
                            var approval = CreateApprovalTask(recipientRoleID, Guid.Empty, ApprovalTaskState.Open, null, orderFragmentId, taskBookings.ToArray(), info);
                            tasksObjectIds.Add(approval.ObjectID);
                            createdRoleTasks.Add(approval.ObjectID, new Tuple<List<Guid>, Guid>(taskBookings, recipientRoleID));
                        }
                    }
                }

                // Runs after every task of this round exists. Each auto-closed task is handed,
                // together with all open tasks, to RemoveApprovedBookingsFromSameStepRelatedTasks.
                var catalogOrderApproval = new CatalogOrderApproval();
                foreach (Guid approvalTaskId in autoClosedTasks)
                {
                    catalogOrderApproval.RemoveApprovedBookingsFromSameStepRelatedTasks(approvalTaskId, tasksObjectIds.ToArray());
                }

                // Runs only when auto-approval consumed every undecided booking while open tasks
                // still exist. Each open task is deleted, walking from the end so that
                // RemoveAt(index) does not shift entries not yet visited. The list is empty
                // afterwards, and so is the return value.
                if (notDecidedBookings.Count == 0 && tasksObjectIds.Count > 0)
                {
                    // All bookings approved in 1st step by proxy or previous approval, so we don't need to create any new task
                    //Delete previous tasks
                    for (var index = tasksObjectIds.Count - 1; index >= 0; index--)
                    {
                        var createdTaskId = tasksObjectIds[index];

                        foreach (var approvalTaskId in allApprovalTaskBookings.Keys)
                        {
                            // A deleted personal task's user is added as a Delegator on every
                            // auto-closed task that shares at least one booking with it. A role
                            // task's role goes to DelegatedRoles in the same way. Each such change
                            // is saved at once.
                            if (createdPersonalTasks.ContainsKey(createdTaskId))
                            {
                                var createdTask = createdPersonalTasks[createdTaskId];

                                // Only the auto-closed tasks created in this call are visited, and
                                // each of them has an entry in allApprovalTaskBookings.
                                if (createdTask.Item1.Any(b => allApprovalTaskBookings[approvalTaskId].Contains(b)))
                                {
                                    var approvalDbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, approvalTaskId);
                                    var delegators = approvalDbObject.Related["SVCApprovalTaskClassBase", "Delegators"];
                                    delegators.AddRef(createdTask.Item2);

                                    approvalDbObject.Update();
                                }
                            }

                            if (createdRoleTasks.ContainsKey(createdTaskId))
                            {
                                var createdTask = createdRoleTasks[createdTaskId];

                                if (createdTask.Item1.Any(b => allApprovalTaskBookings[approvalTaskId].Contains(b)))
                                {
                                    var approvalDbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, approvalTaskId);
                                    var delegatedRoles = approvalDbObject.Related["SVCApprovalTaskClassBase", "DelegatedRoles"];
                                    delegatedRoles.AddRef(createdTask.Item2);

                                    approvalDbObject.Update();
                                }
                            }
                        }

                        // The open task is loaded again by ID and deleted only after the
                        // auto-closed tasks have been updated.
                        var dbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, createdTaskId);
                        
                        tasksObjectIds.RemoveAt(index);

                        dbObject.Delete();
                    }
                }

                ApprovalLogHelper.Info("{0} open approval tasks have been created", tasksObjectIds?.Count);

                if (tasksObjectIds?.Count > 0)
                {
                    // Open tasks are appended after the auto-closed ones, so allApprovalTasks
                    // lists closed tasks first.
                    allApprovalTasks.AddRange(tasksObjectIds);
                }

                ApprovalLogHelper.Info("{0} total approval tasks have been created", allApprovalTasks.Count);
            }

            return tasksObjectIds;
        }

        /// <summary>
        /// Builds the comment of an auto-closed task from a resource format with two slots: {0} is
        /// the display name of recipientId and {1} is a comma-separated list of the other users. A
        /// recipient equal to the requestor gets the requestor text. A recipient found among the
        /// approving users gets the user or role-member text. Otherwise the proxy text also lists
        /// the approving users. roleId only chooses between user and role-member wording.
        /// </summary>
        private static string GetAutoApprovalComment(Guid roleId, Guid recipientId, List<Guid> proxyUsersWhoApprovedOrder, Guid orderRequestor)
        {
            string resourceKey;

            var neededUsers = new List<Guid>();

            var userWhoApprovedId = recipientId;

            if (recipientId == orderRequestor)
            {
                userWhoApprovedId = orderRequestor;
                resourceKey = ApprovalHelper.GetResourceString(@"AutoApprovement.Comment.UserIsRequestor");
                neededUsers.Add(orderRequestor);
            }
            else
            {
                neededUsers.Add(recipientId);
                if (proxyUsersWhoApprovedOrder.Contains(recipientId))
                {
                    resourceKey = ApprovalHelper.GetResourceString(roleId == Guid.Empty
                        ? "AutoApprovement.Comment.UserApprove"
                        : "AutoApprovement.Comment.RoleMemberApprove");
                }
                else
                {
                    resourceKey = ApprovalHelper.GetResourceString(roleId == Guid.Empty
                        ? "AutoApprovement.Comment.UserProxyApprove"
                        : "AutoApprovement.Comment.RoleMemberProxyApprove");

                    neededUsers.AddRange(proxyUsersWhoApprovedOrder);
                }
            }

            // Names come from the user class display expression. A user ID with no row leaves its
            // slot or list entry empty, and other names appear in row order. Example: approver A
            // with proxies P1 and P2 gives {0} = A and {1} = P1, P2.
            var userDisplayStr = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            var userWhoApprovedDisplayName = string.Empty;
            var otherUsersDisplayNames = string.Empty;

            var userNames = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                userDisplayStr + " As UserName, ID", 
                AsqlHelper.BuildInCondition("ID", neededUsers));

            foreach (DataRow userInfo in userNames.Rows)
            {
                var idField = (Guid)userInfo["ID"];
                var userName = (string)userInfo["UserName"];
                if (idField == userWhoApprovedId)
                {
                    userWhoApprovedDisplayName = userName;
                }
                else
                {
                    if(otherUsersDisplayNames.Length > 0)
                        otherUsersDisplayNames += ", ";
                    otherUsersDisplayNames += userName;
                }
            }

            return string.Format(resourceKey, userWhoApprovedDisplayName, otherUsersDisplayNames);
        }

        /// <summary>
        /// Looks up the users listed for recipientId in representedUsers and, for each, the
        /// bookings approvalHistory records for them. Each such booking still in taskBookings is
        /// moved out of taskBookings and notDecidedBookings into the result, and the user is
        /// recorded once in proxyUsersWhoApprovedOrder. All passed collections are changed in
        /// place. A recipient absent from representedUsers yields an empty list and changes
        /// nothing.
        /// </summary>
        private static List<Guid> GetBookingsPreviouslyApproved(Guid recipientId, IDictionary<Guid, List<Guid>> representedUsers, IDictionary<Guid, List<Guid>> approvalHistory, ICollection<Guid> taskBookings, ICollection<Guid> notDecidedBookings, ICollection<Guid> proxyUsersWhoApprovedOrder)
        {
            var autoApprovedBookings = new List<Guid>();

            if (representedUsers.TryGetValue(recipientId, out var taskForUser))
            {
                foreach (var proxyUserID in taskForUser)
                {
                    if (approvalHistory.TryGetValue(proxyUserID, out var userApprovedBookings))
                    {
                        foreach (var bookingId in userApprovedBookings)
                        {
                            // A booking is taken only once. After its removal from taskBookings, a
                            // second user with the same approval no longer finds it.
                            if (!taskBookings.Contains(bookingId))
                            {
                                continue;
                            }

                            autoApprovedBookings.Add(bookingId);
                            taskBookings.Remove(bookingId);
                            notDecidedBookings.Remove(bookingId);

                            if (!proxyUsersWhoApprovedOrder.Contains(proxyUserID))
                            {
                                proxyUsersWhoApprovedOrder.Add(proxyUserID);
                            }
                        }
                    }
                }
            }

            return autoApprovedBookings;
        }

        /// <summary>
        /// Reads the approved-bookings relation for the given bookings and groups it by the
        /// Recipient of the approving task. Rows with no user recipient, such as role tasks, are
        /// skipped. The requestor is entered first with every booking, so the requestor counts as
        /// having approved all of them, and no booking is listed twice for one user. Example:
        /// bookings {B1,B2}, requestor R and one row B1 by U give {R:[B1,B2], U:[B1]}.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> GetOrderApprovalHistory(Guid[] bookings, Guid orderRequestor)
        {
            var approvedBookingsWhere = AsqlHelper.BuildInCondition("ApprovedByTasks", bookings);

            var orderApprovals = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0"),
                "ApprovedByTasks As BookingID, ApprovedBookings.Recipient As UserID",
                approvedBookingsWhere);

            var bookingApproversMap = new Dictionary<Guid, List<Guid>>
            {
                {orderRequestor, bookings.ToList()}
            };

            if (orderApprovals.Rows.Count > 0)
            {
                foreach (DataRow approvalBooking in orderApprovals.Rows)
                {
                    if (approvalBooking["UserID"] is DBNull)
                    {
                        continue;
                    }
                    var userId = (Guid)approvalBooking["UserID"];
                    var bookingId = (Guid)approvalBooking["BookingID"];

                    if (!bookingApproversMap.TryGetValue(userId, out List<Guid> userBookingApprovals))
                    {
                        userBookingApprovals = new List<Guid>();
                        bookingApproversMap.Add(userId, userBookingApprovals);
                    }
                    if (!userBookingApprovals.Contains(bookingId))
                    {
                        userBookingApprovals.Add(bookingId);
                    }
                }
            }

            return bookingApproversMap;
        }

        /// <summary>
        /// Removes obsolete approval tasks
        /// </summary>
        public static void CloseObsoleteApprovalTasks(Guid baseTaskId, Guid[] tasksID)
        {
            // The query keeps listed tasks that are Closed, or Open with at least one Open booking
            // not approved by any listed task. Every other listed task is obsolete: its user
            // recipient is added to the base task's Delegators and its role to DelegatedRoles, and
            // the task is deleted. The base task is saved once, after all deletions.
            var where = new StringBuilder();
            where.Append(AsqlHelper.BuildInCondition("[Expression-ObjectID]", tasksID));
            where.Append(" AND ((");

            where.AppendFormat("T(SPSCommonClassBase).State = {0} AND ", (int)ApprovalTaskState.Open);
            //when current task open and{...}
            where.AppendFormat(@"EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] as T, T.ID, t.Bookings = base.ID AND t.ApprovalTasks.ApprovalStatus = {0} AND 
					NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0]  AS A, A.ID, A.ApprovedByTasks = t.ApprovalTasks AND {1}))))",
				(int)BookingApprovalStatus.Open, AsqlHelper.BuildInCondition("A.ApprovedBookings.[Expression-ObjectID]", tasksID));//{...} booking not approved by accepted task

            where.Append(")");
            where.AppendFormat(" OR T(SPSCommonClassBase).State = {0}", (int)ApprovalTaskState.Closed);
            where.Append(")");

            var tblTasks = FragmentRequestBase.SimpleLoad(
                PortalConsts.ApprovalClassBaseID, "[Expression-ObjectID] As TaskObjID, ID", where.ToString());

            // Starting from all given IDs and removing each kept row leaves the obsolete ones. A
            // loaded object that reports IsEmpty is skipped.
            var obsoleteTasks = new List<Guid>(tasksID);
            foreach (DataRow row in tblTasks.Rows)
            {
                obsoleteTasks.Remove((Guid)row["TaskObjID"]);
            }

            var baseTaskDbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, baseTaskId);

            foreach (var taskId in obsoleteTasks)
            {
                var taskDbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, taskId);
                if (taskDbObject.IsEmpty)
                    continue;

                var recipient = taskDbObject.ObjectDataSet.Tables["SVCApprovalTaskClassBase"].Rows[0]["Recipient"];
                var recipientRole = taskDbObject.ObjectDataSet.Tables["SVCApprovalTaskClassBase"].Rows[0]["RecipientRole"];

                if (!(recipient is DBNull))
                {
                    baseTaskDbObject.Related["SVCApprovalTaskClassBase", "Delegators"].AddRef((Guid)recipient);
                }

                if (!(recipientRole is DBNull))
                {
                    baseTaskDbObject.Related["SVCApprovalTaskClassBase", "DelegatedRoles"].AddRef((Guid)recipientRole);
                }

                ApprovalLogHelper.Info($"Remove obsolete Approval task Object ID = {taskId}");
                taskDbObject.Delete();
            }

            baseTaskDbObject.Update();
        }

        /// <summary>
        /// Helper to extract IDs of bookings where approval is "Open"
        /// </summary>
        /// <param name="bookings">IDs of service bookings, that approval task should handle</param>
        /// <returns>Array of service bookings with opened approval</returns>
        private static Guid[] GetOpennedServiceBookings(IEnumerable<Guid> bookings)
        {
            // Returns the subset of bookings whose ApprovalStatus equals Open, in query order. IDs
            // with no matching booking drop out.
            string where = string.Format(@"{0} AND ApprovalStatus = {1}",
                AsqlHelper.BuildInCondition("ID", bookings),
                ((int)BookingApprovalStatus.Open).ToString());
            DataTable table = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID", where);
            return DALHelper.ConverTableToGuidArray(table, "ID");
        }

        /// <summary>
        /// Filter bookings by conditions in filterExpression 
        /// </summary>
        /// <param name="bookings">List of bookings need to be filtered. If null or Count = 0 - filter query will be applied to all bookings</param>
        /// <param name="responsibleId">Id of user or role that is responsible for the approval task  </param>
        /// <param name="forRole">Is responsible for the Approval task user or role </param>
        /// <param name="filterExpression">expression to convert into SQL Where expression </param>
        private static List<Guid> FilterBookingsByResponsible(List<Guid> bookings, Guid responsibleId, bool forRole, string filterExpression)
        {
            // filterExpression is a semicolon-separated list, and empty parts are ignored. Parts
            // starting with SUBQUERY, in any case, get %recipientId%, %responsibleId% and %id%
            // replaced by responsibleId and are ANDed as ID IN part. Every other part is ORed as
            // base.ID = SR.part, where SR is the user or role row with ID responsibleId. So a
            // booking passes when that field of the responsible's record points to it. Example:
            // parts X;Y give one EXISTS with base.ID = SR.X OR base.ID = SR.Y.
            if (string.IsNullOrEmpty(filterExpression))
                return bookings;

            var where = new StringBuilder();

            var memberCondition = new StringBuilder();
            where.Append(AsqlHelper.BuildInCondition("ID", bookings));
            var conditions = filterExpression.Split(';');
            foreach (var cond in conditions)
            {
                var condTrimmed = cond.Trim();
                if (string.IsNullOrEmpty(condTrimmed))
                    continue;

                if (condTrimmed.StartsWith("SUBQUERY", StringComparison.CurrentCultureIgnoreCase))
                {
                    var id = responsibleId.ToString();
                    condTrimmed = condTrimmed.Replace("%recipientId%", id).Replace("%responsibleId%", id).Replace("%id%", id);

                    where.AppendFormat(" AND ID IN {0}", condTrimmed);
                }
                else
                {
                    if (memberCondition.Length > 0)
                    {
                        memberCondition.Append(" OR ");
                    }
                    memberCondition.Append("base.ID = SR." + condTrimmed);
                }
            }

            if (memberCondition.Length > 0)
            {
                where.AppendFormat(" AND EXISTS(SUBQUERY({0} AS SR, SR.ID, SR.ID = '{1}' AND ({2})))",
                    forRole ? "SPSScRoleClassBase" : "SPSUserClassBase", responsibleId, memberCondition);
            }

            string whereExpression = where.ToString();


            DataTable table = null;
            // A failing query is logged with the built expression and rethrown unchanged, which
            // stops the whole task creation.
            try
            {
                table = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID", whereExpression);
            }
            catch (Exception)
            {
                ApprovalLogHelper.Info(@"Error encountered while filtering Service Bookings for the Approval Task. Check Bookings filtering query. Where Expression: {0}", where.ToString());
                throw;
            }
            return DALHelper.ConverTableToGuidArray(table, "ID").ToList(); ;

        }

        /// <summary>
        /// Takes creator, workflow fields and step from info and passes emptyRecipientIsValid as
        /// true. An auto-closed task without a recipient therefore keeps an empty closing user
        /// instead of the current user. CreateForOrder becomes IsCommonOrderApproval, and approver
        /// becomes the closing user.
        /// </summary>
        private static SPSObject CreateApprovalTask(
            Guid recipientRoleId,
            Guid recipientId,
            ApprovalTaskState state,
            string deciderComment,
            Guid orderFragmentId,
            Guid[] bookings,
            ApprovalTaskInfo info,
            Guid approver = default(Guid))
        {
            return CreateApprovalTask(recipientRoleId, recipientId, info.CreatorID, state, deciderComment,
                    orderFragmentId, bookings, info.WorkflowID, info.ApprovalStep, true,
                    info.WorkflowQueueKey, info.BookmarkId, info.CreateForOrder, info, approver);
        }

        /// <param name="creatorID">ID of fragment represented creator</param>
        internal static SPSObject CreateApprovalTask(
            Guid recipientRoleID,
            Guid recipientID,
            Guid creatorID,
            ApprovalTaskState state,
            string deciderComment,
            Guid orderFragmentID,
            Guid[] bookings,
            Guid wflInstanceID,
            int approvalStep,
            bool emptyRecipientIsValid = false,
            string workflowQueueName = null,
            Guid bookmarkId = default(Guid),
            bool isCommonApproval = false,
            ApprovalTaskInfo info = null,
            Guid proxyPerson = default(Guid))
        {
            // Null or empty bookings throw ArgumentException before any object is created.
            if (bookings == null || bookings.Length == 0)
            {
                throw new ArgumentException("Approval Tasks is not created, because service bookings is not defined");
            }

            var approvalObj = ObjectRequest.CreateObject(PortalConsts.ApprovalTypeID);

            ApprovalLogHelper.Info("Creating approval task, Object ID = {0}", approvalObj.ObjectID);

            DataRow row = approvalObj["SVCApprovalTaskClassBase"];
            // Optional columns are written only for non-empty values and stay unset otherwise.
            if (creatorID != Guid.Empty)
                row["Creator"] = creatorID;
            row["CreatedDate"] = DateTime.UtcNow;
            row["Order"] = orderFragmentID;
            row["IsCommonOrderApproval"] = isCommonApproval;
            if (wflInstanceID != Guid.Empty)
            {
                row["WorkflowID"] = wflInstanceID;
            }

            if (!string.IsNullOrEmpty(workflowQueueName))
            {
                row["WorkflowQueueName"] = workflowQueueName;
            }

            if (bookmarkId != Guid.Empty)
            {
                row["WorkflowBookmark"] = bookmarkId;
            }

            // A positive approvalStep wins. WorkflowStep is written only when the step is zero or
            // less and info carries one.
            if (approvalStep > 0)
            {
                row["ApprovalStep"] = approvalStep;
            }
            else if (info != null && info.WorkflowStep != Guid.Empty)
            {
                row["WorkflowStep"] = info.WorkflowStep;
            }

            if (info != null && info.CustomFormUXBaseId != Guid.Empty)
            {
                row["CustomFormUX"] = info.CustomFormUXBaseId;
            }

            var relBookings = approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"];
            foreach (var bookingGuid in bookings)
            {
                relBookings.AddRef(bookingGuid);
            }

            // Recipient and InitialDecider start equal. Closing may later replace Recipient with
            // the closing user and move the former one into Delegators, while InitialDecider keeps
            // the first value.
            if (recipientID != Guid.Empty)
            {
                row["Recipient"] = recipientID;
                row["InitialDecider"] = recipientID;
            }

            if (recipientRoleID != Guid.Empty)
            {
                row["RecipientRole"] = recipientRoleID;
                row["InitialDeciderRole"] = recipientRoleID;
            }

            // OU, cost center and location are copied from the order, so each task carries its
            // order's ownership.
            var orderOwnerships = Utility.Common.GetOwnerShipInfo(PortalConsts.OrderClassBaseID, orderFragmentID);

            approvalObj["SPSCommonClassBase"]["OU"] = orderOwnerships.OU;
            approvalObj["SPSCommonClassBase"]["CostCenter"] = orderOwnerships.CostCenter;
            approvalObj["SPSCommonClassBase"]["Location"] = orderOwnerships.Location;


            approvalObj["SPSCommonClassBase"]["State"] = state;
            // A task created closed is marked Proceeded and closed as Approved for all the
            // bookings passed in. It is closed in the name of proxyPerson, or recipientID when
            // proxyPerson is empty. An open task instead keeps deciderComment as its reason text.
            if (state == ApprovalTaskState.Closed)
            {
                row["Proceeded"] = 1;
                PrepareApprovalTaskForClosing(approvalObj, ApprovalTaskCloseReason.Approved, deciderComment,
                    proxyPerson != default(Guid) ? proxyPerson : recipientID, bookings,
                    emptyRecipientIsValid, false, false);
            }
            else if (!string.IsNullOrEmpty(deciderComment))
                row["Reason"] = deciderComment;

            // The object is saved before the journal entry is written, and the journal reads the
            // reason that was just stored.
            approvalObj.Update();
            AddJournalEntryToApprovalTask(approvalObj);

            ApprovalLogHelper.Info("Approval task created, ObjectID = {0}", approvalObj.ObjectID);

            return approvalObj;
        }

        /// <summary>
        /// Passes emptyUserIsValid and allBookingsApproved as false, so an empty userId becomes the
        /// current user and only approvedBookings count as approved.
        /// </summary>
        private static void PrepareApprovalTaskForClosing(SPSObject approvalObj, ApprovalTaskCloseReason reason, string comments, Guid userId, IReadOnlyCollection<Guid> approvedBookings, bool declineRelatedSetBookings)
        {
            PrepareApprovalTaskForClosing(approvalObj, reason, comments, userId, approvedBookings, false, false, declineRelatedSetBookings);
        }

        private static void PrepareApprovalTaskForClosing(SPSObject approvalObj, ApprovalTaskCloseReason reason, string comments, Guid userId, IReadOnlyCollection<Guid> approvedBookings, bool emptyUserIsValid, bool allBookingsApproved, bool declineRelatedSetBookings)
        {
            // An empty user is replaced by the current interactive user unless emptyUserIsValid is
            // set. With it set, Recipient is left as it is.
            if (userId == Guid.Empty && !emptyUserIsValid)
            {
                userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }

            if (userId != Guid.Empty)
            {
                // A closer who differs from the stored Recipient takes over Recipient, and the
                // former recipient is kept in Delegators.
                var originalUserId = approvalObj["SVCApprovalTaskClassBase"]["Recipient"];
                if (!(originalUserId is DBNull) && (Guid)originalUserId != userId)
                {
                    approvalObj.Related["SVCApprovalTaskClassBase", "Delegators"].AddRef((Guid)originalUserId);
                }

                approvalObj["SVCApprovalTaskClassBase"]["Recipient"] = userId;
            }
            // State becomes Closed for every reason, Withdraw included. The reason is stored as an
            // int, which is the type AddJournalEntryToApprovalTask tests for.
            approvalObj["SVCApprovalTaskClassBase"]["ClosedDate"] = DateTime.UtcNow;
            approvalObj["SPSCommonClassBase"]["State"] = (int)ApprovalTaskState.Closed;
            approvalObj["SPSCommonClassBase"]["Reason"] = (int)reason;

            // New comments are appended after any existing reason text, separated by an empty
            // line. A task with no earlier text simply takes the new comment.
            if (!string.IsNullOrEmpty(comments))
            {
                var existingComment = approvalObj["SVCApprovalTaskClassBase"]["Reason"] as string;
                if (existingComment != null)
                {
                    comments = existingComment + "\n\n" + comments;
                }
                approvalObj["SVCApprovalTaskClassBase"]["Reason"] = comments;
            }
            //Set approve status for booking
            var approvedIds = new List<Guid>();
            // Approvals are recorded only for reason Approved and when there is something to
            // approve. Only bookings the task already holds enter ApprovedBookings, so an ID in
            // approvedBookings that the task lacks is ignored here. approvedIds is filled only in
            // the all-approved case, where approvedBookings may be null.
            if (reason == ApprovalTaskCloseReason.Approved
                && (allBookingsApproved || (approvedBookings != null && approvedBookings.Count > 0)))
            {
                var partBookings = approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"].GetRef();
                var relApprovedBookings = approvalObj.Related["SVCApprovalTaskClassBase", "ApprovedBookings"];

                var approvedBookingsIDs = new List<Guid>();
                if (!allBookingsApproved)
                {
                    approvedBookingsIDs.AddRange(approvedBookings);
                }

                foreach (var item in partBookings)
                {
                    if (allBookingsApproved || approvedBookingsIDs.Contains((Guid)item))
                    {
                        relApprovedBookings.AddRef((Guid)item);

                        if (allBookingsApproved)
                            approvedIds.Add((Guid)item);
                    }
                }
            }

            // Withdraw skips all decline handling, so withdrawing changes no booking's approval
            // status.
            if (reason != ApprovalTaskCloseReason.Withdraw)
            {
                // The task's bookings are reloaded without withdrawn ones and with IncludeHidded
                // false, then flattened with their child services into assignedBookings.
                var assignedBookings = approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"].GetRef().Cast<Guid>().ToList();
                var where = $"{AsqlHelper.BuildInCondition("ID", assignedBookings)} AND T(SPSCommonClassBase).State <> {(int)BookingState.Withdrawn}";
                var request = new BookingsRequestInfo { WhereExpression = where, LoadChildren = false, IncludeHidded = false };
                var result = BookingsRequest.GetBookings(request);
                assignedBookings.Clear();
                Hierarchy.Visit(
                    result.Bookings,
                    b => b.ChildServices,
                    b => assignedBookings.Add(b.FragmentID));

                var approvedByUser = reason == ApprovalTaskCloseReason.Approved && approvedBookings != null
                    ? new List<Guid>(approvedBookings)
                    : new List<Guid>();

                if (allBookingsApproved)
                {
                    foreach (var id in approvedIds)
                    {
                        approvedByUser.Add(id);
                    }
                }

                // Every assigned booking that is not approved gets declined. Example: assigned
                // {B1,B2,B3} and approved {B1} leave {B2,B3}. With reason Declined nothing counts
                // as approved, so all three are declined.
                var notApprovedByUser = new List<Guid>();
                foreach (var id in assignedBookings)
                {
                    if (!approvedByUser.Contains(id))
                        notApprovedByUser.Add(id);
                }

                if (notApprovedByUser.Count > 0)
                {
                    // The declined set is reloaded with children, so child bookings of declined
                    // bookings are declined too, and withdrawn bookings drop out of the set.
                    var declinedRequest = new BookingsRequestInfo
                    {
                        WhereExpression = $"{AsqlHelper.BuildInCondition("ID", notApprovedByUser)} AND T(SPSCommonClassBase).State <> {(int)BookingState.Withdrawn}",
                        LoadChildren = true,
                        IncludeHidded = false
                    };
                    var declinedResult = BookingsRequest.GetBookings(declinedRequest);

                    var allBookings = new List<Guid>();

                    Hierarchy.Visit(
                        declinedResult.Bookings,
                        b => b.ChildServices,
                        b => allBookings.Add(b.FragmentID));

                    notApprovedByUser = allBookings;

                    // Each cascade adds to notApprovedByUser in place, so every later step sees
                    // what earlier ones added. The set-member step runs both before and after the
                    // required-service steps, so bookings declined through dependencies also pull
                    // in their set members. A false declineRelatedSetBookings limits set-member
                    // collection to hidden bookings.
                    DeclinedRelatedAdditionalBookings(notApprovedByUser);

                    if (declineRelatedSetBookings)
                    {
                        DeclineServiceSetChildBookings(approvalObj, notApprovedByUser, false);
                    }
                    else
                    {
                        DeclineServiceSetChildBookings(approvalObj, notApprovedByUser, true);
                    }

                    DeclineRelatedAdjustmentBookings(approvalObj, notApprovedByUser);

                    DeclineBookingsWithRejectedRequiredBookings(approvalObj, notApprovedByUser);

                    DeclineRequiredBookingsForRejected(approvalObj, notApprovedByUser, approvedByUser);

                    if (declineRelatedSetBookings)
                    {
                        DeclineServiceSetChildBookings(approvalObj, notApprovedByUser, false);
                    }
                    else
                    {
                        DeclineServiceSetChildBookings(approvalObj, notApprovedByUser, true);
                    }
                   

                    // For an approval with declines, the stored reason becomes
                    // DeclinedSomeBookings, or Declined when the final declined count equals the
                    // assigned count. Example: 2 assigned, none approved and nothing pulled in
                    // gives 2 = 2, so the reason is Declined.
                    if (reason == ApprovalTaskCloseReason.Approved)
                    {
                        var approvalReason = ApprovalTaskCloseReason.DeclinedSomeBookings;
                        if (notApprovedByUser.Count == assignedBookings.Count)
                        {
                            approvalReason = ApprovalTaskCloseReason.Declined;
                        }

                        approvalObj["SPSCommonClassBase"]["Reason"] = (int)approvalReason;
                    }
                }

                //Set approved statuses to bookings which are declined for this approval task
                ApprovalHelper.SetApprovalStatusForBookings(notApprovedByUser, BookingApprovalStatus.Declined);
            }
        }

        /// <summary>
        /// Writes an entry only when the common Reason holds an int. Approved and
        /// DeclinedSomeBookings log an approval, with or without a comment depending on the task's
        /// reason text. Declined logs a decline, and any other reason, such as Withdraw, writes
        /// nothing. The entry's creator is the current interactive user even when the task was
        /// closed for someone else.
        /// </summary>
        private static void AddJournalEntryToApprovalTask(SPSObject approvalObj)
        {
            var journalAction = ActivityAction.Unknown;
            if (approvalObj["SPSCommonClassBase"]["Reason"] is int reason)
            {
                // A missing text reads as DBNull, whose ToString is empty, so the plain approve
                // action is chosen.
                var comment = approvalObj["SVCApprovalTaskClassBase"]["Reason"].ToString();
                switch (reason)
                {
                    case (int)ApprovalTaskCloseReason.Approved:
                    case (int)ApprovalTaskCloseReason.DeclinedSomeBookings:
                        journalAction = string.IsNullOrEmpty(comment) ? ActivityAction.OrderApprove : ActivityAction.OrderApproveWithComment;
                        break;
                    case (int)ApprovalTaskCloseReason.Declined:
                        journalAction = ActivityAction.OrderDecline;
                        break;
                }
                if (journalAction != ActivityAction.Unknown)
                {
                    var entry = new JournalEntry(approvalObj.ObjectID, approvalObj.TypeID, (int)journalAction)
                    {
                        Comments = HtmlConverter.ConvertPlainTextToHtml(comment),
                        Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
                    };
                    JournalManager.AddJournalEntry(entry);
                }
            }
        }

        /// <summary>
        /// Does anything only when the order's Type equals ServiceAdjustmentOrderType. A declined
        /// CreateServiceOrderType booking also declines its AdjustmentBooking, and a declined
        /// RemoveServiceOrderType booking declines the booking whose AdjustmentBooking points at
        /// it. Added bookings join declinedBookings during the loop, so one found later in
        /// orderBookings is handled in turn. Each added booking is attached to the task's Bookings
        /// and removed from ApprovedBookings.
        /// </summary>
        private static void DeclineRelatedAdjustmentBookings(ISPSObject approvalObj, ICollection<Guid> declinedBookings)
        {
            var orderId = (Guid)approvalObj["SVCApprovalTaskClassBase"]["Order"];
            var orderType = ConvertHelper.ParseInt(ClassReader.GetValue("SPSSelfServiceOrderItemClassBase", orderId, "Type"));
            var relatedAdditionalBookings = new List<Guid>();
            //get all request bookings for this order
            if (orderType == ServiceAdjustmentOrderType)
            {
                var orderBookings = new List<ServiceBookingInfo>();
                BizLayer.Components.Order.GetOrderBookingsInfos(orderId, null, delegate (ServiceBookingInfo bookingInfo)
                {
                    orderBookings.Add(bookingInfo);
                });
                foreach (var bookingInfo in orderBookings)
                {
                    //if booking is declined
                    if (declinedBookings.Contains(bookingInfo.FragmentID))
                    {
                        //if booking is install booking and has related adjustment booking
                        if (bookingInfo.OrderType == CreateServiceOrderType && bookingInfo.AdjustmentBooking != null && bookingInfo.AdjustmentBooking.FragmentID != Guid.Empty)
                        {
                            //decline adjustment booking
                            if (!declinedBookings.Contains(bookingInfo.AdjustmentBooking.FragmentID))
                            {
                                relatedAdditionalBookings.Add(bookingInfo.AdjustmentBooking.FragmentID);
                                declinedBookings.Add(bookingInfo.AdjustmentBooking.FragmentID);
                            }
                        }
                        else
                        {
                            //if booking is uninstall and has reference to installbooking
                            if (bookingInfo.OrderType == RemoveServiceOrderType)
                            {
                                var uninstallBookingId = bookingInfo.FragmentID;
                                var installBookingInfo = orderBookings.Find(itemInfo => itemInfo.AdjustmentBooking != null && itemInfo.AdjustmentBooking.FragmentID == uninstallBookingId);
                                //decline installbooking

                                if (installBookingInfo != null && !declinedBookings.Contains(installBookingInfo.FragmentID))
                                {
                                    relatedAdditionalBookings.Add(installBookingInfo.FragmentID);
                                    declinedBookings.Add(installBookingInfo.FragmentID);
                                }
                            }
                        }
                    }
                }
                //add additional bookings to declined bookings to approvaltask bookings and delete from list with not decided bookings
                var bookingRelation = approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"];
                var approvedBookingRelation = approvalObj.Related["SVCApprovalTaskClassBase", "ApprovedBookings"];

                foreach (var itemId in relatedAdditionalBookings)
                {
                    bookingRelation.AddRef(itemId);
                    approvedBookingRelation.RemoveRef(itemId);
                }
            }
        }

        /// <summary>
        /// Removes Approval task from incuding specific bookings or deletes it if all remained bookings are excluded
        /// </summary>
        private static void RemoveBookingsFromApprovalTasks(string approvalTasksWhere, List<Guid> bookingsId)
        {
            // For each relation row matching approvalTasksWhere, loads the task and removes every
            // ID in bookingsId from its Bookings, whether or not the task held it. A task left
            // with no bookings is deleted, and its WorkflowBookmark is kept once for cancelling.
            // After the loop, all collected bookmarks are cancelled in one call.
            var table = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName(
                    "SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase"),
                "ApprovalTasks As BookingID, Bookings.[Expression-ObjectId] as ApprovalTaskObjID, Bookings.WorkflowBookmark as WorkflowBookmark",
                approvalTasksWhere);

            var workflowBookmarkToCancel = new List<Guid>();
            foreach (DataRow row in table.Rows)
            {
                // Rows without a task object ID are skipped.
                var taskObjId = ConvertHelper.ParseGuid(row["ApprovalTaskObjID"], Guid.Empty);
                if (taskObjId == Guid.Empty)
                    continue;
                var taskDbObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, taskObjId);

                if (taskDbObject.IsEmpty)
                    continue;

                var bookings = taskDbObject.Related["SVCApprovalTaskClassBase", "Bookings"];
                bool updateNeeded = false;

                foreach (var bookingGuid in bookingsId)
                {
                    bookings.RemoveRef(bookingGuid);
                    updateNeeded = true;
                }

                // The remaining references decide deletion. The task is still passed to Update
                // afterwards, because updateNeeded is set.
                var newBookings = bookings.GetRef();
                if (newBookings.Count == 0)
                {
                    //remove workflow cancel  
                    Guid bookmarkId = ConvertHelper.ParseGuid(row["WorkflowBookmark"], Guid.Empty);
                    if (bookmarkId != Guid.Empty && !workflowBookmarkToCancel.Contains(bookmarkId))
                    {
                        workflowBookmarkToCancel.Add(bookmarkId);
                    }
                    taskDbObject.Delete();
                    updateNeeded = true;
                }

                if (updateNeeded)
                    taskDbObject.Update();
            }

            //Cancel workflows

            if (workflowBookmarkToCancel.Count > 0)
            {
                WorkflowHelper.CancelWorkflows(workflowBookmarkToCancel);
            }
        }

        /// <summary>
        /// Walks the subtree depth-first and adds each booking not yet in declinedBookings to both
        /// lists. With onlyHidden, only hidden bookings are added, but the children of skipped
        /// bookings are still visited. notProcessedBookings therefore receives only bookings
        /// declined by this walk.
        /// </summary>
        private static void CollectChildBookings(ServiceBookingInfo bookingInfo, ICollection<Guid> declinedBookings, ICollection<Guid> notProcessedBookings, bool onlyHidden)
        {
            if (!declinedBookings.Contains(bookingInfo.FragmentID) && (!onlyHidden || bookingInfo.IsHidden))
            {
                declinedBookings.Add(bookingInfo.FragmentID);
                notProcessedBookings.Add(bookingInfo.FragmentID);
            }

            if (bookingInfo.ChildServices == null)
            {
                return;
            }
            foreach (var childInfo in bookingInfo.ChildServices)
            {
                CollectChildBookings(childInfo, declinedBookings, notProcessedBookings, onlyHidden);
            }
        }

        /// <summary>
        /// Loads every booking of the task's order, hidden ones included, and requests children
        /// only when onlyHidden is set. A declined booking that is top-level, or whose service is
        /// mandatory, sends the walk up to its root, and the loaded tree under that root is
        /// declined. A declined optional child does not. Example: root S with mandatory M and
        /// optional O loaded: declining M declines S, M and O, while declining only O adds nothing.
        /// </summary>
        private static void DeclineServiceSetChildBookings(SPSObject approvalObj, List<Guid> declinedBookings, bool onlyHidden = false)
        {
            var orderId = (Guid)approvalObj["SVCApprovalTaskClassBase"]["Order"];
            var request = new BookingsRequestInfo
            {
                WhereExpression = $"Order.ID = '{orderId}'",
                ConsiderOnlyCurrentUserApprovals = false,
                LoadChildren = onlyHidden,
                IncludeHidded = true
            };
            var result = BookingsRequest.GetBookings(request);
            var notProcessedBookings = new List<Guid>();
            Hierarchy.Visit(
                result.Bookings,
                b => b.ChildServices,
                delegate (ServiceBookingInfo b)
                {
                    if (declinedBookings.Contains(b.FragmentID) && (b.Service.IsMandatory || b.ParentBookingId == Guid.Empty))
                    {
                        var startPoint = b;
                        while (startPoint.Parent != null)
                            startPoint = startPoint.Parent;
                        CollectChildBookings(startPoint, declinedBookings, notProcessedBookings, onlyHidden);
                    }
                });

            // Newly declined bookings lose their ApprovedBookings link on this task and are
            // removed from every other open task that holds them. This task is excluded by its
            // object ID.
            if (notProcessedBookings.Count > 0)
            {
                var relApprovedBookings = approvalObj.Related["SVCApprovalTaskClassBase", "ApprovedBookings"];
                foreach (var item in notProcessedBookings)
                {
                    relApprovedBookings.RemoveRef(item);
                }

                var notProcessedWhere = AsqlHelper.BuildInCondition("ApprovalTasks", notProcessedBookings) + " AND Bookings.T(SPSCommonClassBase).State = " + (int)ApprovalTaskState.Open +
                    " AND Bookings.[Expression-ObjectId] <> '" + approvalObj.ObjectID + "'";
                //Delete previous opened approval
                RemoveBookingsFromApprovalTasks(notProcessedWhere, notProcessedBookings);
            }
        }

        /// <summary>
        /// Adds the bookings marked AdditionalInstallationService whose ParentBooking is declined.
        /// Only one level is followed: additional bookings of the bookings added here are not
        /// looked up.
        /// </summary>
        private static void DeclinedRelatedAdditionalBookings(ICollection<Guid> declinedBookings)
        {
            var declinedBookingRelated = FragmentRequestBase.SimpleLoad(
                PortalConsts.ServiceBookingClassBaseID,
                "ID, Service, Order.RequestFor As OrderRecipient, ApprovalStatus",
                AsqlHelper.BuildInCondition("ParentBooking", declinedBookings) + " AND AdditionalInstallationService = 1");

            foreach (DataRow relatedBooking in declinedBookingRelated.Rows)
            {
                var relatedBookingID = ConvertHelper.ParseGuid(relatedBooking["ID"], Guid.Empty);
                if (relatedBookingID != Guid.Empty
                    && !declinedBookings.Contains(relatedBookingID))
                {
                    declinedBookings.Add(relatedBookingID);
                }
            }
        }

        /// <summary>
        /// Runs the decline logic in the approving direction. Through SetRequiredBookings, the
        /// Open, not yet approved bookings of a requiredFor key are added to approvedBookingIDs
        /// once all bookings of a service listed under that key are approved. Keys postponed in the
        /// first pass are retried once. TryAddToDecline later skips the bookings added here.
        /// </summary>
        private static void GetRequiredBookingsForApproved(Dictionary<Guid, List<Guid>> requiredFor, Dictionary<Guid, List<Guid>> serviceBookings, ICollection<Guid> approvedBookingIDs, Dictionary<Guid, int> bookingStates)
        {
            var postponedRequiredFor = new Dictionary<Guid, List<Guid>>();

            Action<Guid> tryAddToApprove = requiredBooking =>
            {
                if (approvedBookingIDs.Contains(requiredBooking) || bookingStates[requiredBooking] != (int)BookingApprovalStatus.Open)
                {
                    return;
                }
                approvedBookingIDs.Add(requiredBooking);
            };

            SetRequiredBookings(requiredFor, serviceBookings, approvedBookingIDs, tryAddToApprove, required =>
            {
                if (!postponedRequiredFor.ContainsKey(required))
                {
                    postponedRequiredFor.Add(required, requiredFor[required]);
                }
            });

            if (postponedRequiredFor.Count > 0)
            {
                SetRequiredBookings(postponedRequiredFor, serviceBookings, approvedBookingIDs, tryAddToApprove);
            }
        }

        /// <summary>
        /// Declines bookings of services that declined ones require, unless those bookings are
        /// approved. It maps each service to its bookings and each booking to its status, asks
        /// GetDirectRequiredServices for each service's required services, and inverts the result
        /// into requiredFor: required service to the services requiring it. Approved bookings first
        /// pull in their required bookings. SetRequiredBookings then declines the Open bookings of
        /// a required service once all bookings of a service requiring it are declined.
        /// </summary>
        private static void DeclineRequiredBookingsForRejected(SPSObject approvalObject, ICollection<Guid> declinedBookingIDs, ICollection<Guid> approvedBookingIDs)
        {
            // The current approval task rejected, so rejecting it's requests
            var orderId = approvalObject["SVCApprovalTaskClassBase"].Field<Guid>("Order");
            var orderBookings = FragmentRequestBase.SimpleLoad(
                 PortalConsts.ServiceBookingClassBaseID,
                 "ID, Service, Order.RequestFor As OrderRecipient, ApprovalStatus",
                 $"Order = '{orderId}'");

            var allBookings = orderBookings.Rows;
            // If the order has no more bookings than are already declined, nothing is left to
            // decide.
            if (allBookings.Count <= declinedBookingIDs.Count)
            {
                // All bookings in order are already assigned for current step
                return;
            }

            // The order recipient is read from the first row, since every row belongs to the same
            // order. Without a recipient, no dependency lookup is made.
            var instanceRow = allBookings[0];
            var recipient = instanceRow.Field<Guid?>("OrderRecipient");
            if (!recipient.HasValue || recipient.Value == Guid.Empty)
            {
                return;
            }
            var all = new HashSet<Guid>();

            //Get all services that assigned to current step
            // and all bookings for this services' (some services could have more than 1 booking)
            var bookingStates = new Dictionary<Guid, int>();
            // lookup maps each service to its bookings in this order, and bookingStates maps each
            // booking to its ApprovalStatus. Both TryAdd callbacks consult bookingStates.
            var lookup = new Dictionary<Guid, List<Guid>>();
            foreach (DataRow booking in allBookings)
            {
                var serviceId = booking.Field<Guid>("Service");
                var bookingId = booking.Field<Guid>("ID");

                all.Add(serviceId);

                bookingStates.Add(bookingId, booking.Field<int>("ApprovalStatus"));

                if (!lookup.TryGetValue(serviceId, out List<Guid> lookupBookings))
                {
                    lookupBookings = new List<Guid>();
                    lookup.Add(serviceId, lookupBookings);
                }
                lookupBookings.Add(bookingId);
            }

            // get services which have declined direct required service
            var dependencyList = ServiceHelper.GetDirectRequiredServices(all.ToArray(), recipient.Value);
            if (dependencyList.Length == 0)
            {
                // No services with rejected directly required services
                // So should not reject anything
                return;
            }

            // Example: if service D requires R, dependencyList holds D:[R] and requiredFor becomes
            // R:[D].
            var requiredFor = new Dictionary<Guid, List<Guid>>();
            var postponedRequiredFor = new Dictionary<Guid, List<Guid>>();
            foreach (var kvp in dependencyList)
            {
                foreach (var required in kvp.Value)
                {
                    if (!requiredFor.TryGetValue(required, out List<Guid> requiredBookings))
                    {
                        requiredBookings = new List<Guid>();
                        requiredFor.Add(required, requiredBookings);
                    }
                    requiredBookings.Add(kvp.Key);
                }
            }

            if (requiredFor.Count <= 0)
            {
                return;
            }

            // Read once at the start. Bookings attached later in this call are not in it, but
            // TryAddToDecline's declined check keeps them from being attached twice.
            var trelatedBookings = approvalObject.Related["SVCApprovalTaskClassBase", "Bookings"];
            var tassignedBookings = trelatedBookings.GetRef();

            if (approvedBookingIDs.Any())
            {
                // Bookings already approved in previous steps
                // Need to add requiried bookings for this bookings to approved list

                GetRequiredBookingsForApproved(requiredFor, lookup, approvedBookingIDs, bookingStates);
            }

            // Skips bookings that are already declined, approved or not Open. A newly declined
            // booking the task does not hold is attached to its Bookings, so it is decided in this
            // task.
            void TryAddToDecline(Guid requiredBooking)
            {
                if (declinedBookingIDs.Contains(requiredBooking) || approvedBookingIDs.Contains(requiredBooking) || bookingStates[requiredBooking] != (int)BookingApprovalStatus.Open)
                {
                    return;
                }

                declinedBookingIDs.Add(requiredBooking);
                if (!tassignedBookings.Contains(requiredBooking))
                {
                    // The related booking is not assigned
                    // Assign it to current step
                    trelatedBookings.AddRef(requiredBooking);
                }
            }

            // Declines run after approvals were extended, so bookings required by approved
            // services are left alone. Keys postponed in the first pass are retried once, without
            // further postponing.
            SetRequiredBookings(requiredFor, lookup, declinedBookingIDs, TryAddToDecline, required =>
            {
                if (!postponedRequiredFor.ContainsKey(required))
                {
                    postponedRequiredFor.Add(required, requiredFor[required]);
                }
            });

            if (postponedRequiredFor.Count > 0)
            {
                SetRequiredBookings(postponedRequiredFor, lookup, declinedBookingIDs, TryAddToDecline);
            }
        }

        /// <summary>
        /// For each requiredFor key and each service listed under it: when every booking of the
        /// listed service is in the given collection, each booking of the key service is passed to
        /// the callback. Example: requiredFor {R:[D]}, bookings {D:[b1], R:[b2]} and collection
        /// {b1} hand b2 to the callback. When the listed service is not fully covered but is itself
        /// a key, the key goes to postponeReqiredFor. A listed service with no bookings is ignored.
        /// </summary>
        private static void SetRequiredBookings(Dictionary<Guid, List<Guid>> requiredFor, Dictionary<Guid, List<Guid>> serviceBookings, ICollection<Guid> declinedBookingIDs, Action<Guid> tryAddRequiredBooking, Action<Guid> postponeReqiredFor = null)
        {
            foreach (var key in requiredFor.Keys)
            {
                foreach (var required in requiredFor[key])
                {
                    if (serviceBookings.TryGetValue(required, out List<Guid> requiredBookings))
                    {
                        // The collection can grow through the callback, so later checks in the
                        // same pass already see earlier additions.
                        if (requiredBookings.TrueForAll(declinedBookingIDs.Contains)) // Already all required service booking rejected
                        {
                            if (serviceBookings.TryGetValue(key, out List<Guid> bookings))
                            {
                                // Add all bookings for this service to bookings in step

                                foreach (var bookingId in bookings)
                                {
                                    tryAddRequiredBooking?.Invoke(bookingId);
                                }
                            }
                        }
                        else if (requiredFor.Keys.Contains(required))
                        {
                            // Service depends on other service, that will be rejected later, so add it to postponed services, to process it later
                            postponeReqiredFor?.Invoke(key);
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declines the Open bookings of a service once all bookings of one of its directly
        /// required services are declined, and attaches them to the task if missing. It returns
        /// early when the order has no bookings, when every booking is already declined, or when
        /// the order has no recipient. Services are checked in a single pass, so a service declined
        /// here affects only services checked after it.
        /// </summary>
        private static void DeclineBookingsWithRejectedRequiredBookings(SPSObject approvalObj, List<Guid> declinedBookings)
        {
            var allBookings = FragmentRequestBase.SimpleLoad(
                PortalConsts.ServiceBookingClassBaseID, 
                "ID, Service, Order.RequestFor As OrderRecipient, ApprovalStatus", 
                "Order = '" + approvalObj["SVCApprovalTaskClassBase"]["Order"] + "'");

            if (allBookings.Rows.Count == 0 || declinedBookings.Count == allBookings.Rows.Count)
            {
                return;
            }

            var recipient = ConvertHelper.ParseGuid(allBookings.Rows[0]["OrderRecipient"]);
            if (recipient == Guid.Empty)
            {
                return;
            }

            var assignedServices = new Dictionary<Guid, List<Guid>>();
            var bookingStates = new Dictionary<Guid, int>();
            var allServices = new List<Guid>();

            //Get all services that assigned to current step
            // and all bookings for this services' (some services could have more than 1 booking)
            foreach (DataRow booking in allBookings.Rows)
            {
                var serviceId = ConvertHelper.ParseGuid(booking["Service"]);
                var bookingId = (Guid)booking["ID"]; 

                allServices.Add(serviceId);

                if (!assignedServices.TryGetValue(serviceId, out List<Guid> serviceBookings))
                {
                    serviceBookings = new List<Guid>();
                    assignedServices.Add(serviceId, serviceBookings);
                }
                serviceBookings.Add(bookingId);

                bookingStates.Add(bookingId, (int)booking["ApprovalStatus"]);
            }

            // get services which have declined direct required service
            var dependencyList = ServiceHelper.GetDirectRequiredServices(allServices.ToArray(), recipient);
            if (dependencyList.Length == 0)
            {
                // No services with declined directly required services
                // So no bookings have to be declined
                return;
            }

            var trelatedBookings = approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"];
            var tassignedBookings = trelatedBookings.GetRef();

            foreach (var item in dependencyList)
            {
                var requiredFor = item.Value;
                var serviceId = item.Key;

                foreach (var requiredId in requiredFor)
                {
                    // A required service with no bookings in this order never triggers a decline.
                    if (assignedServices.TryGetValue(requiredId, out List<Guid> bookingIDs))
                    {
                        // bookingIDs - all bookings for required services 

                        bool needDecline = true;

                        foreach (var requiredBookingId in bookingIDs)
                        {
                            // If any booking isn't declined
                            // We don't need to decline bookings for directly required services
                            if (!declinedBookings.Contains(requiredBookingId))
                            {
                                needDecline = false;
                                break;
                            }
                        }

                        if (needDecline && assignedServices.TryGetValue(serviceId, out List<Guid> serviceBookings))
                        {
                            foreach (var bookingId in serviceBookings)
                            {
                                if (!declinedBookings.Contains(bookingId) && bookingStates[bookingId] == (int)BookingApprovalStatus.Open)
                                {
                                    // Need to decline bookings which has rejected directly required service bookings
                                    declinedBookings.Add(bookingId);
                                    if (!tassignedBookings.Contains(bookingId))
                                    {
                                        // Booking doesn't assigned for current step, so need to assign it
                                        approvalObj.Related["SVCApprovalTaskClassBase", "Bookings"].AddRef(bookingId);
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Do approval for specified task
        /// </summary>
        /// <param name="taskObjId">Object Id of approval task</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="comments">User comments of approval</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        internal static void ProcessTaskApproval(Guid taskObjId, ApprovalTaskCloseReason reason, string comments, Guid userId, Guid[] approvedBookings, bool declineRelatedSetBookings)
        {
            // Logs Closed as the new state for any reason, which matches
            // PrepareApprovalTaskForClosing, since the task is closed even for Withdraw.
            ApprovalLogHelper.Info("Processing approval for task {0}, new status is {1}, reason {2}",
                taskObjId, ApprovalTaskState.Closed, reason);

            CloseApprovalTask(taskObjId, reason, comments, userId, approvedBookings, declineRelatedSetBookings);

            ApprovalLogHelper.Info("Approval for task {0} processed", taskObjId);
        }

        /// <summary>
        /// Proceed the Open approval tasks in the specific workflow if it is waiting for approval
        /// </summary>
        /// <param name="taskObjId">Object Id of approval task to resume the WFL</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        [Obsolete("Legacy WF Engine was removed")]
        internal static void ProceedApprovalTaskInWorkflow(Guid workflowInstanceId, Guid taskObjId, ApprovalTaskCloseReason reason, Guid userId, Guid[] approvedBookings, string workflowQueueName, Guid[] approvalTasksIds)
        {

            // Without a workflow instance there is nothing to resume.
            if (workflowInstanceId == Guid.Empty)
            {
                // no workflow instance assigned
                return;
            }

            // Without a task list, the workflow is told about this task alone.
            if (approvalTasksIds == null)
            {
                approvalTasksIds = new Guid[] { taskObjId };
            }

            var taskActionParams = new TaskApprovalParams(taskObjId,
                                                          ApprovalTaskState.Closed,
                                                          reason,
                                                          userId,
                                                          approvedBookings,
                                                          approvalTasksIds);

            // An empty queue name falls back to PortalConsts.ApprovalQueueName.
            string queueKey = workflowQueueName;
            if (String.IsNullOrEmpty(queueKey))
            {
                queueKey = PortalConsts.ApprovalQueueName;
            }

            // The engine is resolved through the service locator at call time.
            var workflowHelper = ServiceLocator.Current.GetInstance<IWorkflowEngine>();
            workflowHelper.ProceedWorkflow(workflowInstanceId, taskActionParams, queueKey, Guid.Empty, Guid.Empty, true);
        }

        /// <summary>
        /// Do approval for specified task
        /// </summary>
        /// <param name="taskObjId">Object Id of approval task</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="comments">User comments of approval</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        public static void CloseApprovalTask(Guid taskObjId, ApprovalTaskCloseReason reason, string comments, Guid userId, Guid[] approvedBookings)
        {
            // The overloads without the flag pass declineRelatedSetBookings as true, so set
            // members of declined bookings are declined whether hidden or not.
            CloseApprovalTask(taskObjId, reason, comments, userId, approvedBookings, true);
        }

        /// <summary>
        /// Do approval for specified task
        /// </summary>
        /// <param name="taskObjId">Object Id of approval task</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="comments">User comments of approval</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        public static void CloseApprovalTask(Guid taskObjId, ApprovalTaskCloseReason reason, string comments, Guid userId, Guid[] approvedBookings, bool declineRelatedSetBookings)
        {
            // The task is loaded by object ID. A null result is ignored by the overload that takes
            // the object.
            var approvalObj = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, taskObjId);
            CloseApprovalTask(approvalObj, reason, comments, userId, approvedBookings, declineRelatedSetBookings);
        }

        /// <summary>
        /// Do approval for specified task
        /// </summary>
        /// <param name="approvalObj">approval object</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="comments">User comments of approval</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        public static void CloseApprovalTask(SPSObject approvalObj, ApprovalTaskCloseReason reason, string comments, Guid userId, Guid[] approvedBookings)
        {
            CloseApprovalTask(approvalObj, reason, comments, userId, approvedBookings, true);
        }

        /// <summary>
        /// Do approval for specified task
        /// </summary>
        /// <param name="approvalObj">approval object</param>
        /// <param name="reason">Reason of approval, if Approved, then state will be "Closed" and set action "Approved"; if Withdraw - then state is set to "Opened" and action "Withdraw"</param>
        /// <param name="comments">User comments of approval</param>
        /// <param name="userId">Id of user who approved</param>
        /// <param name="approvedBookings">Set of approved bookings</param>
        public static void CloseApprovalTask(SPSObject approvalObj, ApprovalTaskCloseReason reason, string comments, Guid userId, Guid[] approvedBookings, bool declineRelatedSetBookings)
        {
            // Prepare, save, then journal, because the journal entry reads the saved reason and
            // comment.
            if (approvalObj != null)
            {
                PrepareApprovalTaskForClosing(approvalObj, reason, comments, userId, approvedBookings, declineRelatedSetBookings);
                approvalObj.Update();
                AddJournalEntryToApprovalTask(approvalObj);
            }
        }

        /// <summary>
        /// Completely approve approval task
        /// </summary>
        /// <param name="taskObjId">Object Id of approval task</param>
        /// <param name="comments">User comments of approval</param>
        public static void CompletelyApproveApprovalTask(Guid taskObjId, string comments)
        {
            var approvalObj = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, taskObjId);
            CompletelyApproveApprovalTask(approvalObj, comments);
        }

        /// <summary>
        /// Completely approve approval task
        /// </summary>
        /// <param name="approvalObj">approval object</param>
        /// <param name="comments">User comments of approval</param>
        public static void CompletelyApproveApprovalTask(SPSObject approvalObj, string comments)
        {
            if (approvalObj != null)
            {
                // Guid.Empty with emptyUserIsValid false makes the current user the closer.
                // allBookingsApproved marks every task booking approved, so a booking is declined
                // only if the reloaded assigned set holds one outside the task's Bookings. Set
                // members are then collected whether hidden or not.
                PrepareApprovalTaskForClosing(approvalObj, ApprovalTaskCloseReason.Approved, comments, Guid.Empty, null, false, true, true);
                approvalObj.Update();
                AddJournalEntryToApprovalTask(approvalObj);
            }
        }

        /// <summary>
        /// Closes approval tasks with state "opened" and set state to "closed" and reason "withdrawned"
        /// </summary>
        public static void CloseWithdrawBookingsApprovalTasks(List<Guid> bookingIDs, string reasons)
        {
            // Selects Open tasks that hold at least one of bookingIDs and no booking outside them.
            // The in-condition is built with an empty column name so it can follow both
            // SB.ApprovalTasks and S.ApprovalTasks NOT. A task that still holds other bookings
            // stays open.
            var where = string.Format(
                @"T(SPSCommonClassBase).State = {0} AND 
				EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS SB, SB.ID, SB.Bookings = base.ID AND SB.ApprovalTasks {1})) AND 
				NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS S, S.ID, S.Bookings = base.ID AND S.ApprovalTasks NOT {1}))",
                (int)ApprovalTaskState.Open, AsqlHelper.BuildInCondition("", bookingIDs));

            var table = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID,
                "[Expression-ObjectID] As ApprovalObjID, Order.TicketNumber + ' - ' + Order.Type.DisplayString As OrderName", where);

            CloseWithdrawApprovalTasks(table, reasons);
        }

        private static void CloseWithdrawApprovalTasks(DataTable tblApprovals, string reasons)
        {
            if (tblApprovals.Rows.Count <= 0)
                return;
            foreach (DataRow row in tblApprovals.Rows)
            {
                var taskObjId = (Guid)row["ApprovalObjID"];
                // Withdraw with an empty user closes each task in the current user's name and
                // leaves booking statuses unchanged.
                CloseApprovalTask(taskObjId, ApprovalTaskCloseReason.Withdraw, reasons, Guid.Empty, null);
            }
        }

        /// <summary>
        /// Closes all order approval tasks with state "opened" and set state to "closed" and reason "withdrawned"
        /// </summary>
        public static void CloseWithdrawOrderApprovalTasks(Guid orderId, string reasons)
        {
            // Closes every Open task of the order as withdrawn. Then, after the tasks are closed,
            // it terminates the order's workflows with the localized CancelOrderReason text.
            var where = $"T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Open} AND Order.[Expression-ObjectID] = '{orderId}'";
            var table = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID,
                "WorkflowID As WorkflowID, [Expression-ObjectID] As ApprovalObjID, Order.TicketNumber + ' - ' + Order.Type.DisplayString As OrderName", where);

            CloseWithdrawApprovalTasks(table, reasons);

            var workflowBookmarksIDs = new List<Guid>();
            foreach (DataRow row in table.Rows)
            {
                var workflowBookmarkID = ConvertHelper.ParseGuid(row["WorkflowID"], Guid.Empty);
                if (workflowBookmarkID != Guid.Empty
                    && !workflowBookmarksIDs.Contains(workflowBookmarkID))
                {
                    workflowBookmarksIDs.Add(workflowBookmarkID);
                }
            }

            var terminateReason = GRM.GetString(typeof(BizLayer.Components.Order), "CancelOrderReason");
            WorkflowHelper.TerminateOrdersWorkflows(new[] { orderId }, terminateReason);
        }

        public static Dictionary<string, List<Guid>> GroupApprovalTasksByWorkflowId(Guid[] tasksIds)
        {
            // The workflow ID is WorkflowID, or otherwise the process instance of the task's
            // WorkflowBookmark, and tasks with neither are left out. Keys join the workflow ID
            // and, when present, the bookmark with an underscore, so tasks of one workflow waiting
            // on different bookmarks fall into separate groups. Example: workflow W with bookmark
            // K gives W_K, and without a bookmark just W.
            var where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", tasksIds);
            var table = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID, "[Expression-ObjectID] As ApprovalTaskObjID, COALESCE(WorkflowID, WorkflowBookmark.T(PLSLWorkflowProcessInstanceClassBase).InstanceId)  As WorkflowID, WorkflowBookmark as Bookmark", where);

            var result = new Dictionary<string, List<Guid>>();
            foreach (DataRow row in table.Rows)
            {
                if (row["WorkflowID"] is DBNull)
                    continue;
                var bookmark = row["Bookmark"] is DBNull ? string.Empty : $"_{row["Bookmark"]}";
                var workflowKey = $"{row["WorkflowID"]}{bookmark}";
                var approvalTaskId = (Guid)row["ApprovalTaskObjID"];

                if (!result.TryGetValue(workflowKey, out List<Guid> approvalTaskGuids))
                {
                    approvalTaskGuids = new List<Guid>();
                    result.Add(workflowKey, approvalTaskGuids);
                }
                approvalTaskGuids.Add(approvalTaskId);
            }

            return result;
        }

        public static void MarkApprovalTaskAsProceeded(Guid approvalTaskObjId)
        {
            // Loads only the Proceeded column and saves only when it is 0, so a repeated call
            // causes no further update.
            var loadRequest = new ObjectRequest(PortalConsts.ApprovalTypeID, approvalTaskObjId, FragmentSelectOption.SpecificFragments);
            var fragmentRequest = new FragmentRequestBase(PortalConsts.ApprovalClassBaseID, ColumnSelectOption.SpecificColumns, "Proceeded");
            loadRequest.FragmentRequestList.Add(fragmentRequest);
            loadRequest.Load();
            if ((int)loadRequest.SpsObject["SVCApprovalTaskClassBase"]["Proceeded"] == 0)
            {
                loadRequest.SpsObject["SVCApprovalTaskClassBase"]["Proceeded"] = 1;
                loadRequest.SpsObject.Update();
            }
        }

        /// <summary>
        /// Returns the first user listed for recipientId in representedUsers whose approval history
        /// holds a booking of taskBookings. It returns recipientId when nothing matches or any
        /// argument is null. Example: representedUsers {R:[U1,U2]}, history {U2:[B1]} and
        /// taskBookings {B1} give U2.
        /// </summary>
        private static Guid GetApprover(Guid recipientId, IDictionary<Guid, List<Guid>> representedUsers, IDictionary<Guid, List<Guid>> approvalHistory, ICollection<Guid> taskBookings)
        {
            if (representedUsers == null || approvalHistory == null || taskBookings == null)
            {
                return recipientId;
            }
            if (representedUsers.TryGetValue(recipientId, out var userIDs))
            {
                foreach (var userId in userIDs)
                {
                    if (approvalHistory.TryGetValue(userId, out var approvedBookings))
                    {
                        foreach (var bookingId in approvedBookings)
                        {
                            if (taskBookings.Contains(bookingId))
                            {
                                return userId;
                            }
                        }
                    }
                }
            }

            return recipientId;
        }

        #endregion
    }
}
