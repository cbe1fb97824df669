/*
 * Builds the filter for a change search from the initiator and affected-user pickers, the state
 * and priority drop-downs and the keyword box. Clicking search calls UpdateWhereClause.
 * GenerateWhereExpression joins each condition that has a value with AND. The drop-downs are
 * filled only on the first request, so posted selections survive. Each list starts with All; the
 * state list also has an Open entry meaning every state except Closed. RegisterScripts exposes the
 * client ids of the inputs as JavaScript globals.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

using talnerex.SPS.Contracts.ServiceManager;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    // All parameters names in searchers should correspond db column names
    public partial class ChangesSearchPanel : talnerex.Portal.UI.BaseSearchControl
    {
        protected PortalButton buttonSearch;
        protected PortalDropDown statesTypes;
        protected PortalDropDown priorityTypes;
        protected TextBox keywordInput;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink initiator;
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink affectsUser;
        protected HtmlTable mainTable;
        protected talnerex.Portal.UI.UserControls.CombineSearchTypes SearchTermCombineType;

        /// <summary>
        /// Value of the Open entry in the state list. GenerateWhereExpression compares against it,
        /// ignoring case, to turn Open into a not-Closed condition.
        /// </summary>
        private string _openStatusValue = "-1";

        // Public Properties
        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            // The click handler is attached in OnInit, before postback events are raised.
            buttonSearch.Click += new EventHandler(ButtonSearchClick);

            // Fills the drop-downs before base.OnInit runs.
            InitControls();

            base.OnInit(e);
        }

        public void SetFilterStatusValue(ChangeState state)
        {
            // Selects by the enum's numeric value as text; a state whose value is 3 selects the
            // item with value "3".
            this.SetFilterStatusValue(((int)state).ToString());
        }

        public void SetFilterStatusOpen()
        {
            this.SetFilterStatusValue(this._openStatusValue);
        }

        private void SetFilterStatusValue(string state)
        {
            statesTypes.SelectedValue = state;
        }

        private void ButtonSearchClick(object sender, System.EventArgs e)
        {
            UpdateWhereClause();
        }

        #endregion Event Handlers

        #region Methods

        protected override string GenerateWhereExpression()
        {
            List<string> whereParts = new List<string>();

            // Guid.Empty means no user was picked, so the condition is left out.
            if (initiator.ReferencedFragmentID != Guid.Empty)
            {
                whereParts.Add(string.Format("(Initiator = '{0}')",
                    initiator.ReferencedFragmentID));
            }

            if (affectsUser.ReferencedFragmentID != Guid.Empty)
            {
                whereParts.Add(string.Format("(AttachedUsers.ID  = '{0}')",
                    affectsUser.ReferencedFragmentID));
            }

            // Index 0 is All, so only a real selection adds a state condition.
            if (statesTypes.SelectedIndex > 0)
            {
                if (string.Compare(statesTypes.SelectedValue, this._openStatusValue, true) == 0)
                {
                    // Open is written as State <> Closed, so it matches every change that is not
                    // closed.
                    whereParts.Add(string.Format("(T(SPSCommonClassBase).State <> '{0}')", (int)ChangeState.Closed));
                }
                else
                {
                    // Single quotes are doubled before the value goes into the quoted literal.
                    whereParts.Add(string.Format("(T(SPSCommonClassBase).State = '{0}')",
                        statesTypes.SelectedValue.Replace("'", "''")));
                }
            }

            if (priorityTypes.SelectedIndex > 0)
            {
                whereParts.Add(string.Format("(Priority = '{0}')",
                    priorityTypes.SelectedValue.Replace("'", "''")));
            }

            if (!string.IsNullOrEmpty(keywordInput.Text))
            {
                // The keyword condition comes from SearchHelper, combined according to the chosen
                // term combine type.
                whereParts.Add(SearchHelper.GetBaseSearchChangeExpression(keywordInput.Text, SearchTermCombineType.Type));
            }

            // With no filters set, the result is an empty string.
            return string.Join(" AND ", whereParts.ToArray());
        }

        #endregion Methods

        #region Protected Methods

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // Globals for client script. The pickers contribute ClientControlID, while the other
            // controls contribute ClientID.
            string startUpJScript = string.Format(@"var changeSearchButtonClientID = '{0}'; var keywordInputControlID = '{1}';
            				var initiatorControlID = '{2}'; var affectsUserControlID = '{3}';
            				var statusControlID = '{4}'; var priorityControlID = '{5}';",
                buttonSearch.ClientID,
                keywordInput.ClientID,
                initiator.ClientControlID,
                affectsUser.ClientControlID,
                statesTypes.ClientID,
                priorityTypes.ClientID);

            PageHelper.RegisterStartupJS(this.Page, "ChangesSearchPanelStartupJS", startUpJScript);
        }

        #endregion Protected Methods

        #region Private Methods

        private void InitControls()
        {
            // Skipped on postback, so the items and the user's selection come from view state.
            if (!IsPostBack)
            {
                InitStatesDropDown();
                InitPriorityDropDown();
            }
        }

        private void InitStatesDropDown()
        {
            statesTypes.Items.Clear();
            // The All item's value is its own text. It sits at index 0, which
            // GenerateWhereExpression treats as "no filter".
            statesTypes.Items.Add(new ListItem(GetPageString("All")));
            statesTypes.Items.Add(new ListItem(GetPageString("Open"), _openStatusValue));

            // The remaining state items are appended from the pickup class, filtered by the given
            // condition.
            PickupHelper.FillDropDownListFromPickupClass(statesTypes, "SPSCommonPickupObjectStatus", "StateGroup = 84", null);
        }

        private void InitPriorityDropDown()
        {
            priorityTypes.Items.Clear();
            priorityTypes.Items.Add(new ListItem(GetPageString("All")));

            // Priority items come from the pickup class after All, using the Description and
            // Priority columns.
            PickupHelper.FillDropDownListFromPickupClass(priorityTypes, "SPSActivityPickupPriority", null, null, null, "Description", "Priority");
        }

        #endregion Private Methods
    }
}
