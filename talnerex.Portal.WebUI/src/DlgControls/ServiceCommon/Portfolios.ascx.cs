/*
 * Lists, in a grid, the catalog items (SVCPortfolioClassServiceItem rows) of the service being
 * edited, clears pricing cells on rows that have a parent item, and removes items when the client
 * posts a remove request. OnInit hooks the grid's row event, and OnLoad sets up and loads the grid
 * once, keeping that state in view state. On every postback OnLoad then reads the event argument
 * and reloads the grid. OnPreRender labels the toolbar and emits the client script variables that
 * Portfolios.js reads. RefreshGrid stores the parent column key in view state, and OnInitializeRow
 * reads it on every later request.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebToolbar;
using Valnonex.Web.UI.Controls;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Utility;
using ServiceHelper = talnerex.Portal.WebUI.Utility.ServiceHelper;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	public class Portfolios : ServiceBaseUserControl
	{
		#region protected control
		protected FragmentGridStandardQuery SPSPortfolioClassbase;
		protected HtmlTable SPSPortfolioClassbaseContainer;
		protected ActionTaskItem AddToCatalogTaskItem;
		protected BasicToolbar ActionToolbar;
		#endregion

		private bool IsPageFirstLoad
		{
			get
			{
				if (ViewState["IsPageFirstLoad"] == null) ViewState["IsPageFirstLoad"] = true;
				return (bool)ViewState["IsPageFirstLoad"];
			}
			set
			{
				ViewState["IsPageFirstLoad"] = value;
			}
		}

		/// <summary>
		/// Returns an empty string when nothing is stored in view state, so the script in
		/// RegisterScripts always gets a string to escape.
		/// </summary>
		private string ClientSideUserParameter
		{
			get
			{
				if (ViewState["ClientSideUP"] == null) return string.Empty;
				return (string)ViewState["ClientSideUP"];
			}
			set
			{
				ViewState["ClientSideUP"] = value;
			}
		}

		private string QuickFilterTabId
		{
			get { return (ViewState["_quickFilterTabId"] ?? Guid.Empty) as string; }
			set { ViewState["_quickFilterTabId"] = value; }
		}

		/// <summary>
		/// Name of the wizard looked up by WizardIDByName. Its ID is handed to client script so the
		/// edit dialog can open that wizard.
		/// </summary>
		private const string EditWizardName = "Edit Catalog Item";

		/// <summary>
		/// Grid column key whose data expression is "Parent.Service.ArticleID". It stays null when
		/// the layout has no such column.
		/// </summary>
		private string ParentKey
		{
			get { return ViewState["ParentKey"] as string; }
			set { ViewState["ParentKey"] = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			SPSPortfolioClassbase.InitializeRow += OnInitializeRow;
			base.OnInit(e);
		}

		/// <summary>
		/// Exact column names that are cleared on child rows. PaymentCycle and PaymentMethod
		/// columns are matched by substring in OnInitializeRow.
		/// </summary>
		private readonly string[] _columnStrings = { "Amount", "InstallationCharge", "RepairCharge", "UninstallationCharge" };

		private void OnInitializeRow(object sender, RowEventArgs rowEventArgs)
		{
			// ParentKey is set by RefreshGrid on the first load and kept in view state for later
			// requests; without a parent column rows are left unchanged.
			if (string.IsNullOrEmpty(ParentKey))
				return;

			var data = (DataRowView)rowEventArgs.Data;
			var row = rowEventArgs.Row;
			// Top-level items, whose parent value is DBNull, keep their own pricing. Only rows
			// that have a parent get these cells blanked.
			if (DBNull.Value.Equals(data[ParentKey]))
			{
				return;
			}
			foreach (UltraGridCell cell in row.Cells)
			{
				//this operation should work when parents exist.
				if ((_columnStrings.Contains(cell.Column.BaseColumnName) ||
					cell.Column.BaseColumnName.Contains("PaymentCycle")) ||
					cell.Column.BaseColumnName.Contains("PaymentMethod"))
				{
					cell.Value = null;
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// The flag defaults to true and is set to false right after the first refresh. Later
			// requests therefore skip grid setup and only reload on postback.
			if (IsPageFirstLoad)
			{
				RefreshGrid();
				IsPageFirstLoad = false;
			}
			if (IsPostBack)
			{
				ProcessPostBack(String.Empty);
			}
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The button images are passed in, so UpdateButton does not apply the button text.
			ActionToolbar.Items.FromKeyLabel("Title").Text = GetPageString("Catalogs");
			UpdateButton(GetRemoveButton(), GetPageString("Remove"), "/SPS/Images/Icons/16x16/Delete.png");
			UpdateButton(GetNewWizardButton(), GetPageString("New"), "/SPS/Images/Icons/16x16/Add.png");

			RegisterScripts();
			base.OnPreRender(e);
		}

		private TBarButton GetRemoveButton()
		{
			return ActionToolbar.Items.FromKeyButton("Remove");
		}

		private TBarButton GetNewWizardButton()
		{
			return ActionToolbar.Items.FromKeyButton("NewWizard");
		}

		private void RefreshGrid()
		{
			// The filter further down limits the grid to items whose Service is this object.
			Guid srvObjectId = this.DataObject.ObjectID;
			SPSPortfolioClassbase.DisplayLayout.AllowSortingDefault = AllowSorting.Yes;
			SPSPortfolioClassbase.BackColor = System.Drawing.Color.White;
			SPSPortfolioClassbase.DisplayLayout.GroupByBox.Hidden = true;
			// Double-click is sent to a client handler because the grid's own
			// open-dialog-on-double-click is turned off in the next lines.
			SPSPortfolioClassbase.DisplayLayout.ClientSideEvents.InitializeLayoutHandler = "SPSPortfolioClassbase_GridInitialized";
			SPSPortfolioClassbase.EnableOpenDataDialogOnDblclk = false;
			SPSPortfolioClassbase.DisplayLayout.ClientSideEvents.DblClickHandler = "SPSPortfolioClassbase_DoubleClickHandler";
			SPSPortfolioClassbase.AddColumnsByGridLayout("SVCPortfolioClassServiceItem_PropertyDialogs");

			var filter = string.Format("Service.[Expression-ObjectId]='{0}'", srvObjectId);

			var columnInfos = SPSPortfolioClassbase.FragmentGridColumnInfos;
			// Scans the column infos for the parent column and stops at the first match.
			// OnInitializeRow then uses it to tell child rows apart.
			foreach (DictionaryEntry i in columnInfos)
			{
				var value = i.Value as FragmentGridColumnInfo;
				if (value?.DataExpression?.Equals("Parent.Service.ArticleID") == true)
				{
					ParentKey = i.Key.ToString();
					break;
				}
			}

			SPSPortfolioClassbase.LoadFragmentList(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCPortfolioClassServiceItem"), null, filter);
		}

		/// <summary>
		/// update the button for toolbar
		/// </summary>
		private void UpdateButton(TBarButton button, string text, string image)
		{
			// The text is set only when there is no image, so a button with an image shows no text
			// from this call.
			if (string.IsNullOrEmpty(image))
			{
				button.Text = text;
				image = string.Empty;
			}
			button.Image = image;
			button.DefaultStyle.CssClass = @"GridToolbarButton";
			button.HoverStyle.CssClass = @"GridToolbarButtonHover";
			button.SelectedStyle.CssClass = @"GridToolbarButtonSelected";
			button.DefaultStyle.BorderWidth = Unit.Pixel(0);
			button.DefaultStyle.Width = ButtonWidth;
		}

		private void RegisterScripts()
		{
			Type csType = GetType();

			// Keys with a fixed name, such as this one and modalwindowtitle, are registered once
			// per page type, so with several instances only the first instance's value is emitted.
			// The other keys end in ClientID, so each instance gets its own variables.
			Page.ClientScript.RegisterStartupScript(csType, "UserControlIDHeader", "<script>var userControlID = '" + UserControlID + "';</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"RemoveCatalogItemConfirmation_{ClientID}", "<script lang=\"jscript\">var " + UserControlID + "_RemoveConfirmation = \"" + this.GetPageString("RemoveCatalogItemConfirmation") + "\";</script>");
			// Backslashes are escaped before quotes so the value stays a valid JavaScript string
			// literal. For example, a\b"c becomes a\\b\"c.
			Page.ClientScript.RegisterClientScriptBlock(csType, $"UserParameterVariable_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_UserParameter = \"{ClientSideUserParameter.Replace("\\", @"\\").Replace("\"", "\\\"")}\";</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"QuickFltrTabulatorIDVariable_{ClientID}", "<script lang=\"jscript\">var " + UserControlID + "_QuickFltrTabulatorID = \"" + QuickFilterTabId + "\";</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"SessionIDVariable_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_ObjectSessionID = \"{SessionManager.ObjectSessionID}\";</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"ObjectClassIDVariable_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_ObjectClassID = \"{SPSPortfolioClassbase.ObjectClassID}\";</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"SpsObjectModifiedID_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_SpsObjectModifiedID = \"{this.DataObject.ObjectID}\";</script>");
			Page.ClientScript.RegisterClientScriptBlock(csType, $"SpsObjectModifiedTypeID_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_SpsObjectModifiedTypeID = \"{this.DataObject.TypeID}\";</script>");
			Page.ClientScript.RegisterStartupScript(csType, $"modalwindowtitle_{ClientID}", "<script>var modalwindowtitle = '" + this.GetPageString("ModalWindowTitle") + "';</script>");

			Page.ClientScript.RegisterStartupScript(csType, AddToCatalogTaskItem.ClientID, "var addCatalogTaskItemID = '" + AddToCatalogTaskItem.ClientID + "';", true);

			// EditWizardName is a non-empty constant, so this lookup runs on every render.
			if (!String.IsNullOrEmpty(EditWizardName))
			{
				Guid wizardId = WizardIDByName(EditWizardName);
				Page.ClientScript.RegisterStartupScript(csType, $"SpsObjectGridExEditWizardIDVariable_{ClientID}", $"<script lang=\"jscript\">var {UserControlID}_SpsEditWizardID = \"{wizardId}\";</script>");
			}
			RegisterScriptFile("/SPS/DlgControls/Portal/ServiceCommon/Portfolios.js", false);
		}

		private static readonly ILogger Log = LoggerManager.GetLog();
		private static readonly Unit ButtonWidth = Unit.Pixel(30);

		/// <summary>
		/// Loads all wizard rows and selects the row whose Name matches. It returns the ID only
		/// when exactly one row matches. No match, several matches or any exception gives
		/// Guid.Empty.
		/// </summary>
		private Guid WizardIDByName(string wizardName)
		{
			Guid wizardId = Guid.Empty;

			try
			{
				if (String.IsNullOrEmpty(wizardName))
				{
					return wizardId;
				}

				Guid wizardClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSWizardClassWizard");
				FragmentRequestBase fragmentRequestBase = new FragmentRequestBase(wizardClassId, ColumnSelectOption.Query, String.Empty);
				fragmentRequestBase.Load();
				var rows = fragmentRequestBase.DataSet.Tables["SPSWizardClassWizard"]?.Select("Name='" + wizardName + "'");
				if (rows?.Length == 1)
				{
					wizardId = (Guid)rows[0]["ID"];
				}

			}
			catch (Exception)
			{
				wizardId = Guid.Empty;
			}
			return wizardId;
		}

		/// <summary>
		/// Prefix of the postback argument that asks for removal. The rest of the argument is a
		/// comma-separated list of item IDs.
		/// </summary>
		private const string RemoveRefsKey = "REMOVEREFS";

		private void ProcessPostBack(string eventArg)
		{
			if (String.IsNullOrEmpty(eventArg))
			{
				// OnLoad always passes an empty string, so the argument comes from the standard
				// __EVENTARGUMENT form field.
				eventArg = Request["__EVENTARGUMENT"] ?? String.Empty;
			}

			if (eventArg.StartsWith(RemoveRefsKey))
			{
				RemoveCatalog(eventArg);
			}

			// Runs on every postback, whether or not anything was removed, so the grid shows
			// current data.
			SPSPortfolioClassbase.ReloadFragmentList();
		}

		private void RemoveCatalog(string eventArg)
		{
			// Drops entries that don't parse as GUIDs. For example, "REMOVEREFS" + "x," + a valid
			// GUID leaves only that GUID, and an argument with no valid GUID returns without
			// removing anything.
			var refs = eventArg.Substring(RemoveRefsKey.Length).Split(',')
				.Where(r => { Guid parsed; return Guid.TryParse(r, out parsed); })
				.ToArray();
			if (refs.Length == 0)
				return;
			try
			{
				RemoveCatalogItem(refs, this.DataObject.ObjectID, Guid.Empty);
			}
			catch (Exception ex)
			{
				Log.Error("Remove catalog exception: {0}", ex.ToString());
			}
		}

		/// <summary>
		/// The first call, with Guid.Empty, finds the selected items that belong to the service.
		/// For each one it recurses with that item as the parent to find selected children whose
		/// Parent is that item, then removes the item itself. Children are therefore removed before
		/// their parent. A child is reached only if its ID is also in catalogIds.
		/// </summary>
		private static void RemoveCatalogItem(string[] catalogIds, Guid srvObjectId, Guid parentItemId)
		{
			string parentFilter = parentItemId == Guid.Empty
				? $"Service.[Expression-ObjectId] = '{srvObjectId}'"
				: $"Parent = '{parentItemId}'";

			var filter = DALHelper.BuildInCondition("ID", catalogIds, false) + " AND " + parentFilter;
			var dt = FragmentRequestBase.SimpleLoad(PortalConsts.SVCPortfolioClassServiceItemId, "ID as CatalogItemID", filter);
			if (dt == null)
				return;

			for (var i = 0; i < dt.Rows.Count; i++)
			{
				Guid id = dt.Rows[i].Field<Guid>("CatalogItemID");
				RemoveCatalogItem(catalogIds, srvObjectId, id);
				ServiceHelper.RemovePortfolioClassServiceItem(id, true);
			}
		}
	}
}
