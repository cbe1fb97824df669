/*
 * Renders the detail view of one catalog service, or of a booked service when a BookingID is in
 * the query string, inside a portal page. GetDataFromService fetches the data either from the
 * order REST service for a booking tree or from the catalog service, choosing a child service when
 * ParentServiceID is given. That path also fills serviceSetDetails.CombinedServiceInfo and the
 * required-services table. BindData then keeps the first row in _serviceInfoRow, which nearly
 * every property reads, getting default values when no row exists. OnLoad sets attachments and
 * unit counts; OnPreRender loads cart element pricing and exclusions before InitControls sets
 * visibility, buttons, costs, rating and lists. RegisterScripts hands client IDs and booking costs
 * to script, and the static Ajax method recalculates combined-service totals as selections change.
 */
namespace talnerex.Portal.UI.Pages.Catalog
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Ajax;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Components.DataTableConverters;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.ServiceManager.Client;
using talnerex.SPS.Config;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using SPSArticleState = talnerex.SPS.Contracts.Portal.DataContracts.ArticleState;
using SelfServiceObjectState = talnerex.SPS.Contracts.Portal.DataContracts.ArticleState;

/// <summary>
/// Detail control bound to a single service row; most display properties are thin readers over
/// _serviceInfoRow, so they only give meaningful values after BindData has run and before
/// rendering.
/// </summary>
public class ServiceDetailsItems : DataBoundUserControl
{
    /// <summary>
    /// Read once per control instance from the global catalog configuration; when ordering rating
    /// is disabled, InitRateControl leaves the rating elements exactly as the markup defines them.
    /// </summary>
    private readonly bool _isRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating;
    /// <summary>
    /// Filled in OnPreRender through GetExclusions and stays null when there are no
    /// combined-service IDs; HasExcludingServices treats null and an empty table the same way.
    /// </summary>
    private DataTable _excludingServicesDataTable = null;
    /// <summary>
    /// Filled only on the catalog (non-booking) path of GetDataFromService by
    /// InitRequiredServicesTable, so in booking view it stays null and the requirements row is
    /// hidden.
    /// </summary>
    private DataTable _requiredServicesDataTable = null;
    protected talnerex.Portal.UI.UserControls.FrameDescription FrameSSPDescription;
    /// <summary>
    /// First row of the bound data; null when nothing was bound, in which case GetDataItemValue and
    /// GetServiceProperty return defaults instead of throwing.
    /// </summary>
    private DataRow _serviceInfoRow;
    /// <summary>
    /// Set only when the shopping-cart element lookup returns exactly one row; otherwise null,
    /// which turns ShowElementPricingType off.
    /// </summary>
    private DataRow _serviceElementInfo;
    public UserControls.CatalogPopups catalogPopups;
    protected DataList exclusionsList;
    protected DataList requirementsList;
    protected PortalButton btnBack;
    protected PortalButton btnRemove;
    protected PortalButton btnUpdate;
    protected PortalButton btnAddToCart;
    protected System.Web.UI.WebControls.Image serviceImage;
    protected HtmlTableCell buttonsCell;
    protected HtmlTableRow serviceTypeTr;
    protected HtmlTableRow listSpacerTr;
    protected HtmlTableRow excludingServicesTr;
    protected HtmlTableRow requiredServicesTr;
    protected HtmlTableRow additionalServicesTr;
    protected HtmlTableRow buttonsTr;
    protected HtmlTable serviceDetailsTable;
    protected HtmlTableRow TotalPurchaseAndOneTimeCostsTr;
    protected HtmlTableRow TotalInstallationCostsTr;
    protected HtmlTableRow TotalRecurringCostsInOneYearTr;
    protected HtmlTableRow MonthlyRecurringCostsTr;
    protected HtmlTableRow QuarterlyRecurringCostsTr;
    protected HtmlTableRow SemiAnnualRecurringCostsTr;
    protected HtmlTableRow AnnualRecurringCostsTr;
    protected HtmlTableCell TotalPurchaseAndOneTimeCostsCell;
    protected HtmlTableCell TotalInstallationCostsCell;
    protected HtmlTableCell TotalRecurringCostsInOneYearCell;
    protected HtmlTableCell MonthlyRecurringCostsCell;
    protected HtmlTableCell QuarterlyRecurringCostsCell;
    protected HtmlTableCell SemiAnnualRecurringCostsCell;
    protected HtmlTableCell AnnualRecurringCostsCell;
    protected HtmlTableCell TotalCostsCell;
    protected HtmlTableRow DeliveryTimeTr;
    protected HtmlTableCell DeliveryTime;
    protected HtmlTable costsTable;
    /// <summary>
    /// Its CombinedServiceInfo is assigned during data loading and is read later by the price
    /// label, the costs table and the exclusion lookup, so those reads depend on GetDataFromService
    /// having run first.
    /// </summary>
    protected ServiceSetDetails serviceSetDetails;
    protected HtmlTableRow costsTopSpacerTr;
    protected HtmlTableCell ImageContainerCell;
    protected HtmlGenericControl divRatingCount;
    protected HtmlGenericControl divAvgRate;
    protected HtmlGenericControl divRatings;
    protected talnerex.SPS.WebUI.Components.Controls.Rating rateControl;
    protected AttachmentsList attachmentsList;
    protected HtmlTableRow attachmentsPlaceHolder;
    private string _serviceName;
    private string _serviceDescription;
    /// <summary>
    /// Guid.Empty doubles as "not parsed yet", so a missing or invalid CategoryID query value is
    /// parsed again on every read.
    /// </summary>
    private Guid _categoryID = Guid.Empty;
    /// <summary>
    /// ViewState keys under which the ID and button-section properties keep their values across
    /// postbacks.
    /// </summary>
    private string _showSectionWithButtonsViewStateKey = "ShowSectionWithButtons";
    private string _serviceIdViewStateKey = "ServiceID";
    private string _parentServiceIdViewStateKey = "ParentServiceID";
    private string _serviceGroupIdViewStateKey = "ServiceGroupID";

    /// <summary>
    /// When true, InitButtons hides the add-to-cart button whatever the service status.
    /// </summary>
    public bool IsPreviewMode { get; set; }

    internal Guid PreviewUser { get; set; }

    protected DataTable ExcludingServicesDataTable
    {
        get { return _excludingServicesDataTable; }
    }

    protected DataTable RequiredServicesDataTable
    {
        get { return _requiredServicesDataTable; }
    }

    protected override Guid ObjectClassId
    {
        get { return PortalConsts.ServiceClassBaseID; }
    }

    public override HtmlTable MainTableControl
    {
        get { return this.serviceDetailsTable; }
    }

    /// <summary>
    /// Lazily parsed from the query string; used only to carry the category into service links
    /// built by GetServiceUrl.
    /// </summary>
    public Guid CategoryID
    {
        get
        {
            if (_categoryID == Guid.Empty)
            {
                _categoryID = ConvertHelper.ParseGuid(this.Request["CategoryID"], Guid.Empty);
            }

            return _categoryID;
        }
    }

    /// <summary>
    /// Read from the query string on every access; a non-empty value switches InitButtons into
    /// update/remove mode and makes LoadServiceElementData query element pricing.
    /// </summary>
    public Guid ShoppingCartItemId
    {
        get { return ConvertHelper.ParseGuid(this.Request["ShoppingCartItemID"], Guid.Empty); }
    }

    /// <summary>
    /// A non-empty value makes GetDataFromService load bookings instead of catalog details and
    /// suppresses the "From" price prefix.
    /// </summary>
    public Guid BookingId
    {
        get { return ConvertHelper.ParseGuid(this.Request["BookingID"], Guid.Empty); }
    }

    public Guid ParentShoppingCartItemId
    {
        get { return ConvertHelper.ParseGuid(this.Request["ParentShoppingCartItemID"], Guid.Empty); }
    }

    /// <summary>
    /// Falls back to Guid.Empty when the hosting page is not a BasePage, so links are still built
    /// but without a tab.
    /// </summary>
    public Guid TabulatorId
    {
        get
        {
            var basePageRef = this.Page as BasePage;
            return basePageRef != null ? basePageRef.TabulatorId : Guid.Empty;
        }
    }

    /// <summary>
    /// False unless the query string holds a value that parses as true; when true the remove button
    /// is hidden.
    /// </summary>
    public bool DisabledRemoveItem
    {
        get { return ConvertHelper.ParseBool(this.Request["DisabledRemoveItem"], false); }
    }

    /// <summary>
    /// Global switch read on each access; when false, prices, fee lines and the costs table are all
    /// suppressed.
    /// </summary>
    protected bool ShowPrices
    {
        get { return (GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration).ShowPrices; }
    }

    /// <summary>
    /// True when the bound row has a non-empty service type display value; drives serviceTypeTr
    /// visibility.
    /// </summary>
    public bool ShowType
    {
        get
        {
            return !String.IsNullOrEmpty(GetServiceProperty("ServiceTypeDisplay"));
        }
    }

    public override Control ButtonsContainer
    {
        get { return this.buttonsCell; }
    }

    public override PortalButton BackButton
    {
        get { return this.btnBack; }
    }

    /// <summary>
    /// The default of true is written into ViewState on the first read, so the value survives
    /// postbacks even when nobody sets it.
    /// </summary>
    public bool ShowSectionWithButtons
    {
        get
        {
            if (this.ViewState[_showSectionWithButtonsViewStateKey] == null)
            {
                this.ViewState[_showSectionWithButtonsViewStateKey] = true;
            }

            return (bool)this.ViewState[_showSectionWithButtonsViewStateKey];
        }
        set
        {
            this.ViewState[_showSectionWithButtonsViewStateKey] = value;
        }
    }

