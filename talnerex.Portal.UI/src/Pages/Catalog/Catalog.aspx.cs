/*
 * Serves the service catalog page and the AJAX calls that go with it. The static AJAX methods
 * return the shopping cart item count, return a user's cost center, and set the session's current
 * order cost center. The Catalog page reads its category from the query string and clears the
 * selected services on a fresh load. At pre-render it builds the catalog list's filter from either
 * the search panel or the category. CatalogPreview reuses the same page in preview mode for a user
 * taken from the query string, with text from Catalog's resources.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.Client.Catalog;

namespace talnerex.Portal.UI.Pages.Catalog
{
    public class AjaxChangeRecipient
    {
        #region AJAX methods
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string GetShoppingCartItemsCount()
        {
            return ShoppingCartHelper.ShoppingCartItemsCount.ToString();
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static Guid GetUserCostCenter(string userIdString)
        {
            return Components.Order.GetUserCostCenter(userIdString);
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static void SetCurrentCostCenter(string costCenterIdString)
        {
            // An empty or unparsable id becomes Guid.Empty, and in that case the session's cost
            // center is left unchanged.
            var costCenter =  ConvertHelper.ParseGuid(costCenterIdString,  Guid.Empty);
            if (costCenter != Guid.Empty)
            {
                SessionHelper.CurrentOrderCostCenter = costCenter;
            }
        }
        #endregion
    }

    public class Catalog : BasePage
    {
        /// <summary>
        /// id of the category from querystring
        /// </summary>
        private Guid _categoryId;
        public Guid CategoryId
        {
            get
            {
                // Guid.Empty also means "not read yet", so a missing or invalid CategoryID is
                // parsed again on each access and still yields Guid.Empty.
                if (_categoryId == Guid.Empty)
                {
                    _categoryId = ConvertHelper.ParseGuid(Request.QueryString["CategoryID"], Guid.Empty);
                }

                return _categoryId;
            }
        }
        public override Guid TabulatorId
        {
            get
            {
                return Utility.Constants.TabulatorId_Catalog;
            }
        }
        #region Page events
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Selected services survive postbacks and returns through the back button; only a
            // fresh visit clears them.
            if (!IsPostBack && !IsButtonBack)
            {
                SessionHelper.SelectedServices.Clear();
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            InitCatalogPanelHeader();

            // Pre-render runs after postback event handling, so the search panel's current clause
            // is used for the filter.
            catalogList.WhereExpression = ComposeWhereExpression();
        }
        #endregion
        #region Page events helpers
        protected void InitCatalogPanelHeader()
        {
            var stringId = String.IsNullOrEmpty(servicesSearchPanel.WhereClause) ?
                           "CatalogListPanel.Header" : "CatalogListPanel.SearchResults";
            CatalogListPanel.HeaderText = GetPageString(stringId);
        }

        protected virtual string ComposeWhereExpression()
        {
            var whereExpressions = new List<string>();

            // A search clause takes precedence over the category: if both are present, only the
            // search filters the list.
            if (servicesSearchPanel.WhereClause.Length > 0)
            {
                whereExpressions.Add(String.Format("({0})", servicesSearchPanel.WhereClause));
            }
            else if (CategoryId != Guid.Empty && CategoryId != CategoriesCache.Service_Category_All)
            {
                // For example, a category id g gives "(Categories.ID = 'g')"; Guid.Empty and the
                // all-categories id add no filter.
                whereExpressions.Add(String.Format("(Categories.ID = '{0}')", CategoryId));
            }

            // If there is no filter on the first load, the list must stay empty unless the
            // configuration shows services directly or all categories were chosen. In that case
            // the always-false "1 = 2" is returned and a prompt message is shown. Otherwise an
            // empty filter list joins to an empty string.
            if (whereExpressions.Count == 0 && !IsPostBack &&
                !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DirectlyShowServices &&
                CategoryId != CategoriesCache.Service_Category_All)
            {
                catalogList.EmptyListMessage = GetPageString("EmptyListNoSearchCriteria");
                return "1 = 2";
            }
            else
            {
                return String.Join(" AND ", whereExpressions.ToArray());
            }
        }
        #endregion
        #region Controls
        protected CatalogPopups catalogPopups;
        protected ChangeRecipient changeRecipientPanel;
        protected SearchServicePanel servicesSearchPanel;
        protected Controls.Panel CatalogListPanel;
        protected CatalogList catalogList;
        #endregion

		public override List<NavigationItem> GetBreadCrumpNavigationItems()
		{
			// The breadcrumb trail is the branch of parent categories above the current category.
			return CatalogHelper.BuildParentCategoriesBranch(CategoryId);
        }
    }

    public class CatalogPreview : Catalog
    {
        protected override void OnInit(EventArgs e)
        {
            // These preview settings are made before base.OnInit runs, so they are already in
            // place during the base initialization.
            catalogList.IsPreviewMode = true;
            // A missing or invalid UserId gives Guid.Empty.
            catalogList.PreviewUser = ConvertHelper.ParseGuid(Request.QueryString["UserId"], Guid.Empty);
            servicesSearchPanel.DisableExpertSearch = true;
            
            base.OnInit(e);
        }

        public override string GetPageString(string id)
        {
            // Strings are looked up under the Catalog type, so the preview shares Catalog's text.
            return GRM.GetString(typeof(Catalog), id);
        }

    }
}
