/*
 * Shows the current user's pending decisions in one multi-template grid: orders with approvals
 * assigned to that user, and changes in approval. Both are matched against the light search
 * panel's terms. At pre-render, each source whose certificate check passes is queried and
 * registered with a template control under its type ID. When the grid data-binds, approval task
 * rows and bookings for all loaded orders are fetched in bulk and cached in fields.
 * InitBaseGridTemplate then hands each order template its matching rows. The page also registers
 * catalog popups and a client-side shopping cart object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.GridTemplates;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public class DecideSearch : BasePage
    {
        /// <summary>
        /// Approval task rows keyed by ObjID. It stays null unless InitApprovalTasksDataSource
        /// finds at least one approval ID, so readers must check for null.
        /// </summary>
        private Dictionary<Guid, DataRow> _approvalTasksInfo;
        /// <summary>
        /// Bookings of every loaded order, fetched in one call; each order template later selects
        /// its own rows by the Order column.
        /// </summary>
        private DataTable _bookingsOfAllOrders;

        /// <summary>
        /// Type IDs are resolved from type names once per page instance. They serve as the keys of
        /// the grid's data and URL mappings, tying each data table to its template control.
        /// </summary>
        private Guid _serviceTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSelfServiceOrderItemType");
        private Guid _changeTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType");

        protected MultiTemplatesGrid portalSearchItems;
        protected CatalogPopups catalogPopups;
        protected LightSearchPanel lightSearchPanel;

        //////////////////////////////////////////////////////////////////////
        protected static Guid CurrentUser
        {
            get { return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.InitControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The grid mappings and event handlers are built on every request, including
            // postbacks, and only after the base pre-render has run.
            base.OnPreRender(e);
            this.InitMultiTemplatesGrid();
        }

        private void InitControls()
        {
            this.InitSearchPanel();
        }

        private void InitSearchPanel()
        {
            // The request's "SearchTerms" value seeds the panel only on the first request; on
            // postbacks the panel keeps the terms the user entered.
            if (!IsPostBack)
            {
                this.lightSearchPanel.SearchTerms = Page.Request["SearchTerms"];
            }

            this.lightSearchPanel.HeaderTextResourceID = "DecideSearchPanel.Header";
            this.lightSearchPanel.TextResourceID = "DecideSearchPanel.Text";
            this.lightSearchPanel.ValidateSearchTerms = false;
        }

        /// <summary>
        /// Orders loaded for the current request. The data-binding handler uses this to decide
        /// whether approval and booking lookups are needed.
        /// </summary>
        private DataTable _orderItems;

        private void InitMultiTemplatesGrid()
        {

            // Stays null when the service certificate check fails, so
            // portalSearchItems_DataBinding skips the order lookups.
            this._orderItems = null; //null by default

            // The callback receives each template together with its data row; it reads the caches
            // filled in portalSearchItems_DataBinding.
            this.portalSearchItems.InitBaseGridTemplateAction = InitBaseGridTemplate;
            // service catalog services
            if(CertificateValidator.IsSvcCertificateValid())
            {
                this._orderItems = GetServices();

                var idList = new List<Guid>();
                idList.Add(this._serviceTypeID);

                // Binds the order type ID to the order table, and in the next mapping to the
                // control path of the order template.
                var templateDataMapping = new TemplateDataMapping(idList, this._orderItems);

                var templateUrlMapping = new TemplateUrlMapping(idList, "~/Portal/GridTemplates/OrderItemTemplate.ascx");

                this.portalSearchItems.TemplatesDataMapping.Add(templateDataMapping);
                this.portalSearchItems.TemplatesUrlMapping.Add(templateUrlMapping);
            }

            //change management changes
            if (CertificateValidator.IsSvmCertificateValid())
            {
                DataTable changeDataTable = this.GetChanges();

                var idList = new List<Guid>() { this._changeTypeID };

                // Change rows are mapped to the change approval template in the same way, under
                // the change type ID.
                var templateDataMapping = new TemplateDataMapping(idList, changeDataTable);

                var templateUrlMapping = new TemplateUrlMapping(idList, "~/Portal/GridTemplates/ChangeApprovalItemTemplate.ascx");

                this.portalSearchItems.TemplatesDataMapping.Add(templateDataMapping);
                this.portalSearchItems.TemplatesUrlMapping.Add(templateUrlMapping);
            }

            // Page number and page size are taken from the request.
            CatalogHelper.InitDataListPageNumAndSizeFromRequest(this.portalSearchItems);


            this.portalSearchItems.ItemDataBound += ChangeItemsListItemDataBound;
            this.portalSearchItems.DataBinding += portalSearchItems_DataBinding;
        }

        /// <summary>
        /// Fills the approval and booking caches only when the sender is a PagedDataList and at
        /// least one order was loaded. With no orders, both caches stay null and templates get no
        /// approval row or bookings.
        /// </summary>
        void portalSearchItems_DataBinding(object sender, EventArgs e)
        {
            var dataListControl = sender as PagedDataList;
            if (dataListControl != null)
            {
                if (this._orderItems != null)
                    if (this._orderItems.Rows.Count > 0)
                    {
                        InitApprovalTasksDataSource(this._orderItems);
                        this._bookingsOfAllOrders = Order.GetOrdersBookings(this._orderItems);
                    }
            }
        }

        /// <summary>
        /// Collects every non-empty approval task ID from the orders and loads all of them in one
        /// query, using the user display expression. Only the first row per ObjID is kept, so
        /// duplicate IDs are harmless. For example, orders carrying A, empty and A produce the list
        /// [A, A], but the dictionary holds one entry for A.
        /// </summary>
        private void InitApprovalTasksDataSource(DataTable orders)
        {
            var approvalIDs = new List<Guid>();

            foreach (DataRow row in orders.Rows)
            {
                Guid approvalTaskObjID = this.GetApprovalTaskObjID(row);
                if (approvalTaskObjID != Guid.Empty)
                    approvalIDs.Add(approvalTaskObjID);
            }

            if (approvalIDs.Count > 0)
            {
                this._approvalTasksInfo = new Dictionary<Guid, DataRow>();

                string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase",
                                                                                      "DisplayExpression");

                DataTable approvalTasks = ApprovalTask.GetApprovalTasksData(approvalIDs.ToArray(),
                                                                            displayExpression);

                foreach (DataRow row in approvalTasks.Rows)
                {
                    Guid id = (Guid)row["ObjID"];
                    if (!this._approvalTasksInfo.ContainsKey(id))
                        this._approvalTasksInfo.Add(id, row);
                }
            }
        }

        /// <summary>
        /// Reads the "ApprovalTaskObjID" alias added in GetServicesAdditionalColumns. Returns
        /// Guid.Empty when the row is null or its table lacks that column.
        /// </summary>
        private Guid GetApprovalTaskObjID(DataRow dataRow)
        {
            var result = Guid.Empty;

            string approvalTaskObjIDColumnName = "ApprovalTaskObjID";

            if (dataRow != null)
            {
                if (dataRow.Table.Columns.Contains(approvalTaskObjIDColumnName))
                {
                    result = DataHelper.GetRowValue<Guid>(dataRow, approvalTaskObjIDColumnName);
                }
            }

            return result;
        }

        /// <summary>
        /// Every template is set to single-template mode and to decider view without check boxes.
        /// Order templates also get their approval task row and their own bookings from the caches
        /// filled during data binding.
        /// </summary>
        private void InitBaseGridTemplate(BaseGridTemplate template, DataRow dataRow)
        {
            if (template != null)
            {
                template.ViewMode = ListControlTemplateMode.SingleTemplate;

                if (template is OrderItemTemplate)
                {
                    var orderTemplate = template as OrderItemTemplate;
                    orderTemplate.IsDeciderView = true;
                    orderTemplate.ShowCheckBoxes = false;

                    if (dataRow != null)
                    {
                        var approvalTaskObjID = this.GetApprovalTaskObjID(dataRow);
                        DataRow approvalDataRow = null;

                        if (this._approvalTasksInfo != null)
                        {
                            // On a miss, including a Guid.Empty ID, TryGetValue sets
                            // approvalDataRow to null, so the template receives null.
                            this._approvalTasksInfo.TryGetValue(approvalTaskObjID, out approvalDataRow);
                        }

                        orderTemplate.ApprovalDataRow = approvalDataRow;

                        if (this._bookingsOfAllOrders != null)
                        {
                            // An ID that cannot be parsed becomes Guid.Empty. The resulting
                            // filter, for example "Order = '<guid>'", is evaluated by
                            // DataTable.Select against the cached bookings.
                            Guid orderObjID = ConvertHelper.ParseGuid(dataRow["ID"], Guid.Empty);

                            string whereExpression = string.Format("Order = '{0}'", orderObjID);

                            orderTemplate.OrderBookings = this._bookingsOfAllOrders.Select(whereExpression);
                        }
                    }
                }
                else if (template is ChangeApprovalItemTemplate)
                {
                    var changeApprovalTemplate = template as ChangeApprovalItemTemplate;
                    changeApprovalTemplate.IsDeciderView = true;
                    changeApprovalTemplate.ShowCheckBoxes = false;
                }
            }
        }

        private void ChangeItemsListItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Only header items are touched; the "firstColumn" cell gets a 1px width when it
            // exists, and is skipped otherwise.
            if (e.Item.ItemType == ListItemType.Header)
            {
                var orderStateHeaderCell = e.Item.FindControl("firstColumn") as System.Web.UI.HtmlControls.HtmlTableCell;

                if (orderStateHeaderCell != null)
                {
                    orderStateHeaderCell.Attributes.Add("style", string.Format("width:{0};", "1px"));
                }
            }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            //Popups
            AjaxCatalog.RegisterOnPage(this, this.catalogPopups);

            //Script Inclusions
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Scripts/ShoppingCart.js"));

            // Creates a global shoppingCart object on the client after ShoppingCart.js, included
            // just above, has loaded.
            var startupJS = "var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');";
            PageHelper.RegisterStartupJS(this.Page, "ShoppingCartObject", startupJS);
        }

        /// <summary>
        /// Combines the term search with the current-user approval condition. For example:
        /// "(TicketNumber … OR … ) AND EXISTS(&lt;orders with approvals assigned to the current
        /// user&gt;)".
        /// </summary>
        protected virtual string GetServicesWhereExpression()
        {
            return string.Join(" AND ", new string[] {
                                                  GetSearchServiceExpression(this.lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type),
                                                  "EXISTS("+Order.GetOrdersWithCurrentUserAssignedApprovalsExpression()+")"			                                          
                                         });
        }

        /// <summary>
        /// Builds one like-criterion per field and ORs them inside parentheses, so the group stays
        /// intact when ANDed with other conditions. The fields cover ticket and booking numbers,
        /// service texts, and the last names and display expressions of consumer, recipient and
        /// requestor.
        /// </summary>
        private static string GetSearchServiceExpression(string searchCriteria, CombineType combineType)
        {
            string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase",
                                                                                       "DisplayExpression");

            return string.Format("({0})", string.Join(" OR ",
                                                        new string[]
                                                            {
                                                                PageHelper.DefineLikeSearchCriteria("TicketNumber", searchCriteria, combineType),

                                                                PageHelper.DefineLikeSearchCriteria("Bookings.BookingID", searchCriteria, combineType),

                                                                PageHelper.DefineLikeSearchCriteria("Bookings.Service.SSPDescriptionHTML", searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria("Bookings.Service.SSPName", searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria("Bookings.Service.Tags", searchCriteria, combineType),

                                                                PageHelper.DefineLikeSearchCriteria("Bookings.Consumer.LastName", searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria("RequestFor.LastName", searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria("Requestor.LastName", searchCriteria, combineType),

                                                                PageHelper.DefineLikeSearchCriteria(string.Format("Bookings.Consumer[{0}]", displayExpression), searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria(string.Format("RequestFor[{0}]", displayExpression), searchCriteria, combineType),
                                                                PageHelper.DefineLikeSearchCriteria(string.Format("Requestor[{0}]", displayExpression), searchCriteria, combineType)
                                                            }));
        }

        /// <summary>
        /// Adds type, state and display-string columns, using the user display expression for
        /// requestor and recipient. It also adds the open-approvals expression under the alias
        /// ApprovalTaskObjID, which GetApprovalTaskObjID reads back.
        /// </summary>
        protected virtual string GetServicesAdditionalColumns()
        {
            var approvalExpressions = string.Format("{0} AS ApprovalTaskObjID", Order.GetOrderOpennedApprovalsExpressions());

            var additionalColumns = string.Format(@"T(SPSCommonClassBase).TypeID as TypeID, Type.DisplayString as TypeDisplayString, Requestor[{0}] as RequestorDisplayString, RequestFor[{0}] as RecipientDisplayString,
				T(SPSCommonClassBase).State as OrderState, T(SPSCommonClassBase).State.DisplayString as StateDisplayString, Type as OrderType", 
                                                  SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"));

            additionalColumns = string.Format("{0},{1}", additionalColumns, approvalExpressions);

            return additionalColumns;
        }

        /// <summary>
        /// Queries the order class with all columns plus the extra ones, applies the services
        /// filter, sorts by SubmittedDate descending, and returns the first table.
        /// </summary>
        protected virtual DataTable GetServices()
        {
            var fragmentRequest = new FragmentRequestBase(
                            PortalConsts.OrderClassBaseID,
                            ColumnSelectOption.All,
                            this.GetServicesAdditionalColumns());

            fragmentRequest.Where = this.GetServicesWhereExpression();

            string[] sortForContracts = new string[] { "SubmittedDate", "DESC" };
            fragmentRequest.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sortForContracts));

            fragmentRequest.Load();

            return fragmentRequest.DataSet.Tables[0];
        }

        protected virtual string GetChangesAdditionalColumns()
        {
            return string.Format("{0}", SupportHelper.GetChangeAdditionalColumns());
        }

        /// <summary>
        /// ANDs the user's basic change condition, the InApproval state, and an approval condition,
        /// plus the search terms when any are given. The approval condition is true for an open
        /// approval or for a change approval whose Recipient is the current user. Each OR group is
        /// wrapped in parentheses so it binds correctly inside the AND chain.
        /// </summary>
        protected virtual string GetChangesWhereExpression()
        {
            var whereItems = new List<string>();

            whereItems.Add(SupportHelper.GetUserChangeBasicWhereExpression());
            whereItems.Add(string.Format("T(SPSCommonClassBase).State = {0}", (int)talnerex.SPS.Contracts.ServiceManager.DataContracts.ChangeState.InApproval));
            var approvalsWhereExpression = string.Format("EXISTS({0})", HomePageHelper.GetChangeOpennedApprovalsExpressions());
            // The current user's UserFragmentID is formatted directly into the subquery as the
            // recipient value.
            approvalsWhereExpression = string.Format("({0} OR EXISTS(SUBQUERY(SVMChangeApprovalClassBase AS ChangeApproval, ChangeApproval.[Expression-ObjectID], ChangeApproval.[Change] = base.T(SVMActivityClassChange).ID AND ChangeApproval.Recipient = '{1}' )))", approvalsWhereExpression, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);
            whereItems.Add(approvalsWhereExpression);

            // With empty terms, no term condition is added, and every in-approval change matching
            // the other conditions is returned.
            if (!string.IsNullOrEmpty(this.lightSearchPanel.SearchTerms))
            {
                whereItems.Add(string.Format("({0})", SearchHelper.GetBaseSearchChangeExpression(this.lightSearchPanel.SearchTerms, this.lightSearchPanel.SearchTermCombineType.Type)));
            }

            return string.Join(" AND ", whereItems.ToArray());
        }

        /// <summary>
        /// Queries the "SPSActivityClassBase" class with the change columns and filter, sorted by
        /// CreatedDate descending, and returns the first table.
        /// </summary>
        protected virtual DataTable GetChanges()
        {
            var clossBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
            var fragmentRequest = new FragmentRequestBase(
                clossBaseID,
                ColumnSelectOption.All,
                this.GetChangesAdditionalColumns());

            fragmentRequest.Where = this.GetChangesWhereExpression();

            var sortForContracts = new string[] { "CreatedDate", "DESC" };
            fragmentRequest.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sortForContracts));

            fragmentRequest.Load();

            return fragmentRequest.DataSet.Tables[0];
        }
    }
}
