/*
 * Lists orders in a paged data list, fetching one page at a time from the catalog order REST
 * service and converting the response into a DataTable for binding. The where expression comes
 * from the host page plus, on the first request only, query string shortcuts; sort order comes
 * from OrderBy or a submitted-date default. During data binding, decider views load the approval
 * task rows the orders refer to. Each row template then gets its approval row, the checkbox and
 * decider flags, and its order's bookings from the last service response. Client scripts for the
 * shopping cart and catalog popups are registered alongside.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class OrdersList : ListUserControl
    {
        private string _defaultRowTemplate = "~/Portal/GridTemplates/OrderItemTemplate.ascx";
        private string _additionalColumns = string.Empty;
        /// <summary>
        /// Approval task rows keyed by ObjID. It is filled only in decider views whose orders refer
        /// to at least one task, stays null otherwise, and is read as each row template is loaded.
        /// </summary>
        private Dictionary<Guid, DataRow> _approvalTasksInfo;
        /// <summary>
        /// Orders from the latest service response, kept so each row template can find its order's
        /// bookings; null when the service returned no orders.
        /// </summary>
        private talnerex.SPS.Contracts.Portal.DataContracts.OrderDetailsInfo[] _ordersInfo;

        protected Confirmation ApproveOrdersConfirmation;
        protected Confirmation DeclineOrdersConfirmation;
        protected Popup DeclineReasonPopup;
        protected Confirmation DeclineReasonIsMandatoryConfirmation;
        protected PagedDataList orderItems;
        protected WithdrawOrderPopups withdrawOrderPopups;
        protected System.Web.UI.WebControls.Image orderImage;
        protected HtmlTableCell firstColumn;
        protected CatalogPopups catalogPopups;


        #region Properties

        protected override Guid ObjectClassId
        {
            get { return talnerex.Portal.Common.DataContracts.PortalConsts.OrderClassBaseID; }
        }

        public override HtmlTable MainTableControl
        {
            get { return null; }
        }

        private Guid TabulatorID
        {
            get
            {
                var page = Page as BasePage;
                return page != null ? page.TabulatorId : Guid.Empty;
            }
        }

        public PagedDataList DataList
        {
            get { return GetDataBoundControl(); }
        }

        public bool ShowPrices
        {
            get
            {
                return SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
            }
        }

        private bool _showCheckboxes;

        public bool ShowCheckBoxes
        {
            get { return _showCheckboxes; }
            set { _showCheckboxes = value; }
        }

        /// <summary>
        /// Kept in ViewState so it survives postbacks, and reads false when it has never been set.
        /// </summary>
        public bool IsDeciderView
        {
            get
            {
                object value = ViewState["IsDeciderView"];
                return value != null && (bool)value;
            }
            set { ViewState["IsDeciderView"] = value; }
        }

        /// <summary>
        /// Uses the same ViewState pattern; this view also sets SkipRequestorFilter in the service
        /// request.
        /// </summary>
        public bool IsCostCenterDeciderView
        {
            get
            {
                var value = ViewState["IsCostCenterDeciderView"];
                return value != null && (bool)value;
            }
            set { ViewState["IsCostCenterDeciderView"] = value; }
        }

        private string[] _orderBy;

        public virtual string[] OrderBy
        {
            get { return _orderBy; }
            set { _orderBy = value; }
        }

        public virtual string AdditionalColumns
        {
            get { return _additionalColumns; }
            set { _additionalColumns = value; }
        }

        #endregion

        #region Event Handlers

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            InitOrderItems();
        }

        protected override void OnInit(EventArgs e)
        {
            // DataBinding loads approval tasks for the rows being bound, and ItemDataBound sizes
            // the header's first column.
            orderItems.DataBinding += OrderItemsDataBinding;
            orderItems.ItemDataBound += OrderItemsItemDataBound;
            InitRowTemplate();

            base.OnInit(e);
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            AjaxCatalog.RegisterOnPage(Page as BasePage, catalogPopups);

            PageHelper.RegisterClientScriptInclude(
              Page,
              ResolveUrl("~/Portal/Pages/Workplace/UserControls/OrderDetailsInfo.js"));
            PageHelper.RegisterClientScriptInclude(
                Page,
                ResolveUrl("~/Portal/Scripts/ShoppingCart.js"));
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxCatalog), Page);

            // Defines a page-global shoppingCart object at startup for use by the included
            // ShoppingCart.js.
            var startupjs = "var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');";

            PageHelper.RegisterStartupJS(Page, "OrdersListShoppingCart", startupjs);
        }

        private void OrderItemsItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Only the header row is changed: its first cell is 25px wide when checkboxes are
            // shown and 1px otherwise, and the null check skips headers that lack that cell.
            if (e.Item.ItemType == ListItemType.Header)
            {
                var firstColumn = e.Item.FindControl("firstColumn") as HtmlTableCell;
                firstColumn?.Attributes.Add("style", string.Format("width:{0};", (ShowCheckBoxes ? "25px" : "1px")));
            }
        }

        private void InitRowTemplate()
        {
            // Falls back to the order item template only when no row template was configured, so a
            // template set elsewhere takes precedence.
            if (string.IsNullOrEmpty(RowTemplate))
            {
                RowTemplate = _defaultRowTemplate;
            }
        }

        private void OrderItemsDataBinding(object sender, EventArgs e)
        {
            var dataList = sender as PagedDataList;
            if (dataList != null)
            {
                // Only DataView sources are handled; other data source types leave the approval
                // map unset, and rows then get no approval row.
                var orders = dataList.DataSource as DataView;
                if (orders != null)
                {
                    InitApprovalTasksDataSource(orders.Table);
                }
            }
        }


        /// <summary>
        /// Returns Guid.Empty when the row is null or its table has no ApprovalTaskObjID column,
        /// and callers treat that as meaning no task.
        /// </summary>
        private Guid GetApprovalTaskObjID(DataRow dataRow)
        {
            Guid result = Guid.Empty;
            string columnName = "ApprovalTaskObjID";
            if (dataRow != null)
            {
                if (dataRow.Table.Columns.Contains(columnName))
                {
                    result = Portal.Client.Common.DataHelper.GetRowValue<Guid>(dataRow, columnName);
                }
            }
            return result;
        }

        protected override ITemplate LoadRowTemplate(DataListItem dataListItem)
        {
            var template = base.LoadRowTemplate(dataListItem);
            var orderItemTemplate = template as GridTemplates.OrderItemTemplate;
            if (orderItemTemplate != null)
            {
                var datarow = ((DataRowView)dataListItem.DataItem).Row;
                var approvalTaskObjID = GetApprovalTaskObjID(datarow);
                DataRow approvalDataRow = null;
                // A missing map or an unknown task id leaves approvalDataRow null.
                if (_approvalTasksInfo != null)
                {
                    _approvalTasksInfo.TryGetValue(approvalTaskObjID, out approvalDataRow);
                }
                orderItemTemplate.ShowCheckBoxes = ShowCheckBoxes;
                orderItemTemplate.IsDeciderView = IsDeciderView || IsCostCenterDeciderView;
                orderItemTemplate.ApprovalDataRow = approvalDataRow;

                if (_ordersInfo != null)
                {
                    // Rows whose Id matches no order get no bookings. ToList copies the array, and
                    // the whole array is scanned once for each row.
                    var orderId = ConvertHelper.ParseGuid(datarow["Id"], Guid.Empty);
                    var orderDetailsInfo = _ordersInfo.ToList().Find(o => o.OrderId == orderId);
                    if (orderDetailsInfo != null)
                    {
                        // Bookings are converted to a table and all of its rows are taken as a
                        // DataRow array.
                        orderItemTemplate.OrderBookings = Portal.UI.Components.DataTableConverters.OrderServicesListTableConverter
                            .ConvertToDataTable(orderDetailsInfo.Bookings).Select();
                    }
                }
            }
            return template;
        }

        private void InitApprovalTasksDataSource(DataTable orders)
        {
            // Approval data is loaded only for the two decider views, so other views make no extra
            // request.
            if (IsDeciderView || IsCostCenterDeciderView)
            {
                var approvalTaskObjIDs = new List<Guid>();
                foreach (DataRow row in orders.Rows)
                {
                    var approvalTaskObjID = GetApprovalTaskObjID(row);
                    // Rows without a task id are skipped; if none remain, no request is made and
                    // the map stays null.
                    if (approvalTaskObjID != Guid.Empty)
                    {
                        approvalTaskObjIDs.Add(approvalTaskObjID);
                    }
                }

                if (approvalTaskObjIDs.Count > 0)
                {
                    _approvalTasksInfo = new Dictionary<Guid, DataRow>();
                    var displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
                    var approvalTasksTabl = Components.ApprovalTask.GetApprovalTasksData(approvalTaskObjIDs.ToArray(), displayExpression);
                    foreach (DataRow row in approvalTasksTabl.Rows)
                    {                        
                            var objId = (Guid)row["ObjID"];
                            // If the task data holds the same ObjID twice, the first row is kept
                            // and later ones are ignored.
                            if (!_approvalTasksInfo.ContainsKey(objId))
                            {
                                _approvalTasksInfo.Add(objId, row);
                            }                        
                    }
                }
            }
        }

        private void InitOrderItems()
        {
            orderItems.PagerFoundCaptionFormat = GetPageString("PagerFoundCaptionFormat");
            orderItems.PagerEntriesPerPageCaption = GetPageString("PagerEntriesPerPageCaption");
        }

        #endregion

        protected override PagedDataList GetDataBoundControl()
        {
            return orderItems;
        }

        protected override string GetAdditionalColumns()
        {
            // The user class display expression is substituted into both Requestor[{0}] and
            // RequestFor[{0}], which yields requestor and recipient display strings next to the
            // type and state columns.
            var displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            string additionalColumns = String.Format(
              @"Type.DisplayString as TypeDisplayString, Requestor[{0}] as RequestorDisplayString, RequestFor[{0}] as RecipientDisplayString,
				T(SPSCommonClassBase).State as OrderState, T(SPSCommonClassBase).State.DisplayString as StateDisplayString", displayExpression);

            // Caller-supplied columns are appended after a comma, so they add to the standard set
            // and never replace it.
            if (!String.IsNullOrEmpty(AdditionalColumns))
            {
                additionalColumns += "," + AdditionalColumns;
            }

            return additionalColumns;
        }

        protected override string GetWhereExpression()
        {
            var whereExprBuilder = new List<string>();
            if (!string.IsNullOrEmpty(WhereExpression))
            {
                whereExprBuilder.Add(WhereExpression);
            }

            // Show items based on a QueryString variable
            if (!IsPostBack)
            {
                // The query string shortcuts apply only on the first request; after a postback,
                // only WhereExpression filters the list. The keys are tested in the order
                // OpenOnly, OpenAccept, AllAccept, and the first non-empty one wins.
                var userID = SPS.Security.SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                if (!string.IsNullOrEmpty(Request.QueryString["OpenOnly"]))
                {
                    whereExprBuilder.Add(
                        string.Format(
                            "(T(SPSCommonClassBase).State IN ({0}, {1}))",
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.Submitted,
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.Reopened));
                }
                else if (!string.IsNullOrEmpty(Request.QueryString["OpenAccept"]))
                {
                    // Both acceptance shortcuts also restrict the list to orders whose RequestFor
                    // is the current user.
                    whereExprBuilder.Add(
                        string.Format(
                            "(T(SPSCommonClassBase).State IN ({0}, {1}) AND RequestFor='{2}')",
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.ForAcceptance,
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.Executed,
                            userID));
                }
                else if (!string.IsNullOrEmpty(Request.QueryString["AllAccept"]))
                {
                    whereExprBuilder.Add(
                        string.Format(
                            "(T(SPSCommonClassBase).State IN ({0}, {1}, {2}) AND RequestFor='{3}')",
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.ForAcceptance,
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.Executed,
                            (int)talnerex.SPS.Contracts.Portal.DataContracts.OrderState.Closed,
                            userID));
                }
            }

            // Parts are joined with AND; with no WhereExpression and no shortcut, the result is an
            // empty string.
            return string.Join(" AND ", whereExprBuilder.ToArray());
        }

        protected override void InitSelectParams(Components.FragmentRequestParams selectParams)
        {
            // A null OrderBy falls back to SubmittedDate descending, while an empty array is
            // passed through as it is.
            var defaultOrder = new string[] {"SubmittedDate", "Desc"};
            selectParams.OrderByArray = OrderBy ?? defaultOrder;
            base.InitSelectParams(selectParams);
        }

        protected override IDataBoundData GetDataFromService(string whereExpression)
        {
            var currentUserID = SPS.Security.SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // The service request carries the filter, the current page, the page size from the
            // select params and the user's currency for total costs. OrderBy is joined with
            // commas, so {"SubmittedDate","Desc"} becomes "SubmittedDate,Desc", and a null or
            // empty OrderBy is sent as null.
            var ordersRequestInfo = new Valnonex.ServiceCatalog.Contracts.DataContracts.OrdersRequestInfo
            {
                UserId = currentUserID,
                Filter = whereExpression,
                SkipRequestorFilter = IsCostCenterDeciderView,
                TotalCostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                PageIndex = DataBoundControl.CurrentPage,
                PageSize = SelectParams.ItemsCount,
                OrderBy = !(OrderBy == null || OrderBy.Length == 0) ? string.Join(",", OrderBy) : null
            };

            Valnonex.ServiceCatalog.Contracts.DataContracts.OrdersResponseInfo result;
                // Only the plain decider view calls the decide list. The cost-center decider view
                // and the normal view both call the user orders list, the former with the
                // requestor filter skipped.
                if (IsDeciderView && !IsCostCenterDeciderView)
                {
                result = Valnonex.Services.Client.GenericServiceFactory
                    .ExecuteRest<Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogOrderRestService, Valnonex.ServiceCatalog.Contracts.DataContracts.OrdersResponseInfo>
                        (svc => svc.GetUserDecideOrderList(ordersRequestInfo));
                }
                else
                {
                result = Valnonex.Services.Client.GenericServiceFactory
                    .ExecuteRest<Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogOrderRestService, Valnonex.ServiceCatalog.Contracts.DataContracts.OrdersResponseInfo>
                        (svc => svc.GetUserOrdersList(ordersRequestInfo));
            }

            // Stored before conversion so LoadRowTemplate can reach each order's bookings while
            // the rows are bound.
            _ordersInfo = result?.Orders;

            // A null response or a null order array falls back to the base data source; otherwise
            // the orders become the bound table and the service's TotalCount is reported as the
            // total.
            var data = result?.Orders == null ? base.GetDataFromService(whereExpression) : new DataBoundUserControlData
            {
                Data = Portal.UI.Components.DataTableConverters.OrderDetailsInfoTableConverter.ConvertToDataTable(result.Orders, ConvertOrderByToDefaultViewFormat(OrderBy)),
                TotalCount = result.TotalCount
            };

            return data;
        }

        /// <summary>
        /// Turns flat name/direction pairs into a comma-separated list.
        /// {"SubmittedDate","Desc","Title","Asc"} is grouped by index/2 into [SubmittedDate, Desc]
        /// and [Title, Asc], giving "SubmittedDate Desc , Title Asc". An odd trailing name stands
        /// alone, so {"A","Desc","B"} gives "A Desc , B"; null or a single element gives an empty
        /// string.
        /// </summary>
        private string ConvertOrderByToDefaultViewFormat(string[] orderBy)
        {
            var items = new List<string>();
            if (orderBy != null && orderBy.Count() > 1)
            {
                var i = 0;
                // The counter i is captured by the lambda and incremented as Select enumerates,
                // numbering the items 0, 1, 2 and so on in order.
                var pairs = orderBy.Select(s => new {s, num = i++}).GroupBy(b => b.num / 2, b => b.s).Select(g => g.ToArray()).ToArray();
                items.AddRange(pairs.Select(group => string.Join(" ", group)));
            }            
            return string.Join(" , ", items);
        }
    }
}
