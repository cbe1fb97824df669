/*
 * Builds the progress view and action buttons for either an order or a booking just before the
 * control renders. The hosting page sets OrderID or BookingID, the state, order type, requestor,
 * recipient and the Show flags before pre-render. InitControls then takes the order path when
 * OrderID is set, or otherwise the booking path. It fills the progress chain from Components.Order
 * and wires each button's client-side click script. It then sets withdraw, remind and accept
 * visibility from the state and the current user, and passes a priority map of all buttons to a
 * coloring helper. RegisterScripts adds the page script include and declares the cell client IDs
 * and escaped instructional texts that script reads.
 */
namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    #region imports

    using Valnonex.Web.UI.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using talnerex.Portal.Client;
    using talnerex.Portal.Common.DataContracts;
    using talnerex.Portal.UI.Controls;
    using talnerex.Portal.UI.Utility;
    using talnerex.SPS.BizLayer.Client;
    using talnerex.SPS.Contracts.Portal.DataContracts;
    using talnerex.SPS.Licensing;
    using talnerex.SPS.Utility.GlobalConfiguration;

    #endregion


    #region Public Classes

    /// <summary>
    /// Every property is a plain holder read only in InitControls, so values must be assigned
    /// before OnPreRender runs.
    /// </summary>
    public class OrderProgress : BaseUserControl
    {
        #region Fields
        protected ProgressChain OrderProgressChain;
        protected PortalButton btnBack;
        protected PortalButton btnRemind;
        protected PortalButton btnWithdraw;
        protected PortalButton buttonRepair;
        protected PortalButton btnAccept;
        protected PortalButton btnReorder;
        protected PortalButton btnRate;
        protected WithdrawOrderPopups withdrawOrderPopups;
        protected HtmlGenericControl buttonsContainer;
        protected PortalButton btnReturn;
        protected HtmlTableCell InstrunctionaTextCell;
        protected HtmlTableCell DescriptionCell;
        protected HtmlTable mainTable;

        /// <summary>
        /// These three flags default to false and are read only on the booking path, so setting
        /// them for an order has no effect.
        /// </summary>
        private bool _showReturnButton = false;
        private bool _showRepairButton = false;
        private bool _showRateButton = false;
       
        /// <summary>
        /// Passed to the client ReturnService call as a literal true or false.
        /// </summary>
        private bool _isCostCenterDeciderView = false;
       
        /// <summary>
        /// The remind button is visible only when this is true, the state is WaitingForDecision and
        /// the service catalog configuration enables ShowRemindButton.
        /// </summary>
        private bool _existsOtherDeciders = false;
        private bool _isDeciderView = false;

        #endregion

        #region Properties
        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        /// <summary>
        /// Guid.Empty means no order. InitControls tests OrderID before BookingID, so when both are
        /// set the order path wins.
        /// </summary>
        private Guid _orderID = Guid.Empty;
        public Guid OrderID
        {
            get { return _orderID; }
            set { _orderID = value; }
        }

        private Guid _bookingID = Guid.Empty;
        public Guid BookingID
        {
            get { return _bookingID; }
            set { _bookingID = value; }
        }
        /// <summary>
        /// Used only by the booking remind script, whereas withdraw, accept, rate, return and
        /// repair use BookingID.
        /// </summary>
        private Guid _bookingOrderID = Guid.Empty;
        public Guid BookingOrderID
        {
            get { return _bookingOrderID; }
            set { _bookingOrderID = value; }
        }

        private Guid _recipientID;
        public Guid RecipientID
        {
            get { return _recipientID; }
            set { _recipientID = value; }
        }

        private Guid _requestorID;
        public Guid RequestorID
        {
            get { return _requestorID; }
            set { _requestorID = value; }
        }

        public bool ExistsOtherDeciders
        {
            get { return this._existsOtherDeciders; }
            set { this._existsOtherDeciders = value; }
        }


        /// <summary>
        /// When unset, State reads as WaitingForDecision, which on its own satisfies the state
        /// condition for the remind button.
        /// </summary>
        private OrderState? _state;
        public OrderState State
        {
            get { return _state ?? OrderState.WaitingForDecision; }
            set { _state = value; }
        }
        /// <summary>
        /// When unset, OrderType yields the enum's default value, and reorder is offered only for
        /// ServiceCatalog.
        /// </summary>
        private SelfServiceOrderType? _orderType;
        public SelfServiceOrderType OrderType
        {
            get { return _orderType.GetValueOrDefault(); }
            set { _orderType = value; }
        }
        public bool ShowReturnButton
        {
            get { return _showReturnButton; }
            set { _showReturnButton = value; }
        }

        public bool ShowRateButton
        {
            get { return _showRateButton; }
            set { _showRateButton = value; }
        }

        public bool ShowRepairButton
        {
            get { return _showRepairButton; }
            set { _showRepairButton = value; }
        }
        

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsCostCenterDeciderView
        {
            get { return this._isCostCenterDeciderView; }
            set { this._isCostCenterDeciderView = value; }
        }

        public bool IsDeciderView
        {
            get { return _isDeciderView; }
            set { _isDeciderView = value; }
        }

       
        public ProgressChain ProgressChain
        {
            get { return this.OrderProgressChain; }
        }

        public override PortalButton BackButton
        {
            get { return btnBack; }
        }

        public override Control ButtonsContainer
        {
            get { return buttonsContainer; }
        }

        /// <summary>
        /// TabulatorId is used to determine the tabulator of the actual request.
        /// </summary>
        protected Guid TabulatorId
        {
            // Returns Guid.Empty when the host page is not a BasePage, which fails both workplace
            // tabulator checks and so hides reorder.
            get
            {
                var page = this.Page as BasePage;
                return page != null ? page.TabulatorId : Guid.Empty;
            }
        }

        /// <summary>
        /// Defaults to false, which keeps the reorder button hidden until the host sets it.
        /// </summary>
        public bool AllServicesOperational { get; set; }

        #endregion

        #region Methods

        protected override void OnPreRender(EventArgs e)
        {
            // Runs before base.OnPreRender, so properties set during load or postback event
            // handling are already in place.
            InitControls();
            base.OnPreRender(e);
        }

        private void InitControls()
        {

            #region references

            if (OrderID != Guid.Empty)
            {
                OrderProgressChain.ProgressItems = Components.Order.BuildProgressChainForOrder(OrderID);

                // Name goes through JScript escape and is unescaped on the client, so quotes in
                // the name cannot break the single-quoted literal.
                btnWithdraw.OnClientClick = string.Format("WithdrawOrder('{0}', unescape('{1}')); return false;", this.OrderID, Microsoft.JScript.GlobalObject.escape(this.Name));
                btnRemind.OnClientClick = string.Format("RemindOrder('{0}',unescape('{1}')); return false;", this.OrderID, Microsoft.JScript.GlobalObject.escape(this.Name));
                btnAccept.OnClientClick = Components.Order.GetAcceptOrderJsCode(OrderID, State);

                var isServiceCatalogOrder = OrderType == SelfServiceOrderType.ServiceCatalog;
                var isReorderableState = Components.Order.GetOrderStatesForReorderAction().Contains(State);
                var isWorkplaceTabulator = TabulatorId == Constants.TabulatorId_Workplace || TabulatorId == Constants.TabulatorID_Workplace_Orders;
                // All four conditions must hold. For example, a ServiceCatalog order in a
                // reorderable state on the workplace orders tabulator stays hidden while
                // AllServicesOperational is false.
                var btnReorderIsVisible = isServiceCatalogOrder && isReorderableState && isWorkplaceTabulator && AllServicesOperational;

                this.btnReorder.Visible = btnReorderIsVisible;

                // Clears the script whenever the button is hidden, so it keeps no stale handler.
                this.btnReorder.OnClientClick = this.btnReorder.Visible
                    ? $"javascript:Reorder('{this.OrderID}'); return false;"
                    : string.Empty;
            }
            else if (BookingID != Guid.Empty)
            {
                OrderProgressChain.ProgressItems = Components.Order.BuildProgressChainForBooking(BookingID);

                // Appends to any existing OnClientClick text with +=, whereas every other script
                // here is assigned outright.
                btnWithdraw.OnClientClick += string.Format("WithdrawBooking('{0}', unescape('{1}')); return false;", this.BookingID, Microsoft.JScript.GlobalObject.escape(this.Name));
                btnRemind.OnClientClick = string.Format("RemindBooking('{0}',unescape('{1}')); return false;", this.BookingOrderID, Microsoft.JScript.GlobalObject.escape(this.Name));
                btnAccept.OnClientClick = String.Format("AcceptBooking('{0}'); return false;", BookingID);
                if (ShowRateButton)
                {
                    btnRate.Visible = true;
                    // Rate and the two buttons below are only ever switched on here. Nothing in
                    // this method hides them when their flag is false.
                    btnRate.OnClientClick = Components.WorkplaceHelper.GetRateBookingScript(BookingID);
                }
                if (ShowReturnButton)
                {
                    btnReturn.Visible = true;
                    // Unlike the other scripts, this one does not end with return false.
                    btnReturn.OnClientClick = String.Format("ReturnService('{0}', {1}); ", BookingID, IsCostCenterDeciderView ? "true" : "false");
                }
                if (ShowRepairButton)
                {
                    this.buttonRepair.Visible = true;
                    buttonRepair.OnClientClick = Components.WorkplaceHelper.GetRepairBookingScript(this.BookingID);
                }
            }
          
            // Runs on both paths and names the client function the chain calls when it is rebuilt.
            OrderProgressChain.OnClientRebuildChainFunctionName = "OnRebuildChain";
            InstrunctionaTextCell.InnerHtml = GetPageString("InstructionalText");

            var portalConfiguration = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
            // These assignments come after the path-specific blocks, so they decide the final
            // visibility of withdraw, remind and accept whichever path ran.
            btnWithdraw.Visible = Components.ButtonsHelper.WithdrawOrderBookingButtonIsVisible(State, SessionHelper.CurrentUserID, RequestorID, RecipientID, IsDeciderView);
            btnRemind.Visible = ExistsOtherDeciders && State == OrderState.WaitingForDecision && portalConfiguration.ShowRemindButton;
            btnAccept.Visible = Components.Order.GetAcceptButtonVisibility(this.State, this.RecipientID);
            #endregion

            #region colorButtonWithHighestPriority
            // Ranks every action button from 1 for Accept to 8 for Reorder for the coloring
            // helper. Dictionary.Add throws if the same button is added twice.
            var buttonList = new Dictionary<PortalButton, int>();
            buttonList.Add(btnAccept, 1);
            buttonList.Add(btnRate, 2);
            buttonList.Add(btnBack, 3);
            buttonList.Add(btnReturn, 4);
            buttonList.Add(buttonRepair, 5);
            buttonList.Add(btnWithdraw, 6);
            buttonList.Add(btnRemind, 7);
            buttonList.Add(btnReorder, 8);
            Components.ButtonsHelper.ColorButtonWithHighestPriority(buttonList);
            #endregion
        }

        protected override void RegisterScripts()
        {
            // Calls the base registration first, then adds this control's own script include and
            // startup variables.
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/Workplace/UserControls/OrderProgress.js"));
            // The instructional texts are escaped here and unescaped in the browser, so quotes or
            // line breaks in the localized strings survive inside the single-quoted literals.
            string jsStartUp = string.Format(
                @" var instructionalTextCellID = '{0}'; var descriptionCellID = '{1}';
                    var instructionalTextString = unescape('{2}'); var detailsInstructionalTextString = unescape('{3}');",
                InstrunctionaTextCell.ClientID,
                DescriptionCell.ClientID,
                Microsoft.JScript.GlobalObject.escape(GetPageString("InstructionalText")),
                Microsoft.JScript.GlobalObject.escape(GetPageString("DetailsInstructionalText"))
                );

            // Registered under the key InstructionalText, together with the two client IDs that
            // the included script uses to switch the cell texts.
            PageHelper.RegisterStartupJS(this.Page, "InstructionalText", jsStartUp);
        }

        #endregion
    }

    #endregion
}
