/*
 * Shows a set of selected data rows as removable items next to a "..." browse button. The selected
 * rows and the source DataTable live in session storage under keys derived from the client ID,
 * while the key, display and value column names live in ViewState. OnPreRender writes the session
 * ID, both session keys, the column names and the browse settings onto the element as HTML
 * attributes. It then registers AjaxServices and the client script, and calls DataBind. That
 * rebinding runs CreateChildControls, CreateControl and then PrepareContent, which builds a
 * one-row table with one MultiTextBoxLinkItem per selected row.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls {
	[Serializable()]
	public class MultiTextBoxLink : CompositeDataBoundControl {
		static readonly ResHelper _res = GRM.GetHelper(typeof(MultiTextBoxLink));

		public ISessionDataContainer SessionManager {
			get {
				return SPSSessionDataContainerHelper.GetContainer(this);
			}
		}

		public bool ReadOnly {
			// Reads false until a value has been stored in ViewState.
			get { return (bool) (ViewState["_ReadOnly"] ?? false); }
			set { ViewState["_ReadOnly"] = value; }
		}

		public string BrowseUrl { get; set; }
		public string AditionalBrowseParams { get; set; }

		/// <summary>
		/// Wraps each row in an item whose index is its position in the list, starting at 0. An
		/// empty list yields no items.
		/// </summary>
		public static List<MultiTextBoxLinkItem> GetSelectedItems(List<DataRow> selectedObjects, string keyMember, string displayMember, string valueMember, string mainControlID, bool readOnly) {
			List<MultiTextBoxLinkItem> items = new List<MultiTextBoxLinkItem>();
			int idx = 0;
			foreach (DataRow row in selectedObjects) {
				MultiTextBoxLinkItem item = new MultiTextBoxLinkItem(mainControlID, idx, row, keyMember, displayMember, valueMember, readOnly);
				items.Add(item);
				idx++;
			}
			return items;
		}

		/// <summary>
		/// When session holds nothing under this key, the getter stores a new empty list through
		/// the setter and returns it. The caller gets an empty list that is already in session
		/// instead of null.
		/// </summary>
		public virtual List<DataRow> SelectedObjects {
			get {
                string key = this.MultiTextBoxIDUnique + "SelectedObjects";
                List<DataRow> selObjects = this.SessionManager.GetSessionData<List<DataRow>>(key);
				if (selObjects == null) {
                    return (SelectedObjects = new List<DataRow>());
				}
				return selObjects;
			}
			set {
                this.SessionManager.SetSessionData<List<DataRow>>(this.MultiTextBoxIDUnique + "SelectedObjects", value);
			}
		}

		/// <summary>
		/// Session key prefix shared by the Data and SelectedObjects entries. For example, ClientID
		/// "ctl00_Main_Link" gives "MultiTextBoxIDUnique_ctl00xMainxLink".
		/// </summary>
		private string MultiTextBoxIDUnique {
			get { return  "MultiTextBoxIDUnique_" + this.ClientID.Replace("_", "x"); }
		}

		private DataTable Data {
			get {
                return this.SessionManager.GetSessionData<DataTable>(this.MultiTextBoxIDUnique + "Data");
			}
			set {
                this.SessionManager.SetSessionData<DataTable>(this.MultiTextBoxIDUnique + "Data", value);
			}
		}

		public string DisplayMember {
			get { return this.ViewState["DisplayMember"] as string; }
			set {
				this.ViewState["DisplayMember"] = value;
			}
		}

		public string ValueMember {
			get { return this.ViewState["ValueMember"] as string; }
			set {
				this.ViewState["ValueMember"] = value;
			}
		}

		public string KeyMember {
			get { return this.ViewState["KeyMember"] as string; }
			set {
				this.ViewState["KeyMember"] = value;
			}
		}

		/// <summary>
		/// Any value that is not a DataTable, null included, throws before the base property is
		/// set. A DataTable is also stored in session under the Data key.
		/// </summary>
		public override object DataSource {
			get {
				return base.DataSource;
			}
			set {
				if (value is DataTable) {
					Data = (value as DataTable);
				} else {
					throw new Exception(_res.GetTypeString("DataSourceIsNotDataTable"));
				}
				base.DataSource = value;
			}
		}

		/// <summary>
		/// The dataSource argument is not read. Content comes from the session-held selection, and
		/// the return value is the number of selected rows.
		/// </summary>
		protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding) {
			Controls.Clear();
			if (SelectedObjects != null) {
				CreateControl();
				return SelectedObjects.Count;
			} else
				return 0;
		}

		/// <summary>
		/// These attributes repeat the keys and column names that CreateControl uses. DataBind
		/// comes last so the children are rebuilt from the selection as it stands after the page's
		/// events.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
            this.Attributes["sessionObjectID"] = this.SessionManager.ObjectSessionID.ToString();
			Attributes["dataKey"] = MultiTextBoxIDUnique + "Data";
			Attributes["selectedKey"] = MultiTextBoxIDUnique + "SelectedObjects";
			Attributes["keyID"] = this.KeyMember;
			Attributes["displayMember"] = this.DisplayMember;
			Attributes["valueMember"] = this.ValueMember;
			Attributes["browseUrl"] = this.BrowseUrl;
			Attributes["aditionalParams"] = this.AditionalBrowseParams;
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxServices), this.Page);
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/BoundControls/MultiTextBoxLink.js", true, new string[0], new string[0]);
			DataBind();
			base.OnPreRender(e);
		}

		/// <summary>
		/// Builds the same two keys as OnPreRender and passes the control's own settings to the
		/// static builder.
		/// </summary>
		protected virtual void CreateControl() {
			string dataKey = this.MultiTextBoxIDUnique + "Data";
			string selectedKey = this.MultiTextBoxIDUnique + "SelectedObjects";
            this.Controls.Add(PrepareContent(this.SelectedObjects, this.SessionManager.ObjectSessionID.ToString(), dataKey, selectedKey, this.KeyMember, this.DisplayMember, this.ValueMember, this.ClientID, this.ReadOnly));
		}

		/// <summary>
		/// Builds a single row whose first cell holds a panel with one item per selected row. When
		/// the control is editable, a second cell holds the browse button.
		/// </summary>
		public static Table PrepareContent(List<DataRow> SelectedObjects, string sessionKey, string dataKey, string selectedKey,  string keyMember, string displayMember, string valueMember, string controlClienID, bool readOnly) {

			Panel tb = new Panel();
			tb.Attributes.Add("id", controlClienID + "_ContainerDiv");
			tb.Attributes.Add("class", "MultiTextBoxLink");

			Table contaierTable;

			// row+cell contains container
			TableRow row;
			TableCell cell;

			// create a container
			row = new TableRow();
			row.Attributes.Add("class", "alignLeft");
			foreach (MultiTextBoxLinkItem item in GetSelectedItems(SelectedObjects, keyMember, displayMember, valueMember, controlClienID, readOnly))
				tb.Controls.Add(item);

			cell = new TableCell();
			cell.Attributes.Add("class", "treelinkView");
			cell.Controls.Add(tb);
			row.Cells.Add(cell);

			if (!readOnly) {
				HtmlButton btnSelect = new HtmlButton();
				btnSelect.ID = "btnSelect";
				btnSelect.Attributes.Add("class", "defaultSubmitInput");
				btnSelect.InnerHtml = "...";
                // The client ID is the only argument the browse script receives.
                btnSelect.Attributes.Add("onclick", "BrowseForDataObjects('" + controlClienID + "');");
				cell = new TableCell();
				cell.CssClass = "lookupButtonCell";
				cell.Controls.Add(btnSelect);
			}

			contaierTable = new Table();
			contaierTable.Attributes.Add("class", "treelinkView");

			// When read-only, cell still refers to the content cell, so that cell is added to the
			// row a second time.
			row.Cells.Add(cell);

			// Every row and cell is added before the table is returned.
			contaierTable.Rows.Add(row);

			return contaierTable;
		}
	}
}
