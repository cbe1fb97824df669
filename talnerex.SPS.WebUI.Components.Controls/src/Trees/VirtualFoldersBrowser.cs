/*
 * Table-tagged web control that hosts a BaseTree of folders, configured in the constructor with
 * view state turned off. During each prerender, LoadTree refills the tree from the assigned
 * ITreeProvider. It selects either the root or the first top-level node, then also selects the
 * node matching SelectedPath when one is found. The output is one row and one cell wrapping the
 * tree. Width changes and client event handler names are forwarded to the inner tree.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraWebNavigator;
using Node = Infragistics.WebUI.UltraWebNavigator.Node;

namespace talnerex.SPS.WebUI.Components.Controls.Trees
{
    [ToolboxData("<{0}:VirtualFoldersBrowser runat=server></{0}:VirtualFoldersBrowser>")]
    public class VirtualFoldersBrowser : WebControl
    {
        private readonly BaseTree _virtualFoldersTree;

        private ITreeProvider _treeProvider;

        private String _startUpPath;
        public VirtualFoldersBrowser()
            : base(HtmlTextWriterTag.Table)
        {
            _virtualFoldersTree = new BaseTree();
            _virtualFoldersTree.Padding.Top = Unit.Pixel(10);
            _virtualFoldersTree.BorderStyle = BorderStyle.None;
            _virtualFoldersTree.SelectedNodeStyle.BackColor = System.Drawing.Color.FromArgb(178, 209, 209);
            _virtualFoldersTree.SelectedNodeStyle.ForeColor = System.Drawing.Color.Black;
            _virtualFoldersTree.DataKeyOnClient = true;
            _virtualFoldersTree.DefaultImage = "/SPS/Images/Icons/16x16/folder_closed.png";
            _virtualFoldersTree.DefaultSelectedImage = "/SPS/Images/Icons/16x16/folder_closed.png";
            _virtualFoldersTree.ID = "VirtualFoldersTree";
            // With view state off, the tree keeps no nodes across postbacks and is refilled by
            // LoadTree on every request.
            _virtualFoldersTree.EnableViewState = false; 
            _virtualFoldersTree.DataKeyOnClient = true;
            _virtualFoldersTree.Editable = true;
            _virtualFoldersTree.BackColor = System.Drawing.Color.White;
            _virtualFoldersTree.SingleBranchExpand = false;
            _virtualFoldersTree.AutoPostBack = false;
            _virtualFoldersTree.ClientSideEvents.BeforeBeginNodeEdit = "TreeNodeBeforeBeginEdit";
            _virtualFoldersTree.ExpandOnClick = false;
        }

        public BaseTree VirtualFoldersTree
        {
            get
            {
                return _virtualFoldersTree;
            }
        }

        /// <summary>
        /// Setting Width resizes both the outer table and the inner tree.
        /// </summary>
        public override Unit Width
        {
            get { return base.Width; }
            set
            {
                _virtualFoldersTree.Width = value;
                base.Width = value;
            }
        }

        /// <summary>
        /// Write-only. Single quotes are removed and the value is kept for the path search in
        /// LoadTree.
        /// </summary>
        public String SelectedPath
        {
            set
            {
                _startUpPath = value;
                if (!String.IsNullOrEmpty(_startUpPath))
                {
                    _startUpPath = _startUpPath.Replace("'", string.Empty);
                }
            }
        }

        public ITreeProvider TreeProvider
        {
            get { return _treeProvider; }
            set { _treeProvider = value; }
        }

        /// <summary>
        /// TreeProvider must be assigned before OnPreRender, because its root node is read here
        /// unconditionally.
        /// </summary>
        private void LoadTree()
        {
            _virtualFoldersTree.Nodes.Clear();
            var root = TreeProvider.GetRootNode();
            // With ShowRoot, the root is added, expanded with the true argument and selected.
            // Otherwise its children become the top-level nodes and the first of them is selected.
            if (TreeProvider.ShowRoot)
            {
                _virtualFoldersTree.Nodes.Add(root);
                root.Expand(true);
                root.Selected = true;
            }
            else
            {
                bool first = true;
                foreach (Node structureNode in root.Nodes)
                {
                    _virtualFoldersTree.Nodes.Add(structureNode);

                    if (first)
                    {
                        structureNode.Selected = true;
                        first = false;
                    }
                }

            }

            if (!String.IsNullOrEmpty(_startUpPath))
            {
                // Runs after the default selection. When the search finds a node for the start-up
                // path, that node is also marked selected.
                Node node = _virtualFoldersTree.Nodes.Search(null, _startUpPath, null, true);
                if (node != null) node.Selected = true;
            }
        }

        protected override void CreateChildControls()
        {
            // Adding the tree as a child lets it take part in the page lifecycle, including its
            // own prerender script setup.
            Controls.Add(_virtualFoldersTree);
            base.CreateChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            EnableViewState = false;
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            LoadTree();

            // The zero padding and spacing go on the outer table element created by the Table tag
            // given in the constructor.
            Attributes.Add("cellpadding", "0");
            Attributes.Add("cellspacing", "0");

            base.OnPreRender(e);
        }

        /// <summary>
        /// Only the row and cell are written here; the surrounding table tag comes from the base
        /// rendering.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter output)
        {
            output.RenderBeginTag(HtmlTextWriterTag.Tr);

            output.RenderBeginTag(HtmlTextWriterTag.Td);
            _virtualFoldersTree.RenderControl(output);
            output.RenderEndTag();

            output.RenderEndTag();
        }

        public String OnClientNodeClick
        {
            // Client handler names are stored directly on the inner tree's client-side events.
            get { return _virtualFoldersTree.ClientSideEvents.NodeClick; }
            set { _virtualFoldersTree.ClientSideEvents.NodeClick = value; }
        }

        public String OnClientKeyDown
        {
            get { return _virtualFoldersTree.ClientSideEvents.KeyDown; }
            set { _virtualFoldersTree.ClientSideEvents.KeyDown = value; }
        }
    }
}
