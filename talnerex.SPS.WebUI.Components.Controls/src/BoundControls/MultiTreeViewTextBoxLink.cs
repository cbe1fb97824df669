/*
 * Tree-lookup text box that lets the user pick several fragments or an "All" choice,
 * round-tripping the choice through two hidden fields. On postback OnLoad reads both hidden fields
 * from the request into view state, then AddItems redraws the item panel as one span per selected
 * fragment, or one "All" span. OnPreRender writes the current view state values back into the
 * hidden fields and exposes their ids as attributes for the client script. SelectedFragmentIds and
 * AllSelected live in view state, so they persist between postbacks even when the hidden fields
 * are absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;

using Telerik.Web.UI;

using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Logic;
using Newtonsoft.Json;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// Implements control for hyper linking.
	/// </summary>
	public class MultiTreeViewTextBoxLink : TreeViewTextBoxLink
	{
		/// <summary>
		/// Never returns null: a missing view state entry, including one cleared by setting null,
		/// reads as an empty array.
		/// </summary>
		public System.Guid[] SelectedFragmentIds
		{
			get { return ViewState[_selectedFragmentIdsViewStateKey] != null ? (Guid[])ViewState[_selectedFragmentIdsViewStateKey] : new Guid[] { }; }
			set { ViewState[_selectedFragmentIdsViewStateKey] = value; }
		}

		public bool AllSelected
		{
			get { return ViewState[_allSelectedViewStateKey] != null ? (bool)ViewState[_allSelectedViewStateKey] : false; }
			set { ViewState[_allSelectedViewStateKey] = value; }
		}

		#region Protected methods

		/// <summary>
		/// Handles Init event of page.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnInit(EventArgs e)
		{
			// These client function names and the item CSS class are set before base.OnInit so the
			// base control picks them up during its own initialisation.
			DefaultOnLookupButtonClick = "BrowseForMultiTreeDataObjects";
			DefaultOnTreeViewTextBoxLinkClick = "MultiTreeViewTextBoxLinkOnClick";
			DefaultTreeViewTextBoxLinkInitScript = "MultiTreeViewTextBoxLinkInit";
			ItemCSSClassInfo.CssClass = "MultiTreeViewItem";

			base.OnInit(e);
		}

		/// <summary>
		/// Handles Load event of page.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLoad(EventArgs e)
		{
			// The hidden fields are parsed before AddItems so the redrawn items reflect what the
			// client posted.
			if (Page.IsPostBack)
			{
				ParseSelectedFragmentIds();
				ParseAllSelected();
			}

			AddItems();

			base.OnLoad(e);
		}

		/// <summary>
		/// Handles PreRender event of page.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnPreRender(EventArgs e)
		{
			// Ids are joined with commas, the same separator ParseSelectedFragmentIds splits on.
			List<Guid> selectedFragmentIds = new List<Guid>(SelectedFragmentIds);
			List<string> convertedList = new List<string>();
			selectedFragmentIds.ForEach(fragmentId => convertedList.Add(fragmentId.ToString()));
			string selectedIds = string.Join(",", convertedList.ToArray());
			Page.ClientScript.RegisterHiddenField(SelectedValuesHiddenId, selectedIds);
			// Written as lowercase "true" or "false" for the client script.
			Page.ClientScript.RegisterHiddenField(AllSelectedValuesHiddenId, AllSelected.ToString().ToLower());

			RegisterScripts();

			Attributes.Add("SelectedValuesHiddenId", SelectedValuesHiddenId);
			Attributes.Add("AllSelectedHiddenId", AllSelectedValuesHiddenId);
			Attributes.Add("AllSelectedString", HtmlEncoder.HtmlEncode(GRM.GetString(GetType(), "All")));

			base.OnPreRender(e);
		}

		#endregion

		#region Private methods

		private void AddItems()
		{
			// Nothing is drawn unless the template provides an ItemsPanelContainer cell whose
			// first child is a Panel.
			if (this.FindControl("ItemsPanelContainer") is TableCell container)
			{
				Panel innerPanel = container.Controls.Count > 0 ? container.Controls[0] as Panel : null;

				if (innerPanel != null)
				{
					Attributes.Add("ItemsContainerPanelId", innerPanel.ClientID);
					if (!ReadOnly)
					{
						innerPanel.Attributes.Add("contenteditable", "true");
					}
					innerPanel.Attributes.Add("onkeyup", string.Format("OnMultiTreeViewTextBoxLinkKeyUp('{0}', this, event);", ClientID));
					// Existing spans are removed so each request rebuilds the list from the
					// current selection.
					innerPanel.Controls.Clear();

					// When AllSelected is true it takes precedence and individual ids are not
					// shown, even if some are stored.
					if (AllSelected)
					{
						System.Web.UI.HtmlControls.HtmlGenericControl item = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
						item.InnerText = GRM.GetString(GetType(), "All");
						if (!string.IsNullOrEmpty(ItemCSSClassInfo.CssClass))
						{
							item.Attributes["class"] = ItemCSSClassInfo.CssClass;
						}
						item.Attributes["index"] = "0";
						innerPanel.Controls.Add(item);
					}
					else if (SelectedFragmentIds.Length > 0)
					{
						// Fragment names come from the data layer, one span per returned row; ids
						// with no matching row produce no span.
						DataTable selectedData = LoadData();
						if (selectedData != null)
						{
							int index = 0;
							foreach (DataRow row in selectedData.Rows)
							{
								Guid id = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
								string nodeName = row["NodeName"].ToString();
								System.Web.UI.HtmlControls.HtmlGenericControl item = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
								item.Attributes["FragmentId"] = id.ToString();
								// Each name is followed by a semicolon, and the index attribute
								// counts 0, 1, 2 in the order of the sorted rows.
								item.InnerText = string.Format("{0};", nodeName);
								if (!string.IsNullOrEmpty(ItemCSSClassInfo.CssClass))
								{
									item.Attributes["class"] = ItemCSSClassInfo.CssClass;
								}
								item.Attributes["index"] = index.ToString();
								innerPanel.Controls.Add(item);
								index++;
							}
						}
					}
				}
			}
		}

		private DataTable LoadData()
		{
			DataTable result = null;

			// Returns null when no class structure is set or nothing is selected.
			if ((!string.IsNullOrEmpty(this.SpsClassStruct)) && (SelectedFragmentIds.Length > 0))
			{
				string additionalColumns = string.Format("ID AS ID, {0} AS NodeName", this.NodeNameExpression);

				List<Guid> selectedFragmentIds = new List<Guid>(SelectedFragmentIds);
				List<string> selectedFragmentIdsAsString = new List<string>();
				selectedFragmentIds.ForEach(fragmentId => selectedFragmentIdsAsString.Add(string.Format("'{0}'", fragmentId)));
				List<string> whereConditions = new List<string>();
				if (!string.IsNullOrEmpty(NodeFilterExpression))
				{
					whereConditions.Add(NodeFilterExpression);
				}
				// For two ids the clause reads (ID IN ('g1','g2')) and is ANDed after the node
				// filter when one exists.
				whereConditions.Add(string.Format("(ID IN ({0}))", string.Join(",", selectedFragmentIdsAsString.ToArray())));

				// Only the ID and NodeName expressions are selected, ordered by NodeName
				// ascending.
				FragmentRequestBase fragment = new FragmentRequestBase(this.SpsClassStruct, ColumnSelectOption.None, additionalColumns, 0, 0,
					new string[] { "NodeName", "ASC" });
				fragment.Where = string.Join(" AND ", whereConditions.ToArray());
				fragment.Load();

				result = fragment.DataSet.Tables[0];
			}

			return result;
		}

		private void ParseSelectedFragmentIds()
		{
			string data = Page.Request[SelectedValuesHiddenId];
			if (!string.IsNullOrEmpty(data))
			{
				// Empty entries are dropped and unparsable entries become Guid.Empty and are
				// skipped, so "g1,,bad" yields just g1.
				string[] fragments = data.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
				List<Guid> resultData = new List<Guid>();
				for (int i = 0; i < fragments.Length; i++)
				{
					Guid fragmentId = ConvertHelper.ParseGuid(fragments[i], Guid.Empty);
					if (fragmentId != Guid.Empty)
					{
						resultData.Add(fragmentId);
					}
				}
				SelectedFragmentIds = resultData.ToArray();
			}
			else
			{
				// An empty or missing field clears the selection, which the getter then reports as
				// an empty array.
				SelectedFragmentIds = null;
			}
		}

		private void ParseAllSelected()
		{
			string data = Page.Request[AllSelectedValuesHiddenId];
			// A missing field leaves the previous view state value unchanged.
			if (!string.IsNullOrEmpty(data))
			{
				AllSelected = ConvertHelper.ParseBool(data, false);
			}
		}

		private void RegisterScripts()
		{
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/MultiTreeViewTextBoxLink.js", true);
		}

		#endregion

		#region Private properties

		private string SelectedValuesHiddenId
		{
			get { return string.Format("{0}_SelectedValuesHidden", ClientID); }
		}

		private string AllSelectedValuesHiddenId
		{
			get { return string.Format("{0}_AllSelectedHidden", ClientID); }
		}

		#endregion

		#region Private fields

		/// <summary>
		/// View state keys backing the two public properties.
		/// </summary>
		private string _selectedFragmentIdsViewStateKey = "SelectedFragmentIds";
		private string _allSelectedViewStateKey = "AllSelected";

		#endregion
	}
}
