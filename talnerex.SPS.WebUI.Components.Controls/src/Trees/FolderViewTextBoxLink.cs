/*
 * Renders a slash-separated path as a row of segment links. The Path kept in view state is split
 * into a chain of OneLevelTree nodes, each node tagged with its cumulative path.
 * CreateChildControls walks that chain and places one FolderViewTextBoxLinkItem per segment in a
 * panel inside a single-cell table. Each item writes its own HTML: a divider image and either the
 * plain encoded name or a link that calls the client-side BrowseFolder with the segment's path.
 * ReadOnly and AutoPostBack are exposed to the client as attributes during prerender.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Trees
{
    using System.ComponentModel;

    using talnerex.SPS.DataLayer;
    using talnerex.SPS.Utility;

    public class FolderViewTextBoxLink : CompositeControl
    {

        private bool _autoPostBack;

        [Browsable(true), Category("SPS Bahvior"), Description("Automatically initiates a postback if the reference has changed.")]
        public bool AutoPostBack
        {
            get { return _autoPostBack; }
            set { _autoPostBack = value; }
        }

        /// <summary>
        /// ReadOnly has no storage of its own; it is the inverse of Enabled.
        /// </summary>
        public bool ReadOnly 
        {
            get { return !Enabled; }
            set { Enabled=!value; }
        }

        public String Path
        {
            // Convert.ToString turns a missing view-state entry into an empty string, so
            // PrepareTree never receives null here.
            get { return Convert.ToString(ViewState["FolderViewTextBoxPath"]); }
            set { ViewState["FolderViewTextBoxPath"] = value; }
        }

        public bool AllowBackSlashSeparator
        {
            // Read through ConvertHelper.ParseBool with false as the fallback argument; it decides
            // whether a backslash also splits segments.
            get { return ConvertHelper.ParseBool(ViewState["AllowBackSlashSeparator"], false); }
            set { ViewState["AllowBackSlashSeparator"] = value; }
        }

        public String BrowseFolderAdditionalParameters
        {
            // Inserted as-is right after the quoted path in the BrowseFolder call, so a non-empty
            // value must start with a comma. Example: ", 1" renders as BrowseFolder('/Docs', 1).
            get { return Convert.ToString(ViewState["FolderViewTextBoxBrowseFolderAdditionalParameters"]); }            
            set { ViewState["FolderViewTextBoxBrowseFolderAdditionalParameters"] = value; }
        }

        /// <summary>
        /// The container's class comes from the ReadOnly property, while the items and the cell
        /// width use the readOnly argument. The loop follows FirstNode and then each node's first
        /// child to the end of the chain.
        /// </summary>
        public Table CreateControl(String clientID, OneLevelTree displayTree, bool readOnly)
        {
            Panel container = new Panel();
            container.Attributes.Add("id", clientID + "_ContainerDiv");

            var cssClass = ReadOnly ? "TreeViewTextBoxLinkDisabled" : "TreeViewTextBoxLink";
            container.Attributes.Add("class", cssClass);
            TableRow row = new TableRow();

            OneLevelTree.TreeNode actual = displayTree.FirstNode;
            while (actual != null)
            {
                container.Controls.Add(new FolderViewTextBoxLinkItem(actual, readOnly, BrowseFolderAdditionalParameters));
                actual = actual.Childs.Count > 0 ? actual.Childs[0] : null;
            }

            TableCell treeViewControl = new TableCell();
            // The editable layout gets 98% width and the read-only one gets the full 100%.
            treeViewControl.Width = !readOnly ? Unit.Percentage(98) : Unit.Percentage(100);
            treeViewControl.Controls.Add(container);

            row.Cells.Add(treeViewControl);


            Table table = new Table();
            table.Attributes.Add("class", "treelinkView");
            row.Cells.Add(treeViewControl);

            table.Rows.Add(row);
            return table;
        }

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding a second table next to the old one.
            Controls.Clear();
            Controls.Add(CreateControl(ClientID, PrepareTree(Path), ReadOnly));
        }

        private OneLevelTree PrepareTree(String path)
        {
            // Example: "a\b/c" gives the segments a, b, c when backslashes are allowed, and "a\b",
            // c when they are not.
            List<String> separators = new List<string>();
            separators.Add("/");
            if (AllowBackSlashSeparator)
            {
                separators.Add(@"\");
            }

            return new OneLevelTree(path, separators.ToArray());
        }

        protected override void OnPreRender(EventArgs e)
        {
            Attributes["ReadOnly"] = ReadOnly.ToString();
            Attributes["AutoPostBack"] = AutoPostBack.ToString().ToLower();
            base.OnPreRender(e);
        }

        /// <summary>
        /// A linear chain: each node has at most one child, and _nodes keeps them in order from
        /// root to deepest.
        /// </summary>
        public class OneLevelTree : IEnumerable<OneLevelTree.TreeNode>
        {
            private readonly List<TreeNode> _nodes;
            private const String _itemTemplate = "/{0}";

            public OneLevelTree(String textualRepresentation, String[] separators)
            {
                // RemoveEmptyEntries drops the pieces made by leading, trailing or doubled
                // separators. For example, "/Docs//Reports/" yields Docs and Reports, tagged
                // "/Docs" and "/Docs/Reports".
                var content = textualRepresentation.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                _nodes = new List<TreeNode>(content.Length);

                if (content.Length != 0)
                {
                    var path = String.Format(_itemTemplate, content[0]);
                    var previous = new TreeNode(content[0], path);
                    _nodes.Add(previous);

                    for (int i = 1; i < content.Length; i++)
                    {
                        path += String.Format(_itemTemplate, content[i]);
                        var currentNode = new TreeNode(content[i], path);
                        _nodes.Add(currentNode);
                        previous.Childs.Add(currentNode);
                        previous = currentNode;
                    }
                }

            }

            /// <summary>
            /// FirstNode is null for a path with no segments, so CreateControl then adds no items.
            /// </summary>
            public TreeNode FirstNode
            {
                get
                {
                    if (_nodes.Count == 0) return null;
                    return _nodes[0];
                }
            }

            public TreeNode LastNode
            {
                get
                {
                    if (_nodes.Count == 0) return null;
                    return _nodes[_nodes.Count - 1];
                }
            }

            /// <summary>
            /// Yields the nodes from deepest to root, the reverse of the enumerator order.
            /// </summary>
            public IEnumerable<TreeNode> Travers()
            {
                for (int i = _nodes.Count - 1; i >= 0; i--)
                {
                    yield return _nodes[i];
                }
            }

            public IEnumerator<TreeNode> GetEnumerator()
            {
                foreach (var node in _nodes)
                {
                    yield return node;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public class TreeNode
            {
                public TreeNode(String name, String tag)
                {
                    _name = name;
                    _tag = tag;
                }
                private readonly String _name;
                private readonly String _tag;
                private readonly List<TreeNode> _childs = new List<TreeNode>();
                /// <summary>
                /// Each node gets its own ID at construction from SequentialGuid.NewSqlGuid.
                /// </summary>
                private readonly Guid _id = SequentialGuid.NewSqlGuid();

                public String Tag
                {
                    get { return _tag; }
                }

                public List<TreeNode> Childs
                {
                    get { return _childs; }
                }

                public String Name
                {
                    get { return _name; }
                }

                public Guid ID
                {
                    get { return _id; }
                }

            }



        }
    }

    [global::System.Serializable]
    public class FolderViewTextBoxLinkItem : HtmlGenericControl
    {
        private String _text;
        private readonly FolderViewTextBoxLink.OneLevelTree.TreeNode _node;
        private Boolean _readOnly;
        private String _browseFolderAdditionalParameters;

        public FolderViewTextBoxLinkItem(FolderViewTextBoxLink.OneLevelTree.TreeNode node, bool readOnly, String browseFolderAdditionalParameters)
        {
            Style.Add("float", "left");            
            _node = node;
            _text = _node.Name;
            _readOnly = readOnly;
            _browseFolderAdditionalParameters = browseFolderAdditionalParameters;
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        public String Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public String BrowseFolderAdditionalParameters
        {
            get { return _browseFolderAdditionalParameters; }
            set { _browseFolderAdditionalParameters = value; }
        }

        /// <summary>
        /// Instead of the generic element's markup, this writes a literal HTML fragment. The outer
        /// div's id comes from a fresh SequentialGuid with dashes removed, so it changes on every
        /// render. The name is HTML-encoded. The tag is JavaScript-encoded and then
        /// attribute-encoded, because it sits inside a quoted script string inside an onclick
        /// attribute.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (!String.IsNullOrEmpty(Text))
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(string.Format("<div id=\"div_{0}\" class=\"treelinkViewItem\"><table class=\"treelinkViewItem\"><tr>", SequentialGuid.NewSqlGuid().ToString().Replace("-",string.Empty)));
                sb.Append("<td class=\"TreeTextBoxLinkItemDivider\"><img src=\"/SPS/Images/triangle_right.gif\" class=\"positionLeft\" /></td>");

                var cssClass = ReadOnly ? "TreeTextBoxLinkItemDisabled" : "TreeTextBoxLinkItem";
                if (ReadOnly)
                {
                    sb.Append(string.Format("<td class=\"{1}\">{0}</td></tr></table>", HttpUtility.HtmlEncode(Text), cssClass));
                }
                else
                {
                    sb.Append(string.Format("<td class=\"{3}\"><a onclick=\"return BrowseFolder('{1}'{2});\">{0}</a></td></tr></table>", HttpUtility.HtmlEncode(Text), HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(_node.Tag)), BrowseFolderAdditionalParameters, cssClass));
                }
                sb.Append("</div>");
                Literal literal = new Literal();
                literal.Text = sb.ToString();
                literal.RenderControl(writer);

            }
            else
            {
                // Null or empty text throws ArgumentNullException, with the text value itself
                // passed as the parameter name.
                throw new ArgumentNullException(Text);
            }
        }
    }
}
