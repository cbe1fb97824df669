using System.Web;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
	/// <summary>
	/// temporary model for Relation between layers(bands) to project dataset
	/// </summary>
	public struct Relation
	{
		/// <summary>
		/// The base side is the parent in DataSet.Relations.Add, and the foreign side is the child.
		/// </summary>
		public string BaseTableName { get; set; }
		public string BaseColumnName { get; set; }

		public string ForaignTableName { get; set; }
		public string ForaignColumnName { get; set; }
	}
}
