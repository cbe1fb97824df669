/*
 * A web control that renders a nested navigation tree by turning SideNavigationItem lists into an
 * XML document and running it through a compiled XSLT. RenderContents walks the items and records
 * the element IDs of active items and their child containers. It emits these IDs as startup
 * JavaScript arrays for the client script included in OnPreRender. In category-tree mode, lists
 * deeper than CategoriesExpandLevel are built only if they contain an active item or are small
 * enough. The Ajax method GetChildCategoriesHtml builds a category's children later through the
 * same static builder and shared transform.
 */
namespace talnerex.Portal.UI.Controls
{
    using Ajax;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Xsl;
    using talnerex.Portal.UI;
    using talnerex.Portal.UI.Components;
    using talnerex.Portal.UI.Utility;
    using talnerex.SPS.Utility;

    [ToolboxData("<{0}:SideNavigation runat=server></{0}:SideNavigation>")]
    public class SideNavigation : WebControl
    {
        private const string _urlSideNavigationScript = "~/Portal/Controls/SideNavigation.js";

        #region fields

        /// <summary>
        /// Defaults used when ViewState holds no value. Levels count from 0 at the top list, so an
        /// expand level of 2 builds the top two levels unconditionally.
        /// </summary>
        private int _defaultCategoriesExpandLevel = 2;
        private int _defaultCategoriesThresholdCount = 20;
        /// <summary>
        /// Resolved when the control is constructed, which needs a current HttpContext.
        /// </summary>
        private string _defaultXSLTFilePath = HttpContext.Current.Server.MapPath("~/Portal/Controls/SideNavigation.xslt");

        /// <summary>
        /// Shared by all instances and requests. It is loaded from the XSLTFilePath of the first
        /// control that renders and then reused, so a later instance with a different path still
        /// gets the first transform.
        /// </summary>
        private static XslCompiledTransform _itemsXSLTransform;

        private List<SideNavigationItem> _items = new List<SideNavigationItem>();

        /// <summary>
        /// ViewState keys: values set through the properties below survive postbacks, and an unset
        /// key falls back to the matching default.
        /// </summary>
        private string _categoriesExpandLevelViewStateKey = "CategoriesExpandLevel";
        private string _isCategoryTreeViewStateKey = "IsCategoryTree";
        private string _categoriesThresholdCountViewStateKey = "CategoriesThresholdCount";
        private string _xsltFilePathViewStateKey = "XSLTFilePath";

        #endregion fields

        #region properties

        /// <summary>
        /// Collection of data source items
        /// </summary>
        [System.ComponentModel.Category("Content")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [System.ComponentModel.MergableProperty(false)]
        [System.ComponentModel.Description("Collection of data source items")]
        [System.ComponentModel.NotifyParentProperty(true)]
        public List<SideNavigationItem> DataSource
        {
            get { return _items; }
            set { _items = value; }
        }

        public int CategoriesExpandLevel
        {
            get { return ViewState[_categoriesExpandLevelViewStateKey] != null ? (int)ViewState[_categoriesExpandLevelViewStateKey] : _defaultCategoriesExpandLevel; }
            set { ViewState[_categoriesExpandLevelViewStateKey] = value; }
        }

        /// <summary>
        /// False means a plain tree; RenderSideNavigation then uses int.MaxValue as the expand
        /// level, so every list is built.
        /// </summary>
        public bool IsCategoryTree
        {
            get { return ViewState[_isCategoryTreeViewStateKey] != null ? (bool)ViewState[_isCategoryTreeViewStateKey] : false; }
            set { ViewState[_isCategoryTreeViewStateKey] = value; }
        }

        public int CategoriesThresholdCount
        {
            get { return ViewState[_categoriesThresholdCountViewStateKey] != null ? (int)ViewState[_categoriesThresholdCountViewStateKey] : _defaultCategoriesThresholdCount; }
            set { ViewState[_categoriesThresholdCountViewStateKey] = value; }
        }

        public string XSLTFilePath
        {
            get { return ViewState[_xsltFilePathViewStateKey] != null ? (string)ViewState[_xsltFilePathViewStateKey] : _defaultXSLTFilePath; }
            set { ViewState[_xsltFilePathViewStateKey] = value; }
        }

        private static XslCompiledTransform ItemsXSLTransform
        {
            get { return _itemsXSLTransform; }
        }

        #endregion properties

        #region methods

        #region render methods
        
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Registers the type with the Ajax library so that GetChildCategoriesHtml can be
            // called from the page.
            Ajax.Utility.RegisterTypeForAjax(typeof(SideNavigation));

            string scriptsVersion = talnerex.Portal.UI.Utility.PageHelper.GetScriptsVersion(this.Page);
            talnerex.Portal.UI.Utility.PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveClientUrl(_urlSideNavigationScript), scriptsVersion);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Loaded lazily on the first render. If XSLTFilePath is empty, the transform stays
            // null, the control writes no item markup and still registers the empty ID arrays, and
            // the next render tries again.
            if (ItemsXSLTransform == null)
            {
                _itemsXSLTransform = GetXSLTransform(XSLTFilePath);
            }

