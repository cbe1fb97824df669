/*
 * Renders one order as an item in a grid, using the base template's DataRow for order fields and
 * OrderBookings for its bookings. OrderBookings must be set before OnLoad, because the image, the
 * description, the reorder check and the client JSON all read it. In OnLoad, the base runs first,
 * then the image and approval-step info are filled in and the checkbox column is sized.
 * InitTemplateButtons sets each button's visibility, client script and priority. RegisterScripts
 * then pushes a JSON summary of the order onto a page-wide JavaScript array.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Microsoft.JScript;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using Valnonex.Common.Html;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.GridTemplates
{
    /// <summary>
    /// Most button and cell fields must already be assigned by the template markup before OnLoad
    /// and InitTemplateButtons use them.
    /// </summary>
    public class OrderItemTemplate : BaseGridTemplate
    {
        #region Buttons

        public PortalButton ApproveButton;
        public PortalButton DeclineButton;
        public PortalButton WithdrawButton;
        public PortalButton OrderDetailsButton;
        public PortalButton AcceptButton;
        public PortalButton ReorderButton;

        #endregion

        #region HTML Controls

        public Image orderImage;
        public HtmlTableCell approvalTaskInfoSection;
        public Image approvalStepImage;
        public HtmlTableCell approvalStepNameContainer;
        public Image proxyPersonImage;
        public HtmlTableCell proxyPersonNameContainer;
        public HtmlTableCell buttonsContainer;
        public HtmlTableCell firstColumn;
        public HtmlTable mainTable;
        /// <summary>
        /// A separate row with approval details, read only in decider mode. It is expected to
        /// supply StepName, Recipient, RecipientRole and ProxyUser.
        /// </summary>
        public DataRow ApprovalDataRow;

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public override Control ButtonsContainer
        {
            get { return buttonsContainer; }
        }
        #endregion

        #region Properties

        private bool _isDeciderView = false;
        public bool IsDeciderView
        {
            get { return _isDeciderView; }
            set { _isDeciderView = value; }
        }

        private bool _showCheckboxes = false;
        public bool ShowCheckBoxes
        {
            get { return _showCheckboxes; }
            set { _showCheckboxes = value; }
        }

        /// <summary>
        /// Gets a value indicating whether show prices.
        /// </summary>
        /// <value><c>true</c> if show prices; otherwise, <c>false</c>.</value>
        protected bool ShowPrices
        {
            // Reads the global service catalog setting on every access.
            get { return GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowPrices; }
        }

        /// <summary>
        /// A checkbox is produced only when checkboxes are enabled and the row carries an approval
        /// task. Its value is the order ID, and all checkboxes share one form name.
        /// </summary>
        public string CheckboxString
        {
            get
            {
                if (ShowCheckBoxes)
                {
                    Guid orderId = OrderID;
                    if (ApprovalTaskObjID != Guid.Empty)
                    {
                        return String.Format(@"<input type=""checkbox"" value=""{0}"" name=""OrderList_Checkbox"">", orderId);
                    }
                }

                return String.Empty;
            }
        }

        private string _serviceDescriptionAttribute = "ServiceDescription";
        public string ServiceDescriptionAttribute
        {
            get { return _serviceDescriptionAttribute; }
            set { _serviceDescriptionAttribute = value; }
        }

        /// <summary>
        /// The limit counts characters, including the HTML markup in the multi-booking case.
        /// </summary>
        private int _descriptionMaxLength = 300;
        public int DescriptionMaxLength
        {
            get { return _descriptionMaxLength; }
            set { _descriptionMaxLength = value; }
        }

        private bool _cutDescription = true;
        public bool CutDescription
        {
            get { return _cutDescription; }
            set { _cutDescription = value; }
        }

        /// <summary>
        /// The getter always returns true, and assignments have no effect.
        /// </summary>
        public bool DescriptionHtmlMode
        {
            get { return true; }
            set {}
        }

        /// <summary>
        /// Gets the order description.
        /// </summary>
        /// <value>The order description.</value>
        /// <remarks>
        /// Return HTML text.
        /// Text must be prepared by PageHelper.PrepareHtmlString method.
        /// </remarks>
        protected string OrderDescription
        {
            // With no bookings, the result is empty. A single booking gives the service name plus
            // its description, and several bookings give a list of service names.
            get
            {
                string result = String.Empty;
                if (OrderBookings != null && OrderBookings.Length > 0)
                {
                    if (OrderBookings.Length == 1)
                    {
                        string serviceDisplayName = OrderBookings[0].GetRowValue("ServiceName").HtmlEncode();

                        string description = OrderBookings[0].GetRowValue(ServiceDescriptionAttribute);

                        // The service name shares the length budget. For example, a 20-character
                        // name with the default 300 leaves 280 characters for the description.
                        int maxDescriptionLength = DescriptionMaxLength - serviceDisplayName.Length;

                        // When cutting is on, the description is reduced to plain text, cut with
                        // an ellipsis, and then prepared again as HTML. When it is off, the raw
                        // attribute value is inserted as it is.
                        if (CutDescription)
                        {
                            description = PageHelper.PrepareHtmlString(PageHelper.CutString(HtmlConverter.ConvertHtmlToPlainText(description), maxDescriptionLength, "…"));
                        }

                        result = String.Format("<b>{0}</b><br/>{1}", serviceDisplayName, description);
                    }
                    else
                    {
                        string strContainedServices = GetPageString("ContainedServices");

                        var sortedBookings = OrderBookings;
                        var descriptionBuilder = new StringBuilder();

                        // first - always show not clipped.
                        int i = 0;
                        // The first name is always added in full. The loop then appends further
                        // names only while the built string, markup included, is shorter than
                        // DescriptionMaxLength. Because ++i is evaluated after the length test, i
                        // ends on the last appended index when the limit stops the loop.
                        descriptionBuilder.AppendFormat(
                            "<b>{0}</b><br/>{1}",
                            strContainedServices,
                            sortedBookings[i].GetRowValue("ServiceName").HtmlEncode());
                        
                        // second clipped
                        while (descriptionBuilder.Length < DescriptionMaxLength && ++i < sortedBookings.Length)
                        {
                            descriptionBuilder.Append(", ");
                            descriptionBuilder.Append(sortedBookings[i].GetRowValue("ServiceName").HtmlEncode());
                        }

                        // For example, with 5 bookings, if the limit stops the loop after index 2
                        // is appended, then 2 < 4 and ", …" is added. If every name fits, i
                        // reaches the length and no ellipsis is appended.
                        if (i < sortedBookings.Length - 1)
                        {
                            descriptionBuilder.Append(", ");
                            descriptionBuilder.Append("…");
                        }

                        result = descriptionBuilder.ToString();
                    }
                }

                return result;
            }
        }

        #region protected properties
        /// <summary>
        /// Store Bookings. 
        /// Must be initialized before calling of OnLoad
        /// </summary>
        private DataRow[] _orderBookings;
        /// <summary>
        /// The getter and setter store and return the array exactly as given.
        /// </summary>
        public DataRow[] OrderBookings
        {
            get { return _orderBookings; }
            set { _orderBookings = value; }
        }

        /// <summary>
        /// Gets the submit date.
        /// Return ToShortDateString string without time
        /// </summary>
        /// <value>The submit date.</value>
        public string SubmittedDate
        {
            get
            {
                // The value is read as a local date, and the time part is dropped.
                return this.DataRow.GetRowLocalDate("SubmittedDate").ToShortDateString();
            }
        }

        /// <summary>
        /// Gets the order image URL.
        /// </summary>
        /// <value>The order image URL.</value>
        /// <remarks>
        /// If order contains single booking and image exists - image is used.
        /// In other case - image 'shopping_cart' is used.
        /// </remarks>
        public string OrderImageUrl
        {
            // The result is empty without a DataRow, without an order ID or when OrderBookings is
            // null. For a single booking, the service image path is used, which may itself be
            // empty. Zero or several bookings use the shopping cart icon.
            get
            {
                string imageUrl = string.Empty;
                if (DataRow != null)
                {
                    Guid orderId = DataRow.GetRowValue<Guid>("Expression-ObjectId");
                    if (orderId != Guid.Empty)
                    {
                        if (OrderBookings != null)
                        {
                            string relativeOrderImagePath = string.Empty;
                            if (OrderBookings != null && OrderBookings.Length == 1)
                            {
                                relativeOrderImagePath = OrderBookings[0].GetRowValue("ServiceImagePath");
                            }
                            else
                            {
                                relativeOrderImagePath = "Icons/64x64/shopping_cart.png";
                            }

                            if (!string.IsNullOrEmpty(relativeOrderImagePath))
                            {
                                // Paths that are relative and do not start with /SPS/ are placed
                                // under ~/Images. For example, "Icons/64x64/shopping_cart.png"
                                // becomes "~/Images/Icons/64x64/shopping_cart.png" before URL
                                // resolution.
                                if (!BrowserHelper.IsAbsoluteUrl(relativeOrderImagePath) && !relativeOrderImagePath.StartsWith("/SPS/", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    relativeOrderImagePath = string.Format("~/Images/{0}", relativeOrderImagePath);
                                }

                                imageUrl = ResolveUrl(relativeOrderImagePath);
                            }
                        }
                    }
                }

                return imageUrl;
            }
        }
        /// <summary>
        /// Gets the order total price.
        /// </summary>
        /// <value>The order total price.</value>
        public string OrderTotalPrice
        {
            get
            {
                // Formatted in the current user's currency.
                return DataHelper.FormatPrice(this.GetValue<decimal>("OrderTotalAmount"), SessionHelper.CurrentUserCurrency.ID);
            }
        }

        protected Guid TabulatorId
        {
            get
            {
                // Outside a BasePage, this is Guid.Empty, so the reorder tabulator check fails and
                // the details URL carries an empty ID.
                var basePage = this.Page as BasePage;
                return basePage != null
                           ? basePage.TabulatorId
                           : Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the order details URL.
        /// </summary>
        /// <value>The order details URL.</value>
        protected string OrderDetailsUrl
        {
            get
            {
                // For example, for a decider the result is "<resolved
                // OrderDetails.aspx>?OrderID=<guid>&TabulatorId=<guid>&Action=decide".
                var queryParams = new List<string>();

                queryParams.Add(string.Format("OrderID={0}", OrderID));
                queryParams.Add(string.Format("TabulatorId={0}", TabulatorId));
                if (IsDeciderView)
                {
                    queryParams.Add("Action=decide");
                }

                string pageUrl = ResolveUrl("~/Portal/Pages/Workplace/OrderDetails.aspx");
                var orderDetailsUrl = string.Format("{0}?{1}", pageUrl, string.Join("&", queryParams.ToArray()));

                return orderDetailsUrl;
            }
        }

        /// <summary>
        /// Gets order id
        /// </summary>
        /// <value>The order ID.</value>
        protected Guid OrderID
        {
            get
            {
                Guid orderGuid = Guid.Empty;
                if (DataRow != null)
                {
                    orderGuid = DataRow.GetRowValue<Guid>("Expression-ObjectID");
                }

                return orderGuid;
            }
        }

        /// <summary>
        /// Gets the approve order script.
        /// </summary>
        /// <value>The approve order script.</value>      
        protected string ApproveOrderScript
        {
            get
            {
                // The trailing return false stops the button's default navigation or postback. The
                // decline script differs only in passing false.
                return String.Format(@"javascript:DecideOrder({0},['{1}']); return false;", "true", OrderID);
            }
        }

        /// <summary>
        /// Gets the decline order script.
        /// </summary>
        /// <value>The decline order script.</value>     
        protected string DeclineOrderScript
        {
            get
            {
                return String.Format(@"javascript:DecideOrder({0},['{1}']); return false;", "false", OrderID);
            }
        }
        
        /// <summary>
        /// Gets the withdraw order script.
        /// </summary>
        /// <value>The withdraw order script.</value>
        protected string WithdrawOrderScript
        {
            get
            {
                // The display name is escaped on the server and wrapped in a client-side unescape
                // call. Quotes and other special characters in the name therefore cannot break the
                // generated JavaScript string.
                var escapedOrderName = String.Format("unescape('{0}')", GlobalObject.escape(OrderTicketTypeName));
                return String.Format(@"javascript:WithdrawOrder('{0}',{1}); return false;", OrderID, escapedOrderName);
            }
        }
        
        /// <summary>
        /// Gets the reorder order script.
        /// </summary>
        /// <value>The reorder order script.</value>
        protected string ReorderOrderScript
        {
            get
            {
                // Passes only the order ID to the client Reorder function.
                return String.Format(@"javascript:Reorder('{0}'); return false;", OrderID);
            }
        }

        /// <summary>
        /// This is Guid.Empty when there is no DataRow or the row has no ApprovalTaskObjID column.
        /// Such lists never show decider buttons, checkboxes or approval info.
        /// </summary>
        private Guid ApprovalTaskObjID
        {
            get
            {
                Guid approvalTaskObjID = Guid.Empty;
                if (DataRow != null)
                {
                    string approvalTaskColumn = "ApprovalTaskObjID";
                    if (DataRow.Table.Columns.Contains(approvalTaskColumn))
                    {
                        approvalTaskObjID = DataRow.GetRowValue<Guid>(approvalTaskColumn);
                    }
                }

                return approvalTaskObjID;
            }
        }

        protected string OrderTicketTypeName
        {
            get
            {
                // For example, ticket "123" and type "Order" give "123 - Order".
                var ticketNumber = GetValue("TicketNumber");
                var typeDisplayString = GetValue("TypeDisplayString");
                return string.Format("{0} - {1}", ticketNumber, typeDisplayString);
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Runs after the base initialization. Every button except Order Details gets its
        /// visibility decided here.
        /// </summary>
        protected override void InitTemplateButtons()
        {
            base.InitTemplateButtons();

            // Decider controls need both the decider view and an approval task on this row.
            bool isInDeciderMode = IsDeciderView && ApprovalTaskObjID != Guid.Empty;
            var orderState = this.GetValue<OrderState>("OrderState");
            int orderType = this.GetValue<int>("OrderType");

            // Each button is registered with a priority number: Accept 1, Approve 2, Details 3,
            // Decline 4, Withdraw 5 and Reorder 6.
            var btnPriorities = new Dictionary<PortalButton, int>();

            ApproveButton.OnClientClick = ApproveOrderScript;
            ApproveButton.Visible = isInDeciderMode;
            btnPriorities.Add(ApproveButton, 2);

            DeclineButton.OnClientClick = DeclineOrderScript;
            DeclineButton.Visible = isInDeciderMode;
            btnPriorities.Add(DeclineButton, 4);

            var forRequestorID = DataRow.GetRowValue<Guid>("RequestFor");
            var requestorID = DataRow.GetRowValue<Guid>("Requestor");

            // The rule for showing Withdraw lives in ButtonsHelper and uses the order state, the
            // current user, the requestor, the person requested for and the decider flag.
            WithdrawButton.Visible =
                ButtonsHelper.WithdrawOrderBookingButtonIsVisible(
                    orderState,
                    SessionHelper.CurrentUserID,
                    requestorID,
                    forRequestorID,
                    IsDeciderView);
            WithdrawButton.OnClientClick = WithdrawOrderScript;
            btnPriorities.Add(WithdrawButton, 5);

            OrderDetailsButton.NavigateUrl = OrderDetailsUrl;
            btnPriorities.Add(OrderDetailsButton, 3);

            // Accept never appears in decider view. Otherwise it depends on the order state and
            // the person the order was requested for.
            AcceptButton.Visible = !IsDeciderView
                && Order.GetAcceptButtonVisibility(orderState, forRequestorID);
            AcceptButton.OnClientClick = Order.GetAcceptOrderJsCode(OrderID, orderState);
            btnPriorities.Add(AcceptButton, 1);

            btnPriorities.Add(ReorderButton, 6);
            // Reorder needs all of the following: order type 10, a state allowed for reorder, the
            // Workplace or Workplace Orders tab, and at least one active booking without a parent
            // booking.
            bool isReOrderAction = orderType == 10 
                && Order.GetOrderStatesForReorderAction().Contains(orderState)
                && (TabulatorId == Constants.TabulatorId_Workplace || TabulatorId == Constants.TabulatorID_Workplace_Orders)
                && Order.GetBookingsInfoFromDataRows(OrderBookings).Any(info => info.ServiceState == (int)ArticleState.BvActive && info.ParentBookingId == Guid.Empty);
            ReorderButton.Visible = isReOrderAction;
            ReorderButton.OnClientClick = ReorderButton.Visible ? ReorderOrderScript : string.Empty;

            // The priority map is handed to ButtonsHelper, which decides which button gets
            // highlighted.
            ButtonsHelper.ColorButtonWithHighestPriority(btnPriorities);
        }

        /// <summary>
        /// Inits info about approval step if exists.
        /// </summary>
        private void InitApprovalStepInfo()
        {
            // The same decider condition as in InitTemplateButtons. Outside it, the step and proxy
            // elements keep their template defaults.
            bool showApprovalInfo = IsDeciderView && ApprovalTaskObjID != Guid.Empty;
            if (showApprovalInfo)
            {
                if (ApprovalDataRow != null)
                {
                    // Only a string value is used, so a DBNull step name leaves the step elements
                    // hidden. The step name is inserted as HTML.
                    if (ApprovalDataRow["StepName"] is string)
                    {
                        approvalStepNameContainer.InnerHtml =
                            (string)ApprovalDataRow["StepName"];
                        approvalStepImage.AlternateText = GetPageString("DecisionForApprovalStep");

                        approvalStepNameContainer.Visible = true;
                        approvalStepImage.Visible = true;
                    }
                    
                    // Unparsable or missing IDs become Guid.Empty before the delegation check.
                    Guid recipient = ConvertHelper.ParseGuid(ApprovalDataRow["Recipient"], Guid.Empty);
                    Guid recipientRole = ConvertHelper.ParseGuid(ApprovalDataRow["RecipientRole"], Guid.Empty);
                    var delegatedPerson = ApprovalTask.CurrentUserIsDelegatedDecider(recipient, recipientRole);

                    if (delegatedPerson)
                    {
                        proxyPersonImage.AlternateText = GetPageString("DelegatedDecisionForUser");
                        proxyPersonImage.Visible = true;
                        proxyPersonNameContainer.Visible = true;
                        // The proxy user name is set as text, so it is encoded on output.
                        proxyPersonNameContainer.InnerText = ApprovalDataRow["ProxyUser"].ToString();
                    }
                }
            }
        }
        
        /// <summary>
        /// Inits images
        /// </summary>
        protected void InitImages()
        {
            // When no URL can be built, the template's own image stays. Otherwise that original
            // image becomes the fallback that the browser loads if the order image fails.
            if (!string.IsNullOrEmpty(OrderImageUrl))
            {
                string defaultImageUrl = orderImage.ImageUrl;
                orderImage.ImageUrl = OrderImageUrl;
                orderImage.Attributes["onerror"] = "this.src='" + ResolveUrl(defaultImageUrl) + "'";
            }
        }

        private string GetOrderDetailsJSon()
        {
            // Bundles the order ID with booking info built from OrderBookings for the client-side
            // JSON.
            var details = new OrderDetailsInfo()
                              {
                                  OrderObjectId = OrderID,
                                  Bookings = Order.GetBookingsInfoFromDataRows(OrderBookings)
                              };

            var serializer = new DataContractJsonSerializer();
            var json = serializer.ToJson(details);

            return json;
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // Each template pushes its order onto a global ordersList array, which is created if
            // it does not exist yet.
            string script = String.Format(@" if(!window.ordersList) var ordersList = []; ordersList.push({0});", GetOrderDetailsJSon());
            // The script key includes the order ID, so the same order is registered once per page
            // even if it is rendered twice.
            PageHelper.RegisterStartupJS(Page, String.Format("OrderItemTemplateJS_{0}", OrderID), script);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Inits additional info(for DeciderView)
        /// Inits images
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // The base runs first, so the template controls exist before the image and approval
            // info are filled in.
            base.OnLoad(e);

            InitImages();
            InitApprovalStepInfo();

            // The first column is 25px wide to hold a checkbox, or 1px so that it is effectively
            // collapsed.
            firstColumn.Attributes.Add("style", 
                String.Format("width:{0};", ShowCheckBoxes ? "25px" : "1px")
            );
        }
        #endregion
    }
}
