/*
 * Creates approval tasks for the bookings of one catalog order, resolves which users and roles
 * must decide, and links the tasks to a suspended workflow through a bookmark; it also handles
 * task decisions and resumes that workflow. CreateApprovalTasks runs GetBookingsOrder (via
 * DecidersCalculationInit), then the decider calculations, FillApprovalStep, task creation,
 * bookmark creation and a bulk WorkflowBookmark update, in that order. One ApprovalTaskInfo
 * instance is passed along and filled step by step, so each step reads what earlier ones wrote. On
 * a decision, tasks are grouped by their shared WorkflowBookmark value: approved bookings are
 * stripped from sibling tasks, obsolete tasks are closed, and the bookmark is closed once no
 * sibling is still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Services.Workflow;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.Portal.BizLayer.Approval
{
    public class CatalogOrderApproval
    {
        public CreateApprovalTasksResult CreateApprovalTasks(CreateApprovalTasksInfo info)
        {
            CreateApprovalTasksResult result = new CreateApprovalTasksResult();
            // A null info or an empty booking list yields a result with nothing set, before any
            // validation or database access.
            if (info?.BookingObjectIds == null || info.BookingObjectIds.Length == 0) return result;

            // Loads the bookings, requires them all to belong to one order and may stamp the
            // workflow instance id on them.
            DecidersCalculationInit(info, out ApprovalTaskInfo approvalTaskInfo);

            CalculateApprovalDeciders(info, ref approvalTaskInfo);

            // With SkipTasksWithoutRecipients, an empty or missing recipient set on both sides
            // ends here with an empty TaskObjectIds array, so no task or bookmark is created.
            if (info.SkipTasksWithoutRecipients && (approvalTaskInfo.RecipientUsers == null || !approvalTaskInfo.RecipientUsers.Any()) && (approvalTaskInfo.RecipientRoles == null || !approvalTaskInfo.RecipientRoles.Any()))
            {
                return new CreateApprovalTasksResult() {TaskObjectIds = Array.Empty<Guid>()};
            }

            FillApprovalStep(approvalTaskInfo);

            var allTaskObjectIds = new List<Guid>();

            // The callee fills allTaskObjectIds itself; only the returned ids are bound to the
            // bookmark below.
            var taskIds = ApprovalTask.CreateApprovalTasks(approvalTaskInfo, allTaskObjectIds).ToArray();

            // No task to decide means no bookmark, but AllTaskObjectIds is still reported.
            if (!taskIds.Any())
            {
                result.AllTaskObjectIds = allTaskObjectIds.ToArray();
                return result;
            }
            var workflowBookmark = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();

            // The bookmark points at the first task only; the other tasks are tied to it by the
            // WorkflowBookmark column written next.
            var bookmarkId = ((IWorkflowBookmarkService) workflowBookmark).CreateBookmark(new CreateWorkflowBookmarkInfo()
            {
                Summary = "Approval Task Decision",
                WorkflowProcessInstanceId = info.WorkflowProcessInstanceId,
                ExternalObjectId = taskIds.First()
            });

            // Every returned task gets the same bookmark id, which GetApprovalTasksInStepScope
            // later uses to find tasks of the same step.
            new UpdateQueryCommand(PortalConsts.ApprovalClassBaseID, "WorkflowBookmark", string.Format("'{0}' As WorkflowBookmark", bookmarkId), AsqlHelper.BuildInCondition("[Expression-ObjectID]", taskIds)).Execute();

            return new CreateApprovalTasksResult() {TaskObjectIds = taskIds, BookmarkId = bookmarkId, AllTaskObjectIds = allTaskObjectIds.ToArray()};
        }

        /// <summary>
        /// Seeds the shared ApprovalTaskInfo with step, form, order, booking ids and
        /// CreateForOrder; passes true so bookings missing a workflow id may be stamped.
        /// </summary>
        private void DecidersCalculationInit(CreateApprovalTasksInfo info, out ApprovalTaskInfo approvalTaskInfo)
        {
            approvalTaskInfo = new ApprovalTaskInfo() {WorkflowStep = info.ProcessStep, CustomFormUXBaseId = info.CustomFormUXBaseId};
            var approvalWorkflowInfo = GetBookingsOrder(info.BookingObjectIds, info.WorkflowProcessInstanceId, true);
            approvalTaskInfo.OrderID = approvalWorkflowInfo.OrderId;
            approvalTaskInfo.ServiceBookings = approvalWorkflowInfo.BookingFragmentIds;
            approvalTaskInfo.CreateForOrder = approvalWorkflowInfo.CreateForOrder;
        }

        /// <summary>
        /// Computes deciders without creating tasks, but through the same initialisation, so it can
        /// also stamp workflow ids on bookings.
        /// </summary>
        public CalculateApprovalDecidersResult CalculateApprovalDeciders(CreateApprovalTasksInfo info)
        {
            DecidersCalculationInit(info, out ApprovalTaskInfo approvalTaskInfo);
            return CalculateApprovalDeciders(info, ref approvalTaskInfo);
        }

        /// <summary>
        /// Sources are applied in a fixed order: explicit users, explicit roles, then the profile's
        /// expressions and its directly related users and roles.
        /// </summary>
        private CalculateApprovalDecidersResult CalculateApprovalDeciders(CreateApprovalTasksInfo info, ref ApprovalTaskInfo approvalTaskInfo)
        {
            // Only null counts as unspecified; an empty descriptor passes this check and simply
            // finds nobody.
            if (info.DecisionMakers == null && info.DecisionMakerRoles == null && !info.DecisionMakerProfile.HasValue)
            {
                throw new CatalogOrderApprovalException("Any Decision Maker is specified");
            }

            if (info.WorkflowProcessInstanceId == Guid.Empty)
            {
                throw new CatalogOrderApprovalException("Workflow Instance Id is mandatory");
            }

            if (info.DecisionMakers != null)
            {
                CalculateApprovalDeciders(true, info.DecisionMakers, approvalTaskInfo);
            }

            if (info.DecisionMakerRoles != null)
            {
                CalculateApprovalDeciders(false, info.DecisionMakerRoles, approvalTaskInfo);
            }

            if (info.DecisionMakerProfile != null)
            {
                var profileObjId = info.DecisionMakerProfile.Value;

                // The profile's Expressions value is a '|'-separated list, so "A|B" becomes two
                // filter expressions.
                var rowExpressions = ClassReader.GetValue("SVCDecisionMakerGroupClassBase", profileObjId, "Expressions")?.ToString();
                if (!string.IsNullOrEmpty(rowExpressions))
                {
                    DecisionMakersDescriptor descriptor = new DecisionMakersDescriptor()
                    {
                        AsqlFilterExpression = rowExpressions.Split('|').ToArray()
                    };
                    // Profile expressions run with isProfile true, so they are evaluated on the
                    // booking class itself, once for users and once for roles.
                    CalculateApprovalDeciders(true, descriptor, approvalTaskInfo, true);
                    CalculateApprovalDeciders(false, descriptor, approvalTaskInfo, true);
                }

                // Adds users and roles linked to the profile, merged with what the calls above
                // produced.
                CalculateApprovalDescidersFromProfile(profileObjId, approvalTaskInfo);
            }

            return new CalculateApprovalDecidersResult() {DecisionMakersIds = approvalTaskInfo.RecipientUsers, DecisionMakersRolesIds = approvalTaskInfo.RecipientRoles};
        }

        /// <summary>
        /// -1 marks an unset approval step; it is then read from the workflow step's visualization
        /// record, and an unreadable value stays -1.
        /// </summary>
        private static void FillApprovalStep(ApprovalTaskInfo approvalTaskInfo)
        {
            // Approval Step was not specified, but Workflow step was specified
            if (approvalTaskInfo.ApprovalStep == -1 && approvalTaskInfo.WorkflowStep != Guid.Empty)
            {
                approvalTaskInfo.ApprovalStep = ConvertHelper.ParseInt(ClassReader.GetValue("SVCWorkflowPickupVisualizationStep", approvalTaskInfo.WorkflowStep, "Value"), -1);
            }
        }

        private static void CalculateApprovalDescidersFromProfile(Guid decisionMakerProfile, ApprovalTaskInfo approvalTaskInfo)
        {
            // Users related to the decision maker group are merged with existing recipients, found
            // users first and deduplicated: found {A,B} with existing {B,C} gives {A,B,C}.
            var foundUsers = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                    "ID", $@"EXISTS(SUBQUERY([SchemaRelation-SVCDecisionMakerGroupClassBase2SPSUserClassBase] as S, S.ID, base.ID =S.DecisionMakerGroupss AND S.Users = '{decisionMakerProfile}'))")
                .AsEnumerable().Select(row => (Guid)row["ID"]).ToList();
            // If the profile yields no users, RecipientUsers is left as it was.
            if (foundUsers.Count > 0)
            {
                if (approvalTaskInfo.RecipientUsers?.Length > 0)
                {
                    foundUsers.AddRange(approvalTaskInfo.RecipientUsers);
                }

                approvalTaskInfo.RecipientUsers = foundUsers.Distinct().ToArray();
            }

            // Roles are read through the security role class and projected to their role-base ID.
            var foundRoles = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSecurityClassRole"),
                    "T(SPSScRoleClassBase).ID as ID", $@"EXISTS(SUBQUERY([SchemaRelation-SVCDecisionMakerGroupClassBase2SPSSecurityClassRole] as S, S.ID, base.ID =S.DecisionMakerGroups AND S.Roles = '{decisionMakerProfile}'))")
                .AsEnumerable().Select(row => (Guid)row["ID"]).ToList();
            if (foundRoles.Count > 0)
            {
                if (approvalTaskInfo.RecipientRoles?.Length > 0)
                {
                    foundRoles.AddRange(approvalTaskInfo.RecipientRoles);
                }

                approvalTaskInfo.RecipientRoles = foundRoles.Distinct().ToArray();
            }
        }

        /// <summary>
        /// Resolves deciders for users or roles from a descriptor's filter expressions and object
        /// ids. RecipientUsers or RecipientRoles is replaced, not merged, so a later call
        /// overwrites the ids an earlier call found through ObjectIds; expression-based deciders
        /// survive because they are kept in the dictionary stored on approvalTaskInfo.
        /// </summary>
        private static void CalculateApprovalDeciders(bool forUsers, DecisionMakersDescriptor descriptor, ApprovalTaskInfo approvalTaskInfo, bool isProfile = false)
        {
            if (descriptor != null)
            {
                var deciders = new List<Guid>();
                var filters = descriptor.AsqlFilterExpression;

                // Expressions
                if (filters != null && filters.Length > 0)
                {
                    // Reusing the stored dictionary makes repeated calls accumulate
                    // decider-to-booking mappings.
                    var foundDecidersWithRelatedBookings = forUsers ? approvalTaskInfo.DecisionMakersWithRelatedBookings : approvalTaskInfo.DecisionMakerRolesWithRelatedBookings;
                    if (foundDecidersWithRelatedBookings == null)
                    {
                        foundDecidersWithRelatedBookings = new Dictionary<Guid, List<Guid>>();
                    }

                    // Normal expressions are evaluated from the booking type and reach the booking
                    // ID through the prefix; profile expressions start at the booking class with
                    // no prefix.
                    var bookingClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(isProfile ? "SVCServiceBookingClassBase" : "SVCServiceBookingType");
                    var bookingClassPrefix = isProfile ? "" : "RelatedSVCServiceBookingClassBase.";
                    foreach (var filterExpresion in descriptor.AsqlFilterExpression)
                    {
                        var actualFilterExpression = filterExpresion;
                        // The expression is parsed only to see where its attribute chain ends, so
                        // it can be rewritten to return a user or role ID.
                        var colExpParser = new ColumnExpressionParser {IgnoreSchemaError = IgnoreSchemaError.None};

                        var isFunctionExpression = false;

                        try
                        {
                            // " AS Col1" makes the bare expression a parsable column definition.
                            var coll = colExpParser.ParseAndAddSchemaInfo(bookingClassId, actualFilterExpression + " AS Col1");
                            if (coll[0] is BaseExpressionWithChilds)
                            {
                                var att = ((BaseExpressionWithChilds)coll[0]).AttributeExpressionChainEnd.ReaderAttribute;

                                // A chain already ending at an ID: user IDs are skipped in the
                                // roles pass and role IDs in the users pass; any other class is
                                // logged and the whole expression skipped, with no query.
                                if (att.Name == "ID")
                                {
                                    switch (att.BelongsToClass)
                                    {
                                        case "SPSUserClassBase":
                                            if (!forUsers)
                                                continue;
                                            break;

                                        case "SPSScRoleClassBase":
                                            if (forUsers)
                                                continue;
                                            break;

                                        default:
                                        {
                                            LogHelper.Log.Error($@"Decision Maker Expression '{actualFilterExpression}' refers neither User nor role");
                                            continue;
                                        }
                                    }
                                }
                                else if (forUsers && string.Compare(att.ReferencedClassName, "SPSUserClassBase", StringComparison.InvariantCultureIgnoreCase) != 0 ||
                                         !forUsers && string.Compare(att.ReferencedClassName, "SPSScRoleClassBase", StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    // Strips ".ID" (3 characters) before appending the cast, so
                                    // "Owner.ID" becomes "Owner.T(SPSUserClassBase).ID" for users.
                                    if (actualFilterExpression.EndsWith(".ID", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        actualFilterExpression = filterExpresion.Substring(0, filterExpresion.Length - 3);
                                    }
                                    else if (actualFilterExpression.EndsWith(".[Expression-ObjectID]", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Same for ".[Expression-ObjectID]", which is 22
                                        // characters long.
                                        actualFilterExpression = filterExpresion.Substring(0, filterExpresion.Length - 22);
                                    }

                                    actualFilterExpression += forUsers ? ".T(SPSUserClassBase).ID" : ".T(SPSScRoleClassBase).ID";
                                }
                                else if (att.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.RelationID)
                                {
                                    actualFilterExpression += ".ID";
                                }
                            }
                            else
                            {
                                // Non-attribute expressions are not rewritten; function results
                                // are checked against the decider class after the query.
                                isFunctionExpression = coll[0] is FunctionOperatorExpression;
                            }
                        }
                        catch (Exception)
                        {
                        }


                        // Limits evaluation to the bookings of this approval, plus the
                        // descriptor's optional extra condition in parentheses.
                        var where = new List<string>() {AsqlHelper.BuildInCondition(bookingClassPrefix + "ID", approvalTaskInfo.ServiceBookings)};
                        if (!string.IsNullOrEmpty(descriptor.AsqlWhereExpression))
                        {
                            where.Add("(" + descriptor.AsqlWhereExpression + ")");
                        }

                        // Each row pairs one decider id with the booking it was found for.
                        var fragmentRequest = new FragmentRequestReport(bookingClassId, actualFilterExpression + " As DeciderID, " + bookingClassPrefix + "ID As ID")
                        {
                            Where = string.Join(" AND ", where)
                        };
                        fragmentRequest.Load();

                        // Rows whose DeciderID is null or not a Guid are dropped.
                        var deciderFoundBookingsMap = fragmentRequest.DataSet.Tables[0].Rows.Cast<DataRow>().Where(r => r["DeciderID"] is Guid).Select(r => new Tuple<Guid, Guid>((Guid)r["DeciderID"], (Guid)r["ID"])).ToArray();
                        // A function may return any Guid, so only ids that exist as users or roles
                        // are kept.
                        if (deciderFoundBookingsMap.Length != 0 && isFunctionExpression)
                        {
                            var foundIds = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(forUsers ? "SPSUserClassBase" : "SPSScRoleClassBase"),
                                    "ID", AsqlHelper.BuildInCondition("ID", deciderFoundBookingsMap.Select(r => r.Item1)))
                                .Rows.Cast<DataRow>().Select(r => (Guid)r["ID"])
                                .ToArray();
                            deciderFoundBookingsMap = deciderFoundBookingsMap.Where(r => foundIds.Contains(r.Item1)).ToArray();
                        }

                        // Builds decider to bookings; one decider found by several expressions
                        // collects the bookings of all of them.
                        foreach (var item in deciderFoundBookingsMap)
                        {
                            if (!foundDecidersWithRelatedBookings.TryGetValue(item.Item1, out List<Guid> decisionUserBookings))
                            {
                                decisionUserBookings = new List<Guid>();
                                foundDecidersWithRelatedBookings.Add(item.Item1, decisionUserBookings);
                            }

                            decisionUserBookings.Add(item.Item2);
                        }
                    }

                    // Keys include deciders from earlier calls that share the dictionary.
                    deciders.AddRange(foundDecidersWithRelatedBookings.Keys);

                    if (forUsers)
                    {
                        approvalTaskInfo.DecisionMakersWithRelatedBookings = foundDecidersWithRelatedBookings;
                    }
                    else
                    {
                        approvalTaskInfo.DecisionMakerRolesWithRelatedBookings = foundDecidersWithRelatedBookings;
                    }
                }


                // Object IDs
                if (descriptor.ObjectIds != null && descriptor.ObjectIds.Length > 0)
                {
                    var deciderClassName = forUsers ? "SPSUserClassBase" : "SPSScRoleClassBase";
                    // An object id matches either by object id or by fragment ID, and the fragment
                    // ID is what gets collected.
                    var foundUsers = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(deciderClassName), "ID", AsqlHelper.BuildInCondition("[Expression-ObjectID]", descriptor.ObjectIds) + " OR " + AsqlHelper.BuildInCondition("ID", descriptor.ObjectIds));
                    deciders.AddRange(foundUsers.Rows.Cast<DataRow>().Select(r => (Guid)r["ID"]));
                }

                if (forUsers)
                {
                    approvalTaskInfo.RecipientUsers = deciders.ToArray();
                }
                else
                {
                    approvalTaskInfo.RecipientRoles = deciders.ToArray();
                }
            }
        }

        /// <summary>
        /// Handles a decision on one task: it needs the task's bookmark, cleans up sibling tasks
        /// and optionally resumes the workflow.
        /// </summary>
        public void ProcessApprovalWorkflowTaskDecision(Guid taskId, bool resumeIfDone = true)
        {
            // Includes the task itself, since the scope query matches every task with the same
            // bookmark.
            ApprovalTaskInfo[] sameStepApprovals = GetApprovalTasksInStepScope(taskId);
            var sameStepApprovalIds = sameStepApprovals.Select(approval => approval.ObjectId).ToArray();

            Guid bookmarkId = Guid.Empty;

            // Try to get Bookmark reference for Workflow processing
            if (sameStepApprovals.Length > 0)
            {
                // All tasks in the scope share one bookmark by construction, so the first one is
                // enough.
                bookmarkId = sameStepApprovals[0].BookmarkId;
            }

            if (bookmarkId == Guid.Empty)
            {
                ApprovalLogHelper.Warn($@"Workflow Bookmark for Approval Task ID = {taskId} not found");
            }
            else
            {
                //
                // Process Approved Bookings from just closed Approval and 
                // Remove them from related but not yet closed Approvals
                //
                ProcessRelatedApprovalTaskApprovedBookings(taskId);

                // Runs after approved bookings were removed from siblings, so closing decisions
                // see the reduced booking lists.
                ApprovalTask.CloseObsoleteApprovalTasks(taskId, sameStepApprovalIds);

                if (resumeIfDone)
                {
                    // The workflow resumes only when no task of the step is still Waiting; passing
                    // false leaves it suspended.
                    ApprovalTaskInfo[] notApprovedApprovals = GetApprovalTasks($@"T(SPSCommonClassBase).State = {(long) ApprovalTaskState.Waiting} AND {AsqlHelper.BuildInCondition("[Expression-ObjectID]", sameStepApprovalIds)}");
                    if (notApprovedApprovals.Length == 0)
                    {
                        // Resume suspended Workflow
                        var workflowBookmark = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
                        workflowBookmark.CloseBookmark(bookmarkId);
                    }
                }
            }
        }

        public void ProcessRelatedApprovalTaskApprovedBookings(Guid taskId)
        {
            if (taskId == Guid.Empty)
                return;

            // Only waiting siblings are changed; tasks already closed keep their bookings.
            var sameStepApprovals = GetApprovalTasksInStepScope(taskId, $@"T(SPSCommonClassBase).State = {(long) ApprovalTaskState.Waiting}");
            RemoveApprovedBookingsFromSameStepRelatedTasks(taskId, sameStepApprovals.Select(a => a.ObjectId).ToArray());
        }

        /// <summary>
        /// Removes the bookings approved by a closed task from the given sibling tasks, so they are
        /// not decided twice.
        /// </summary>
        public void RemoveApprovedBookingsFromSameStepRelatedTasks(Guid taskId, Guid[] sameStepApprovals)
        {
            if (sameStepApprovals.Length == 0)
                return;

            var thisTask = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, taskId);
            // An unreadable Reason counts as None, which stops processing below.
            var closeReason = (ApprovalTaskCloseReason) ConvertHelper.ParseInt(thisTask["SPSCommonClassBase"]["Reason"], (int) ApprovalTaskCloseReason.None);

            // Check CloseReason
            if (closeReason != ApprovalTaskCloseReason.Approved && closeReason != ApprovalTaskCloseReason.CatalogConfiguration)
            {
                return;
            }

            ArrayList approvedBookings = (thisTask.Related["SVCApprovalTaskClassBase", "ApprovedBookings"]).GetRef();

            if (approvedBookings.Count == 0)
            {
                return;
            }

            foreach (var approvalId in sameStepApprovals)
            {
                SPSObject approval = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, approvalId);
                if (!approval.IsEmpty)
                {
                    foreach (Guid bookingId in approvedBookings)
                    {
                        // Each approved booking id is removed from the sibling's Bookings
                        // relation.
                        approval.Related["SVCApprovalTaskClassBase", "Bookings"].RemoveRef(bookingId);
                    }
                }

                approval.Update();
            }
        }

        /// <summary>
        /// Finds tasks sharing a non-null WorkflowBookmark with taskId, optionally narrowed by an
        /// extra condition.
        /// </summary>
        private ApprovalTaskInfo[] GetApprovalTasksInStepScope(Guid taskId, string whereExpression = null)
        {
            List<string> whereList = new List<string>() {$@"WorkflowBookmark IS NOT NULL AND EXISTS(SUBQUERY(SVCApprovalTaskClassBase As A, A.ID, A.[Expression-ObjectID] = '{taskId}' AND base.WorkflowBookmark = A.WorkflowBookmark))"};
            if (!string.IsNullOrWhiteSpace(whereExpression))
            {
                whereList.Add(whereExpression);
            }

            return GetApprovalTasks(string.Join(" AND ", whereList.ToArray()));
        }

        private ApprovalTaskInfo[] GetApprovalTasks(string whereExpression)
        {
            var approvalInfoList = new List<ApprovalTaskInfo>();
            // An empty condition returns nothing rather than loading every approval task.
            if (string.IsNullOrWhiteSpace(whereExpression))
            {
                return approvalInfoList.ToArray();
            }

            DataTable sameStepApprovals = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID, "[Expression-ObjectID] As ObjID, WorkflowBookmark", whereExpression);
            foreach (DataRow row in sameStepApprovals.Rows)
            {
                // Values that cannot be parsed become Guid.Empty, which
                // ProcessApprovalWorkflowTaskDecision treats as a missing bookmark.
                var info = new ApprovalTaskInfo()
                {
                    ObjectId = ConvertHelper.ParseGuid(row["ObjID"], Guid.Empty),
                    BookmarkId = ConvertHelper.ParseGuid(row["WorkflowBookmark"], Guid.Empty)
                };

                approvalInfoList.Add(info);
            }

            return approvalInfoList.ToArray();
        }

        /// <summary>
        /// Hands the order's bookings to ApprovalWatcher to finish the approval workflow; unlike
        /// task creation, no workflow id is stamped here.
        /// </summary>
        public void CompleteApprovalWorkflow(CompleteApprovalWorkflowInfo info)
        {
            if (info.BookingObjectIds == null || info.BookingObjectIds.Length == 0)
            {
                throw new CatalogOrderApprovalException("Bookings are not specified");
            }
            ApprovalWorkflowInfo approvalWorkflowInfo = GetBookingsOrder(info.BookingObjectIds, info.WorkflowInstanceId);
            ApprovalWatcher.CompleteApprovalWorkflow(approvalWorkflowInfo.OrderId, approvalWorkflowInfo.BookingFragmentIds, approvalWorkflowInfo.CreateForOrder);
        }

        /// <summary>
        /// Loads the bookings and returns their order id, fragment ids and whether tasks are
        /// created for the whole order. Throws when none are found or when they span several
        /// orders.
        /// </summary>
        private static ApprovalWorkflowInfo GetBookingsOrder(IEnumerable<Guid> bookingObjectIds, Guid wfInstanceId, bool updateWorkflowId = false)
        {
            var bookingFragments = new List<Guid>();

            var bookingsTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID, Order.[Expression-ObjectID] As OrderObjId, Order.CommonApprovalProcessIsProcessed as CommonApprovalProcessIsProcessed, Order, WorkflowID As BookingWorkflowID", AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingObjectIds));
            if (bookingsTable.Rows.Count == 0)
            {
                throw new CatalogOrderApprovalException("Bookings not found in Database");
            }

            // The order and its common approval flag are read from the first row; the loop below
            // requires every row to share that order.
            var orderObjId = ConvertHelper.ParseGuid(bookingsTable.Rows[0]["OrderObjId"], Guid.Empty);
            var commonApprovalIsFinished = ConvertHelper.ParseBool(bookingsTable.Rows[0]["CommonApprovalProcessIsProcessed"], false);
            var missingBookingWorkflows = new List<Guid>();

            foreach (DataRow row in bookingsTable.Rows)
            {
                if (ConvertHelper.ParseGuid(row["OrderObjId"], Guid.Empty) != orderObjId)
                {
                    throw new CatalogOrderApprovalException("Ambiguity Catalog Order. Bookings from different Orders are specified ");
                }

                var id = (Guid) row["ID"];
                bookingFragments.Add(id);
                // Bookings that already have a workflow id are not collected for the update.
                if ((row["BookingWorkflowID"] is Guid)) continue;

                missingBookingWorkflows.Add(id);
            }

            if (updateWorkflowId)
            {
                // Workflow ids are stamped only after the order's common approval has run, and
                // only on bookings still lacking one.
                if (commonApprovalIsFinished && missingBookingWorkflows.Count > 0)
                {
                    var updateWorkflowRef = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "WorkflowID", string.Format("'{0}' AS WorkflowID", wfInstanceId),
                        AsqlHelper.BuildInCondition("ID", missingBookingWorkflows));
                    updateWorkflowRef.Execute();
                }
            }

            return new ApprovalWorkflowInfo()
            {
                BookingFragmentIds = bookingFragments.ToArray(),
                CreateForOrder = !commonApprovalIsFinished,
                OrderId = orderObjId
            };
        }

        /// <summary>
        /// Per-call result of GetBookingsOrder, copied into ApprovalTaskInfo or passed to
        /// ApprovalWatcher.
        /// </summary>
        private class ApprovalWorkflowInfo
        {
            public Guid OrderId { get; set; }
            public Guid[] BookingFragmentIds { get; set; }
            public bool CreateForOrder { get; set; }
        }
    }
}
