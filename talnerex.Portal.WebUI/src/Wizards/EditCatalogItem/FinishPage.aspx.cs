/*
 * Edits the pricing and visibility of one service item row (class SVCPortfolioClassServiceItem,
 * picked by fragment id) inside a portfolio object, as the last page of a wizard. OnWizardLoad
 * reads the ids from the request and resolves the owning portfolio. On the first load it fills a
 * CatalogItem in UserData.CustomData from the stored row, and FillDefaultPricingInfo must run
 * first so that empty columns fall back to the service's default prices. OnPreRender copies
 * CustomData into the controls, and ValidatePageData copies the posted control values back.
 * OnComplete writes CustomData into the portfolio through UpdateCurrentSPSObject and releases the
 * object-writer session.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.DropDownLists;

using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.Utility;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.WebUI.Utility;

namespace talnerex.Portal.WebUI.Wizards.EditCatalogItem
{
    public class FinishPage : WizardDataPageControl<CatalogItem>
    {
        /// <summary>
        /// ViewState keys for the values that must survive postbacks; the other page state is
        /// rebuilt on every request.
        /// </summary>
        private const string ServiceCatalogNameViewStateKey = "CatalogName";
        private const string SpsObjectSessionIdViewStateKey = "SpsObjectSessionId";
        private const string ServiceNameViewStateKey = "ServiceName";

        /// <summary>
        /// Default prices set by FillDefaultPricingInfo and read only by
        /// FillControlsWithCatalogItemInfo, as fallbacks for row columns that don't parse. They are
        /// plain fields, not ViewState, so they hold only within the request that set them.
        /// </summary>
        private ServicePriceType defaultPaymentInSet;
        private PaymentCycle defaultPaymentCycle;
        private PaymentMethod defaultPaymentMethod;
        private decimal defaultAmount;
        private decimal defaultInstallationCharge;
        private decimal defaultRepairCharge;
        private decimal defaultUninstallationCharge;
        private decimal defaultChargeInSet;

        protected ObjectLink ServiceLink;
        protected ObjectLink CatalogLink;
        protected CheckBox ServiceVisible;
        protected CheckBox CustomPriceId;
        protected Panel ElementServiceDisplayId;
        protected DropDownPickupList PaymentInSet;
        protected CurrencyEditor ChargeInSet;
        protected Panel ServiceDisplayId;
        protected DropDownPickupList PaymentMethod;
        protected DropDownPickupList PaymentCycle;
        protected CurrencyEditor Amount;
        protected CurrencyEditor InstallationCharge;
        protected CurrencyEditor RepairCharge;
        protected CurrencyEditor UninstallationCharge;

        /// <summary>
        /// Set by FillControlsWithCatalogItemInfo to the portfolio's currency code; it stays empty
        /// on requests that don't call that method.
        /// </summary>
        protected string CurrencyCode = string.Empty;

        public string ServiceName
        {
            get { return ((string)(this.ViewState[ServiceNameViewStateKey])); }
            set { this.ViewState[ServiceNameViewStateKey] = value; }
        }

        public string CatalogName
        {
            get { return ((string)(this.ViewState[ServiceCatalogNameViewStateKey])); }
            set { this.ViewState[ServiceCatalogNameViewStateKey] = value; }
        }

        /// <summary>
        /// Unboxing a missing ViewState entry to Guid throws, so this must be stored before it is
        /// read; OnWizardLoad stores it on every load.
        /// </summary>
        public Guid SpsObjectSessionId
        {
            get { return ((Guid)(this.ViewState[SpsObjectSessionIdViewStateKey])); }
            set { this.ViewState[SpsObjectSessionIdViewStateKey] = value; }
        }

        public override bool RequiresDataContext
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// These ids are not kept in ViewState; OnWizardLoad derives them from the request again on
        /// each load.
        /// </summary>
        public Guid TypeIdGuid { get; set; }
        public Guid ObjectID { get; set; }
        public Guid FragmentId { get; set; }
        public Guid ServiceTypeId { get; set; }

        /// <summary>
        /// Recomputed in OnPreRender from whether the item has a parent, then used to switch the
        /// panels.
        /// </summary>
        public TypeDisplaying HowToDisplay { get; set; }

        /// <summary>
        /// Runs on every render, so the controls always show the current CustomData, including
        /// values that ValidatePageData has just written back.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            CatalogItem itemCatalog = this.UserData.CustomData;
            if (itemCatalog != null)
            {
                // An item with a Parent is a sub-item priced within a set, so only the set
                // controls are filled. Otherwise the full top-level pricing controls are filled.
                if (itemCatalog.Parent.HasValue)
                {
                    // The enum is matched by its integer text, e.g. value 2 looks up item "2". If
                    // no list item matches, the dropdown keeps its current selection.
                    ListItem pay = PaymentInSet.Items.FindByValue(((int)itemCatalog.PaymentInSet).ToString());
                    if (pay != null)
                        PaymentInSet.SelectedValue = pay.Value;

                    // The currency code is only overwritten when non-empty, so an empty stored
                    // code leaves the editor's own code in place.
                    if (!String.IsNullOrEmpty(itemCatalog.ChargeInSetCc))
                        ChargeInSet.CurrencyCode = itemCatalog.ChargeInSetCc.ToString();

                    ChargeInSet.Value = itemCatalog.ChargeInSet.ToString();
                    CustomPriceId.Checked = itemCatalog.CustomPrice;

                    HowToDisplay = TypeDisplaying.SubCatalogItem;
                }
                else
                {
                    ListItem pay = PaymentMethod.Items.FindByValue(((int)itemCatalog.PaymentMethod).ToString());
                    if (pay != null)
                        PaymentMethod.SelectedValue = pay.Value;

                    ListItem cypay = PaymentCycle.Items.FindByValue(((int)itemCatalog.PaymentCycle).ToString());
                    if (cypay != null)
                        PaymentCycle.SelectedValue = cypay.Value;

                    if (!String.IsNullOrEmpty(itemCatalog.AmountCc))
                        Amount.CurrencyCode = itemCatalog.AmountCc;
                    Amount.Value = itemCatalog.Amount.ToString();

                    if (!String.IsNullOrEmpty(itemCatalog.InstallationChargeCc))
                        InstallationCharge.CurrencyCode = itemCatalog.InstallationChargeCc;
                    InstallationCharge.Value = itemCatalog.InstallationCharge.ToString();

                    if (!String.IsNullOrEmpty(itemCatalog.RepairChargeCc))
                        RepairCharge.CurrencyCode = itemCatalog.RepairChargeCc;
                    RepairCharge.Value = itemCatalog.RepairCharge.ToString();

                    if (!String.IsNullOrEmpty(itemCatalog.UninstallationChargeCc))
                        UninstallationCharge.CurrencyCode = itemCatalog.UninstallationChargeCc;
                    UninstallationCharge.Value = itemCatalog.UninstallationCharge.ToString();

                    CustomPriceId.Checked = itemCatalog.CustomPrice;
                    ServiceVisible.Checked = itemCatalog.Visible;

                    HowToDisplay = TypeDisplaying.CatalogItem;
                }

                // Top-level items show the visibility checkbox and the full pricing panel;
                // sub-items show only the set-pricing panel.
                ServiceVisible.Visible = HowToDisplay == TypeDisplaying.CatalogItem;
                ElementServiceDisplayId.Visible = HowToDisplay == TypeDisplaying.SubCatalogItem;
                ServiceDisplayId.Visible = HowToDisplay == TypeDisplaying.CatalogItem;

                ServiceLink.ShowObjectsCount = false;
                ServiceLink.Text = ServiceName;
                // ServiceTypeId is set only in FillControlsWithCatalogItemInfo, which runs on the
                // first load. On postbacks it is Guid.Empty, and the portal's service type
                // constant is used instead.
                ServiceLink.SelectedObjects.Add(itemCatalog.ObjectId, ServiceTypeId != Guid.Empty ? ServiceTypeId : Portal.Common.DataContracts.PortalConsts.ServiceTypeID);

                CatalogLink.ShowObjectsCount = false;
                CatalogLink.Text = CatalogName;
                // ObjectID here is the portfolio, because OnWizardLoad replaces it with the
                // fragment's owner when the request named another type.
                CatalogLink.SelectedObjects.Add(ObjectID, Portal.Common.DataContracts.PortalConsts.PortfolioTypeId);

            }

            base.OnPreRender(e);
        }
		
		protected override void OnWizardLoad()
        {
            // new Guid throws on a missing or malformed query value, so ObjectSessionID,
            // SpsObjectModifiedTypeID and SpsObjectModifiedID are required. The fragment id falls
            // back to Guid.Empty.
            SpsObjectSessionId = new Guid(this.Request["ObjectSessionID"]);//The id of the object in the object write session;
            base.Wizard.Header2 = null;
            TypeIdGuid = new Guid(Request["SpsObjectModifiedTypeID"]);//Id of the type of the object in question.
            ObjectID = new Guid(Request["SpsObjectModifiedID"]);
            FragmentId = ConvertHelper.ParseGuid(Request["MultiFragmentModifiedID"], Guid.Empty);

            bool isItCatalogItem = true;
            // When the modified object is not a portfolio, the wizard was opened from another
            // object. The portfolio that owns the fragment is then looked up, and TypeIdGuid and
            // ObjectID are switched to it.
            if (this.TypeIdGuid != SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPortfolioType"))
            {
                this.TypeIdGuid = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPortfolioType");

                // Reads Rows[0] without checking, so the fragment id must match a row. The row
                // gives the owner id, the portfolio currency and the parent used for the defaults.
                DataTable table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem"), "[Expression-ObjectId] AS ObjectID, T(SPSPortfolioClassbase).Currency.CurrencyCode as CurrencyCode, Parent", string.Format("ID='{0}'", FragmentId));
                this.ObjectID = ConvertHelper.ParseGuid(table.Rows[0]["ObjectID"], Guid.Empty);
                string currencyCode = ConvertHelper.ParseString(table.Rows[0]["CurrencyCode"], String.Empty);
                Guid parent = ConvertHelper.ParseGuid(table.Rows[0]["Parent"], Guid.Empty);
                try
                {
                    // In this branch the defaults come from the session object, i.e. the
                    // non-portfolio object the wizard was opened on.
                    SPSObject curObject = ObjectWriter.Instance.GetSessionObject(SpsObjectSessionId, 10000);
                    FillDefaultPricingInfo(curObject, parent, currencyCode);
                }
                finally
                {
                    // Released in finally, so the session is released even when the lookup or the
                    // defaults throw.
                    ObjectWriter.Instance.ReleaseSession(SpsObjectSessionId);
                }
                isItCatalogItem = false;
            }            

            // Only the first load reads the stored row. On postbacks CustomData keeps the values
            // that earlier pages or validation left there.
            if (this.IsWizardFirstLoad)
            {
                // The selection records which fragment is edited; UpdateCurrentSPSObject reads its
                // FragmentId from entry 0.
                this.UserData.SelectObjects.Add(this.ObjectID, this.FragmentId, this.TypeIdGuid);
                if (this.UserData.SelectObjects.Count > 0)
                {
                    if (isItCatalogItem)
                    {
                        try
                        {
                            SPSObject curObject = ObjectWriter.Instance.GetSessionObject(SpsObjectSessionId, 10000);
                            // Resolves the service referenced by the fragment's Service column to
                            // its object id and type, so the service object can be loaded for
                            // defaults. Rows[0] assumes the service exists.
                            DataTable tableService = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "[Expression-ObjectID] AS ObjectID, T(SPSCommonClassBase).TypeID AS TypeID", string.Format("ID='{0}'", ConvertHelper.ParseGuid(curObject["SVCPortfolioClassServiceItem", FragmentId]["Service"], Guid.Empty)));
                            Guid serviceObjectId = ConvertHelper.ParseGuid(tableService.Rows[0]["ObjectID"], Guid.Empty);
                            Guid serviceTypeId = ConvertHelper.ParseGuid(tableService.Rows[0]["TypeID"], Guid.Empty);
                            Guid parent = ConvertHelper.ParseGuid(curObject["SVCPortfolioClassServiceItem", FragmentId]["Parent"], Guid.Empty);

                            // The portfolio stores its currency as an id; the code string is
                            // looked up so that defaults are priced in the catalog currency.
                            object item = curObject["SPSPortfolioClassbase"]["Currency"];
                            DataTable docSpsCurrency = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCurrencyClassBase"), "CurrencyCode", string.Format("ID='{0}'", item));
                            string currencyCode = ConvertHelper.ParseString(docSpsCurrency.Rows[0]["CurrencyCode"], String.Empty);

                            // Order matters here. The defaults must be taken from the service
                            // before FillControlsWithCatalogItemInfo, whose parse fallbacks read
                            // them.
                            SPSObject serviceSpsObject = ObjectRequest.GetSPSObject(serviceTypeId, serviceObjectId);
                            FillDefaultPricingInfo(serviceSpsObject, parent, currencyCode);
                            FillControlsWithCatalogItemInfo(curObject);
                        }
                        finally
                        {
                            ObjectWriter.Instance.ReleaseSession(SpsObjectSessionId);
                        }
                    }
                    else
                    {
                        // The defaults for this branch were already filled above. This loads the
                        // stored portfolio rather than the session object, because TypeIdGuid and
                        // ObjectID now name the portfolio.
                        SPSObject service = ObjectRequest.GetSPSObject(this.TypeIdGuid, this.ObjectID);
                        FillControlsWithCatalogItemInfo(service);
                    }
                }
            }
            // Registers an empty HiddenID field. ValidatePageData reads it back as the payment
            // cycle for non-subscription methods, and ignores it when it is posted empty.
            Page.ClientScript.RegisterHiddenField("HiddenID", "");

            base.OnWizardLoad();
		} 
		
		/// <summary>
		/// If the session object is the portfolio itself, it is edited in place, and no Update is
		/// called here. Otherwise the portfolio is loaded by CatalogId, edited and saved with
		/// Update. The session is then released and the catalog cache cleared, so later reads see
		/// the new prices.
		/// </summary>
		protected override void OnComplete()
        {
            CatalogItem itemCatalog = this.UserData.CustomData;

            Guid typeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSPortfolioType");
            SPSObject spsObject = ObjectWriter.Instance.GetSessionObject(SpsObjectSessionId, 10000);

            // A null session object means the session id no longer resolves; the method throws
            // before touching any data.
            if (spsObject == null)
                throw new ArgumentNullException("spsObject");

            if (spsObject.TypeID == typeId)
            {
                UpdateCurrentSPSObject(spsObject, itemCatalog);
            }
            else
            {
                spsObject = ObjectRequest.GetSPSObject(typeId, itemCatalog.CatalogId);
                UpdateCurrentSPSObject(spsObject, itemCatalog);
                spsObject.Update();
            }

            ObjectWriter.Instance.ReleaseSession(SpsObjectSessionId);
	        base.RegisterReturnValueScript("DontReloadSpsObject");
            ServiceHelper.ClearCatalogCache();
		}

		/// <summary>
		/// Copies the posted control values into CustomData. It returns false on a decimal that
		/// doesn't parse, and on any exception, such as int.Parse on an empty dropdown value.
		/// Sub-items return early, after setting only the set-pricing fields.
		/// </summary>
		public override bool ValidatePageData()
        {
            CatalogItem itemCatalog = this.UserData.CustomData;

            try
            {
                decimal valuedec;
                if (itemCatalog.Parent.HasValue)
                {
                    itemCatalog.CustomPrice = CustomPriceId.Checked;
                    itemCatalog.ChargeInSetCc = ChargeInSet.CurrencyCode;
                    // The selected value is the enum's integer text, e.g. "2" becomes
                    // (ServicePriceType)2.
                    itemCatalog.PaymentInSet = (ServicePriceType)int.Parse(PaymentInSet.SelectedValue);
                    if (!decimal.TryParse(ChargeInSet.Value.ToString(), out valuedec))
                        return false;
                    itemCatalog.ChargeInSet = valuedec;

                    this.UserData.CustomData = itemCatalog;
                    return true;
                }

                itemCatalog.PaymentMethod = (PaymentMethod)int.Parse(PaymentMethod.SelectedValue);
                // Only Subscription takes the cycle from the dropdown. Other methods take it from
                // the posted HiddenID value when one is present, and otherwise keep the previous
                // cycle.
                if (itemCatalog.PaymentMethod == talnerex.SPS.Contracts.Portal.DataContracts.PaymentMethod.Subscription)
                    itemCatalog.PaymentCycle = (PaymentCycle)int.Parse(PaymentCycle.SelectedValue);
                else
                {
                    if (!String.IsNullOrEmpty(Page.Request.Form["HiddenID"]))
                        itemCatalog.PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(Page.Request.Form["HiddenID"]);
                }
                itemCatalog.CustomPrice = CustomPriceId.Checked;
                itemCatalog.Visible = ServiceVisible.Checked;

                // decimal.TryParse uses the current culture. The first amount that fails stops
                // validation, and the later charges are not read.
                if (!decimal.TryParse(Amount.Value.ToString(), out valuedec))
                    return false;
                itemCatalog.Amount = valuedec;
                itemCatalog.AmountCc = Amount.CurrencyCode;

                if (!decimal.TryParse(InstallationCharge.Value.ToString(), out valuedec))
                    return false;
                itemCatalog.InstallationCharge = valuedec;
                itemCatalog.InstallationChargeCc = InstallationCharge.CurrencyCode;

                if (!decimal.TryParse(RepairCharge.Value.ToString(), out valuedec))
                    return false;
                itemCatalog.RepairCharge = valuedec;
                itemCatalog.RepairChargeCc = RepairCharge.CurrencyCode;

                if (!decimal.TryParse(UninstallationCharge.Value.ToString(), out valuedec))
                    return false;
                itemCatalog.UninstallationCharge = valuedec;
                itemCatalog.UninstallationChargeCc = UninstallationCharge.CurrencyCode;

                this.UserData.CustomData = itemCatalog;
                return true;
            }
            catch
            {
                return false;
            }
		}

		/// <summary>
		/// Empty because ValidatePageData already moves the control values into CustomData.
		/// </summary>
		public override void CollectPageData() {}

        /// <summary>
        /// Builds a CatalogItem from the fragment row of the given object and stores it as
        /// CustomData. It sets no controls itself; OnPreRender does that. It also stores the
        /// service type, service name and catalog name for the links.
        /// </summary>
        private void FillControlsWithCatalogItemInfo(SPSObject catalogSpsObject)
        {
             Guid curCatalogId = catalogSpsObject.ObjectID;
            // The row is located by this.FragmentId, so OnWizardLoad must have set it first.
            DataRow catalogItem = catalogSpsObject["SVCPortfolioClassServiceItem", this.FragmentId];

            Guid serviceGuid = ConvertHelper.ParseGuid(catalogItem["Service"], Guid.Empty);
            DataTable curServiceTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "[Expression-ObjectID] AS ServiceObjectID, Name, ArticleID, T(SPSCommonClassBase).TypeID as ServiceTypeId", string.Format("ID='{0}'", serviceGuid));

            Guid serviceObjectID = Guid.Empty;
            Guid serviceTypeID = Guid.Empty;
            string serviceName = string.Empty;
            // If the service is not found, its ids stay Guid.Empty and its name stays empty.
            if (curServiceTable.Rows.Count > 0)
            {
                serviceObjectID = ConvertHelper.ParseGuid(curServiceTable.Rows[0]["ServiceObjectID"], Guid.Empty);
                // Display text is "ArticleID - Name", e.g. article A100 named Backup gives "A100 -
                // Backup".
                serviceName = ConvertHelper.ParseString(curServiceTable.Rows[0]["ArticleID"], String.Empty) + " - " + ConvertHelper.ParseString(curServiceTable.Rows[0]["Name"], String.Empty);
                serviceTypeID = ConvertHelper.ParseGuid(curServiceTable.Rows[0]["ServiceTypeId"], Guid.Empty);
            }

            // Uses the portfolio's ObjectID column as its label, joined to its Name in the same
            // way as the service.
            string catalogName = ConvertHelper.ParseString(catalogSpsObject["SPSPortfolioClassbase"]["ObjectID"], String.Empty) + " - " + ConvertHelper.ParseString(catalogSpsObject["SPSPortfolioClassbase"]["Name"], String.Empty);

            string curCurrencyCode = string.Empty;
            Guid curCurrencyGuid = ConvertHelper.ParseGuid(catalogSpsObject["SPSPortfolioClassbase"]["Currency"], Guid.Empty);
            DataTable curCurrencyTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCurrencyClassBase"), "CurrencyCode", string.Format("ID='{0}'", curCurrencyGuid));
            if (curCurrencyTable.Rows.Count > 0)
            {
                curCurrencyCode = ConvertHelper.ParseString(curCurrencyTable.Rows[0]["CurrencyCode"], String.Empty);
            }

            // Each pricing column falls back to the default taken from the service when it doesn't
            // parse, e.g. a null Amount becomes defaultAmount. Currency code columns fall back to
            // the portfolio's currency code instead.
            PaymentMethod paymentmethod = ParseEnum(catalogItem["PaymentMethod"], defaultPaymentMethod);
            PaymentCycle paymentcycle = ParseEnum(catalogItem["PaymentCycle"], defaultPaymentCycle);
            ServicePriceType paymentinset = ParseEnum(catalogItem["PaymentInSet"], defaultPaymentInSet);
            decimal chargeinset = ConvertHelper.ParseDecimal(catalogItem["ChargeInSet"], defaultChargeInSet);
            string chargeincc = ConvertHelper.ParseString(catalogItem["ChargeInSet__CC"], curCurrencyCode);
            decimal amount = ConvertHelper.ParseDecimal(catalogItem["Amount"], defaultAmount);
            string amountcc = ConvertHelper.ParseString(catalogItem["Amount__CC"], curCurrencyCode);
            decimal installationcharge = ConvertHelper.ParseDecimal(catalogItem["InstallationCharge"], defaultInstallationCharge);
            string installationcc = ConvertHelper.ParseString(catalogItem["InstallationCharge__CC"], curCurrencyCode);
            decimal repaircharge = ConvertHelper.ParseDecimal(catalogItem["RepairCharge"], defaultRepairCharge);
            string repaircc = ConvertHelper.ParseString(catalogItem["RepairCharge__CC"], curCurrencyCode);
            decimal uninstallcharge = ConvertHelper.ParseDecimal(catalogItem["UninstallationCharge"], defaultUninstallationCharge);
            string uninstallcc = ConvertHelper.ParseString(catalogItem["UninstallationCharge__CC"], curCurrencyCode);
            // A null Parent marks a top-level item; any value makes it a sub-item priced within a
            // set.
            Guid? parent = catalogItem.IsNull("Parent") ? (Guid?)null : ConvertHelper.ParseGuid(catalogItem["Parent"]);
            bool visible = ConvertHelper.ParseBool(catalogItem["Visible"], false);
            bool customPrice = ConvertHelper.ParseBool(catalogItem["CustomPrice"], false);

            // ObjectId here is the service's object id and CatalogId is the portfolio's.
            // OnPreRender and OnComplete rely on this split.
            CatalogItem catalogItemCustomData = new CatalogItem()
                                                    {
                                                        CustomPrice = customPrice,
                                                        Visible = visible,
                                                        PaymentInSet = paymentinset,
                                                        ChargeInSet = chargeinset,
                                                        ChargeInSetCc = chargeincc,
                                                        PaymentMethod = paymentmethod,
                                                        PaymentCycle = paymentcycle,
                                                        Amount = amount,
                                                        AmountCc = amountcc,
                                                        InstallationCharge = installationcharge,
                                                        InstallationChargeCc = installationcc,
                                                        RepairCharge = repaircharge,
                                                        RepairChargeCc = repaircc,
                                                        UninstallationCharge = uninstallcharge,
                                                        UninstallationChargeCc = uninstallcc,
                                                        Parent = parent,
                                                        ObjectId = serviceObjectID,
                                                        CatalogId = curCatalogId,
                                                    };
            CurrencyCode = curCurrencyCode;
            this.UserData.CustomData = catalogItemCustomData;

            ServiceTypeId = serviceTypeID;
            ServiceName = serviceName;
            CatalogName = catalogName;
        }

        /// <summary>
        /// Writes CustomData into the fragment row and chooses one of three layouts. It clears the
        /// columns of the layout not in use, so the row never keeps stale prices from it. If the
        /// row is not found, nothing is written.
        /// </summary>
        private void UpdateCurrentSPSObject(SPSObject curObject, CatalogItem itemCatalog)
        {
            DataRow rw = curObject["SVCPortfolioClassServiceItem", this.UserData.SelectObjects[0].FragmentId];

            if (rw != null)
            {
                rw["CustomPrice"] = itemCatalog.CustomPrice;
                rw["Visible"] = itemCatalog.Visible;

                // Without a custom price both column groups are cleared, so the item carries no
                // stored prices of its own.
                if (!itemCatalog.CustomPrice)
                {
                    ClearCatalogItemTopLevel(rw);
                    ClearCatalogItemBottomLevel(rw);
                }
                else if (itemCatalog.Parent.HasValue)
                {
                    ClearCatalogItemTopLevel(rw);

                    rw["PaymentInSet"] = (int)itemCatalog.PaymentInSet;
                    // The set charge is stored only for the two by-quantity set types; every other
                    // set type stores null.
                    if (itemCatalog.PaymentInSet == ServicePriceType.Set20ByQuantity || itemCatalog.PaymentInSet == ServicePriceType.Set40ByQuantity)
                        rw["ChargeInSet"] = itemCatalog.ChargeInSet;
                    else
                        rw["ChargeInSet"] = DBNull.Value;
                    rw["ChargeInSet__CC"] = itemCatalog.ChargeInSetCc;
                }
                else
                {
                    // A top-level item clears the set columns and writes the method, the cycle,
                    // the four charges and their currency codes.
                    ClearCatalogItemBottomLevel(rw);

                    rw["PaymentCycle"] = (int)itemCatalog.PaymentCycle;
                    rw["PaymentMethod"] = (int)itemCatalog.PaymentMethod;

                    rw["Amount__CC"] = itemCatalog.AmountCc;
                    rw["InstallationCharge__CC"] = itemCatalog.InstallationChargeCc;
                    rw["RepairCharge__CC"] = itemCatalog.RepairChargeCc;
                    rw["UninstallationCharge__CC"] = itemCatalog.UninstallationChargeCc;

                    // CompanyReady stores no amount. The three other charges are stored whatever
                    // the method.
                    if (itemCatalog.PaymentMethod == talnerex.SPS.Contracts.Portal.DataContracts.PaymentMethod.CompanyReady)
                        rw["Amount"] = DBNull.Value;
                    else
                        rw["Amount"] = itemCatalog.Amount;

                    rw["InstallationCharge"] = itemCatalog.InstallationCharge;
                    rw["RepairCharge"] = itemCatalog.RepairCharge;
                    rw["UninstallationCharge"] = itemCatalog.UninstallationCharge;
                }
            }
        }

        /// <summary>
        /// Asks CatalogItemHelper for default prices from the service's article row, the parent and
        /// the catalog currency. Only the amounts and enum choices are kept; the currency codes it
        /// returns are not copied.
        /// </summary>
        private void FillDefaultPricingInfo(SPSObject serviceSpsObject, Guid parent, string catalogCurrencyCode)
        {
            CatalogItem data = CatalogItemHelper.GetDefaultData(serviceSpsObject["SPSArticleClassBase"], parent, catalogCurrencyCode);
            defaultPaymentMethod = data.PaymentMethod;
            defaultPaymentCycle = data.PaymentCycle;
            defaultAmount = data.Amount;
            defaultInstallationCharge = data.InstallationCharge;
            defaultRepairCharge = data.RepairCharge;
            defaultUninstallationCharge = data.UninstallationCharge;
            defaultPaymentInSet = data.PaymentInSet;
            defaultChargeInSet = data.ChargeInSet;
        }

        /// <summary>
        /// Boxes the default to get its int value, parses the input with that as fallback, and
        /// casts the int back through object. T must be an enum whose underlying type is int, or
        /// the casts throw InvalidCastException.
        /// </summary>
        private static T ParseEnum<T>(object value, T defaultValue)
        {
            return ((T)((object)(ConvertHelper.ParseInt(value, (int)((object)(defaultValue))))));
        }

        /// <summary>
        /// Clears the set-pricing columns that only sub-items use.
        /// </summary>
        private static void ClearCatalogItemBottomLevel(DataRow catalogItem)
        {
            catalogItem["ChargeInSet__CC"] = DBNull.Value;
            catalogItem["ChargeInSet"] = DBNull.Value;
            catalogItem["PaymentInSet"] = DBNull.Value;
        }

        /// <summary>
        /// Clears the standalone pricing columns that only top-level items use, each charge with
        /// its currency code.
        /// </summary>
        private static void ClearCatalogItemTopLevel(DataRow catalogItem)
        {
            catalogItem["Amount__CC"] = DBNull.Value;
            catalogItem["Amount"] = DBNull.Value;
            catalogItem["InstallationCharge__CC"] = DBNull.Value;
            catalogItem["InstallationCharge"] = DBNull.Value;
            catalogItem["RepairCharge__CC"] = DBNull.Value;
            catalogItem["RepairCharge"] = DBNull.Value;
            catalogItem["UninstallationCharge__CC"] = DBNull.Value;
            catalogItem["UninstallationCharge"] = DBNull.Value;
            catalogItem["PaymentCycle"] = DBNull.Value;
            catalogItem["PaymentMethod"] = DBNull.Value;
        }
		}
}
