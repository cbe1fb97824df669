/*
 * Renders an Infragistics navigation tree whose nodes come from a pluggable builder. Configuration
 * (builder type, class and expression strings, preselected fragment IDs, selection mode) is kept
 * in ViewState-backed properties. CreateChildControls has LoadTree produce a source tree, either
 * from a builder named by TreeBuilderFullTypeName or from DynamicStructureBuilder fed by the
 * expressions. LoadTreeNodes then copies it recursively under a temporary root, whose children
 * become the top-level nodes. While copying, nodes whose tag id is among FragmentIDs, or every
 * node when AllSelected, are selected and checked. Their ids are exposed to client script as
 * startup variables: checkedNodesString in checkbox mode, ValueSelected otherwise, plus
 * TreeViewId.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Infragistics.WebUI.UltraWebNavigator;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.Utility;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.WebUI.Components.Controls.Trees;
using talnerex.SPS.WebUI.Components.Controls.Util;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class DynamicStructureTree : BaseTree
    {
        #region ViewStateKeys

        /// <summary>
        /// ViewState key names used by the properties below; each property reads and writes only
        /// its own key.
        /// </summary>
        private string _treeBuilderFullTypeNameViewStateKey = "TreeBuilderFullTypeName";
        private string _fragmentIdViewStateKey = "FragmentIDs";
        private string _spsClassStructViewStateKey = "SpsClassStruct";
        private string _spsClassViewStateKey = "SpsClass";
        private string _nodeNameExpressionViewStateKey = "NodeNameExpression";
        private string _parentNameExpressionViewStateKey = "ParentNameExpression";
        private string _filterExpressionViewStateKey = "FilterExpression";
        private string _nodeFilterExpressionViewStateKey = "NodeFilterExpression";
        private string _multiSelectViewStateKey = "MultiSelect";
        private string _allSelectedViewStateKey = "AllSelected";

        #endregion

        #region Properties

        /// <summary>
        /// Empty when unset, which makes GetTreeBuilder return null and LoadTree fall back to
        /// DynamicStructureBuilder.
        /// </summary>
        public string TreeBuilderFullTypeName
        {
            get
            {
                return this.ViewState[this._treeBuilderFullTypeNameViewStateKey] != null ? (string)this.ViewState[this._treeBuilderFullTypeNameViewStateKey] : string.Empty;
            }
            set
            {
                this.ViewState[this._treeBuilderFullTypeNameViewStateKey] = value;
            }
        }

        /// <summary>
        /// Never returns null: an unset value reads as an empty array, so no node matches unless
        /// AllSelected is true.
        /// </summary>
        public Guid[] FragmentIDs
        {
            get
            {
                return this.ViewState[this._fragmentIdViewStateKey] != null ? (Guid[])this.ViewState[this._fragmentIdViewStateKey] : new Guid[] { };
            }
            set
            {
                this.ViewState[this._fragmentIdViewStateKey] = value;
            }
        }

        public string SpsClassStruct
        {
            get
            {
                if (this.ViewState[this._spsClassStructViewStateKey] == null)
                    new ArgumentException(this._spsClassStructViewStateKey);
                return this.ViewState[this._spsClassStructViewStateKey] as string;
            }
            set
            {
                this.ViewState[this._spsClassStructViewStateKey] = value;
            }
        }

        /// <summary>
        /// Unset reads as the string form of Guid.Empty rather than null.
        /// </summary>
        public string SpsClass
        {
            get
            {
                object spsClass = this.ViewState[this._spsClassViewStateKey];
                if (spsClass == null)
                    spsClass = Guid.Empty.ToString();
                return (string)spsClass;
            }
            set
            {
                this.ViewState[this._spsClassViewStateKey] = value;
            }
        }

        public string NodeNameExpression
        {
            get
            {
                if (this.ViewState[this._nodeNameExpressionViewStateKey] == null)
                    new ArgumentException(this._nodeNameExpressionViewStateKey);
                return this.ViewState[this._nodeNameExpressionViewStateKey] as string;
            }
            set
            {
                this.ViewState[this._nodeNameExpressionViewStateKey] = value;
            }
        }

        public string ParentNameExpression
        {
            get
            {
                if (this.ViewState[this._parentNameExpressionViewStateKey] == null)
                    new ArgumentException(this._parentNameExpressionViewStateKey);
                return this.ViewState[this._parentNameExpressionViewStateKey] as string;
            }
            set
            {
                this.ViewState[this._parentNameExpressionViewStateKey] = value;
            }
        }

        public string FilterExpression
        {
            get
            {
                if (this.ViewState[this._filterExpressionViewStateKey] == null)
                    new ArgumentException(this._filterExpressionViewStateKey);
                return this.ViewState[this._filterExpressionViewStateKey] as string;
            }
            set
            {
                this.ViewState[this._filterExpressionViewStateKey] = value;
            }
        }

        /// <summary>
        /// May return null, and is passed to DynamicStructureBuilder as-is.
        /// </summary>
        public string NodeFilterExpression
        {
            get
            {
                return this.ViewState[this._nodeFilterExpressionViewStateKey] as string;
            }
            set
            {
                this.ViewState[this._nodeFilterExpressionViewStateKey] = value;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return this.ViewState[this._multiSelectViewStateKey] != null ? (bool)this.ViewState[this._multiSelectViewStateKey] : false;
            }
            set
            {
                this.ViewState[this._multiSelectViewStateKey] = value;
            }
        }

        /// <summary>
        /// When true, every node with a non-null tag is selected and checked, whatever FragmentIDs
        /// holds.
        /// </summary>
        public bool AllSelected
        {
            get
            {
                return this.ViewState[this._allSelectedViewStateKey] != null ? (bool)this.ViewState[this._allSelectedViewStateKey] : false;
            }
            set
            {
                this.ViewState[this._allSelectedViewStateKey] = value;
            }
        }

        #endregion

        #region Initialization
        
        /// <summary>
        /// Fixes the control ID, client event handler names, images and styling before base
        /// initialization.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.ID = "NavigationStrucureTree";
            this.ClientSideEvents.NodeClick = "TreeNodeClick";
            this.ClientSideEvents.NodeChecked = "TreeNodeChecked";
            this.DefaultImage = "/SPS/Images/Icons/16x16/folder_closed.png";
            
            this.BorderStyle = BorderStyle.None;
            this.BackColor = System.Drawing.Color.White;

            this.DefaultSelectedImage = this.DefaultImage;
            this.SelectedNodeStyle.BackColor = System.Drawing.Color.FromArgb(178, 209, 209);
            this.SelectedNodeStyle.ForeColor = System.Drawing.Color.Black;

            this.SingleBranchExpand = false;
            this.AutoPostBack = false;
            // With view state off, the ViewState-backed properties above are not saved between
            // requests, so the page must assign them on every request before CreateChildControls
            // runs.
            this.EnableViewState = false;
            this.ExpandOnClick = false;
            this.ForeColor = System.Drawing.Color.Black;
            base.OnInit(e);
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Builds the whole tree on each request. The temporary root collects the copied nodes,
        /// which are then moved onto this control's top-level Nodes.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Must be set before LoadTree, because LoadTreeNodes reads CheckBoxes to choose
            // between recording checked nodes and registering a single selected value.
            this.CheckBoxes = this.MultiSelect;
            Node mainNode = new Node("MainNode", "MainNode", string.Empty, string.Empty, string.Empty);
            this.LoadTree(mainNode);

            foreach (Node node in mainNode.Nodes)
            {
                this.Nodes.Add(node);
            }

            base.CreateChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            System.Web.UI.ScriptManager.RegisterClientScriptInclude(this, this.GetType(), "DynamicStructureTree", "/SPS/Controls/BoundControls/DynamicStructureTree.js");
            base.OnPreRender(e);
        }

        /// <summary>
        /// The builder fills a fresh Node, which LoadTreeNodes copies under the given node. The
        /// checked node list is registered only when it is non-empty. TreeViewId is registered on
        /// every call so client script can find the tree by its ClientID.
        /// </summary>
        public virtual void LoadTree(Node node)
        {
            IDynamicStructureTreeBuilder treeBuilder = this.GetTreeBuilder();
            Node resultNode = new Node();
            // A custom builder, when configured and implementing the interface, takes over
            // completely. Otherwise the SpsClass and expression properties drive
            // DynamicStructureBuilder.
            if (treeBuilder != null)
                treeBuilder.BuildTree(resultNode);
            else
            {
                DynamicStructureBuilder builder = new DynamicStructureBuilder(this.SpsClass, this.SpsClassStruct, this.NodeNameExpression, this.ParentNameExpression, this.NodeFilterExpression, this.FilterExpression);
                builder.BuildTree(resultNode);
            }

            List<string> checkedNodesInfos = new List<string>();
            this.LoadTreeNodes(resultNode.Nodes, node, ref checkedNodesInfos);

            if (checkedNodesInfos.Count > 0)
                this.RegisterCheckedNodes(checkedNodesInfos);

            System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "DynamicStructureTree", string.Format("var TreeViewId = '{0}';", this.ClientID), true);
        }

        /// <summary>
        /// Depth-first copy of the source nodes under parentNode. It carries over text, tag, data
        /// key and target URL, applies the selection rules, and appends "id:text" entries to
        /// checkedNodesTag for checked nodes.
        /// </summary>
        private void LoadTreeNodes(Nodes arr, Node parentNode, ref List<string> checkedNodesTag)
        {
            if (arr.Count > 0)
            {
                foreach (Node sourceNode in arr)
                {
                    string oldLeafNodeImageUrl = null;
                    // The tree-wide LeafNodeImageUrl is set to the source node's image only around
                    // the Add call below, then restored, so later nodes see the previous value
                    // again.
                    if (!string.IsNullOrEmpty(sourceNode.ImageUrl))
                    {
                        oldLeafNodeImageUrl     = this.LeafNodeImageUrl;
                        this.LeafNodeImageUrl   = sourceNode.ImageUrl;
                    }

                    Node node               = parentNode.Nodes.Add(sourceNode.Text);
                    node.HiliteClass        = "TreeHiliteClass";
                    if(!string.IsNullOrEmpty(sourceNode.ImageUrl))
                        this.LeafNodeImageUrl = oldLeafNodeImageUrl;
                    node.Tag                = sourceNode.Tag;
                    node.DataKey            = sourceNode.DataKey;
                    
                    // Only the text before the first colon is treated as the id. For example, tag
                    // "x:Sales" gives idRaw "x". ParseGuid receives Guid.Empty as its default, and
                    // an empty id can only be selected through AllSelected.
                    string tagString        = sourceNode.Tag != null ? sourceNode.Tag.ToString() : null;
                    if (tagString != null)
                    {
                        string[] idParts = tagString.Split(":".ToCharArray());
                        string idRaw        = idParts.Length > 0 ? idParts[0] : tagString;
                        Guid id = ConvertHelper.ParseGuid(idRaw, Guid.Empty);
                        List<Guid> fragmentIDs = new List<Guid>(this.FragmentIDs);
                        // A match is selected, checked, expanded and made SelectedNode. With
                        // several matches, the last one visited stays SelectedNode. In checkbox
                        // mode the node joins CheckedNodes and its "id:text" is recorded.
                        // Otherwise RegisterJScriptSelectVariable publishes its tag path.
                        if (this.AllSelected || (id != Guid.Empty && fragmentIDs.Contains(id)))
                        {
                            node.Selected = true;
                            node.Checked = true;
                            node.Expand(true);
                            this.SelectedNode = node;
                            if (this.CheckBoxes)
                            {
                                this.CheckedNodes.Add(node);
                                checkedNodesTag.Add(string.Format("{0}:{1}", id, node.Text));
                            }
                            else
                                this.RegisterJScriptSelectVariable(sourceNode);
                        }
                    }

                    // Nodes with a target URL open it in the ContentFrame frame; nodes without one
                    // get no target.
                    if(!string.IsNullOrEmpty(sourceNode.TargetUrl))
                    {
                        node.TargetFrame = "ContentFrame";
                        node.TargetUrl = sourceNode.TargetUrl;
                    }

                    // Recurses with the copied node as the new parent, so the copy keeps the
                    // source hierarchy.
                    if (sourceNode.Nodes != null && sourceNode.Nodes.Count > 0)
                    {
                        this.LoadTreeNodes(sourceNode.Nodes, node, ref checkedNodesTag);
                    }
                }
            }
        }

        /// <summary>
        /// Joins entries with "###" and JavaScript-encodes the result. For example, "g1:A" and
        /// "g2:B" become checkedNodesString = 'g1:A###g2:B'.
        /// </summary>
        private void RegisterCheckedNodes(List<string> checkedNodesInfos)
        {
            if (checkedNodesInfos != null)
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "CheckedNodes",
                string.Format("var checkedNodesString = '{0}';", HttpUtility.JavaScriptStringEncode(string.Join("###", checkedNodesInfos.ToArray()))), true);
        }

        /// <summary>
        /// Builds the ValueSelected value from the source node's tag path, root first. For example,
        /// tags A, B, C from root to node give "A,B,C". A root node yields just its own tag.
        /// </summary>
        private void RegisterJScriptSelectVariable(Node node)
        {
            string varName = "ValueSelected";
	        if (node.Parent == null)
	        {
                this.RegisterGlobalVariable(varName, node.Tag.ToString());
	        }
	        else
	        {
		        string stringValue = node.Tag.ToString();
                Node parentNode = node;

		        // Climbs every ancestor, skipping those with a null or empty tag, and prepends
		        // each remaining tag with a comma.
		        while ((parentNode = parentNode.Parent) != null)
                {
			        if (parentNode.Tag == null || String.IsNullOrEmpty(parentNode.Tag.ToString()))
                        continue;
			        stringValue = String.Format("{0},{1}", parentNode.Tag, stringValue);
		        }

                this.RegisterGlobalVariable(varName, stringValue);
	        }
        }

        /// <summary>
        /// The key contains only varName, so on one page each variable name is registered under a
        /// single key. The value is JavaScript-encoded inside double quotes.
        /// </summary>
        public void RegisterGlobalVariable(string varName, string stringValue)
        {
            string key = string.Format("SetGlobalVariable{0}", varName);
            string script = string.Format("var {0} = \"{1}\";", varName, HttpUtility.JavaScriptStringEncode(stringValue));
            System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), key, script, true);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Resolves TreeBuilderFullTypeName with Type.GetType, which finds types outside this
        /// assembly and mscorlib only by assembly-qualified name, then creates the type with its
        /// parameterless constructor. Exceptions from resolving or creating the type propagate to
        /// the caller.
        /// </summary>
        private IDynamicStructureTreeBuilder GetTreeBuilder()
        {
            IDynamicStructureTreeBuilder result = null;

            if (!String.IsNullOrEmpty(this.TreeBuilderFullTypeName))
            {
                try
                {
                    Type type = Type.GetType(this.TreeBuilderFullTypeName);
                    object instance = Activator.CreateInstance(type);
                    // A type that does not implement IDynamicStructureTreeBuilder yields null
                    // here, so LoadTree silently uses DynamicStructureBuilder instead.
                    result = instance as IDynamicStructureTreeBuilder;
                }
                catch
                {
                    throw;
                }
            }

            return result;
        }
        #endregion
    }
}
