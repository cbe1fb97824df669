using Infragistics.WebUI.UltraWebNavigator;
using log4net;
using Valnonex.PerformanceMonitoring.Server;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Client.ObjectDialogs;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Trees;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// ContentNavigator is used as the left part of the PropertyDialog to select the content part.
    /// </summary>
    public class ContentNavigator : UserControl, IDialogContentNavigator
    {
        #region variables

        private static readonly ILog Log = LoggerManager.GetLogger();

        protected BaseTree ObjectTree;
        protected HtmlContainerControl TreeContainer;

        /// <summary>
        /// TabComparer is used to sort tabs.
        /// </summary>
        private class TabComparer : IComparer<DialogTabInfo>
        {
            #region IComparer<DialogTabInfo> Members

            public int Compare(DialogTabInfo x, DialogTabInfo y)
            {
                // Orders tabs by ascending Position. Only the sign of the difference is returned,
                // so tabs with equal Position compare as equal and List.Sort may leave them in any
                // order.
                return Math.Sign(x.Position - y.Position);
            }

            #endregion
        }

        #endregion variables

        #region properties

        /// <summary>
        /// Maps a node type to the tabs of that type. It is filled by LoadTabs on the first load
        /// only, so on a postback it stays empty.
        /// </summary>
        protected Dictionary<int, List<DialogTabInfo>> Tabs { get; private set; }

        /// <summary>
        /// contains the ID of the main control of the content area (e.g. Tree or ListView)
        /// </summary>
        public string NavigatorID { get => this.TreeContainer.ClientID; }

        /// <summary>
        /// saves the guid of the current control id which is loaded in the content area
        /// </summary>
        public string CurrentContent
        {
            get { return (string)ViewState["CurrentContent"]; }
            set { ViewState["CurrentContent"] = value; }
        }

        /// <summary>
        /// contains the current ObjectType ID (the TypeID of the Class) - also used internally
        /// to find all depending tabs by Navigator Type ID
        /// </summary>
        public Guid ObjectTypeID
        {
            // Guid.Empty is returned when nothing has been stored yet, so reading this before the
            // first load never throws.
            get { return (Guid)(ViewState["ObjectType"] ?? Guid.Empty); }
            set { ViewState["ObjectType"] = value; }
        }

        /// <summary>
        /// checks the visibility of the navigator to account for the splitter behaviour
        /// </summary>
        public bool IsVisible { get => this.TreeContainer.Visible; }

        /// <summary>
        /// stores the guid of the current object described in the properties dialog
        /// </summary>
        public Guid ObjectID
        {
            get { return (Guid)(ViewState["ObjectID"] ?? Guid.Empty); }
            set { ViewState["ObjectID"] = value; }
        }

        #endregion properties

        #region constructor

        public ContentNavigator()
        {
            this.Tabs = new Dictionary<int, List<DialogTabInfo>>();
        }

        #endregion constructor

        #region protected
        /// <summary>
        /// At first page load the object and type ids sent with the request are read. Then we set up the navigator control properties
        /// and load the tabs which should be shown in the object tree.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack)
            {
                if (!string.IsNullOrEmpty(Request["ObjectID"]))
                {
                    // A malformed ObjectID in the query string falls back to Guid.Empty instead of
                    // throwing.
                    this.ObjectID = ConvertHelper.ParseGuid(Request["ObjectID"], Guid.Empty);
                }
                if (!string.IsNullOrEmpty(Request["ObjectTypeID"]))
                {
                    this.ObjectTypeID = ConvertHelper.ParseGuid(Request["ObjectTypeID"], Guid.Empty);
                }

                // Load navigator elements
                LoadTabs();
                ObjectTree.Editable = false;
                ObjectTree.BackColor = Color.White;
                ObjectTree.DefaultSelectedImage = "/SPS/Images/Icons/16x16/document.png";
                ObjectTree.SingleBranchExpand = false;
                ObjectTree.AutoPostBack = false;
                ObjectTree.Style[HtmlTextWriterStyle.Overflow] = "hidden";

                // Add client event handlers
                ObjectTree.ClientSideEvents.InitializeTree = @"SPS.TreeContent.Initialize";
                ObjectTree.ClientSideEvents.NodeClick = @"SPS.TreeContent.TreeNodeClick";
                ObjectTree.ClientSideEvents.BeforeNodeSelectionChange = @"SPS.TreeContent.BeforeNodeSelection";

                // The tree is rebuilt on every first load, so its view state is not kept. On a
                // postback the tree is not rebuilt at all.
                ObjectTree.EnableViewState = false;

                ObjectTree.DataKeyOnClient = true;
                ObjectTree.NodeStyle.Height = Unit.Pixel(22);

                // Exposes the tree's client ID to page scripts as the global ObjectTreeId.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "ObjectTreeId",
                    string.Format("<script>var ObjectTreeId = '{0}';</script>", ObjectTree.ClientID));
                ResetTabs();
            }
            // A Tabulator value in the request takes precedence over the tab chosen in ResetTabs,
            // and this is checked on postbacks too.
            if (Request["Tabulator"] != null)
            {
                CurrentContent = Request["Tabulator"];
            }
        }
        override protected void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Dialogs/PropertyDialogs/ContentNavigator.js", false);
            base.OnPreRender(e);
        }
        #endregion protected

        #region public

        /// <summary>
        /// Overridden OnInit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {

            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Load tabs for current object type.
        /// </summary>
        private void LoadTabs()
        {
            // A null result from the tab manager is treated as no tabs.
            List<DialogTabInfo> allTabs = DialogTabManager.Instance.GetDialogTabs(this.ObjectTypeID) ?? new List<DialogTabInfo>();
            foreach (var tab in allTabs)
            {
                if (!this.Tabs.ContainsKey(tab.NodeType))
                {
                    this.Tabs[tab.NodeType] = new List<DialogTabInfo>();
                }
                this.Tabs[tab.NodeType].Add(tab);
            }

            // Each node-type group is sorted on its own by Position, and groups are not ordered
            // here. ResetTabs gives the group order.
            foreach (var navigator in this.Tabs.Keys)
            {
                this.Tabs[navigator].Sort(new TabComparer());
            }
        }

        /// <summary>
        /// Reads the node types of the dialog tabs from the data layer and creates
        /// a tree node for each tab of the current type, grouped by node type.
        /// A separator node is inserted between the groups.
        /// </summary>
        public void ResetTabs()
        {
            // A CurrentTab query value preselects the tab whose ControlUrl matches it.
            if (!string.IsNullOrEmpty(Page.Request.QueryString["CurrentTab"]))
                this.CurrentContent = Page.Request.QueryString["CurrentTab"];

            ObjectTree.Nodes.Clear();

            //get all available node types from the class referenced by the ObjectsType attribute
            SPSReaderAttributeCollection attributeList = SPSDataEngineSchemaReader.ClassAttributeCollection("SPSContentClassObjectDialogTab");
            SPSReaderAttribute objectTypeAttribute = attributeList["ObjectsType"];

            // Without an ObjectsType attribute no nodes are built, and the container visibility
            // and the jsIsTreeNodeVisible script are left untouched.
            if (objectTypeAttribute == null)
                return;

            string displayAttributeName = SPSDataEngineSchemaReader.ClassGetMetaInfo(objectTypeAttribute.ReferencedClassID, "DisplayExpression");

            DataTable nodeTypes = objectTypeAttribute.PickupTable;

            // The display column must exist in the pickup table, or the dialog fails with a
            // localized error.
            if (!nodeTypes.Columns.Contains(displayAttributeName))
                throw new Exception(GRM.GetString("ErrorMessage46"));

            // Groups appear in ascending pickup Value order. Deleted and detached rows are skipped
            // below.
            DataRow[] sortedNodeTypes = nodeTypes.Select("", "Value ASC");

            int totalTabsCount = 0;
            int currentIndex = 0;

            foreach (var dataRow in sortedNodeTypes.Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached))
            {
                int nodeTypeValue;

                // Rows whose value is not an integer, or that have no tabs for this object type,
                // add no nodes and no separator.
                if (!(int.TryParse(dataRow[objectTypeAttribute.PickupAttributeName].ToString(), out nodeTypeValue) &&
                    this.Tabs.ContainsKey(nodeTypeValue)))
                {
                    continue;
                }

                var sortedTabs = this.Tabs[nodeTypeValue];
                totalTabsCount += sortedTabs.Count;

                // The separator goes before every group except the first. For example, three
                // groups produce two separators.
                if (currentIndex++ > 0)
                {
                    Node separator = ObjectTree.Nodes.Add(string.Empty, "ContentNavigatorTreeSeparator");
                    separator.CssClass = "ContentNavigatorTreeSeparator";
                    separator.Enabled = false;
                    SetNodeStyles(separator);
                }

                foreach (DialogTabInfo tab in sortedTabs)
                {
                    Node node = ObjectTree.Nodes.Add(new Node(tab.Name, tab.ControlUrl, tab.Icon, string.Empty, string.Empty));

                    node.SelectedImageUrl = node.ImageUrl;
                    node.HiliteClass = "TreeHiliteClass";
                    node.ToolTip = tab.Name;
                    node.DataKey = tab.TabID;

                    SetNodeStyles(node);

                    // When no content is selected yet, the first tab built becomes the current
                    // content, so the first tab in display order is preselected.
                    if (string.IsNullOrEmpty(CurrentContent))
                    {
                        CurrentContent = tab.ControlUrl;
                    }

                    if (CurrentContent == tab.ControlUrl)
                    {
                        ObjectTree.SelectedNode = node;
                    }
                }
            }

            // The script gets the C# bool text, "True" or "False", inside quotes, so page scripts
            // must compare against that string.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "jsIsTreeNodeVisible",
                string.Format("<script>var jsIsTreeNodeVisible = '{0}';</script>", totalTabsCount > 1));

            ObjectTree.ExpandAll();

            // With zero or one tab in total, the whole navigator is hidden, and IsVisible then
            // reports false.
            if (totalTabsCount <= 1)
            {
                TreeContainer.Visible = false;
            }
        }

        private static void SetNodeStyles(Node node)
        {
            node.Padding.Top = Unit.Pixel(3);
            node.Padding.Left = node.Padding.Right = Unit.Pixel(8);
        }

        /// <summary>
        /// Gets the name of the first tab.
        /// </summary>
        /// <returns>Name of the first tab or empty string if none of the displayed elements is a tab.</returns>
        public string GetFirstTabName()
        {
            // Only node types 0 and 1 are checked, in that order. A first tab under any other node
            // type is not found and logs an error.
            if (Tabs != null && Tabs.Count > 0 && Tabs.ContainsKey(0) && Tabs[0].Count > 0)
                return Tabs[0][0].Name;

            if (Tabs != null && Tabs.Count > 0 && Tabs.ContainsKey(1) && Tabs[1].Count > 0)
                return Tabs[1][0].Name;

            Log.Error("ContentNavigator.GetFirstTabName(): ObjectTree has not any tab.");
            return string.Empty;
        }
        #endregion public


           
    }
}
