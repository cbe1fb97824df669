/*
 * Shows a delivery-details form for a catalog order, return, repair or rebook, fills it from
 * either a user or an order-item record, and turns the posted input into the matching order
 * service call. SourceType and SourceObjectID steer the data query through ObjectClassId,
 * GetAdditionalColumns and GetWhereExpression, and BindData keeps the single resulting row. On
 * first load InitControls sets visibility and texts, and LoadDeliveryInformation copies that row
 * into the inputs at PreRender. On postback SaveData builds an OrderInfo from the inputs and
 * session, validates it and sends it to one of four order paths. It then writes the created order
 * link and titles into a hidden field for the client scripts registered in RegisterScripts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Valnonex.Common.Html;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public partial class OrderDeliveryInformation : DataBoundUserControl
    {
        /// <summary>
        /// Only the class-resolution and where-clause code reads this; Guid.Empty yields a where
        /// clause matching the empty GUID.
        /// </summary>
        private Guid _sourceObjectID = Guid.Empty;
        /// <summary>
        /// Set only by BindData, and only when exactly one row comes back; stays null otherwise.
        /// </summary>
        private DataRow _dataRow = null;
        /// <summary>
        /// Lives for one request only; SaveData fills it with the orders created during that
        /// postback.
        /// </summary>
        private List<Guid> _ordersId = new List<Guid>();
        private OrderDeliveryInformationSourceType _sourceType;
        private bool _isReadOnly;
        private Guid _rebookCostCenterId;
        private Guid _rebookRecipientId;
        private ServiceCatalogConfigurationAttributes _serviceCatalogConfig;

        /// <summary>
        /// Maps SourceType to a schema class name; any value other than User or Order leaves the ID
        /// empty and throws, so SourceType must be set before the base class reads this.
        /// </summary>
        protected override Guid ObjectClassId
        {
            get
            {
                Guid itemClassID = Guid.Empty;
                switch(SourceType)
                {
                    case OrderDeliveryInformationSourceType.User:
                        itemClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
                        break;
                    case OrderDeliveryInformationSourceType.Order:
                        itemClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSelfServiceOrderItemClassBase");
                        break;
                }
                if(itemClassID == Guid.Empty)
                    throw new ArgumentException("itemClassID is Guid.Empty");
                return itemClassID;
            }
        }

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        /// <summary>
        /// The booking lists and process flags are kept in ViewState so SaveData still sees them on
        /// the postback; the plain-field properties below must be set again on every request.
        /// </summary>
        public Guid[] UninstallationBookings
        {
            get { return ViewState["UninstallationBookings"] is Guid[] ? (Guid[])ViewState["UninstallationBookings"] : null; }
            set { ViewState["UninstallationBookings"] = value; }
        }

        public Guid[] RepairBookings
        {
            get { return ViewState["RepairBookings"] is Guid[] ? (Guid[])ViewState["RepairBookings"] : null; }
            set { ViewState["RepairBookings"] = value; }
        }

        public Guid[] RebookBookings
        {
            get { return ViewState["RebookBookings"] is Guid[] ? (Guid[])ViewState["RebookBookings"] : null; }
            set { ViewState["RebookBookings"] = value; }
        }

        /// <summary>
        /// Stored in a field, not ViewState, so the host must assign it on each request before data
        /// loading and class lookup run.
        /// </summary>
        public OrderDeliveryInformationSourceType SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        public Guid SourceObjectID
        {
            get { return _sourceObjectID; }
            set { _sourceObjectID = value; }
        }

        protected DataRow DataRow
        {
            get { return _dataRow; }
        }

        /// <summary>
        /// Get or set IsReadOnly flag on control.
        /// </summary>
        /// <remarks>When IsReadOnly is true, all inputs will be disabled and buttons "Submit" and "Back" will be hided</remarks>
        public bool IsReadOnly
        {
            // OnInit reads this flag, so it has to be assigned before the control's Init phase to
            // keep the Previous handler unwired.
            get { return _isReadOnly; }
            set { _isReadOnly = value; }
        }

        /// <summary>
        /// Indicate whether the page is request for cost center decider.
        /// </summary>
        protected bool IsCostCenterDeciderView
        {
            // True whenever the request carries an IsCostCenterView value, even an empty one; only
            // null counts as absent.
            get { return Request["IsCostCenterView"] != null; }
        }

        public bool IsRebookProcess
        {
            get
            {
                // An unset ViewState entry reads as false, so only an explicit true switches the
                // rebook mode on.
                object value = ViewState["IsRebookProcess"];
                return value != null ? (bool)value : false;
            }
            set
            {
                ViewState["IsRebookProcess"] = value;
            }
        }

        public Guid RebookCostCenterId
        {
            get { return _rebookCostCenterId; }
            set { _rebookCostCenterId = value; }
        }

        public Guid RebookRecipientId
        {
            get { return _rebookRecipientId; }
            set { _rebookRecipientId = value; }
        }

        public bool IsReturnProcess
        {
            get
            {
                object value = ViewState["IsReturnProcess"];
                return value != null ? (bool)value : false;
            }
            set
            {
                ViewState["IsReturnProcess"] = value;
            }
        }

        public bool IsRepairProcess
        {
            get
            {
                object value = ViewState["IsRepairProcess"];
                return value != null ? (bool)value : false;
            }
            set
            {
                ViewState["IsRepairProcess"] = value;
            }
        }

        /// <summary>
        /// Get the instruction text.
        /// </summary>
        protected string InstructionText
        {
            get
            {
                return GetInstructionText();
            }
        }

        /// <summary>
        /// Loaded from the global provider the first time it is read and cached for the life of
        /// this control instance.
        /// </summary>
        private ServiceCatalogConfigurationAttributes ServiceCatalogConfig
        {
            get
            {
                    if (_serviceCatalogConfig == null)
                    {
                        _serviceCatalogConfig = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
                    }
                    return _serviceCatalogConfig;
            }
        }

        public Guid OrderId
        {
            get
            {
                // After a rebook that created several orders this returns only the first one;
                // before SaveData it is Guid.Empty.
                return _ordersId.Count > 0 ? _ordersId[0] : Guid.Empty;
            }
        }

        #region - Events -

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Runs after the load phase, when BindData may already have set DataRow; on postbacks
            // the inputs keep their posted values instead of being reloaded.
            if (!this.IsPostBack)
            {
                LoadDeliveryInformation();

                InitCheckboxesJS();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Runs only on the first request, because texts, visibility and the client-click
            // script are kept in view state across postbacks.
            if (!this.Page.IsPostBack)
            {
                InitControls();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            if (!IsReadOnly)
            {
                // The server-side submit handler is attached to the hidden submitBtn; the visible
                // buttonSubmit only carries the client script set in InitControls.
                buttonPrevious.Click += new EventHandler(ButtonPreviousServerClick);
            }
            submitBtn.Click += new EventHandler(SubmitBtnClick);
            base.OnInit(e);
        }

        #endregion

        #region - Getting user input -

        private void SubmitBtnClick(object sender, EventArgs e)
        {
            SaveData();
        }
        private void SaveData()
        {
            OrderInfo orderInfo;
            // A return needs the uninstall variant of the order info so it can carry the selected
            // booking IDs.
            if(IsReturnProcess)
            {
                var uninstOrderInfo = GetOrderInfo<UninstallOrderInfo>();
                uninstOrderInfo.BookingIds = UninstallationBookings;
                orderInfo = uninstOrderInfo;
            }
            else
                orderInfo = GetOrderInfo<OrderInfo>();
            // Subscribers run before validation, so they can still change orderInfo and affect
            // whether SubmitDataValidate passes.
            OnDataSubmitting(orderInfo);

            // If validation fails, no order is created and the session, breadcrumbs and hidden
            // result stay untouched.
            if(SubmitDataValidate(orderInfo))
            {
                // The process flags are tested in a fixed order: return beats repair, repair beats
                // rebook, and the shopping cart is used only when none is set.
                if(IsReturnProcess)
                {
                    Guid orderID = ((ICatalogOrderService)PortalServices.GetOrderService()).CreateUninstallOrder(orderInfo as UninstallOrderInfo);
                    _ordersId.Add(orderID);
                }
                else if(IsRepairProcess)
                {
                    Guid orderID = PortalServices.GetOrderService().CreateRepairOrder(orderInfo, RepairBookings);
                    _ordersId.Add(orderID);
                }
                else if(IsRebookProcess)
                {
                    var toReserve = new List<Guid>();
                    // The explicitly chosen bookings come first, and related bookings posted by
                    // the client are added after them without duplicates.
                    toReserve.AddRange(RebookBookings);
                    AddRelatedBookingsId(ref toReserve);

                    // Of the collected delivery data only Reason is used here; the new cost center
                    // and user come from the rebook lookups, and uninstall bookings may go through
                    // without approval.
                    Guid[] orders = PortalServices.GetOrderService().CreateAdjustmentOrder(new AdjustmentOrderInfo()
                    {
                        Bookings = toReserve.ToArray(),
                        NewCostCenterId = rebookCostCenterTextBoxLink.ReferencedFragmentID,
                        NewUserId = rebookRecipientTextBoxLink.ReferencedFragmentID,
                        ApproveInstallBookings = false,
                        ApproveUninstallBookings = false,
                        UseUninstallWithoutApproval = true,
                        Comments = orderInfo.Reason
                    });

                    if(orders != null && orders.Length > 0)
                    {
                        _ordersId.AddRange(orders);
                    }
                }
                else
                {
                    // The cart order is created through the REST catalog service using the current
                    // cart ID, not through PortalServices.
                    orderInfo.ShoppingCartObjectId = ShoppingCartHelper.GetShoppingCartId();
                    Guid orderID = new Valnonex.Services.Client.RestGenericServiceFactory<Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogOrderRestService>().Execute(svc => svc.CreateOrderFromShoppingCart(orderInfo));
                    _ordersId.Add(orderID);

                    // After a cart order the cart counter is reset and the order recipient falls
                    // back to the logged-in user, with that user's cost center or Guid.Empty when
                    // none is stored.
                    ShoppingCartHelper.ShoppingCartItemsCount = 0;
                    SessionHelper.CurrentOrderRecipient = SessionHelper.CurrentUserID;
                    object val = ClassReader.GetValue("SPSUserClassBase", SessionHelper.CurrentOrderRecipient, "T(SPSCommonClassBase).CostCenter");
                    Guid costCenterID = (val is Guid) ? (Guid)val : Guid.Empty;
                    SessionHelper.CurrentOrderCostCenter = costCenterID;
                }

                OnDataSubmitted(orderInfo);

                // No hidden result is written when no order ID came back, for example when a
                // rebook returned null or an empty array.
                if(_ordersId.Count > 0)
                {
                    string orderDetailsUrl = string.Format("{0}?OrderID={1}", ResolveUrl("~/Portal/Pages/Workplace/OrderDetails.aspx"), _ordersId[0]);
                    string[] titles = Order.GetOrderTitles(_ordersId.ToArray());
                    // Packs the result as url<<<titles<<<returnFlag<<<rebookFlag, with titles
                    // joined by >>>; two orders titled A and B with return bookings give
                    // "...OrderID=first<<<A>>>B<<<true<<<false".
                    hiddenSubmitResult.Value = string.Format("{0}<<<{1}<<<{2}<<<{3}", orderDetailsUrl, string.Join(">>>", titles),
                        UninstallationBookings != null ? "true" : "false", RebookBookings != null ? "true" : "false");
                }

                BreadcrumbsHelper.RemoveBreadcrumbsFromSession();
                SessionHelper.ClearAllOrderRecipientInfo();
            }
        }

        /// <summary>
        /// Merges the comma-separated IDs from hiddenRelatedBookings into the list; unparsable
        /// parts become Guid.Empty and are skipped, as are IDs already present.
        /// </summary>
        private void AddRelatedBookingsId(ref List<Guid> bookingsId)
        {
            if(bookingsId != null && !string.IsNullOrEmpty(hiddenRelatedBookings.Value))
            {
                string[] ids = hiddenRelatedBookings.Value.Split(",".ToCharArray());
                if(ids != null)
                {
                    foreach(string bookingId in ids)
                    {
                        Guid id = ConvertHelper.ParseGuid(bookingId, Guid.Empty);
                        if(id != Guid.Empty && !bookingsId.Contains(id))
                        {
                            bookingsId.Add(id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the order info through the base factory so custom data-contract fields can be
        /// attached, then adds delivery choices from the form and recipient, cost center and
        /// catalog from the session.
        /// </summary>
        private T GetOrderInfo<T>() where T : OrderInfo, new()
        {
            T orderInfo = CreateCustomDataContractObject<T>();

            // The "pickup from address" radio marks delivery to an address, and only then are
            // street, ZIP, city and country copied; an empty or invalid country value goes through
            // ParseInt.
            bool isDeliveryToAddress = radioButtonPickupFromAddress.Checked;
            orderInfo.IsDeliveryToAddress = isDeliveryToAddress;
            if(isDeliveryToAddress)
            {
                orderInfo.DeliveryStreet = streetInput.Text;
                orderInfo.DeliveryZIP = zipInput.Text;
                orderInfo.DeliveryCity = cityInput.Text;
                orderInfo.DeliveryCountry = ConvertHelper.ParseInt(countryDropDown.SelectedValue);
            }

            bool isDeliveryToAnotherUser = radioButtonPickupFromAnotherPerson.Checked;
            // Delivery user and location are set only for the another-person choice; with the
            // recipients choice both keep their defaults.
            if(isDeliveryToAnotherUser)
            {
                orderInfo.DeliveryUserID = recipientTextBoxLink.ReferencedFragmentID;
                orderInfo.DeliveryLocationID = locationTextBoxLink.ReferencedFragmentID;
            }

            orderInfo.Reason = commentsTextArea.Value;
            orderInfo.RecipientID = SessionHelper.CurrentOrderRecipient;
            orderInfo.CostCenterID = SessionHelper.CurrentOrderCostCenter;
            orderInfo.RequestorID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            orderInfo.CatalogId = SessionHelper.CurrentPortfolio;
            orderInfo.RequestorIsCostCenterDecider = this.IsCostCenterDeciderView;

            return orderInfo;
        }
        #endregion

        #region - Initializing page controls -
        /// <summary>
        /// Picks the localized instruction text; rebook ignores AskDeliveryInformation, the Order
        /// source ignores all process flags, and an unknown SourceType returns an empty string.
        /// </summary>
        private string GetInstructionText()
        {
            string text = String.Empty;

            switch(SourceType)
            {
                case OrderDeliveryInformationSourceType.User:
                    if(IsRebookProcess)
                    {
                        text = GetPageString("RebookDeliveryDescription");
                    }
                    else if(IsReturnProcess)
                    {
                        if(ServiceCatalogConfig.AskDeliveryInformation)
                        {
                            text = GetPageString("ReturnDeliveryDescription");
                        }
                        else
                        {
                            text = GetPageString("AddFutherCommentsForOrder");
                        }
                    }
                    else if(IsRepairProcess)
                    {
                        if(ServiceCatalogConfig.AskDeliveryInformation)
                        {
                            text = GetPageString("RepairDeliveryDescription");
                        }
                        else
                        {
                            text = GetPageString("AddFutherCommentsForRepairRequest");
                        }
                    }
                    else
                    {
                        if(ServiceCatalogConfig.AskDeliveryInformation)
                        {
                            text = GetPageString("DeliveryDescription");
                        }
                        else
                        {
                            text = GetPageString("AddFutherCommentsForOrder");
                        }
                    }
                    break;
                case OrderDeliveryInformationSourceType.Order:
                    if(ServiceCatalogConfig.AskDeliveryInformation)
                    {
                        text = GetPageString("OrderDeliveryDestinationDescription");
                    }
                    else
                    {
                        text = GetPageString("OrderDeliveryCommentsDescription");
                    }
                    break;
            }

            return text;
        }

        /// <summary>
        /// Adds a body onLoad call with the ask-delivery flag as a lower-case JavaScript boolean,
        /// but only in the cost center decider view outside rebook and only if the master page has
        /// a pageBody element.
        /// </summary>
        private void InitCheckboxesJS()
        {
            if(IsCostCenterDeciderView && !IsRebookProcess)
            {
                HtmlGenericControl pageBody = this.Page.Master.FindControl("pageBody") as HtmlGenericControl;
                if(pageBody != null)
                {
                    string onLoadJS = string.Format("OnDeliveryRecipientClick(null,{0});", ServiceCatalogConfig.AskDeliveryInformation.ToString().ToLower());
                    pageBody.Attributes.Add("onLoad", onLoadJS);
                }
            }
        }

        #endregion

        #region - Event Handlers -

        private void ButtonPreviousServerClick(object sender, EventArgs e)
        {
            // Leaves the form without saving and returns to the shopping cart page.
            Response.Redirect(ResolveUrl("~/Portal/Pages/Catalog/ShoppingCart.aspx"));
        }

        /// <summary>
        /// Sets the form up for the current process on first load; InitButtons and InitLabels run
        /// last so they see the final mode.
        /// </summary>
        private void InitControls()
        {
            // Rebook shows its own recipient and cost center table instead of the delivery fields,
            // which also stay hidden when the configuration does not ask for delivery information.
            this.AllDeliveryInformationPlaceHolder.Visible = ServiceCatalogConfig.AskDeliveryInformation && !IsRebookProcess;
            this.RebookInformationTable.Visible = IsRebookProcess;
            // Submit is shown only when there is something to submit: selected bookings for
            // return, repair or rebook, otherwise at least one cart item.
            this.buttonSubmit.Visible = IsReturnProcess ? UninstallationBookings != null && UninstallationBookings.Length > 0 :
                IsRepairProcess ? RepairBookings != null && RepairBookings.Length > 0 :
                IsRebookProcess ? RebookBookings != null && RebookBookings.Length > 0 : ShoppingCartHelper.GetShoppingCartItemsCount(true) > 0;

            if(!IsReadOnly)
            {
                string isReturn = IsReturnProcess.ToString().ToLower();
                string isRebook = IsRebookProcess.ToString().ToLower();
                string isRepair = IsRepairProcess.ToString().ToLower();
                // SubmitButtonClick gets the three process flags as JavaScript booleans; a false
                // result cancels the button's postback.
                buttonSubmit.OnClientClick = string.Format(" var result = SubmitButtonClick(this, {0}, {1}, {2}); if (result == false) return false;",
                    isReturn, isRebook, isRepair);
            }

            this.buttonsPlaceHolder.Visible = !IsReadOnly;
            this.radionButtonPersonAddressTr.Visible = !IsReadOnly;

            // Pickup wording is used for returns and for the decider view outside repair; the
            // recipients option appears only to deciders, and otherwise another-person is
            // preselected.
            if((IsCostCenterDeciderView && !IsRepairProcess) || IsReturnProcess)
            {
                radioButtonOtherPlaceHolder.Visible = !IsReadOnly;
                this.radioButtonPickupFromRecipients.Text = GetPageString("PickupFromRecipients");
                this.radioButtonPickupFromAnotherPerson.Text = this.IsCostCenterDeciderView ? GetPageString("PickupFromAnotherPerson") : GetPageString("PickupFromRecipientOrAnotherPerson");
                this.radioButtonPickupFromAddress.Text = GetPageString("PickupFromAddress");
                this.radioButtonPickupFromRecipients.Checked = true;
                this.radioButtonPickupFromRecipients.Visible = IsCostCenterDeciderView;
                this.radioButtonPickupFromAnotherPerson.Checked = !IsCostCenterDeciderView;
                // In both branches the address inputs start disabled on the server, and their
                // values reach the order only when the address radio is checked.
                this.cityInput.Enabled = false;
                this.countryDropDown.Enabled = false;
                this.zipInput.Enabled = false;
                this.streetInput.Enabled = false;
            }
            else
            {
                // Outside pickup mode, repair shows repair-location wording and other processes
                // show delivery wording, with the recipient option preselected.
                this.radioButtonPickupFromAddress.Text = IsRepairProcess ? GetPageString("RepairLocationAddress") : GetPageString("DeliveryToAddress");
                this.radioButtonPickupFromAnotherPerson.Text = IsRepairProcess ? GetPageString("RepairLocationRecipient") : GetPageString("DeliveryToRecipient");
                this.radioButtonPickupFromAnotherPerson.Checked = true;
                this.cityInput.Enabled = false;
                this.countryDropDown.Enabled = false;
                this.zipInput.Enabled = false;
                this.streetInput.Enabled = false;
            }

            // Read-only mode locks the lookups and the comment box as well, since hiding the
            // buttons alone would leave them editable.
            if(_isReadOnly)
            {
                recipientTextBoxLink.ReadOnly = true;
                recipientTextBoxLink.ShowLookupButton = false;
                locationTextBoxLink.ReadOnly = true;
                locationTextBoxLink.ShowLookupButton = false;
                commentsTextArea.Attributes.Add("readonly", "readonly");
                commentsTextArea.Attributes.Add("class", "disabledTextBox");

                ((WebControl)rebookCostCenterTextBoxLink).Enabled = false;
                rebookCostCenterTextBoxLink.ShowLookupButton = false;
                ((WebControl)rebookRecipientTextBoxLink).Enabled = false;
                rebookRecipientTextBoxLink.ShowLookupButton = false;
            }

            InitButtons();
            InitLabels();
        }

        private void InitLabels()
        {
            this.instructionLabelCell.InnerHtml = this.InstructionText;

            this.recipientLabelCell.InnerHtml = GetPageString("Recipient");
            this.streetLabelCell.InnerHtml = GetPageString("Street");
            this.locationLabelCell.InnerHtml = GetPageString("Location");
            this.zipCityLabelCell.InnerHtml = GetPageString("ZipCity");
            this.countryLabelCell.InnerHtml = GetPageString("Country");
            this.commentsLabelCell.InnerHtml = GetPageString("Comments");

            this.rebookRecipientLabelCell.InnerHtml = GetPageString("Recipient");
            this.rebookCostCenterLabelCell.InnerHtml = GetPageString("CostCenter");
        }

        private void InitButtons()
        {
            if(IsReturnProcess)
            {
                // Only return, repair and rebook get their own progress-bar texts; a plain cart
                // order keeps the button's defaults.
                buttonSubmit.ProgressBarTitleResourceID = "ProgressBar.SubmitReturn.Title";
                buttonSubmit.ProgressBarDescriptionResourceID = "ProgressBar.SubmitReturn.Description";
            }
            else if(IsRepairProcess)
            {
                buttonSubmit.ProgressBarTitleResourceID = "ProgressBar.SubmitRepair.Title";
                buttonSubmit.ProgressBarDescriptionResourceID = "ProgressBar.SubmitRepair.Description";
            }
            else if(IsRebookProcess)
            {
                buttonSubmit.ProgressBarTitleResourceID = "ProgressBar.SubmitRebook.Title";
                buttonSubmit.ProgressBarDescriptionResourceID = "ProgressBar.SubmitRebook.Description";
            }

            // The helper receives all three buttons with their ranks and picks the one to color
            // from them.
            Dictionary<PortalButton, int> buttonsWithPriority = new Dictionary<PortalButton, int>()
            {
                { buttonSubmit, 1 },
                { buttonPrevious, 2 },
                { this.btnEmpty, 3 }
            };
            ButtonsHelper.ColorButtonWithHighestPriority(buttonsWithPriority);
        }

        /// <summary>
        /// Copies the bound row into the inputs; when DataRow is null only the country list is
        /// prepared and every other field stays empty.
        /// </summary>
        private void LoadDeliveryInformation()
        {
            countryDropDown.Items.Clear();
            // In read-only mode the country list is not filled from the pickup class, so it ends
            // up with at most the single stored country name.
            if(!IsReadOnly) PickupHelper.FillDropDownListFromPickupClass(countryDropDown, "SPSLocationPickupCountry", String.Empty, "DisplayString");
            if(DataRow != null)
            {
                cityInput.Text = DataHelper.GetRowValue(DataRow, "DeliveryCity");
                zipInput.Text = DataHelper.GetRowValue(DataRow, "DeliveryZip");
                streetInput.Text = DataHelper.GetRowValue(DataRow, "DeliveryStreet");
                int country = DataHelper.GetRowValue<int>(DataRow, "DeliveryCountry");
                if(IsReadOnly)
                {
                    // A country value of zero or less is treated as no country, and the read-only
                    // list stays empty.
                    if(country > 0)
                    {
                        countryDropDown.Items.Add(DataRow["DeliveryCountryName"].ToString());
                    }
                }
                else
                {
                    // In edit mode the stored country code selects the matching list item.
                    countryDropDown.SelectedValue = country.ToString();
                }

                // An order carries its own delivery recipient, while the user-based form uses the
                // recipient chosen in the session.
                recipientTextBoxLink.ReferencedFragmentID = SourceType == OrderDeliveryInformationSourceType.Order
                    ? DataHelper.GetRowValue<Guid>(DataRow, "DeliveryRecipient")
                    : SessionHelper.CurrentOrderRecipient;
                locationTextBoxLink.ReferencedFragmentID = DataHelper.GetRowValue<Guid>(DataRow, "DeliveryLocation");

                if(IsRebookProcess)
                {
                    // Preset rebook targets are applied only when the form is shown for an order
                    // item.
                    if(SourceType == OrderDeliveryInformationSourceType.Order)
                    {
                        rebookRecipientTextBoxLink.ReferencedFragmentID = RebookRecipientId;
                        rebookCostCenterTextBoxLink.ReferencedFragmentID = RebookCostCenterId;
                    }
                }

                string comment = DataHelper.GetRowValue(DataRow, "DeliveryComment");
                // Stored comments may contain HTML, so they are turned into plain text before
                // going into the textarea.
                commentsTextArea.Value = HtmlConverter.IsHtml(comment) ? HtmlConverter.ConvertHtmlToPlainText(comment) : comment;
            }
        }

        #endregion

        #region - Base class overrides -

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // The AjaxOrder type is registered so the page's scripts can call its server methods.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxOrder), this.Page);

            PageHelper.RegisterClientScriptInclude(this.Page, ResolveUrl("~/Portal/Scripts/ShoppingCart.js"));
            PageHelper.RegisterClientScriptInclude(this.Page, ResolveUrl("~/Portal/Pages/Workplace/UserControls/OrderDeliveryInformation.js"));
            // Declares global JavaScript variables with the client IDs the included scripts use;
            // the placeholders {0} to {17} must stay in step with the argument list below.
            string startupJS = string.Format(@"	var deliveryRecipientControlID = '{0}'; var deliveryLocationControlID = '{1}';
                        var deliveryStreetControlID = '{2}'; var deliveryZipControlID = '{3}';
            			var deliveryCountryControlID = '{4}'; var deliveryCityControlID = '{5}';
                        var deliveryRecipientControl = '{6}'; var deliveryLocationControl = '{7}';
                        var commentsTextAreaID = '{8}'; var deliveryToAddressRadioButtonID='{9}';
                        var hiddenSubmitResultID = '{10}'; var submitBtnID = '{11}';  var submitPortalBtnId = '{12}';
						var rebookRecipientControlID = '{13}'; var rebookCostCenterControlID = '{14}';
						var hiddenRelatedBookingsID = '{15}'; var servicesOverviewURL = '{16}'; var rebookCostCenterClientID = '{17}';
						var shoppingCart = new talnerex.Objects.createObject('ShoppingCart');",
                                ((Control)recipientTextBoxLink).ClientID, ((Control)locationTextBoxLink).ClientID, streetInput.ClientID, zipInput.ClientID, 
                                countryDropDown.ClientID, cityInput.ClientID, recipientTextBoxLink.ClientControlID, locationTextBoxLink.ClientControlID,
                                commentsTextArea.ClientID, radioButtonPickupFromAddress.ClientID, hiddenSubmitResult.ClientID, submitBtn.ClientID, buttonSubmit.ClientID,
                                rebookRecipientTextBoxLink.ClientControlID, rebookCostCenterTextBoxLink.ClientControlID, hiddenRelatedBookings.ClientID, ResolveUrl("~/Portal/Pages/HomePage/ServicesOverview.aspx"), ((Control)rebookCostCenterTextBoxLink).ClientID);
            // The fixed key registers this script only once per page.
            PageHelper.RegisterStartupJS(this.Page, "OrderDeliveryInformationStartupJS", startupJS);
        }

        /// <summary>
        /// Both branches return the same column aliases, such as DeliveryStreet and
        /// DeliveryComment, so LoadDeliveryInformation reads one shape of row; an unknown
        /// SourceType returns an empty string.
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            string expression = string.Empty;

            switch(SourceType)
            {
                case OrderDeliveryInformationSourceType.User:
                    // For a user the address comes from the user's location, and the comment is
                    // taken from the shopping cart item whose ID matches the current cart.
                    expression = string.Format(@"T(SPSCommonClassBase).Location.T(SPSAddressClassBase).Street as DeliveryStreet,
                            T(SPSCommonClassBase).Location.T(SPSAddressClassBase).Zip as DeliveryZip,
                            T(SPSCommonClassBase).Location.T(SPSAddressClassBase).City as DeliveryCity,
                            T(SPSCommonClassBase).Location.Country as DeliveryCountry,
                            T(SPSCommonClassBase).Location.Country.DisplayString as DeliveryCountryName,
                            T(SPSCommonClassBase).Location.ID as DeliveryLocation,
                            Subquery(SVCShoppingCartClassItem as i, i.Comment, i.id = '{0}') as DeliveryComment", ShoppingCartHelper.GetShoppingCartId());
                    break;
                case OrderDeliveryInformationSourceType.Order:
                    // For an order item the delivery fields are read directly, with Reason renamed
                    // to DeliveryComment and the item's cost center added.
                    expression = @"DeliveryLocation, DeliveryStreet, DeliveryZip, DeliveryCity, DeliveryCountry, DeliveryCountry.DisplayString AS DeliveryCountryName,
                            DeliveryRecipient, Reason as DeliveryComment, T(SPSCommonClassBase).CostCenter as OrderCostCenterId";
                    break;
            }

            return expression;
        }

        protected override string GetWhereExpression()
        {
            // Order items are matched on the expression object ID, and users on their own ID,
            // giving for example "ID = '<guid>'" with the GUID in its default hyphenated form.
            string columnName = SourceType == OrderDeliveryInformationSourceType.Order ? "[Expression-ObjectID]" : "ID";
            return string.Format("{0} = '{1}'", columnName, SourceObjectID);
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // The option is set before the base call so the base setup runs with the
            // selected-columns mode already in place.
            selectParams.ColumnSelectionOption = ColumnSelectOption.SelectedColumnOnly;
            base.InitSelectParams(selectParams);
        }

        protected override void BindData(DataTable data)
        {
            // Zero or several rows leave _dataRow unchanged, so the form then loads without record
            // values.
            if(data != null && data.Rows.Count == 1)
            {
                _dataRow = data.Rows[0];
            }
        }

        #endregion
    }
}
