/*
 * Builds the incident search filter from the initiator, affected user, status, priority and
 * keyword controls, and hands it on through the base search control's UpdateWhereClause when the
 * search button posts back. GenerateWhereExpression turns each filled-in control into one
 * parenthesised condition and joins them with AND. The status and priority drop-downs are filled
 * only on the first request, each with an All entry at index 0 that means no filter. The status
 * list also gets an Open entry carrying the -1 marker. RegisterScripts loads the panel's client
 * script and gives it the client IDs of the inputs.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class IncidentsSearchPanel : BaseSearchControl
    {
        #region Controls

        protected CombineSearchTypes SearchTermCombineType;

        protected PortalButton buttonSearch;

        protected PortalDropDown statesTypes;

        protected PortalDropDown priorityTypes;

        protected TextBox keywordInput;

        protected TextBoxLink initiator;

        protected TextBoxLink affectsUser;

        protected HtmlTable mainTable;

        protected CheckBox ConsiderArchivedDataCheckBox;

        #endregion Controls

        #region Properties

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public bool ConsiderArchivedData
        {
            get
            {
                return ConsiderArchivedDataCheckBox.Checked;
            }
        }

        #endregion Properties

        #region Event handlers

        protected override void OnInit(EventArgs e)
        {
            // The server handler rebuilds the filter; the client-side OnIncidentsSearchClick set
            // in InitSearchButton runs first in the browser.
            buttonSearch.Click += ButtonSearchClick;

            InitControls();

            base.OnInit(e);
        }

        public void SetFilterStatusValue(ActivityState state)
        {
            // The state is selected by its integer value as text, matching how State is compared
            // in GenerateWhereExpression; when the list has items but none with this value,
            // ListControl throws.
            SetFilterStatusValue(((int)state).ToString());
        }

        public void SetFilterStatusOpen()
        {
            // Selects the Open entry, which filters on every state except Closed.
            SetFilterStatusValue(_openStatusValue);
        }

        private void SetFilterStatusValue(string state)
        {
            statesTypes.SelectedValue = state;
        }

        private void ButtonSearchClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }

        #endregion Event handlers

        #region Implementation

        protected override string GenerateWhereExpression()
        {
            List<string> conditionList = new List<string>();

            // Each condition is added only when its control has a value; with nothing filled in,
            // the joined result is an empty string.
            if (initiator.ReferencedFragmentID != Guid.Empty)
            {
                // Matches activities whose Initiator is the chosen fragment, through a subquery on
                // the activity class.
                conditionList.Add(string.Format("(ID IN SUBQUERY(SPSActivityClassBase as CB, CB.ID, CB.Initiator = '{0}'))",
                                                initiator.ReferencedFragmentID));
            }

            if (affectsUser.ReferencedFragmentID != Guid.Empty)
            {
                // Matches activities linked to the chosen user through the activity-to-user
                // relation.
                conditionList.Add(
                    string.Format("(ID IN SUBQUERY([SchemaRelation-SPSActivityClassBase2SPSUserClassBase] as attachedUsers,\r\n" +
                                    "\t\t\t\tattachedUsers.AttachedUsers, attachedUsers.AttachedActivities = '{0}'))",
                        affectsUser.ReferencedFragmentID));
            }

            // Index 0 is the All entry added in InitStatesDropDown, so choosing it adds no
            // condition.
            if (statesTypes.SelectedIndex > 0)
            {
                // The -1 marker of the Open entry is not a real state; it becomes a not-equal test
                // against the Closed state's integer value. Any other item filters on its own
                // value, with quotes doubled by EscapeLiteral.
                if (string.Compare(statesTypes.SelectedValue, _openStatusValue, true) == 0)
                {
                    conditionList.Add(string.Format("(T(SPSCommonClassBase).State <> '{0}')",
                                                    (int)ActivityState.Closed));
                }
                else
                {
                    conditionList.Add(string.Format("(T(SPSCommonClassBase).State = '{0}')",
                                                    EscapeLiteral(statesTypes.SelectedValue)));
                }
            }

            if (priorityTypes.SelectedIndex > 0)
            {
                conditionList.Add(string.Format("(Priority = '{0}')",
                                                EscapeLiteral(priorityTypes.SelectedValue)));
            }

            if (!string.IsNullOrEmpty(keywordInput.Text))
            {
                conditionList.Add(SearchHelper.GetBaseSearchIncidentExpression(keywordInput.Text, SearchTermCombineType.Type));
            }

            // Example: an initiator set and priority value 2 chosen give (ID IN SUBQUERY(...)) AND
            // (Priority = '2').
            return string.Join(" AND ",
                               conditionList.ToArray());
        }

        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote so the value stays inside the quoted literal, so a'b
            // becomes a''b; null gives an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }


        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            // The variables below are declared as page globals for the included script; the
            // TextBoxLink inputs pass ClientControlID rather than ClientID.
            string jsPath = ResolveUrl(
                "~/Portal/Pages/Support/UserControls/IncidentsSearchPanel.js");
            PageHelper.RegisterClientScriptInclude(Page, jsPath);

            string jsSnippet = string.Format(
                    "var incidentSearchButtonClientID = '{0}'; var keywordInputControlID = '{1}';\r\n" +
                    "            \t\t\t\t\tvar initiatorControlID = '{2}'; var affectsUserControlID = '{3}';\r\n" +
                    "            \t\t\t\t\tvar statusControlID = '{4}'; var priorityControlID = '{5}';",
                    buttonSearch.ClientID, keywordInput.ClientID, initiator.ClientControlID, affectsUser.ClientControlID,
                    statesTypes.ClientID, priorityTypes.ClientID);
            PageHelper.RegisterStartupJS(Page, "IncidentsSearchPanelStartupJS", jsSnippet);
        }

        private void InitControls()
        {
            // Drop-down items and the checkbox text are set only on the first request; on
            // postbacks the controls are expected to keep their items and the user's selection
            // through their own state.
            if (!IsPostBack)
            {
                InitStatesDropDown();
                InitPriorityDropDown();
                InitConsiderArchivedDataCheckbox();
            }

            // Set on every request, postback or not.
            InitSearchButton();
        }

        protected void InitConsiderArchivedDataCheckbox()
        {
            ConsiderArchivedDataCheckBox.Text = GetPageString("ConsiderArchivedData");

            SchemaBuilder schemaReader = SPSDataEngine.Instance().GetSchemaBuilder();
            SPSType incidentType = schemaReader.Types[SVMConst.IncidentTypeId];

            // Shown only when the incident type's ArchivingEnabled meta value exists and parses as
            // true; a present value other than True or False makes bool.Parse throw.
            bool enabled = incidentType.SPSMetaInfo["ArchivingEnabled"] != null &&
                           bool.Parse(incidentType.SPSMetaInfo["ArchivingEnabled"]);
            ConsiderArchivedDataCheckBox.Visible = enabled;
        }

        protected void InitSearchButton()
        {
            buttonSearch.OnClientClick = "OnIncidentsSearchClick()";
        }

        private void InitStatesDropDown()
        {
            statesTypes.Items.Clear();
            // A text-only ListItem has a value equal to its text; the filter relies only on its
            // position at index 0.
            statesTypes.Items.Add(new ListItem(GetPageString("All")));
            statesTypes.Items.Add(new ListItem(GetPageString("Open"), _openStatusValue));

            // Status pickups limited by StateGroup = 7 are added after the two fixed entries.
            PickupHelper.FillDropDownListFromPickupClass(statesTypes, "SPSCommonPickupObjectStatus", "StateGroup = 7");
        }

        private void InitPriorityDropDown()
        {
            priorityTypes.Items.Clear();
            priorityTypes.Items.Add(new ListItem(GetPageString("All")));

            // Priority pickups follow the All entry, so any real priority has an index above 0.
            PickupHelper.FillDropDownListFromPickupClass(
                priorityTypes, "SPSActivityPickupPriority", null, null, null, "Description", "Priority");
        }

        #endregion Implementation

        #region Fields

        /// <summary>
        /// Marker value of the Open status entry, compared case-insensitively in
        /// GenerateWhereExpression.
        /// </summary>
        private string _openStatusValue = "-1";

        #endregion Fields

    }
}
