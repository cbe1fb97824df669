using System.Web.UI.HtmlControls;

using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for LeftNavigationPanel
	/// </summary>
	public class LeftNavigationPanel : BaseUserControl
	{
		protected HtmlTable LeftPanelMainTable;
		/// <summary>
		/// Public, unlike the table, so code outside the panel can reach the side navigation
		/// directly.
		/// </summary>
		public SideNavigation SideNavigation;

		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override HtmlTable MainTableControl
		{
			get { return this.LeftPanelMainTable; }
		}
	}
}
