/*
 * Builds the advanced knowledge-base search filter from an article ID, full-text search terms, an
 * article type and an option to leave out older article versions. A search button postback, or
 * preset search terms on the first request, calls UpdateWhereClause on the base search control,
 * which takes the expression from GenerateWhereExpression. The fields are checked in a fixed
 * order, and the first one filled in decides the filter.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Ajax;
using Microsoft.JScript;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.ServiceManager.Client;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class KBArticlesAdvancedSearchPanel : BaseSearchControl
    {
        #region Controls

        protected CombineSearchTypes SearchTermCombineType;

        protected PortalButton buttonSearch;

        protected PortalDropDown typesDropDown;

        protected TextBox searchTerms;

        protected TextBox articleIDInput;

        protected HtmlTable mainTable;

        protected CheckBox ExcludeOldArticles;

        #endregion Controls

        #region Overrided properties

        public override HtmlTable MainTableControl
        {
            get { return mainTable; }
        }

        public string SearchTerms
        {
            get { return searchTerms.Text; }
            // Lets the host page preset the terms; when they are set on the first request,
            // InitControls runs the search at once.
            set { searchTerms.Text = value; }
        }

        #endregion

        #region Event handlers

        protected override void OnInit(EventArgs e)
        {
            buttonSearch.Click += ButtonSearchClick;

            // The exclude-old-articles option is shown only when article versioning is turned on.
            ExcludeOldArticles.Visible = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableKbArticleVersion;
            base.OnInit(e);
        }

        private void ButtonSearchClick(object sender, EventArgs e)
        {
            UpdateWhereClause();
        }

        #endregion Event handlers

        #region Implementation

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            InitControls();
        }

        protected override string GenerateWhereExpression()
        {
            return ComposeWhereClose();
        }

        private string ComposeWhereClose()
        {
            string whereClause = "";
            // The prefix keeps only articles that no other article names as Parent, and it ends
            // with AND, so each branch that uses it must append a condition.
            if(ExcludeOldArticles.Checked)
            {
                whereClause = "NOT EXISTS(SUBQUERY(SVMKBArticleClassBase as oldVersion, oldVersion.ID, base.ID = oldVersion.Parent)) AND ";
            }

            // An article ID overrides every other field; ArticleID KB1 with the option checked
            // gives the prefix followed by ArticleID = 'KB1'.
            if (!string.IsNullOrEmpty(articleIDInput.Text))
            {
                return whereClause + string.Format("ArticleID = '{0}'", DataHelper.GetSqlSafeString(articleIDInput.Text));
            }

            if (!string.IsNullOrEmpty(searchTerms.Text))
            {
                // The full-text search gets the option flag directly and its result replaces the
                // prefix; the type is passed as -1 when All is chosen.
                Guid[] ids = Components.SupportHelper.SearchKBArticlesWithFullText(
                    searchTerms.Text,
                    typesDropDown.SelectedIndex > 0 ? int.Parse(typesDropDown.SelectedValue) : -1,
                    SearchTermCombineType.Type,
                    ExcludeOldArticles.Checked);
                // No hits gives 1 = 2, which matches nothing, instead of an empty IN list.
                if(ids.Length == 0)
                    return "1 = 2";

                return AsqlHelper.BuildInCondition("ID", ids);
            }
            // The type filter applies only when there is neither an article ID nor search terms.
            if (typesDropDown.SelectedIndex > 0)
            {
                return whereClause + string.Format("(Type = {0})", int.Parse(typesDropDown.SelectedValue));
            }

            // With no field filled in, 1=1 matches every article, narrowed only by the prefix when
            // it is set.
            return whereClause + "1=1";
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            string jsPath = ResolveUrl("~/Portal/Pages/Support/UserControls/KBArticlesAdvancedSearchPanel.js");
            PageHelper.RegisterClientScriptInclude(Page, jsPath);

            string jsSnippet = string.Format(
                "var searchTermsInputID = '{0}'; var articleIDInputID = '{1}'; var typesDropDownID = '{2}';",
                searchTerms.ClientID, articleIDInput.ClientID, typesDropDown.ClientID);
            PageHelper.RegisterStartupJS(Page, "kbArticlesAdvancedSearchPanelVariables", jsSnippet);
        }

        private void InitControls()
        {
            if (!IsPostBack)
            {
                InitTypesDropDown();

                // On the first request, terms preset through SearchTerms run the search at once;
                // on postbacks the button does it instead.
                if (!string.IsNullOrEmpty(SearchTerms))
                {
                    UpdateWhereClause();
                }
            }

            // Set on every request.
            InitSearchButton();
        }

        protected void InitSearchButton()
        {
            buttonSearch.OnClientClick = "OnKBArticlesAdvancedSearchClick()";
        }

        private void InitTypesDropDown()
        {
            typesDropDown.Items.Clear();
            // Index 0 is All, which the filter treats as no type; the pickup types follow it.
            typesDropDown.Items.Add(new ListItem(GetPageString("All")));

            PickupHelper.FillDropDownListFromPickupClass(typesDropDown, "SVMKBArticlePickupType");
        }

        #endregion Implementation

    }
}
