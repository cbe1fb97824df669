/*
 * Search panel for an orders overview that turns its filter controls into one where clause. The
 * clause covers status, type, requestor, recipient, cost center, order number and a submitted-date
 * range. During init it wires the search click, fills the status and type lists on the first
 * request only and sets the button's client-side handler. At pre-render it limits the requestor,
 * recipient and cost-center lookups to objects referenced by order items that have approvals
 * assigned to the current user. The click calls the inherited UpdateWhereClause, and
 * GenerateWhereExpression is the override that returns the composed clause.
 */
namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using talnerex.Portal.UI.Components;
    using talnerex.Portal.UI.Controls;
    using talnerex.Portal.UI.Utility;
    using talnerex.Portal.Common.Components;
    using talnerex.Portal.Client.Common;
    using talnerex.SPS.Contracts.Portal.DataContracts;
    using talnerex.SPS.Utility;
    using talnerex.SPS.WebUI.Components;
    using talnerex.SPS.WebUI.Components.Controls.BoundControls;

    public class OrdersOverviewSearchPanel : BaseSearchControl
    {
        protected PortalButton buttonSearch;
        protected DropDownList typeDropDown;
        protected DropDownList statusDropDown;
        /// <summary>
        /// Each lookup exposes the chosen object through ReferencedFragmentID; Guid.Empty means
        /// nothing is chosen, and that filter is then left out.
        /// </summary>
        protected TextBoxLink requestorTextBoxLink;
        protected TextBoxLink recipientTextBoxLink;
        protected TextBoxLink costCenterTextBoxLink;
        protected TextBox orderIDInput;
        protected talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker submittedAfterDate;
        protected talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker submittedBeforeDate;
        protected HtmlTable mainTable;

        /// <summary>
        /// Returns the html-element of this control
        /// </summary>
        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }


        /// <summary>
        /// Occurs before the server control is rendered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs on every request, including postbacks, so the lookup restrictions always
            // reflect the current user's approvals.
            InitFiltersWhereClause();
            base.OnPreRender(e);
        }


        /// <summary>
        /// Occurs when the server control is initialized.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The handler is attached on every request, before postback events are raised, so a
            // postback from the button reaches ButtonSearchClick.
            buttonSearch.Click += ButtonSearchClick;
            InitControls();
            base.OnInit(e);
        }

        /// <summary>
        /// Set State of Filter
        /// </summary>
        /// <param name="state">Order State</param>
        public void SetFilterOrderStateValue(OrderState state)
        {
            // Selects the item by the enum's integer value as text; for example, a state whose
            // value is 5 selects the item "5", so the list must contain that value.
            statusDropDown.SelectedValue = ((int)state).ToString();
        }

        /// <summary>
        /// Button search ordersclick event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSearchClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }


        /// <summary>
        /// Generates Where expression from paramters.
        /// </summary>
        /// <returns></returns>
        protected override string GenerateWhereExpression()
        {
            return ComposeWhereClose();
        }


        /// <summary>
        /// Adds one parenthesised condition for each filter that is set and joins them with the
        /// literal "AND". For example, status 3 and order ID A1 give "(T(SpsCommonClassBase).State
        /// = 3)AND(TicketNumber = 'A1')". With no filters set, the result is an empty string.
        /// </summary>
        private string ComposeWhereClose()
        {
            var condition = new List<string>();
            // Index 0 is the "All" entry that the Init methods insert first, so only a real
            // selection adds a condition.
            if (statusDropDown.SelectedIndex > 0)
            {
                condition.Add(string.Format("(T(SpsCommonClassBase).State = {0})", statusDropDown.SelectedValue));
            }

            if (typeDropDown.SelectedIndex > 0)
            {
                condition.Add(string.Format("(Type = {0})", typeDropDown.SelectedValue));
            }
            
            if (requestorTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                condition.Add(string.Format("(Requestor = '{0}')", requestorTextBoxLink.ReferencedFragmentID));
            }

            if (recipientTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                condition.Add(string.Format("(RequestFor = '{0}')", recipientTextBoxLink.ReferencedFragmentID));
            }

            if (costCenterTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                condition.Add(string.Format("(ICACostCenter = '{0}')", costCenterTextBoxLink.ReferencedFragmentID));
            }

            if (!string.IsNullOrEmpty(orderIDInput.Text))
            {
                // The entered text goes through DataHelper.GetSqlSafeString before it is placed
                // inside quotes, unlike the dropdown values and GUIDs above.
                condition.Add(string.Format("(TicketNumber = '{0}')", DataHelper.GetSqlSafeString(orderIDInput.Text)));
            }

            if (submittedAfterDate.SelectedDate.HasValue)
            {
                // Both date bounds are strict comparisons, so an order whose SubmittedDate equals
                // a chosen constant is excluded by that bound.
                condition.Add(string.Format("(SubmittedDate > {0})", DataHelper.GetAsqlDateConstant(submittedAfterDate.SelectedDate.Value)));
            }

            if (submittedBeforeDate.SelectedDate.HasValue)
            {
                condition.Add(string.Format("(SubmittedDate < {0})", DataHelper.GetAsqlDateConstant(submittedBeforeDate.SelectedDate.Value)));
            }

            return string.Join("AND", condition.ToArray());
        }


        /// <summary>
        /// Registers java script routines.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            string orderOverviewSearchPanelPath = ResolveUrl("~/Portal/Pages/HomePage/UserControls/OrdersOverviewSearchPanel.js");

            PageHelper.RegisterClientScriptInclude(Page, orderOverviewSearchPanelPath);

            // Exposes the button's rendered ID to client script as the global variable
            // searchButtonClientID.
            var startupJS = string.Format("var searchButtonClientID = '{0}';", buttonSearch.ClientID);
            PageHelper.RegisterStartupJS(Page, "ServicesOverviewSearchPanelStartupJS", startupJS);
        }


        /// <summary>
        /// Initializes controls.
        /// </summary>
        private void InitControls()
        {
            // The lists are filled only on the first request; on postbacks, view state restores
            // the items and the user's selection.
            if (!IsPostBack)
            {
                InitStatusDropDown();
                InitTypeDropDown();
            }

            InitSearchButton();
        }


        /// <summary>
        /// Initializes search button.
        /// </summary>
        private void InitSearchButton()
        {
            buttonSearch.OnClientClick = "OnOrdersOverviewSearchClick()"; 
        }


        /// <summary>
        /// Each lookup gets an EXISTS subquery over SPSSelfServiceOrderItemClassBase with the alias
        /// "ord". Inside it, the approval expression has every case-sensitive occurrence of "base"
        /// replaced by "ord". The final argument is formatted separately, so it keeps "base.ID".
        /// For the recipient lookup, for example, that argument becomes "ord.RequestFor = base.ID".
        /// </summary>
        private void InitFiltersWhereClause()
        {
            string approvalsExpression = Order.GetOrdersWithCurrentUserAssignedApprovalsExpression();

            string objectAlias = "ord";
            string where = "EXISTS(SUBQUERY(SPSSelfServiceOrderItemClassBase as {0}, {0}.id, EXISTS({1}) AND {2}))"; 

            recipientTextBoxLink.WhereClause = string.Format(
                    where, objectAlias, approvalsExpression.Replace("base", objectAlias), string.Format("{0}.RequestFor = base.ID", objectAlias)
            );

            requestorTextBoxLink.WhereClause = string.Format(
                    where, objectAlias, approvalsExpression.Replace("base", objectAlias), string.Format("{0}.Requestor = base.ID", objectAlias)
            );

            costCenterTextBoxLink.WhereClause = string.Format(
                    where, objectAlias, approvalsExpression.Replace("base", objectAlias), string.Format("{0}.T(SPSCommonClassBase).=CostCenter = base.ID", objectAlias)
            );
        }

        /// <summary>
        /// Initializes type drop down.
        /// </summary>
        private void InitTypeDropDown()
        {
            // Clearing the list first and adding "All" first keeps index 0 as the no-filter entry
            // that ComposeWhereClose skips.
            typeDropDown.Items.Clear();
            typeDropDown.Items.Add(new ListItem(GetPageString("All")));

            List<String> filter = new List<string>();
            filter.Add("0"); 
            PickupHelper.FillDropDownListFromPickupClass(typeDropDown, "SPSSelfServiceOrderPickupType", null, null, filter);
        }


        /// <summary>
        /// Initializes status drop down.
        /// </summary>
        private void InitStatusDropDown()
        {
            statusDropDown.Items.Clear();
            statusDropDown.Items.Add(new ListItem(GetPageString("All")));
            PickupHelper.FillDropDownListFromPickupClass(statusDropDown, "SPSCommonPickupObjectStatus", "StateGroup = 14");
        }
    }
}
