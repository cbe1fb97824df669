/*
 * Holds the configuration of a tree-view link text box in a form XmlSerializer can write and read:
 * scalar settings become XML attributes, while the link settings and both CSS class sets become
 * child elements. The long constructor creates a new LinkControlInfo and fills it from individual
 * arguments; the short one adopts a LinkControlInfo the caller already built; the parameterless
 * one serves deserialization, which needs a public parameterless constructor.
 */
using System;
using System.Xml.Serialization;

using talnerex.SPS.WebUI.Components.Controls.FilterControls;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable]
	[XmlRootAttribute("TreeViewTextBoxLinkInfo")]
	public class TreeViewTextBoxLinkInfo
	{
		public TreeViewTextBoxLinkInfo(TreeViewDisplayMode displayMode, bool readOnly, string spsClassStruct, bool showLookupButton,
			TreeViewTextBoxLinkCSSClassInfo cssClassInfo, FilterGridCSSClassInfo filterGridCSSClassInfo, TreeViewTextBoxLinkItemCSSClassInfo itemCSSClassInfo, string selectionColor,
			string clientID, string nodeNameExpression, string parentNameExpression, string nodeFilterExpression,
			FilterMode filterMode, string onLookupButtonClick, string recursiveWhereExpression)
		{
			_displayMode = displayMode;
			_parentNameExpression = parentNameExpression;
			_nodeFilterExpression = nodeFilterExpression;
			_recursiveWhereExpression = recursiveWhereExpression;

			LinkControlInfo = new LinkControlInfo();
			// The readOnly argument goes to the link settings only; this object's own ReadOnly
			// property keeps its default of false.
			LinkControlInfo.ReadOnly = readOnly;
			// The class name and the node-name expression feed ReferencedClassName and
			// DisplayExpression, not the link settings.
			_referencedClassName = spsClassStruct;
			LinkControlInfo.ShowLookupButton = showLookupButton;
			LinkControlInfo.SelectionColor = selectionColor;
			LinkControlInfo.ClientID = clientID;
			_displayExpression = nodeNameExpression;
			LinkControlInfo.FilterMode = filterMode;

			// Null CSS arguments leave the default instances made by the field initializers in
			// place, so both CSS properties stay non-null.
			if (cssClassInfo != null) _CSSClassInfo = cssClassInfo;
			if (filterGridCSSClassInfo != null) LinkControlInfo.FilterGridCSSClasses = filterGridCSSClassInfo;
			if (itemCSSClassInfo != null) _itemCSSClassInfo = itemCSSClassInfo;

			// A null or empty handler leaves OnLookupButtonClick null.
			if (!string.IsNullOrEmpty(onLookupButtonClick))
			{
				_onLookupButtonClick = onLookupButtonClick;
			}
		}

		public TreeViewTextBoxLinkInfo(TreeViewDisplayMode displayMode, string parentNameExpression, string nodeFilterExpression,
			TreeViewTextBoxLinkCSSClassInfo cssClassInfo, TreeViewTextBoxLinkItemCSSClassInfo itemCSSClassInfo, LinkControlInfo linkControlInfo)
		{
			_displayMode = displayMode;
			_parentNameExpression = parentNameExpression;
			_nodeFilterExpression = nodeFilterExpression;
			// The given LinkControlInfo is kept by reference, so later changes made through either
			// holder are visible to both; this constructor leaves ReferencedClassName,
			// DisplayExpression and RecursiveWhereExpression null.
			_linkControlInfo = linkControlInfo;

			if (cssClassInfo != null) _CSSClassInfo = cssClassInfo;
			if (itemCSSClassInfo != null) _itemCSSClassInfo = itemCSSClassInfo;

		}

		public TreeViewTextBoxLinkInfo() { }

		#region Members

		/// <summary>
		/// These defaults hold for objects made with the parameterless constructor and for any
		/// setting a constructor does not assign.
		/// </summary>
		TreeViewDisplayMode _displayMode = TreeViewDisplayMode.Broadcrump;
		LinkControlInfo _linkControlInfo;
		bool _freezeRootNode = false;
		TreeViewTextBoxLinkCSSClassInfo _CSSClassInfo = new TreeViewTextBoxLinkCSSClassInfo();
		TreeViewTextBoxLinkItemCSSClassInfo _itemCSSClassInfo = new TreeViewTextBoxLinkItemCSSClassInfo();
		string _parentNameExpression;
		string _nodeFilterExpression;
		string _referencedClassName;
		string _displayExpression;
		string _onLookupButtonClick;
		string _onTreeViewTextBoxLinkClick;
		bool _allowNavigation = true;
		bool _readOnly;
		string _recursiveWhereExpression;
		string _height;
		#endregion

		#region Public Properties

		[XmlElement(typeof(LinkControlInfo))]
		public LinkControlInfo LinkControlInfo
		{
			get { return _linkControlInfo; }
			set { _linkControlInfo = value; }
		}

		[XmlAttribute("DisplayMode")]
		public TreeViewDisplayMode DisplayMode
		{
			get { return _displayMode; }
			set { _displayMode = value; }
		}

		/// <summary>
		/// Defaults to false, and no constructor sets it.
		/// </summary>
		[XmlAttribute("FreezeRootNode")]
		public bool FreezeRootNode
		{
			get { return _freezeRootNode; }
			set { _freezeRootNode = value; }
		}

		[XmlElement(typeof(TreeViewTextBoxLinkCSSClassInfo))]
		public TreeViewTextBoxLinkCSSClassInfo CSSClasses
		{
			get { return _CSSClassInfo; }
			set { _CSSClassInfo = value; }
		}

		[XmlElement(typeof(TreeViewTextBoxLinkItemCSSClassInfo))]
		public TreeViewTextBoxLinkItemCSSClassInfo ItemCSSClassInfo
		{
			get { return _itemCSSClassInfo; }
			set { _itemCSSClassInfo = value; }
		}

		[XmlAttribute("ParentNameExpression")]
		public string ParentNameExpression
		{
			get { return _parentNameExpression; }
			set { _parentNameExpression = value; }
		}

		[XmlAttribute("NodeFilterExpression")]
		public string NodeFilterExpression
		{
			get { return _nodeFilterExpression; }
			set { _nodeFilterExpression = value; }
		}

		[XmlAttribute("ReferencedClassName")]
		public string ReferencedClassName
		{
			get { return _referencedClassName; }
			set { _referencedClassName = value; }
		}

		/// <summary>
		/// The XML attribute name differs from the property name; stored XML uses DisplayAttribute,
		/// so renaming it breaks reading existing data.
		/// </summary>
		[XmlAttribute("DisplayAttribute")]
		public string DisplayExpression
		{
			get { return _displayExpression; }
			set { _displayExpression = value; }
		}

		[XmlAttribute("OnLookupButtonClick")]
		public string OnLookupButtonClick
		{
			get { return _onLookupButtonClick; }
			set { _onLookupButtonClick = value; }
		}

		[XmlAttribute("OnTreeViewTextBoxLinkClick")]
		public string OnTreeViewTextBoxLinkClick
		{
			get { return _onTreeViewTextBoxLinkClick; }
			set { _onTreeViewTextBoxLinkClick = value; }
		}

		[XmlAttribute("Height")]
		public string Height
		{
			get { return _height; }
			set { _height = value; }
		}

		/// <summary>
		/// Defaults to true, and no constructor assigns it.
		/// </summary>
		[XmlAttribute("AllowNavigation")]
		public bool AllowNavigation
		{
			get { return _allowNavigation; }
			set { _allowNavigation = value; }
		}

		/// <summary>
		/// Separate from LinkControlInfo.ReadOnly; neither constructor sets this one.
		/// </summary>
		[XmlAttribute("ReadOnly")]
		public bool ReadOnly
		{
			get { return _readOnly; }
			set { _readOnly = value; }
		}

		[XmlAttribute("RecursiveWhereExpression")]
		public string RecursiveWhereExpression
		{
			get { return _recursiveWhereExpression; }
			set { _recursiveWhereExpression = value; }
		}

		#endregion
	}
}
