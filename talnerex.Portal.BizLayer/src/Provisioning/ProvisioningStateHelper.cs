/*
 * Records the provisioning progress of service bookings and rolls it up into the state of their
 * parent order. SetBookingProvisioningState turns a booking fragment ID into an object ID and
 * passes it to SetBookingObjectProvisioningState. That method saves the booking's status, date and
 * root State in one update, and on Error or Complete it calls TryToCloseOrder. TryToCloseOrder
 * works out a target order state from the order's remaining bookings and writes it through
 * SetOrderState, which goes through the retry loop in SafeUpdateOrderState. SetProvisioningStep is
 * separate: it writes a visualization step straight to the booking row.
 */
using Valnonex.Common;
using Valnonex.DataLayer.Common;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using DataReader = talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Command;
using System;
using System.Linq;
using System.Threading;

namespace talnerex.Portal.BizLayer.Provisioning
{
    /// <summary>
    /// Represents a saving-data mechanism for the provisioning state.
    /// </summary>
    public static class ProvisioningStateHelper
    {
        /// <summary>
        /// Makes concurrent threads in this process take turns on the Update call in
        /// SafeUpdateOrderState; loading and retry sleeps happen outside this lock.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Synchronizes the state of the order with the state of all its positions.
        /// </summary>
        /// <param name="orderFragmentID">Order fragment id.</param>
        public static void TryToCloseOrder(Guid orderFragmentID)
        {
            LogHelper.WriteFormat(LogType.INFO, "ProvisioningStateHelper -- Trying to close the order (fragment ID = '{0}')",
                orderFragmentID);

            // Only bookings that are neither Error nor NotSupported, and whose ApprovalStatus is
            // Approved or NotApproved, count toward the order state; bookings in any other
            // approval state are left out.
            var dtOrderItems = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID,
                        "ProvisioningStatus, ApprovalStatus",
                        string.Format("Order = '{0}' AND ProvisioningStatus <> {1} AND ProvisioningStatus <> {2} AND (ApprovalStatus = {3} OR ApprovalStatus = {4})",
                        orderFragmentID, (int)BookingProvisioningStatus.Error, (int)BookingProvisioningStatus.NotSupported, 
                        (int)ApprovalStatus.Approved, (int)ApprovalStatus.NotApproved));

            OrderState newState = OrderState.Delivered;

            // Checks run in priority order: no counting bookings gives Rejected, then any
            // NotApproved gives AwaitApproval, then any NotStarted gives ProvisioningInProgress,
            // otherwise Delivered. Example: one Approved/Complete booking plus one
            // Approved/NotStarted booking gives ProvisioningInProgress.
            if (dtOrderItems.Rows.Count == 0)
                newState = OrderState.Rejected;
            else if (dtOrderItems.Rows.Cast<System.Data.DataRow>().Any(row => (int)row["ApprovalStatus"] == (int)ApprovalStatus.NotApproved))
                newState = OrderState.AwaitApproval;
            else if (dtOrderItems.Rows.Cast<System.Data.DataRow>().Any(row => (int)row["ProvisioningStatus"] == (int)BookingProvisioningStatus.NotStarted))
                newState = OrderState.ProvisioningInProgress;

            // Reads the order's current state from the common root class; the direct cast expects
            // a non-null value.
            var orderState = (OrderState)DataReader.ClassReader.GetValue(PortalConsts.OrderClassBaseID, orderFragmentID, "T(SPSCommonClassBase).State");

            // A Completed order is never changed here, and no write happens when the derived state
            // already matches.
            if (orderState != newState && orderState != OrderState.Completed)
            {
                // ProvisioningInProgress is only logged, never written, so this method never moves
                // an order back into progress.
                if (newState != OrderState.ProvisioningInProgress)
                {
                    // SetOrderState works on the order's object ID, so it is read here from the
                    // fragment ID.
                    Guid orderObjectID = (Guid)DataReader.ClassReader.GetValue(PortalConsts.OrderClassBaseID, orderFragmentID, "[Expression-ObjectID]");
                    SetOrderState((int)newState, orderObjectID);
                }
                else
                {
                    LogHelper.WriteFormat(LogType.INFO, "ProvisioningStateHelper -- there are incomplete provisioning articles for the order (fragment id '{0}')", orderFragmentID);
                }
            }
        }

        /// <summary>
        /// Sets the new provisioning state for service booking (position).
        /// No checks are performed for whether provisioning state can be changed at the moment.
        /// </summary>
        /// <param name="bookingID">The fragment ID of the booking (position).</param>
        /// <param name="state">The provisioning state.</param>
        public static void SetBookingProvisioningState(Guid bookingID, BookingProvisioningStatus state)
        {
            var bookingObjectId = ConvertHelper.ParseGuid(
                DataReader.ClassReader.GetValue(PortalConsts.ServiceBookingClassBaseID, bookingID, "[Expression-ObjectID]"));

            SetBookingObjectProvisioningState(bookingObjectId, state);
        }