            // we need to know expanded path of navigation items and their ids to activate expanded items/childItems div-s in UI
            // activeItemsId param in js indicates items expanded-by-default
            // activeChildItemsId param in js indicates corresponding expanded items' childItems div-s
            List<string> activeItemIDs = new List<string>();
            List<string> activeChildItemIDs = new List<string>();

            // "map" is the root of the branch map, and each item appends ":index" to it, so the
            // second child of the first top item gets "map:0:1".
            RenderSideNavigation(writer, DataSource, "map", activeItemIDs, activeChildItemIDs);

            // register initial active items
            PageHelper.RegisterStartupJS(this.Page, "SideNavigationVariables", string.Format(" var activeItemsId = {0}; var activeChildItemsId = {1};",
                PageHelper.ConvertListToJSArrayVariable(activeItemIDs), PageHelper.ConvertListToJSArrayVariable(activeChildItemIDs)));

        }

        private void RenderSideNavigation(HtmlTextWriter writer, IList<SideNavigationItem> items, string branchMap, List<string> activeItemIDs, List<string> activeChildItemIDs)
        {
            // Rendering starts at level 0, so in category mode every list above
            // CategoriesExpandLevel is always built.
            int expandLevel = IsCategoryTree ? CategoriesExpandLevel : int.MaxValue;

            string childItemsHTML = GetItemsHTML(items, 0, expandLevel, branchMap, activeItemIDs, activeChildItemIDs, IsCategoryTree, CategoriesThresholdCount);
            writer.Write(childItemsHTML);
        }

        /// <summary>
        /// Counts every item in the subtree, nested children included; for example, two items with
        /// three children each give 8.
        /// </summary>
        private static int GetTotalItemsCount(IList<SideNavigationItem> items)
        {
            int count = 0;
            CalculateSideNavigationItemsCount(items, ref count);
            return count;
        }

