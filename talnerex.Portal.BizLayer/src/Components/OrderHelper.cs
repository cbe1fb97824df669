/*
 * Builds approval summaries for display, and cancels bookings or whole orders.
 * GetObjectToApprovalsMap runs two queries over approval tasks. It joins their rows on an
 * approval-plus-booking key and groups the merged ApprovalInfo objects by an object id chosen by
 * the caller. CancelBookings hands booking ids to CancelBookingsOrOrders, which loads bookings,
 * undecided approval tasks, open workflow instances and fully cancelled orders in one batched
 * request. It then deletes tasks, cancels bookings, sets order states and passes the same loaded
 * request list to ProcessApprovalWfs, which must run after that list is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Common;
using Valnonex.Resources;
using Valnonex.ServiceRepository.Contracts.Workflows;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using ICatalogOrderService = Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogOrderService;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.ComplianceRules;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Provisioning;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Components;
using Valnonex.DataLayer.Common;
using talnerex.SPS.DatabaseFileStorage;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Contains all methods for preparing, checking, modifying and managing orders
    /// </summary>
    public static partial class Order
    {
        /// <summary>
        /// Returns a map from the object id selected by objColumnExpr to the approvals found by
        /// approvalsWhereExpr; both strings are spliced unchanged into query text, so they must be
        /// valid query expressions for the approval class.
        /// </summary>
        internal static Dictionary<Guid, ApprovalInfo[]> GetObjectToApprovalsMap(string approvalsWhereExpr, string objColumnExpr)
        {
            // The map is returned even when nothing is found, so callers get an empty dictionary
            // rather than null.
            Dictionary<Guid, ApprovalInfo[]> orderApprovals = new Dictionary<Guid, ApprovalInfo[]>();
            // A null, empty or whitespace filter skips both queries and yields the empty map.
            if (!String.IsNullOrWhiteSpace(approvalsWhereExpr))
            {
                // First query: one row per approval and linked booking, carrying recipient and
                // role display names, booking and service names, and the created and closed dates
                // used later to detect automatic approvals.
                var reqInfo = new FragmentRequestBase(
                    PortalConsts.ApprovalClassBaseID,
                    ColumnSelectOption.UseColumnsParam,
                    $@"ID as ApproveId, Bookings.ID as BookingId,
							{objColumnExpr} as ObjId, [Expression-ObjectId] as ApprovalObjectId, CustomFormUX, 
							Recipient[{SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")}] as RecipientName,
							RecipientRole[{SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScRoleClassBase", "DisplayExpression")}] as RecipientRoleName,
							Bookings[BookingID + ' - ' + Service.SSPName] as BookingName, ClosedDate as ApprovedDate, CreatedDate, Bookings[Service.SSPName] as ServiceName")
                {
                    Where = approvalsWhereExpr,
                    UseTempIdTable = true
                };
                reqInfo.Load();
                // Each row gets a string key made by joining the approval id and the booking id,
                // so the same approval linked to two bookings gives two distinct keys; the second
                // query builds its keys the same way so the rows can be matched.
                var approvalInfos = from dr in reqInfo.DataSet.Tables[0].Rows.Cast<DataRow>()
                                    select (id: (Guid)dr["ApproveId"],
                                            key: dr["ApproveId"].ToString() + dr["BookingId"].ToString(),
                                            objId: ConvertHelper.ParseGuid(dr["ObjId"]),
                                            approvalObjectId: ConvertHelper.ParseGuid(dr["ApprovalObjectId"], Guid.Empty),
                                            approvalCustomFormViewId: ConvertHelper.ParseGuid(dr["CustomFormUX"], Guid.Empty),
                                            responsibleUser: dr["RecipientName"].ToString(),
                                            responsibleRole: dr["RecipientRoleName"].ToString(),
                                            bookingName: dr["BookingName"].ToString(),
                                            approvedDate: ConvertHelper.ParseDateTime(dr["ApprovedDate"], DateTime.MinValue),
                                            createdDate: ConvertHelper.ParseDateTime(dr["CreatedDate"], DateTime.MinValue),
                                            serviceName: dr["ServiceName"].ToString());
                // The rows are materialized once because the array is used both for the id filter
                // below and for the merge loop.
                var approvalInfosArray = approvalInfos.ToArray();
                // With no approvals, the second query is skipped and the empty map is returned.
                if (approvalInfosArray.Length > 0)
                {
                    // Second query: for the same approvals, loads task state and reason with their
                    // display strings, plus custom form data. The booking's simple service form is
                    // preferred over its full service form, and the UX dialog's entity name and id
                    // are read from the approval's custom form template.
                    var reqApproveTask = new FragmentRequestBase(
                        PortalConsts.ApprovalClassBaseID,
                        ColumnSelectOption.UseColumnsParam,
                        $@"ID as ApproveId, Bookings.ID as BookingId,
							T(SPSCommonClassBase).State as State,
							T(SPSCommonClassBase).State.DisplayString as StateString,
							T(SPSCommonClassBase).Reason as Reason, 
							T(SPSCommonClassBase).Reason.DisplayString as ReasonString,
							COALESCE(Bookings.SimpleServiceForm.TypeID, Bookings.ServiceForm.TypeID) as CustomFormTypeId,
							COALESCE(Bookings.SimpleServiceForm, Bookings.ServiceForm.[Expression-ObjectID]) as CustomFormObjectId,
							CustomFormUX.Template.ContentWidget.T(PDRContentWidgetClassDialog).Entity as CustomFormUXTypeName,
                            CustomFormUX.Template.ContentWidget.T(PDRContentWidgetClassDialog).[Expression-ObjectID] as CustomFormDialogId")
                    {
                        Where = AsqlHelper.BuildInCondition("ID", approvalInfosArray.Select(dr => dr.id))
                    };
                    reqApproveTask.Load();
                    // Indexes the task rows by the same approval-plus-booking key so each
                    // first-query row can find its state in one lookup.
                    var approvalTasksMap = reqApproveTask.DataSet.Tables[0].Rows
                                    .Cast<DataRow>()
                                    .Select(dr => (key: dr["ApproveId"].ToString() + dr["BookingId"].ToString(),
                                                    state: (ApprovalTaskState)ConvertHelper.ParseInt(dr["State"], (int)ApprovalTaskState.Undecided),
                                                    stateString: dr["StateString"].ToString(),
                                                    reason: ConvertHelper.ParseInt(dr["Reason"], 0),
                                                    reasonString: dr["ReasonString"].ToString(),
                                                    customFormTypeId: ConvertHelper.ParseGuid(dr["CustomFormTypeId"], Guid.Empty),
                                                    approvalCustomFormObjectId: ConvertHelper.ParseGuid(dr["CustomFormObjectId"], Guid.Empty),
                                                    customFormUxTypeName: dr["CustomFormUXTypeName"].ToString(),
                                                    approvalCustomFormDialogId: ConvertHelper.ParseGuid(dr["CustomFormDialogId"], Guid.Empty)
                                                ))
                                    .ToDictionary(v => v.key);
                    // Display text used for undecided tasks, taken from the booking approval
                    // status pickup list at the Open value.
                    var stateOpen = PickupHelper.GetDisplayString(
                        "SVCServiceBookingPickupApprovalStatus",
                        (int)SelfServicePortalApprovalStatus.Open);
                    // Rows with no matching task row, or with an empty approval object id, add
                    // nothing to the map.
                    foreach (var row in approvalInfosArray)
                    {
                        if (approvalTasksMap.TryGetValue(row.key, out var taskInfo))
                        {
                            // Translates the form type id into its configured type name, or an
                            // empty string if the id is empty or not a known configuration item.
                            var customFormTypeName = taskInfo.customFormTypeId != Guid.Empty && SPSDataEngineSchemaReader.ConfigurationItems?.Contains(taskInfo.customFormTypeId) == true ? SPSDataEngineSchemaReader.ConfigurationItems[taskInfo.customFormTypeId].Name : string.Empty;
                            // Does the reverse lookup for the UX dialog: it turns the entity name
                            // into its configured type id, or Guid.Empty if the name is blank or
                            // unknown.
                            var customFormUxTypeName = !string.IsNullOrWhiteSpace(taskInfo.customFormUxTypeName) && SPSDataEngineSchemaReader.ConfigurationItems?.Contains(taskInfo.customFormUxTypeName) == true ? SPSDataEngineSchemaReader.ConfigurationItems[taskInfo.customFormUxTypeName].ID : Guid.Empty;
                            
                            if (row.approvalObjectId != Guid.Empty)
                            {
                                // An approval counts as automatic only when both dates are set and
                                // closing followed creation within three minutes. Example: created
                                // 10:00, closed 10:02 gives 2 minutes and true; closed 10:05 gives
                                // false.
                                var isAutoApproval = row.createdDate != DateTime.MinValue && row.approvedDate != DateTime.MinValue && (row.approvedDate - row.createdDate).TotalMinutes < 3;
                                // For undecided tasks the shown state is the Open display text;
                                // for decided tasks it is the reason's display string, while
                                // StateValue always keeps the raw state number.
                                ApprovalInfo approvalInfo = new ApprovalInfo()
                                {
                                    ObjectId = row.approvalObjectId,
                                    ResponsibleUser = row.responsibleUser,
                                    ResponsibleRole = row.responsibleRole,
                                    State = (int)taskInfo.state == (int)ApprovalTaskState.Undecided ? stateOpen : taskInfo.reasonString,
                                    StateValue = (int)taskInfo.state,
                                    ApprovalDate = row.approvedDate,
                                    AutoApproval = isAutoApproval,
                                    ServiceName = row.serviceName
                                };

                                // A custom form is attached only when the dialog's configured type
                                // is the same type as the booking's service form.
                                var customFormUx = customFormUxTypeName != Guid.Empty && customFormUxTypeName == taskInfo.customFormTypeId;
                                // The type id falls back to the UX dialog's type when the booking
                                // has no form type. The type name falls back to the raw entity
                                // name when no configured name was found.
                                var approvalCustomForm = new CustomFormInfo
                                {
                                    ObjectId = taskInfo.approvalCustomFormObjectId,
                                    ViewId = row.approvalCustomFormViewId,
                                    DialogId = taskInfo.approvalCustomFormDialogId,
                                    TypeId = taskInfo.customFormTypeId != Guid.Empty ? taskInfo.customFormTypeId : customFormUxTypeName,
                                    TypeName = !string.IsNullOrWhiteSpace(customFormTypeName) ? customFormTypeName : taskInfo.customFormUxTypeName,
                                    Booking = row.bookingName
                                };

                                // The first approval for an object starts that object's array.
                                if (!orderApprovals.ContainsKey(row.objId))
                                {
                                    // The custom form is attached only when the dialog type
                                    // matches; otherwise CustomForms is not set on this branch.
                                    if (customFormUx)
                                    {
                                        approvalInfo.CustomForms = new[]
                                        {
                                            approvalCustomForm
                                        };
                                    }

                                    orderApprovals.Add(row.objId, new[]
                                    {
                                        approvalInfo
                                    });
                                }
                                else
                                {
                                    // Later approvals for the same object are merged through a
                                    // copied list, and the rebuilt array replaces the stored one
                                    // at the end.
                                    var approvalInfoList = orderApprovals[row.objId] != null ? new List<ApprovalInfo>(orderApprovals[row.objId]) : new List<ApprovalInfo>();
                                    // Two approvals count as the same entry when state text,
                                    // custom form id, recipient, role and approval date all match.
                                    // This folds one approval seen once per booking into one
                                    // entry.
                                    var existingApproval = approvalInfoList.FirstOrDefault(rc => rc.State == approvalInfo.State && rc.CustomFormId == approvalInfo.CustomFormId && rc.ResponsibleUser == approvalInfo.ResponsibleUser && rc.ResponsibleRole == approvalInfo.ResponsibleRole && rc.ApprovalDate == approvalInfo.ApprovalDate);
                                    if (existingApproval == null)
                                    {
                                        // A new entry gets the matching form, or an empty array,
                                        // so CustomForms is non-null on this path.
                                        approvalInfo.CustomForms = customFormUx ? new[]
                                        {
                                            approvalCustomForm
                                        } : Array.Empty<CustomFormInfo>();
                                        approvalInfoList.Add(approvalInfo);
                                    }
                                    else if (customFormUx)
                                    {
                                        // For an existing entry, its forms are extended in place.
                                        // Because existingApproval is the same instance held in
                                        // the list, the change carries into the array stored
                                        // below.
                                        var customFormList = new List<CustomFormInfo>(existingApproval.CustomForms ?? Array.Empty<CustomFormInfo>());
                                        // Forms are kept unique by ObjectId, so a booking form
                                        // seen through several approval rows is listed once.
                                        if (customFormList.Exists(form => form.ObjectId == approvalCustomForm.ObjectId) == false)
                                        {
                                            customFormList.Add(approvalCustomForm);
                                        }

                                        existingApproval.CustomForms = customFormList.ToArray();
                                    }

                                    orderApprovals[row.objId] = approvalInfoList.ToArray();
                                }
                            }
                        }
                    }
                }
            }

            return orderApprovals;
        }

        /// <summary>
        /// Cancels the bookings.
        /// </summary>
        /// <param name="bookingsId">The bookings id.</param>
        public static void CancelBookings(Guid[] bookingsId)
        {
            // Booking cancellation shares its whole path with order cancellation; the false flag
            // selects the booking-specific queries.
            CancelBookingsOrOrders(bookingsId, false);
        }

        /// <summary>
        /// Cancels the given bookings, or the given orders when isOrders is true, together with
        /// their undecided approval tasks and the workflows tied to them. Null or empty input does
        /// nothing.
        /// </summary>
        private static void CancelBookingsOrOrders(Guid[] objectsId, bool isOrders)
        {
            if (objectsId == null || objectsId.Length == 0)
            {
                return;
            }
            if (!isOrders)
            {
                // Booking ids are first widened to include related bookings, so every query below
                // works on that larger set.
                objectsId = BookingsHelper.GetBookingsToCancelWithRelated(objectsId);
            }
            if (isOrders)
            {
                // The allow-checks run on the final id set, before any query or change is made.
                CheckCancelOrdersAllowed(objectsId);
            }
            else
            {
                CheckCancelBookingsAllowed(objectsId);
            }

            var reqList = new FragmentRequestList();

            // Selects bookings either by their own object id or by the object id of their order.
            var bookingsListExpr = AsqlHelper.BuildInCondition($"{(isOrders ? "Order.[Expression-ObjectID]" : "[Expression-ObjectID]")}", objectsId);
            // Built with no column name, so the fragment can be placed after any column or after
            // NOT in the queries below.
            var objectsExpr = AsqlHelper.BuildInCondition("", objectsId);

            // Booking rows give the provisioning workflow id to cancel and the current approval
            // status that is handed to CancelOrderBookings.
            var reqBookingInfo = new FragmentRequestBase(
                PortalConsts.ServiceBookingClassName,
                ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam,
                "ProvisioningWorkflowID, ApprovalStatus")
            {
                Where = bookingsListExpr
            };

            // Selects undecided approval tasks to delete. For bookings, a task is kept if it is
            // also linked to a booking outside the set that is not cancelled in both approval and
            // provisioning, so approvals still serving live bookings survive.
            var reqApprovalTasksDelete = new FragmentRequestBase(
                PortalConsts.ApprovalTaskClassName,
                ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam,
                "WorkflowID AS WorkflowID, WorkflowBookmark")
            {
                Where = isOrders ?
                    $"{bookingsListExpr} AND T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Undecided}" :
                    $@"Bookings[[Expression-ObjectID] {objectsExpr}]
AND
T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Undecided}
AND
NOT EXISTS(SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS rel, rel.ID, rel.Bookings = base.ID AND rel.ApprovalTasks IN(SUBQUERY(SVCServiceBookingClassBase AS b, b.ID, b.[Expression-ObjectID] NOT {objectsExpr} AND b.ApprovalStatus <> {(int)SelfServicePortalApprovalStatus.Cancelled} AND b.ProvisioningStatus <> {(int)SelfServicePortalProvisioningStatus.Cancelled}))))"
            };
            // Selects open or created integration-library workflow instances related to the
            // bookings. For bookings, OtherBookingCount counts related bookings outside the set
            // whose approval is still Open; for orders it is the constant 0, so every matching
            // instance is treated as having no other bookings.
            var reqWorkflow = new FragmentRequestBase(
                PortalConsts.WorkflowProcessInstanceClassBase,
                ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam,
                "InstanceID AS WorkflowInstanceId, Workflow.T(PLSLComponentClassBase).Name AS WFName, " +
                (!isOrders ? $"SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, COUNT(rel.*), rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND rel.Type = {(int)WorkflowIntegrationType.IntegrationLib} AND rel.ObjectID NOT {objectsExpr} AND rel.TypeID = '{PortalConsts.ServiceBookingTypeID}' AND rel.ObjectID IN SUBQUERY(SVCServiceBookingClassBase as booking, booking.[Expression-ObjectID], booking.ApprovalStatus = {(int)SelfServicePortalApprovalStatus.Open})) AS OtherBookingCount" : "0 AS OtherBookingCount"))
            {
                Where = !isOrders ?
                    $"EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND rel.Type = {(int)WorkflowIntegrationType.IntegrationLib} AND rel.ObjectID {objectsExpr})) AND T(PLSLProcessInstanceClassBase).State IN ({(int)WFEngineWorkflowState.Open}, {(int)WFEngineWorkflowState.Created}) AND T(PLSLWorkflowProcessInstanceClassBase).Workflow.T(PLSLXamlComponentClassBase).IntegrationContext = {(int)WorkflowIntegrationType.IntegrationLib}" :
                    $"EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND rel.Type = {(int)WorkflowIntegrationType.IntegrationLib} AND rel.ObjectID IN SUBQUERY(SVCServiceBookingClassBase AS booking, booking.[Expression-ObjectID], booking.Order.[Expression-ObjectID] {objectsExpr}))) AND T(PLSLProcessInstanceClassBase).State IN ({(int)WFEngineWorkflowState.Open}, {(int)WFEngineWorkflowState.Created}) AND T(PLSLWorkflowProcessInstanceClassBase).Workflow.T(PLSLXamlComponentClassBase).IntegrationContext = {(int)WorkflowIntegrationType.IntegrationLib}"
            };

            // All requests load together in one round trip. Their results are read back from
            // ListDataSet tables named after each request's class.
            reqList.Add(reqBookingInfo);
            reqList.Add(reqApprovalTasksDelete);
            reqList.Add(reqWorkflow);
            if (!isOrders)
            {
                // For bookings only: finds the orders of these bookings in which every other
                // booking is cancelled in both approval and provisioning. These orders become
                // fully cancelled.
                var reqOrderOpen = new FragmentRequestBase(
                   PortalConsts.OrderClassName, ColumnSelectOption.None, null)
                {
                    Where = $@"ID IN SUBQUERY(SVCServiceBookingClassBase AS b, b.Order, b.[Expression-ObjectID] {objectsExpr}) AND
NOT EXISTS(SUBQUERY(SVCServiceBookingClassBase AS b, b.ID, b.Order = base.ID AND b.[Expression-ObjectID] NOT {objectsExpr} AND (b.ApprovalStatus <> {(int)SelfServicePortalApprovalStatus.Cancelled} OR b.ProvisioningStatus <> {(int)SelfServicePortalProvisioningStatus.Cancelled})))"
                };
                reqList.Add(reqOrderOpen);
            }

            reqList.Load();
            var workflowsId = new List<Guid>();
            var objectsIdList = new List<Guid>();
            var bookingsWithTasks = new Dictionary<Guid, int>();
            var approvalTasksObjectId = new List<Guid>();
            // The variable named booking holds the booking's provisioning workflow id. Ids are
            // gathered without duplicates, and each booking's approval status is recorded by
            // object id.
            foreach (DataRow row in reqList.ListDataSet.Tables[PortalConsts.ServiceBookingClassName].Rows)
            {
                var objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                var booking = ConvertHelper.ParseGuid(row["ProvisioningWorkflowID"], Guid.Empty);
                if (booking != Guid.Empty && !workflowsId.Contains(booking))
                {
                    workflowsId.Add(booking);
                }

                objectsIdList.Add(objectId);
                bookingsWithTasks[objectId] = (int)row["ApprovalStatus"];
            }
            foreach (DataRow row in reqList.ListDataSet.Tables[PortalConsts.ApprovalTaskClassName].Rows)
            {
                // A task that has a workflow id but no bookmark adds that workflow id to the list.
                // Tasks with a bookmark add only their own object id for deletion.
                if (!row.IsNull("WorkflowID") && row.IsNull("WorkflowBookmark"))
                {
                    var workflowId = (Guid)row["WorkflowID"];

                    if (!workflowsId.Contains(workflowId))
                    {
                        workflowsId.Add(workflowId);
                    }
                }

                var taskObjId = (Guid)row["Expression-ObjectID"];
                if (!approvalTasksObjectId.Contains(taskObjId))
                {
                    approvalTasksObjectId.Add(taskObjId);
                }
            }
            // Tasks are deleted before the bookings are cancelled and the order states are set.
            if (approvalTasksObjectId.Count > 0)
            {
                DeleteApprovalTasks(approvalTasksObjectId.ToArray());
            }

            if (objectsIdList.Count > 0)
            {
                // Receives every loaded booking with its approval status as read before any change
                // in this call.
                CancelOrderBookings(bookingsWithTasks);
            }

            // Orders passed in are all cancelled. For bookings, only the orders found by the
            // fully-cancelled query above are cancelled.
            var ordersToBeCancelled = new List<Guid>();
            if (isOrders)
            {
                ordersToBeCancelled = objectsId.ToList();
            }
            else
            {
                foreach (DataRow row in reqList.ListDataSet.Tables[PortalConsts.OrderClassName].Rows)
                {
                    ordersToBeCancelled.Add((Guid)row["Expression-ObjectID"]);
                }
            }

            foreach (var order in ordersToBeCancelled)
            {
                // set order state to cancelled
                ProvisioningStateHelper.SetOrderState((int)SelfServicePortalOrderStates.Cancelled, order);
            }

            // Processes the workflow rows from the same batched load. The cancelled orders are
            // passed along so they are left out of approval completion there.
            ProcessApprovalWfs(isOrders, ordersToBeCancelled, workflowsId, objectsExpr, reqList, objectsId);
            
            // Provisioning is cancelled after the order states are set.
            CancelProvisioning(objectsId, isOrders);

            // Runs after CancelProvisioning with a fresh load, so it sees booking statuses as they
            // stand after that call.
            if (!isOrders)
            {
                // Order open and provisioning partially done
                var reqOrderOpen = new FragmentRequestBase(
                    PortalConsts.OrderClassName, ColumnSelectOption.None, null)
                {
                    Where = $@"ID IN SUBQUERY(SVCServiceBookingClassBase AS b, b.Order, b.[Expression-ObjectID] {objectsExpr}) AND
EXISTS(SUBQUERY(SVCServiceBookingClassBase AS b, b.ID, b.Order = base.ID AND b.[Expression-ObjectID] NOT {objectsExpr} AND (b.ProvisioningStatus = {(int)SelfServicePortalProvisioningStatus.Successful})))
AND NOT EXISTS(SUBQUERY(SVCServiceBookingClassBase AS b, b.ID, b.Order = base.ID AND b.[Expression-ObjectID] NOT {objectsExpr} AND (b.ProvisioningStatus = {(int)SelfServicePortalProvisioningStatus.Failed})))"
                };
                // Example: an order with the cancelled booking, one other booking provisioned
                // successfully and none failed becomes OpenProvisioningPartiallyDone. An order set
                // to Cancelled above cannot match, because that required every other booking to be
                // cancelled in provisioning.
                reqOrderOpen.Load();

                foreach (DataRow row in reqOrderOpen.DataSet.Tables[0].Rows)
                {
                    ProvisioningStateHelper.SetOrderState(
                        (int)SelfServicePortalOrderStates.OpenProvisioningPartiallyDone,
                        (Guid)row["Expression-ObjectID"]);
                }

                // Order open and provisioning done partially cancelled
                reqOrderOpen = new FragmentRequestBase(
                    PortalConsts.OrderClassName, ColumnSelectOption.None, null)
                {
                    Where = $@"ID IN SUBQUERY(SVCServiceBookingClassBase AS b, b.Order, b.[Expression-ObjectID] {objectsExpr}) AND T(SPSCommonClassBase).State IN ({(int)SelfServicePortalOrderStates.OpenProvisioningPartiallyDone}, {(int)SelfServicePortalOrderStates.OpenProvisioningComplete})"
                };
                reqOrderOpen.Load();
            }
        }

        /// <summary>
        /// Decides per workflow instance whether to cancel it outright or only resolve its pending
        /// approval, based on OtherBookingCount. For bookings, it then completes approval workflows
        /// on orders touched only by cancelled instances. It reads the workflow table from reqList,
        /// so reqList must already be loaded.
        /// </summary>
        private static void ProcessApprovalWfs(bool isOrders, IEnumerable<Guid> ordersId, IReadOnlyCollection<Guid> workflowsId, string objectsList, FragmentRequestList reqList, Guid[] objectsId)
        {
            var ordersToCompleteApprovals = new List<Guid>();
            var ordersToCancelApprovals = new List<Guid>();
            var catalogOrderService = ServiceLocator.Current.GetInstance<ICatalogOrderService>();
            var cancelSbInstances = new List<Guid>();
            var sbInstanceCanceled = new List<Guid>();
            var workflowInstanceFactory = ServiceLocator.Current.GetInstance<IWorkflowInstanceFactory>();
            // An instance with no other open bookings is cancelled through the workflow executor.
            // One still serving other open bookings is kept and only its approval decision is
            // processed below.
            foreach (DataRow row in reqList.ListDataSet.Tables[PortalConsts.WorkflowProcessInstanceClassBase].Rows)
            {
                var otherBookingCount = ConvertHelper.ParseInt(row["OtherBookingCount"]);
                var objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);

                if (otherBookingCount == 0)
                {
                    var wfName = ConvertHelper.ParseString(row["WFName"], string.Empty);
                    var wfInstance = ConvertHelper.ParseGuid(row["WorkflowInstanceId"], Guid.Empty);
                    // A row missing the workflow name or instance id is neither cancelled nor
                    // listed as kept.
                    if (!string.IsNullOrEmpty(wfName) && wfInstance != Guid.Empty)
                    {
                        workflowInstanceFactory.GetExecuter().Cancel(wfName, objectId, wfInstance);
                        sbInstanceCanceled.Add(objectId);
                    }
                }
                else
                {
                    cancelSbInstances.Add(objectId);
                }
            }


            // Approvals
            var reqApprovalInstances = new FragmentRequestBase(
                PortalConsts.ApprovalTaskClassName, ColumnSelectOption.None | ColumnSelectOption.UseColumnsParam,
                $"SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.[Expression-ObjectID], rel.ObjectID = base.[Expression-ObjectID]) AS WfInstanceObjectID")
            {
                Where = $"EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.ObjectID = base.[Expression-ObjectID] AND {AsqlHelper.BuildInCondition("rel.[Expression-ObjectID]", cancelSbInstances)}))"
            };
            reqApprovalInstances.Load();
            var objectNoApproval = new HashSet<Guid>();
            {
                objectNoApproval = new HashSet<Guid>();
                // HashSet.Add returns false for an instance already seen, so the decision is
                // processed once per instance, using its first task row.
                foreach (DataRow row in reqApprovalInstances.DataSet.Tables[0].Rows)
                {
                    var objectId = ConvertHelper.ParseGuid(row["WfInstanceObjectID"]);
                    if (!objectNoApproval.Add(objectId))
                    {
                        continue;
                    }

                    var instanceId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                    catalogOrderService.ProcessApprovalWorkflowTaskDecision(instanceId);
                }
            }

            // Order-level follow-up only applies when cancelling bookings. When cancelling orders,
            // those orders were already set to Cancelled by the caller.
            if (!isOrders)
            {
                if (sbInstanceCanceled.Any())
                {
                    // Orders with a booking linked to one of the cancelled instances are
                    // candidates for completing their approval workflow.
                    var orders = new FragmentRequestBase(
                        PortalConsts.OrderClassName,
                        ColumnSelectOption.None,
                        null)
                    {
                        Where =
                            $"EXISTS(SUBQUERY(SVCServiceBookingClassBase AS booking, booking.ID, booking.Order = base.ID AND EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.ObjectID = booking.[Expression-ObjectID] AND rel.[Expression-ObjectID] " +
                            $"{AsqlHelper.BuildInCondition(string.Empty, sbInstanceCanceled)}))))"
                    };
                    orders.Load();
                    ordersToCompleteApprovals.AddRange(orders.DataSet.Tables[0].Rows.Cast<DataRow>()
                        .Select(row => ConvertHelper.ParseGuid(row["Expression-ObjectID"])));
                }

                if (cancelSbInstances.Any())
                {
                    // Orders with a booking linked to a kept instance still have a live approval,
                    // so they are collected only to exclude them below.
                    var orders = new FragmentRequestBase(
                        PortalConsts.OrderClassName,
                        ColumnSelectOption.None,
                        null)
                    {
                        Where =
                            $"EXISTS(SUBQUERY(SVCServiceBookingClassBase AS booking, booking.ID, booking.Order = base.ID AND EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.ObjectID = booking.[Expression-ObjectID] AND rel.[Expression-ObjectID] " +
                            $"{AsqlHelper.BuildInCondition(string.Empty, cancelSbInstances)}))))"
                    };
                    orders.Load();
                    ordersToCancelApprovals.AddRange(orders.DataSet.Tables[0].Rows.Cast<DataRow>()
                        .Select(row => ConvertHelper.ParseGuid(row["Expression-ObjectID"])));
                }

                // Completes an order only if it is not tied to a kept instance and is not already
                // being cancelled. Example: orders A (cancelled instance), B (kept instance) and C
                // (cancelled order) yield only A.
                var ordersToCompleteApprovalsDistinct = ordersToCompleteApprovals.Except(ordersToCancelApprovals)
                    .Except(ordersId).Distinct().ToList();

                CompleteApprovals(ordersToCompleteApprovalsDistinct);
            }
        }

        /// <summary>
        /// Completes each order's approval workflow one at a time, with an empty id array and both
        /// flags false.
        /// </summary>
        private static void CompleteApprovals(IEnumerable<Guid> ordersToCompleteApprovals)
        {
            foreach (var order in ordersToCompleteApprovals)
            {
                ApprovalWatcher.CompleteApprovalWorkflow(order, Array.Empty<Guid>(), false, false);
            }
        }

        /// <summary>
        /// Loads each approval task by type and object id and deletes it one at a time. Null input
        /// does nothing.
        /// </summary>
        private static void DeleteApprovalTasks(IEnumerable<Guid> approvalTasksObjectId)
        {
            if (approvalTasksObjectId == null)
            {
                return;
            }

            foreach (var taskId in approvalTasksObjectId)
            {
                var approvalTask = ObjectRequest.GetSPSObject(SVMConst.ApprovalTaskTypeId, taskId);
                approvalTask.Delete();
            }
        }
    }
}