        /// <summary>
        /// Sets the new provisioning state for service booking (position).
        /// No checks are performed for whether provisioning state can be changed at the moment.
        /// </summary>
        /// <param name="bookingObjectId">The object ID of the booking (position).</param>
        /// <param name="state">The provisioning state.</param>
        public static void SetBookingObjectProvisioningState(Guid bookingObjectId, BookingProvisioningStatus state)
        {
            LogHelper.WriteFormat(LogType.WARN, "Set provisioning status {0} for the Service Booking ('{1}')", state, bookingObjectId);
            // Loads the booking as modifiable with two fragments: booking columns, including the
            // joined aliases InstallationBookingUninstalled and OrderType, and the root State
            // column.
            var request = new ObjectRequest(PortalConsts.ServiceBookingTypeID, bookingObjectId, FragmentSelectOption.Modifiable);

            var fragmentRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID,
                ColumnSelectOption.SpecifiedColumns,
                 "ProvisioningStatus, ProvisionedDate, Order, InstallationBooking,\r\n                    InstallationBooking.Uninstalled as InstallationBookingUninstalled, Order.Type as OrderType,\r\n                    AccountingStatus, AcceptanceStatus");
            request.FragmentRequestList.Add(fragmentRequest);

            fragmentRequest = new FragmentRequestBase("SPSCommonClassBase",
                ColumnSelectOption.SpecifiedColumns, "State");
            request.FragmentRequestList.Add(fragmentRequest);

            // Load must run before the fragments are indexed below.
            request.Load();

            var bookingRow = request.SpsObject["SVCServiceBookingClassBase"];
            var rootRow = request.SpsObject["SPSCommonClassBase"];

            bookingRow["ProvisioningStatus"] = state;

            // Only for ProLongService orders (an unreadable type parses as 0 and skips this): on
            // Error, an installation booking that is linked and not yet marked uninstalled gets
            // Uninstalled = 1. It is saved with its own Update, before this booking is saved.
            if(ConvertHelper.ParseInt(bookingRow["OrderType"], 0) == PredefinedOrderProcesses.ProLongService.Id)
            {
                if(state == BookingProvisioningStatus.Error && bookingRow["InstallationBooking"] is Guid)
                {
                    bool uninstalled = ConvertHelper.ParseBool(bookingRow["InstallationBookingUninstalled"], false);

                    if(!uninstalled)
                    {
                        SPSFragment fragment = FragmentRequest.GetSPSFragment(PortalConsts.ServiceBookingClassBaseID, (Guid)bookingRow["InstallationBooking"], "Uninstalled");
                        // A missing or empty installation fragment is skipped without error.
                        if(fragment != null && !fragment.IsEmpty)
                        {
                            fragment["Uninstalled"] = 1;
                            fragment.Update();
                        }
                    }
                }
            }

            // ProvisionedDate is stamped in UTC only for the end statuses Error and Complete.
            if (state == BookingProvisioningStatus.Error || state == BookingProvisioningStatus.Complete)
            {
                bookingRow["ProvisionedDate"] = DateTime.UtcNow;
            }

            // Mirrors the status onto the booking's root State: NotStarted to
            // ProvisioningInProgress, Error to Rejected, Complete to Delivered, NotSupported to
            // Completed; any other status clears State with DBNull.
            rootRow["State"] = state == BookingProvisioningStatus.NotStarted ? (object)OrderState.ProvisioningInProgress :
                state == BookingProvisioningStatus.Error ? (object)OrderState.Rejected :
                state == BookingProvisioningStatus.Complete ? (object)OrderState.Delivered : state == BookingProvisioningStatus.NotSupported ?
                (object)OrderState.Completed : DBNull.Value;

            // One update saves both the booking fragment and the root fragment.
            request.SpsObject.Update();

