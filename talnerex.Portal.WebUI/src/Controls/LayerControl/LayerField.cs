using System;
using System.Web;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
	/// <summary>
	///  temporary model for a layer's grid column
	/// </summary>
	public class LayerField
	{

		#region Grid Column styles

		/// <summary>
		/// Column order
		/// </summary>
		public int Order { get; set; }
		/// <summary>
		/// Column caption to buind to Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout
		/// </summary>
		public string Caption { get; set; }
		/// <summary>
		/// is used as Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.BaseColumnName
		/// </summary>
		public string ColumnName { get; set; }

		/// <summary>
		/// Needs for ultragrid to understand what value the column will be consuming with (case Infragistics.WebUI.UltraWebGrid.ColumnType.Custom)
		/// </summary>
		public Type ColumnType { get; set; }
		/// <summary>
		/// is used  as Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.Key for addressation a column in collection by key
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// works as Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.Hidden to hide a column and be able to format data
		/// </summary>
		public bool Hidden { get; set; }

		/// <summary>
		/// works as Infragistics.WebUI.UltraWebGrid.UltraGridColumn.AllowUpdate when grid allows updating
		/// </summary>
		public bool AllowUpdate { get; set; }
		/// <summary>
		/// Works for Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.Width of column in grid
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Works as Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.Format by applying mask (case Infragistics.WebUI.UltraWebGrid.ColumnType.Custom)
		/// </summary>
		public string FormatMask { get; set; }

		/// <summary>
		/// Works as Infragistics.WebUI.UltraWebGrid.UltraGridBand.HeaderLayout.Type to decord in a required type
		/// </summary>
		public Infragistics.WebUI.UltraWebGrid.ColumnType Type { get; set; }

		/// <summary>
		/// Allows to break a rows content in column by words
		/// </summary>
		public bool Multiline { get; set; }

		/// <summary>
		/// Copied into the cell style of each grid column; left unset, it uses the default enum
		/// value.
		/// </summary>
		public HorizontalAlign HorizontalAlign {get; set;}

		#endregion
	}
}
