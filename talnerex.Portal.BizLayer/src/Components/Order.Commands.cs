/*
 * Runs the commands behind orders and their service bookings: withdrawing, accepting or denying,
 * rating, reminding deciders, cancelling provisioning, finishing approvals and loading order
 * lists. Most methods build text where conditions, run them through FragmentRequestBase loads or
 * UpdateQueryCommand updates on the booking class, and pass the resulting ids to approval, rating,
 * journal, compliance-rule or workflow services. Accept and deny go from a booking to its child
 * bookings, then recompute the parent order's state from all of the order's bookings. The order
 * object itself is changed only inside a lock on the shared static _lockObject. Cancelling
 * provisioning first cancels matching active workflow instances and then closes the open tasks and
 * change requests linked to the bookings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.Enum;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.Workflows;

using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.ComplianceRules;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.ComplianceRules.Base.Core;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public static partial class Order
    {
        /// <summary>
        /// This operations supposed to be performed by Requestor
        /// </summary>
        /// <param name="bookingId"> ID of the booking </param>
        /// <param name="comments"> comments </param>
        /// <returns>True = parent order and all the order's (sibling and parent) bookings were withdrawn as well;
        /// False = Withdraw only provided booking and its bundle </returns>
        public static bool WithdrawBooking(Guid bookingId, string comments)
        {
            // An empty id is rejected before any query runs; the exception message is the
            // parameter name.
            if (bookingId == Guid.Empty)
            {
                throw new ArgumentException("bookingId");
            }

            // HTML comments are turned into plain text, so the stored withdraw comments and the
            // approval task closing text both receive plain text.
            if (Valnonex.Common.Html.HtmlConverter.IsHtml(comments))
            {
                comments = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(comments);
            }

            // Collects the ID column of the booking and its child bookings; an empty list means
            // the booking was not found, and the method throws.
            List<Guid> bookingIDs = GetBookingWithChildIDs(Guid.Empty, bookingId, "ID");
            if (bookingIDs.Count == 0) throw new ArgumentException(string.Format("Service Booking with object ID = {0} not found", bookingId));

            // The condition goes through Order.Bookings, so the table holds every booking of the
            // order that contains this booking, siblings included, each with its order, approval
            // status, consumer and requestor.
            string where = string.Concat("Order.Bookings.[Expression-ObjectID] = '", bookingId, "'");
            DataTable dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                "ID, [Expression-ObjectID] As BookingObjID, Order.[Expression-ObjectID] As OrderObjID, ApprovalStatus, Consumer, Order.Requestor As Requestor", where);

            // All rows belong to the same order, so the first row supplies the order id.
            Guid orderID = (Guid)dt.Rows[0]["OrderObjID"];
            // Equal counts mean the booking plus its children make up the whole order. Example: an
            // order with 3 bookings and a booking with 2 children gives 3 ids and 3 rows, so the
            // whole order is withdrawn and true is returned. With 4 rows, only the 3 bookings are
            // withdrawn and false is returned.
            if (dt.Rows.Count == bookingIDs.Count)
            {
                WithdrawOrder(orderID, comments);
                return true;
            }
            // Check booking allowance for being withdrawn
            DataRow bookingRow = dt.Rows.Cast<DataRow>().First(r => ConvertHelper.ParseGuid(r["BookingObjID"], Guid.Empty) == bookingId);
            BookingApprovalStatus approvalStatus = (BookingApprovalStatus)bookingRow["ApprovalStatus"];
            // Only a booking still Pending in approval may be withdrawn; any other status stops
            // the call before anything is written.
            if (approvalStatus != BookingApprovalStatus.Pending) throw new InvalidOperationException("Service Booking/-s cannot be withdrawn as it was already approved");

            // Check requestor
            Guid currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // When no interactive user id is known, the check is skipped. Otherwise the current
            // user must be the consumer or the requestor of the booking's order.
            if (currentUserId != Guid.Empty &&
                currentUserId != ConvertHelper.ParseGuid(bookingRow["Consumer"], Guid.Empty) &&
                currentUserId != ConvertHelper.ParseGuid(bookingRow["Requestor"], Guid.Empty))
            {
                throw new InvalidOperationException("Withdraw operation is available only for Requestor or Recipient of the Order");
            }

            // Update bookings with comments
            UpdateWithdrawComments(comments, AsqlHelper.BuildInCondition("ID", bookingIDs));

            // Update bookings status in order (should be after 'UpdateWithdrawComments', because it could nothing found in 'Service Bookings')
            UpdateBookingsState(AsqlHelper.BuildInCondition("T(SvcServiceBookingClassBase).ID", bookingIDs), OrderState.Withdrawn);

            // Terminate related approval tasks
            ApprovalTask.CloseWithdrawBookingsApprovalTasks(bookingIDs, comments);

            // False tells the caller that only this booking and its children were withdrawn and
            // the order itself stays open.
            return false;
        }

        #region Order and bookings Commands
        /// <summary>
        /// Writes the acceptance status and a UTC accepted date on the given bookings, then records
        /// the rating and comments for them. The update matches only bookings whose provisioning
        /// has not started and whose acceptance status differs from the new one, so already-set
        /// bookings keep their original accepted date.
        /// </summary>
        private static void AcceptBookingsUpdate(List<Guid> bookingIDs, BookingAcceptanceStatus acceptanceStatus, int rate, string comments)
        {
            string where = string.Format("{0} AND ProvisioningStatus = {1} AND AcceptanceStatus <> {2}",
                AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingIDs), 
                (int)BookingProvisioningStatus.NotStarted, 
                (int)acceptanceStatus);
            // The accepted date is taken once, so every booking updated by this call gets the same
            // timestamp.
            string acceptedDate = AsqlHelper.PrepareDateTime(DateTime.UtcNow, true);
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,      // Bookings: AcceptanceStatus, AcceptedDate
                "AcceptanceStatus, AcceptedDate",
                string.Format("{0} as AcceptanceStatus, {1} as AcceptedDate", (int)acceptanceStatus, acceptedDate),
                where);
            // A single set-based update covers all matching bookings rather than loading and
            // saving each object.
            updateCommand.Execute();

            // Rate bookings
            RateBookingService rateBookingService = new RateBookingService();
            // The rating is applied to the full id list, including ids that the update's filter
            // skipped.
            rateBookingService.RateBookings(bookingIDs.ToArray(), rate, comments); 
        }

        #region Accept and Deny

        /// <summary>
        /// Returns the object ids of the order's bookings, narrowed by the optional extra filter.
        /// The booking class id is resolved by name on each call, and rows whose id is missing or
        /// unparsable are skipped.
        /// </summary>
        private static List<Guid> GetOrderBookingIds(Guid orderId, string extraFilter)
        {
            Guid svcServiceBookingClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase");

            FragmentRequestBase bookingsRequest = new FragmentRequestBase(svcServiceBookingClassBaseID, ColumnSelectOption.Custom,
                "[Expression-ObjectID]");
            string where = string.Concat("Order.[Expression-ObjectID] = '", orderId, "'");
            // The extra filter is ANDed in as written; null or empty selects every booking of the
            // order.
            if (!string.IsNullOrEmpty(extraFilter)) where += " AND " + extraFilter;
            bookingsRequest.Where = where;
            bookingsRequest.Load();

            List<Guid> bookingIds = new List<Guid>();
            DataRowCollection rows = bookingsRequest.DataSet.Tables[0].Rows;
            foreach (DataRow r in rows)
            {
                Guid bookingId = ConvertHelper.ParseGuid(r["Expression-ObjectID"], Guid.Empty);
                if (bookingId != Guid.Empty)
                {
                    bookingIds.Add(bookingId);
                }
            }
            return bookingIds;
        }

        /// <summary>
        /// Sets an order to Approved or Denied and stores a rating fragment on it. When
        /// applyToBooking is true, it first pushes the same acceptance status down to the order's
        /// bookings.
        /// </summary>
        private static void AcceptDenyOrder(Guid orderId, BookingAcceptanceStatus acceptanceStatus, int rate, string comments, bool applyToBooking)
        {
            // Simult update order bookings - not need to update order status and approval status
            if (applyToBooking)
            {
                // Only bookings not already Accepted or Cancelled are selected. Example: bookings
                // Pending, Deny and Accepted pass the first two on, and AcceptBookingsUpdate then
                // updates only those whose provisioning has not started.
                AcceptBookingsUpdate(
                    GetOrderBookingIds(orderId, string.Format("AcceptanceStatus <> {0} AND AcceptanceStatus <> {1}",
                        (int)BookingAcceptanceStatus.Accepted,
                        (int)BookingAcceptanceStatus.Cancelled)),
                    acceptanceStatus,
                    rate,
                    comments);
            }

            // Update order status
            lock (_lockObject)
            {
                // The order is loaded inside the lock, so this process never interleaves two
                // read-modify-update passes on order objects; the lock does not coordinate with
                // other processes.
                SPSObject orderObject = ObjectRequest.GetSPSObject(PortalConsts.OrderTypeID, orderId);

                // When order rating is disabled, the order fragment gets a rate of 0, and the
                // given rate ends up only on the bookings.
                bool allRateParameterApplyToEachBooking = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating;

                // Illegal order item safe fix
                if (orderObject == null)
                {
                    // A missing order ends the call quietly; booking updates made before the lock
                    // are kept.
                    return;
                }

                // Order Status
                switch (acceptanceStatus)
                {
                    case BookingAcceptanceStatus.Accepted:
                        orderObject["SPSCommonClassBase"]["State"] = (int)OrderState.Approved;
                        break;
                    case BookingAcceptanceStatus.Deny:
                        orderObject["SPSCommonClassBase"]["State"] = (int)OrderState.Denied;
                        break;
                }

                RateBookingService rateBookingService = new RateBookingService();
                rateBookingService.AddRatingFragment(orderObject,
                    allRateParameterApplyToEachBooking ? 0 : rate, comments, false);
                orderObject.Update();
            }
        }

        /// <summary>
        /// Accepts the order and all of its still-open bookings.
        /// </summary>
        public static void AcceptOrder(Guid orderID, int rate, string comments)
        {
            AcceptDenyOrder(orderID, BookingAcceptanceStatus.Accepted, rate, comments, true);
        }

        /// <summary>
        /// Denies the order and all of its still-open bookings.
        /// </summary>
        public static void DenyOrder(Guid orderID, int rate, string comments)
        {
            AcceptDenyOrder(orderID, BookingAcceptanceStatus.Deny, rate, comments, true);
        }

        /// <summary>
        /// Accepts or denies a booking and, by default, its children. Afterwards it re-derives the
        /// order state from all of the order's bookings. It returns true only when that state was
        /// settled and written to the order.
        /// </summary>
        private static bool AcceptDenyBooking(Guid bookingId, BookingAcceptanceStatus acceptanceStatus, int rate, string comments, bool acceptChild = true)
        {
            // Limits the booking set to bookings whose provisioning has not started and that do
            // not already have the requested status, which makes a repeated call a no-op that
            // returns false.
            string whereCondition = string.Concat("ProvisioningStatus = ", (int)BookingProvisioningStatus.NotStarted, " AND AcceptanceStatus <> ", (int)acceptanceStatus);

            // Each booking have store info(container) as bundle
            List<Guid> bookingIDs = new List<Guid>();
            // Without acceptChild, only the given id is passed on, with no not-found check;
            // AcceptBookingsUpdate's own filter still decides whether it changes.
            if (acceptChild)
            {
                bookingIDs = GetBookingWithChildIDs(Guid.Empty, bookingId, "[Expression-ObjectID]", whereCondition);
                if (bookingIDs.Count == 0)
                {
                    LogHelper.WriteFormat(LogType.WARN, "Service Booking with object ID = {0} not found or is already accepted or declined", bookingId);
                    return false;
                }
            }
            else
            {
                bookingIDs.Add(bookingId);
            }
            
            // The status is written before the order check below, so the reloaded rows already
            // show the new value.
            AcceptBookingsUpdate(bookingIDs, acceptanceStatus, rate, comments);
            
            // Check parent order status
            string where = "Order.Bookings.[Expression-ObjectID] = '" + bookingId + "'";
            // Reloads the acceptance status of every booking in the order.
            DataTable dt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                "ID, AcceptanceStatus, Order.[Expression-ObjectID] As OrderObjID", where);

            bool allowClose = false;
            if (dt != null)
            {
                int rowCount = dt.Rows.Count;
                Guid orderId = rowCount > 0 ? (Guid)dt.Rows[0]["OrderObjID"] : Guid.Empty;

                // The loop starts from Pending and any Pending row keeps it there. Otherwise a
                // single Deny wins, and Accepted is used only if no Deny was seen. Examples:
                // [Accepted, Deny, Accepted] gives Deny; [Accepted, Accepted] gives Accepted;
                // [Deny, Pending] gives Pending. Rows with other statuses, such as Cancelled,
                // change nothing, so an order of only Cancelled bookings stays Pending and is not
                // updated.
                BookingAcceptanceStatus bookingStatus = BookingAcceptanceStatus.Pending;
                if (orderId != Guid.Empty)
                {
                    // Find current order status
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        // Don't close order if any booking within order is pending
                        int result = (int)dataRow["AcceptanceStatus"];
                        if (result == (int)BookingAcceptanceStatus.Pending)
                        {
                            bookingStatus = BookingAcceptanceStatus.Pending;
                            break;
                        }
                        // Deny order if any booking within order is denied
                        if (result == (int)BookingAcceptanceStatus.Deny) { bookingStatus = BookingAcceptanceStatus.Deny; }
                        // Accept order, if all bookings within order is accepted
                        else if (result == (int)BookingAcceptanceStatus.Accepted && bookingStatus != BookingAcceptanceStatus.Deny)
                            bookingStatus = BookingAcceptanceStatus.Accepted;
                    }
                    // Update order status
                    if (bookingStatus != BookingAcceptanceStatus.Pending)
                    {
                        // Passes applyToBooking false because the bookings were already updated
                        // above; only the order state and its rating change.
                        AcceptDenyOrder(orderId, bookingStatus, rate, comments, false);
                        allowClose = true;
                    }
                }
            }
            return allowClose;
        }

        /// <summary>
        /// Returns true when the order state was settled as a result.
        /// </summary>
        public static bool AcceptBooking(Guid bookingID, int rate, string comments, bool acceptChild = true)
        {
            return AcceptDenyBooking(bookingID, BookingAcceptanceStatus.Accepted, rate, comments, acceptChild);
        }

        /// <summary>
        /// Deny always includes child bookings, because acceptChild keeps its default value.
        /// </summary>
        public static bool DenyBooking(Guid bookingID, int rate, string comments)
        {
            return AcceptDenyBooking(bookingID, BookingAcceptanceStatus.Deny, rate, comments);
        }
        #endregion Accept and Deny

        /// <summary>
        /// Rates order booking.
        /// </summary>
        /// <param name="rateInfo">Rating information</param>
        public static void RateBooking(RatingInfo rateInfo)
        {
            // Rates one booking through the same service the accept and deny paths use.
            RateBookingService rateBookingService = new RateBookingService();
            rateBookingService.RateBookings(new [] {rateInfo.Id}, (int)rateInfo.Rate, rateInfo.Comments);
        }

        /// <summary>
        /// Triggers compliance rule 'Manually remind Deciders of open Approvals'.
        /// </summary>
        /// <param name="orderId">Order id</param>
        /// <param name="remindMessage">The reminder message</param>
        public static void RemindOrderDeciders(Guid orderId, string remindMessage)
        {
            // If no compliance-rule event service resolves, the call does nothing.
            IComplianceRuleEventService eventService = ContainerFactory.Resolver.Get<IComplianceRuleEventService>();
            if (eventService != null)
            {
                // Finds the order's approval tasks that are still Open.
                DataTable openApprovalTasks = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID, "[Expression-ObjectID] As ApprovalTaskObjID",
                        string.Concat("Order.[Expression-ObjectID] = '", orderId, "' AND T(SPSCommonClassBase).State = ", (int)ApprovalState.Open));
                // A null table or no rows means no event is raised.
                if (openApprovalTasks?.Rows?.Count > 0)
                {
                    // One event context carries one item per open approval task. Each item holds
                    // the current user's display string and the reminder message.
                    EventContextDTO eventContext = new EventContextDTO(PortalConsts.CR_DeciderManualReninder_Id);
                    string userDisplayString = Utility.Common.GetCurrentUserDisplayString();

                    foreach (DataRow dataRow in openApprovalTasks.Rows)
                    {
                        Guid objectId = (Guid)dataRow["ApprovalTaskObjID"];

                        EventItem eventItem = new EventItem(PortalConsts.ApprovalTypeID, objectId, DateTime.UtcNow);
                        EventItemData eventItemData = new EventItemData("DisplayStringOfUserWhoTriggeredTheAction", userDisplayString);
                        eventItem.Data.Add(eventItemData);

                        eventItemData = new EventItemData("MessageUserEnteredDuringReminderAction", remindMessage);
                        eventItem.Data.Add(eventItemData);
                        
                        eventContext.Items.Add(eventItem);
                    }
                    try
                    {
                        // A ComplianceRuleException is taken to mean the rule is disabled and is
                        // only logged; any other exception propagates to the caller.
                        eventService.RegisterEvent(eventContext);
                    }
                    catch (ComplianceRuleException)
                    {
                        LogHelper.WriteFormat(LogType.WARN, "'Manually remind Deciders of open Approvals' notification was not sent because the Compliance rule is disabled.");
                    }
                }
            }
        }
        #endregion Order and bookings Commands

        #region Cancel Process

        /// <summary>
        /// Cancels the given orders through the shared cancel path, with the order flag set.
        /// </summary>
        public static void CancelOrders(Guid[] ordersId)
        {
            CancelBookingsOrOrders(ordersId, true);
        }

        /// <summary>
        /// Stops provisioning for bookings, or for every booking of the given orders when isOrders
        /// is true. It first cancels running workflow instances, then closes the open tasks and
        /// change requests that are linked to the bookings.
        /// </summary>
        private static void CancelProvisioning(Guid[] objectsId, bool isOrders)
        {
            // The same id list is matched against the booking's order or the booking itself,
            // depending on isOrders.
            string instanceIds = AsqlHelper.BuildInCondition(isOrders ? "booking.Order.[Expression-ObjectID]" : "booking.[Expression-ObjectID]", objectsId);
            
            // Find active process that can be canceled
            string workflowFieldState = string.Format("T(PLSLProcessInstanceClassBase).State IN ({0}, {1})", (int)WorkflowProcessState.Active, (int)WorkflowProcessState.ActiveWithError);
            // Only workflows whose integration context is ServiceBooker are cancelled.
            string workflowAllowedContext = "Workflow.T(PLSLXamlComponentClassBase).IntegrationContext = " + (int)WorkflowComponentContext.ServiceBooker; // service booker workflows

            // CancelInstance instance of workflow
            FragmentRequestBase processWorkflow = new FragmentRequestBase(PortalConsts.WorkflowProcessInstanceClassBase, ColumnSelectOption.AttributesIDsOnly | ColumnSelectOption.Custom,
                    "InstanceID AS WorkflowInstanceId, [Expression-ObjectID] as ProcessId, Workflow.T(PLSLComponentClassBase).Name AS WFName")
            {
                Where = string.Concat("[Expression-ObjectID] IN SUBQUERY(PLSLProcessInstanceClassRelatedObject as rootObject, rootObject.[Expression-ObjectID], ",
                        "rootObject.ObjectID IN SUBQUERY(SVCServiceBookingClassBase as booking, booking.[Expression-ObjectID], ",
                        instanceIds, ")) AND ", workflowFieldState, " AND ", workflowAllowedContext)
            };
            // Selects process instances whose related root object is one of the chosen bookings.
            processWorkflow.Load();
            if (processWorkflow.DataSet.Tables[0].Rows.Count > 0)
            {
                IWorkflowInstanceFactory workflowInstanceFactory = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<IWorkflowInstanceFactory>();

                foreach (DataRow dataRow in processWorkflow.DataSet.Tables[0].Rows)
                {
                    string workflow = ConvertHelper.ParseString(dataRow["WFName"], string.Empty);
                    Guid workflowInstance = ConvertHelper.ParseGuid(dataRow["WorkflowInstanceId"], Guid.Empty);
                    Guid processId = ConvertHelper.ParseGuid(dataRow["ProcessId"], Guid.Empty);
                    // A row missing its workflow name, instance id or process id is skipped,
                    // because the executer's Cancel call needs all three.
                    if (!string.IsNullOrEmpty(workflow) && workflowInstance != Guid.Empty && processId != Guid.Empty)
                    {
                        // stop workflow and cancel its activities
                        workflowInstanceFactory.GetExecuter().Cancel(workflow, processId, workflowInstance);
                    }
                }
            }

            // Runs after workflow cancellation, so the activity query sees the states those
            // cancellations left behind.
            ProcessActiveActivitiesRelatedToBookingsWorkflow(objectsId, isOrders, (typeId, objectId) =>
            {
                if (typeId == SVMConst.ChangeRequestTypeId)
                {
                    // Change requests are closed with the Cancel action, and TerminateWorkflow is
                    // set so the change's own workflow stops as well.
                    CloseChangeInfo closeChangeInfo = new CloseChangeInfo
                    {
                        Id = objectId,
                        Reason = 10013,
                        ActivityAction = (int)ActivityActionEnum.Cancel,
                        TerminateWorkflow = true
                    };
                    IChangeService changeService = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<IChangeService>();
                    changeService.Close(closeChangeInfo);
                }
                else if (typeId == SVMConst.TaskTypeId)
                {
                    // Tasks are closed with the Cancel action; this close info does not set a
                    // workflow-termination flag.
                    CloseTicketInfo closeTicketInfo = new CloseTicketInfo
                    {
                        Id = objectId,
                        Reason = 411,
                        ActivityAction = (int)ActivityActionEnum.Cancel
                    };
                    ITaskService taskService = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<ITaskService>();
                    taskService.Close(closeTicketInfo);
                }
            });
        }

        /// <summary>
        /// Finds open task and change-request activities tied to the bookings and passes each type
        /// id and object id to the action. An activity qualifies if it lists a booking as a
        /// configuration item, or if a process-instance relation links it as an Activity child
        /// under a Service root for the booking.
        /// </summary>
        private static void ProcessActiveActivitiesRelatedToBookingsWorkflow(Guid[] objectsId, bool isOrders, Action<Guid, Guid> action)
        {
            // Order ids or booking ids are matched, depending on isOrders.
            string bundlesIds = AsqlHelper.BuildInCondition(isOrders ? "Order.[Expression-ObjectID]" : "[Expression-ObjectID]", objectsId);

            // Placeholder 0 is inserted twice, after a class-qualified path and after the booking
            // alias, so the condition is built without an alias prefix. Finished and Discarded
            // activities are excluded, and only the task and change-request type ids are kept.
            FragmentRequestBase activities = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.AttributesIDsOnly,
                        "ObjectID AS ObjectID, TypeID AS TypeID")
            {
                Where = string.Format(@"(
	ConfigurationItems.T(SVCServiceBookingClassBase).{0}
	OR
	[Expression-ObjectID] IN SUBQUERY(
		PLSLProcessInstanceClassRelatedObject as child,
		child.ObjectID,
		child.Type = {1} AND child.[Expression-ObjectID] IN SUBQUERY(
			PLSLProcessInstanceClassRelatedObject as root,
			root.[Expression-ObjectID],
			root.Type = {2} AND root.ObjectID IN SUBQUERY(
				SVCServiceBookingClassBase AS booking,
				booking.[Expression-ObjectID],
				booking.{0})))
)
AND
T(SPSCommonClassBase).State NOT IN ({3}, {4})
AND
T(SPSCommonClassBase).TypeID IN ('{5}', '{6}')",
                    new object[]
                    {
                        bundlesIds, // 0
                        (int)PortalRelationObjectType.Activity, // 1
                        (int)PortalRelationObjectType.Service, // 2
                        (int)CommonStates.Finished, // 3
                        (int)CommonStates.Discarded, // 4
                        SVMConst.TaskTypeId, // 5
                        SVMConst.ChangeRequestTypeId, // 6
                    }
                )
            };
            activities.Load();

            foreach (DataRow dataRow in activities.DataSet.Tables[0].Rows)
            {
                Guid typeId = ConvertHelper.ParseGuid(dataRow["Expression-TypeID"]);
                Guid objectId = ConvertHelper.ParseGuid(dataRow["Expression-ObjectID"]);
                // Any row of another type is skipped.
                if (typeId != SVMConst.ChangeRequestTypeId && typeId != SVMConst.TaskTypeId)
                {
                    continue;
                }
                // Double check item state in order to avoid WorkflowException if already closed / declined
                int state = ConvertHelper.ParseInt(ObjectReader.GetValue(typeId, objectId, "RelatedSPSCommonClassBase.State"));
                // The state is re-read right before acting, since it can change after the bulk
                // query ran. A Finished task or a Discarded change request is skipped so that
                // closing it again does not raise a workflow error.
                if (state == (int)CommonStates.Finished && typeId == SVMConst.TaskTypeId || state == (int)CommonStates.Discarded && typeId == SVMConst.ChangeRequestTypeId)
                {
                    continue;
                }

                action.Invoke(typeId, objectId);
            }
        }

        /// <summary>
        /// Cancels bookings, keyed by object id with their approval status. A null or empty map
        /// does nothing.
        /// </summary>
        private static void CancelOrderBookings(Dictionary<Guid, int> bookingApprovalStatuses)
        {
            if (bookingApprovalStatuses == null || bookingApprovalStatuses.Count == 0) return;

            // Bookings - Cancel - If "Approved" in Audit & Approval, then close them
            string updateOrderBookingsIds = AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingApprovalStatuses.Where(item => item.Value != (int)BookingApprovalStatus.Pending).Select(item => item.Key));
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                "ProvisioningStatus, AcceptanceStatus, AccountingStatus",
                string.Concat("'", (int)BookingProvisioningStatus.Cancelled, "' as ProvisioningStatus, '", (int)BookingAcceptanceStatus.Cancelled, "' as AcceptanceStatus, '", (int)BookingAccountStatus.Cancelled, "' as AccountingStatus"), updateOrderBookingsIds);
            updateCommand.Execute();

            // Case when pending
            updateOrderBookingsIds = AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingApprovalStatuses.Where(item => item.Value == (int)BookingApprovalStatus.Pending).Select(item => item.Key));
            updateCommand = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID,
                "ApprovalStatus, ProvisioningStatus, AcceptanceStatus, AccountingStatus",
                string.Concat("'", (int)BookingApprovalStatus.Cancelled, "' as ApprovalStatus, '", (int)BookingProvisioningStatus.Cancelled, "' as ProvisioningStatus, '",
                    (int)BookingAcceptanceStatus.Cancelled, "' as AcceptanceStatus, '", (int)BookingAccountStatus.Cancelled, "' as AccountingStatus"),
                updateOrderBookingsIds);
            updateCommand.Execute();
            
            // Update booking status in order
            UpdateBookingsStatus(AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingApprovalStatuses.Keys), OrderState.Cancelled);
        }

        /// <summary>
        /// Leaves Reason unset; string.Format renders a null reason as empty text in the closing
        /// comment.
        /// </summary>
        public static void FinishApprovalForOrders(Guid[] orders)
        {
            FinishApprovalForOrders(new FinishOrderApprovalInfo { OrdersObjectId = orders });
        }

        /// <summary>
        /// Force-completes all open approval tasks of the given orders. Each task gets a
        /// FinishApprovalTask journal entry and is then approved with a common closing text. The
        /// orders are marked complete with ApprovalWatcher, and their workflows are terminated.
        /// </summary>
        public static void FinishApprovalForOrders(FinishOrderApprovalInfo orderApprovalInfo)
        {
            DataTable approvalsInfo = FragmentRequestBase.SimpleLoad(PortalConsts.ApprovalClassBaseID, "[Expression-ObjectID] As ObjID",
                        string.Concat(AsqlHelper.BuildInCondition("Order.[Expression-ObjectID]", orderApprovalInfo.OrdersObjectId), " AND ", 
                        "T(SPSCommonClassBase).State = ", (int)ApprovalState.Open));

            Guid currentUserId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            string userDisplayString = string.Empty;
            // The user's display string is looked up only for a known user id; otherwise the
            // closing text gets an empty name.
            if (currentUserId != Guid.Empty)
            {
                userDisplayString = ClassReader.GetValue("SPSUserClassBase", currentUserId, SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")).ToString();
            }

            // The closing text is built once, from a localized format with the user display string
            // and the reason, and is reused for every task and for workflow termination.
            string closeText = string.Format(Valnonex.Resources.GRM.GetString(typeof(Order), "FinishApprovalComments"), userDisplayString, orderApprovalInfo.Reason);
            foreach (DataRow row in approvalsInfo.Rows)
            {
                Guid approvalId = ConvertHelper.ParseGuid(row["ObjID"], Guid.Empty);
                if (approvalId != Guid.Empty)
                {
                    SPSObject approvalObject = ObjectRequest.GetSPSObject(PortalConsts.ApprovalTypeID, approvalId);

                    // The journal entry is written before the task is approved and records the
                    // reason as its comment.
                    JournalEntry journalEntry = new JournalEntry(approvalId, PortalConsts.ApprovalTypeID, (int) JournalAction.FinishApprovalTask)
                    {
                        Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                        Comments = orderApprovalInfo.Reason
                    };
                    JournalManager.AddJournalEntry(journalEntry);

                    ApprovalTask.CompletelyApproveApprovalTask(approvalObject, closeText);
                }
            }

            // Every requested order is marked complete, including orders that had no open approval
            // tasks.
            foreach (Guid order in orderApprovalInfo.OrdersObjectId)
            {
                ApprovalWatcher.CompleteOrderApproval(order);
            }

            WorkflowHelper.TerminateOrdersWorkflows(orderApprovalInfo.OrdersObjectId, closeText);
        }
        #endregion Cancel Process

        #region Get Orders

        /// <summary>
        /// PERFORMANCE OPTIMIZATION
        ///  We assume that this method would be executed by current user and in the current user culture
        ///  in the *.svc environment.
        /// </summary>
        internal static OrdersResponseInfo GetUserOrdersList(Guid userId, string filter)
        {
            // Wraps the arguments in a request object and uses the full overload.
            return GetUserOrdersList(new OrdersRequestInfo { UserId = userId, Filter = filter });
        }

        /// <summary>
        /// PERFORMANCE OPTIMIZATION
        ///  We assume that this method would be executed by current user and in the current user culture
        ///  in the *.svc environment.
        /// </summary>
        internal static OrdersResponseInfo GetUserOrdersList(OrdersRequestInfo ordersRequestInfo)
        {
            // An empty user id falls back to the current interactive user.
            Guid userId = ordersRequestInfo.UserId != Guid.Empty ? ordersRequestInfo.UserId : SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            List<string> conditions = new List<string>();
            // Orders match when the user is either the requestor or the person requested for.
            string userRequestorCondition = string.Format("(Requestor = '{0}' OR RequestFor = '{0}')", userId);
            if (!ordersRequestInfo.SkipRequestorFilter)
            {
                conditions.Add(userRequestorCondition);
            }
            if (!string.IsNullOrEmpty(ordersRequestInfo.Filter))
            {
                // The caller's filter is put in parentheses so that an OR inside it cannot escape
                // the AND with the requestor condition.
                conditions.Add("(" + ordersRequestInfo.Filter + ")");
            }
            string orderWhere = string.Join(" AND ", conditions);

            if (string.IsNullOrEmpty(orderWhere))
            {
                // Return nothing if the request would query all Orders
                orderWhere = "1 <> 1";
            }

            string totalCostsCurrencyCode = ordersRequestInfo.TotalCostsCurrencyCode;
            if (string.IsNullOrEmpty(totalCostsCurrencyCode))
            {
                // Order costs default to the user's preferred currency when the request names
                // none.
                totalCostsCurrencyCode = Utility.Common.GetUserPrefferedCurrencyCode(userId);
            }

            // Progress chains are not loaded for list views.
            OrderDetailsRequest request = new OrderDetailsRequest
            {
                OrdersWhere = orderWhere,
                GetProgressChain = false,
                OrderCostsCurrencyCode = totalCostsCurrencyCode,
                PageIndex = ordersRequestInfo.PageIndex,
                PageSize = ordersRequestInfo.PageSize,
                OrderBy = ordersRequestInfo.OrderBy,
                MinimalResultSet = ordersRequestInfo.MinimalResultSet
            };
            return GetOrdersDetails(request);
        }

        /// <summary>
        /// Gets order booking infos, based on provided objectId of Order.
        /// Fills external source <paramref name="bookingsDictionary"/>
        /// </summary>
        /// <param name="orderID">Order's object id</param>
        /// <param name="bookingsDictionary">Filled booking info dictionary (key = booking object id)</param>        
        /// <returns>List containing booking infos</returns>
        public static List<ServiceBookingInfo> GetOrderBookingsInfos(Guid orderID, Dictionary<Guid, ServiceBookingInfo> bookingsDictionary)
        {
            // Matches bookings by their Order reference.
            string whereExpression = string.Format("Order = '{0}'", orderID);

            return GetBookingsInfos(whereExpression, bookingsDictionary);
        }

        internal static List<ServiceBookingInfo> GetBookingsInfos(string whereExpression, Dictionary<Guid, ServiceBookingInfo> bookingsDictionary)
        {
            List<ServiceBookingInfo> serviceBookingInfos = new List<ServiceBookingInfo>();

            // An empty condition returns an empty list without querying, so all bookings are never
            // loaded by accident.
            if (!string.IsNullOrEmpty(whereExpression))
            {
                FragmentRequestBase loadBookingsRequest = GetBookingsRequest(whereExpression);
                loadBookingsRequest.Load();

                // Reads the booking table by class name and fills the caller's dictionary as the
                // infos are built.
                serviceBookingInfos = GetBookingsInfoFromDataTable(
                    loadBookingsRequest.DataSet.Tables["SVCServiceBookingClassBase"],
                    bookingsDictionary);
            }

            return serviceBookingInfos;
        }

        private static FragmentRequestBase GetBookingsRequest(string whereExpression)
        {
            // Calls the two-argument overload with an empty second argument.
            return GetBookingsRequest(whereExpression, string.Empty);
        }
        #endregion Get Orders

    }
}
