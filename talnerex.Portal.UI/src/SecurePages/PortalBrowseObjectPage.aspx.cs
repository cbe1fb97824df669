/*
 * Adapts the shared browse-object lookup for the portal as a popup. It applies the portal theme
 * and reduces the search area to a keyword box with a client-side search button. On pre-render it
 * narrows the lookup grid with a where clause taken from a task context named in the query string.
 * It also registers client scripts that keep the grid's checkboxes working in newer Internet
 * Explorer versions.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Runtime.InteropServices;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Resources;
using Infragistics.WebUI.UltraWebTree;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.BrowseObjects;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.SecurePages
{
	[ComVisible(false)]
	public class PortalBrowseObjectPage : BrowseObj
	{
		public PortalButton SearchButton;
		public bool IsHiddenSearch { get; set; }
		protected override void OnPreInit(EventArgs e)
		{
			// Themes can only be assigned in PreInit or earlier, so the portal theme is set here
			// before the base page runs.
			Page.Theme = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.PortalTheme;
			base.PopupMode = true;
			base.OnPreInit(e);
		}
		protected override void OnInit(EventArgs e)
		{
			//Always show search fields
			searchPanel.searchArea.ShowOnlyKeywordTextbox = true;
			searchPanel.searchArea.ShowAdditionalConditionPanel = false;
			//Handle double clicking
			BrowseSelect.DoubleClickScript = "DoubleClickHandler";
			base.ClosePageScript = "ClosePage(null);";

			//Hide quick filters
			HideQuickFilters = true;

			//Setup columns widths
			((FragmentGrid)BrowseSelect.LookupGrid).DisplayNameColumnWidth = "100%";
			SearchButton.Tag = "Button.Search";
			SearchButton.Text = GRM.GetString(typeof(PortalButton), "Button.Search");
			SearchButton.IsMajor = true;
			// Returning false from the client handler stops the button from posting back, so
			// searching runs through the SearchClick script instead.
			SearchButton.OnClientClick = "SearchClick(); return false;";

			base.OnInit(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Only the literal values true or false (in any case) are accepted; any other non-null
			// value makes bool.Parse throw.
			IsHiddenSearch = Request["IsHiddenSearch"] != null
				&& bool.Parse(Request["IsHiddenSearch"]);

			InitBrowseSelectWhereClause();

			//Show or not search button, depending on BrowseObjectSearch metaclass of object type
			SearchButton.Visible = searchPanel.searchArea.Conditions.Count > 0;

			((BasicGrid)BrowseSelect.LookupGrid).SelectAllStatus = false;
			base.OnPreRender(e);
			PageHelper.RegisterClientScriptInclude(Page, ResolveClientUrl("~/Portal/Scripts/General.js"));
			// For Internet Explorer above version 8, on page ready this script forwards checkbox
			// changes to the grid's own handler with propertyName set to checked. It also clears
			// the Selected cell of every row and resets the header checkbox value to 0. It
			// supplies window.attachEvent when missing, mapping onload, for example, to
			// addEventListener('load', ...).
			PageHelper.RegisterClientScriptBlock(Page, "RegisterStartup",
					 @"$(document).ready(function(){
                        if (GetUserAgent().MSIE && parseInt($.browser.version) > 8){
                            $('input[type=checkbox]').change(function(){
                                event.propertyName=""checked"";
                                igtbl_chkBoxChange(event,""" + ((BasicGrid)BrowseSelect.LookupGrid).ClientScriptID + @""");
                            });
                        " +
							@"var oGrid = igtbl_getGridById('" + ((BasicGrid)BrowseSelect.LookupGrid).ClientScriptID + @"');
							for (var rowIndex = 0; rowIndex < oGrid.Rows.length; rowIndex++){
								var oRow = oGrid.Rows.getRow(rowIndex).getCellFromKey('Selected').setValue(false);
							}
							var oColumn = oGrid.Bands[0].Columns[0];
							oColumn.Element.childNodes[0].childNodes[0] && (oColumn.Element.childNodes[0].childNodes[0].attributes['value'].value = 0);
						}
                });
				if (window.attachEvent == null && GetUserAgent().MSIE && parseInt($.browser.version) > 8){
					//modern IE doesn't support attachEvent
						window.attachEvent = function(eventType, listener) {
						if (eventType != null){
							var ieEventType = eventType.substring(eventType.indexOf('on') + 'on'.length, eventType.length);
							if (window.addEventListener){
								addEventListener(ieEventType, listener, true);
							}
						}
                }}");
		}

		/// <summary>
		/// Only on the first request: if ContextId parses to a non-empty Guid, the registered
		/// PortalTextBoxLinkContext supplies a clause that is ANDed onto the grid's existing
		/// clause. An existing A and a context B give ((A) and (B)); with no existing clause, B is
		/// used alone.
		/// </summary>
		private void InitBrowseSelectWhereClause()
		{
			if (!IsPostBack)
			{
				// A missing or unparsable ContextId yields Guid.Empty, which skips the filter.
				Guid contextID = ConvertHelper.ParseGuid(Request["ContextId"], Guid.Empty);
				if (contextID != Guid.Empty)
				{
					PortalTextBoxLinkContext context = (PortalTextBoxLinkContext)TaskManager.Instance.GetContext(contextID);
					PortalTextBoxLinkInfo info = context.PortalTextBoxLinkInfo;
					if (!string.IsNullOrEmpty(info.WhereClause))
					{
						BrowseSelect.WhereClause = !string.IsNullOrEmpty(BrowseSelect.WhereClause) ?
							string.Format("(({0}) and ({1}))", BrowseSelect.WhereClause, info.WhereClause) : info.WhereClause;
					}
				}
			}
		}
	}
}
