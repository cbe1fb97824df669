/*
 * Filters orders for a search. On the first request it fills the status and type drop-downs, and
 * on every request it registers the search button's client id for scripts. A search click calls
 * UpdateWhereClause. The GenerateWhereExpression override turns the current values of the
 * drop-downs, lookup fields and order number box into one AND-joined filter string.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.Portal.Client.Common;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class OrdersFilters : BaseSearchControl
    {
        #region Fields (2) 
        /// <summary>
        /// Sentinel values for the two fixed status items. They are text, unlike the numeric state
        /// values, so the where builder can tell them apart from single states.
        /// </summary>
        private static readonly string Status_Open = "open";
        private static readonly string Status_All = "all";

        protected talnerex.Portal.UI.Controls.Panel ordersFiltersPanel;
        protected PortalDropDown status;
        protected PortalDropDown type;
        protected PortalButton buttonSearch;
        protected TextBoxLink requestor;
        protected TextBoxLink recipient;
        protected TextBoxLink costCenter;
        protected System.Web.UI.WebControls.TextBox orderID;
        protected HtmlTable mainTable;
        #endregion Fields 

        #region Properties (1) 

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        #endregion Properties 

        /// <summary>
        /// Sets the state of the filter order.
        /// </summary>
        /// <param name="state">The state.</param>
        public void SetFilterOrderStateValue(OrderState state)
        {
            // Status item values are integer state codes as strings, so the enum's numeric value
            // selects the matching item. An item for that number must already be in the list.
            status.SelectedValue = ((int)state).ToString();
        }

        protected override void OnInit(EventArgs e)
        {
            // The handler is attached in OnInit, before postback events are raised.
            buttonSearch.Click += new EventHandler(ButtonSearchServerClick);

            base.OnInit(e);
        }

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The lists are built only on the first request and are not rebuilt here on postbacks.
            if (!IsPostBack)
            {
                InitControls();
            }
            // Exposes the search button's client id as the global script variable
            // SearchBtnClientID. The block is keyed by type and "Variables", so it is emitted once
            // per page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "Variables", string.Format("<script> var SearchBtnClientID = '{0}';</script>", buttonSearch.ClientID));
            base.OnLoad(e);
        }

        private void InitControls()
        {
            ordersFiltersPanel.HeaderText = GetPageString("DefineFilters"); 

            status.Items.Clear();
            status.Items.Add(new ListItem(GetPageString("All"), Status_All)); // all
            ListItem openItem = new ListItem(GetPageString("Open"), Status_Open);
            // Any non-empty OpenOnly query value preselects the Open item.
            if (!String.IsNullOrEmpty(Request.QueryString["OpenOnly"]))
                openItem .Selected = true;
            status.Items.Add(openItem);  //open

            // Further status items are filled from the pickup class under the StateGroup
            // condition, after All and Open.
            PickupHelper.FillDropDownListFromPickupClass(status, "SPSCommonPickupObjectStatus", "StateGroup = 14");

            type.Items.Clear();
            // The All item has no explicit value, so the where builder detects it by index 0
            // rather than by value.
            type.Items.Add(new ListItem(GetPageString("All"))); //ALL

            // A single branch value "0" is passed as the branch filter for the type pickup fill.
            List<string> branchValues = new List<string>(1);
            branchValues.Add((0).ToString());

            PickupHelper.FillDropDownListFromPickupClass(type, "SPSSelfServiceOrderPickupType", null, null, branchValues);
        }

        private void ButtonSearchServerClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }

        /// <summary>
        /// Constructs the where clause for used filters.
        /// </summary>
        /// <returns></returns>
        protected override string GenerateWhereExpression()
        {
            return ConstructOrderSearchWhereClause();
        }

        /// <summary>
        /// Constructs the where clause for used filters.
        /// </summary>
        /// <returns></returns>
        private string ConstructOrderSearchWhereClause()
        {
            List<string> expressionItems = new List<string>();            

            // There are three cases. All adds nothing; Open excludes four fixed state values; any
            // other value is used as a single state code. For example, a selected "7" gives
            // "T(SPSCommonClassBase).State = 7".
            if (status.SelectedValue != Status_All)
            {
                if (status.SelectedValue == Status_Open)
                {
                    expressionItems.Add(string.Format("T(SPSCommonClassBase).State NOT IN ({0}, {1}, {2}, {3})", 
                        1048,
                        1049,
                        1043,
                        1052));
                }
                else
                    expressionItems.Add(String.Format("T(SPSCommonClassBase).State = {0}", status.SelectedValue));
            }
            
            // Index 0 is the All item added first in InitControls.
            if (type.SelectedIndex > 0)
            {
                expressionItems.Add(String.Format("Type = {0}", type.SelectedValue));
            }

            // Each lookup field adds a filter only when it references a fragment, and its id is
            // written quoted as a string.
            if (recipient.ReferencedFragmentID != Guid.Empty)
            {
                expressionItems.Add(String.Format("RequestFor = '{0}'", recipient.ReferencedFragmentID));
            }

            if (requestor.ReferencedFragmentID != Guid.Empty)
            {
                expressionItems.Add(String.Format("Requestor = '{0}'", requestor.ReferencedFragmentID));
            }

            if (costCenter.ReferencedFragmentID != Guid.Empty)
            {
                expressionItems.Add(String.Format("ICACostCenter = '{0}'", costCenter.ReferencedFragmentID));
            }

            if (!string.IsNullOrEmpty(orderID.Text))
            {
                // The order number text goes through DataHelper.GetSqlSafeString before it is
                // quoted.
                expressionItems.Add(string.Format("TicketNumber = '{0}'", DataHelper.GetSqlSafeString(orderID.Text)));
            }

            // The result is empty when no filter is used. Status Open plus a requestor gives the
            // NOT IN condition, then " AND Requestor = '", the id and "'".
            return String.Join(" AND ", expressionItems.ToArray());
        }
    }    
}
