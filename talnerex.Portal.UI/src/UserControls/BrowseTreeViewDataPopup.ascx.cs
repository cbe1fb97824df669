/*
 * Builds a popup for browsing tree-view data. On the first request it sets the header and adds
 * Cancel, Remove and Select buttons. On every load it localizes the select-all checkbox and wires
 * its click handler. When scripts are registered it includes the client script and emits startup
 * script. That script creates the client-side popup object and passes it the browse page URL, two
 * element IDs and a localized no-selection message. The client object is stored in a global
 * variable named after the popup's server ID, so the checkbox handler and the startup script rely
 * on that same name.
 */
using System;

using Valnonex.BizLogic.Common;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.SecurePages;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for BrowseTreeViewDataPopup
	/// </summary>
	public class BrowseTreeViewDataPopup : BaseUserControl
	{
		protected Popup PopupControl;
		protected System.Web.UI.HtmlControls.HtmlTable BrowseTreeViewDataMainTable;
		protected System.Web.UI.WebControls.CheckBox SelectAllCheckBox;
		protected System.Web.UI.HtmlControls.HtmlTableRow SelectAllRow;

		/// <summary>
		/// Gets Popup ID.
		/// </summary>
		public string PopupID
		{
			get
			{
				return this.PopupControl.ID;
			}
		}

		/// <summary>
		/// OnLoad
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// Buttons are added only on the first request, so postbacks do not add a second set.
			if (!this.IsPostBack)
			{
				this.PopupControl.HeaderText = this.GetPageString("Header");

				PopupButton cancelButton = new PopupButton();
				cancelButton.TextResourceID = "Button.Cancel";
				cancelButton.Tag = "cancel";

				this.PopupControl.Buttons.Add(cancelButton);

				PopupButton removeButton = new PopupButton();
				removeButton.TextResourceID = "Button.Remove";
				removeButton.Tag = "remove";

				this.PopupControl.Buttons.Add(removeButton);

				PopupButton selectButton = new PopupButton();
				selectButton.TextResourceID = "Button.Select";
				selectButton.Tag = "select";
				// Only the Select button gets a client handler here; Cancel and Remove carry just
				// a tag.
				selectButton.OnClientClick = "OnSelectClick";

				this.PopupControl.Buttons.Add(selectButton);
			}

			this.SelectAllCheckBox.Text = this.GetPageString("SelectAll");
			// PopupID is written without quotes, so the handler receives the global object that
			// the startup script assigns to that name, not a string; an ID of P1 produces
			// OnSelectAllClick(this, P1);.
			this.SelectAllCheckBox.Attributes["onclick"] = String.Format("OnSelectAllClick(this, {0});", this.PopupID);

			base.OnLoad(e);
		}
		
		/// <summary>
		/// Setup scripts
		/// </summary>
		protected override void RegisterScripts()
		{
			base.RegisterScripts();

			Ajax.Utility.RegisterTypeForAjax(typeof(BrowseTreeViewDataPage));

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/BrowseTreeViewDataPopup.js"));

			// {0} is the server ID, used as a global variable name, and {1} is the rendered client
			// ID. The message is escaped on the server and unescaped in the browser, so quotes in
			// the localized text cannot end the single-quoted literal early.
			string createPopupFunc = String.Format(@"{0} = BrowseTreeViewDataPopup = new talnerex.TreeViewDataPopup('{1}', {0}.Buttons);
											   {0}.BrowseTreeViewPageUrl = '{2}';
											   {0}.SelectAllRowId = '{3}';
											   {0}.NoSelectedMessage = unescape('{4}');
											   {0}.SelectAllCheckboxId = '{5}';",
				                                                   this.PopupID, this.PopupControl.ClientID,
				                                                   this.ResolveUrl("~/Portal/SecurePages/BrowseTreeViewDataPage.aspx"),
				                                                   this.SelectAllRow.ClientID,
				                                                   Microsoft.JScript.GlobalObject.escape(this.GetPageString("NoItemsSelected")),
				                                                   this.SelectAllCheckBox.ClientID
					);

            PageHelper.RegisterStartupJS(this.Page, "BrowseTreeViewDataPopupStartupJS", createPopupFunc);
		}

		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
		{
			get { return this.BrowseTreeViewDataMainTable; }
		}
	}
}
