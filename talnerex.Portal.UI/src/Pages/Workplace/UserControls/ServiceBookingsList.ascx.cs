/*
 * Lists service bookings in a paged data list, loaded from the catalog order REST service with a
 * fallback to the base fetch. When the list binds, the whole bound table goes to WorkplaceHelper
 * once to load software usage for all rows. As each row template loads, it gets the view flags
 * plus either that software usage or, for computer hardware, the last logon date. Header buttons
 * call client scripts with the list's client id and the cost center decider flag, which is kept in
 * view state and also passed to the return popups.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.GridTemplates;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.Services.Client;
using DataTableConverters = talnerex.Portal.UI.Components.DataTableConverters;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class ServiceBookingsList : ListUserControl
    {
        #region Fields (2) 

        /// <summary>
        /// Set by the DataBinding handler and read by LoadRowTemplate for each row; it is null
        /// until the first bind with a DataView source.
        /// </summary>
        private SoftwareUsage[] _bookingsSoftwareInfo = null; // contains additional information about the last usage of software

        protected PagedDataList servicesBookingItems;
        protected ReturnServicesPopups returnServicesPopups;
        protected HtmlTable mainTable;

        #endregion Fields 

        #region Properties (11)

        private bool _usedByServicesOverviewPage;

        /// <summary>
        /// Only changes which pager caption key OnLoad uses.
        /// </summary>
        public bool UsedByServicesOverviewPage
        {
            get
            {
                return _usedByServicesOverviewPage;
            }
            set
            {
                _usedByServicesOverviewPage = value;
            }
        }

        protected override Guid ObjectClassId
        {
            get { return PortalConsts.ServiceBookingClassBaseID; }
        }

        protected override string DefaultRowTemplate
        {
            get { return "~/Portal/GridTemplates/BookingItemTemplate.ascx"; }
        }

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public bool IsCostCenterDeciderView
        {
            get
            {
                // A missing view state entry reads as false.
                object val = ViewState["IsCostCenterDeciderView"];
                return val != null && (bool)val;
            }

            set
            {
                ViewState["IsCostCenterDeciderView"] = value;
                // The flag is kept in view state across postbacks and is also passed to the return
                // popups whenever it is set.
                returnServicesPopups.IsCostCenterDeciderView = value;
            }
        }

        /// <summary>
        /// Backed by a plain field rather than view state, so it holds only for the current request
        /// unless set again.
        /// </summary>
        public bool ShowRecipientInsteadOfRequestor {
            get { return _showRecipientInsteadOfRequestor; }
            set { _showRecipientInsteadOfRequestor = value; }
        }
        /// <summary>
        /// Gets the dataList control.
        /// </summary>
        /// <value>The dataList.</value>
        public PagedDataList DataList
        {
            get
            {
                // The same instance as servicesBookingItems, returned by GetDataBoundControl.
                return GetDataBoundControl();
            }
        }

        /// <summary>
        /// Gets the tabulator id defined for the page where the control is instantiated.
        /// </summary>
        /// <value>The tabulator id.</value>
        public Guid TabulatorId
        {
            get
            {
                Guid tabulatorId = Guid.Empty;

                BasePage basePage = Page as BasePage;
                // A non-empty tab from a hosting BasePage wins. On other page types, or when that
                // tab is empty, the decider flag picks the services overview tab or the workplace
                // services tab.
                if (basePage != null && basePage.TabulatorId != Guid.Empty)
                {
                    tabulatorId = basePage.TabulatorId;
                }
                else
                {
                    tabulatorId = IsCostCenterDeciderView ? Constants.TabulatorId_ServicesOverview : Constants.TabulatorId_Workplace_Services;
                }

                return tabulatorId;
            }
        }

        public bool ShowPrices
        {
            get
            {
                // Read from the global configuration on every access; nothing is cached here.
                return talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices;
            }
        }

        #endregion Properties 

        #region Event Handlers (3)

        /// <summary>
        /// Handles the Init event of the services list control.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> object instance that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The bind handlers are attached before base.OnInit runs.
            servicesBookingItems.DataBinding += servicesBookingItems_DataBinding;
            servicesBookingItems.ItemDataBound += servicesBookingItems_ItemDataBound;

            base.OnInit(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The captions are set after base.OnLoad, and the overview page uses its own key for
            // the found caption.
            servicesBookingItems.PagerFoundCaptionFormat = GetPageString(UsedByServicesOverviewPage ? "PagerFoundCaptionFormatForServicesOverviewPage" : "PagerFoundCaptionFormat");
            servicesBookingItems.PagerEntriesPerPageCaption = GetPageString("PagerEntriesPerPageCaption");
        }

        protected override ITemplate LoadRowTemplate(DataListItem dataListItem)
        {
            ITemplate template = base.LoadRowTemplate(dataListItem);
            
            // A direct cast; a null template skips all setup and is returned as is.
            BookingItemTemplate itemTemplate = (BookingItemTemplate)template;
            if (itemTemplate != null)
            {
                itemTemplate.IsCostCenterDeciderView = IsCostCenterDeciderView;
                itemTemplate.ShowRecipientInsteadOfRequestor = ShowRecipientInsteadOfRequestor;
                itemTemplate.ListClientID = servicesBookingItems.ClientID;

                // The row data comes from the DataRowView that the list binds each item to.
                DataRow additionalInfo = ((DataRowView)dataListItem.DataItem).Row;

                // prepare additional information about software
                int serviceType = ConvertHelper.ParseInt(additionalInfo["ServiceTypeValue"], -1);
                // Missing or unparsable values fall back to -1 or Guid.Empty, and either turns off
                // the extra-info branch that needs it.
                Guid computerID = ConvertHelper.ParseGuid(additionalInfo["TargetComputerID"], Guid.Empty);
                Guid softwareID = ConvertHelper.ParseGuid(additionalInfo["SoftwareID"], Guid.Empty);

                // Service type value 2, with both ids set and a non-empty usage set, turns on
                // software info. The flag is set even if no matching usage record is then found.
                if (serviceType == 2 && computerID != Guid.Empty && softwareID != Guid.Empty && _bookingsSoftwareInfo != null && _bookingsSoftwareInfo.Length != 0)
                {
                    itemTemplate.ShowSoftwareAdditionalInfo = true;
                    FillSoftwareAdditionalInfo(itemTemplate, _bookingsSoftwareInfo, computerID, softwareID);
                }

                // Service type value 1 gets hardware info only when its instance type equals the
                // computer type id.
                if (serviceType == 1)
                {
                    Guid instanceTypeId = ConvertHelper.ParseGuid(additionalInfo["InstanceTypeID"], Guid.Empty);
                    if (instanceTypeId == PortalConsts.ComputerTypeID)
                    {
                        FillHardwareAdditionalInfo(itemTemplate, additionalInfo);
                    }
                }
            }

            return template;
        }

        private void servicesBookingItems_DataBinding(object sender, EventArgs e)
        {
            PagedDataList pagedDataList = sender as PagedDataList;
            if (pagedDataList != null)
            {
                // Only a DataView source is handled; any other source leaves the previous usage
                // set in place.
                DataView dv = pagedDataList.DataSource as DataView;
                if (dv != null)
                {
                    DataTable dataTable = dv.Table;
                    // One helper call covers the whole table, so usage is fetched once per bind
                    // rather than once per row.
                    _bookingsSoftwareInfo = WorkplaceHelper.GetBookingsSoftwareInfo(dataTable);
                }
            }
        }

        private void servicesBookingItems_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            // Only the header item carries the selection buttons.
            if (e.Item.ItemType == ListItemType.Header)
            {
                InitHeaderButtons(e);
            }
        }

        #endregion Event Handlers 

        #region Methods (14) 

        private void InitHeaderButtons(DataListItemEventArgs e)
        {
            PortalButton btnReturnSelected = e.Item.FindControl("btnReturnSelected") as PortalButton;
            if (btnReturnSelected != null)
            {
                // With list client id "ctl00_list" and the flag false, this gives
                // "OnReturnSelected('ctl00_list', false);". ToLower turns the bool into a
                // JavaScript literal.
                btnReturnSelected.OnClientClick = string.Format("OnReturnSelected('{0}', {1});", servicesBookingItems.ClientID, IsCostCenterDeciderView.ToString().ToLower());
            }

            PortalButton btnRebookSelected = e.Item.FindControl("btnRebookSelected") as PortalButton;
            if (btnRebookSelected != null)
            {
                // Rebook is shown only in the decider view, so its script always passes true.
                btnRebookSelected.Visible = IsCostCenterDeciderView;
                if (btnRebookSelected.Visible)
                {
                    btnRebookSelected.OnClientClick = string.Format("OnRebookSelected('{0}', {1});", servicesBookingItems.ClientID, IsCostCenterDeciderView.ToString().ToLower());
                }
            }
        }

        private void FillSoftwareAdditionalInfo(BookingItemTemplate itemTemplate, SoftwareUsage[] bookingsSoftwareUsage, Guid computerId, Guid softwareId)
        {
                if (bookingsSoftwareUsage != null && bookingsSoftwareUsage.Length != 0)
                {
                    // Takes the first record matching both the software id and the computer id;
                    // any later duplicates are ignored.
                    var softwareUsage = bookingsSoftwareUsage.FirstOrDefault(su => su.SoftwareId == softwareId && su.ComputerId == computerId);
                    if (softwareUsage != null) 
                    {
                        itemTemplate.SoftwareLastUsage = softwareUsage.LastUsage;
                        itemTemplate.SoftwareOverallUsage = softwareUsage.OverallUsage;
                        itemTemplate.SoftwareEffectiveUsage = softwareUsage.EffectiveUsage;
                    }
                }

        }

        private void FillHardwareAdditionalInfo(BookingItemTemplate itemTemplate, DataRow additionalInfo)
        {
            if (additionalInfo == null) return;
            
            itemTemplate.ShowHardwareAdditionalInfo = true;
            // Non-DateTime values, such as DBNull, become an empty string.
            itemTemplate.HardwareLastLogon = DateTimeObjToString(additionalInfo["ComputerLogonDate"]);
        }

        private static string DateTimeObjToString(object x)
        {
            if (x is DateTime)
                return ((DateTime) x).UTCtoLocalTime().ToString();

            return String.Empty;
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return servicesBookingItems;
        }

        protected override string GetAdditionalColumns()
        {
            return WorkplaceHelper.GetServiceBookingsListAdditionalColumns();
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // Orders by service name ascending, given as a name and direction pair.
            selectParams.OrderByArray = new string[] { "ServiceName", "ASC" };
            base.InitSelectParams(selectParams);
        }

        protected override IDataBoundData GetDataFromService(string whereExpression)
        {
            // The same ordering, sent to the REST call as one comma-separated string.
            string orderBy = "ServiceName, ASC";
            // The page index comes from the list's current page and the page size from
            // SelectParams.ItemsCount. Costs are requested in the current user's currency.
            BookingsResponseInfo bookings = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
                svc => svc.GetBookings(new BookingsRequestInfo
                {
                    WhereExpression= whereExpression,
                    CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                    PageIndex = DataBoundControl.CurrentPage,
                    PageSize = SelectParams.ItemsCount,
                    LoadChildren = true,
                    UseCatalogFromBookingOrRecipient = true,
                    OrderBy = orderBy
                }));

            // A null response falls back to the base fetch with the same where expression.
            // Otherwise the bookings become a table, with the service's total count kept for
            // paging.
            return (bookings != null) ?
                    new DataBoundUserControlData
                    {
                        Data = DataTableConverters.ServiceBookingListTableConverter.ConvertToDataTable(bookings.Bookings),
                        TotalCount = bookings.TotalCount 
                    } 
                    :
                    base.GetDataFromService(whereExpression);           
        }

        #endregion Methods

        /// <summary>
        /// Backing field for ShowRecipientInsteadOfRequestor, false by default.
        /// </summary>
        private bool _showRecipientInsteadOfRequestor = false;
    }
}