        private static void CalculateSideNavigationItemsCount(IList<SideNavigationItem> items, ref int count)
        {
            if (items != null)
            {
                foreach (SideNavigationItem item in items)
                {
                    count++;
                    if (item.ChildItems != null && item.ChildItems.Count > 0)
                    {
                        CalculateSideNavigationItemsCount(item.ChildItems, ref count);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an empty path. Load reads and compiles the stylesheet from the file,
        /// and any exception it throws is not caught here.
        /// </summary>
        private XslCompiledTransform GetXSLTransform(string xsltFilePath)
        {
            XslCompiledTransform xslTransform = null;
            if (!string.IsNullOrEmpty(xsltFilePath))
            {
                xslTransform = new XslCompiledTransform();
                xslTransform.Load(xsltFilePath);
            }
            return xslTransform;
        }

        /// <summary>
        /// The public entry point used by the Ajax call. It passes throw-away lists, so items built
        /// this way register no startup IDs.
        /// </summary>
        public static string GetItemsHTML(IList<SideNavigationItem> items, int level, int expandLevel, string branchMap, bool isCategoryTree, int thresholdItemsCount)
        {
            return GetItemsHTML(items, level, expandLevel, branchMap, new List<string>(), new List<string>(), isCategoryTree, thresholdItemsCount);
        }

        /// <summary>
        /// Builds the XML for the items, then transforms it with the tree mode and threshold passed
        /// as stylesheet parameters.
        /// </summary>
        private static string GetItemsHTML(IList<SideNavigationItem> items, int level, int expandLevel, string branchMap, List<string> activeItemIDs, List<string> activeChildItemIDs, bool isCategoryTree, int thresholdItemsCount)
        {
            XmlDocument xmlDoc = GetItemsXMLDoc(items, level, expandLevel, branchMap, activeItemIDs, activeChildItemIDs, thresholdItemsCount);
            return GetChildItemsHtml(xmlDoc, isCategoryTree, thresholdItemsCount);
        }

        /// <summary>
        /// Null items give an empty XmlDocument with no root; otherwise all items hang under one
        /// Items element.
        /// </summary>
        private static XmlDocument GetItemsXMLDoc(IList<SideNavigationItem> childItems, int level, int expandLevel, string branchMap, List<string> activeItemIDs, List<string> activeChildItemIDs, int thresholdItemsCount)
        {
            XmlDocument xmlDoc = new XmlDocument();
            
            if (childItems != null)
            {
                XmlElement parentElement = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("Items"));

                AppendItems(childItems, ref xmlDoc, parentElement, level, expandLevel, branchMap, activeItemIDs, activeChildItemIDs, thresholdItemsCount);
            }

            return xmlDoc;
        }

        private static void AppendItems(IList<SideNavigationItem> childItems, ref XmlDocument xmlDoc, XmlElement parentElement, int level, int expandLevel, string branchMap, List<string> activeItemIDs, List<string> activeChildItemIDs, int thresholdItemsCount)
        {
            // Only direct items are checked, so an active item deeper down does not by itself
            // force this list to be built.
            bool isActiveItemPresent = false;
            foreach (SideNavigationItem item in childItems)
            {
                if (item.IsActive)
                {
                    isActiveItemPresent = true;
                    break;
                }
            }

            // A list is built when its level is below expandLevel, when one of its items is
            // active, or when it holds at most thresholdItemsCount items in total. For example,
            // with the defaults, a level-2 list of 5 items with 20 descendants (25 in total) is
            // skipped with its whole subtree unless one of the 5 is active.
            int totalItemsCount = GetTotalItemsCount(childItems);

            // if there are too many subitems, deselect them all (do not render them)
            if ((level < expandLevel) || isActiveItemPresent || totalItemsCount <= thresholdItemsCount)
            {
                for (int i = 0; i < childItems.Count; i++)
                {
                    SideNavigationItem item = childItems[i];

                    string itemBranchMap = string.Format("{0}:{1}", branchMap, i);
                    XmlElement itemElement = AppendItem(xmlDoc, item, parentElement, level, itemBranchMap, activeItemIDs, activeChildItemIDs, i);

                    if (item.ChildItems != null && item.ChildItems.Count > 0)
                    {
                        // Children go under a ChildItems element of their item, one level deeper,
                        // and use the item's branch map as their prefix.
                        XmlElement childItemsElement = (XmlElement)itemElement.AppendChild(xmlDoc.CreateElement("ChildItems"));

                        AppendItems(item.ChildItems, ref xmlDoc, childItemsElement, level + 1, expandLevel, itemBranchMap, activeItemIDs, activeChildItemIDs, thresholdItemsCount);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Item element. For an active item it also records the item's div ID and, if the
        /// item has children, the ID of the child container for the client script.
        /// </summary>
        private static XmlElement AppendItem(XmlDocument xmlDoc, SideNavigationItem item, XmlElement parentElement, int level, string branchMap, List<string> activeItemIDs, List<string> activeChildItemIDs, int itemPosition)
        {
            bool hasChildren = item.ChildItems != null && item.ChildItems.Count > 0;

            // The ID joins item ID, level and position; for example, item abc at level 1, position
            // 3 gives tabulatorItem_abc_1_3, and its children container gets
            // tabulatorItem_abc_1_3_tabulatorChildItems.
            string itemDivId = string.Format("tabulatorItem_{0}_{1}_{2}", item.ID, level, itemPosition);
            // if itemDivId parameter is passed - different id of childItems div is set, else - for child item in active item expanded - this id should also be put to js as active element
            string childItemsDivId = string.Format("{0}_{1}", itemDivId, "tabulatorChildItems");
            if (item.IsActive)
            {
                activeItemIDs.Add(itemDivId);
                if (hasChildren)
                {
                    activeChildItemIDs.Add(childItemsDivId);
                }
            }

            XmlElement itemElement = (XmlElement)parentElement.AppendChild(xmlDoc.CreateElement("Item"));
            itemElement.SetAttribute("href", item.Url);
            itemElement.SetAttribute("id", item.ID);
            itemElement.SetAttribute("name", item.Text);
            itemElement.SetAttribute("level", level.ToString());
            itemElement.SetAttribute("branchMap", branchMap);

            // CSS levels stop at 2: an inactive level-0 item gets tabulatorButtonLevel0
            // tabulatorButtonLevel0Inactive, and an active level-5 item gets tabulatorButtonLevel2
            // tabulatorButtonLevel2Active.
            int levelLimit = Math.Min(level, 2);
            string cssClass = string.Format("tabulatorButtonLevel{0} tabulatorButtonLevel{0}{1}", levelLimit, item.IsActive ? "Active" : "Inactive");
            itemElement.SetAttribute("cssClass", cssClass);

            // Flags are written as the strings "1" and "0" for the stylesheet.
            itemElement.SetAttribute("isActive", item.IsActive ? "1" : "0");

            itemElement.SetAttribute("hasChildren", hasChildren ? "1" : "0");

            return itemElement;
        }

        #endregion render methods

        private static string GetChildItemsHtml(XmlDocument xmlDoc, bool isCategoryTree, int thresholdItemsCount)
        {
            XsltArgumentList xsltArgs = new XsltArgumentList();
            // Passed as strings under the empty namespace; the boolean becomes "true" or "false"
            // in lower case.
            xsltArgs.AddParam("isCategoryTree", string.Empty, isCategoryTree.ToString().ToLower());
            xsltArgs.AddParam("thresholdItemsCount", string.Empty, thresholdItemsCount.ToString().ToLower());

            return ConvertChildItemsXMLToHTML(xmlDoc, xsltArgs);
        }

        /// <summary>
        /// Writes into a StringWriter, so when there is no document, navigator or loaded transform
        /// the result is an empty string.
        /// </summary>
        private static string ConvertChildItemsXMLToHTML(XmlDocument xmlDoc, XsltArgumentList xsltArgs)
        {
            // The code is modified to comply with .NET 4.0 API. HtmlTextWriter is not inherited from StringWriter anymore.
            // So it is not possible some change routed by it (like "BranchMap") so use a StringWriter.
            StringWriter writer = new StringWriter();
            if (xmlDoc != null)
            {
                XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                if (xpathNav != null)
                {
                    if (ItemsXSLTransform != null)
                    {
                        ItemsXSLTransform.Transform(xpathNav, xsltArgs, (TextWriter)writer);
                    }
                }
            }
            return writer.ToString();
        }

        /// <summary>
        /// Builds one category's children for the client. The category ID is parsed with Guid.Empty
        /// as the fallback, and the children are placed one level below the given level.
        /// expandLevel is set to the child level plus one, so the child list is always built while
        /// grandchildren fall back to the active and threshold checks.
        /// </summary>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static string GetChildCategoriesHtml(string categoryId, int level, string parentBranchMap, int thresholdItemsCount)
        {
            Guid parentId = ConvertHelper.ParseGuid(categoryId, Guid.Empty);
            int currentLevel = level + 1;
            int expandLevel = currentLevel + 1;

            IList<SideNavigationItem> childItems = CatalogHelper.GetChildCategoriesSideNavigationItems(parentId, int.MaxValue);

            return GetItemsHTML(childItems, currentLevel, expandLevel, parentBranchMap, true, thresholdItemsCount);
        }

        #endregion methods
    }
}