    /// <summary>
    /// Built from the HTML-encoded SSPName plus a prefix checked in the order set, bundle,
    /// configuration group, where the first match wins. For example, a set named Laptop becomes the
    /// "Set" page string, a space, then "Laptop". Because the cache test is IsNullOrEmpty, an empty
    /// result is computed again on every read, and assigning an empty string through the setter
    /// also causes a recompute.
    /// </summary>
    public string ServiceName
    {
        get
        {
            if (string.IsNullOrEmpty(_serviceName))
            {
                _serviceName = this.GetServiceProperty("SSPName");
                string prefix = string.Empty;

                if (IsServiceSet)
                {
                    prefix = this.ServiceSetPrefix;
                }
                else if (IsServiceBundle)
                {
                    prefix = this.ServiceBundlePrefix;
                }
                else if (IsConfigurationGroup)
                {
                    prefix = this.ConfigurationGroupPrefix;
                }

                if (!string.IsNullOrEmpty(prefix))
                {
                    _serviceName = string.Format("{0} {1}", prefix, _serviceName);
                }
            }

            return _serviceName;
        }

        set
        {
            _serviceName = value;
        }
    }

    /// <summary>
    /// Read without HTML encoding because the value is HTML and is placed as-is into
    /// FrameSSPDescription after UIHelper.FixUrlTarget.
    /// </summary>
    public string ServiceDescription
    {
        get
        {
            if (string.IsNullOrEmpty(this._serviceDescription))
            {
                _serviceDescription = this.GetServiceProperty("SSPDescriptionHTML", false);
            }

            return this._serviceDescription;
        }

        set
        {
            this._serviceDescription = value;
        }
    }

    /// <summary>
    /// On the first read the query string value is copied into ViewState, and later reads,
    /// including postbacks, use the stored value even if the query changes. A missing or non-GUID
    /// value stores Guid.Empty, which BuildWhereExpression still uses.
    /// </summary>
    public Guid ServiceID
    {
        get
        {
            if (this.ViewState[_serviceIdViewStateKey] == null)
            {
                if (!String.IsNullOrEmpty(this.Request["ServiceID"]) && ConvertHelper.IsGuid(this.Request["ServiceID"]))
                {
                    this.ViewState[_serviceIdViewStateKey] = new Guid(this.Request["ServiceID"]);
                }
                else
                {
                    this.ViewState[_serviceIdViewStateKey] = Guid.Empty;
                }
            }

            return (Guid)this.ViewState[_serviceIdViewStateKey];
        }

        set
        {
            this.ViewState[_serviceIdViewStateKey] = value;
        }
    }

    /// <summary>
    /// Same capture-once pattern as ServiceID; a non-empty value tells GetDataFromService to fetch
    /// the parent's details and pick this service among its children.
    /// </summary>
    public Guid ParentServiceID
    {
        get
        {
            if (this.ViewState[_parentServiceIdViewStateKey] == null)
            {
                if (!String.IsNullOrEmpty(this.Request["ParentServiceID"]) && ConvertHelper.IsGuid(this.Request["ParentServiceID"]))
                {
                    this.ViewState[_parentServiceIdViewStateKey] = new Guid(this.Request["ParentServiceID"]);
                }
                else
                {
                    this.ViewState[_parentServiceIdViewStateKey] = Guid.Empty;
                }
            }

            return (Guid)this.ViewState[_parentServiceIdViewStateKey];
        }

        set
        {
            this.ViewState[_parentServiceIdViewStateKey] = value;
        }
    }

    /// <summary>
    /// Same capture-once pattern; used together with ServiceID to pick the matching child of the
    /// parent service.
    /// </summary>
    public Guid ServiceGroupID
    {
        get
        {
            if (this.ViewState[_serviceGroupIdViewStateKey] == null)
            {
                if (!String.IsNullOrEmpty(this.Request["ServiceGroupID"]) && ConvertHelper.IsGuid(this.Request["ServiceGroupID"]))
                {
                    this.ViewState[_serviceGroupIdViewStateKey] = new Guid(this.Request["ServiceGroupID"]);
                }
                else
                {
                    this.ViewState[_serviceGroupIdViewStateKey] = Guid.Empty;
                }
            }

            return (Guid)this.ViewState[_serviceGroupIdViewStateKey];
        }

        set
        {
            this.ViewState[_serviceGroupIdViewStateKey] = value;
        }
    }

    protected string ServiceSetPrefix
    {
        get { return this.GetPageString("Set"); }
    }

    protected string ServiceBundlePrefix
    {
        get { return this.GetPageString("ServiceBundlePrefix"); }
    }

    protected string ConfigurationGroupPrefix
    {
        get { return this.GetPageString("ConfigurationGroupPrefix"); }
    }

    /// <summary>
    /// Each type flag is true when its row column holds a non-empty Guid; with no bound row all
    /// three flags are false.
    /// </summary>
    public bool IsServiceSet
    {
        get { return this.GetDataItemValue<Guid>("UsedInTypeSPSArticleTypeGroup") != Guid.Empty; }
    }

    public bool IsServiceBundle
    {
        get { return this.GetDataItemValue<Guid>("UsedInTypeSVCServiceTypeBundle") != Guid.Empty; }
    }

    public bool IsConfigurationGroup
    {
        get { return this.GetDataItemValue<Guid>("UsedInTypeSVCServiceTypeConfigGroup") != Guid.Empty; }
    }

    public string ServiceCatalogCurrencySymbol
    {
        get { return GetDataItemValue<string>("ServiceCatalogCurrencySymbol"); }
    }

    public Guid ServiceCatalogCurrencyId
    {
        get { return GetDataItemValue<Guid>("ServiceCatalogCurrencyId"); }
    }

    public string AdditionalServiceCatalogCurrencySymbol
    {
        get { return GetDataItemValue<string>("AdditionalServiceCatalogCurrencySymbol"); }
    }

    public Guid AdditionalServiceCatalogCurrencyId
    {
        get { return GetDataItemValue<Guid>("AdditionalServiceCatalogCurrencyId"); }
    }

    /// <summary>
    /// True for any of the three combined kinds; drives the "From" prefix, the cart script function
    /// and the costs table.
    /// </summary>
    public bool IsCombinedService
    {
        get { return this.IsServiceBundle || this.IsConfigurationGroup || this.IsServiceSet; }
    }

