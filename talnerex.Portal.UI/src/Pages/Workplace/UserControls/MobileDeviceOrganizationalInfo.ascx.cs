/*
 * Shows a mobile device's organizational details in MainTable, which is handed to the base as its
 * main table.
 */
using System.Web.UI.HtmlControls;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class MobileDeviceOrganizationalInfo : BaseMobileDeviceUserControl
	{
        protected HtmlTable MainTable;

        public override HtmlTable MainTableControl
        {
            get { return MainTable; }
        }
	}
}
