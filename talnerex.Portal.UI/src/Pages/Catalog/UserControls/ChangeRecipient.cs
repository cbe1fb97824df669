/*
 * Lets the user pick an order recipient and, depending on the service catalog configuration, a
 * cost center and a portfolio, keeping each choice in session state through SessionHelper. On the
 * first request InitControls builds the lookup filters, shows or hides the cost center and
 * portfolio cells, loads the current session values into the three lookups and records the active
 * selections in _recipientsSet, which Description reads. On postbacks OnLoad wires the cost center
 * handler and routes client-raised change postbacks for the user and portfolio lookups by
 * comparing __EVENTTARGET with their UniqueID. RegisterScripts emits the script include, postback
 * functions and startup variables the client side uses to raise those postbacks.
 */
#region
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Configuration;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using System.Web.UI.WebControls;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;
#endregion


namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    /// <summary>
    /// Represents user control of type ChangeRecipient.
    /// </summary>
    public class ChangeRecipient : BaseUserControl
    {
        #region controls

        /// <summary>
        /// Recipient lookup; its ReferencedFragmentID is the Guid written to
        /// SessionHelper.CurrentOrderRecipient.
        /// </summary>
        public TextBoxLink user;
        /// <summary>
        /// Cost center lookup, shown only when AllowCostCenterSelection is set.
        /// </summary>
        public TextBoxLink costCenter;
        /// <summary>
        /// Portfolio lookup, shown unless AllowPortfolioSelection is Hidden.
        /// </summary>
        public TextBoxLink tblPortfolio;
        protected talnerex.Portal.UI.Controls.Confirmation ChangeRecipientConfirmation;
        protected talnerex.Portal.UI.Controls.Panel Panel;
        /// <summary>
        /// The Visible flags of these cells also decide whether the change handlers store the
        /// selected Guid or Guid.Empty in session.
        /// </summary>
        protected HtmlTableCell portfolioContainer;
        protected HtmlTableCell CostCenterContainer;
        protected HtmlTableCell buttonsContainer;
        protected HtmlTable mainTable;

        #endregion

        #region member variables
        /// <summary>
        /// Represents the event argument if a reference has been changed
        /// </summary>
        /// <RecommendedValue>ReferenceChanged</RecommendedValue>

        private const string _referenceChangedArgument = "ReferenceChanged";
        #endregion

        #region nested types

        /// <summary>
        /// Values are distinct powers of two, so selections can be combined with bitwise OR and
        /// matched as exact combinations.
        /// </summary>
        [Flags]
        private enum RecipientsSet
        {
            Recipient = 1,
            CostCenter = 2,
            Portfolio = 4
        }
        #endregion
        #region member variables

        /// <summary>
        /// Starts as Recipient only and gains Portfolio and CostCenter in InitControls, which runs
        /// only on the first request, so on postbacks Description sees this initial value.
        /// </summary>
        private RecipientsSet _recipientsSet = RecipientsSet.Recipient;

        #endregion
        #region events

        /// <summary>
        /// Represents the OnChangRecipient event handler
        /// </summary>
        /// <RecommendedValue></RecommendedValue>

        public event EventHandler OnChangRecipientEventHandler;

        #endregion

        #region properties

        /// <summary>
        /// Returns a reference on the main table of the control
        /// </summary>
        public override HtmlTable MainTableControl { get { return mainTable; } }

        protected string Description
        {
            get
            {
                string descriptionKey = "RecipientDescription";

                // Example: cost center selection on and portfolio mode Mandatory gives 1|2|4 = 7,
                // the fourth case, so RecipientCostCenterDescription is used; any combination not
                // listed keeps the default key.
                switch (_recipientsSet)
                {
                    case RecipientsSet.Recipient:
                    case RecipientsSet.Recipient | RecipientsSet.Portfolio:
                        descriptionKey = "RecipientDescription";
                        break;
                    case RecipientsSet.Recipient | RecipientsSet.CostCenter:
                    case RecipientsSet.Recipient | RecipientsSet.CostCenter | RecipientsSet.Portfolio:
                        descriptionKey = "RecipientCostCenterDescription";
                        break;
                }

                return GetPageString(descriptionKey);
            }
        }
        #endregion

        #region constroctors in the order Default, Arg, Ser

        #endregion

        #region Events methods in the order Init, Load, PreRender

        /// <summary>
        /// Responsable for initializing the appropriate controls
        /// </summary>
        /// <param name="e"></param>

        protected override void OnLoad(EventArgs e)
        {
            // Session values are loaded into the lookups only on the first request; on postbacks
            // the lookups keep their posted state.
            if (!IsPostBack)
            {
                InitControls();
            }
            else
            {
                // The cost center change event is raised on postbacks after load
                costCenter.ReferenceChanged += OnCostCenterChanged;

                // Check if post back is caused by client change recipient event
                if (Page.Request["__EVENTARGUMENT"] == _referenceChangedArgument)
                {
                    // Recipient reference has been changed on client
                    if (Page.Request["__EVENTTARGET"] == tblPortfolio.UniqueID)
                    {
                        // Handle tbl portfolio reference change
                        OnPortfolioChanged(this, EventArgs.Empty);
                    }
                    else if (Page.Request["__EVENTTARGET"] == user.UniqueID)
                    {
                        // Handler user reference change
                        OnUserReferenceChanged(this, EventArgs.Empty);
                    }
                }
            }

            // Client blur function names are assigned on every request, first load and postback
            // alike.
            tblPortfolio.OnBlurEvent = "PortfolioOnBlur";
            user.OnBlurEvent = "UserOnBlur";

            // Call base OnLoad
            base.OnLoad(e);
        }

        #endregion

        #region overrides in the order Methods, Properties

        public override Control ButtonsContainer
        {
            get
            {
                return buttonsContainer;
            }
        }

        #endregion

        #region own methods

        /// <summary>
        /// Stores a new recipient in session and, when it differs from the stored one, clears the
        /// cart and the current portfolio unless the portfolio mode is GlobalViewOnly, fills a
        /// hidden cost center, raises OnChangRecipientEventHandler and redirects to the catalog
        /// page.
        /// </summary>
        private void OnUserReferenceChanged(object sender, EventArgs e)
        {
            var serviceCatalogConfiguration = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

            bool recipientChanged = false;

            // Store current recipient in session variables
            if (SessionHelper.CurrentOrderRecipient != user.ReferencedFragmentID)
            {
                SessionHelper.CurrentOrderRecipient = user.ReferencedFragmentID;
                recipientChanged = true;
            }

            // Clear shopping cart if recipient has been changed
            if (recipientChanged && serviceCatalogConfiguration.AllowPortfolioSelection != (int)EnumCatalogSelection.GlobalViewOnly)
            {
                if (ShoppingCartHelper.ShoppingCartItemsCount > 0)
                {
                    ShoppingCartHelper.ClearCart();
                }
            }

            // Update costcenter if it is hidden
            if (!CostCenterContainer.Visible && recipientChanged)
            {
                // With the cost center cell hidden the user cannot pick one, so the lookup takes
                // the cost center AjaxChangeRecipient.GetUserCostCenter returns for the new
                // recipient's id string.
                costCenter.ReferencedFragmentID = AjaxChangeRecipient.GetUserCostCenter(user.ReferencedFragmentID.ToString());
            }

            if (recipientChanged && serviceCatalogConfiguration.AllowPortfolioSelection != (int)EnumCatalogSelection.GlobalViewOnly)
            {
                // Clear current porfolio
                SessionHelper.CurrentPortfolio = Guid.Empty;
            }

            // Raise event if there are some subscribers
            if (OnChangRecipientEventHandler != null)
            {
                // Subscribers receive a null sender, not this control.
                OnChangRecipientEventHandler(null, EventArgs.Empty);
            }

            if (recipientChanged)
            {
                // Redirect runs only on an actual change; Response.Redirect with this overload
                // ends the response, so nothing after it in the request runs.
                Response.Redirect(ResolveUrl("~/Portal/Pages/Catalog/Catalog.aspx"));
            }
        }

        /// <summary>
        /// A hidden portfolio cell always stores Guid.Empty, whatever the lookup holds.
        /// </summary>
        private void OnPortfolioChanged(object sender, EventArgs e)
        {
            SessionHelper.CurrentPortfolio = portfolioContainer.Visible ?
            tblPortfolio.ReferencedFragmentID :
            Guid.Empty;
        }

        /// <summary>
        /// A hidden cost center cell always stores Guid.Empty, whatever the lookup holds.
        /// </summary>
        private void OnCostCenterChanged(object sender, EventArgs e)
        {
            SessionHelper.CurrentOrderCostCenter = CostCenterContainer.Visible ?
                costCenter.ReferencedFragmentID :
                Guid.Empty;
        }

        /// <summary>
        /// Runs only on the first request; it must set the lookup filters and container visibility
        /// before the session values are loaded and the handlers are attached.
        /// </summary>
        private void InitControls()
        {
            var serviceCatalogConfiguration = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
            // Filter fragments collected here are joined with AND; with none, user.WhereClause
            // becomes an empty string, and with both, the state exclusion comes first.
            var whereClauseItems = new List<string>();

            if (serviceCatalogConfiguration.ExcludeUsersWhereStatusIn.Length > 0)
            {
                // ExcludeUsersWhereStatusIn is inserted as-is as the content of the not in list.
                whereClauseItems.Add($"T(SPSCommonClassBase).State not in ({serviceCatalogConfiguration.ExcludeUsersWhereStatusIn})");
            }

            if (!string.IsNullOrWhiteSpace(serviceCatalogConfiguration.OrderRecipientFilter))
            {
                whereClauseItems.Add(serviceCatalogConfiguration.OrderRecipientFilter);
            }

            // set default where clause for users
            user.WhereClause = String.Join(" AND ", whereClauseItems);

            // set filtering for active, visible portfolios
            if (serviceCatalogConfiguration.AllowPortfolioSelection == (int)EnumCatalogSelection.Mandatory)
            {
                // The portfolio filter is built for the recipient currently held in session.
                tblPortfolio.WhereClause = CatalogExpressions.GetPortfolioAudienceWhereClause(
                    SessionHelper.CurrentOrderRecipient,
                    false);

                // Mandatory and GlobalViewOnly both add the Portfolio flag; only their filters
                // differ.
                _recipientsSet = _recipientsSet | RecipientsSet.Portfolio;
            }

            // set filterin for active, visible global portfolios
            if (serviceCatalogConfiguration.AllowPortfolioSelection == (int)EnumCatalogSelection.GlobalViewOnly)
            {
                tblPortfolio.WhereClause =
                    string.Format("T({0}).State='{1}'", "SPSCommonClassBase", 1001);

                _recipientsSet = _recipientsSet | RecipientsSet.Portfolio;
            }

            // set filtering for active cost centers
            if (serviceCatalogConfiguration.AllowCostCenterSelection)
            {
                // Limits the cost center lookup to rows with State 1 that are not locked, treating
                // a null isLocked as 0.
                costCenter.WhereClause = "State = 1 AND ISNULL(isLocked, 0) = 0";
                _recipientsSet = _recipientsSet | RecipientsSet.CostCenter;
            }

            CostCenterContainer.Visible = serviceCatalogConfiguration.AllowCostCenterSelection;
            // The portfolio cell stays visible for every selection mode except Hidden.
            portfolioContainer.Visible = serviceCatalogConfiguration.AllowPortfolioSelection != (int)EnumCatalogSelection.Hidden;

            // The lookup is loaded from session before the empty check, so both hold the same Guid
            // when the handler is called.
            user.ReferencedFragmentID = SessionHelper.CurrentOrderRecipient;

            if (user.ReferencedFragmentID == Guid.Empty)
            {
                // Trace with an empty session recipient: lookup and session are both Guid.Empty,
                // so recipientChanged stays false, nothing is cleared, no redirect happens and
                // only the event is raised.
                OnUserReferenceChanged(user, new EventArgs());
            }

            // Cost center and portfolio are loaded after the recipient check so they read the
            // session values as they stand afterwards.
            costCenter.ReferencedFragmentID = SessionHelper.CurrentOrderCostCenter;
            tblPortfolio.ReferencedFragmentID = SessionHelper.CurrentPortfolio;

            // Initialize attributes for javascript validation
            this.user.TextBox.Attributes.Add("ValueRequired", "1");
            // Marks all three lookups as required for client validation, including cells that are
            // hidden.
            this.costCenter.TextBox.Attributes.Add("ValueRequired", "1");
            this.tblPortfolio.TextBox.Attributes.Add("ValueRequired", "1");

            // Register change reference events
            tblPortfolio.ReferenceChanged += OnPortfolioChanged;
            // These subscriptions exist only on the first request; on postbacks OnLoad re-adds the
            // cost center handler and calls the other two directly.
            costCenter.ReferenceChanged += OnCostCenterChanged;
            user.ReferenceChanged += OnUserReferenceChanged;
        }

        private void RegisterChangeRecipientJS()
        {
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Catalog/UserControls/ChangeRecipient.js"));
        }

        private void RegisterChangeRecipientPostbackFunc()
        {
            // The doubled braces become literal braces, so each function body is the generated
            // postback call followed by a semicolon; both postbacks carry ReferenceChanged as
            // their argument, which OnLoad checks.
            var changeRecipientPostback = string.Format(
                                                    "var changeRecipientPostback = function() {{{0};}};\r\n\t\t\t\t\t\tvar changePortfolioPostback = function() {{{1}}};",
                                                    Page.ClientScript.GetPostBackEventReference(user, _referenceChangedArgument, true),
                                                    Page.ClientScript.GetPostBackEventReference(tblPortfolio, _referenceChangedArgument, true));

            PageHelper.RegisterClientScriptBlock(Page, "ChangeRecipientPostback", changeRecipientPostback);
        }

        private void RegisterNavigateToShoppingCartFunc()
        {
            var targetUrl = ResolveUrl("~/Portal/Pages/Catalog/ShoppingCart.aspx");
            // The shopping cart URL is resolved on the server and embedded as a single-quoted
            // string.
            var navigateToShoppingCart = $"var navigateToShoppingCart = function() {{window.location = '{targetUrl}';}};";

            PageHelper.RegisterClientScriptBlock(Page, "NavigateToShoppingCart", navigateToShoppingCart);
        }

        private void RegisterStartupJS()
        {
            var serviceCatalogConfiguration = GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

            var userAttributeName = GetPageString("User");
            var costCenterAttributeName = GetPageString("CostCenter");

            // Holds localized field names; with cost center selection on, the list becomes the
            // User and CostCenter strings joined by a comma and space.
            var requiredFieldList = new List<string> { userAttributeName };

            if (serviceCatalogConfiguration.AllowCostCenterSelection)
            {
                requiredFieldList.Add(costCenterAttributeName);
            }

            // All values except catalogSelectionMode go into single-quoted strings; the reset
            // values are the session Guids, and the selection mode is the raw integer setting.
            var initjs = string.Format(
                "\r\n                var userTextboxControlID = '{0}';" +
                "\r\n                var costCenterTextboxControlID = '{1}';" +
                "\r\n                var portfolioTextboxControlID = '{2}';" +
                "\r\n                var userControlID = '{3}';" +
                "\r\n                var costCenterControlID = '{4}';" +
                "\r\n                var portfolioControlID = '{5}';" +
                "\r\n                var requiredFieldsList = '{6}';" +
                "\r\n                var userResetValue = '{7}';" +
                "\r\n                var costCenterResetValue = '{8}';" +
                "\r\n                var portfolioResetValue = '{9}';" +
                "\r\n\t\t\t\tvar catalogSelectionMode = {10};",
                user.ClientControlID,
                costCenter.ClientControlID,
                tblPortfolio.ClientControlID,
                user.ClientID,
                costCenter.ClientID,
                tblPortfolio.ClientID,
                string.Join(", ", requiredFieldList.ToArray()),
                SessionHelper.CurrentOrderRecipient,
                SessionHelper.CurrentOrderCostCenter,
                SessionHelper.CurrentPortfolio,
                GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowPortfolioSelection);

            PageHelper.RegisterStartupJS(Page, "ChangeRecipientStartupJS", initjs);
        }

        /// <summary>
        /// Base scripts are registered first, then the Ajax type, the script include, the postback
        /// and navigation functions, and last the startup variables.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxChangeRecipient), Page);
            RegisterChangeRecipientJS();
            RegisterChangeRecipientPostbackFunc();
            RegisterNavigateToShoppingCartFunc();
            RegisterStartupJS();
        }
        #endregion
        #region nonpublic methods, properties
        #endregion

    }
}
