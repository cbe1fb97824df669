using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
	/// <summary>
	///     Param1 - grid cell, Param2 - source row data
	/// </summary>
	public class CustomAction
	{
		/// <summary>
		/// Layername for action
		/// </summary>
		public string Layername { get; set; }
		/// <summary>
		/// Name of the column to use the action
		/// </summary>
		public string ColumnName { get; set; }

		/// <summary>
		/// Method - delegate to execute for Infragistics ui event InitializeRow - use e.Row.Cells[column], e.Row["column"] to find Cell DataRowView objects
		/// </summary>
		public Action<UltraGridCell, System.Data.DataRowView> Execute { get; set; }
	}
}