    /// <summary>
    /// Gives "Method" or, for a recurring payment with a cycle, "Method, Cycle"; empty when the
    /// method display is empty. Both parts come through GetDataItemValue and are therefore already
    /// HTML-encoded.
    /// </summary>
    protected string PaymentDisplayString
    {
        get
        {
            string result = string.Empty;
            PaymentMethod method = this.GetDataItemValue<PaymentMethod>("PaymentMethod");
            string paymentMethod = this.GetDataItemValue("PaymentMethodDisplay");
            if (!string.IsNullOrEmpty(paymentMethod))
            {
                result = paymentMethod;
                if (method == PaymentMethod.Recurring)
                {
                    string paymentCycle = this.GetDataItemValue("PaymentCycleDisplay");
                    if (!string.IsNullOrEmpty(paymentCycle))
                    {
                        result = string.Format("{0}, {1}", paymentMethod, paymentCycle);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Parenthesised variant for list rows: for example "(Recurring, Monthly)" for a recurring
    /// payment, or "(One time)" otherwise. The three columns are read by direct cast, so the row
    /// must contain them with non-null values, and encoding happens once, after formatting.
    /// </summary>
    protected string GetPaymentDisplayString(DataRow dataRow)
    {
        string result = string.Empty;
        if (dataRow != null)
        {
            PaymentMethod method = (PaymentMethod)dataRow["PaymentMethod"];
            string paymentMethod = (string)dataRow["PaymentMethodDisplay"];
            if (!string.IsNullOrEmpty(paymentMethod))
            {
                result = paymentMethod;
                if (method == PaymentMethod.Recurring)
                {
                    string paymentCycle = (string)dataRow["PaymentCycleDisplay"];
                    if (!string.IsNullOrEmpty(paymentCycle))
                    {
                        result = string.Format("({0}, {1})", paymentMethod, paymentCycle);
                    }
                }
                else
                {
                    result = "(" + result + ")";
                }
            }
        }

        return result.HtmlEncode();
    }

    /// <summary>
    /// Empty unless prices are shown and an installation charge applies. SingleTime formats
    /// AdditionalInstallationCharge through the FeeOnce page string. ViaAdditionalService
    /// multiplies unit cost by count, for example 25 × 2 = 50, and passes the payment text, with
    /// the cycle appended when recurring, to FeeRecurrent.
    /// </summary>
    protected string InstallationChargeString
    {
        get
        {
            string result = string.Empty;
            InstallationCharge charge = this.GetDataItemValue<InstallationCharge>("InstallationCharge");
            if (this.ShowPrices && charge != InstallationCharge.None)
            {
                switch (charge)
                {
                    case InstallationCharge.None:
                        break;

                    case InstallationCharge.SingleTime:
                        decimal amount = this.GetDataItemValue<decimal>("AdditionalInstallationCharge");
                        string currencySymbol = this.GetDataItemValue<string>("ServiceCatalogCurrencySymbol");
                        Guid currencyId = this.GetDataItemValue<Guid>("ServiceCatalogCurrencyId");
                        result = GetPageString("FeeOnce", DataHelper.FormatPrice(amount, currencyId));
                        break;

                    case InstallationCharge.ViaAdditionalService:
                        decimal singleCost = this.GetDataItemValue<decimal>("AdditionalServiceInstallationAmount");
                        int count = this.GetDataItemValue<int>("AmountInstallation");
                        decimal cost = singleCost * count;
                        PaymentMethod paymentMethod = this.GetDataItemValue<PaymentMethod>("AdditionalInstallationServicePaymentMethod");
                        string paymentString = this.GetDataItemValue("AdditionalInstallationServicePaymentMethodDisplay");
                        string paymentCycleString = this.GetDataItemValue("AdditionalInstallationServicePaymentCycleDisplay");
                        if (paymentMethod == PaymentMethod.Recurring)
                        {
                            paymentString += String.Format(", {0}", paymentCycleString);
                        }

                        string currencySymbolCost = this.GetDataItemValue<string>("AdditionalServiceCatalogCurrencySymbol");
                        Guid currencyIdCost = this.GetDataItemValue<Guid>("AdditionalServiceCatalogCurrencyId");
                        result = GetPageString("FeeRecurrent", DataHelper.FormatPrice(cost, currencyIdCost), paymentString);
                        break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Gives the "From" page string only for a combined service that has priced children and is not
    /// shown from a booking.
    /// </summary>
    protected string CombinedServicePricePrefix
    {
        get
        {
            return this.IsCombinedService && this.serviceSetDetails.HasServicesWithPrice && this.BookingId == Guid.Empty ? this.GetPageString("From") : string.Empty;
        }
    }

    /// <summary>
    /// A subscription is forced to amount 0, so its label appears only when a combined service has
    /// priced children. For example, a simple subscription service gives an empty string, while a
    /// combined subscription with priced children shows a zero price formatted in the catalog
    /// currency.
    /// </summary>
    protected string PriceString
    {
        get
        {
            decimal amount = DataHelper.GetRowValue<decimal>(this._serviceInfoRow, "Amount");
            string currencySymbol = DataHelper.GetRowValue<string>(this._serviceInfoRow, "ServiceCatalogCurrencySymbol");
            Guid currencyId = DataHelper.GetRowValue<Guid>(this._serviceInfoRow, "ServiceCatalogCurrencyId");
            PaymentMethod paymentMethod = DataHelper.GetRowValue<PaymentMethod>(this._serviceInfoRow, "PaymentMethod");
            if (paymentMethod == PaymentMethod.Subscription)
            {
                amount = 0;
            }

            bool requiresPriceLabel = false;

            if (this.ShowPrices)
            {
                if (amount > 0 || (IsCombinedService && this.serviceSetDetails.HasServicesWithPrice))
                {
                    requiresPriceLabel = true;
                }
            }

            return requiresPriceLabel ? DataHelper.FormatPrice(amount, currencyId) : string.Empty;
        }
    }

    /// <summary>
    /// False for a null table as well as an empty one, so callers need not know whether
    /// GetExclusions ran.
    /// </summary>
    protected bool HasExcludingServices
    {
        get { return _excludingServicesDataTable != null && _excludingServicesDataTable.Rows.Count > 0; }
    }

    protected bool HasRequiredServices
    {
        get { return _requiredServicesDataTable != null && _requiredServicesDataTable.Rows.Count > 0; }
    }

    protected decimal AdditionalInstallationCharge
    {
        get { return GetDataItemValue<decimal>("AdditionalInstallationCharge"); }
    }

    protected InstallationCharge ServiceInstallationCharge
    {
        get { return GetDataItemValue<InstallationCharge>("InstallationCharge"); }
    }

    protected InstallationCharge ServiceUninstallationCharge
    {
        get { return GetDataItemValue<InstallationCharge>("UninstallationCharge"); }
    }

    /// <summary>
    /// A count above zero means an additional installation service is attached; the fee lines use
    /// this to decide whether to render.
    /// </summary>
    protected bool HasAdditionalInstallService
    {
        get { return GetDataItemValue<int>("AmountInstallation") > 0; }
    }

    protected bool HasAdditionalUninstallService
    {
        get { return GetDataItemValue<int>("AmountUninstallation") > 0; }
    }

    protected decimal AdditionalUnInstallationCharge
    {
        get { return GetDataItemValue<decimal>("AdditionalUninstallationCharge"); }
    }

    /// <summary>
    /// Requires at least one charge mode other than None, and also a positive fee or a positive
    /// service count. For example, installation None, uninstallation SingleTime and
    /// AdditionalUninstallationCharge 10 gives true.
    /// </summary>
    protected bool HasAdditionalInstallUninstall
    {
        get
        {
            return ((ServiceInstallationCharge != InstallationCharge.None || ServiceUninstallationCharge != InstallationCharge.None) && ((AdditionalInstallationCharge > 0M) || HasAdditionalInstallService || (AdditionalUnInstallationCharge > 0M) || HasAdditionalUninstallService));
        }
    }

    /// <summary>
    /// Gathers the installation-service columns into InstallationServiceParams. The service name
    /// becomes a link only when GetAllowedServicesTable finds that service active and visible to
    /// the current order recipient.
    /// </summary>
    protected string InstallationServiceString
    {
        get
        {
            int amountInstallation = GetDataItemValue<int>("AmountInstallation");
            Guid addInstallServiceID = GetDataItemValue<Guid>("AdditionalInstallationServiceID");
            string addInstallServiceName = GetDataItemValue("AdditionalInstallationServiceName");
            decimal addInstallServiceAmount = GetDataItemValue<decimal>("AdditionalInstallationServiceAmount");
            string addInstallServicePaymentMethodDisplay = GetDataItemValue("AdditionalInstallationServicePaymentMethodDisplay");
            string addInstallServicePaymentCycleDisplay = GetDataItemValue("AdditionalInstallationServicePaymentCycleDisplay");
            PaymentMethod paymentMethod = GetDataItemValue<PaymentMethod>("AdditionalInstallationServicePaymentMethod");
            var installationServiceParams = new InstallationServiceParams(amountInstallation, addInstallServiceID, addInstallServiceName, addInstallServiceAmount,
                addInstallServicePaymentMethodDisplay, addInstallServicePaymentCycleDisplay, paymentMethod);

            installationServiceParams.CurrencySymbol = GetDataItemValue("AdditionalServiceCatalogCurrencySymbol");
            installationServiceParams.CurrencyId = GetDataItemValue<Guid>("AdditionalServiceCatalogCurrencyId");
            DataTable dataTable = this.GetAllowedServicesTable(addInstallServiceID);
            return GetInstallationServiceString(installationServiceParams, dataTable.Rows.Count > 0);
        }
    }

    /// <summary>
    /// Mirrors InstallationServiceString for uninstallation, but takes its currency from the
    /// separate AdditionalUninstallServiceCatalog columns.
    /// </summary>
    protected string UninstallationServiceString
    {
        get
        {
            int amountInstallation = GetDataItemValue<int>("AmountUninstallation");
            Guid addInstallServiceID = GetDataItemValue<Guid>("AdditionalUninstallationServiceID");
            string addInstallServiceName = GetDataItemValue("AdditionalUninstallationServiceName");
            decimal addInstallServiceAmount = GetDataItemValue<decimal>("AdditionalUninstallationServiceAmount");
            string addInstallServicePaymentMethodDisplay = GetDataItemValue("AdditionalUninstallationServicePaymentMethodDisplay");
            string addInstallServicePaymentCycleDisplay = GetDataItemValue("AdditionalUninstallationServicePaymentCycleDisplay");
            PaymentMethod paymentMethod = GetDataItemValue<PaymentMethod>("AdditionalUninstallationServicePaymentMethod");

            var installationServiceParams = new InstallationServiceParams(amountInstallation,
                                                        addInstallServiceID,
                                                        addInstallServiceName,
                                                        addInstallServiceAmount,
                                                        addInstallServicePaymentMethodDisplay,
                                                        addInstallServicePaymentCycleDisplay,
                                                        paymentMethod);
            installationServiceParams.CurrencySymbol = GetDataItemValue("AdditionalUninstallServiceCatalogCurrencySymbol");
            installationServiceParams.CurrencyId = GetDataItemValue<Guid>("AdditionalUninstallServiceCatalogCurrencyId");
            DataTable dataTable = this.GetAllowedServicesTable(addInstallServiceID);
            return GetInstallationServiceString(installationServiceParams, dataTable.Rows.Count > 0);
        }
    }

    /// <summary>
    /// True only when cart element info was loaded and its PriceType is something other than 30.
    /// </summary>
    protected bool ShowElementPricingType
    {
        get { return this._serviceElementInfo != null && DataHelper.GetRowValue<int>(this._serviceElementInfo, "PriceType") != 30; }
    }

    /// <summary>
    /// Null is turned into an empty string before encoding, so a missing element row renders as
    /// nothing.
    /// </summary>
    protected string ElementPricingTypeDisplayString
    {
        get { return (DataHelper.GetRowValue(this._serviceElementInfo, "PriceTypeString") ?? string.Empty).HtmlEncode(); }
    }

    /// <summary>
    /// Empty when PriceType is 10 or the additional charge is zero; otherwise the charge is
    /// formatted in the service catalog currency taken from the main row.
    /// </summary>
    protected string ElementPricingAmount
    {
        get
        {
            decimal amount = DataHelper.GetRowValue<decimal>(this._serviceElementInfo, "AdditionalCharge");
            string currencySymbol = GetDataItemValue<string>("ServiceCatalogCurrencySymbol");
            Guid currencyId = GetDataItemValue<Guid>("ServiceCatalogCurrencyId");
            int priceType = DataHelper.GetRowValue<int>(this._serviceElementInfo, "PriceType");
            return priceType == 10 || amount == 0 ? string.Empty : DataHelper.FormatPrice(amount, currencyId);
        }
    }

    /// <summary>
    /// Reads the column spelled AvailabeToUser; any non-zero value counts as available, and with no
    /// bound row it is false.
    /// </summary>
    protected bool AvailableToUser
    {
        get
        {
            int availabilityCheck = this.GetDataItemValue<int>("AvailabeToUser");
            return (availabilityCheck != 0);
        }
    }

    /// <summary>
    /// Set by LoadAvailableUnitsCount during OnLoad from either the asset count or the remaining
    /// software licence count.
    /// </summary>
    protected int AvailableUnits { get; set; }

    protected bool IsStockOrSoftwareLinked { get; set; }

    #region Get Data

    /// <summary>
    /// Hook for subclasses; the null returned here passes unchanged through GetAdditionalColumns to
    /// the base data load.
    /// </summary>
    protected virtual string GetServicesAdditionalColumns()
    {
        return null;
    }

    /// <summary>
    /// Filter on the service ID in the data engine's query syntax; GetWhereExpression returns it to
    /// the base class.
    /// </summary>
    protected virtual string BuildWhereExpression()
    {
        return string.Format("ID = '{0}'", this.ServiceID);
    }

    /// <summary>
    /// Returns an empty string when no row is bound or the name is empty; values are HTML-encoded
    /// unless the caller passes false, as ServiceDescription does.
    /// </summary>
    protected string GetServiceProperty(string propertyName, bool htmlEncode = true)
    {
        string result = string.Empty;
        if (_serviceInfoRow != null && !String.IsNullOrEmpty(propertyName))
        {
            result = ConvertHelper.ParseString(_serviceInfoRow[propertyName], string.Empty);

            if(htmlEncode)
                result = result.HtmlEncode();
        }

        return result;
    }
    #endregion

    #region Presentation

    /// <summary>
    /// Virtual so a derived control can change how exclusions are bound; called by InitControls
    /// only when rows exist.
    /// </summary>
    protected virtual void ExclusionsDataBind()
    {
        this.exclusionsList.DataSource = this.ExcludingServicesDataTable;
        this.exclusionsList.DataBind();
    }

    /// <summary>
    /// Virtual counterpart for requirements, likewise bound only when HasRequiredServices is true.
    /// </summary>
    protected virtual void RequirementsDataBind()
    {
        this.requirementsList.DataSource = this.RequiredServicesDataTable;
        this.requirementsList.DataBind();
    }
    #endregion

    #region Events

    /// <summary>
    /// Element info and exclusions must be loaded before InitControls, because InitButtons and
    /// InitRowsVisibility read HasExcludingServices. Exclusions in turn need CombinedServiceInfo,
    /// which is set while the data is fetched.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        LoadServiceElementData();

        LoadRequiredExclusionsData();

        this.InitControls();

        attachmentsPlaceHolder.Visible = !this.attachmentsList.IsEmpty;

        this.FrameSSPDescription.Html = string.IsNullOrEmpty(this.ServiceDescription) ? string.Empty : UIHelper.FixUrlTarget(this.ServiceDescription);
    }

    /// <summary>
    /// Runs only for items opened from the shopping cart. It looks for the group-article link whose
    /// parent service matches the cart item's parent and whose article is the current service. Zero
    /// or several matching rows leave _serviceElementInfo null.
    /// </summary>
    private void LoadServiceElementData()
    {
        if (this.ShoppingCartItemId != Guid.Empty)
        {
            string selectChildWhereExpression = string.Format(@"EXISTS(SUBQUERY(SVCShoppingCartClassItem AS SCI, SCI.ID,
							base.[Expression-ObjectID] = SCI.ParentItem.Service.[Expression-ObjectID]
							AND SCI.ID = '{0}'))
						AND Article.ID = '{1}'",
                  this.ShoppingCartItemId, this.ServiceID);
            DataTable elementInfoData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"),
                "PriceType, PriceType.DisplayString AS PriceTypeString, AdditionalCharge, Article.PaymentMethod AS PaymentMethod",
                selectChildWhereExpression);

            if (elementInfoData.Rows.Count == 1)
            {
                this._serviceElementInfo = elementInfoData.Rows[0];
            }
        }
    }

    /// <summary>
    /// Only exclusions are loaded here; required services were already built while the data was
    /// fetched.
    /// </summary>
    private void LoadRequiredExclusionsData()
    {
        this._excludingServicesDataTable = this.GetExclusions();
    }

    /// <summary>
    /// Encodes by default, so text from this overload can be placed into markup directly; pass
    /// false to get the raw value.
    /// </summary>
    protected string GetDataItemValue(string fieldName, bool htmlEncode = true)
    {
        string result = this.GetDataItemValue<string>(fieldName);
        return htmlEncode ? result.HtmlEncode() : result;
    }

    /// <summary>
    /// With no bound row this yields default(T): Guid.Empty, 0, false or null.
    /// </summary>
    protected T GetDataItemValue<T>(string fieldName)
    {
        T result = default(T);

        if (this._serviceInfoRow != null)
        {
            result = DataHelper.GetRowValue<T>(this._serviceInfoRow, fieldName);
        }

        return result;
    }

    /// <summary>
    /// Adds CategoryID only when it is known, for example "CategoryID=&lt;guid&gt;", so the target
    /// page keeps the category context.
    /// </summary>
    private string GetServiceUrl(Guid serviceID)
    {
        List<string> queryStringParams = new List<string>();
        if (this.CategoryID != Guid.Empty)
        {
            queryStringParams.Add(string.Format("{0}={1}", "CategoryID", this.CategoryID));
        }

        return CatalogHelper.GetServiceDetailsUrl(this.Page, serviceID, this.TabulatorId, string.Join("&", queryStringParams.ToArray()));
    }

    /// <summary>
    /// Returns at most the requested service, and only if it lies in the current recipient's
    /// portfolio audience and is in the Activated state; callers use a non-zero row count as
    /// permission to render a link.
    /// </summary>
    private DataTable GetAllowedServicesTable(Guid addInstallServiceID)
    {
        string whereClause = string.Format("ID = '{0}' AND {1} AND T(SPSCommonClassBase).State = {2} ", addInstallServiceID,
                                           CatalogExpressions.GetPortfolioAudienceWhereClause(SessionHelper.CurrentOrderRecipient, true), (int)SelfServiceObjectState.Activated);
        return FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, "ID", whereClause);
    }

    /// <summary>
    /// Produces, for example, "2 x &lt;a href=…&gt;Setup&lt;/a&gt; @ 50.00 (Recurring, Monthly)".
    /// The name comes from GetDataItemValue already HTML-encoded, and the price and payment part is
    /// appended only when prices are shown.
    /// </summary>
    private string GetInstallationServiceString(InstallationServiceParams installationServiceParams, bool createLink)
    {
        StringBuilder additionalInstallationServiceString = new StringBuilder();
        additionalInstallationServiceString.AppendFormat("{0} x ", installationServiceParams.AmountInstallation);
        if (createLink)
        {
            additionalInstallationServiceString.AppendFormat("<a href=\"{0}\">{1}</a>", GetServiceUrl(installationServiceParams.AddInstallServiceID),
                                                             installationServiceParams.AddInstallServiceName);
        }
        else
        {
            additionalInstallationServiceString.Append(installationServiceParams.AddInstallServiceName);
        }

        if (ShowPrices)
        {
            additionalInstallationServiceString.AppendFormat(" @ {0} ", DataHelper.FormatPrice(installationServiceParams.AddInstallServiceAmount,
                                                                       installationServiceParams.CurrencyId));

            if (installationServiceParams.PaymentMethod == PaymentMethod.Recurring)
            {
                additionalInstallationServiceString.AppendFormat("({0}, {1})",
                                                                 installationServiceParams.AddInstallServicePaymentMethodDisplay,
                                                                 installationServiceParams.AddInstallServicePaymentCycleDisplay);
            }
            else
            {
                additionalInstallationServiceString.AppendFormat("({0})", installationServiceParams.AddInstallServicePaymentMethodDisplay);
            }
        }
        return additionalInstallationServiceString.ToString();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Attachments are set only when the service row exists; ServiceID may match no article,
        // for example when it is Guid.Empty.
        var data = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "[Expression-ObjectID] as ObjectId, T(SPSCommonClassBase).TypeID as TypeId", String.Format("ID='{0}'", this.ServiceID));
        if (data != null && data.Rows.Count > 0)
        {
            this.attachmentsList.ObjectID = ConvertHelper.ParseGuid(data.Rows[0]["ObjectId"], Guid.Empty);
            this.attachmentsList.ObjectTypeID = ConvertHelper.ParseGuid(data.Rows[0]["TypeId"], Guid.Empty);
        }

        // Recomputed on every load, postbacks included, so the counts always reflect the current
        // asset and licence data.
        this.LoadAvailableUnitsCount();
    }

    /// <summary>
    /// Data-list handlers are attached before base initialisation so they are in place for any
    /// later binding. A non-empty ReloadShoppingCart value redirects at once to the cart page, and
    /// the rest of this request's lifecycle does not run.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        this.requirementsList.ItemDataBound += new DataListItemEventHandler(this.RequirementsListItemDataBound);
        this.exclusionsList.ItemDataBound += new DataListItemEventHandler(this.ExclusionsListItemDataBound);

        if (!string.IsNullOrEmpty(this.Request["ReloadShoppingCart"]))
        {
            this.Response.Redirect(this.ResolveUrl("~/Portal/Pages/Catalog/ShoppingCart.aspx"));
        }
        base.OnInit(e);
    }

    /// <summary>
    /// Registers this type with the Ajax library so client script can call
    /// UpdateCombinedServiceTotalCosts, includes the image and page scripts, and then writes the
    /// page-level variables.
    /// </summary>
    protected override void RegisterScripts()
    {
        base.RegisterScripts();

        Ajax.Utility.RegisterTypeForAjax(typeof(ServiceDetailsItems), this.Page);

        PageHelper.RegisterClientScriptInclude(this.Page, "~/Portal/Scripts/ImageUtility.js", PageHelper.GetScriptsVersion(this.Page));
        PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/Catalog/ServiceDetailsItems.js"));

        bool allowIdenticalInstancesForShoppingCart = (this.GetDataItemValue<int>("AllowIdenticalInstances") == 1);

        // Checked in the order bundle, configuration group, set, which is not the same as the
        // prefix order in ServiceName; a row flagged as more than one kind can therefore get
        // different answers.
        CombinedServiceType combinedServiceType = CombinedServiceType.SimpleService;

        if (this.IsServiceBundle)
        {
            combinedServiceType = CombinedServiceType.ServiceBundle;
        }
        else if (this.IsConfigurationGroup)
        {
            combinedServiceType = CombinedServiceType.ConfigurationGroup;
        }
        else if (this.IsServiceSet)
        {
            combinedServiceType = CombinedServiceType.ServiceSet;
        }

        // Chooses install, uninstall or repair costs by the order type of the first booking; other
        // order types, and the case with no bookings, send an empty cost object to the client.
        OrderCostsInfo bookingsCostsInfo = new OrderCostsInfo();
        if (this._bookingsResponse != null && this._bookingsResponse.Bookings.Any())
        {
            var selfServiceOrderType = (SelfServiceOrderType)this._bookingsResponse.Bookings[0].OrderType;
            switch (selfServiceOrderType)
            {
                case SelfServiceOrderType.New:
                    bookingsCostsInfo = this._bookingsResponse.InstallCosts;
                    break;

                case SelfServiceOrderType.Decommission:
                    bookingsCostsInfo = this._bookingsResponse.UninstallCosts;
                    break;

                case SelfServiceOrderType.Repair:
                    bookingsCostsInfo = this._bookingsResponse.RepairCosts;
                    break;

                default:
                    bookingsCostsInfo = new OrderCostsInfo();
                    break;
            }
        }
        // Each localised text is escaped on the server and unescaped in the browser, so quotes in
        // the text cannot break the script literal. Client IDs let the script fill the cost rows,
        // and the booking costs travel as a JSON string.
        string startupScriptContent = $@"var serviceImageControlID = '{this.ImageContainerCell.ClientID}'; var serviceImageAlt = unescape('{Microsoft.JScript.GlobalObject.escape(this.GetPageString("ServiceImageAlt"))}');
								var serviceAllowIdenticalInstances = {allowIdenticalInstancesForShoppingCart.ToString().ToLower()};
                                var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');
								
								var totalPurchaseAndOneTimeCostsTr = talnerex.DOM.getElement('{this.TotalPurchaseAndOneTimeCostsTr.ClientID}');
								var totalInstallationCostsTr = talnerex.DOM.getElement('{this.TotalInstallationCostsTr.ClientID}');
								var totalRecurringCostsInOneYearTr = talnerex.DOM.getElement('{this.TotalRecurringCostsInOneYearTr.ClientID}');
								var monthlyRecurringCostsTr = talnerex.DOM.getElement('{this.MonthlyRecurringCostsTr.ClientID}');
								var quarterlyRecurringCostsTr = talnerex.DOM.getElement('{this.QuarterlyRecurringCostsTr.ClientID}');
								var semiAnnualRecurringCostsTr = talnerex.DOM.getElement('{this.SemiAnnualRecurringCostsTr.ClientID}');
								var annualRecurringCostsTr = talnerex.DOM.getElement('{this.AnnualRecurringCostsTr.ClientID}');
								
								var totalPurchaseAndOneTimeCostsCell = talnerex.DOM.getElement('{this.TotalPurchaseAndOneTimeCostsCell.ClientID}');
								var totalInstallationCostsCell = talnerex.DOM.getElement('{this.TotalInstallationCostsCell.ClientID}');
								var totalRecurringCostsInOneYearCell = talnerex.DOM.getElement('{this.TotalRecurringCostsInOneYearCell.ClientID}');
								var monthlyRecurringCostsCell = talnerex.DOM.getElement('{this.MonthlyRecurringCostsCell.ClientID}');
								var quarterlyRecurringCostsCell = talnerex.DOM.getElement('{this.QuarterlyRecurringCostsCell.ClientID}');
								var semiAnnualRecurringCostsCell = talnerex.DOM.getElement('{this.SemiAnnualRecurringCostsCell.ClientID}');
								var annualRecurringCostsCell = talnerex.DOM.getElement('{this.AnnualRecurringCostsCell.ClientID}');
								var totalCostsCell = talnerex.DOM.getElement('{this.TotalCostsCell.ClientID}');
								var totalString = unescape('{Microsoft.JScript.GlobalObject.escape(this.GetPageString("Total"))}');
								var CombinedServiceTypeEnum = {PageHelper.ConvertEnumToJsObject<CombinedServiceType>()};
								var combinedServiceType = {(int)combinedServiceType};
								var bookingId = '{this.BookingId}';
								var bookingsCosts = unescape('{Microsoft.JScript.GlobalObject.escape(this.ConvertBookingsCostsToJson(bookingsCostsInfo))}'); var combinedParentSeviceId = '{this.ParentServiceID}';var serviceParentGroupId = '{this.ServiceGroupID}';";

        PageHelper.RegisterStartupJS(this.Page, "ServiceDetailsStartupJS", startupScriptContent);
    }

    /// <summary>
    /// Returns an empty string for a null cost object; otherwise the costs are formatted in the
    /// current user's currency and serialised to JSON.
    /// </summary>
    private string ConvertBookingsCostsToJson(OrderCostsInfo costsInfo)
    {
        string result = string.Empty;
        if (costsInfo != null)
        {
            var formattedBookingsCostInfo = new FormattedOrderCostsInfo(costsInfo, SessionHelper.CurrentUserCurrency.ID);
            DataContractJsonSerializer serializer = new DataContractJsonSerializer();
            result = serializer.ToJson(formattedBookingsCostInfo);
        }

        return result;
    }

    /// <summary>
    /// Requirement names become links only when IsUrlAllowed is true, which
    /// InitRequiredServicesTable sets for services that have a catalog. The price uses the row's
    /// own catalog currency, with missing values parsed to 0 and Guid.Empty.
    /// </summary>
    private void RequirementsListItemDataBound(object sender, DataListItemEventArgs e)
    {
        DataRow dataRow = ((DataRowView)e.Item.DataItem).Row;

        HtmlGenericControl mainDiv = e.Item.FindControl("mainDiv") as HtmlGenericControl;

        if (mainDiv != null)
        {
            Guid id = DataHelper.GetRowValue<Guid>(dataRow, "ID");
            bool isUrlAllowed = DataHelper.GetRowValue<bool>(dataRow, "IsUrlAllowed");

            var serviceName = DataHelper.GetRowValue(dataRow, "ServiceName");

            if (!isUrlAllowed)
            {
                // Show name of service without link to the service.
                var spanCtrl = new HtmlGenericControl("span");
                mainDiv.Controls.Add(spanCtrl);

                spanCtrl.InnerText = serviceName;
            }
            else
            {
                var anchor = new HtmlAnchor();
                mainDiv.Controls.Add(anchor);

                anchor.InnerText = serviceName;
                anchor.HRef = this.GetServiceUrl(id);
            }

            if (this.ShowPrices)
            {
                string priceAndPaymentDetails = string.Format(" @ {0} {1}", DataHelper.FormatPrice(ConvertHelper.ParseDecimal(dataRow["Amount"], 0), ConvertHelper.ParseGuid(dataRow["ServiceCatalogCurrencyId"], Guid.Empty)), this.GetPaymentDisplayString(dataRow));
                mainDiv.Controls.Add(new LiteralControl(priceAndPaymentDetails));
            }
        }
    }

    /// <summary>
    /// The costs table appears only for a combined service that is not entirely free while prices
    /// are shown. Its total starts at zero in the user's currency, and the values are later filled
    /// on the client.
    /// </summary>
    private void InitControls()
    {
        AjaxCatalog.RegisterOnPage((BasePage)this.Page, catalogPopups);
        this.InitServiceImage();
        this.InitCellAdditionalInstallUninstall();
        this.InitCustomNote();
        this.InitButtons();
        this.InitRowsVisibility();
        this.InitRateControl();
        this.InitDeliveryTime();

        bool costsAreVisible = this.IsCombinedService && !AllServicesAreFreeOfCharge(this.serviceSetDetails.CombinedServiceInfo) && this.ShowPrices;
        this.costsTable.Visible = costsAreVisible;
        this.costsTopSpacerTr.Visible = costsAreVisible;

        if (costsAreVisible)
        {
            this.TotalCostsCell.InnerHtml = string.Format("{0} {1}", GetPageString("Total"),
                                    DataHelper.FormatPrice(0, SessionHelper.CurrentUserCurrency.ID));
        }

        // Absolute URLs and paths starting with "/SPS" are kept as they are; any other value is
        // placed under ~/Images, so "laptop.png" becomes "~/Images/laptop.png".
        string serviceImageUrl = this.GetDataItemValue<string>("SSPImagePath");

        // The markup's default image URL is captured before it is overwritten, so the onerror
        // handler can fall back to it when the configured image fails to load.
        string defaultServiceImageUrl = this.serviceImage.ImageUrl;
        if (!String.IsNullOrEmpty(serviceImageUrl) && serviceImageUrl.Trim().Length > 0)
        {
            this.serviceImage.ImageUrl = BrowserHelper.IsAbsoluteUrl(serviceImageUrl) ? serviceImageUrl : (serviceImageUrl.StartsWith("/SPS") ? serviceImageUrl : string.Format("~/Images/{0}", serviceImageUrl));
        }

        this.serviceImage.Attributes["onerror"] = "this.src='" + this.ResolveUrl(defaultServiceImageUrl) + "'";

        if (HasExcludingServices)
        {
            this.ExclusionsDataBind();
        }

        if (HasRequiredServices)
        {
            this.RequirementsDataBind();
        }

        // Exposes the final visibility of the costs table to client script, which presumably
        // updates totals only when it is shown.
        PageHelper.RegisterStartupJS(this.Page, "ServiceDetailsCostsAreVisibleStartupJS", "var costsAreVisible = " + this.costsTable.Visible.ToString().ToLower() + ";");
    }

    /// <summary>
    /// True only for a subscription combined service whose every descendant has PriceType None. A
    /// subscription with no children also gives true because 0 equals 0, while a null info object
    /// or any other payment method gives false.
    /// </summary>
    private bool AllServicesAreFreeOfCharge(CombinedServiceInfo combinedServiceInfo)
    {
        bool result = false;

        if (combinedServiceInfo != null)
        {
            if (combinedServiceInfo.PaymentMethod == PaymentMethod.Subscription)
            {
                int childrenCount = 0;
                int freeChildrenCount = 0;

                this.PassCombinedServiceChildTreeHierarchy(combinedServiceInfo.ChildElements,
                    delegate (CombinedServiceInfo serviceInfo)
                    {
                        childrenCount++;
                        if (serviceInfo.PriceType == ServicePriceType.None)
                        {
                            freeChildrenCount++;
                        }
                    });

                if (childrenCount == freeChildrenCount)
                {
                    result = true;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Visibility follows the data computed so far; the spacer row appears when any of the three
    /// list sections is shown.
    /// </summary>
    private void InitRowsVisibility()
    {
        this.serviceTypeTr.Visible = ShowType;
        this.listSpacerTr.Visible = (this.HasRequiredServices || this.HasExcludingServices) || this.HasAdditionalInstallUninstall;
        this.excludingServicesTr.Visible = this.HasExcludingServices;
        this.requiredServicesTr.Visible = this.HasRequiredServices;
        this.additionalServicesTr.Visible = this.HasAdditionalInstallUninstall;
        this.buttonsTr.Visible = this.ShowSectionWithButtons;
    }

    /// <summary>
    /// Three cases: not in the cart and without exclusions, only an approved service gets
    /// add-to-cart; in the cart, remove is offered, plus update for combined services; a service
    /// not in the cart but with exclusions gets only Back.
    /// </summary>
    private void InitButtons()
    {
        var buttonsToColor = new Dictionary<PortalButton, int>() { { this.btnBack, (int)BackgroundColorType.Back } };

        bool allowIdenticalInstances = (this.GetDataItemValue<int>("AllowIdenticalInstances") == 1);
        bool createMultipleBookings = (this.GetDataItemValue<int>("CreateMultipleBookings") == 1);
        int targetType = this.GetDataItemValue<int>("TargetType");

        if (this.ShoppingCartItemId == Guid.Empty && !this.HasExcludingServices)
        {
            if (this.GetDataItemValue<int>("Status") == (int)SPSArticleState.Approved)
            {
                string funcName = IsCombinedService ? "addCombinedServiceToCart" : "addServiceToCart";
                // Gives, for example, addServiceToCart('<id>',true,false,2) for a simple service,
                // or addCombinedServiceToCart('<id>',null,true,false,2) for a combined one,
                // followed by "return false;" so no postback happens.
                this.btnAddToCart.OnClientClick = string.Format("{0}('{1}',{4}{2},{3},{5}); return false;", funcName, this.ServiceID,
                    allowIdenticalInstances.ToString().ToLower(), createMultipleBookings.ToString().ToLower(),
                    (IsCombinedService ? "null," : ""), targetType);
                this.btnAddToCart.Visible = true;
                buttonsToColor.Add(this.btnAddToCart, (int)BackgroundColorType.AddToCart);
            }
        }
        else if (this.ShoppingCartItemId != Guid.Empty)
        {
            if (IsCombinedService)
            {
                // The flags are inserted as C# bool text in quotes, 'True' or 'False', unlike the
                // lowercase literals used for add-to-cart.
                this.btnUpdate.OnClientClick =
                    $@"UpdateCombinedServiceConfiguration('{this.ShoppingCartItemId}', '{this.ServiceID}', '{this.ParentShoppingCartItemId}', '{allowIdenticalInstances}', '{createMultipleBookings}');";
                this.btnUpdate.Visible = true;
                buttonsToColor.Add(this.btnUpdate, (int)BackgroundColorType.UpdateService);
            }

            this.btnRemove.OnClientClick = string.Format("shoppingCart.removeItems(['{0}']); return false;", this.ShoppingCartItemId);
            this.btnRemove.Visible = !DisabledRemoveItem;
            buttonsToColor.Add(this.btnRemove, (int)BackgroundColorType.Remove);
        }

        // The &= can only hide the button: it also requires availability, no preview mode, and
        // that the order recipient meets the service prerequisites. The type ID is sent only for
        // simple services.
        this.btnAddToCart.Visible &= this.AvailableToUser && !IsPreviewMode
            && ServicePrerequisites.RecipientMeetPrerequisites(
                new ServiceData()
                {
                    Id = this.ServiceID,
                    PrerequisitesAsql = this.GetDataItemValue<string>("PrerequisitesAsql"),
                    TypeId = !IsCombinedService ? PortalConsts.ServiceTypeID : Guid.Empty
                }, SessionHelper.CurrentOrderRecipient);

        // The helper receives every button added above with its color type and decides which
        // single button gets the highlight.
        ButtonsHelper.ColorButtonWithHighestPriority(buttonsToColor);
    }

    /// <summary>
    /// Ordinal, case-insensitive comparison that returns false when either string is null or empty,
    /// so two empty strings are not treated as equal.
    /// </summary>
    private bool CompareStrings(string str1, string str2)
    {
        bool result = false;
        if (!String.IsNullOrEmpty(str1) && !String.IsNullOrEmpty(str2))
        {
            result = str1.Equals(str2, StringComparison.OrdinalIgnoreCase);
        }

        return result;
    }

    /// <summary>
    /// Stores the prefixed, encoded service name on the image as an attribute that client script
    /// can read.
    /// </summary>
    private void InitServiceImage()
    {
        this.serviceImage.Attributes["serviceName"] = this.ServiceName;
    }

    /// <summary>
    /// Builds one line per applicable fee, separated by &lt;br /&gt;, in the order installation
    /// then uninstallation. SingleTime lines need ShowPrices, while service lines always appear and
    /// handle prices internally. Nothing happens when the cell is absent.
    /// </summary>
    private void InitCellAdditionalInstallUninstall()
    {
        HtmlTableCell cellAdditionalInstallUninstall = ((HtmlTableCell)this.FindControl("cellAdditionalInstallUninstall"));
        if (this.HasAdditionalInstallUninstall && cellAdditionalInstallUninstall != null)
        {
            var installStringBuilder = new StringBuilder();
            switch (this.ServiceInstallationCharge)
            {
                case InstallationCharge.SingleTime:
                    if (this.AdditionalInstallationCharge > 0M)
                    {
                        if (ShowPrices)
                        {
                            installStringBuilder.AppendFormat("{0}  {1} {2}", GetPageString("InstallationCharge"),
                                       DataHelper.FormatPrice(AdditionalInstallationCharge, ServiceCatalogCurrencyId), this.GetPageString("Once"));
                            installStringBuilder.Append("<br />");
                        }
                    }
                    break;

                case InstallationCharge.ViaAdditionalService:
                    if (this.HasAdditionalInstallService)
                    {
                        installStringBuilder.AppendFormat("{0}  {1}", GetPageString("InstallationService"), this.InstallationServiceString);
                        installStringBuilder.Append("<br />");
                    }

                    break;

                default:
                    break;
            }

            switch (this.ServiceUninstallationCharge)
            {
                case InstallationCharge.SingleTime:
                    if (this.AdditionalUnInstallationCharge > 0M)
                    {
                        if (ShowPrices)
                        {
                            installStringBuilder.AppendFormat("{0}  {1} {2}", GetPageString("UninstallationCharge"),
                                       DataHelper.FormatPrice(AdditionalUnInstallationCharge, ServiceCatalogCurrencyId), GetPageString("Once"));
                            installStringBuilder.Append("<br />");
                        }
                    }
                    break;

                case InstallationCharge.ViaAdditionalService:
                    if (this.HasAdditionalUninstallService)
                    {
                        installStringBuilder.AppendFormat("{0}  {1}", GetPageString("UninstallationService"), this.UninstallationServiceString);
                        installStringBuilder.Append("<br />");
                    }

                    break;

                default:
                    break;
            }

            cellAdditionalInstallUninstall.InnerHtml = installStringBuilder.ToString();
        }
    }

    /// <summary>
    /// A custom form type takes priority over a technical target; the target note is appended to
    /// any text the markup already holds, while the form note replaces it.
    /// </summary>
    private void InitCustomNote()
    {
        HtmlTableCell customFormNote = (HtmlTableCell)this.FindControl("customFormNote");
        Guid formTypeID = this.GetDataItemValue<Guid>("SSPFormTypeID");
        if (formTypeID != Guid.Empty)
        {
            customFormNote.InnerText = this.IsServiceSet ? this.GetPageString("CustomFormNoteForServiceSetAdditionalInformation") : this.GetPageString("CustomFormNoteForServiceAdditionalInformation");
        }
        else if (this.GetDataItemValue<int>("TargetType") != 0)
        {
            customFormNote.InnerText += this.IsServiceSet ? this.GetPageString("CustomFormNoteForServiceSetTechnicalTarget") : this.GetPageString("CustomFormNoteForServiceTechnicalTarget");
        }
    }

    /// <summary>
    /// Returns null when there are no IDs to check, which leaves HasExcludingServices false.
    /// Otherwise it loads bookings in installed orders whose services exclude the current service
    /// or its preselected or mandatory children.
    /// </summary>
    private DataTable GetExclusions()
    {
        List<Guid> servicesId = this.GetCombinedServiceMandatoryServicesId();
        DataTable result = null;
        if (servicesId != null && servicesId.Count > 0)
        {
            string whereClause = Service.GetWhereClauseOfUserServicesExcludingForService(servicesId);

            var whereClauses = new List<string>();
            whereClauses.Add(whereClause);
            whereClauses.Add(string.Format("Order.T(SPSCommonClassBase).State = {0}", (int)BookingState.Installed));
            
            result = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "Service.ID as ID, Service.SSPName as SSPName",
               string.Join(" AND ", whereClauses.ToArray()));
        }

        return result;
    }

    /// <summary>
    /// Starts with the combined service's own ID and adds each preselected or mandatory descendant
    /// once; it stays empty when no combined info was set.
    /// </summary>
    private List<Guid> GetCombinedServiceMandatoryServicesId()
    {
        List<Guid> servicesId = new List<Guid>();
        CombinedServiceInfo combinedService = this.serviceSetDetails.CombinedServiceInfo;

        if (combinedService != null)
        {
            servicesId.Add(combinedService.ID);

            this.PassCombinedServiceChildTreeHierarchy(combinedService.ChildElements, delegate (CombinedServiceInfo serviceInfo)
           {
               if ((serviceInfo.IsPreselected || serviceInfo.OrderIsMandatory) && !servicesId.Contains(serviceInfo.ID))
               {
                   servicesId.Add(serviceInfo.ID);
               }
           });
        }

        return servicesId;
    }

    /// <summary>
    /// Makes a recursion through the combined service child elements, and invoke the action on each of the element. 
    /// </summary>
    /// <param name="children">The combined service child elements.</param>
    /// <param name="action">The action to invoke on each combined service element.</param>
    private void PassCombinedServiceChildTreeHierarchy(List<CombinedServiceInfo> children, Action<CombinedServiceInfo> action)
    {
        // Depth-first, visiting each parent before its children; for example A with children B and
        // C, where B has child D, is visited A, B, D, C. A null child list ends a branch, and a
        // null action still walks the tree.
        if (children != null)
        {
            foreach (CombinedServiceInfo serviceInfo in children)
            {
                if (action != null)
                {
                    action(serviceInfo);
                }

                this.PassCombinedServiceChildTreeHierarchy(serviceInfo.ChildElements, action);
            }
        }
    }

    /// <summary>
    /// An excluded service is linked only when the signed-in user is ordering for themselves;
    /// otherwise its name is shown as plain text.
    /// </summary>
    private void ExclusionsListItemDataBound(object sender, DataListItemEventArgs e)
    {
        DataRow dataRow = ((DataRowView)e.Item.DataItem).Row;

        HtmlGenericControl mainDiv = e.Item.FindControl("mainDiv") as HtmlGenericControl;

        if (mainDiv != null)
        {
            var serviceName = DataHelper.GetRowValue(dataRow, "SSPName");
            if (SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID == SessionHelper.CurrentOrderRecipient)
            {
                Guid id = DataHelper.GetRowValue<Guid>(dataRow, "ID");

                var anchor = new HtmlAnchor();
                mainDiv.Controls.Add(anchor);

                anchor.InnerText = serviceName;
                anchor.HRef = this.GetServiceUrl(id);
            }
            else
            {
                var spanCtrl = new HtmlGenericControl("span");
                mainDiv.Controls.Add(spanCtrl);

                spanCtrl.InnerText = serviceName;
            }
        }
    }

    /// <summary>
    /// Ratings are shown only when the average is positive, and values are filled only when at
    /// least one rating exists. The star value uses Math.Round on a decimal, which rounds halves to
    /// even, so 3.5 becomes 4 and 2.5 becomes 2.
    /// </summary>
    private void InitRateControl()
    {
        if (_isRatingEnabled)
        {
            int ratingCount = DataHelper.GetRowValue<int>(this._serviceInfoRow, "RatingCount");
            decimal avgRate = DataHelper.GetRowValue<decimal>(this._serviceInfoRow, "AverageRate");

            this.divRatings.Visible = avgRate > 0M;

            if (ratingCount > 0)
            {
                this.divRatingCount.InnerText = String.Format("{0}", ratingCount);
                this.divAvgRate.InnerText = String.Format("{0}", avgRate).ToString(System.Globalization.CultureInfo.CurrentCulture);
                this.rateControl.Value = (int)Math.Round(avgRate);
            }
        }
    }

    /// <summary>
    /// The row is hidden when the helper returns no text.
    /// </summary>
    private void InitDeliveryTime()
    {
        string deliveryTime = Service.GetServiceDeliveryTimeText(this._serviceInfoRow);
        this.DeliveryTime.InnerText = deliveryTime;
        this.DeliveryTimeTr.Visible = !string.IsNullOrEmpty(deliveryTime);
    }

    /// <summary>
    /// Both results are reset first. The first query counts assets sharing the article's SKU in
    /// state 702; if a SKU exists, that count wins and the method returns. Otherwise the software
    /// query is used: a LicenseCount of -1 yields null, then 0, and otherwise LicenseCount +
    /// Downgraded - DemandCount, for example 10 + 2 - 5 = 7.
    /// </summary>
    private void LoadAvailableUnitsCount()
    {
        IsStockOrSoftwareLinked = false;
        AvailableUnits = 0;
        DataTable UnitsData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "subquery(SPSAssetClassBase as at, count(at.*), at.SKU = base.SKU AND at.T(SPSCommonClassBase).State = 702) as AssetsCount, SKU as SKU"
            , string.Format("ID ='{0}'", ServiceID)
            );

        if (UnitsData.Rows.Count > 0)
        {
            IsStockOrSoftwareLinked = !UnitsData.Rows[0]["SKU"].Equals(DBNull.Value);
            if (IsStockOrSoftwareLinked)
            {
                AvailableUnits = ConvertHelper.ParseInt(UnitsData.Rows[0]["AssetsCount"]);
                return;
            }
        }

        UnitsData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "isnull((case When Software.LicenseCount = -1 then null else Software[LicenseCount + Downgraded - DemandCount] end),0) as SoftwareCount,isnull(Software.LicenseCount, 0) as LicenseCount, Software as Software"
           , string.Format("ID ='{0}'", ServiceID)
           );

        if (UnitsData.Rows.Count > 0)
        {
            IsStockOrSoftwareLinked = !UnitsData.Rows[0]["Software"].Equals(DBNull.Value);
            if (IsStockOrSoftwareLinked)
                AvailableUnits = ConvertHelper.ParseInt(UnitsData.Rows[0]["SoftwareCount"]);
        }
    }
    #endregion

    protected override string GetAdditionalColumns()
    {
        return this.GetServicesAdditionalColumns();
    }

    protected override string GetWhereExpression()
    {
        return this.BuildWhereExpression();
    }

    /// <summary>
    /// Only the first row is kept; null or empty data leaves _serviceInfoRow unchanged, which is
    /// null on a fresh request.
    /// </summary>
    protected override void BindData(DataTable data)
    {
        if (data != null && data.Rows.Count > 0)
        {
            this._serviceInfoRow = data.Rows[0];
        }
    }

    /// <summary>
    /// Receives the array of selected child service groups and array of selected single child services and returns the calculated subset of combined service costs.
    /// </summary>
    [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
    public static FormattedOrderCostsInfo UpdateCombinedServiceTotalCosts(string combinedServiceIdString, int combinedServiceType, string[] services,
        string[] serviceGroups, string combinedParentSeviceIdString, string serviceParentGroups)
    {
        // Invalid or missing IDs become Guid.Empty. When the combined service ID is empty, both
        // lists stay empty and the service is still called with them.
        Guid combinedServiceId = ConvertHelper.ParseGuid(combinedServiceIdString, Guid.Empty);
        Guid combinedParentSeviceId = ConvertHelper.ParseGuid(combinedParentSeviceIdString, Guid.Empty);
        Guid combinedParentGroupId = ConvertHelper.ParseGuid(serviceParentGroups, Guid.Empty);
        List<Guid> serviceGroupIds = new List<Guid>();
        List<Guid> serviceIds = new List<Guid>();

        if (combinedServiceId != Guid.Empty)
        {
            if (serviceGroups != null && serviceGroups.Length > 0)
            {
                // Empty and duplicate group IDs are dropped, so each group is sent only once.
                foreach (string serviceGroupId in serviceGroups)
                {
                    Guid parsedServiceGroupId = ConvertHelper.ParseGuid(serviceGroupId, Guid.Empty);
                    if (parsedServiceGroupId != Guid.Empty && !serviceGroupIds.Contains(parsedServiceGroupId))
                    {
                        serviceGroupIds.Add(parsedServiceGroupId);
                    }
                }
            }

            if (services != null && services.Length > 0)
            {
                foreach (string serviceId in services)
                {
                    serviceIds.Add(ConvertHelper.ParseGuid(serviceId));
                }
            }
        }
        OrderCostsInfo result = new OrderCostsInfo();
        // The catalog call runs inside this security context and asks for costs in the current
        // user's currency, portfolio and order recipient.
        using (new SpsBizLogicSecurityContext())
        {
            result = GenericServiceFactory.ExecuteRest<ICatalogService, OrderCostsInfo>(svc => svc.GetCombinedServiceCosts(new GetCombinedServiceCostsInfo
            {
                CombinedServiceId = combinedServiceId,
                CombinedParentServiceId = combinedParentSeviceId,
                ServiceParentGroupId = combinedParentGroupId,
                CombinedServiceType = (CombinedServiceType)combinedServiceType,
                ServiceIds = serviceIds.ToArray(),
                ServiceGroupIds = serviceGroupIds.ToArray(),
                CurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                CatalogId = SessionHelper.CurrentPortfolio,
                OrderRecipientId = SessionHelper.CurrentOrderRecipient
            }));
        }

        // Wrapped in the same formatted type that ConvertBookingsCostsToJson produces, so the
        // client reads both kinds of cost data alike.
        FormattedOrderCostsInfo costsInfoForThePage = new FormattedOrderCostsInfo(result, SessionHelper.CurrentUserCurrency.ID);
        return costsInfoForThePage;
    }

    /// <summary>
    /// Finds all child bookings to passed parent bookings.
    /// </summary>
    /// <param name="parentIds">The parent ids in current iteration of recursion.</param>
    /// <param name="accumulatedIds">All ids of child bookings.</param>
    /// <param name="onlyServices">if set to <c>true</c> [only services].</param>
    private void GetChildUninstalledBooking(IEnumerable<Guid> parentIds, List<Guid> accumulatedIds, bool onlyServices = false)
    {
        // Parents are recorded first so that children already seen are skipped. For example, A
        // with children B (installed) and C (uninstalled), both services: accumulated becomes A,
        // C, and newIds B, C. The call for B and C adds them again, records their uninstalled
        // children, and stops there because the level held only services.
        accumulatedIds.AddRange(parentIds);

        List<Guid> newIds = new List<Guid>();
        bool newNotOnlyServices = false;

        FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "[Expression-ObjectId] as ObjId, Uninstalled, Service.UsedInTypeSPSArticleTypeService as UsedInTypeSPSArticleTypeService"
                                       , SPS.Utility.AsqlHelper.BuildInCondition("ParentBooking.[Expression-ObjectId]", parentIds)).Rows.Cast<DataRow>().ToList().ForEach(row =>
                                       {
                                           Guid objId = (Guid)row["ObjId"];

                                           if (!accumulatedIds.Contains(objId))
                                           {
                                               bool uninstalled = (int)row["Uninstalled"] != 0;
                                               if (uninstalled)
                                               {
                                                   accumulatedIds.Add(objId);
                                               }

                                               // Every unseen child is recursed into, uninstalled
                                               // or not, so uninstalled grandchildren below
                                               // installed children are still found.
                                               newIds.Add(objId);

                                               // A child whose service is not flagged as a plain
                                               // service type keeps the recursion open past the
                                               // next level.
                                               if (row["UsedInTypeSPSArticleTypeService"] is DBNull)
                                               {
                                                   newNotOnlyServices = true;
                                               }
                                           }
                                       });

        if (newIds.Count > 0 && !onlyServices)
        {
            this.GetChildUninstalledBooking(newIds, accumulatedIds, !newNotOnlyServices);
        }
    }
        /// <summary>
        /// Set only on the booking path of GetDataFromService; RegisterScripts reads it and treats
        /// null as having no booking costs.
        /// </summary>
        private BookingsResponseInfo _bookingsResponse;

    /// <summary>
    /// On the booking path it gathers the booking and its uninstalled descendants, loads them with
    /// costs in the user's currency, seeds combined prices from the first booking and converts that
    /// booking into the row table; with no bookings it falls back to the base load.
    /// </summary>
    protected override IDataBoundData GetDataFromService(string whereExpression)
    {
        if (this.BookingId != Guid.Empty)
        {
            var bookingIds = new List<Guid>() { BookingId };
            GetChildUninstalledBooking(new[] { BookingId }, bookingIds);

            string whereExpr = talnerex.SPS.Utility.AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookingIds);

            _bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(new BookingsRequestInfo
            {
                WhereExpression = whereExpr,
                CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                UseCatalogFromBookingOrRecipient = true
            }));

            if (_bookingsResponse.Bookings.Any())
            {
                CombinedServiceHelper.InitCombinedServicePricesFromBooking(this.serviceSetDetails.CombinedServiceInfo, _bookingsResponse.Bookings[0]);
            }

            if (_bookingsResponse.Bookings == null || _bookingsResponse.Bookings.Length == 0)
                return base.GetDataFromService(whereExpression);

            IDataBoundData result = new DataBoundUserControlData()
            {
                Data = ServiceInfoDetailTableConverter.ConvertToDataTable(_bookingsResponse.Bookings[0]),
                TotalCount = 1
            };
            return result;
        }
        else
        {
            // On the catalog path it loads the parent's details when ParentServiceID is set,
            // otherwise the service itself, and skips related required services in that call.
            ServiceInfoDetail servicesDetails = GenericServiceFactory.ExecuteRest<ICatalogService, ServiceInfoDetail>(svc =>
           {
               return svc.GetServiceDetails(new ServiceRequestInfo
               {
                   ServiceId = ParentServiceID.Equals(Guid.Empty) ? ServiceID : ParentServiceID,
                   CatalogId = SessionHelper.CurrentPortfolio,
                   UserId = SessionHelper.CurrentOrderRecipient,
                   SkipLoadingRelatedRequiredServices = true
               });
           });

            servicesDetails.IsPortal = true;

            // FirstOrDefault may find no child matching both ServiceID and ServiceGroupID; a null
            // result then reaches the helpers, and InitRequiredServicesTable skips its work.
            ServiceInfoDetail serviceInfoDetail = ParentServiceID.Equals(Guid.Empty) ? servicesDetails :
                servicesDetails.ChildServices.FirstOrDefault(id => id.ID == ServiceID && id.ServiceGroupId == ServiceGroupID);
            this.serviceSetDetails.CombinedServiceInfo = CombinedServiceHelper.GetCombinedServiceInfoFromServiceInfoDetail(serviceInfoDetail);
            this.InitRequiredServicesTable(serviceInfoDetail);

            IDataBoundData result = new DataBoundUserControlData()
            {
                Data = ServiceInfoDetailTableConverter.ConvertToDataTable(serviceInfoDetail),
                TotalCount = 1
            };

            return result;
        }
    }

    /// <summary>
    /// Collects required services from children, recursing into a child's children only when that
    /// child has required services of its own, so a child without any is skipped along with its
    /// subtree.
    /// </summary>
    private ServiceInfo[] GetChildMandatoryServicesRequiredServices(CombinedServiceElementInfo[] childServices)
    {
        List<ServiceInfo> requiredServicesList = new List<ServiceInfo>();
        if (childServices != null)
        {
            foreach (var child in childServices)
            {
                if (child.RequiredServices != null && child.RequiredServices.Length > 0)
                {
                    requiredServicesList.AddRange(child.RequiredServices);
                    requiredServicesList.AddRange(GetChildMandatoryServicesRequiredServices(child.ChildServices));
                }
            }
        }

        return requiredServicesList.ToArray();
    }

    /// <summary>
    /// Merges the service's own required services with those of its children into a table, then
    /// adds an IsUrlAllowed column. Each row takes its catalog ID and currency from the first
    /// ServiceInfo with the same ID, and a missing catalog gives Guid.Empty and no link.
    /// </summary>
    private void InitRequiredServicesTable(ServiceInfoDetail serviceInfo)
    {
        if (serviceInfo != null)
        {
            List<ServiceInfo> requiredServices = new List<ServiceInfo>();
            if (serviceInfo.RequiredServices != null && serviceInfo.RequiredServices.Length > 0)
            {
                requiredServices.AddRange(serviceInfo.RequiredServices);
            }

            ServiceInfo[] childMandatoryServicesRequiredServices = this.GetChildMandatoryServicesRequiredServices(serviceInfo.ChildServices);
            if (childMandatoryServicesRequiredServices.Length > 0)
            {
                requiredServices.AddRange(childMandatoryServicesRequiredServices);
            }

            var requiredServicesData = new List<ServiceData>();
            if (requiredServices.Count > 0)
            {
                requiredServices.ToList().ForEach(s =>
                    requiredServicesData.Add(new ServiceData
                    {
                        Id = s.ID,
                        Name = s.ServicePortalName,
                        Price = s.Price,
                        PaymentMethod = s.PaymentMethod,
                        PaymentMethodDisplayString = s.PaymentMethodDisplayString,
                        PaymentCycle = s.PaymentCycle,
                        PaymentCycleDisplayString = s.PaymentCycleDisplayString,
                        Catalog = s.Catalog
                    })
                );

                this._requiredServicesDataTable = ServiceListTableConverter.ConvertToDataTable(requiredServicesData);

                string isUrlAllowedColumnName = "IsUrlAllowed";
                DataColumn isUrlAllowedColumn = new DataColumn(isUrlAllowedColumnName, typeof(bool));
                this._requiredServicesDataTable.Columns.Add(isUrlAllowedColumn);

                if (this._requiredServicesDataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in this._requiredServicesDataTable.Rows)
                    {
                        Guid serviceId = ConvertHelper.ParseGuid(dataRow["ID"], Guid.Empty);
                        if (serviceId != Guid.Empty)
                        {
                            // First by ID, so duplicate required services share the catalog data
                            // of the first occurrence.
                            var currentService = requiredServices.ToList().First(s => s.ID == serviceId);
                            CatalogInfo serviceCatalog = currentService.Catalog;
                            dataRow["ServiceCatalogId"] = serviceCatalog?.Id ?? Guid.Empty;
                            dataRow["ServiceCatalogCurrencyId"] = serviceCatalog?.CurrencyID ?? Guid.Empty;
                            dataRow[isUrlAllowedColumnName] = serviceCatalog != null;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the values for GetInstallationServiceString; everything is fixed in the constructor
    /// except currency, which callers set afterwards from the installation or uninstallation
    /// columns.
    /// </summary>
    private class InstallationServiceParams
    {
        private int amountInstallation;

        private Guid addInstallServiceID;

        private string addInstallServiceName;

        private decimal addInstallServiceAmount;

        private string addInstallServicePaymentMethodDisplay;

        private string addInstallServicePaymentCycleDisplay;

        private PaymentMethod paymentMethod;

        public InstallationServiceParams(int amountInstallation, Guid addInstallServiceID, string addInstallServiceName, decimal addInstallServiceAmount,
        string addInstallServicePaymentMethodDisplay, string addInstallServicePaymentCycleDisplay, PaymentMethod paymentMethod)
        {
            this.amountInstallation = amountInstallation;
            this.addInstallServiceID = addInstallServiceID;
            this.addInstallServiceName = addInstallServiceName;
            this.addInstallServiceAmount = addInstallServiceAmount;
            this.addInstallServicePaymentMethodDisplay = addInstallServicePaymentMethodDisplay;
            this.addInstallServicePaymentCycleDisplay = addInstallServicePaymentCycleDisplay;
            this.paymentMethod = paymentMethod;
        }

        public int AmountInstallation
        {
            get { return amountInstallation; }
        }
        public Guid AddInstallServiceID
        {
            get { return addInstallServiceID; }
        }
        public string AddInstallServiceName
        {
            get { return addInstallServiceName; }
        }
        public decimal AddInstallServiceAmount
        {
            get { return addInstallServiceAmount; }
        }
        public string AddInstallServicePaymentMethodDisplay
        {
            get { return addInstallServicePaymentMethodDisplay; }
        }
        public string AddInstallServicePaymentCycleDisplay
        {
            get { return addInstallServicePaymentCycleDisplay; }
        }

        public PaymentMethod PaymentMethod
        {
            get { return paymentMethod; }
        }

        public string CurrencySymbol
        { get; set; }

        public Guid CurrencyId
        { get; set; }
    }
}
}
