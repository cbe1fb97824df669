/*
 * Shows the history entries that belong to the current SPS data object in a paged grid, using the
 * base class's standard fragment query. The query filters on the object's ID. On load, the history
 * class columns are added and the first page is loaded sorted descending by the fifth column.
 */
using System;
using System.Data.SqlTypes;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using System.Web.SessionState;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using System.ComponentModel;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.WebUI.Components.Controls.Util;
using System.Web.UI.WebControls.WebParts;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsHistoryGrid : FragmentGridStandardQuery
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SpsHistoryGrid()
			: base()
		{
		}

		public SPSObject DataObject
		{
			get
			{
				return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
			}
		}

		#region overwritten methods

		protected override void OnLoadFragmentList(int pageSize, int fristFragmentOffset, string[] sortedBaseColumnNames)
		{
			// The offset comes from the pager: page 3 with a page size of 20 skips (3 - 1) * 20 =
			// 40 rows.
			LoadFragmentList(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaHistoryAttributeClass"), null,
				"BelongsToClass.={J1}typeID = '" + DataObject.ID.ToString() + "'",
				DisplayLayout.Pager.PageSize, (DisplayLayout.Pager.CurrentPageIndex - 1) * DisplayLayout.Pager.PageSize,
				sortedBaseColumnNames);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);

			Columns.FromKey("Selected").Hidden = true;

			// Exactly four columns means the history columns have not been added yet. After they
			// are added, the fifth column exists and its key becomes the sort key, followed by
			// DESC.
			if (Columns.Count == 4)
			{
				AddColumnsOfClass(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaHistoryAttributeClass"));

				OnLoadFragmentList(0, 0, new string[] { Columns[4].Key, "DESC" });
			}
		}

		#endregion
	}
}
