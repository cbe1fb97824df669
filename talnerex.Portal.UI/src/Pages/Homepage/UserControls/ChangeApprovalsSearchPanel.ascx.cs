/*
 * Builds a text filter expression from a search panel for change approvals. The dropdowns are
 * filled only on the first page load. A click on the search button calls the base class's
 * UpdateWhereClause. GenerateWhereExpression builds the expression from whichever inputs are set,
 * and each set input adds one bracketed condition. The button and keyword box client IDs are
 * written into a startup script under fixed variable names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Client.Common;

using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public class ChangeApprovalsSearchPanel : BaseSearchControl
    {
        #region Controls

        protected talnerex.Portal.UI.Controls.PortalButton buttonSearch;
        /// <summary>
        /// Index 0 is the "All" item, which adds no state condition, and index 1 is the synthetic
        /// "Open" item.
        /// </summary>
        protected talnerex.Portal.UI.Controls.PortalDropDown statesTypes;
        protected talnerex.Portal.UI.Controls.PortalDropDown priorityTypes;
        protected TextBox keywordInput;
        protected TextBox changeIDInput;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink requester;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink recipient;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink costCenterTextBoxLink;
        protected System.Web.UI.HtmlControls.HtmlTable mainTable;

        #endregion

        #region Properties

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl { get { return mainTable; } }

        #endregion

        #region Methods
        public void SetFilterOrderStateValue(ChangeState state)
        {
            // Selects the item whose value is the state's underlying integer, so a state with
            // value 3 selects the item valued "3".
            statesTypes.SelectedValue = ((int)state).ToString();
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // Client-side code finds the search button and the keyword box through these two
            // global variables.
            string initParams = string.Format("var changeSearchButtonClientID = '{0}'; var keywordInputControlID = '{1}';",
                buttonSearch.ClientID, keywordInput.ClientID);
            PageHelper.RegisterStartupJS(Page, "ChangesSearchPanelStartupJS", initParams);
        }

        protected override void OnInit(EventArgs e)
        {
            // The lists are filled before base.OnInit. The click handler is attached on every
            // request, including postbacks.
            InitControls();

            buttonSearch.Click += ButtonSearchClick;

            base.OnInit(e);
        }

        private void ButtonSearchClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }

        protected override string GenerateWhereExpression()
        {
            return ComposeWhereClose();
        }

        private string ComposeWhereClose()
        {
            var whereComponents = new List<string>();

            int stateValue;
            // SelectedIndex > 0 skips "All". An item whose value is not an integer adds no
            // condition. "Open" ("-1") parses, so it reaches the check below.
            if (statesTypes.SelectedIndex > 0 &&
                int.TryParse(statesTypes.SelectedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out stateValue))
            {
                // "Open" is no stored state: it means any state other than Closed.
                whereComponents.Add(statesTypes.SelectedValue == _openStatusValue
                    ? string.Format("(T(SpsCommonClassBase).State <> {0})", ((int)ChangeState.Closed).ToString(CultureInfo.InvariantCulture))
                    : string.Format("(T(SpsCommonClassBase).State = {0})", stateValue.ToString(CultureInfo.InvariantCulture)));
            }

            int priorityValue;
            if (priorityTypes.SelectedIndex > 0 &&
                int.TryParse(priorityTypes.SelectedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out priorityValue))
            {
                whereComponents.Add(string.Format("(T(SPSActivityClassBase).Priority = {0})", priorityValue.ToString(CultureInfo.InvariantCulture)));
            }

            // Guid.Empty means no item is linked in that box.
            if (requester.ReferencedFragmentID != Guid.Empty)
            {
                whereComponents.Add(string.Format("(Initiator = '{0}')", requester.ReferencedFragmentID));
            }


            if (recipient.ReferencedFragmentID != Guid.Empty)
            {
                whereComponents.Add(string.Format("(Recipient = '{0}')", recipient.ReferencedFragmentID));
            }

            if (costCenterTextBoxLink.ReferencedFragmentID != Guid.Empty)
            {
                whereComponents.Add(string.Format("(T(SpsCommonClassBase).CostCenter = '{0}')", costCenterTextBoxLink.ReferencedFragmentID));
            }
            if (!string.IsNullOrEmpty(changeIDInput.Text))
            {
                // The ticket number is passed through DataHelper.GetSqlSafeString before it is
                // quoted into the expression.
                whereComponents.Add(string.Format("(TicketNumber = '{0}')", DataHelper.GetSqlSafeString(changeIDInput.Text)));
            }

            if (keywordInput.Text.Length > 0)
            {
                // SearchHelper builds the keyword condition, with its parts combined by And.
                whereComponents.Add(SearchHelper.GetBaseSearchChangeExpression(keywordInput.Text, CombineType.And));
            }

            // With nothing set, the result is an empty string. With state 3 and priority 2 set, it
            // is "(T(SpsCommonClassBase).State = 3)AND(T(SPSActivityClassBase).Priority = 2)".
            return string.Join("AND", whereComponents.ToArray());
        }

        private void InitControls()
        {
            // The items are filled only on the first load. On a postback, Items.Clear would
            // otherwise drop the user's selection before the search runs.
            if (!IsPostBack)
            {
                InitStatesDropDown();
                InitPriorityDropDown();
            }
        }

        private void InitStatesDropDown()
        {
            statesTypes.Items.Clear();
            statesTypes.Items.Add(new ListItem(GetPageString("All")));
            // The "All" item is created from text only, so its value is its display text. Pickup
            // states are appended after "Open".
            statesTypes.Items.Add(new ListItem(GetPageString("Open"), _openStatusValue));

            PickupHelper.FillDropDownListFromPickupClass(statesTypes, "SPSCommonPickupObjectStatus", "StateGroup = 84", null);
        }

        private void InitPriorityDropDown()
        {
            priorityTypes.Items.Clear();
            priorityTypes.Items.Add(new ListItem(GetPageString("All")));
          
            // Pickup priorities are appended after "All", which keeps index 0 as the no-filter
            // choice.
            PickupHelper.FillDropDownListFromPickupClass(priorityTypes, "SPSActivityPickupPriority", null, null, null, "Description", "Priority");
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// This value is compared as a string with statesTypes.SelectedValue to detect the "Open"
        /// choice.
        /// </summary>
        private string _openStatusValue = "-1";       

        #endregion

    }
}
