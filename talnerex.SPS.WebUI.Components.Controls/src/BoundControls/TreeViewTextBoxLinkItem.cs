/*
 * Renders one segment of a tree path as a floated div holding a one-row table: a cell with a
 * delimiter image and a cell with a text span. The item looks up its fragment in the referenced
 * class to get a data row plus object and type IDs, which it writes onto the span as attributes
 * for client script. The lookup runs when the child structure is built, from CreateChildControls
 * or from RenderControl if the div is empty, and whenever ReferencedFragmentID changes to a
 * non-empty value. Lookup errors are traced and shown in the tooltip instead of thrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{

	[Serializable]
	public sealed class TreeViewTextBoxLinkItem : HtmlGenericControl
	{
		#region Private Members

		private string _referencedClassName;
		private Guid _referencedClassID;

		private Guid _fragmentID;
		private Guid _referencedObjectID;
		private Guid _referencedObjectTypeID;
		private DataRow _referencedRow;
		private string _displayExpression;
		private bool _showDelimiter = true;
		/// <summary>
		/// Items start read-only, which at render time selects the disabled CSS class and leaves
		/// out the focus handler.
		/// </summary>
		private bool _readOnly = true;
		private HtmlGenericControl _ElementSpan = new HtmlGenericControl("span");
		private HtmlGenericControl _DivContainer = new HtmlGenericControl("div");
		private HtmlImage _delimiterImage = new HtmlImage();
		private TableCell _itemDividerCell = new TableCell();
		private TreeViewTextBoxLinkItemCSSClassInfo _itemCSSClassInfo = new TreeViewTextBoxLinkItemCSSClassInfo();
		private bool _allowNavigation = true;
		#endregion

		#region Public Properties
		public TreeViewTextBoxLinkItemCSSClassInfo ItemCSSClassInfo
		{
			get { return _itemCSSClassInfo; }
			set { _itemCSSClassInfo = value; }
		}

		[Browsable(true)]
		[Category("SPS Behavior")]
		[Description("The tooltip to be displayed over the textbox.")]
		public string ToolTip
		{
			get { return _ElementSpan.Attributes["title"]; }
			set { _ElementSpan.Attributes["title"] = value; }
		}

		public bool ReadOnly
		{
			get { return _readOnly; }
			set { _readOnly = value; }
		}

		public string Text
		{
			get { return _ElementSpan.InnerText; }
			set
			{
				_ElementSpan.InnerText = value;
			}
		}

		public bool AllowNavigation
		{
			get { return _allowNavigation; }
			set { _allowNavigation = value; }
		}

		public Guid ReferencedObjectID
		{
			get { return _referencedObjectID; }
		}

		public Guid ReferencedObjectTypeID
		{
			get { return _referencedObjectTypeID; }
		}

		public DataRow ReferencedRow
		{
			get { return _referencedRow; }
		}

		public Guid ReferencedFragmentID
		{
			get { return _fragmentID; }
			set
			{
				// Only a real change acts: it raises ReferenceChanged and then reloads unless the
				// new ID is empty. The constructors set the field directly, so building an item
				// raises no event and runs no lookup.
				if (_fragmentID != value)
				{
					_fragmentID = value;
					OnReferencedObjectChanged(_fragmentID);
					if (_fragmentID != Guid.Empty) LoadReference();

				}
			}
		}

		public string ReferencedClassName
		{
			get { return _referencedClassName; }
			set { _referencedClassName = value; }
		}

		[Browsable(true)]
		[Category("SPS Link")]
		[Description("The text expression to be displayed inside the textbox. Note: You cannot override the display expression inside a SPS bound control!")]
		public string DisplayExpression
		{
			get { return _displayExpression; }
			set { _displayExpression = value; }
		}

		public string TreelinkViewItemCssClass
		{
			// Falls back to treelinkViewItem when nothing is in view state.
			get { return (this.ViewState["TreelinkViewItemCssClass"] == null) ? "treelinkViewItem" : this.ViewState["TreelinkViewItemCssClass"].ToString(); }
			set { this.ViewState["TreelinkViewItemCssClass"] = value; }
		}

		public string TreeTextBoxLinkItemDividerCssClass
		{
			get { return (this.ViewState["TreeTextBoxLinkItemDividerCssClass"] == null) ? "TreeTextBoxLinkItemDividerCssClass" : this.ViewState["TreeTextBoxLinkItemDividerCssClass"].ToString(); }
			set { this.ViewState["TreeTextBoxLinkItemDividerCssClass"] = value; }
		}

		#endregion

		public event EventHandler ReferenceChanged;

		#region Private Properties

		private string _ParentClientID
		{
			// When nothing is stored, the boxed Guid.Empty fails the string cast, so the getter
			// yields null.
			get { return (this.ViewState["parentClientID"] ?? Guid.Empty) as string; }
			set { this.ViewState["parentClientID"] = value; }
		}

		#endregion

		#region CTOR

		public TreeViewTextBoxLinkItem(string text, Guid fragmentID, string referencedClassName, TreeViewTextBoxLinkItemCSSClassInfo itemCSSClassInfo, string parentClientID, int itemIndex)
		{
			_ParentClientID = parentClientID;
			// Child IDs come from the parent's client ID and the index: parent tv1 with index 2
			// gives tv1_Item2 and tv1_Item2TextBox.
			_DivContainer.ID = string.Format("{0}_Item{1}", parentClientID, itemIndex);
			_ElementSpan.ID = string.Format("{0}_Item{1}TextBox", parentClientID, itemIndex);
			Style.Add("float", "left");
			ReferencedClassName = referencedClassName;
			_ElementSpan.InnerText = text;
			_fragmentID = fragmentID;
			_itemCSSClassInfo = itemCSSClassInfo;
		}

		public TreeViewTextBoxLinkItem(string text, Guid fragmentID, bool showDelimiter, string referencedClassName,
			TreeViewTextBoxLinkItemCSSClassInfo itemCSSClassInfo, string parentClientID, int itemIndex)
			: this(text, fragmentID, referencedClassName, itemCSSClassInfo, parentClientID, itemIndex)
		{
			_showDelimiter = showDelimiter;
		}

		#endregion

		#region Overridden Methods

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			CreateTreeViewTextBoxLinkItem();
		}

		public override void RenderControl(HtmlTextWriter writer)
		{
			// Builds the structure here when CreateChildControls has not run, so a direct render
			// still has the table and the loaded IDs.
			if (_DivContainer.Controls.Count == 0) CreateTreeViewTextBoxLinkItem();
			// An item with empty text renders nothing at all.
			if (!string.IsNullOrEmpty(Text))
			{
				// The div ID is div_ plus the fragment GUID with hyphens removed, so 32 hex digits
				// follow the prefix.
				_DivContainer.Attributes.Add("id", "div_" + ReferencedFragmentID.ToString().Replace("-", ""));
				_DivContainer.Attributes.Add("class", TreelinkViewItemCssClass);
				_ElementSpan.Attributes.Add("ObjectID", ReferencedObjectID.ToString());
				_ElementSpan.Attributes.Add("ObjectTypeID", ReferencedObjectTypeID.ToString());
				_ElementSpan.Attributes.Add("Freezed", ReadOnly.ToString());
				_ElementSpan.Attributes.Add("_fragmentID", _fragmentID.ToString());
				if (!ReadOnly)
				{
					_ElementSpan.Attributes.Add("onfocus", "TreeViewTextBoxLinkCancelBlur('" + _ParentClientID + "')");
				}
				_ElementSpan.Attributes.Add("treeViewId", _ParentClientID);
				// The delimiter cell is already in the table, so hiding it is how this item drops
				// the arrow.
				if (!_showDelimiter)
				{
					_itemDividerCell.Visible = false;
				}
				_ElementSpan.Attributes["class"] = (ReadOnly) ? ItemCSSClassInfo.DisabledCssClass : ItemCSSClassInfo.CssClass;
				if (AllowNavigation)
				{
					// Double-click passes the object and type IDs, which stay Guid.Empty when no
					// reference row was found.
					_ElementSpan.Attributes.Add("ondblclick", string.Format("BrowseDataObjectProperty('{0}','{1}');", ReferencedObjectID, ReferencedObjectTypeID));
				}

				_DivContainer.RenderControl(writer);
			}
		}

		#endregion

		#region Private Methods

		private void CreateTreeViewTextBoxLinkItem()
		{
			// The lookup runs before the table is laid out; its errors only change the tooltip, so
			// the layout is built either way.
			LoadReference();
			Table table = new Table();
			table.CellPadding = 0;
			table.CellSpacing = 0;
			table.CssClass = TreelinkViewItemCssClass;
			TableRow row = new TableRow();

			_itemDividerCell.CssClass = TreeTextBoxLinkItemDividerCssClass;
			_delimiterImage.Attributes.Add("src", "/SPS/Images/triangle_right.gif");
			_delimiterImage.Attributes.Add("class", "positionLeft");
			_delimiterImage.Attributes.Add("treeViewId", _ParentClientID);
			_itemDividerCell.Attributes.Add("treeViewId", _ParentClientID);
			_itemDividerCell.Controls.Add(_delimiterImage);
			row.Cells.Add(_itemDividerCell);

			TableCell cell = new TableCell();
			cell.CssClass = "TreeTextBoxLinkItem";
			cell.Controls.Add(_ElementSpan);
			row.Cells.Add(cell);

			table.Rows.Add(row);

			_DivContainer.Controls.Add(table);


		}

		private void InitReferencedRow()
		{
			// A null row means no single match was found; the IDs are reset to empty, and the
			// ReferencedFragmentID setter raises ReferenceChanged if an ID was set before.
			if (_referencedRow != null)
			{
				//Read Referenced Information
				try
				{
					// The row was loaded by this same ID, so this assignment normally leaves the
					// value unchanged and the setter does nothing, so no second lookup starts.
					ReferencedFragmentID = (Guid)_referencedRow["ID"];
					if (_referencedRow.Table.Columns.Contains("Expression-ObjectID"))
						_referencedObjectID = (Guid)_referencedRow["Expression-ObjectID"];
					if (_referencedRow.Table.Columns.Contains("Expression-TypeID"))
						_referencedObjectTypeID = (Guid)_referencedRow["Expression-TypeID"];
				}
				catch (Exception ex)
				{
					// A cast fails when a column holds DBNull or a non-Guid value; the wrapped
					// error is caught by LoadReference.
					throw new Exception(GRM.GetString("ErrorMessage55"), ex);
				}
			}
			else
			{
				//Set IDs as invalid
				ReferencedFragmentID = Guid.Empty;
				_referencedObjectID = Guid.Empty;
				_referencedObjectTypeID = Guid.Empty;
			}
		}

		private void OnReferencedObjectChanged(Guid newReferenceID)
		{
			if (ReferenceChanged != null) ReferenceChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Exceptions from either step are caught here, so callers such as the ReferencedFragmentID
		/// setter never see them.
		/// </summary>
		private void LoadReference()
		{
			try
			{
				InitReferenceData();
				InitReferencedRow();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString(), "BOUNDCONTROLS");
				// The message is HTML-encoded before it goes into the tooltip text.
				ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}
		}

		private void InitReferenceData()
		{
			if (string.IsNullOrEmpty(ReferencedClassName))
				throw new Exception(GRM.GetString("ErrorMessage91"));

			// An unknown class name yields an empty ID and is treated as an error.
			_referencedClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(ReferencedClassName);
			if (_referencedClassID == Guid.Empty)
				throw new Exception(GRM.GetString("ErrorMessage54"));

			// Only a null expression is replaced by the class's default; an empty string is kept.
			if (_displayExpression == null) _displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(_referencedClassID, "DisplayExpression");

			_referencedRow = GetReferencedFragmentRow();
		}


		private DataRow GetReferencedFragmentRow()
		{
			if (ReferencedFragmentID != Guid.Empty)
			{
				FragmentRequestBase request = new FragmentRequestBase(_referencedClassID, ColumnSelectOption.WithAttributes,
					DisplayExpression + " as Expression_ObjectTitle")
				{
					Where = string.Format("ID='{0}'", ReferencedFragmentID)
				};
				request.Load();
				DataTable table = request.DataSet.Tables[0];

				// Exactly one match is required; zero or several rows both give null, which
				// InitReferencedRow treats as no reference.
				if (table.Rows.Count == 1)
				{
					return table.Rows[0];
				}
				else
					return null;
			}
			else
				return null;
		}

		#endregion

	}
}
