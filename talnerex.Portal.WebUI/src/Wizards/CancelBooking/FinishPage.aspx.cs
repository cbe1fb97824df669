/*
 * Final page of the cancel-booking wizard: it lists the objects tied to the selected bookings and
 * cancels those bookings when the wizard completes. On the first request it stores the selected
 * IDs in UserData.CustomData and fills one ObjectLink per related kind from a single data set.
 * OnComplete then cancels the bookings held in BookingsLink, but only when IDs were stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Utility;
using Microsoft.JScript;

namespace talnerex.Portal.WebUI.Wizards.CancelBooking
{
    public class FinishPage : WizardDataPageControl<List<Guid>>
    {
        protected ObjectLink OrdersLink;
        protected ObjectLink BookingsLink;
        protected ObjectLink ApprovalsLink;
        protected ObjectLink ChangesLink;
        protected ObjectLink WorkflowsLink;
        protected ObjectLink TasksLink;

        public override bool RequiresDataContext
        {
            get { return true; }
        }

        protected override void OnWizardLoad()
        {
            if (!Page.IsPostBack)
            {
                // Only the first selected object's type is checked. If it is not a service
                // booking, the method returns before storing IDs, filling links or calling
                // base.OnWizardLoad, so CustomData receives no IDs here.
                if(UserData.SelectObjects[0].TypeId != PortalConsts.ServiceBookingTypeID)
                {
                    // When the wizard is called by the list Bookings, ignore all and go to finish page:
                    return;
                }
                // OnComplete counts these stored IDs to decide whether to cancel anything.
                UserData.CustomData.AddRange(UserData.SelectObjects.ObjectIDs);

                DataSet dataSet = OrderHelper.GetCancelBookingsData(UserData.SelectObjects.ObjectIDs);

                FillObjectLink(dataSet, PortalConsts.OrderClassName, OrdersLink, PortalConsts.OrderTypeID);
                FillObjectLink(dataSet, PortalConsts.ServiceBookingClassName, BookingsLink, PortalConsts.ServiceBookingTypeID);
                FillObjectLink(dataSet, PortalConsts.ApprovalTaskClassName, ApprovalsLink, PortalConsts.ApprovalTypeID);
                FillObjectLink(dataSet, "PLSLProcessInstanceClassBase", WorkflowsLink, new Guid("3f84df74-ed0e-e211-3b89-70f1a151ae71"));

                // Activity rows share one table, so each row is sorted by its type: change
                // requests go to ChangesLink, tasks to TasksLink, and any other type is skipped.
                foreach (DataRow row in dataSet.Tables["SPSActivityClassBase"].Rows)
                {
                    Guid typeId = ConvertHelper.ParseGuid(row["Expression-TypeID"]);
                    Guid objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);

                    if (typeId == SVMConst.ChangeRequestTypeId)
                    {
                        ChangesLink.SelectedObjects.Add(objectId, typeId);
                    }
                    else if (typeId == SVMConst.TaskTypeId)
                    {
                        TasksLink.SelectedObjects.Add(objectId, typeId);
                    }
                }
            }
            base.OnWizardLoad();
        }

        /// <summary>
        /// Adds every row of the named table to the link as an object of the given type; the row's
        /// own type column is not read.
        /// </summary>
        private void FillObjectLink(DataSet dataSet, String tableName, ObjectLink objectLink, Guid typeID)
        {
            foreach (DataRow row in dataSet.Tables[tableName].Rows)
            {
                Guid objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                objectLink.SelectedObjects.Add(objectId, typeID);
            }
        }

        protected override void OnComplete()
        {
            // Look for reservation IDs that need to be cancelled.
            if (UserData.CustomData.Count > 0) // If not, we are in the simulation context - only show the result page.
            {
                GenericComponentFactory.Execute<ICatalogOrderService>(
                    svc => svc.CancelBookings( BookingsLink.SelectedObjects.ObjectIds.ToArray() ) );
            }
        }
    }
}
