/*
 * Shows a computer's organizational details in MainTable, which is handed to the base as its main
 * table.
 */
using System.Web.UI.HtmlControls;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class ComputerOrganizationalInfo : BaseComputerUserControl
    {
        protected HtmlTable MainTable;

        public override HtmlTable MainTableControl
        {
            get { return MainTable; }
        }
	}
}
