/*
 * On the first, non-postback load, when the first selected object is an order, this page adds each
 * selected order's ID to the wizard data. It also fills the result links with those orders and
 * their service bookings, with approvals that have a workflow or bookmark, and with provisioning
 * workflows, change requests and tasks. OnComplete then passes the collected order IDs to the
 * catalog order service in one cancel call. UserData.CustomData is the only state the two steps
 * share; the links only display related objects.
 */
using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.CancelOrder
{
    /// <summary>
    /// Finish Page for Cancel Orders Wizard
    /// </summary>
    public class FinishPage : WizardDataPageControl<List<Guid>>
    {
        // Controls
        protected ObjectLink OrdersLink;
        protected ObjectLink BookingsLink;
        protected ObjectLink ApprovalsLink;
        protected ObjectLink ChangesLink;
        protected ObjectLink WorkflowsLink;
        protected ObjectLink TasksLink;

        // Methodes and Functions
        public override Boolean RequiresDataContext { get { return true; } }

        protected override void OnWizardLoad()
        {
            // The lookups run only when the page is first shown; on a postback nothing is added to
            // CustomData or to the links.
            if (!this.Page.IsPostBack)
            {
                // Only the first selected object's type is checked; if it is not an order,
                // CustomData stays empty and OnComplete cancels nothing.
                if (this.UserData.SelectObjects[0].TypeId == PortalConsts.OrderTypeID)
                {
                    foreach (var fragmentInfo in this.UserData.SelectObjects)
                    {
                        this.UserData.CustomData.Add(fragmentInfo.ObjectId);
                        this.OrdersLink.SelectedObjects.Add(fragmentInfo.ObjectId, fragmentInfo.TypeId);
                    }

                    // The returned data set is read by table name, once for bookings and once for
                    // approval tasks, using the class-name constants.
                    var ds = OrderHelper.GetOrdersBookingsAndApprovals(this.UserData.SelectObjects.ObjectIDs, false, true);

                    foreach (System.Data.DataRow row in ds.Tables[PortalConsts.ServiceBookingClassName].Rows)
                    {
                        var objectID = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                        this.BookingsLink.SelectedObjects.Add(objectID, PortalConsts.ServiceBookingTypeID);

                    }

                    foreach (System.Data.DataRow row in ds.Tables[PortalConsts.ApprovalTaskClassName].Rows)
                    {
                        const string colWorkflow = "WorkflowID";
                        const string colBookmark = "WorkflowBookmark";

                        // An approval row counts if it has a workflow ID or a bookmark; rows with
                        // neither are skipped, and the Contains check keeps one link per approval
                        // even when several task rows point to it.
                        if (!row.IsNull(colWorkflow) || !row.IsNull(colBookmark))
                        {
                            var objectID = (Guid)row["Expression-ObjectID"];
                            if (!this.ApprovalsLink.SelectedObjects.Contains(objectID, PortalConsts.ApprovalTypeID)) {
                                this.ApprovalsLink.SelectedObjects.Add(objectID, PortalConsts.ApprovalTypeID);
                            }
                        }
                    }

                    // Table 0 holds workflow rows and table 1 holds related objects together with
                    // their type IDs.
                    var additionalObjectsData = OrderHelper.GetProvisioningData(this.UserData.SelectObjects.ObjectIDs);
                    
                    var orderObjectIdSet = new HashSet<Guid>();
                    foreach (System.Data.DataRow row in additionalObjectsData[0].Rows)
                    {
                        var objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);
                        // Table 0 can repeat an object ID, so the set keeps each workflow linked
                        // only once.
                        if (orderObjectIdSet.Contains(objectId))
                        {
                            continue;
                        }
                        orderObjectIdSet.Add(objectId);

                        // Every workflow row is linked under this fixed type ID rather than a type
                        // read from the row.
                        this.WorkflowsLink.SelectedObjects.Add(objectId, new Guid("3f84df74-ed0e-e211-3b89-70f1a151ae71"));
                    }

                    foreach (System.Data.DataRow row in additionalObjectsData[1].Rows)
                    {
                        var objectTypeId = ConvertHelper.ParseGuid(row["Expression-TypeID"]);
                        var objectId = ConvertHelper.ParseGuid(row["Expression-ObjectID"]);

                        // Rows whose type is neither a change request nor a task are ignored.
                        if (objectTypeId == SVMConst.ChangeRequestTypeId)
                        {
                            this.ChangesLink.SelectedObjects.Add(objectId, objectTypeId);
                        }
                        else if (objectTypeId == SVMConst.TaskTypeId)
                        {
                            this.TasksLink.SelectedObjects.Add(objectId, objectTypeId);
                        }
                    }
                    
                }

            }

            base.OnWizardLoad();
        }

        protected override void OnComplete()
        {
            // If no order IDs were collected, the service is not called at all.
            if (this.UserData.CustomData.Count > 0)
            {
                GenericComponentFactory.Execute<ICatalogOrderService>(svc => svc.CancelOrders(this.UserData.CustomData.ToArray()));
            }
        }
    }
}
