/*
 * Builds the summary for a wizard that marks service bookings as provisioned and collects the
 * booking IDs that OnComplete updates. If the first selected object is an order, it loads the
 * selected orders' bookings that are still waiting for provisioning. Otherwise it treats the
 * selection as bookings, loads them and lists their distinct orders. In both branches each loaded
 * booking's row ID goes into UserData.CustomData, and OnComplete sets each one to Provisioned with
 * one service call per booking.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.FinishProvisioning
{
    /// <summary>
    /// Finish Page for Finish Provisioning Wizard
    /// </summary>
    public class FinishPage : WizardDataPageControl<List<Guid>>
    {
        // Controls
        protected ObjectLink OrdersLink;
        protected ObjectLink BookingsLink;

        // Methodes and Functions
        public override Boolean RequiresDataContext { get { return true; } }

        protected override void OnWizardLoad()
        {
            // Only the first object's type picks the branch, so a mixed selection is handled as
            // whatever the first item is.
            if (this.UserData.SelectObjects[0].TypeId == PortalConsts.OrderTypeID)
            {
                foreach (var fragmentInfo in this.UserData.SelectObjects)
                {
                    this.OrdersLink.SelectedObjects.Add(fragmentInfo.ObjectId, fragmentInfo.TypeId);
                }

                var classBase = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.FragmentVisible, "ID, [Expression-ObjectID] as ObjectID");
                // The filter keeps only WaitingForProvisioning bookings whose order object ID is
                // in the selection; for example, two orders with three bookings, one of them
                // already provisioned, yield two IDs.
                classBase.Where = string.Format("ProvisioningStatus={0} AND {1}", (int)BookingProvisioningStatus.WaitingForProvisioning, AsqlHelper.BuildInCondition("Order.[Expression-ObjectID]", this.UserData.SelectObjects.ObjectIDs));
                classBase.Load();

                var rows = classBase.DataSet.Tables[classBase.SelectTableName].Rows;
                foreach (System.Data.DataRow row in rows)
                {
                    // The row "ID" is what gets stored and later updated; "ObjectID" is used only
                    // for the display link.
                    var id = ConvertHelper.ParseGuid(row["ID"]);
                    this.UserData.CustomData.Add(id);
                    var objectId = ConvertHelper.ParseGuid(row["ObjectID"]);
                    this.BookingsLink.SelectedObjects.Add(objectId, PortalConsts.ServiceBookingTypeID);

                }

            }
            else
            {
                foreach (var fragmentInfo in this.UserData.SelectObjects)
                {
                    this.BookingsLink.SelectedObjects.Add(fragmentInfo.ObjectId, fragmentInfo.TypeId);
                }

                var classBase = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.FragmentVisible, "ID, Order.[Expression-ObjectID] as ObjectID");
                // There is no status filter here, so every selected booking is collected whatever
                // its provisioning state.
                classBase.Where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", this.UserData.SelectObjects.ObjectIDs);
                classBase.Load();

                var rows = classBase.DataSet.Tables[classBase.SelectTableName].Rows;

                var orderObjectIds = new List<Guid>();
                foreach (System.Data.DataRow row in rows)
                {
                    var id = ConvertHelper.ParseGuid(row["ID"]);
                    this.UserData.CustomData.Add(id);
                    var objectId = ConvertHelper.ParseGuid(row["ObjectID"]);
                    // Several bookings of one order produce a single order link.
                    if (!orderObjectIds.Contains(objectId))
                    {
                        orderObjectIds.Add(objectId);
                    }
                }

                foreach (var orderObjectId in orderObjectIds)
                {
                    this.OrdersLink.SelectedObjects.Add(orderObjectId, PortalConsts.OrderTypeID);
                }
                
            }

            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // Only Bookings
            foreach (var bookingid in this.UserData.CustomData)
            {
                // An exception from the service stops the loop, so bookings earlier in the list
                // stay updated.
                PortalServices.GetPortalProvisioningService().SetBookingProvisioningState(bookingid, BookingProvisioningStatus.Provisioned);
            }
        }
    }
}
