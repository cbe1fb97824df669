/*
 * Runs the user's search terms against four kinds of records and shows them together in one
 * MultiTemplatesGrid, where each kind is rendered by its own item template chosen by type ID.
 * Orders and one-time service bookings come from the catalog REST service, while change requests
 * and the user's hardware come from fragment requests with where expressions built here. OnLoad
 * first sets up the search panel, whose terms feed every query, and OnPreRender then loads all
 * four tables and registers them with the grid. The bookings of the loaded orders are held in a
 * field so each order row's template can be handed its own bookings when the grid creates it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.GridTemplates;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.BizLayer.Common;

using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;


namespace talnerex.Portal.UI.Pages.Workplace
{
	public partial class WorkplaceSearch : BasePage
	{
		#region Members

        /// <summary>
        /// Bookings of every loaded order. It is filled in InitMultiTemplatesGrid, filtered per
        /// order in SearchItemsTemplateInstantiate, and null until InitMultiTemplatesGrid has run.
        /// </summary>
        private DataTable _bookingsOfAllOrders;

        /// <summary>
        /// Type IDs are looked up from schema names once per page instance and key the grid's
        /// mapping of rows to templates.
        /// </summary>
        private Guid _computerTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSComputerType");
		private Guid _monitorTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSMonitorType");
        private Guid _printerTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPrinterType");
        private Guid _genericPeripheralID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeGenericPeripheralDevice");
        private Guid _specialDeviceID = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeSpecialDevice");

        /// <summary>
        /// Type ID under which change request rows are mapped to the change template.
        /// </summary>
        private Guid _changeTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType");

		#endregion

        #region Controls

        protected MultiTemplatesGrid searchItems;
        protected CatalogPopups catalogPopups;
        protected talnerex.Portal.UI.UserControls.LightSearchPanel lightSearchPanel;
        #endregion

        #region Properties

        public override Guid TabulatorId
		{
			// Falls back to the workplace tabulator when the base page yields none.
			get { return base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_Workplace; }
		}

        protected static Guid CurrentUser
        {
            // The current interactive user's fragment ID, used in the user filters below.
            get { return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID; }
        }

        #endregion

        #region Page Events

        protected override void OnInit(EventArgs e)
        {
            // Lets the page hand each order template its bookings as the grid creates it.
            searchItems.TemplateInstantiate += new EventHandler<ItemInstantiateEventArgs>(SearchItemsTemplateInstantiate);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Set up during Load so the search terms are in place before OnPreRender builds the
            // queries from them.
            InitWorkplaceSearchPanel();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // All data is loaded and registered here on every request, postbacks included, after
            // the panel's terms are known.
            InitMultiTemplatesGrid();
        }

        #endregion

        #region Events

        protected void SearchItemsTemplateInstantiate(object sender, ItemInstantiateEventArgs e)
        {
            if (e.ItemTemplate is OrderItemTemplate)
            {
                OrderItemTemplate orderItemTemplate = (e.ItemTemplate as OrderItemTemplate);
                if (orderItemTemplate != null)
                {
                    if (e.DataRow != null)
                    {
                        // An Id that cannot be parsed becomes Guid.Empty. For an order Id g the
                        // filter reads Order = 'g', and DataTable.Select returns just the booking
                        // rows of that order.
                        Guid orderClassId = ConvertHelper.ParseGuid(e.DataRow["Id"], Guid.Empty);
                        string filter = string.Format("Order = '{0}'", orderClassId);
                        // Requires InitMultiTemplatesGrid to have filled _bookingsOfAllOrders
                        // before the grid creates templates.
                        orderItemTemplate.OrderBookings = _bookingsOfAllOrders.Select(filter);
                    }
                }
            }
        }

        #endregion

        #region Helpers


        private void InitWorkplaceSearchPanel()
        {
            // The SearchTerms request value pre-fills the panel only on the first request;
            // postbacks leave the panel's own value as it is.
            if (!IsPostBack)
            {
                lightSearchPanel.SearchTerms = Request["SearchTerms"];
            }

            lightSearchPanel.HeaderTextResourceID = "WorkplaceSearchPanel.Header";
            lightSearchPanel.TextResourceID = "WorkplaceSearchPanel.Text";

            // The panel's search term validation is switched off for this page.
            lightSearchPanel.ValidateSearchTerms = false;
        }

        private void InitMultiTemplatesGrid()
        {
            //orders
            DataTable ordersTable = GetOrders();
            // Bookings for all orders are fetched in one call from the orders table, then split
            // per order as templates are created.
            _bookingsOfAllOrders = Order.GetOrdersBookings(ordersTable);
            // Each data mapping is paired with a URL mapping over the same type-ID list, so rows
            // whose type is in that list are rendered with that user control.
            List<Guid> orderTypeIDs = new List<Guid> { PortalConsts.OrderTypeID };
            TemplateDataMapping ordersMapping = new TemplateDataMapping(orderTypeIDs, ordersTable);
            TemplateUrlMapping ordersURLMapping = new TemplateUrlMapping(orderTypeIDs, "~/Portal/GridTemplates/OrderItemTemplate.ascx");
            searchItems.TemplatesDataMapping.Add(ordersMapping);
            searchItems.TemplatesUrlMapping.Add(ordersURLMapping);

            //service booking templates
            DataTable serviceBookingsTable = GetServiceBookings();
            List<Guid> serviceBookingIDs = new List<Guid> { PortalConsts.ServiceBookingTypeID };
            TemplateDataMapping serviceBookingMapping = new TemplateDataMapping(serviceBookingIDs, serviceBookingsTable);
            TemplateUrlMapping serviceBookingURLMapping = new TemplateUrlMapping(serviceBookingIDs, "~/Portal/GridTemplates/BookingItemTemplate.ascx");

            DataTable changesTable = GetChanges();
            List<Guid> changeIDs = new List<Guid>() { _changeTypeID };
            TemplateDataMapping changeMapping = new TemplateDataMapping(changeIDs, changesTable);
            TemplateUrlMapping changeURLMapping = new TemplateUrlMapping(changeIDs, "~/Portal/GridTemplates/ChangeItemTemplate.ascx");

            // Mappings are added in the order orders, changes, service bookings, hardware, even
            // though the bookings mapping is built before the change one.
            searchItems.TemplatesDataMapping.Add(changeMapping);
            searchItems.TemplatesUrlMapping.Add(changeURLMapping);

            searchItems.TemplatesDataMapping.Add(serviceBookingMapping);
            searchItems.TemplatesUrlMapping.Add(serviceBookingURLMapping);

            //hardwares
            DataTable hardwaresTable = GetHardwares();
			// All five hardware types share one template; a row's type must be one of these IDs to
			// use it.
			List<Guid> hardwareIDs = new List<Guid> { _computerTypeID, _monitorTypeID, _printerTypeID, _genericPeripheralID, _specialDeviceID };
            TemplateDataMapping hardwareMapping = new TemplateDataMapping(hardwareIDs, hardwaresTable);
            TemplateUrlMapping hardwareURLMapping = new TemplateUrlMapping(hardwareIDs, "~/Portal/GridTemplates/HardwareItemTemplate.ascx");
            searchItems.TemplatesDataMapping.Add(hardwareMapping);
            searchItems.TemplatesUrlMapping.Add(hardwareURLMapping);
        }

        #endregion
        #region Block Content - Order --> Orders

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            List<NavigationItem> navItems = new List<NavigationItem>();
            // The breadcrumb has one entry: the current path, labelled with the Search resource
            // string.
            navItems.Add(new NavigationItem(Request.Url.AbsolutePath, GetPageString("Search")));

            return navItems;
        }

        #endregion

        #region Hardware

        protected virtual string BuildHardwaresWhereExpression()
        {
            List<string> hardwareListExpressions = new List<string>();
            hardwareListExpressions.Add(SearchHelper.GetBaseSearchHardwareExpression(lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type));
            hardwareListExpressions.Add(string.Format("AssignedUser = '{0}'", CurrentUser));

            // The search clause and the assigned-user clause are joined with AND and wrapped in
            // parentheses. This gives, for example, (S AND AssignedUser = 'g'), where S is the
            // search expression and g the current user.
            return string.Format("({0})", string.Join(" AND ", hardwareListExpressions.ToArray()));
        }

        protected virtual string GetHardwareAdditionalColumns()
        {
			// Placeholders 0 to 4 take the display expressions of org unit, cost center, location,
			// workplace and operating system, and 5 to 9 take the class IDs of the five hardware
			// types. The CASE turns those IDs into AssetTypeOrder 0 to 4 and any other type into
			// 5, so a monitor row, for instance, gets 1.
			string additionalColumnsString = string.Format("T(SPSCommonClassBase).TypeID as TypeID,T(SPSCommonClassBase).State.DisplayString as HardwareState," +
				"ISNULL(SKU.Manufacturer.Name,ManufacturerName) as ManufacturerDisplayName, " +
				"T(SpsCommonClassBase).OU[{0}] as OrgUnit," +
				"T(SPSCommonClassBase).CostCenter[{1}] as CostCenter," +
				"T(SPSCommonClassBase).Location[{2}] as Location," +
				"Workplace[{3}] as WorkplaceDisplayString," +
				"T(SPSComputerClassOS)[{4}] as OSDisplayString," +
				"SUBQUERY(BasicSchemaObjectType as sot, sot.DisplayName, sot.id = base.T(SPSCommonClassBase).TypeID) as AssetType," +
				"SKU.Type.DisplayString as AssetSubType," +
				"SKU.Type.Image as AssetSubTypeImage," +
				"T(SPSPeripheralClassBase).ConnectedTo.T(SPSComputerClassBase)[{5}] As ConnectedToName," +
				"SUBQUERY(SPSCommonClassBase as C1, \r\n" +
				"\t\t\t\t\tCase C1.TypeId \r\n" +
				"\t\t\t\t\t\tWHEN '{5}' THEN 0\r\n" +
				"\t\t\t\t\t\tWHEN '{6}' THEN 1\r\n" +
				"\t\t\t\t\t\tWHEN '{7}' THEN 2\r\n" +
				"\t\t\t\t\t\tWHEN '{8}' THEN 3\r\n" +
				"\t\t\t\t\t\tWHEN '{9}' THEN 4\r\n" +
				"\t\t\t\t\t\tELSE 5 END, \r\n" +
				"\t\t\t\t\tC1.[Expression-objectid] = base.[Expression-objectid]) as AssetTypeOrder",
			SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression"),
			SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression"),
			SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression"),
			SPSDataEngineSchemaReader.ClassGetMetaInfo("ASMWorkplaceClassBase", "DisplayExpression"),
			SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassOS", "DisplayExpression"),
			SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerType"),
			SPSDataEngineSchemaReader.ClassGetIDFromName("SPSMonitorType"),
			SPSDataEngineSchemaReader.ClassGetIDFromName("SPSPrinterType"),
			SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetTypeGenericPeripheralDevice"),
			SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetTypeSpecialDevice"));
            return additionalColumnsString;
        }

        protected virtual DataTable GetHardwares()
        {
            // Selects assets with the columns from
            // WorkplaceHelper.GetHardwareListAdditionalColumns, narrowed by
            // BuildHardwaresWhereExpression.
            FragmentRequestBase hardwareListFragmentRequestBase = new FragmentRequestBase(
                PortalConsts.AssetClassBaseID, talnerex.SPS.DataLayer.ColumnSelectOption.Included, WorkplaceHelper.GetHardwareListAdditionalColumns());
            hardwareListFragmentRequestBase.Where = this.BuildHardwaresWhereExpression();

            // Rows are sorted by AssetTypeOrder ascending, so the selected columns must supply a
            // column of that name.
            string[] ordering = { "AssetTypeOrder", "ASC" };
            hardwareListFragmentRequestBase.AddExtension(new FragmentRequestExtensionOrdered(0, 0, ordering));

            hardwareListFragmentRequestBase.Load();
            // Load runs the query, and the first table of its DataSet holds the result.
            DataTable assetsHardwareTable = hardwareListFragmentRequestBase.DataSet.Tables[0];
            return assetsHardwareTable;
        }

        #endregion

        #region Order

        protected virtual string GetOrdersAdditionalColumns()
        {
            // The user display expression fills placeholder 0 for both requestor and recipient, so
            // both show in the same format.
            string additionalColumnsString = string.Format("T(SPSCommonClassBase).TypeID as TypeID, Type.DisplayString as TypeDisplayString, Requestor[{0}] as RequestorDisplayString, RequestFor[{0}] as RecipientDisplayString,\r\n" +
				"\t\t\t\tT(SPSCommonClassBase).State as OrderState, T(SPSCommonClassBase).State.DisplayString as StateDisplayString",
                talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")
            );
            return additionalColumnsString;
        }

        protected virtual string GetOrdersWhereExpression()
        {
            // The search helper also receives the current user alongside the terms and how they
            // combine.
            string orderlistExpression = SearchHelper.GetBaseSearchOrderExpression(lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type, CurrentUser);

            return orderlistExpression;
        }


        protected virtual DataTable GetOrders()
        {
            // The request carries the user, the search filter and the session currency in which
            // total costs are asked for.
            var ordersRequest = new OrdersRequestInfo
            {
                UserId = CurrentUser,
                Filter = GetOrdersWhereExpression(),
                TotalCostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode
            };

            var ordersResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, OrdersResponseInfo>(svc => svc.GetUserOrdersList(ordersRequest));

            // The REST result is turned into a DataTable so the grid and Order.GetOrdersBookings
            // can work on it.
            return Components.DataTableConverters.OrderDetailsInfoTableConverter.ConvertToDataTable(ordersResponse.Orders);
        }

        #endregion

        #region Block Content - Search --> Bookings (Service Booking List)

        protected virtual string GetServiceBookingAdditionalColumns()
        {
            StringBuilder serviceBookingListAdditionalColumns = new StringBuilder();
            // TypeID comes first so the grid can map each booking to its template; the remaining
            // columns come from WorkplaceHelper.
            serviceBookingListAdditionalColumns.Append(@"T(SPSCommonClassBase).TypeID as TypeID,");
            serviceBookingListAdditionalColumns.Append(WorkplaceHelper.GetServiceBookingsListAdditionalColumns());

            return serviceBookingListAdditionalColumns.ToString();
        }

        protected virtual string GetServiceBookingWhereExpression()
        {
            List<string> serviceBookingListExpressions = new List<string>();
            serviceBookingListExpressions.Add(SearchHelper.GetBaseSearchBookingExpression(lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type));
            serviceBookingListExpressions.Add(string.Format("Consumer = '{0}'", CurrentUser));
            serviceBookingListExpressions.Add(string.Format("OrderType = {0}", (int)OrderType.OneTime));
            serviceBookingListExpressions.Add("Uninstalled = 0");

            // Four clauses are ANDed: the search, consumer is the current user, one-time order
            // type by its integer value, and not uninstalled. This gives (S AND Consumer = 'g' AND
            // OrderType = n AND Uninstalled = 0).
            return string.Format("({0})", string.Join(" AND ", serviceBookingListExpressions.ToArray()));
        }

        protected virtual DataTable GetServiceBookings()
        {
            // Bookings are requested with their children and in the user's currency, with the
            // catalog taken from the booking or the recipient.
            var bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(new BookingsRequestInfo
            {
                WhereExpression = GetServiceBookingWhereExpression(),
                CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                LoadChildren = true,
                UseCatalogFromBookingOrRecipient = true
            }));

            return Components.DataTableConverters.ServiceBookingListTableConverter.ConvertToDataTable(bookingsResponse.Bookings);
        }

        #endregion

        #region Block Content - Support --> My Change Requests

        protected virtual string GetChangesAdditionalColumns()
        {
            // The format only passes SupportHelper's column list through as a string.
            return string.Format(@"{0}", SupportHelper.GetChangeAdditionalColumns());
        }

        protected string GetChangesWhereExpression()
        {
            List<String> whereExpressions = new List<string>();

            whereExpressions.Add(SupportHelper.GetUserChangeBasicWhereExpression());
            // The search clause is added only for non-empty terms, so an empty search keeps just
            // the basic and requestor-or-recipient clauses. Its parentheses stop an OR inside it
            // from splitting the AND chain.
            if (!string.IsNullOrEmpty(lightSearchPanel.SearchTerms))
            {
                whereExpressions.Add(
                    string.Format("({0})", SearchHelper.GetBaseSearchChangeExpression(lightSearchPanel.SearchTerms, lightSearchPanel.SearchTermCombineType.Type)));
            }
            whereExpressions.Add(WorkplaceHelper.GetChangesCurrentUserIsRequestorOrRecipientWhereExpression());
            return string.Join(" AND ", whereExpressions.ToArray());
        }

        protected virtual DataTable GetChanges()
        {
            // Change requests are read through the SPSActivityClassBase class and narrowed by
            // GetChangesWhereExpression.
            Guid activityRequestBaseClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
            FragmentRequestBase changeRequestFragmentRequestBase = new FragmentRequestBase(
                activityRequestBaseClassID, talnerex.SPS.DataLayer.ColumnSelectOption.Included, GetChangesAdditionalColumns());
            changeRequestFragmentRequestBase.Where = GetChangesWhereExpression();

            // Newest change requests come first, by CreatedDate.
            string[] ordering = { "CreatedDate", "DESC" };
            changeRequestFragmentRequestBase.AddExtension(new FragmentRequestExtensionOrdered(0, 0, ordering));

            changeRequestFragmentRequestBase.Load();
            DataTable changeRequestTable = changeRequestFragmentRequestBase.DataSet.Tables[0];
            return changeRequestTable;
        }
        #endregion
    }
}