            // Runs only after the booking is saved, so the query in TryToCloseOrder already sees
            // the new status. A booking with no readable order parses to Guid.Empty and is
            // skipped.
            if((state == BookingProvisioningStatus.Error || state == BookingProvisioningStatus.Complete))
            {
                Guid orderID = ConvertHelper.ParseGuid(bookingRow["Order"], Guid.Empty);
                if (orderID != Guid.Empty)
                {
                    TryToCloseOrder(orderID);
                }
            }
        }

        /// <summary>
        /// Returns false when SafeUpdateOrderState wrote nothing. Incident processing runs only
        /// when Rejected was actually written.
        /// </summary>
        public static bool SetOrderState(int state, Guid orderObjectID)
        {
            // The attempt count starts at 1.
            bool result = SafeUpdateOrderState(state, orderObjectID, 1);
            if (result && state == (int)OrderState.Rejected)
            {
                Order.ProcessOrderRelatedIncidentsOnProvisioning(orderObjectID);
            }
            return result;
        }

        /// <summary>
        /// Reloads the order on every pass so each retry works on fresh data. It returns false
        /// without writing when State is null, DBNull or already equal to the target. It returns
        /// true once an update succeeds, and it throws when retries run out or a non-deadlock
        /// database error occurs.
        /// </summary>
        public static bool SafeUpdateOrderState(int state, Guid orderObjectId, int attempNumber)
        {
            bool stateChanged = false;

            while (!stateChanged)
            {
                var request = new ObjectRequest(SelfServiceOrderItemType.Type, orderObjectId, FragmentSelectOption.Modifiable);

                var fragmentRequest = new FragmentRequestBase("SPSCommonClassBase",
                    ColumnSelectOption.SpecifiedColumns, "State");
                request.FragmentRequestList.Add(fragmentRequest);
                fragmentRequest = new FragmentRequestBase("SPSSelfServiceOrderItemClassBase",
                    ColumnSelectOption.SpecifiedColumns, "StateChangedDate");
                request.FragmentRequestList.Add(fragmentRequest);

                request.Load();

                var rootRow = request.SpsObject["SPSCommonClassBase"];
                var orderRow = request.SpsObject["SPSSelfServiceOrderItemClassBase"];

                // Because the order is reloaded each pass, a retry finds the target state already
                // in place if another writer set it meanwhile, and then returns false.
                if (rootRow["State"] != null && !(rootRow["State"] is DBNull) && (int)rootRow["State"] != state)
                {
                    rootRow["State"] = state;
                    orderRow["StateChangedDate"] = DateTime.UtcNow;
                    lock (lockObject)
                    {
                        try
                        {
                            request.SpsObject.Update();
                            LogHelper.WriteFormat(LogType.INFO, "State for Order (object ID = {0}) was updated to {1}.", orderObjectId, state);
                            stateChanged = true;
                        }
                        catch (SPSDataEngineConcurrencyException exc)
                        {
                            // CheckRetriesUpdateOrderState either throws or returns normally;
                            // returning leaves stateChanged false, so the loop tries again.
                            CheckRetriesUpdateOrderState(state, orderObjectId, attempNumber, exc);
                        }
                        catch (System.Data.Common.DbException dbExc)
                        {
                            // Error number 1205 is the SQL Server deadlock-victim code; a message
                            // containing "deadlock" is also treated as a deadlock. Every other
                            // database error is rethrown at once.
                            if (dbExc.GetErrorNumber() == 1205 || (dbExc.Message.IndexOf("deadlock", StringComparison.InvariantCultureIgnoreCase) >= 0))
                            {
                                CheckRetriesUpdateOrderState(state, orderObjectId, attempNumber, dbExc);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    // After a failed attempt the loop waits 200 ms and retries. Trace: attempts 1
                    // to 5 fail and are retried; when attempt 6 fails,
                    // CheckRetriesUpdateOrderState sees 6 > 5 and throws, so there are at most six
                    // updates.
                    if (!stateChanged)
                    {
                        attempNumber = attempNumber + 1;
                        Thread.Sleep(200);
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Logs every failed attempt with the exception message, and throws a wrapping exception
        /// only when the attempt number is above 5.
        /// </summary>
        private static void CheckRetriesUpdateOrderState(int state, Guid orderObjectId, int attempNumber, Exception exc)
        {
            LogHelper.WriteFormat(LogType.INFO, "Exception occurred while trying to update of Order status to '{1}' for Order with Object ID = '{0}'. Tries: '{2}'\r\n{3}",
                orderObjectId, state, attempNumber, exc.Message);
            if (attempNumber > 5)
            {
                throw new Exception(string.Format("Cannot update Status to '{0}' for the Order with Object ID = '{1}'. Tries: '{2}'",
                  state, orderObjectId, attempNumber), exc);
            }
        }

        /// <summary>
        /// Writes VisualizationStep on the booking row whose [ID] matches bookingID with a direct
        /// update command. It does not load the object or touch booking or order state; the step
        /// goes in as a quoted literal.
        /// </summary>
        public static void SetProvisioningStep(Guid bookingID, int step)
        {
            LogHelper.WriteFormat(LogType.WARN, "Set provisioning step {0} for the Service Booking ('{1}')", step, bookingID);

            var command = new UpdateQueryCommand(PortalConsts.ServiceBookingClassBaseID, "VisualizationStep",
                string.Format(@"'{0}' as {1}", step, "VisualizationStep"),
                string.Format("[ID] = '{0}'", bookingID));

            command.Execute();
        }
    }
}
