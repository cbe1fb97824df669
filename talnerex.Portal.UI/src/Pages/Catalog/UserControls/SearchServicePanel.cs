/*
 * Builds the service catalog's search filter from either a quick search box or an expert form with
 * terms, combined-service radios, a service type list and category selection. The button click
 * handlers record which search ran in _searchType and then call UpdateWhereClause.
 * GenerateWhereExpression reads that field to choose which clause to build. SerializeData and
 * DeSerializeData carry the choice across requests as a marker string and also restore the
 * matching tab. Text equal to the placeholder is treated as no search term.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.JScript;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{
    /// <summary> 
    /// Provides controls an funtionality to filter the main catalog page (Service Catalog). 
    /// Supports both quick and expert search.
    /// </summary>
    public class SearchServicePanel : BaseSearchControl
    {
        /// <summary> Defines the type of search which is performed. </summary>
        private enum SearchType
        {
            Quick,
            Expert
        }

        /// <summary> 
        /// The string displayed in the search text box, if no other text is entered
        /// </summary>
        private readonly string _searchTermsString = SPS.WebUI.Resources.GRM.GetString(typeof (SearchServicePanel),
                                                                                       "EnterSearchTerm");

        #region Controls

        protected Controls.Panel searchPanel;
        protected Confirmation SearchServiceNoTermsConfirmation;
        protected TextBox searchTerms;
        protected PortalButton buttonQuickSearch;
        protected TextBox searchTermsExpert;
        protected PortalButton buttonExpertSearch;
        protected PortalDropDown selectServiceType;
        protected HtmlInputRadioButton radioServicesAndCombinedServices;
        protected HtmlInputRadioButton radioCombinedServices;
        protected HtmlInputRadioButton radioServices;
        protected CombineSearchTypes ExpertSearchTermCombineType;
        protected HtmlTable quickSearchTable;
        protected HtmlTable expertSearchTable;
        protected HtmlTable mainTable;
        protected MultiTreeViewTextBoxLink MultiTreeViewTextBoxLinkCategory;
        protected SearchPanel divQuickSearch;
        protected SearchPanel divExpertSearch;

        #endregion

        /// <summary>
        /// The multi catalog page uses this table as the control's root.
        /// </summary>
        public override HtmlTable MainTableControl
        {
            // The multi catalog page expects every user control to have access to its responsible MainTable html table object.
            get { return mainTable; }
        }
        public HtmlTable MainTableControlQuickSearch { get { return quickSearchTable; } }
        public bool DisableExpertSearch { get; set; }
        public HtmlTable MainTableControlExpertSearch { get { return expertSearchTable; } }
        /// <summary>
        /// Set by the click handlers and by DeSerializeData; it defaults to Quick until one of them
        /// runs.
        /// </summary>
        private SearchType _searchType;

        #region Events

        protected override void OnInit(EventArgs e)
        {
            // Wires the click handlers before base.OnInit so they are attached before any later
            // lifecycle steps.
            InitHandlers();

            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitControls();
        }

        /// <summary>
        /// Initializes the search controls.
        /// </summary>
        private void InitSearchControls()
        {
            // Register the JavaScript so that the seach button can be clicked if the user hits the Enter key.
            string script = string.Format("OnSearchClick(this, '{0}', '{1}', unescape('{2}'))", buttonQuickSearch.ClientID, searchTerms.ClientID, Microsoft.JScript.GlobalObject.escape(_searchTermsString));
            // The placeholder goes through escape and unescape so its characters survive inside
            // the single-quoted JavaScript string.
            buttonQuickSearch.OnClientClick = script;

            searchTerms.Attributes["onfocus"] = string.Format("OnFocusSearchTerms(this, '{0}', event);", _searchTermsString);
            searchTerms.Attributes["onblur"] = string.Format("OnBlurSearchTerms(this, unescape('{0}'));", GlobalObject.escape(_searchTermsString));
            searchTerms.Attributes["onkeydown"] = "OnKeyDownSearchTerms(this, event);";
            // Limits typed search terms to 200 characters in the browser.
            searchTerms.Attributes["maxlength"] = "200";
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Catalog/UserControls/SearchServicePanel.js"));

            // Defines global client variables holding the buttons' and panels' client IDs for the
            // included script to use.
            string primaryScript = string.Format("var QuickSearchBtnClientID = '{0}'; var ExpertSearchBtnClientID = '{1}'; var divQuickSearchID = '{2}';  var divExpertSearchID = '{3}';", buttonQuickSearch.ClientID, buttonExpertSearch.ClientID, divQuickSearch.ClientID, divExpertSearch.ClientID);
            PageHelper.RegisterClientScriptBlock(Page, "SearchServicePanelJSBlock", primaryScript);
        }

        private void ButtonQuickSearchServerClick(object sender, EventArgs e)
        {
            _searchType = SearchType.Quick;

            // The search type must be set before the where clause is rebuilt, because
            // GenerateWhereExpression branches on it.
            UpdateWhereClause();
        }

        private void ButtonSearchExpertServerClick(object sender, EventArgs e)
        {
            _searchType = SearchType.Expert;

            UpdateWhereClause();
        }

        #endregion

        #region Overrides

        protected override string GenerateWhereExpression()
        {
            return (_searchType == SearchType.Quick)
                       ? ConstructQuickSearchWhereClause()
                       : ConstructExpertSearchWhereClause();
        }

        #endregion

        #region Private methods

        private void InitControls()
        {
            if (!IsPostBack)
            {
                // The list is filled only on the first request; later postbacks keep the user's
                // selection. "All" is index 0, which ConstructExpertSearchWhereClause treats as no
                // filter.
                selectServiceType.Items.Clear();
                selectServiceType.Items.Add(new ListItem(GetPageString("All")));
                PickupHelper.FillDropDownListFromPickupClass(selectServiceType, "SVCServicePickupType");

                MultiTreeViewTextBoxLinkCategory.AllSelected = true;

                radioServicesAndCombinedServices.Checked = true;
            }

            if (!DisableExpertSearch)
            {
                // When expert search is disabled, no tabs are assigned, so only the quick search
                // header is shown.
                searchPanel.Tabs = new string[] { GetPageString("QuickSearch"), GetPageString("ExpertSearch") };
            }
            
            searchPanel.HeaderText = GetPageString("SearchFindServices");

            if (string.IsNullOrEmpty(searchTerms.Text))
            {
                // An empty box gets the placeholder again on every load, including after a
                // postback that cleared it.
                searchTerms.Text = _searchTermsString;
            }

            InitSearchControls();
        }

        private void InitHandlers()
        {
            buttonExpertSearch.Click += ButtonSearchExpertServerClick;
            buttonQuickSearch.Click += ButtonQuickSearchServerClick;
        }

        /// <summary>  Construct the SPSArticles WHERE clause for the quick search. </summary>
        /// <returns> WHERE clause of the quick search. </returns>
        private string ConstructQuickSearchWhereClause()
        {            
            return GetCommonWhereClause(searchTerms.Text);
        }

        /// <summary>
        ///  Construct the SPSArticles WHERE clause for the expert search.
        /// </summary>
        /// <returns> WHERE clause of the expert search. </returns>
        private string ConstructExpertSearchWhereClause()
        {
            var whereClause = new List<string>();

            if (!string.IsNullOrEmpty(searchTermsExpert.Text))
            {
                // Single quotes are doubled once, by PageHelper.DefineLikeSearchCriteria, as in the
                // quick search; e.g. O'Neil becomes O''Neil.
                whereClause.Add(GetCommonWhereClause(searchTermsExpert.Text));
            }

            // Construct the part of the WHERE clause depending on the Service Type radio buttons.
            if (radioServices.Checked)
            {
                // Each selected filter adds one condition, and the conditions are joined with AND.
                // For example, combined services plus service type 3 gives "(UsedInType…Bundle IS
                // NOT NULL OR …) AND (ServiceType = 3)". Checking all radios adds no type
                // condition.
                whereClause.Add("UsedInTypeSPSArticleTypeService IS NOT NULL");
            }
            else if (radioCombinedServices.Checked)
            {
                whereClause.Add("(UsedInTypeSVCServiceTypeBundle IS NOT NULL OR UsedInTypeSVCServiceTypeConfigGroup IS NOT NULL OR UsedInTypeSPSArticleTypeGroup IS NOT NULL)");
            }

            int serviceType;
            // Index 0 ("All") and values that are not integers add no condition; the number is
            // formatted with the invariant culture.
            if (selectServiceType.SelectedIndex > 0 && int.TryParse(selectServiceType.SelectedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out serviceType))
            {
                whereClause.Add(string.Format(CultureInfo.InvariantCulture, "(ServiceType = {0})", serviceType));
            }

            // A category condition is added only when a specific, non-empty category selection
            // exists; selecting all categories adds nothing.
            if (!MultiTreeViewTextBoxLinkCategory.AllSelected && MultiTreeViewTextBoxLinkCategory.SelectedFragmentIds != null && MultiTreeViewTextBoxLinkCategory.SelectedFragmentIds.Length > 0)
            {
                whereClause.Add(String.Format(AsqlHelper.BuildInCondition("Categories.ID", MultiTreeViewTextBoxLinkCategory.SelectedFragmentIds)));
            }

            return string.Join(" AND ", whereClause.ToArray());
        }

        private string GetCommonWhereClause(string searchTerm)
        {
            string whereClause = string.Empty;

            // The comparison with the placeholder ignores case, so an unchanged box produces an
            // empty clause.
            if (!string.IsNullOrEmpty(searchTerm) && string.Compare(searchTerm, _searchTermsString, true, CultureInfo.InvariantCulture) != 0)
            {
                // Quick search always combines terms with AND; expert search uses the combine type
                // the user picked.
                var searchType = (_searchType == SearchType.Quick) ? CombineType.And : ExpertSearchTermCombineType.Type;

                // Construct the part of the WHERE clause depending on the search terms.
                whereClause = SearchHelper.GetBaseSearchServiceExpression(searchTerm, searchType); 
            }

            return whereClause;
        }

        #endregion

        #region Serialize and deserialize data

        protected override string SerializeData()
        {
            // Only expert searches leave a marker; a quick search serializes as an empty string.
            return (_searchType == SearchType.Expert) ? "IsExpertSearch" : string.Empty;
        }

        protected override void DeSerializeData(string serializedData)
        {
            // Any value other than the marker, compared case-insensitively, including null or
            // empty, restores quick search on tab 0.
            if (!string.IsNullOrEmpty(serializedData) && string.Compare(serializedData, "IsExpertSearch", true) == 0)
            {
                _searchType = SearchType.Expert;
                searchPanel.SelectedTabIndex = 1;
            }
            else
            {
                _searchType = SearchType.Quick;
                searchPanel.SelectedTabIndex = 0;
            }
        }

        #endregion
    }
}
