/*
 * Builds the finish step of an order-approval wizard: on the first load it fills four object links
 * with the selected orders, their bookings, approval tasks that carry workflow data, and workflow
 * instances, and stores the order IDs in the wizard's custom data. A ViewState flag limits that
 * filling to one pass per page, because OnWizardLoad clears it after running. OnComplete later
 * sends the stored order IDs and reason to the order service. Nothing is filled unless the first
 * selected object has the order type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Client.Common;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;

namespace talnerex.Portal.WebUI.Wizards.FinishApproval
{
    public class FinishPage : WizardDataPageControl<FinishOrderApprovalInfo>
    {
        // Controls
        protected ObjectLink OrdersLink;
        protected ObjectLink BookingsLink;
        protected ObjectLink ApprovalsLink;
        protected ObjectLink WorkflowInstancesLink;

        // Variables
        private string _isFirstPageLoadViewStateKey = "IsFirstLoaded";

        // Methodes and Functions
        public override Boolean RequiresDataContext { get { return true; } }

        private Boolean IsFirstLoaded
        {
            // A missing ViewState entry means this is the first load; after any value is stored
            // the property reads false.
            get { return (this.ViewState[_isFirstPageLoadViewStateKey]) == null; }
            set { this.ViewState[_isFirstPageLoadViewStateKey] = value; }
        }

        protected override void OnWizardLoad()
        {
            if (this.IsFirstLoaded)
            {
                // Only the first selected object's type is checked; if it matches, every selected
                // object is added to the orders link with its own type, whatever that type is.
                if (this.UserData.SelectObjects[0].TypeId == PortalConsts.OrderTypeID)
                {
                    var orderObjectIds = new List<Guid>();
                    foreach (var fragmentInfo in this.UserData.SelectObjects)
                    {
                        orderObjectIds.Add(fragmentInfo.ObjectId);
                        this.OrdersLink.SelectedObjects.Add(fragmentInfo.ObjectId, fragmentInfo.TypeId);
                    }
                    // Only an order selection fills OrdersObjectId; otherwise it stays as the data
                    // context provided it, and OnComplete reads its length.
                    this.UserData.CustomData.OrdersObjectId = orderObjectIds.ToArray();

                    // The flags passed here differ from the cancel wizard, which passes false and
                    // true.
                    var ds = OrderHelper.GetOrdersBookingsAndApprovals(this.UserData.SelectObjects.ObjectIDs, true, true);

                    foreach (System.Data.DataRow row in ds.Tables[PortalConsts.ServiceBookingClassName].Rows)
                    {
                        // Each booking row's ID column is converted with ParseGuid and linked
                        // under the fixed booking type ID, not a type read from the row.
                        var objectID = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                        this.BookingsLink.SelectedObjects.Add(objectID, PortalConsts.ServiceBookingTypeID);
                        
                    }

                    foreach (System.Data.DataRow row in ds.Tables[PortalConsts.ApprovalTaskClassName].Rows)
                    {
                        const string colWorkflow = "WorkflowID";
                        const string colBookmark = "WorkflowBookmark";

                        // A task is linked when it has a workflow ID, a bookmark, or both; a task
                        // with neither is left out.
                        if (!row.IsNull(colWorkflow) || !row.IsNull(colBookmark))
                        {
                            var objectID = (Guid)row["Expression-ObjectID"];
                            // The Contains check keeps each approval ID only once in the link even
                            // if several rows carry it.
                            if (!ApprovalsLink.SelectedObjects.Contains(objectID, PortalConsts.ApprovalTypeID))
                            {
                                this.ApprovalsLink.SelectedObjects.Add(objectID, PortalConsts.ApprovalTypeID);
                            }
                        }
                    }

                    var avaliableWorkflowInstances =
                    OrderHelper.GetWorkflowInstanceItems(orderObjectIds, false).Where(item => item != null);
                    foreach (var item in avaliableWorkflowInstances)
                    {
                        this.WorkflowInstancesLink.SelectedObjects.Add(item);
                    }
                }

            }
            // The flag is cleared on every load, so later postbacks skip the filling block above.
            this.IsFirstLoaded = false;
            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // An empty order list skips the service call; the reason comes from the comments page.
            if (this.UserData.CustomData.OrdersObjectId.Length != 0)
            {
                var finishOrderApprovalInfo = new FinishOrderApprovalInfo
                                                  {
                    OrdersObjectId = this.UserData.CustomData.OrdersObjectId,
                    Reason = this.UserData.CustomData.Reason
                };
                // A new info object carries only the order IDs and the reason into the service
                // call.
                PortalServices.GetOrderService().FinishApprovalForOrders(finishOrderApprovalInfo);
            }
        }
    }
}
