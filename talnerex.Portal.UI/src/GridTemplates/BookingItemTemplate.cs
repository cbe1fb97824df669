/*
 * Renders one booking row of a workplace service grid: its name and type labels, prices, target,
 * instance, icons, image, selection checkbox and action buttons. Display properties read the bound
 * row through the base template's GetValue helpers, and the price properties also use the global
 * ShowPrices setting and the booking's currency. On load, the icons, image and checkbox are set up
 * from the same row. InitTemplateButtons shows each action button only when its row flag allows it
 * and gives it a URL or client script keyed by the booking ID. The page sets
 * IsCostCenterDeciderView and ListClientID before rendering, because both affect the buttons and
 * the checkbox.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary>
    /// Holds the per-booking data that InitCheckBoxes serializes to JSON and stores on the row
    /// checkbox, for client script to read when rows are selected.
    /// </summary>
    [DataContract]
    public class BookingTemplatateItemInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid RecipientId { get; set; }

        [DataMember]
        public bool IsReturnAllowed { get; set; }

        [DataMember]
        public bool IsRebookAllowed { get; set; }

        [DataMember]
        public string ServiceName { get; set; }
    }

    /// <summary> 
    /// Provides controls and funtionality for the booking grid item template, using the <see cref="BaseGridTemplate"/> as a base.
    /// </summary>
    public class BookingItemTemplate : BaseGridTemplate
    {
        #region Private members
        private bool _isCostCenterDeciderView = false;
        private string _listClientID = string.Empty;
        private bool _showRecipientInsteadOfRequestor = false;

        private bool _showSoftwareAdditionalInfo = false;

        private bool _showHardwareAdditionalInfo = false;
      
        private string _softwareLastUsage;
        private string _softwareOverallUsage;
        private string _softwareEffectiveUsage;

        private string _hardwareLastLogon;
        #endregion Private members

        #region WebControls
        /// <summary>
        /// The base template uses this table as the root table of the rendered row.
        /// </summary>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        protected string RequestorString
        {
            get
            {
                // A booking with no order ID shows the NotAvailable text instead of a requestor
                // name.
                var requestId = GetValue<Guid>("Order");
                return (requestId != Guid.Empty) ? GetValue("RequestorDisplay") : GetPageString("NotAvailable");
            }
        }

        public override System.Web.UI.Control ButtonsContainer
        {
            get { return buttonsContainer; }
        }

        public HtmlTable mainTable;

        public HtmlTableCell firstColumn;

        public HtmlTableCell checkBoxCell;

        public Image bookingImage;

        public Image isServiceSetLink;
        public Image requiredAnotherServicesLink;
        public Image uninstallationServiceLink;

        public HtmlTableCell buttonsContainer;

        public PortalButton buttonIncident;
        public PortalButton buttonRebook;
        public PortalButton buttonReturn;
        public PortalButton buttonDetails;
        public PortalButton buttonRepair;
        public PortalButton buttonRate;

        #endregion

        public bool IsCostCenterDeciderView
        {
            get { return _isCostCenterDeciderView; }
            set { _isCostCenterDeciderView = value; }
        }

        public string ListClientID
        {
            get { return _listClientID; }
            set { _listClientID = value; }
        }

        public bool ShowRecipientInsteadOfRequestor
        {
            get { return _showRecipientInsteadOfRequestor; }
            set { _showRecipientInsteadOfRequestor = value; }
        }

        protected string BookingName
        {
            get
            {
                var serviceID = GetValue("ServiceID");
                var name = GetValue("ServiceName");

                // For example, ServiceID "S-100" and ServiceName "Laptop" give "S-100 - Laptop".
                return string.Format("{0} - {1}", serviceID, name);
            }
        }

        protected bool ShowPrices
        {
            get { return GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices; }
        }

        protected string ServiceTypeInBrackets
        {
            get
            {
                // The checks run in a fixed order, bundle then config group then set, so a row
                // that matches several reports only the first match. ServiceType below uses the
                // same order.
                if (IsServiceBundle) return GetPageString("BundleInBracketsString");
                if (IsServiceConfigGroup) return GetPageString("GroupInBracketsString");
                if (IsServiceSet) return GetPageString("SetInBracketsString");

                return string.Empty;
            }
        }

        protected string ServiceType
        {
            get
            {
                if (IsServiceBundle) return GetPageString("BundleString");
                if (IsServiceConfigGroup) return GetPageString("GroupString");
                if (IsServiceSet) return GetPageString("SetString");

                return GetPageString("Service");
            }
        }

        private bool IsServiceBundle
        {
            // Each type flag is true when the row holds a non-empty ID in the matching UsedInType
            // column.
            get { return GetValue<Guid>("UsedInTypeSVCServiceTypeBundle") != Guid.Empty; }
        }

        private bool IsServiceConfigGroup
        {
            get { return GetValue<Guid>("UsedInTypeSVCServiceTypeConfigGroup") != Guid.Empty; }
        }

        private bool IsServiceSet
        {
            get { return GetValue<Guid>("UsedInTypeSPSArticleTypeGroup") != Guid.Empty; }
        }

        private Guid BookingCurrencyId
        {
            get
            {
                // Resolves the booking's currency code to an active currency; if none is found,
                // the ID is Guid.Empty and FormatPrice receives that.
                var currency = CurrencyHelper.GetActiveCurrencyByCode(BookingCurrencyCode, false);
                return currency?.ID ?? Guid.Empty;
            }
        }

        private string BookingCurrencyCode
        {
            get
            {
                var code = GetValue<string>("BookingCurrencyCode");
                // A missing or empty currency code on the row falls back to the default currency's
                // code.
                if (string.IsNullOrEmpty(code))
                {
                    code = CurrencyHelper.DefaultCurrency.CurrencyCode;
                }
                return code;
            }
        }

        private string BookingCurrencySymbol
        {
            get
            {
                var currency = CurrencyHelper.GetActiveCurrencyByCode(BookingCurrencyCode, false);
                return (currency != null) ? currency.CurrencySymbol : string.Empty;
            }
        }

        protected string PaymentDisplayString
        {
            get
            {
                var paymentString = string.Empty;

                if (ShowPrices)
                {
                    if (DataRow != null)
                    {
                        var price = GetValue<decimal>("BookingTotalCosts");
                        // Only the label is chosen here: a positive total gives CostsPerYear and
                        // zero or a negative total gives None. The amount itself comes from
                        // PaymentAmountString.
                        paymentString = (price > 0) ? GetPageString("CostsPerYear") : GetPageString("None");
                    }
                }

                return paymentString;
            }
        }

        protected string PaymentAmountString
        {
            get
            {
                var paymentString = string.Empty;

                if (ShowPrices)
                {
                    if (DataRow != null)
                    {
                        // Formats BookingTotalCosts in the booking currency; when prices are
                        // hidden or no row is bound, the result is empty.
                        paymentString = DataHelper.FormatPrice(GetValue<decimal>("BookingTotalCosts"), BookingCurrencyId);
                    }
                }

                return paymentString;
            }
        }

        protected string UnInstallationChargeString
        {
            get
            {
                var unInstallationChargeHtml = new StringBuilder();

                if (ShowPrices)
                {
                    if (DataRow != null)
                    {
                        var unInstallationCharge = GetValue<decimal>("BookingTotalUninstallationCharge");

                        // Only a positive uninstallation charge adds text, as
                        // "<br>label:<br>amount" markup, so a zero charge renders nothing.
                        if (unInstallationCharge > 0)
                        {
                            unInstallationChargeHtml.AppendFormat("<br>{0}:<br>{1}", GetPageString("UninstallationCharge"), DataHelper.FormatPrice(unInstallationCharge, BookingCurrencyId));
                        }
                    }
                }

                return unInstallationChargeHtml.ToString();
            }
        }

        protected string TargetLabel
        {
            get
            {
                var label = string.Empty;
                if (DataRow != null)
                {
                    var targetComputerExists = !string.IsNullOrEmpty(GetValue("TargetComputer"));
                    var targetAccountExists = !string.IsNullOrEmpty(GetValue("TargetAccount"));
                    var targetServiceExists = !string.IsNullOrEmpty(GetValue("TargetService"));

                    // The label follows a fixed precedence: computer, then account, then service,
                    // and finally the generic Target label when none of the three values is
                    // present.
                    label = (targetComputerExists)
                                ? GetPageString("Label.TargetComputer")
                                : (targetAccountExists)
                                      ? GetPageString("Label.TargetAccount")
                                      : (targetServiceExists)
                                            ? GetPageString("Label.TargetService")
                                            : GetPageString("Label.Target");
                }
                return label;
            }
        }

        protected string Target
        {
            get
            {
                var target = string.Empty;

                if (DataRow != null)
                {
                    var targetServiceName = GetValue("TargetService");
                    var targetTypeId = GetValue<Guid>("TargetTypeId");
                    var targetObjectId = GetValue<Guid>("TargetObjectId");


                    // The order of checks here differs from TargetLabel: a target service name
                    // wins first. Next comes the target object's display expression, read through
                    // its type's metadata. Every other case with a bound row shows None, including
                    // an object whose type has no display expression.
                    if (!string.IsNullOrEmpty(targetServiceName))
                    {
                        return targetServiceName;
                    }
                    if (targetObjectId != Guid.Empty)
                    {
                        string displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(targetTypeId, "DisplayExpression");
                        if (!string.IsNullOrEmpty(displayExpression))
                        {
                            // A value that is not a string, or is null, becomes an empty string.
                            return ObjectReader.GetValue(targetTypeId, targetObjectId, displayExpression) as string ?? String.Empty;
                        }
                    }
                    
                    return GetPageString("None");
                }

                // Reached only when no row is bound, giving an empty string.
                return target;
            }
        }

        protected string Instance
        {
            get
            {
                var instance = string.Empty;

                if (DataRow != null)
                {
                    var instanceDisplayName = GetValue("InstanceDisplay");
                    // Falls back to the None text when the row has no instance display name.
                    instance = (!string.IsNullOrEmpty(instanceDisplayName))
                                   ? instanceDisplayName
                                   : GetPageString("None");
                }
                return instance;
            }
        }

        protected string ProvisionedDate
        {
            get
            {
                var localprovisionedDate = GetLocalDateValue("ProvisionedDate");
                // DateTime.MinValue marks a missing date and yields an empty string; otherwise the
                // date is rendered in the current culture's default format.
                return (localprovisionedDate != DateTime.MinValue) ? localprovisionedDate.ToString() : string.Empty;
            }
        }


        public bool ShowSoftwareAdditionalInfo
        {
            get { return _showSoftwareAdditionalInfo; }
            set { _showSoftwareAdditionalInfo = value; }
        }

        public string SoftwareLastUsage
        {
            get { return _softwareLastUsage; }
            set { _softwareLastUsage = value; }
        }

        public string SoftwareOverallUsage
        {
            get { return _softwareOverallUsage; }
            set { _softwareOverallUsage = value; }
        }

        public string SoftwareEffectiveUsage
        {
            get { return _softwareEffectiveUsage; }
            set { _softwareEffectiveUsage = value; }
        }

        public bool ShowHardwareAdditionalInfo
        {
            get { return _showHardwareAdditionalInfo; }
            set { _showHardwareAdditionalInfo = value; }
        }

        public string HardwareLastLogon
        {
            get { return _hardwareLastLogon;}
            set { _hardwareLastLogon = value;}
        }

        private bool IsReturnBookingAllowed
        {
            // The allowance columns are integers, and only the value 1 counts as allowed.
            get { return (GetValue<int>("IsReturnAllowed") == 1); }
        }

        private bool IsRebookBookingAllowed
        {
            get { return (GetValue<int>("IsRebookAllowed") == 1); }
        }

        private bool IsRepairBookingAllowed
        {
            get { return (GetValue<int>("IsRepairAllowed") == 1); }
        }

        private bool IsRateBookingAllowed
        {
            get { return (GetValue<int>("IsRateAllowed") == 1); }
        }

        protected string GetDetailsUrl(Guid bookingId, Guid serviceId)
        {
            var tabulatorId = Guid.Empty;
            var tabUserControl = Page as BasePage;
            if (tabUserControl != null)
                tabulatorId = (tabUserControl).TabulatorId;

            // BuildUrl receives alternating key/value pairs. IsCostCenterView is sent as "1" or
            // "0" so the details page knows which view opened it.
            return UrlHelper.BuildUrl("Pages/Workplace/BookingDetails.aspx", new[]
                                                                                    {
                                                                                        "BookingID", bookingId.ToString(),
                                                                                        "ServiceID", serviceId.ToString(),
                                                                                        "TabulatorID", tabulatorId.ToString(),
                                                                                        "IsCostCenterView",  IsCostCenterDeciderView ? "1" : "0"
                                                                                    });
        }

        protected string GetCreateIncidentUrl(Guid serviceId, Guid assetId)
        {
            var basePage = Page as BasePage;
            // Pages that are not BasePage instances pass Guid.Empty as the tab ID.
            Guid tbId = basePage != null ? (basePage).TabulatorId : Guid.Empty;
            var incidentUrl = ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");

            var getVars = new System.Collections.Generic.List<string>();

            getVars.Add(string.Format("ServiceID={0}", serviceId));
            getVars.Add(string.Format("TabulatorID={0}", tbId));

            // The asset parameter is left out entirely when no asset applies, so a typical URL is
            // ".../EditIncident.aspx?ServiceID=…&TabulatorID=…".
            if (assetId != Guid.Empty)
            {
                getVars.Add(string.Format("AssetFragmentID={0}", assetId));
            }

            return string.Format("{0}?{1}", incidentUrl, String.Join("&", getVars.ToArray()));
        }

        #region Overrides

        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            Guid bookingId = GetValue<Guid>("Expression-ObjectID");
            Guid serviceId = GetValue<Guid>("Service");

            var instanceAssetID = GetValue<Guid>("InstanceAssetID");
            var targetAssetID = GetValue<Guid>("TargetAssetID");
            // The instance asset takes priority; the target asset is used only when the row has no
            // instance asset.
            var assetID = instanceAssetID != Guid.Empty ? instanceAssetID : targetAssetID;

            // Without a booking ID, none of the buttons gets a URL or script, and their visibility
            // is left as it was.
            if (bookingId != Guid.Empty)
            {
                // The incident button depends on the certificate check rather than on a row flag.
                buttonIncident.Visible = CertificateValidator.IsSvmCertificateValid();
                if (buttonIncident.Visible)
                {
                    buttonIncident.NavigateUrl = GetCreateIncidentUrl(serviceId, assetID);
                }

                // Rebooking requires the cost-center view as well as the row's allowance.
                buttonRebook.Visible = IsCostCenterDeciderView && IsRebookBookingAllowed;
                if (buttonRebook.Visible)
                {
                    // bool.ToString gives "True" or "False", so it is lowercased to form a
                    // JavaScript literal, for example RebookService('<guid>', true);.
                    buttonRebook.OnClientClick = string.Format("RebookService('{0}', {1});", bookingId,IsCostCenterDeciderView.ToString().ToLower());
                }

                buttonReturn.Visible = IsReturnBookingAllowed;
                if (buttonReturn.Visible)
                {
                    buttonReturn.OnClientClick = string.Format("ReturnService('{0}', {1}); ", bookingId, IsCostCenterDeciderView.ToString().ToLower());
                }

                buttonRepair.Visible = IsRepairBookingAllowed;
                if (buttonRepair.Visible)
                {
                    buttonRepair.OnClientClick = WorkplaceHelper.GetRepairBookingScript(bookingId);
                }

                buttonRate.Visible = IsRateBookingAllowed;
                if (buttonRate.Visible)
                {
                    buttonRate.OnClientClick = WorkplaceHelper.GetRateBookingScript(bookingId);
                }

                buttonDetails.NavigateUrl = GetDetailsUrl(bookingId, serviceId);
            }

            // Assigns each button a color priority for the base template, keyed by the button
            // instance.
            ItemTemplateButtonsColorPriority.Add(buttonDetails, 1);
            ItemTemplateButtonsColorPriority.Add(buttonRate, 1);
            ItemTemplateButtonsColorPriority.Add(buttonReturn, 3);
            ItemTemplateButtonsColorPriority.Add(buttonRepair, 4);
            ItemTemplateButtonsColorPriority.Add(buttonIncident, 5);
        }

        private void InitCheckBoxes()
        {
            Guid bookingId = GetValue<Guid>("Expression-ObjectID");
            Guid recipientId = GetValue<Guid>("RecipientID");
            string serviceName = GetValue("ServiceName");
            // The JSON carries both allowance flags even when the checkbox is disabled, so client
            // code can tell which action applies.
            bool isEnabled = IsReturnBookingAllowed || (IsCostCenterDeciderView && IsRebookBookingAllowed); // Enable checkbox if service can be returned, or user is cost center manager and service can be rebooked

            var serializer = new DataContractJsonSerializer();
            var bookingDataJson = serializer.ToJson(new BookingTemplatateItemInfo()
            {
                IsRebookAllowed = IsRebookBookingAllowed,
                IsReturnAllowed = IsReturnBookingAllowed,
                ObjectId = bookingId,
                RecipientId = recipientId,
                ServiceName = serviceName
            });

            if (IsSingleTemplateMode)
            {
                // The checkbox is written as raw markup only in single-template mode. Its name is
                // the list's client ID plus "RowCheckbox" so the row checkboxes share one name.
                // The JSON is attribute-encoded before it goes inside the single-quoted attribute.
                checkBoxCell.Controls.Add(new System.Web.UI.LiteralControl(string.Format("<input type=\"checkbox\" class=\"servicesListCheckBox\" name=\"{0}RowCheckbox\" bookingDataJson = '{1}' {2} />", ListClientID, System.Web.HttpUtility.HtmlAttributeEncode(bookingDataJson), (isEnabled ? string.Empty : "disabled"))));
            }
        }

        private void InitBookingImage()
        {
            string imageURL = GetValue("ServiceImageURL", false);
            // Whitespace-only URLs are skipped, which keeps the default image from the markup.
            if (!string.IsNullOrEmpty(imageURL) && imageURL.Trim().Length > 0)
            {
                // Absolute URLs and paths under /SPS/ are used as given; anything else is treated
                // as a file in the application's Images folder, for example "pc.png" becomes the
                // resolved "~/Images/pc.png".
                if (!BrowserHelper.IsAbsoluteUrl(imageURL) && !imageURL.StartsWith("/SPS/", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    imageURL = ResolveUrl("~/Images/" + imageURL);
                }

                string previousImageUrl = bookingImage.ImageUrl;
                bookingImage.ImageUrl = imageURL;
                // The earlier image URL, normally the markup default, is kept as the onerror
                // fallback so a broken service image reverts to it.
                bookingImage.Attributes["onerror"] = "this.src='" + ResolveUrl(previousImageUrl) + "'";
            }
        }

        private void InitAdditionalIcons()
        {
            // A single icon marks any combined service, whether set, bundle or config group.
            InitAdditionalIcon(isServiceSetLink, "Tooltip.ContainedServices", (IsServiceSet || IsServiceBundle) || IsServiceConfigGroup);

            int requiredCount = GetValue<int>("RequiredServicesCount");
            InitAdditionalIcon(requiredAnotherServicesLink, "Tooltip.RequiresAnotherServices", (requiredCount > 0));

            Guid uninstallationServiceId = GetValue<Guid>("UninstallationService");
            InitAdditionalIcon(uninstallationServiceLink, "Tooltip.UninstallationService", (uninstallationServiceId != Guid.Empty));
        }

        private void InitAdditionalIcon(Image image, string toolTipResourceName, bool visible)
        {
            // Missing icon controls are skipped, so markup without an icon does not fail.
            if (image != null)
            {
                image.ToolTip = GetPageString(toolTipResourceName);
                image.Visible = visible;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Runs after base.OnLoad so that the row data used by these steps is already available
            // to the helpers.
            InitAdditionalIcons();
            InitBookingImage();
            InitCheckBoxes();

            // The checkbox column is 25px wide only when checkboxes are rendered and collapses to
            // 0px otherwise.
            firstColumn.Attributes.Add("style", string.Format("width:{0};", (IsSingleTemplateMode ? "25px" : "0px")));
        }

        #endregion
    }
}
