// Stand-in for the Infragistics.WebUI.UltraWebNavigator web controls (menu and tree; Infragistics NetAdvantage for ASP.NET), which no registry serves.
// Both render nested lists; a click calls the client handler and, with AutoPostBack (tree) or a
// server handler (menu), raises the server event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.UltraWebNavigator
{
	/// <summary>
	/// Server-side menu and tree controls keep their items in nested collections, and each item
	/// records the collection that owns it, so its index path (indexes joined by '_') is worked out
	/// when needed. Rendering puts that path into the client calls and postback references, and
	/// RaisePostBackEvent walks or searches the same path back to the item before raising the
	/// event. Paths follow current positions, so adding or removing items between rendering and
	/// postback changes which item a path names.
	/// </summary>
	public delegate void NodeSelectedEventHandler(object sender, WebTreeNodeEventArgs e);

	public delegate void NodeClickedEventHandler(object sender, WebTreeNodeEventArgs e);

	public delegate void NodeChangedEventHandler(object sender, WebTreeNodeEventArgs e);

	public delegate void MenuItemClickedEventHandler(object sender, WebMenuItemEventArgs e);

	/// <summary>Menu; the postback argument is the clicked item's id path (indexes joined by '_').</summary>
	public class UltraWebMenu : WebControl, IPostBackEventHandler
	{
		public UltraWebMenu()
			: base(HtmlTextWriterTag.Div)
		{
			Items = new Items(this, null);
		}

		public event MenuItemClickedEventHandler MenuItemClicked;

		public Items Items { get; private set; }

		/// <summary>
		/// Levels, ExpandEffects, ItemStyle, HoverItemStyle, SeparatorStyle and the image, script,
		/// spacing and alignment properties below are only stored and are read nowhere in this
		/// stub's rendering, whereas the library applies them to the menu it draws.
		/// </summary>
		public Levels Levels { get; } = new Levels();

		public MenuClientSideEvents MenuClientSideEvents { get; } = new MenuClientSideEvents();

		public ExpandEffects ExpandEffects { get; } = new ExpandEffects();

		public System.Web.UI.WebControls.Style ItemStyle { get; } = new System.Web.UI.WebControls.Style();

		public System.Web.UI.WebControls.Style HoverItemStyle { get; } = new System.Web.UI.WebControls.Style();

		public System.Web.UI.WebControls.Style SeparatorStyle { get; } = new System.Web.UI.WebControls.Style();

		public WebMenuTarget WebMenuTarget { get; set; }

		public WebMenuStyle WebMenuStyle { get; set; }

		public TopItemSpacing TopItemSpacing { get; set; }

		public TextAlignment TopAligment { get; set; }

		public FileFlags FileFlags { get; set; }

		public Cursors Cursor { get; set; }

		/// <summary>A menu definition file the items are bound from ("" or " ": none).</summary>
		public string FileUrl { get; set; }

		public bool EnhancedRendering { get; set; }

		public string DefaultItemClass { get; set; }

		public string DefaultIslandClass { get; set; }

		public string DisabledClass { get; set; }

		public string HoverClass { get; set; }

		public string SeparatorClass { get; set; }

		public string TopSelectedClass { get; set; }

		public string ScrollImageTop { get; set; }

		public string ScrollImageTopDisabled { get; set; }

		public string ScrollImageBottom { get; set; }

		public string ScrollImageBottomDisabled { get; set; }

		public string SubMenuImage { get; set; }

		public string XPSpacerImage { get; set; }

		public string ImageDirectory { get; set; }

		public string JavaScriptFilename { get; set; }

		public string JavaScriptFileNameCommon { get; set; }

		/// <summary>Loads the items from FileUrl: an XML file of nested Item elements (Text, TargetUrl, ImageUrl, Tag attributes).</summary>
		public override void DataBind()
		{
			base.DataBind();
			if (string.IsNullOrWhiteSpace(FileUrl))
				return;
			var document = new XmlDocument();
			document.Load(Context.Server.MapPath(FileUrl));
			Items.Clear();
			LoadItems(document.DocumentElement, Items);
		}

		private static void LoadItems(XmlNode parent, Items items)
		{
			foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Item"))
			{
				Item item = items.Add(element.GetAttribute("Text"), element.GetAttribute("TargetUrl"));
				item.ImageUrl = element.GetAttribute("ImageUrl");
				item.Tag = element.GetAttribute("Tag");
				LoadItems(element, item.Items);
			}
		}

		protected virtual void OnMenuItemClicked(WebMenuItemEventArgs e)
		{
			if (MenuItemClicked != null)
				MenuItemClicked(this, e);
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			Items items = Items;
			Item item = null;
			foreach (string index in eventArgument.Split('_'))
			{
				item = items[int.Parse(index)];
				items = item.Items;
			}
			if (item != null)
				OnMenuItemClicked(new WebMenuItemEventArgs(item));
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderItems(writer, Items);
		}

		private void RenderItems(HtmlTextWriter writer, Items items)
		{
			if (items.Count == 0)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (Item item in items)
			{
				item.Style.AddAttributesToRender(writer);
				string css = item.Separator ? SeparatorClass : !item.Enabled ? DisabledClass : item.CssClass ?? DefaultItemClass;
				if (!string.IsNullOrEmpty(css))
					writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
				writer.AddAttribute(HtmlTextWriterAttribute.Id, item.GetIdString());
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (!item.Separator)
				{
					string click = string.Empty;
					if (!string.IsNullOrEmpty(MenuClientSideEvents.ItemClick))
						click += string.Format("{0}('{1}', '{2}');", MenuClientSideEvents.ItemClick, ClientID, item.GetIdString());
					if (item.Enabled && MenuItemClicked != null && string.IsNullOrEmpty(item.TargetUrl) && Page != null)
						click += Page.ClientScript.GetPostBackEventReference(this, item.Path) + ";";
					if (click.Length > 0)
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, click);
					writer.AddAttribute(HtmlTextWriterAttribute.Href, string.IsNullOrEmpty(item.TargetUrl) ? "#" : item.TargetUrl);
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					if (!string.IsNullOrEmpty(item.ImageUrl))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Src, item.ImageUrl);
						writer.RenderBeginTag(HtmlTextWriterTag.Img);
						writer.RenderEndTag();
					}
					writer.Write(item.Text);
					writer.RenderEndTag();
				}
				RenderItems(writer, item.Items);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}

	public class Items : IEnumerable
	{
		private readonly List<Item> _items = new List<Item>();

		internal Items(UltraWebMenu menu, Item parent)
		{
			Menu = menu;
			Parent = parent;
		}

		internal UltraWebMenu Menu { get; set; }

		internal Item Parent { get; private set; }

		public int Count
		{
			get { return _items.Count; }
		}

		public Item this[int index]
		{
			get { return _items[index]; }
		}

		public Item Add(Item item)
		{
			item.Owner = this;
			_items.Add(item);
			return item;
		}

		public Item Add(string text)
		{
			return Add(new Item(text));
		}

		public Item Add(string text, string targetUrl)
		{
			return Add(new Item(text) { TargetUrl = targetUrl });
		}

		public Item Add(string text, object tag)
		{
			return Add(new Item(text) { Tag = tag });
		}

		public void Clear()
		{
			_items.Clear();
		}

		internal int IndexOf(Item item)
		{
			return _items.IndexOf(item);
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class Item
	{
		public Item()
		{
			Enabled = true;
			Items = new Items(null, this);
		}

		public Item(string text)
			: this()
		{
			Text = text;
		}

		internal Items Owner { get; set; }

		public Items Items { get; private set; }

		public string Text { get; set; }

		public string TargetUrl { get; set; }

		public string ImageUrl { get; set; }

		public string CssClass { get; set; }

		public object Tag { get; set; }

		public bool Enabled { get; set; }

		public bool Separator { get; set; }

		public System.Web.UI.WebControls.Style Style { get; } = new System.Web.UI.WebControls.Style();

		/// <summary>Indexes from the top level down, joined by '_'.</summary>
		internal string Path
		{
			get
			{
				if (Owner == null)
					return string.Empty;
				string index = Owner.IndexOf(this).ToString();
				return Owner.Parent == null ? index : Owner.Parent.Path + "_" + index;
			}
		}

		/// <summary>The item's client element id: the menu's client id and the item's path.</summary>
		public string GetIdString()
		{
			Item top = this;
			while (top.Owner != null && top.Owner.Parent != null)
				top = top.Owner.Parent;
			UltraWebMenu menu = top.Owner == null ? null : top.Owner.Menu;
			return (menu == null ? string.Empty : menu.ClientID) + "_" + Path;
		}
	}

	public class Levels : List<Level>
	{
	}

	public class Level
	{
		public int Index { get; set; }

		public string LevelClass { get; set; }

		public string LevelHoverClass { get; set; }

		public CheckBoxes LevelCheckBoxes { get; set; }
	}

	public class MenuClientSideEvents
	{
		public string ItemClick { get; set; }
	}

	public class ExpandEffects
	{
		public int Duration { get; set; }

		public Color ShadowColor { get; set; }

		public ExpandEffectType Type { get; set; }
	}

	/// <summary>Tree; postback arguments "Click:path" and "Change:path:text" (path: indexes joined by '_').</summary>
	public class UltraWebTree : WebControl, IPostBackEventHandler
	{
		public UltraWebTree()
			: base(HtmlTextWriterTag.Div)
		{
			Nodes = new Nodes(null);
		}

		public event NodeClickedEventHandler NodeClicked;

		public event NodeChangedEventHandler NodeChanged;

		public Nodes Nodes { get; private set; }

		public Node SelectedNode
		{
			get { return AllNodes(Nodes).FirstOrDefault(n => n.Selected); }
			set
			{
				foreach (Node node in AllNodes(Nodes))
					node.Selected = node == value;
			}
		}

		public List<Node> CheckedNodes
		{
			get { return AllNodes(Nodes).Where(n => n.Checked).ToList(); }
		}

		public TreeClientSideEvents ClientSideEvents { get; } = new TreeClientSideEvents();

		public System.Web.UI.WebControls.Style NodeStyle { get; } = new System.Web.UI.WebControls.Style();

		/// <summary>
		/// HoverNodeStyle, Styles, the paddings, Indentation, the expand and collapse images and
		/// the editing, selection and expansion flags are only stored and are read nowhere in this
		/// stub, and only the CssClass of NodeStyle and SelectedNodeStyle is used, whereas the
		/// library applies them to the tree it draws.
		/// </summary>
		public System.Web.UI.WebControls.Style HoverNodeStyle { get; } = new System.Web.UI.WebControls.Style();

		public System.Web.UI.WebControls.Style SelectedNodeStyle { get; } = new System.Web.UI.WebControls.Style();

		/// <summary>Extra styles, referenced by their index.</summary>
		public List<System.Web.UI.WebControls.Style> Styles { get; } = new List<System.Web.UI.WebControls.Style>();

		public BorderDetails Padding { get; } = new BorderDetails();

		public BorderDetails NodePaddings { get; } = new BorderDetails();

		public bool AutoPostBack { get; set; }

		public bool CheckBoxes { get; set; }

		public bool DataKeyOnClient { get; set; }

		public bool Editable { get; set; }

		public bool ExpandOnClick { get; set; }

		public bool FullNodeSelect { get; set; }

		public bool Selectable { get; set; }

		public bool SingleBranchExpand { get; set; }

		public int Indentation { get; set; }

		public string DefaultImage { get; set; }

		public string DefaultSelectedImage { get; set; }

		public string LeafNodeImageUrl { get; set; }

		public string ExpandImage { get; set; }

		public string CollapseImage { get; set; }

		public ExpandAnimation ExpandAnimation { get; set; }

		public LoadOnDemand LoadOnDemand { get; set; }

		public WebTreeTarget WebTreeTarget { get; set; }

		public Cursors Cursor { get; set; }

		public string ImageDirectory { get; set; }

		public string JavaScriptFilename { get; set; }

		public string JavaScriptFileNameCommon { get; set; }

		public void ExpandAll()
		{
			foreach (Node node in AllNodes(Nodes))
				node.Expanded = true;
		}

		public void ClearAll()
		{
			Nodes.Clear();
		}

		/// <summary>The first node whose Tag (as text) is the key's text.</summary>
		public Node Find(object key)
		{
			string text = key == null ? null : key.ToString();
			return AllNodes(Nodes).FirstOrDefault(n => n.Tag != null && n.Tag.ToString() == text);
		}

		/// <summary>Writes the nodes as nested Node elements (Text, Tag, DataKey attributes).</summary>
		public void WriteXmlFile(string fileName, bool indent, bool selectedOnly)
		{
			using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = indent }))
			{
				writer.WriteStartElement("Nodes");
				WriteNodes(writer, Nodes, selectedOnly);
				writer.WriteEndElement();
			}
		}

		private static void WriteNodes(XmlWriter writer, Nodes nodes, bool selectedOnly)
		{
			foreach (Node node in nodes)
			{
				if (selectedOnly && !node.Selected && !AllNodes(node.Nodes).Any(n => n.Selected))
					continue;
				writer.WriteStartElement("Node");
				writer.WriteAttributeString("Text", node.Text ?? string.Empty);
				writer.WriteAttributeString("Tag", Convert.ToString(node.Tag));
				writer.WriteAttributeString("DataKey", Convert.ToString(node.DataKey));
				WriteNodes(writer, node.Nodes, selectedOnly);
				writer.WriteEndElement();
			}
		}

		internal static IEnumerable<Node> AllNodes(Nodes nodes)
		{
			foreach (Node node in nodes)
			{
				yield return node;
				foreach (Node child in AllNodes(node.Nodes))
					yield return child;
			}
		}

		protected virtual void OnNodeClicked(WebTreeNodeEventArgs e)
		{
			if (NodeClicked != null)
				NodeClicked(this, e);
		}

		protected virtual void OnNodeChanged(WebTreeNodeEventArgs e)
		{
			if (NodeChanged != null)
				NodeChanged(this, e);
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			string[] parts = eventArgument.Split(new[] { ':' }, 3);
			Node node = AllNodes(Nodes).FirstOrDefault(n => n.Path == parts[1]);
			if (node == null)
				return;
			if (parts[0] == "Click")
			{
				SelectedNode = node;
				OnNodeClicked(new WebTreeNodeEventArgs(node));
			}
			else if (parts[0] == "Change")
			{
				node.Text = parts[2];
				OnNodeChanged(new WebTreeNodeEventArgs(node));
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, Nodes);
		}

		private void RenderNodes(HtmlTextWriter writer, Nodes nodes)
		{
			if (nodes.Count == 0)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (Node node in nodes)
			{
				string css = node.Selected ? node.HiliteClass ?? SelectedNodeStyle.CssClass : node.CssClass ?? NodeStyle.CssClass;
				if (!string.IsNullOrEmpty(css))
					writer.AddAttribute(HtmlTextWriterAttribute.Class, css);
				if (!string.IsNullOrEmpty(node.ToolTip))
					writer.AddAttribute(HtmlTextWriterAttribute.Title, node.ToolTip);
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				if (node.CheckBox == UltraWebNavigator.CheckBoxes.True || (CheckBoxes && node.CheckBox != UltraWebNavigator.CheckBoxes.False))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
					if (node.Checked)
						writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
					if (!string.IsNullOrEmpty(ClientSideEvents.NodeChecked))
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format("{0}('{1}', '{2}', this.checked);", ClientSideEvents.NodeChecked, ClientID, node.Path));
					writer.RenderBeginTag(HtmlTextWriterTag.Input);
					writer.RenderEndTag();
				}
				string image = node.Selected && !string.IsNullOrEmpty(node.SelectedImageUrl) ? node.SelectedImageUrl
					: !string.IsNullOrEmpty(node.ImageUrl) ? node.ImageUrl
					: node.Nodes.Count == 0 && !string.IsNullOrEmpty(LeafNodeImageUrl) ? LeafNodeImageUrl
					: node.Selected ? DefaultSelectedImage : DefaultImage;
				if (!string.IsNullOrEmpty(image))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Src, image);
					writer.RenderBeginTag(HtmlTextWriterTag.Img);
					writer.RenderEndTag();
				}
				string click = string.Empty;
				if (!string.IsNullOrEmpty(ClientSideEvents.NodeClick))
					click += string.Format("{0}('{1}', '{2}');", ClientSideEvents.NodeClick, ClientID, node.Path);
				if (AutoPostBack && node.Enabled && Page != null)
					click += Page.ClientScript.GetPostBackEventReference(this, "Click:" + node.Path) + ";";
				if (click.Length > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, click);
				if (DataKeyOnClient && node.DataKey != null)
					writer.AddAttribute("data-key", node.DataKey.ToString());
				writer.AddAttribute(HtmlTextWriterAttribute.Href, string.IsNullOrEmpty(node.TargetUrl) ? "#" : node.TargetUrl);
				if (!string.IsNullOrEmpty(node.TargetFrame))
					writer.AddAttribute(HtmlTextWriterAttribute.Target, node.TargetFrame);
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write(node.Text);
				writer.RenderEndTag();
				// Children of a node whose Expanded is false are left out of the markup, and no
				// expand or collapse control is drawn, so the page cannot open them without
				// changing Expanded on the server. The library instead draws expand and collapse
				// images that open and close nodes in the browser.
				if (node.Expanded)
					RenderNodes(writer, node.Nodes);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}

	public class TreeClientSideEvents
	{
		public string BeforeBeginNodeEdit { get; set; }

		public string BeforeNodeSelectionChange { get; set; }

		public string InitializeTree { get; set; }

		public string KeyDown { get; set; }

		public string NodeChecked { get; set; }

		public string NodeClick { get; set; }
	}

	public class Nodes : IEnumerable
	{
		private readonly List<Node> _nodes = new List<Node>();

		internal Nodes(Node parent)
		{
			Parent = parent;
		}

		internal Node Parent { get; private set; }

		public int Count
		{
			get { return _nodes.Count; }
		}

		public Node this[int index]
		{
			get { return _nodes[index]; }
		}

		public Node Add(Node node)
		{
			node.Owner = this;
			_nodes.Add(node);
			return node;
		}

		public Node Add(string text)
		{
			return Add(new Node { Text = text });
		}

		public Node Add(string text, object tag)
		{
			return Add(new Node { Text = text, Tag = tag });
		}

		public void Remove(Node node)
		{
			if (_nodes.Remove(node))
				node.Owner = null;
		}

		public void Clear()
		{
			_nodes.Clear();
		}

		/// <summary>The first node (searching the children too when deep) that matches every given criterion.</summary>
		public Node Search(string text, object tag, object dataKey, bool deep)
		{
			IEnumerable<Node> nodes = deep ? UltraWebTree.AllNodes(this) : _nodes;
			return nodes.FirstOrDefault(n => (text == null || n.Text == text)
				&& (tag == null || (n.Tag != null && n.Tag.ToString() == tag.ToString()))
				&& (dataKey == null || (n.DataKey != null && n.DataKey.ToString() == dataKey.ToString())));
		}

		internal int IndexOf(Node node)
		{
			return _nodes.IndexOf(node);
		}

		public IEnumerator GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}
	}

	public class Node
	{
		public Node()
		{
			Enabled = true;
			Nodes = new Nodes(this);
		}

		public Node(string text, object tag, string imageUrl, string targetUrl, string targetFrame)
			: this()
		{
			Text = text;
			Tag = tag;
			ImageUrl = imageUrl;
			TargetUrl = targetUrl;
			TargetFrame = targetFrame;
		}

		internal Nodes Owner { get; set; }

		public Nodes Nodes { get; private set; }

		public Node Parent
		{
			get { return Owner == null ? null : Owner.Parent; }
		}

		public Node FirstNode
		{
			get { return Nodes.Count == 0 ? null : Nodes[0]; }
		}

		public string Text { get; set; }

		public string ToolTip { get; set; }

		public object Tag { get; set; }

		public object DataKey { get; set; }

		public string ImageUrl { get; set; }

		public string SelectedImageUrl { get; set; }

		public string TargetUrl { get; set; }

		public string TargetFrame { get; set; }

		public string CssClass { get; set; }

		public string HiliteClass { get; set; }

		public bool Enabled { get; set; }

		public bool Expanded { get; set; }

		public bool Selected { get; set; }

		public bool Checked { get; set; }

		public CheckBoxes CheckBox { get; set; }

		public BorderDetails Padding { get; } = new BorderDetails();

		public void Expand(bool recursive)
		{
			Expanded = true;
			if (recursive)
				foreach (Node child in Nodes)
					child.Expand(true);
		}

		internal string Path
		{
			get
			{
				if (Owner == null)
					return string.Empty;
				string index = Owner.IndexOf(this).ToString();
				return Owner.Parent == null ? index : Owner.Parent.Path + "_" + index;
			}
		}
	}

	public class WebTreeNodeEventArgs : EventArgs
	{
		public WebTreeNodeEventArgs(Node node)
		{
			Node = node;
		}

		public Node Node { get; private set; }
	}

	public class WebMenuItemEventArgs : EventArgs
	{
		public WebMenuItemEventArgs(Item item)
		{
			Item = item;
		}

		public Item Item { get; private set; }
	}

	public enum CheckBoxes { NotSet, False, True, Manual }

	public enum WebMenuTarget { PopupMenu, Level }

	public enum WebMenuStyle { NotSet, WindowsXP }

	public enum TopItemSpacing { NotSet, Small }

	public enum TextAlignment { NotSet, Left }

	public enum FileFlags { None, UseCssClasses }

	public enum ExpandEffectType { NotSet, None }

	public enum ExpandAnimation { NotSet, None }

	public enum LoadOnDemand { NotSet, Manual }

	public enum WebTreeTarget { ClassicTree }
}
