/*
 * Builds the shared page frame of the self-service portal. It works out the current tabulator,
 * renders the toolbar tabs, the side navigation tree and the breadcrumb trail, and shows the
 * search box and a developer-mode warning. OnInit resolves TabulatorId from the content page or
 * the query string and walks its parent chain into ParentTabulators. OnLoad builds breadcrumbs
 * from that chain plus the page's own items and records them in session. OnPreRender picks a
 * default tab if none was resolved, then fills the toolbar and, for the active top-level tab, the
 * side tree from the tab tree, a default structure or the user's catalog categories.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Catalog;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using Controls = talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI
{
    public class MasterPage : System.Web.UI.MasterPage
    {
        #region Properties
        /// <summary>
        /// Assembly and full type name of the code-behind class, used together as the lookup key
        /// for GetPageString resources.
        /// </summary>
        private readonly Assembly _resourceAssembly;
        private readonly string _pageName;
        /// <summary>
        /// Current tab; Guid.Empty means none was resolved or the resolved one was rejected, in
        /// which case OnPreRender falls back to the first top-level tab.
        /// </summary>
        private Guid _tabulatorId;
        /// <summary>
        /// Chain from the current tab up to its root, current first and root last; created lazily
        /// by ParentTabulators.
        /// </summary>
        private List<TabulatorInfo> _parentTabulators;
        #endregion

        #region Controls
        protected HtmlGenericControl pageBody;
        protected Valnonex.Web.UI.Controls.InformationBar InformationBar;
        protected MasterPageActions masterPageActions;
        protected CheckJS checkJS;
        protected HeaderNavigation header;
        protected Controls.MainToolbar mainToolbar;
        protected HtmlTableCell breadCrumpContainer;
        protected LeftNavigationPanel LeftNavigationPanel;
        protected ContentPlaceHolder placeHolderContent;
        protected Controls.Confirmation UnmatchedValueError;
        protected PortalBrowseObject PortalBrowseObject;
        protected BrowseTreeViewDataPopup TreeViewDataPopup;
        #endregion

        #region Public Properties

        protected static string PortalWindowTitle => GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.PortalWindowTitle;

        public MasterPage()
        {
            // GetType() is the runtime type of the instance; taking its base type means that when
            // the runtime type derives from the code-behind class, the name and assembly still
            // describe that class.
            Type type = GetType().BaseType;
            _pageName = type.FullName;
            _resourceAssembly = type.Assembly;
        }

        public List<TabulatorInfo> ParentTabulators
        {
            get
            {
                if (_parentTabulators == null)
                    _parentTabulators = new List<TabulatorInfo>();
                return _parentTabulators;
            }
        }

        public Guid TabulatorId
        {
            get { return _tabulatorId; }
            set { _tabulatorId = value; }
        }

        public Controls.SideNavigation SideNavigationControl
        {
            get
            {
                return LeftNavigationPanel.SideNavigation;
            }
        }
        #endregion


        #region Util Methods
        private void InitCurrentTabulatorID()
        {
            // Trying to get CurrentTabulatorID from the page in placeholder content..
            if (placeHolderContent.Page is BasePage)
            {
                // A BasePage content page takes precedence over the query string.
                this.TabulatorId = ((BasePage)placeHolderContent.Page).TabulatorId;
            }

            if (this.TabulatorId == Guid.Empty)
            {
                // Fallback to the TabulatorID query parameter; a missing or unparsable value
                // leaves Guid.Empty.
                this.TabulatorId = ConvertHelper.ParseGuid(Request.QueryString["TabulatorID"], Guid.Empty);
            }
        }

        #endregion

        #region Web Events

        protected override void OnInit(EventArgs e)
        {
            // Order matters: BuildParentTabulators walks up from the id resolved here, and both
            // run before the Load and PreRender stages that read them.
            InitCurrentTabulatorID();
            BuildParentTabulators();
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!checkJS.IsJSEnabled)
            {
                // Response.Redirect(string) ends the response, so the rest of the load is skipped
                // for clients without script support.
                Response.Redirect(ResolveUrl("~/Portal/Pages/BrowserCapabilitiesWarning.aspx"));
            }

            base.OnLoad(e);

            InitPortalSearch();

            // Breadcrumbs are built from the chain resolved in OnInit; if no tab was resolved the
            // tabulator part is empty, since the default tab is only picked later in OnPreRender.
            InitBreadcrumbsNavigation();

            // Evaluated before OnPreRender may default TabulatorId, so it reflects only the tab
            // resolved in OnInit.
            SideNavigationControl.IsCategoryTree = (this.TabulatorId == Constants.TabulatorId_Catalog);

            // Once the client has closed the bar its visibility is left as it stands; otherwise
            // the bar is shown only in developer mode.
            if(InformationBar.ClosedByClient != true) {
                if (GlobalConfigurationProvider.Instance.GlobalConfiguration.IsDeveloperMode)
                {
                    InformationBar.Visible = true;
                    InformationBar.Type = Valnonex.Web.UI.Controls.InformationBar.InformationType.Warning;
                    InformationBar.Message = GRM.GetString("Warning.InternalDevCertificateIsUsed");
                }
                else
                {
                    InformationBar.Visible = false;
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Global js variables declaration..
            StringBuilder globalVariables = new StringBuilder();
            // Exposes the client id of the header's cart items element as a global script variable
            // for client code.
            globalVariables.AppendFormat("talnerex.GlobalConsts.Header_CartItemsElementId = '{0}';", header.CartItemsContainerClientID);
            // Registered under a fixed key per page type, so the script is emitted once per page.
            Page.ClientScript.RegisterStartupScript(Page.GetType(), "GenralVariables", globalVariables.ToString(), true);

            // Building of tabulators structure which used for navigation..
            InitTabulators();

            // Coming after InitTabulators, and since child controls pre-render after their parent,
            // the toolbar and side navigation receive their DataSource before they pre-render.
            base.OnPreRender(e);
        }
        #endregion

        #region Tabs
        // Builds parent tabulators.
        private void BuildParentTabulators()
        {
            // Nothing to walk when no tab was resolved; ParentTabulators stays empty.
            if (TabulatorId == Guid.Empty) return;

            TabulatorInfo tabInfo = null;
            bool hasParent;
            do
            {
                // The first pass loads the current tab, later passes load the previous tab's
                // parent; e.g. current C under B under root A yields [C, B, A].
                tabInfo = TabulatorManager.Instance.GetTabInfo(tabInfo == null ? TabulatorId : tabInfo.ParentID);
                // A null result is added too, but it ends the loop and the check below clears the
                // list.
                ParentTabulators.Add(tabInfo);
                hasParent = tabInfo != null && tabInfo.ParentID != Guid.Empty;
            } while (hasParent);

            // tabInfo is now the root or null; a broken chain or a root outside the self-service
            // workspace discards the whole chain and the current id, so OnPreRender later falls
            // back to the first top-level tab.
            if (tabInfo == null || tabInfo.WorkspaceID != Constants.SelfServiceWorkspaceID)
            {
                ParentTabulators.Clear();
                TabulatorId = Guid.Empty;
            }
        }

        private static void FillNavigationItemFromTabulatorInfo(Controls.NavigationItem item, TabulatorInfo tabInfo)
        {
            item.Url = UrlHelper.BuildUrlForTabulator(tabInfo);
            item.Text = tabInfo.Title;
            item.ID = tabInfo.TabulatorID.ToString();
        }

        private void InitTabulators()
        {
            // Gets tabulators from storage..
            List<Controls.NavigationItem> items = new List<Controls.NavigationItem>();

            // Only top-level tabs of the self-service workspace go into the main toolbar; a null
            // result leaves the toolbar unbound.
            TabulatorInfo[] tabs = TabulatorManager.Instance.GetTopLevelTabs(Constants.SelfServiceWorkspaceID);

            if (tabs == null)
                return;
            // Array.Sort uses the TabulatorInfo's own comparison.
            Array.Sort(tabs);

            // With no resolved tab, the first sorted tab becomes current; ParentTabulators is
            // empty at this point, so that tab becomes the whole chain.
            if (TabulatorId == Guid.Empty && tabs.Length > 0)
            {
                TabulatorId = tabs[0].TabulatorID;
                ParentTabulators.Add(tabs[0]);
            }
            // The last chain entry is the root, that is, the top-level tab containing the current
            // tab; only that toolbar item is marked active and gets side navigation.
            Guid parentTabulatorId = ParentTabulators.Count > 0 ? ParentTabulators[ParentTabulators.Count - 1].TabulatorID : Guid.Empty;

            foreach (TabulatorInfo tab in tabs)
            {
                if (tab.TypeID == Constants.TypeIdQuickStart)
                {// Filtering out quick start tile tabs..
                    continue;
                }

                // Hidden tabs are skipped before the active check, so a hidden root leaves no
                // active item and no side navigation.
                if (tab.HideInNavigation)
                {
                    continue;
                }

                Controls.NavigationItem item = new Controls.NavigationItem();

                FillNavigationItemFromTabulatorInfo(item, tab);
                items.Add(item);

                // Getting underlating tabs structure for active tab..
                if (tab.TabulatorID == parentTabulatorId)
                {
                    item.IsActive = true;
                    InitSideNavigation(tab);
                }
            }

            mainToolbar.DataSource = items;
        }

        private void InitSideNavigation(TabulatorInfo parentTab)
        {
            // A tab record with an empty id gets no side navigation.
            if (parentTab.TabulatorID != Guid.Empty)
            {
                TabulatorTreeInfo[] treeInfos = TabulatorManager.Instance.GetTabTree(parentTab.TabulatorID, false);
                List<Controls.SideNavigationItem> items = BuildSideNavigationItems(treeInfos);

                // Appends catalog categories or default-structure nodes for the top-level tab
                // itself to the same list, after the tab-tree items.
                BuildNavigationFromStructure(parentTab, items);

                SideNavigationControl.DataSource = items;
            }
        }

        /// <summary>
        /// Sorts each item's child list by Text, ignoring case, and recurses into child lists of
        /// two or more items; the list passed in keeps its own order.
        /// </summary>
        private void SortNodes(List<Controls.SideNavigationItem> items)
        {
            foreach (Controls.SideNavigationItem item in items)
            {
                if (item.ChildItems.Count > 1)
                {
                    item.ChildItems.Sort(new SideNavigationItemComparer());
                    SortNodes(item.ChildItems);
                }
            }
        }

        private class SideNavigationItemComparer : IComparer<Controls.SideNavigationItem>
        {
            public int Compare(Controls.SideNavigationItem x, Controls.SideNavigationItem y)
            {
                // CaseInsensitiveComparer() compares using the current culture.
                return new System.Collections.CaseInsensitiveComparer().Compare(x.Text, y.Text);
            }
        }

        /// <summary>
        /// Recursively turns a tab tree into navigation items. Each level is sorted, filtered,
        /// marked active where it matches TabulatorId, extended with the tab's structure or
        /// category nodes, and then has its active state propagated to ancestors.
        /// </summary>
        private List<Controls.SideNavigationItem> BuildSideNavigationItems(TabulatorTreeInfo[] infos)
        {
            List<Controls.SideNavigationItem> result = new List<Controls.SideNavigationItem>();

            if (infos != null)
            {
                // Sorts the caller's array in place by the tree entries' own ordering.
                Array.Sort(infos);
                foreach (TabulatorTreeInfo treeInfo in infos)
                {
                    if (treeInfo.Tabulator.TypeID == Constants.TypeIdQuickStart)
                    {// Filtering out quick start tile tabs..
                        continue;
                    }

                    // The decide homepage tab is shown only to users flagged as deciders.
                    if (treeInfo.Tabulator.TabulatorID == Constants.TabulatorId_Homepage_Decide && !SessionHelper.CurrentUserIsDecider)
                    {
                        continue;
                    }

                    if (treeInfo.Tabulator.HideInNavigation)
                    {
                        continue;
                    }

                    TabulatorInfo tabInfo = treeInfo.Tabulator;

                    Controls.SideNavigationItem item = new Controls.SideNavigationItem();

                    FillNavigationItemFromTabulatorInfo(item, tabInfo);
                    result.Add(item);

                    if (tabInfo.TabulatorID == TabulatorId)
                    {
                        item.IsActive = true;
                    }

                    // Child tabs are built first; structure or category items for this tab are
                    // appended after them by the next call.
                    if (treeInfo.Childs != null && treeInfo.Childs.Length != 0)
                    {
                        item.ChildItems = BuildSideNavigationItems(treeInfo.Childs);
                    }

                    BuildNavigationFromStructure(tabInfo, item.ChildItems);
                }
            }

            // Each recursion level runs this on its own result, so active descendants are already
            // marked by the time their parent level is processed.
            SetActiveNodes(result);

            return result;
        }

        /// <summary>
        /// Depth-first search that returns true at the first item already active, or marks an item
        /// active when its child list reports one. Only the first active branch is followed and
        /// later siblings are not visited; e.g. for [A with child A1 active, B], A1 is found, A is
        /// marked and true returns without looking at B.
        /// </summary>
        private bool SetActiveNodes(List<Controls.SideNavigationItem> items)
        {
            foreach (Controls.SideNavigationItem item in items)
            {
                // Tabs which are already marked as active..
                if (item.IsActive) return true;

                if (item.ChildItems.Count > 0)
                {
                    if (SetActiveNodes(item.ChildItems))
                    {
                        item.IsActive = true;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds nodes below a tab: the catalog tab gets the user's categories, any other tab with a
        /// default structure gets a StructureBuilder tree, and other tabs get nothing.
        /// </summary>
        private void BuildNavigationFromStructure(TabulatorInfo info, List<Controls.SideNavigationItem> items)
        {
            if (info.TabulatorID == Constants.TabulatorId_Catalog)
            {
                // Building available categories, based on filters..
                BuildAvailableCatalogCategories(info, items);
            }
            else if (info.DefaultStructureID != Guid.Empty)
            {
                var builder = new StructureBuilder(info);

                Guid categoryId = Guid.Empty;
                // The current category is the BasePage's CategoryID, else the CategoryID query
                // parameter, else Guid.Empty.
                if (placeHolderContent.Page is BasePage)
                {
                    categoryId = ((placeHolderContent.Page as BasePage))?.CategoryID ?? Guid.Empty;
                }
                else
                {
                    categoryId = ConvertHelper.ParseGuid(Request.QueryString["CategoryID"], Guid.Empty);
                }

                builder.BuildTree(items, categoryId);
            }
        }

        /// <summary>
        /// Builds navigation strcuture for catalog categories..
        /// </summary>
        private void BuildAvailableCatalogCategories(TabulatorInfo info, List<Controls.SideNavigationItem> items)
        {
            // Getting avalable categories..
            List<Category> categories = Components.CatalogHelper.GetUserCategories(true);

            // Uses the same lookup as BuildNavigationFromStructure, but defaults to the All
            // services category so a node can be highlighted even when the request names no
            // category.
            Guid categoryID = Guid.Empty;
            if (placeHolderContent.Page is BasePage)
            {
                categoryID = ((placeHolderContent.Page as BasePage))?.CategoryID ?? Guid.Empty;
            }
            else
            {
                categoryID = ConvertHelper.ParseGuid(Request.QueryString["CategoryID"], Guid.Empty);
            }

            // If there isn't current category we activate "All services" category..
            if (categoryID == Guid.Empty)
            {
                categoryID = CategoriesCache.Service_Category_All;
            }

            BuildNavigationStructureForCategories(info, categories, items, categoryID);

            // Sorts the children of each item in the list, so nested categories appear
            // alphabetically; the list's own order stays as built.
            SortNodes(items);
        }

        /// <summary>
        /// Appends one item per category and recurses into Children. An item is active when it or
        /// any descendant is the active category, and the return value tells the caller whether any
        /// item at this level is active. Unlike SetActiveNodes, every matching branch is marked;
        /// e.g. Hardware containing Laptops, with Laptops active, marks both.
        /// </summary>
        private bool BuildNavigationStructureForCategories(TabulatorInfo info, List<Category> categories, List<Controls.SideNavigationItem> items, Guid activeCategory)
        {
            bool childHasActiveItem = false;

            foreach (Category category in categories)
            {
                Controls.SideNavigationItem item = new Controls.SideNavigationItem();

                item.Text = category.Name;
                // Links to the catalog tab with the category id as its CategoryId parameter.
                item.Url = UrlHelper.BuildUrlForTabulator(info, "CategoryId", category.Id.ToString());

                item.ID = category.Id.ToString();
                items.Add(item);

                // Children are built into item.ChildItems first, so their result can feed this
                // item's active state.
                bool childIsActive = BuildNavigationStructureForCategories(info, category.Children, item.ChildItems, activeCategory);
                item.IsActive = childIsActive || category.Id == activeCategory;

                if (item.IsActive)
                {
                    childHasActiveItem = true;
                }
            }

            return childHasActiveItem;
        }

        #endregion

        #region BreadCrumps
        private void InitBreadcrumbsNavigation()
        {
            List<Controls.NavigationItem> navigationItems = GetAllBreadcrumbs();
            AddBreadCrumbsToBreadcrumbsContainer(navigationItems);

            // Saved after rendering; the saved record holds every item, including those hidden
            // behind the dots.
            SaveBreadcrumbsToSession(navigationItems);
        }

        private List<Controls.NavigationItem> GetAllBreadcrumbs()
        {
            List<Controls.NavigationItem> breadCrumbsItems = new List<Controls.NavigationItem>();
            // Content that is not a BasePage gets an empty trail.
            BasePage basePage = placeHolderContent.Page as BasePage;

            if (basePage != null)
            {
                // In some cases navigation items generated from tabulators may be similar with those which stored in session..
                // e.g. when we got home page. In such cases we must not insert same breadcrumbs.
                string lastBreadCrumbUrlForBackButton = string.Empty;

                // Getting breadcrumbs by using tabulators structure..
                PageBreadcrumbs pageBreadcrumbsFromTabulators = GetPageBreadcrumbsFromTabulators(basePage);
                // Tabulator crumbs come first, built from the ParentTabulators chain.
                if (pageBreadcrumbsFromTabulators != null)
                {
                    foreach (BreadcrumbItem breadcrumbItem in pageBreadcrumbsFromTabulators.Items)
                    {
                        breadCrumbsItems.Add(new Controls.NavigationItem(breadcrumbItem.Url, breadcrumbItem.Text));
                    }
                }

                List<Controls.NavigationItem> pageNavigationItems = basePage.GetBreadCrumpNavigationItems();

                if (pageNavigationItems != null && pageNavigationItems.Count > 0)
                {
                    // Since lastBreadCrumbUrlForBackButton stays empty, the page items below are
                    // merged unless this last URL is exactly an empty string.
                    string lastNavigationItemRelativeUrl = pageNavigationItems[pageNavigationItems.Count - 1].Url;

                    // Check if BreadCrumbsItems which generated from page it self is similar to those from
                    // session for preventing double inserting..
                    if (string.Compare(lastBreadCrumbUrlForBackButton, lastNavigationItemRelativeUrl, true, CultureInfo.InvariantCulture) != 0)
                    {

                        // Removing this page url from navigation items, because when redirected back and forth, url is changed and
                        // two similar breadcrumbs will be inserted. e.g. Self-Service | Self-Service | ..
                        if (breadCrumbsItems.Count > 0 && pageNavigationItems.Count > 0)
                        {
                            // Drops the last tabulator crumb when the page's first crumb has the
                            // same URL, ignoring case; e.g. [Self-Service] plus [Self-Service,
                            // Order] becomes [Self-Service, Order].
                            if (string.Compare(breadCrumbsItems[breadCrumbsItems.Count - 1].Url, pageNavigationItems[0].Url, true, CultureInfo.InvariantCulture) == 0)
                            {
                                breadCrumbsItems.RemoveAt(breadCrumbsItems.Count - 1);
                            }
                        }

                        breadCrumbsItems.AddRange(pageNavigationItems);
                    }
                }
            }
            return breadCrumbsItems;
        }

        private void SaveBreadcrumbsToSession(List<Controls.NavigationItem> navigationItems)
        {
            BasePage basePage = placeHolderContent.Page as BasePage;
            // Nothing is recorded for non-BasePage content or when the page was reached through
            // the back button.
            if (basePage != null && !basePage.IsButtonBack)
            {
                List<PageBreadcrumbs> originalBreadCrumbsInfo = null;
                bool wasChanged = false;

                if (!basePage.KeepOnSavingNavigationHistory || basePage.OpennedFromExternalLink)
                {
                    // Removing breadcrumbs from session:
                    // #a. When current page doesn't save navigation history..
                    // #b. When page is opened from external link
                    BreadcrumbsHelper.RemoveBreadcrumbsFromSession();
                    wasChanged = true;
                }
                else
                {
                    // Otherwise the existing history is extended; the helper may return null,
                    // which is handled below.
                    originalBreadCrumbsInfo = BreadcrumbsHelper.GetBreadcrumbsFromSession();
                }

                if (navigationItems != null && navigationItems.Count > 0)
                {
                    // saving breadcrumbs to session..
                    string currentUrl = basePage.Request.Url.PathAndQuery;
                    // Each record is keyed by the request's path and query and keeps the page's
                    // back URL.
                    PageBreadcrumbs pageBreadcrumbsInfo = new PageBreadcrumbs(currentUrl);
                    pageBreadcrumbsInfo.PageBackUrl = basePage.BackUrl;
                    foreach (Controls.NavigationItem item in navigationItems)
                    {
                        pageBreadcrumbsInfo.Items.Add(new BreadcrumbItem(item.Text, item.Url));
                    }

                    if (originalBreadCrumbsInfo == null)
                    {
                        originalBreadCrumbsInfo = new List<PageBreadcrumbs>();
                    }
                    originalBreadCrumbsInfo.Add(pageBreadcrumbsInfo);

                    wasChanged = true;
                }

                // Session is written only when history was cleared or a record was added; after a
                // clear with no items, null is passed.
                if (wasChanged)
                {
                    BreadcrumbsHelper.SaveBreadcrumbsToSession(originalBreadCrumbsInfo);
                }
            }
        }

        private PageBreadcrumbs GetPageBreadcrumbsFromTabulators(BasePage page)
        {
            PageBreadcrumbs pageBreadcrumbsInfo = null;
            // The page turns the chain into items; the last item's URL labels the record.
            List<Controls.NavigationItem> navigationItems = page.GetBreadCrumsItemsFromParentTabulators(ParentTabulators);
            if (navigationItems != null && navigationItems.Count > 0)
            {
                string currentUrl = navigationItems[navigationItems.Count - 1].Url;
                pageBreadcrumbsInfo = new PageBreadcrumbs(currentUrl);
                foreach (Controls.NavigationItem item in navigationItems)
                {
                    pageBreadcrumbsInfo.Items.Add(new BreadcrumbItem(item.Text, item.Url));
                }
            }
            return pageBreadcrumbsInfo;
        }

        private void AddBreadCrumbsToBreadcrumbsContainer(List<Controls.NavigationItem> breadCrumbsItems)
        {
            if (breadCrumbsItems != null)
            {
                // With more than 4 crumbs, index 0 is shown, index 1 (positionOfDots = 4 - 2 - 1)
                // becomes "...", and only the last 2 follow. E.g. 6 crumbs A..F render as A // ...
                // // E // F, numbered 1, 2, 5, 6.
                const int minimalCountForDots = 4;
                const int numberOfCrumbsBeforeDots = 2;
                int positionOfDots = minimalCountForDots - numberOfCrumbsBeforeDots - 1;

                bool isNotFirst = false;

                for (int i = 0, count = breadCrumbsItems.Count; i < count; i++)
                {
                    Controls.NavigationItem breadcrumb = breadCrumbsItems[i];
                    // The number is the crumb's position in the full list, not among rendered
                    // crumbs, and it is passed on to GetBreadcrumbUrl.
                    int breadCrumbNumber = i + 1;

                    // Adding dots if there are more then MinimalCountForDots breadcrumbs..
                    if (count > minimalCountForDots)
                    {
                        if (i == positionOfDots)
                        {
                            AddBreadcrumb(new Controls.NavigationItem(null, "..."), isNotFirst, breadCrumbNumber);
                        }
                        else if (i < positionOfDots || i >= count - numberOfCrumbsBeforeDots)
                        {
                            AddBreadcrumb(breadcrumb, isNotFirst, breadCrumbNumber);
                        }
                    }
                    else
                    {
                        AddBreadcrumb(breadcrumb, isNotFirst, breadCrumbNumber);
                    }

                    // Index 0 is always rendered, so only the first rendered crumb lacks a
                    // separator.
                    isNotFirst = true;
                }

            }
        }

        private void AddBreadcrumb(Controls.NavigationItem item, bool isNotFirst, int breadCrumbNumber)
        {
            if (isNotFirst)
                breadCrumpContainer.Controls.Add(new LiteralControl(" // "));

            // An anchor without href results when Url is empty, as for the dots item.
            HtmlGenericControl link = new HtmlGenericControl("a");

            if (!String.IsNullOrEmpty(item.Url))
            {
                // Checking if breadcrumbs was already requested and should use back button behaviour when redirecting to given url..
                string url = BreadcrumbsHelper.GetBreadcrumbUrl(ResolveUrl(item.Url), breadCrumbNumber);

                // The app-relative URL is resolved and passed through the helper with the crumb's
                // position before it is used as href.
                link.Attributes.Add("href", url);
            }

            // InnerText HTML-encodes the crumb text.
            link.InnerText = item.Text;
            breadCrumpContainer.Controls.Add(link);
        }
        #endregion

        #region Methods
        public string GetPageString(string id)
        {
            // The resource lookup is keyed by the code-behind class name and assembly captured in
            // the constructor.
            return GRM.GetString(_resourceAssembly, _pageName, id);
        }

        #region Global search
        private void InitPortalSearch()
        {
            bool enableSearch = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowGlobalSearch;

            // Search bar visibility follows the global setting; client handlers are wired only
            // when the bar is shown.
            mainToolbar.ShowSearchBar = enableSearch;
            if (enableSearch)
            {
                mainToolbar.SearchTextBox.Attributes["onkeydown"] = "OnPortalSearchKeyDown(this, event);";
                // Caps the query length at 200 characters on the client.
                mainToolbar.SearchTextBox.Attributes["maxlength"] = "200";
                mainToolbar.OnSearchImageClick = "OnPortalSearchLinkClick(this, event);";
            }
        }
        #endregion

        #endregion
    }
}
