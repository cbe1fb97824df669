/*
 * Renders an editable list of search conditions (attribute, comparer, value) for one object class
 * and turns them into a where clause. On load, the keyword-search setting is resolved first.
 * PrepareConditions then rebuilds conditionRows from the first source that applies: a saved state
 * in the user profile, the hidden fields posted by the previous render, or the key columns of the
 * grid layout. It also fills the attribute and comparer popup menus and builds three JavaScript
 * object literals that describe the attribute items. OnPreRender renders the rows two per table
 * row and registers the client variables the page scripts read, and BuildKeywordLikeClause joins
 * the per-row clauses from GridLayoutManager with the chosen And/Or operator. Most settings live
 * in ViewState so they survive postbacks, while conditionRows and the change flags exist only for
 * one request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebNavigator;
using log4net;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Common.Json;
using Newtonsoft.Json;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.DatePicker;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Logic.UserProfile;
using talnerex.SPS.WebUI.Components.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
	public class SearchArea : BaseUserControl
	{
		/// <summary>
		/// Attribute tag of the free-text keyword row. It is used as a menu item tag and as the
		/// marker for removing keyword entries from saved state, and LoadConditionRows maps a
		/// posted empty tag to it.
		/// </summary>
		internal const string KeywordCriteriaKey = "$SearchKeyword$";

		/// <summary>
		/// Compared with the integer value of a search attribute's type; on a match the column's
		/// forced type is used in the type map, and PrepareCompareSign picks the comparer from
		/// IsBoolean alone.
		/// </summary>
		private const int ExpressionAttributeType = 200;

		private static readonly ILog _log = LoggerManager.GetLogger();

		protected BasePopupMenu attributePopupMenu;

		protected BasePopupMenu ComparerPopupMenu;

		protected HtmlGenericControl linkSpan;

		protected RadioButtonList rblUseOrOperator;

		public LinkButton RunSearch;

		protected HtmlTable tableSearchArea;

		protected DatePicker.DatePicker DateControl;

		/// <summary>
		/// Maps the MD5 hex of an expression column name (including its leading "=") back to that
		/// full name; FillHashASQL fills it and PrepareCookiesKeyValueList reads it.
		/// </summary>
		private readonly Hashtable _hashInternalColumn = new Hashtable();

		/// <summary>
		/// Rows for the current request. PrepareConditions clears them, and so do the ObjectClassID
		/// and ObjectClassName setters when the class changes; OnPreRender renders them and
		/// BuildKeywordLikeClause reads them.
		/// </summary>
		private readonly List<SearchAreaConditionRow> conditionRows = new List<SearchAreaConditionRow>();

		private bool _showAdditionalConditionPanel = true;

		protected const string AND = "And";

		/// <summary>
		/// Sent to the client as the global variable `delimiter`.
		/// </summary>
		protected const char DELIMITER = '|';

		protected const string OR = "Or";

		/// <summary>
		/// Plain field, not ViewState, so it is true only when the GridLayoutID setter received a
		/// different value during this request.
		/// </summary>
		private bool _isGridLayoutIDChanged;

		/// <summary>
		/// Set by the ObjectClassID setter during this request only. Together with the layout flag
		/// it makes PrepareConditions ignore posted rows, and it lets saved state be read on a
		/// postback.
		/// </summary>
		private bool _isObjectClassIDChanged;

		/// <summary>
		/// Computed in Page_Load before PrepareConditions; anything that reads it earlier in the
		/// request sees false.
		/// </summary>
		private bool _keywordSearchDisabled;

		/// <summary>
		/// An empty key with an empty value means not yet resolved; DefaultSearchConditionAttribute
		/// fills it on first read.
		/// </summary>
		private KeyValuePair<string, string> _defaultSearchConditionAttribute = new KeyValuePair<string, string>("", "");

		/// <summary>
		/// When false, GetSearchingRows adds nothing and returns 0; PrepareConditions sets it to
		/// false when the layout yields no rows.
		/// </summary>
		public bool UseKeyGridLayout = true;
		/// <summary>
		/// Cached only in a field, so it is resolved once per request. The result depends on
		/// _keywordSearchDisabled and _schemaAttributes, so it should be read after Page_Load.
		/// </summary>
		public KeyValuePair<string, string> DefaultSearchConditionAttribute
		{
			get
			{
				if (string.IsNullOrEmpty(this._defaultSearchConditionAttribute.Key) && string.IsNullOrEmpty(this._defaultSearchConditionAttribute.Value))
				{
					this._defaultSearchConditionAttribute = this.GetFirstSearchAttribute();
				}
				return this._defaultSearchConditionAttribute;
			}
		}

		public List<SearchAreaConditionRow> Conditions
		{
			get
			{
				return this.conditionRows;
			}
		}

		public int CriteriasCount
		{
			get
			{
				return this.conditionRows.Count;
			}
		}

		/// <summary>
		/// Must equal the "TimeStamp" entry of the saved state for that state to be restored. An
		/// empty value disables restoring, and the same value is passed to the client save
		/// function.
		/// </summary>
		public string TimeStamp
		{
			get
			{
				return (base.ViewState["_timeStamp"] ?? string.Empty) as string;
			}
			set
			{
				base.ViewState["_timeStamp"] = value;
			}
		}

		public Guid UniqueBindingId { get; set; }

		/// <summary>
		/// Passed to the pickup lookup and the clause builder; Guid.Empty when unset.
		/// </summary>
		public Guid TabulatorId
		{
			get
			{
				if (base.ViewState["TabulatorID"] != null)
					return (Guid)base.ViewState["TabulatorID"];
				else
					return Guid.Empty;
			}
			set
			{
				base.ViewState["TabulatorID"] = value;
			}
		}

		public List<string> AllowedTypes
		{
			get
			{
				var allowedTypes = ViewState["AllowedTypes"];
				if (allowedTypes == null)
				{
					// Assigning through the property stores the new list in ViewState, so items
					// added to the returned list persist with the same instance.
					allowedTypes = AllowedTypes = new List<string>();
				}

				return (List<string>)allowedTypes;
			}
			set
			{
				ViewState["AllowedTypes"] = value;
			}
		}

		/// <summary>
		/// The getter reads the radio selection ("1" means Or). The setter keeps the ViewState
		/// operator and the radio list in step, e.g. true gives "Or" and selects "1".
		/// </summary>
		public bool UseOrOperator
		{
			get
			{
				return ((rblUseOrOperator.SelectedValue == "0" ? 0 : 1) != 0);
			}
			set
			{
				this.LogicalConcatenationOperator = value ? OR : AND;
				this.rblUseOrOperator.SelectedValue = value ? "1" : "0";
			}
		}

		public bool ShowAdditionalConditionPanel
		{
			get
			{
				return this._showAdditionalConditionPanel;
			}
			set
			{
				this._showAdditionalConditionPanel = value;
			}
		}

		public bool ShowOrAndOperatorCriteria
		{
			get
			{
				return ((rblUseOrOperator.Attributes["display"] == "display" ? 1 : 0) != 0);
			}
			// Writes the CSS display style; "none" hides the And/Or radio list.
			set
			{
				rblUseOrOperator.Style["display"] = value ? "display" : "none";
			}
		}

		/// <summary>
		/// Stored in ViewState under this control's ClientID. The first read writes the default
		/// true; setting it also shows or hides the add-condition link span.
		/// </summary>
		public bool UseAddNewConditionRow
		{
			get
			{
				if (base.ViewState[this.ClientID] == null) base.ViewState[this.ClientID] = true;
				return Convert.ToBoolean(base.ViewState[this.ClientID]);
			}
			set
			{
				base.ViewState[this.ClientID] = value;
				this.linkSpan.Style["display"] = value ? "display" : "none";
			}
		}

		public Guid GridLayoutID
		{
			get
			{
				if (base.ViewState["GridLayoutID"] != null)
					return (Guid)base.ViewState["GridLayoutID"];
				else
					return Guid.Empty;
			}
			set
			{
				// An unset ViewState entry counts as Guid.Empty, so assigning Guid.Empty on first
				// use does not raise the flag. The database lookups in
				// CheckKeywordSearchDisabledSettings and GetSearchingRowByClassID assign this
				// property, so a first resolution from empty does raise it.
				if ((Guid)(base.ViewState["GridLayoutID"] ?? Guid.Empty) != value)
				{
					this._isGridLayoutIDChanged = true;
				}
				base.ViewState["GridLayoutID"] = value;
			}
		}

		public Guid ObjectClassID
		{
			get
			{
				if (base.ViewState["ObjectclassID"] != null)
					return (Guid)base.ViewState["ObjectclassID"];
				else
					return Guid.Empty;
			}
			set
			{
				// Guid.Empty is rejected with InvalidExpressionException.
				if (value == Guid.Empty) throw new InvalidExpressionException();

				// On a class change the rows and attribute menu items are dropped so that
				// PrepareConditions rebuilds both for the new class.
				if (this.ObjectClassID != value)
				{
					this.conditionRows.Clear();
					this.attributePopupMenu.Items.Clear();
				}

				if ((Guid)(base.ViewState["ObjectclassID"] ?? Guid.Empty) != value)
				{
					this._isObjectClassIDChanged = true;
				}

				base.ViewState["ObjectclassID"] = value;
			}
		}

		public Guid ObjectTypeID
		{
			get
			{
				return base.ViewState["ObjectTypeID"] == null ? Guid.Empty : (Guid)base.ViewState["ObjectTypeID"];
			}
			set
			{
				base.ViewState["ObjectTypeID"] = value;
			}
		}

		public string ObjectClassName
		{
			get
			{
				// Derived from ObjectClassID on each read through the schema reader; null when no
				// class is set.
				if (ObjectClassID == Guid.Empty) return null;
				else
					return SPSDataEngineSchemaReader.ClassGetNameFromID(ObjectClassID);
			}
			set
			{
				// Null or empty names are rejected. A different name clears the rows, and the ID
				// lookup then goes through the ObjectClassID setter, which rejects Guid.Empty.
				if (value == null || value.Length == 0) throw new InvalidExpressionException();
				if (string.CompareOrdinal(this.ObjectClassName, value) != 0)
				{
					this.conditionRows.Clear();
				}
				this.ObjectClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(value);
			}
		}
		/// <summary>
		/// Holds "And" or "Or" and is inserted between clauses. It stays empty until Page_Load
		/// defaults it to And.
		/// </summary>
		protected string LogicalConcatenationOperator
		{
			get
			{
				if (base.ViewState["LogicalConcatenationOperator"] != null)
					return (string)base.ViewState["LogicalConcatenationOperator"];
				else
					return string.Empty;
			}
			set
			{
				base.ViewState["LogicalConcatenationOperator"] = value;
			}
		}

		/// <summary>
		/// JavaScript object literal text built by LoadAttributePopupMenu. That method runs only
		/// while the menu is empty, so these ViewState copies let OnPreRender register the maps on
		/// requests that skip it.
		/// </summary>
		private string AttrTypeItemsArrayScript
		{
			get
			{
				return (string)(ViewState["AttrTypeItemsArrayScript"] ?? string.Empty);
			}
			set
			{
				ViewState["AttrTypeItemsArrayScript"] = value;
			}
		}

		private string PopupItemsArrayScript
		{
			get
			{
				if (base.ViewState["PopupItemsArrayScript"] != null)
					return (string)base.ViewState["PopupItemsArrayScript"];
				else
					return string.Empty;
			}
			set
			{
				base.ViewState["PopupItemsArrayScript"] = value;
			}
		}

		private string PickupItemsArrayScript
		{
			get
			{
				if (base.ViewState["PickupItemsArrayScript"] != null)
					return (string)base.ViewState["PickupItemsArrayScript"];
				else
					return string.Empty;
			}
			set
			{
				base.ViewState["PickupItemsArrayScript"] = value;
			}
		}

		/// <summary>
		/// Loaded by PrepareConditions and passed to every IsExpressionEnableSearch call; null
		/// before that.
		/// </summary>
		private SPSReaderAttributeCollection _schemaAttributes;

		/// <summary>
		/// In GetSearchingRows, true adds the keyword row whatever the layout says and skips the
		/// key columns.
		/// </summary>
		[Description("Show only keyword textbox")]
		public bool ShowOnlyKeywordTextbox
		{
			get
			{
				if (base.ViewState["ShowOnlyKeywordTextbox"] == null)
					return false;
				else
					return (bool)base.ViewState["ShowOnlyKeywordTextbox"];
			}
			set
			{
				base.ViewState["ShowOnlyKeywordTextbox"] = value;
			}
		}

		/// <summary>
		/// Initial value of the keyword row when it is generated from the layout or restored from
		/// saved state.
		/// </summary>
		[Description("Show only keyword textbox")]
		public string KeywordDefaultValue
		{
			get
			{
				if (base.ViewState["KeywordDefaultValue"] == null)
					return string.Empty;
				else
					return (string)base.ViewState["KeywordDefaultValue"];
			}
			set
			{
				base.ViewState["KeywordDefaultValue"] = value;
			}
		}
		private void Page_Load(object sender, EventArgs e)
		{
			// The radio items and the button text are created only once, because the list keeps
			// its items across postbacks.
			if (this.rblUseOrOperator.Items.Count == 0)
			{
				ListItem radioItemAnd = new ListItem(this.GetPageString("SearchArea.RadioButton.AND"), "0");
				this.rblUseOrOperator.Items.Add(radioItemAnd);

				ListItem radioItemOr = new ListItem(this.GetPageString("SearchArea.RadioButton.OR"), "1");
				this.rblUseOrOperator.Items.Add(radioItemOr);
				this.rblUseOrOperator.Items[0].Selected = true;

				this.RunSearch.Text = GetPageString("SearchArea.Button.RunSearch");
			}
			DateControl.OnClientDateChanged = "DatePickerOnDateChanged";
			DateControl.OnClientKeyPress = "DatePickerOnKeyPress";
			// Checked after the radio list exists and before any schema or layout lookup, all of
			// which need a class.
			if (this.ObjectClassID == Guid.Empty)
			{
				throw new Exception("SearchArea control must be initialized with valid ObjectClassID.");
			}
			// Defaults the operator before PrepareConditions, which may override it from saved
			// state.
			if (this.LogicalConcatenationOperator == null || LogicalConcatenationOperator.Length == 0) LogicalConcatenationOperator = SearchArea.AND;
			// Must run before PrepareConditions, because restoring saved state, reading posted
			// rows and building the menus all depend on it.
			_keywordSearchDisabled = CheckKeywordSearchDisabledSettings();
			this.PrepareConditions();
		}

		/// <summary>
		/// Returns true when the global setting disables keyword search. Otherwise it resolves the
		/// grid layout for the class and returns true only when the layout's first info row has
		/// IsDefaultKeyword equal to 0; with no layout or no info row it returns false.
		/// </summary>
		private bool CheckKeywordSearchDisabledSettings()
		{
			bool settingsIsDisabled = Provider.Settings.GetBoolean("talnerex.SPS.Console-disableKeywordSearch", false);
			if (settingsIsDisabled)
				return true;

			bool useGridSettings = false;
			if (GridLayoutID == Guid.Empty && ObjectClassID != Guid.Empty)
			{
				// Assigning GridLayoutID here persists the resolved layout in ViewState for later
				// requests.
				using (DbConnect dbConnect = new DbConnect())
				{
					GridLayoutID = dbConnect.GetContentGridLayoutIDByClassID(ObjectClassID);
				}
			}

			if (GridLayoutID != Guid.Empty)
			{
				var gridBase = GridLayoutManager.GetGridLayoutBaseByGridLayoutID(this.GridLayoutID);
				if (gridBase.ContentGridLayoutBaseInfo.Rows.Count > 0)
				{
					var keywordSearchRow = gridBase.ContentGridLayoutBaseInfo.Rows[0] as ContentGridLayoutBase.ContentGridLayoutBaseInfoRow;
					if (keywordSearchRow != null)
					{
						useGridSettings = keywordSearchRow.IsDefaultKeyword == 0;
					}
				}
			}

			return useGridSettings;
		}

		/// <summary>
		/// Rows come from the first source that applies. Saved user-profile state is tried first.
		/// Posted hidden fields are used only on an unchanged class and layout and when the field
		/// for row 0 was posted. Otherwise rows are generated from the layout's key columns. If the
		/// layout gives no rows, the key-layout path is switched off and the add-condition link is
		/// shown.
		/// </summary>
		private void PrepareConditions()
		{
			this.conditionRows.Clear();
			_schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassID);

			if (!CheckSearchAreaCookies(this.UniqueBindingId, this.TimeStamp, this.ClientID))
			{
				if (!_isGridLayoutIDChanged && !_isObjectClassIDChanged && Request.Form[ClientID + "_Row0Attribute"] != null)
				{
					this.LoadConditionRows();
				}
				else
				{
					if (GetSearchingRowByGridLayoutID(GridLayoutID) == 0)
					{
						this.UseKeyGridLayout = false;
						this.UseAddNewConditionRow = true;
					}
				}
			}

			//prepare menu of attributes
			if (attributePopupMenu.Items.Count == 0)
				LoadAttributePopupMenu();

			//prepare menu of comparer
			if (ComparerPopupMenu.Items.Count == 0)
				LoadComparerPopupMenu();

		}

		private void rblUseOrOperator_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.rblUseOrOperator.SelectedValue == "1")
			{
				this.LogicalConcatenationOperator = OR;
			}
			else
			{
				this.LogicalConcatenationOperator = AND;
			}
		}
		/// <summary>
		/// Each item tag is the integer value of the comparer as text, and its text is the image
		/// HTML from GetComparerSign; items are added in the order Less, LessEqual, Equal,
		/// MoreEqual, More, NotEqual, NotLike, Like.
		/// </summary>
		private void LoadComparerPopupMenu()
		{
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.Less).ToString(), this.GetComparerSign(ComparerOperation.Less));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.LessEqual).ToString(), this.GetComparerSign(ComparerOperation.LessEqual));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.Equal).ToString(), this.GetComparerSign(ComparerOperation.Equal));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.MoreEqual).ToString(), this.GetComparerSign(ComparerOperation.MoreEqual));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.More).ToString(), this.GetComparerSign(ComparerOperation.More));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.NotEqual).ToString(), this.GetComparerSign(ComparerOperation.NotEqual));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.NotLike).ToString(), this.GetComparerSign(ComparerOperation.NotLike));
			this.AddMenuItemToComparerMenu(((int)ComparerOperation.Like).ToString(), this.GetComparerSign(ComparerOperation.Like));
		}

		/// <summary>
		/// Adds the keyword item when keyword search is enabled, then one item per visible,
		/// searchable layout column sorted by display name, then a separator and the delete item.
		/// For each column item it appends an entry to three client maps keyed by the menu client
		/// id without underscores plus the item id: the popup map holds the boolean flag, the type
		/// map the numeric attribute type, and the pickup map the pickup flag. The keyword,
		/// separator and delete items have no map entries.
		/// </summary>
		protected void LoadAttributePopupMenu()
		{
			if (!_keywordSearchDisabled)
			{
				this.AddMenuItemToAttributesMenu(SearchArea.KeywordCriteriaKey, this.GetPageString("Text0"));
			}
			ContentGridColumnSorting columns;
			if (GridLayoutID != Guid.Empty)
			{
				columns = GridLayoutManager.GetColumns(this.ObjectClassID, this.GridLayoutID);
			}

			else
			{
				columns = GridLayoutManager.GetColumns(this.ObjectClassID);
			}

			bool isTheFirstMenuItem = true;
			// Entries after the first are preceded by a comma, e.g. two columns give `var
			// arrPopupItemsInfo = {"<menu><id1>":false,"<menu><id2>":true};`.
			string _tempPopupMenuItems = "var arrPopupItemsInfo = {";
			string _tempPickupMenuItems = "var arrPickupItemsInfo = {";
			string _tempAttrTypeMenuItems = "var arrAttrTypeItemsInfo = {";

			foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in columns.ContentGridColumnPosition.Select(null, "DisplayColumnName"))
			{
				// Columns whose DisplayColumn value is 0 are hidden in the layout and get no menu
				// item.
				if (row.Table.Columns.Contains("DisplayColumn") && row["DisplayColumn"] != null && (int)row["DisplayColumn"] == 0)
				{
					continue;
				}
				string internalColumnName = row.InternalColumnName;
				SearchAttributeInfo attrInfo = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, internalColumnName, this._schemaAttributes);

				if (!attrInfo.IsSearchAttribute)
				{
					continue;
				}
				// The leading "=" of an expression column is stripped for the tag; GetPickupText
				// adds it back when a lookup by plain name fails.
				if (internalColumnName.StartsWith(@"="))
				{
					internalColumnName = internalColumnName.Substring(1);
				}

				Item newItem = this.AddMenuItemToAttributesMenu(internalColumnName, row.DisplayColumnName);
				if (isTheFirstMenuItem)
					isTheFirstMenuItem = false;
				else
				{
					_tempPopupMenuItems += ",";
					_tempPickupMenuItems += ",";
					_tempAttrTypeMenuItems += ",";
				}
				_tempPopupMenuItems += "\"";
				_tempPopupMenuItems += this.attributePopupMenu.ClientID.Replace("_", "");
				_tempPopupMenuItems += newItem.GetIdString();
				_tempPopupMenuItems += "\":";

				_tempAttrTypeMenuItems += "\"";
				_tempAttrTypeMenuItems += this.attributePopupMenu.ClientID.Replace("_", "");
				_tempAttrTypeMenuItems += newItem.GetIdString();
				_tempAttrTypeMenuItems += "\":";
				// When the attribute type equals ExpressionAttributeType, the column's forced type
				// is written instead, or "0" when it has none.
				_tempAttrTypeMenuItems += (int)attrInfo.AttributeType == ExpressionAttributeType ? (row.IsForcedTypeNull() ? "0" : (row.ForcedType.ToString())) : ((int)attrInfo.AttributeType).ToString();

				_tempPickupMenuItems += "\"";
				_tempPickupMenuItems += this.attributePopupMenu.ClientID.Replace("_", "");
				_tempPickupMenuItems += newItem.GetIdString();
				_tempPickupMenuItems += "\":";
				// True for Boolean attributes, or when the column's forced type prints as "9";
				// false otherwise.
				_tempPopupMenuItems += attrInfo.AttributeType == AttributeType.Boolean ? "true" : (row.IsForcedTypeNull() ? "false" : (row.ForcedType.ToString() == "9" ? "true" : "false"));
				bool isPickup = false;
				// An attribute with an active pickup counts as pickup, except State and Reason of
				// SPSCommonClassBase.
				if (attrInfo.SPSAttribute != null && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Active && (attrInfo.SPSAttribute.BelongsToClass != "SPSCommonClassBase" ||
					(attrInfo.SPSAttribute.BelongsToClass == "SPSCommonClassBase" && attrInfo.SPSAttribute.Name != "State" && attrInfo.SPSAttribute.Name != "Reason")))
				{
					isPickup = true;
				}

				// State or Reason with an active pickup still becomes pickup when any type that
				// uses the class has non-empty "StateGroup" meta info.
				if (attrInfo.SPSAttribute != null && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Active && (attrInfo.SPSAttribute.Name == "State" || attrInfo.SPSAttribute.Name == "Reason"))
				{
					Guid[] types = SPSDataEngineSchemaReader.ClassUsedInTypes(this.ObjectClassID);
					foreach (Guid typeId in types)
					{
						if (!string.IsNullOrEmpty(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "StateGroup")))
						{
							isPickup = true;
							break;
						}
					}
				}
				// bool.ToString gives "True" or "False", and lowering it yields the JavaScript
				// literals true or false.
				_tempPickupMenuItems += isPickup.ToString().ToLower();
			}
			_tempAttrTypeMenuItems += "};";
			_tempPopupMenuItems += "};";
			_tempPickupMenuItems += "};";
			AttrTypeItemsArrayScript = _tempAttrTypeMenuItems;
			PopupItemsArrayScript = _tempPopupMenuItems;
			PickupItemsArrayScript = _tempPickupMenuItems;

			this.AddMenuSeparator();

			//This item will be used by the client side to delete search criteria.
			this.AddMenuItemToAttributesMenu("$DeleteSearchCriteria$", this.GetPageString("TextDeleteSearchCriteria"));
		}

		/// <summary>
		/// The text is the display name, or the internal name when that is empty, HTML-encoded
		/// before it is stored.
		/// </summary>
		protected Item AddMenuItemToAttributesMenu(string attributeInternalName, string attributeDisplayName)
		{
			Item newItem = new Item();

			if (attributeDisplayName != null && attributeDisplayName != string.Empty)
				newItem.Text = attributeDisplayName;
			else
				newItem.Text = attributeInternalName;

			newItem.Text = HtmlEncoder.HtmlEncode(newItem.Text);

			this.attributePopupMenu.Items.Add(newItem);

			// Apostrophes in the tag become '^'; both LoadConditionRows overloads turn '^' back
			// into an apostrophe.
			newItem.Tag = attributeInternalName.Replace('\'', '^');

			return newItem;
		}

		private Item AddMenuItemToComparerMenu(string tag, string name)
		{
			Item newItem = new Item { Text = name, CssClass = "ComparerSearchItems", Tag = tag };
			this.ComparerPopupMenu.Items.Add(newItem);
			return newItem;
		}

		protected Item AddMenuSeparator()
		{
			Item newItem = new Item();
			newItem.Separator = true;
			this.attributePopupMenu.Items.Add(newItem);
			return newItem;
		}

		/// <summary>
		/// Event handlers are wired before base.OnInit so that Load reaches Page_Load.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			Ajax.Utility.RegisterTypeForAjax(typeof(AjaxUserProfile));

			this.InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.rblUseOrOperator.SelectedIndexChanged += this.rblUseOrOperator_SelectedIndexChanged;
			this.Load += new EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Builds a one-row table for condition i with three cells: the attribute label with a
		/// hidden field, the comparer image, and the value editor. The hidden field value is
		/// '#'-joined and read back by LoadConditionRows on postback: tag, display text,
		/// IsRemovable, IsChangeable, width, IsBoolean, comparer integer, IsPickup, type integer,
		/// e.g. "Title#Title#False#True#200#False#&lt;comparer&gt;#False#&lt;type&gt;".
		/// </summary>
		private HtmlTable createElementAttributesTable(SearchAreaConditionRow conditionRow, int indx)
		{
			HtmlTable hTbl = new HtmlTable();
			HtmlTableRow hTr = new HtmlTableRow();
			int i = indx;
			hTbl.Style.Add("width", "100%");
			hTbl.Style.Add("TABLE-LAYOUT", "fixed");

			HtmlGenericControl container = new HtmlGenericControl("DIV");
			container.Attributes.Add("name", "SearchAreaLabelKeywordDiv");
			container.Attributes.Add("class", "SearchAreaLabelKeywordDiv");
			container.Attributes.Add("onclick", "TdOnClick(event)");
			container.Attributes.Add("onmouseover", "TdOnmouseover(event)");
			container.Attributes.Add("onmouseout", "TdOnmouseout(event)");
			// Colons are removed from the label because the markup appends its own colon; the
			// label div is rendered to a string and placed before the hidden input.
			container.InnerHtml = String.Format("{0}:&nbsp;", StringHtmlEncodeExtender.HtmlEncode(conditionRow.AttributeDisplayString.Replace(":", string.Empty)));
			var sb = new StringBuilder();
			HtmlTextWriter htmlWriter = new HtmlTextWriter(new StringWriter(sb));
			container.RenderControl(htmlWriter);

			HtmlTableCell hTblCell = new HtmlTableCell();
			hTblCell.InnerHtml =
				String.Format("{11}<INPUT TYPE=HIDDEN NAME=\"{1}_Row{2}Attribute\" ID=\"{1}_Row{2}Attribute\" VALUE=\"{3}#{0}#{4}#{5}#{6}#{7}#{8}#{9}#{10}\"/>",
							 Server.HtmlEncode(conditionRow.AttributeDisplayString.Replace(":", "")), this.ClientID, i, Server.HtmlEncode(conditionRow.AttributeTag),
							 conditionRow.IsRemovable, conditionRow.IsChangeable, Server.HtmlEncode(conditionRow.SearchBoxWidth), conditionRow.IsBoolean, (int)conditionRow.ComparerSign,
							 conditionRow.IsPickup, (int)conditionRow.AttributeType, sb.ToString());
			hTblCell.NoWrap = true;
			// Only changeable rows get the click and hover handlers that open the attribute menu.
			if (conditionRow.IsChangeable)
			{
				hTblCell.Attributes.Add("Class", "SearchKeywordDefault");
				hTblCell.Attributes.Add("OnClick", "TdOnClick(event)");
				hTblCell.Attributes.Add("OnMouseover", "TdOnmouseover(event)");
				hTblCell.Attributes.Add("OnMouseout", "TdOnmouseout(event)");
			}
			hTblCell.Attributes.Add("IsBoolean", conditionRow.IsBoolean ? "true" : "false");
			hTblCell.Attributes.Add("IsPickup", conditionRow.IsPickup ? "true" : "false");
			hTblCell.Attributes.Add("ConditionIndex", i.ToString());
			hTblCell.ID = "attributeTd" + i.ToString();
			hTblCell.Attributes["class"] = "SearchAreaLabelKeywordCell";
			hTr.Cells.Add(hTblCell);

			HtmlTableCell htmlTableCell = new HtmlTableCell();
			htmlTableCell.NoWrap = true;
			htmlTableCell.Attributes.Add("Class", "SearchKeywordDefault");
			htmlTableCell.Attributes.Add("OnClick", "TdComparerOnClick(event)");
			htmlTableCell.Attributes.Add("OnMouseover", "TdOnmouseover(event)");
			htmlTableCell.Attributes.Add("OnMouseout", "TdOnmouseout(event)");
			htmlTableCell.Attributes.Add("align", "center");
			htmlTableCell.Attributes.Add("ConditionIndex", i.ToString());
			htmlTableCell.ID = "attributeComparerTd" + i.ToString();
			htmlTableCell.Style.Add("border-style", "solid");
			htmlTableCell.Style.Add("border-color", "gray");
			htmlTableCell.Style.Add("color", "gray");
			htmlTableCell.Style.Add("border-width", "0");

			htmlTableCell.InnerHtml = this.GetComparerSign(conditionRow.ComparerSign);
			hTr.Cells.Add(htmlTableCell);

			HtmlTableCell hTblCellKeywordValueContainer = new HtmlTableCell();
			hTblCellKeywordValueContainer.Attributes.Add("id", string.Format("{0}_Row{1}Container", ClientID, i));
			// The editor is chosen in this order: boolean select, pickup dropdown, date text box,
			// plain text box. Each is named "<ClientID>_Row<i>Keyword", which LoadConditionRows
			// finds by replacing "Attribute" in the hidden field name.
			if (conditionRow.IsBoolean)
			{
				//Prepare html code to boolean type.
				string htmlCodeBoolValues = string.Format(
					"<SELECT spanTableCssClass='SPSDropDownGreySpanTable' onkeydown=\"checkExprForSearch(this,event);\" NAME=\"{0}_Row{1}Keyword\" ID=\"{0}_Row{1}Keyword\"  style=\"width:100%;height:100%;border-style:none;border-width:0px;\">" +
						"<OPTION VALUE=\"\" {4}></OPTION><OPTION VALUE=\"0\" {2}>{5}</OPTION><OPTION VALUE=\"1\" {3}>{6}</OPTION></SELECT>",
					this.ClientID, i,
					(conditionRow.AttributeValue == "0" ? "SELECTED" : ""),
					(conditionRow.AttributeValue == "1" ? "SELECTED" : ""),
					(conditionRow.AttributeValue == "" ? "SELECTED" : ""),
					this.GetPageString("FALSE"), this.GetPageString("TRUE")
					);
				hTblCellKeywordValueContainer.InnerHtml = htmlCodeBoolValues;
				hTblCellKeywordValueContainer.Attributes["class"] += " SearchAreaKeywordCellBoolean";
			}
			else if (conditionRow.IsPickup)
			{
				// The dropdown is rendered to HTML here because the cell content is set as a
				// string.
				var combo = this.GetSearchPickup(ClientID, ObjectClassID, conditionRow.AttributeTag, conditionRow.AttributeValue, i, this.TabulatorId, AllowedTypes);
				sb = new StringBuilder();
				var htmlComboWriter = new HtmlTextWriter(new StringWriter(sb));
				combo.Attributes.Add("spanTableCssClass", "SPSDropDownGreySpanTable");
				combo.RenderControl(htmlComboWriter);

				hTblCellKeywordValueContainer.InnerHtml = sb.ToString();
				hTblCellKeywordValueContainer.Attributes["class"] += " SearchAreaKeywordCellPickup";
			}
			else if (conditionRow.AttributeType == AttributeType.DateTime)
			{
				// Focusing or clicking the box opens the shared date picker for this field.
				hTblCellKeywordValueContainer.InnerHtml = string.Format(
					"<INPUT  onclick=\"ShowDatePicker(this,'{0}','{0}_Row{1}Keyword');\" onfocus=\"ShowDatePicker(this,'{0}','{0}_Row{1}Keyword');\" TYPE=\"TEXT\" NAME=\"{0}_Row{1}Keyword\" ID=\"{0}_Row{1}Keyword\"  VALUE=\"{2}\" class=\"{3}\" onkeydown=\"checkExprForSearch(this,event);\"/>",
					ClientID, i, Server.HtmlEncode(conditionRow.AttributeValue), "SearchAreaKeywordTextBox");

				hTblCellKeywordValueContainer.Attributes["class"] += " SearchAreaKeywordCellDefault";
			}
			else
			{
				hTblCellKeywordValueContainer.InnerHtml = string.Format(
					"<INPUT  TYPE=\"TEXT\" NAME=\"{0}_Row{1}Keyword\" ID=\"{0}_Row{1}Keyword\"  VALUE=\"{2}\" class=\"{3}\" onkeydown=\"checkExprForSearch(this,event);\"/>",
					ClientID, i, Server.HtmlEncode(conditionRow.AttributeValue), "SearchAreaKeywordTextBox");

				hTblCellKeywordValueContainer.Attributes["class"] += " SearchAreaKeywordCellDefault";
			}


			hTblCellKeywordValueContainer.Attributes["class"] += " SearchAreaKeywordCellGeneral";
			hTr.VAlign = "center";
			hTr.Cells.Add(hTblCellKeywordValueContainer);
			hTbl.Rows.Add(hTr);
			return hTbl;
		}

		/// <summary>
		/// Builds a dropdown whose first item is empty, followed by one item per row of the pickup
		/// table: text from the MetaInfo column and value from the PickupAttribute column. A null
		/// table leaves only the empty item.
		/// </summary>
		private DropDownList GetSearchPickup(string clientID, Guid objectClassID, string attrExpression, string attrValue, int rowCount, Guid tabulatorId, List<string> allowedTypes)
		{
			SPSReaderAttributeCollection classAttrs = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID);
			string idCombo = string.Format("{0}_Row{1}Keyword", clientID, rowCount);
			DropDownList combo = new DropDownList();
			combo.Attributes.Add("onkeydown", "checkExprForSearch(this,event)");

			combo.Attributes.Add("NAME", idCombo);
			combo.ID = idCombo;
			combo.Style.Value = "width:100%;border-style:none;border-width:0px;";
			combo.Items.Add(new ListItem(string.Empty, string.Empty));

			SearchPickupInfo tableInfo = SearchAreaService.GetPickupTable(objectClassID, attrExpression, classAttrs, tabulatorId, allowedTypes.ToArray());
			if (tableInfo != null)
			{
				foreach (DataRow row in tableInfo.PickupTable.Rows)
				{
					string value = row[tableInfo.PickupAttribute].ToString();
					ListItem item = new ListItem(row[tableInfo.MetaInfo].ToString(), value);
					combo.Items.Add(item);
					// The stored value is matched case-insensitively, so "ab" selects an item with
					// value "AB".
					if (!string.IsNullOrEmpty(attrValue) && value.ToUpper() == attrValue.ToUpper())
					{
						item.Selected = true;
					}
				}
			}
			return combo;
		}

		/// <summary>
		/// Rebuilds rows from the hidden fields of the previous render, in Request.Form key order.
		/// Fields 0 to 5 are always read; the comparer, pickup flag and type are read only when
		/// present and non-empty.
		/// </summary>
		private void LoadConditionRows()
		{
			// Matches names of the form "<ClientID>_Row<n>Attribute"; the null check skips form
			// entries without a name.
			var conditionsRowKeys = Request.Form.AllKeys.Where(k => k != null && k.StartsWith(this.ClientID + "_Row") && k.EndsWith("Attribute"));
			foreach (string Key in conditionsRowKeys)
			{
				SearchAreaConditionRow conditionRow = new SearchAreaConditionRow();
				string[] attributesValuesPairs = Request.Form[Key].Split('#');
				// An empty tag stands for the keyword row, which is dropped when keyword search is
				// disabled.
				if (string.IsNullOrEmpty(attributesValuesPairs[0]) && this._keywordSearchDisabled)
				{
					continue;
				}
				conditionRow.AttributeTag = string.IsNullOrEmpty(attributesValuesPairs[0]) ? KeywordCriteriaKey : attributesValuesPairs[0].Replace('^', '\'');
				conditionRow.AttributeDisplayString = attributesValuesPairs[1].Replace(":", string.Empty);
				conditionRow.IsRemovable = Convert.ToBoolean(attributesValuesPairs[2]);
				conditionRow.IsChangeable = Convert.ToBoolean(attributesValuesPairs[3]);
				conditionRow.SearchBoxWidth = attributesValuesPairs[4];
				conditionRow.IsBoolean = Convert.ToBoolean(attributesValuesPairs[5]);
				// Enum.Parse accepts the integer text written by createElementAttributesTable.
				if (attributesValuesPairs.Length > 6 && !string.IsNullOrEmpty(attributesValuesPairs[6])) conditionRow.ComparerSign = (ComparerOperation)Enum.Parse(typeof(ComparerOperation), attributesValuesPairs[6], true);
				if (attributesValuesPairs.Length > 7 && !string.IsNullOrEmpty(attributesValuesPairs[7])) conditionRow.IsPickup = Convert.ToBoolean(attributesValuesPairs[7]);
				if (attributesValuesPairs.Length > 8 && !string.IsNullOrEmpty(attributesValuesPairs[8])) conditionRow.AttributeType = (AttributeType)Enum.Parse(typeof(AttributeType), attributesValuesPairs[8], true);

				string keywordKey = Key.Replace("Attribute", "Keyword");
				// A keyword field that was not posted gives an empty value.
				conditionRow.AttributeValue = Request.Form.AllKeys.Contains(keywordKey) ? Request.Form[keywordKey] : string.Empty;

				this.conditionRows.Add(conditionRow);
			}
		}

		/// <summary>
		/// Maps internal column names, without a leading "=", to their display names; later rows
		/// with the same key overwrite earlier ones.
		/// </summary>
		private Hashtable PrepareHashDisplayNames()
		{
			var mdInternalDisplayColumn = new Hashtable();
			var classAttrs = SPSDataEngineSchemaReader.ClassAttributeCollection(this.ObjectClassID);
			ContentGridColumnSorting columns;
			if (GridLayoutID == Guid.Empty)
				columns = GridLayoutManager.GetColumns(ObjectClassID);
			else
                columns = GridLayoutManager.GetColumns(ObjectClassID, GridLayoutID, classAttrs);

			foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in columns.ContentGridColumnPosition.Rows)
			{
				if (row.InternalColumnName.StartsWith("="))
				{
					mdInternalDisplayColumn[row.InternalColumnName.Substring(1)] = row.DisplayColumnName;
				}
				else
				{
					mdInternalDisplayColumn[row.InternalColumnName] = row.DisplayColumnName;
				}
			}

			return mdInternalDisplayColumn;
		}

		/// <summary>
		/// Rebuilds rows from saved state in the key order of the SortedList. Missing trailing
		/// fields default to removable true, changeable false, width "200", boolean false and
		/// pickup false; comparer and type keep the row defaults. A keyword entry takes its label
		/// and value from this control, and later fields still override, so field 6 can replace
		/// Like.
		/// </summary>
		private void LoadConditionRows(SortedList list)
		{
			Hashtable mdInternalDisplayColumn = this.PrepareHashDisplayNames();
			foreach (string Key in list.Keys)
			{
				var keyString = list[Key] as string;
				// Entries removed earlier or saved empty are skipped.
				if (string.IsNullOrEmpty(keyString))
				{
					continue;
				}
				SearchAreaConditionRow conditionRow = new SearchAreaConditionRow();
				string[] values = keyString.Split('#');
				if (values.Length == 0)
					continue;
				if (string.IsNullOrEmpty(values[0]))
				{
					continue;
				}
				if (values[0] == KeywordCriteriaKey)
				{
					conditionRow.AttributeTag = KeywordCriteriaKey;
					conditionRow.AttributeDisplayString = GetPageString("Lable.Keyword");
					conditionRow.AttributeValue = KeywordDefaultValue;
					conditionRow.ComparerSign = ComparerOperation.Like;
				}
				else
				{
					// The display name comes from the current layout when the raw tag is one of
					// its columns, otherwise from the saved field 1.
					if (mdInternalDisplayColumn.ContainsKey(values[0]))
					{
						conditionRow.AttributeTag = values[0].Replace('^', '\'');
						conditionRow.AttributeDisplayString = mdInternalDisplayColumn[values[0]] as string;
					}
					else
					{
						conditionRow.AttributeTag = values[0].Replace('^', '\'');
						conditionRow.AttributeDisplayString = values[1];
					}
				}
				if (values.Length > 2)
				{
					conditionRow.IsRemovable = Convert.ToBoolean(values[2]);
				}
				else
				{
					conditionRow.IsRemovable = true;
				}
				if (values.Length > 3)
				{
					conditionRow.IsChangeable = Convert.ToBoolean(values[3]);
				}
				else
				{
					conditionRow.IsChangeable = false;
				}
				if (values.Length > 4)
				{
					conditionRow.SearchBoxWidth = values[4];
				}
				else
				{
					conditionRow.SearchBoxWidth = "200";
				}
				if (values.Length > 5)
				{
					conditionRow.IsBoolean = Convert.ToBoolean(values[5]);
				}
				else
				{
					conditionRow.IsBoolean = false;
				}
				if (values.Length > 6)
				{
					conditionRow.ComparerSign = (ComparerOperation)Enum.Parse(typeof(ComparerOperation), values[6], true);
				}
				if (values.Length > 7)
				{
					conditionRow.IsPickup = Convert.ToBoolean(values[7]);
				}
				else
				{
					conditionRow.IsPickup = false;
				}
				if (values.Length > 8)
				{
					conditionRow.AttributeType = (AttributeType)Enum.Parse(typeof(AttributeType), values[8], true);
				}

				this.conditionRows.Add(conditionRow);
			}
		}

		/// <summary>
		/// Joins each row's clause with the operator. The operator is added before a row only when
		/// it is not the first row, has a value and the clause so far is non-empty. Example with
		/// And: A="x", B="", C="y" gives "&lt;A&gt; And &lt;C&gt;", because B has no value and adds
		/// nothing.
		/// </summary>
		public string BuildKeywordLikeClause()
		{
			var whereClause = string.Empty;
			bool isFirstRecord = true;
			List<string> scopeSearchKeywords = null;
			foreach (var conditionRow in this.conditionRows)
			{
				if (!isFirstRecord)
				{
					if (!string.IsNullOrEmpty(conditionRow.AttributeValue))
						if (whereClause != "")
							whereClause = whereClause + " " + LogicalConcatenationOperator + " ";
				}
				else
					isFirstRecord = false;
				// The value passed to the clause builder, which may be reformatted or replaced
				// with pickup text below.
				string attributeValue = conditionRow.AttributeValue;
				DateTime date;

				// A parsable date is reformatted with DateTime.ToString(), i.e. the current
				// culture's format; unparsable text is passed as typed.
				if (conditionRow.AttributeType == AttributeType.DateTime && DateTime.TryParse(conditionRow.AttributeValue, out date))
				{
					attributeValue = date.ToString();
				}
				
				if (conditionRow.AttributeTag != KeywordCriteriaKey)
				{
					if (conditionRow.AttributeValue != "")
					{
						// '$' in the tag becomes an apostrophe in the attribute expression.
						string attributeExpression = conditionRow.AttributeTag.Replace('$', '\'');
						if (conditionRow.IsPickup)
						{
							attributeValue = this.GetPickupText(conditionRow, attributeValue);
						}

						// The comparer is passed by reference and may be changed by the clause
						// builder. An empty result takes back the operator added for this row, or
						// otherwise resets isFirstRecord so the next row's operator is not prefixed.
						string whereItem = GridLayoutManager.BuildKeywordLikeClause(this.ObjectClassID, GridLayoutID, this.TabulatorId, attributeValue, attributeExpression, ref conditionRow.ComparerSign, AllowedTypes.ToArray());
						if (!string.IsNullOrEmpty(whereItem))
							whereClause += whereItem;
						else
						{
							string separator = " " + LogicalConcatenationOperator + " ";
							if (whereClause.EndsWith(separator))
								whereClause = whereClause.Substring(0, whereClause.Length - separator.Length);
							else
								isFirstRecord = true;
						}
					}
				}
				else
				{
					// The scope, the tags of all non-keyword rows, is built once per call even
					// when there are several keyword rows.
					if (scopeSearchKeywords == null)
					{
						scopeSearchKeywords = new List<string>();
						this.PrepareScopeKeywords(ref scopeSearchKeywords);
					}
					// The scope is passed only when the keyword value is empty and other rows
					// exist; a non-empty keyword is passed with a null scope.
					List<string> scopeAttributes = (scopeSearchKeywords.Count == 0) ? null : scopeSearchKeywords;
					if (!string.IsNullOrEmpty(conditionRow.AttributeValue))
					{
						scopeAttributes = null;
					}
					if (conditionRow.IsPickup)
					{
						attributeValue = this.GetPickupText(conditionRow, attributeValue);
					}



					// A keyword that matches no column takes back the operator added for this row.
					string keywordItem = GridLayoutManager.BuildKeywordLikeClause(this.ObjectClassID, GridLayoutID, attributeValue, scopeAttributes, ref conditionRow.ComparerSign);
					if (string.IsNullOrEmpty(keywordItem) && whereClause.EndsWith(" " + LogicalConcatenationOperator + " "))
						whereClause = whereClause.Substring(0, whereClause.Length - LogicalConcatenationOperator.Length - 2);
					else
						whereClause += keywordItem;
				}
			}
			return whereClause;
		}

		/// <summary>
		/// Turns a stored pickup key into its display text for the clause builder. Returns the
		/// value unchanged when the row has no value, the attribute is not searchable, the rule
		/// does not apply, the row value is not a long, or the lookup does not return exactly one
		/// item.
		/// </summary>
		private string GetPickupText(SearchAreaConditionRow row, string value)
		{
			if (string.IsNullOrEmpty(row.AttributeValue))
				return value;
			SearchAttributeInfo classAttrs = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, row.AttributeTag, this._schemaAttributes);
			if (!classAttrs.IsSearchAttribute)
			{
				// Expression columns are stored without their "=", so the lookup is retried with
				// it.
				classAttrs = GridLayoutManager.IsExpressionEnableSearch(ObjectClassID, "=" + row.AttributeTag, this._schemaAttributes);
			}
			if (classAttrs.IsSearchAttribute)
			{
				// Same pickup rule as the menu, except that State and Reason of SPSCommonClassBase
				// also qualify when ConvertHelper.ParseInt of the value does not give -1.
				if (classAttrs.SPSAttribute != null && classAttrs.SPSAttribute.PickupAttribute == PickupAttribute.Active && ((classAttrs.SPSAttribute.BelongsToClass != "SPSCommonClassBase" ||
					(classAttrs.SPSAttribute.BelongsToClass == "SPSCommonClassBase" && classAttrs.SPSAttribute.Name != "State" && classAttrs.SPSAttribute.Name != "Reason")) || !(ConvertHelper.ParseInt(value, -1) == -1)))
				{
					long pickupValue;
					if (long.TryParse(row.AttributeValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out pickupValue))
					{
						PickupItemsProvider pickupItemsProvider = new PickupItemsProvider(classAttrs.SPSAttribute);
						// Filters pickup items by key, e.g. "<PickupAttributeName>=42", formatted
						// with the invariant culture.
						pickupItemsProvider.WhereClause = string.Format(CultureInfo.InvariantCulture, "{0}={1}", classAttrs.SPSAttribute.PickupAttributeName, pickupValue);
						var pickupItems = pickupItemsProvider.GetItems();
						if (pickupItems != null && pickupItems.Length == 1)
						{
							value = pickupItems[0].DisplayString;
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Collects the tags of every non-keyword row in order; duplicates are kept.
		/// </summary>
		private void PrepareScopeKeywords(ref List<string> scopeSearchKeywords)
		{
			foreach (SearchAreaConditionRow row in this.conditionRows)
			{
				if (row.AttributeTag != KeywordCriteriaKey)
					scopeSearchKeywords.Add(row.AttributeTag);
			}

		}

		/// <summary>
		/// Renders the condition rows before base.OnPreRender, then registers the client variables.
		/// Most script keys include ClientID so each instance gets its own variables. Fixed keys
		/// such as "AttributesDelimiter", "SearchButtom" and the item maps are registered once per
		/// page type and key, so only the first instance's values are emitted.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			Ajax.Utility.RegisterTypeForAjax(typeof(SearchAreaService), this.Page);

			// Link to JS file.
			this.RegisterScriptFile("/SPS/Controls/Search/SearchArea.js", false);
			// Loads the date parser for the current UI culture, e.g. "date-en-US.js".
			this.RegisterScriptFile(string.Format("/SPS/Controls/BoundControls/GlobalDateParser/date-{0}.js", System.Threading.Thread.CurrentThread.CurrentUICulture.Name),
									false);

			this.AddConditionRowDouble();
			base.OnPreRender(e);
			// Menu client ids are sent without underscores, matching the keys used in the item
			// maps.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaMenuIDVariable_{0}", ClientID), string.Format("<script>var {0}_SearchAreaMenuId = '{1}';</script>", ClientID, this.attributePopupMenu.ClientID.Replace("_", "")));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaComparerMenuIDVariable_{0}", this.ClientID), string.Format("<script>var {0}_ComparerMenuId = '{1}';</script>", this.ClientID, this.ComparerPopupMenu.ClientID.Replace("_", "")));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaPopUpIDVariable_{0}", this.ClientID), string.Format("<script>var {0}_ReferSearchArea = '{1}';</script>", this.attributePopupMenu.ClientID.Replace("_", ""), this.ClientID));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("DateControl_{0}", ClientID), string.Format("<script>var {0}_DateControl = '{1}';</script>", this.ClientID, this.DateControl.ClientID));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaComparerPopUpIDVariable_{0}", this.ClientID), string.Format("<script>var {0}_ReferComparer = '{1}';</script>", this.ComparerPopupMenu.ClientID.Replace("_", ""), this.ClientID));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaANDORVariable_{0}", this.ClientID), string.Format("<script>var {0}_ANDOR = '{1}';</script>", this.ClientID, this.rblUseOrOperator.ClientID));

			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchTabulatorObjectClassIDGlobalVariable_{0}", ClientID), string.Format("<script>var {0}_searchTabulatorObjectClassId = '{1}';</script>", this.ClientID, this.ObjectClassID));

			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AttributesDelimiter", string.Format("<script>var delimiter = '{0}';</script>", SearchArea.DELIMITER));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SearchButtom", string.Format("<script>var g_searchButton = '{0}';</script>", this.RunSearch.ClientID));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AttributesSelectTrue", string.Format("<script>var localizeTrue = '{0}';</script>", this.GetPageString("TRUE")));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AttributesSelectFalse", string.Format("<script>var localizeFalse = '{0}';</script>", this.GetPageString("FALSE")));
			// The maps are empty when the attribute menu was never built on any request, and then
			// they are not emitted.
			if (!string.IsNullOrEmpty(PopupItemsArrayScript))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SearchAreaItem_Assoc", string.Format("<script>{0}</script>", this.PopupItemsArrayScript));
			}

			if (!string.IsNullOrEmpty(AttrTypeItemsArrayScript))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SearchAreaItem_AttrTypeAssoc", string.Format("<script>{0}</script>", AttrTypeItemsArrayScript));
			}

			if (!string.IsNullOrEmpty(PickupItemsArrayScript)) this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "SearchAreaItem_PickupAssoc", string.Format("<script>{0};</script>", PickupItemsArrayScript));

			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaUniqueBindingVariable_{0}", this.ClientID), string.Format("<script>var {0}_SearchAreaUniqueBindingId = '{1}';</script>", this.ClientID, this.UniqueBindingId));

			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaCollectionVariable_{0}", this.ClientID), string.Format("<script>var {0}_SearchAreaKeywordCollection = {{}};</script>", this.ClientID));
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), string.Format("SearchAreaIsDirtyVariable_{0}", this.ClientID), string.Format("<script>var {0}_IsDirtySearchArea = false;</script>", this.ClientID));

			this.RegisterScriptFile("/SPS/Workspaces/md5Crypt.js", true);

			// On page unload the client saves the search state, passing the ClientID, binding id
			// and timestamp that CheckSearchAreaCookies later uses to find and validate it.
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), string.Format("SaveCookiesBeforeClose_{0}", this.ClientID), string.Format("<script>attachEvent('onbeforeunload',SaveChangedDataToCookies_{0}); function SaveChangedDataToCookies_{0}(){{SaveChangedDataToCookies('{0}','{1}','{2}');}}</SCRIPT>", this.ClientID, this.UniqueBindingId, this.TimeStamp));

			// allowed types for postbacks
			StringBuilder types = new StringBuilder();
			bool first = true;
			// Builds a JavaScript array literal, e.g. types A and B give "'A','B'", and no types
			// give an empty array.
			foreach (string allowedtype in this.AllowedTypes)
			{
				if (first)
				{
					types.Append("'");
					types.Append(allowedtype);
					types.Append("'");
					first = false;
				}
				else
				{
					types.Append(",'");
					types.Append(allowedtype);
					types.Append("'");
				}
			}
			this.Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaAllowedTypes_{0}", ClientID), string.Format("<script>var {0}_allowedTypes = [{1}];</script>", this.ClientID, types));
		}

		/// <summary>
		/// When keyword search is enabled, returns an empty key with the add-condition text.
		/// Otherwise it returns the first visible, searchable column by display name whose type is
		/// String, BinaryNotes or Status, then the first searchable column of any type, then the
		/// add-condition text. Apostrophes in the key are escaped with a backslash for script use.
		/// </summary>
		KeyValuePair<string, string> GetFirstSearchAttribute()
		{
			if (!_keywordSearchDisabled)
				return new KeyValuePair<string, string>(string.Empty, this.GetPageString("tableSearchArea.rowAddConditionLink.linkSpan.linkAddCondition"));

			ContentGridColumnSorting.ContentGridColumnPositionRow firstColumnWithNotSearchableType = null;
			ContentGridColumnSorting columns;
			if (GridLayoutID != Guid.Empty)
			{
				columns = GridLayoutManager.GetColumns(ObjectClassID, GridLayoutID);
			}
			else
			{
				columns = GridLayoutManager.GetColumns(ObjectClassID);
			}
			foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in columns.ContentGridColumnPosition.Select(null, "DisplayColumnName"))
			{
				if (row.Table.Columns.Contains("DisplayColumn") && row["DisplayColumn"] != null && (int)row["DisplayColumn"] == 0)
				{
					continue;
				}
				string internalColumnName = row.InternalColumnName;
				SearchAttributeInfo attrInfo = GridLayoutManager.IsExpressionEnableSearch(this.ObjectClassID, internalColumnName, this._schemaAttributes);
				if (!attrInfo.IsSearchAttribute)
				{
					continue;
				}
				if (attrInfo.AttributeType == AttributeType.String ||
				 attrInfo.AttributeType == AttributeType.BinaryNotes
				 || (attrInfo.AttributeType == AttributeType.Status))
				{
					return new KeyValuePair<string, string>(internalColumnName.Replace("'", @"\'"), row.DisplayColumnName);
				}
				if (firstColumnWithNotSearchableType == null)
					firstColumnWithNotSearchableType = row;
			}
			if (firstColumnWithNotSearchableType != null)
				return new KeyValuePair<string, string>(firstColumnWithNotSearchableType.InternalColumnName.Replace("'", @"\'"), firstColumnWithNotSearchableType.DisplayColumnName);
			return new KeyValuePair<string, string>(string.Empty, this.GetPageString("tableSearchArea.rowAddConditionLink.linkSpan.linkAddCondition"));
		}

		/// <summary>
		/// Lays out the conditions two per table row. Example with 3 conditions: conditions 0 and 1
		/// fill the first row, which is added when counter reaches 2; condition 2 starts a new row,
		/// and the odd count adds a filler cell and that row. With no conditions nothing is added.
		/// </summary>
		private void AddConditionRowDouble()
		{
			int counter = 0;
			HtmlTableRow hRow = new HtmlTableRow();
			foreach (var conditionRow in this.conditionRows)
			{
				HtmlTableCell hCell = new HtmlTableCell();
				if (counter % 2 == 0) // row: parity's even.
				{
					hRow = new HtmlTableRow();
				}

				hRow.Attributes["Style"] = "Display:";
				hRow.Height = "20px";
				hRow.VAlign = "center";
				// The ID uses the row count before this row is added, so both cells of a pair
				// assign the same ID.
				hRow.ID = "row" + (tableSearchArea.Rows.Count).ToString();
				// The post-increment gives this cell index counter and then advances it for the
				// parity check below.
				hCell.Controls.Add(this.createElementAttributesTable(conditionRow, counter++));
				hCell.NoWrap = false;
				hCell.Attributes["class"] = "SearchAreaMainKeywordCell";
				hRow.Cells.Add(hCell);

				if (counter % 2 == 0) // row: parity's even.
					tableSearchArea.Rows.Add(hRow);
			}

			if (counter % 2 != 0)
			{
				HtmlTableCell hCell = new HtmlTableCell();
				hCell.Attributes["class"] = "SearchAreaSecondaryKeywordCell";
				hCell.NoWrap = false;
				hRow.Cells.Add(hCell);
				tableSearchArea.Rows.Add(hRow);
			}
		}

		/// <summary>
		/// Resolves the class's layout from the database when GridLayoutID is empty; returns 0 when
		/// none exists.
		/// </summary>
		protected int GetSearchingRowByClassID(Guid classID)
		{
			if (GridLayoutID == Guid.Empty)
			{
				using (DbConnect dbConnect = new DbConnect())
				{
					GridLayoutID = dbConnect.GetContentGridLayoutIDByClassID(ObjectClassID);
				}
			}
			if (GridLayoutID == Guid.Empty) return 0;
			else return GetSearchingRows(GridLayoutID);
		}

		protected int GetSearchingRowByGridLayoutID(Guid gridLayoutID)
		{
			if (gridLayoutID == Guid.Empty) return GetSearchingRowByClassID(ObjectClassID);
			else return GetSearchingRows(gridLayoutID);
		}

		/// <summary>
		/// Adds generated rows to conditionRows and returns how many were added. Nothing is added
		/// unless the layout has column rows and an "IsKeyword" column. The keyword row comes
		/// first; then each column with IsKeyword and DisplayColumn both equal to 1 is added in
		/// column order, unless it is not searchable.
		/// </summary>
		private int GetSearchingRows(Guid gridLayoutID)
		{
			if (UseKeyGridLayout)
			{
				//1. Get all search attributes
				int retVal = 0;
				SPSReaderAttributeCollection classAttrs = SPSDataEngineSchemaReader.ClassAttributeCollection(ObjectClassID);
				ContentGridColumnSorting columns = null;
				columns = GridLayoutManager.GetColumns(this.ObjectClassID, gridLayoutID, classAttrs);
				ContentGridLayoutBase gridBase = GridLayoutManager.GetGridLayoutBaseByGridLayoutID(gridLayoutID);
				//2. Write collection of search attributes into SearchAreaConditionRow.
				if (columns.ContentGridColumnPosition.Rows.Count > 0 && columns.ContentGridColumnPosition.Columns.Contains("IsKeyword"))
				{
					// The keyword row is added when only the keyword box is wanted, or when the
					// layout has an info row and keyword search is enabled.
					if (this.ShowOnlyKeywordTextbox ||
						(gridBase.ContentGridLayoutBaseInfo.Rows.Count > 0 && !this._keywordSearchDisabled))
					{
						SearchAreaConditionRow conditionRow = new SearchAreaConditionRow();
						conditionRow.AttributeTag = SearchArea.KeywordCriteriaKey;
						conditionRow.AttributeDisplayString = GetPageString("Lable.Keyword");
						conditionRow.IsRemovable = false;
						conditionRow.ComparerSign = ComparerOperation.Like;
						conditionRow.AttributeType = AttributeType.String;
						conditionRow.AttributeValue = KeywordDefaultValue;
						this.conditionRows.Add(conditionRow);
						retVal++;
					}
					if (!ShowOnlyKeywordTextbox)
					{
						foreach (ContentGridColumnSorting.ContentGridColumnPositionRow column in columns.ContentGridColumnPosition.Rows)
						{
							if (column.IsKeyword == 1 && column.DisplayColumn == 1)
							{
								var conditionRow = new SearchAreaConditionRow();
								conditionRow.AttributeTag = column.InternalColumnName;
								conditionRow.AttributeDisplayString = column.DisplayColumnName;
								conditionRow.IsRemovable = false;
								conditionRow.IsChangeable = true;
								conditionRow.SearchBoxWidth = column.ColumnWidth;
								// The row is filled before this check, so a non-searchable column
								// is simply dropped.
								var attrInfo = GridLayoutManager.IsExpressionEnableSearch(ObjectClassID, conditionRow.AttributeTag, _schemaAttributes);
								if (!attrInfo.IsSearchAttribute)
								{
									continue;
								}
								if (attrInfo.AttributeType == AttributeType.Boolean)
								{
									conditionRow.IsBoolean = true;
								}
								if (attrInfo.SPSAttribute != null && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Active && (
									attrInfo.SPSAttribute.BelongsToClass != "SPSCommonClassBase" ||
									(attrInfo.SPSAttribute.BelongsToClass == "SPSCommonClassBase" && attrInfo.SPSAttribute.Name != "State" && attrInfo.SPSAttribute.Name != "Reason")))
								{
									conditionRow.IsPickup = true;
								}

								if (attrInfo.SPSAttribute != null && attrInfo.SPSAttribute.PickupAttribute == PickupAttribute.Active && (attrInfo.SPSAttribute.Name == "State" || attrInfo.SPSAttribute.Name == "Reason"))
								{
									Guid[] types = SPSDataEngineSchemaReader.ClassUsedInTypes(this.ObjectClassID);
									foreach (Guid typeId in types)
									{
										if (!string.IsNullOrEmpty(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "StateGroup")))
										{
											conditionRow.IsPickup = true;
											break;
										}
									}
								}
								// Order matters: the forced type sets the comparer first, and
								// PrepareCompareSign overrides it whenever the attribute has
								// schema data or a non-expression type.
								PrepareForcedCompareSign(conditionRow, column);
								PrepareCompareSign(conditionRow, attrInfo);
								this.conditionRows.Add(conditionRow);
								retVal++;
							}
						}
					}
				}
				return retVal;
			}
			return 0;
		}

		/// <summary>
		/// With schema data, the attribute's value type and pickup flag decide the comparer. For a
		/// non-expression type, an Integer row that is pickup or boolean gets Equal. An expression
		/// attribute gets Equal when boolean and Like otherwise.
		/// </summary>
		private static void PrepareCompareSign(SearchAreaConditionRow rowSearch, SearchAttributeInfo searchAttrInfo)
		{
			if (searchAttrInfo.SPSAttribute != null)
			{
				rowSearch.AttributeType = searchAttrInfo.SPSAttribute.AttributeValueType;
				AssignCompareSign(rowSearch.AttributeType, ref rowSearch.ComparerSign, rowSearch.IsPickup);
			}
			else if ((int)searchAttrInfo.AttributeType != ExpressionAttributeType)
			{
				rowSearch.AttributeType = searchAttrInfo.AttributeType;
				AssignCompareSign(rowSearch.AttributeType, ref rowSearch.ComparerSign, rowSearch.IsPickup || (rowSearch.AttributeType == AttributeType.Integer && rowSearch.IsBoolean));
			}
			else
			{
				rowSearch.ComparerSign = rowSearch.IsBoolean ? ComparerOperation.Equal : ComparerOperation.Like;
			}
		}

		/// <summary>
		/// A column's forced type replaces the row's type and comparer, and a forced Boolean type
		/// marks the row boolean; without a forced type the row is left unchanged.
		/// </summary>
		private static void PrepareForcedCompareSign(SearchAreaConditionRow rowSearch, ContentGridColumnSorting.ContentGridColumnPositionRow row)
		{
			if (row.IsForcedTypeNull())
				return;
			AssignCompareSign((AttributeType)row.ForcedType, ref rowSearch.ComparerSign, rowSearch.IsPickup);
			rowSearch.AttributeType = (AttributeType)row.ForcedType;
			if (rowSearch.AttributeType == AttributeType.Boolean)
			{
				rowSearch.IsBoolean = true;
			}
		}

		/// <summary>
		/// String-like types get Like, Integer gets Equal for pickups and MoreEqual otherwise, and
		/// dates and numeric types get MoreEqual. Any other type, such as Boolean, leaves the
		/// comparer unchanged.
		/// </summary>
		private static void AssignCompareSign(AttributeType attrType, ref ComparerOperation comparerOperator, bool isPickup)
		{
			switch (attrType)
			{
				case AttributeType.String:
				case AttributeType.Guid:
				case AttributeType.Status:
				case AttributeType.BinaryNotes:
					comparerOperator = ComparerOperation.Like;
					break;
				case AttributeType.Integer:
					comparerOperator = isPickup ? ComparerOperation.Equal : ComparerOperation.MoreEqual;
					break;
				case AttributeType.DateTime:
				case AttributeType.Float:
				case AttributeType.Decimal:
				case AttributeType.IntegerWithUnit:
					comparerOperator = ComparerOperation.MoreEqual;
					break;
			}
		}

		/// <summary>
		/// Prefix of the user-profile key that holds saved search-area state.
		/// </summary>
		const string SearchAreaPrefix = "sa_";

		/// <summary>
		/// Returns true only when saved state was restored into conditionRows. On a postback
		/// without a class or layout change it returns false at once, as it does without a
		/// timestamp. The key is "sa_" plus the MD5 hex of the binding id text joined with the
		/// ClientID.
		/// </summary>
		private bool CheckSearchAreaCookies(Guid bindingId, string timeStamp, string searchAreaUserControlId)
		{
			if (!_isObjectClassIDChanged && !_isGridLayoutIDChanged && this.Page.IsPostBack)
			{
				return false;
			}
			if (string.IsNullOrEmpty(timeStamp))
				return false;

			string key = SearchAreaPrefix + getHash(bindingId.ToString() + searchAreaUserControlId);
			string value;

			if (UserProfileManager.Instance.ContainsKey(key)) value = HttpUtility.UrlDecode(UserProfileManager.Instance.GetProperty(key));
			else
			{
				return false;
			}

			// An empty stored value returns false without removing the key.
			if (string.IsNullOrEmpty(value)) return false;
			// The "^, ^" sequence is shielded as "&divider&" while the JSON is parsed and
			// filtered, then restored below before the values are used.
			value = value.Replace("^, ^", "&divider&");
			try
			{
				var savedItemKeysValues = value.FromJson<Dictionary<string, string>>();
				if (savedItemKeysValues.Count == 0)
				{
					return false;
				}

				if (_keywordSearchDisabled)
				{
					// When keyword search is disabled, entries naming the keyword in their key or
					// value are dropped and the filtered dictionary is written back to the
					// profile.
					savedItemKeysValues = savedItemKeysValues.Where(cook => !(cook.Key.Contains(KeywordCriteriaKey)
																		   || cook.Key.Contains("#Keyword#")
																		   || cook.Value.Contains(KeywordCriteriaKey)
																		   || cook.Value.Contains("#Keyword#")))
															.ToDictionary(item => item.Key, item => item.Value);

					if (savedItemKeysValues.Count == 0)
						return false;

					value = JsonConvert.SerializeObject(savedItemKeysValues);
					UserProfileManager.Instance.SetProperty(key, value);
				}

				// Must run before PrepareCookiesKeyValueList, which maps hashed expression names
				// through this table.
				this.FillHashASQL();

				foreach (string cook in savedItemKeysValues.Keys.ToArray())
				{
					savedItemKeysValues[cook] = savedItemKeysValues[cook].Replace("&divider&", "^, ^");
				}

				SortedList list = this.PrepareCookiesKeyValueList(savedItemKeysValues);
				SortedList sl = list;

				string cookiesTimestamp = sl[@"TimeStamp"] as string;
				// A timestamp mismatch falls through to removing the saved state. On a match the
				// "AndOr" entry sets the operator only when the radio list has both items, and the
				// two control entries are removed before the rows are loaded.
				if (timeStamp == cookiesTimestamp)
				{
					String cookiesAndOr = sl["AndOr"] as string;
					if (cookiesAndOr != null && rblUseOrOperator.Items.Count > 1) this.UseOrOperator = Boolean.Parse(cookiesAndOr);
					list.Remove("TimeStamp");
					list.Remove("AndOr");
					this.LoadConditionRows(list);
					return true;
				}
			}
			catch (Exception ex)
			{
				// Bad JSON, a non-boolean "AndOr" or malformed fields all end here, are logged as
				// a warning, and lead to the key being removed.
				_log.Warn(string.Format("{0} {1}", GetPageString("Cookies.Invalid"), ex));
			}
			UserProfileManager.Instance.Remove(key);
			return false;
		}

		/// <summary>
		/// Strips the first and last character of each value, e.g. "[A#B]" becomes "A#B", and skips
		/// entries with an empty key or value. A value starting with "=" has its first field looked
		/// up without the "=" as a hash and replaced by the full expression name when found. A
		/// one-character value makes Substring throw, which CheckSearchAreaCookies catches.
		/// </summary>
		private SortedList PrepareCookiesKeyValueList(IReadOnlyCollection<KeyValuePair<string, string>> cookiesCollection)
		{
			var sortedList = new SortedList();
			foreach (KeyValuePair<string, string> item in cookiesCollection)
			{
				var removeBrackets = item.Value;

				if (string.IsNullOrEmpty(item.Key) || string.IsNullOrEmpty(removeBrackets))
				{
					continue;
				}

				removeBrackets = removeBrackets.Substring(1, removeBrackets.Length - 2);

				if (removeBrackets.StartsWith("="))
				{
					string[] expression = removeBrackets.Split('#');

					if (this._hashInternalColumn.ContainsKey(expression[0].Substring(1)))
					{
						expression[0] = this._hashInternalColumn[expression[0].Substring(1)] as string;
						removeBrackets = String.Join("#", expression);
					}
				}
				sortedList[item.Key] = removeBrackets;
			}

			return sortedList;
		}

		private void FillHashASQL()
		{
			// Without a grid layout the table keeps its previous entries.
			if (this.GridLayoutID != Guid.Empty)
			{
				var columns = GridLayoutManager.GetColumns(this.ObjectClassID, this.GridLayoutID);

				this._hashInternalColumn.Clear();
				foreach (ContentGridColumnSorting.ContentGridColumnPositionRow row in columns.ContentGridColumnPosition.Rows)
				{
					// Only expression columns, those starting with "=", are hashed, and the hash
					// includes the "=".
					if (row.InternalColumnName.StartsWith("="))
						this._hashInternalColumn[this.getHash(row.InternalColumnName)] = row.InternalColumnName;
				}
			}
		}

		/// <summary>
		/// Returns the MD5 of the ASCII bytes as 32 uppercase hex characters without dashes;
		/// non-ASCII characters are encoded as '?' before hashing.
		/// </summary>
		private string getHash(string value)
		{
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			byte[] bytesValue = System.Text.Encoding.ASCII.GetBytes(value);
			return BitConverter.ToString(hasher.ComputeHash(bytesValue)).Replace("-", "");
		}

		/// <summary>
		/// Maps a comparer to an image tag under /SPS/Images/Math/; any value not listed falls back
		/// to Equal.png.
		/// </summary>
		private string GetComparerSign(ComparerOperation sign)
		{
			var comparerSign = @"Equal.png";
			switch (sign)
			{
				case ComparerOperation.Less:
					comparerSign = @"Less.png";
					break;
				case ComparerOperation.LessEqual:
					comparerSign = @"LessEqual.png";
					break;
				case ComparerOperation.Equal:
					comparerSign = @"Equal.png";
					break;
				case ComparerOperation.More:
					comparerSign = @"More.png";
					break;
				case ComparerOperation.MoreEqual:
					comparerSign = @"MoreEqual.png";
					break;
				case ComparerOperation.NotEqual:
					comparerSign = @"NotEqual.png";
					break;
				case ComparerOperation.NotLike:
					comparerSign = @"NotLike.png";
					break;
				case ComparerOperation.Like:
					comparerSign = @"Like.png";
					break;
			}
			return string.Format("<img width='14px' height='12px' name='compareSymbolImage' src='/SPS/Images/Math/{0}' />", comparerSign);
		}

	}
}
