/*
 * Placeholder user control whose MainTableControl always returns null.
 */
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class MobileDeviceActions : BaseUserControl
	{
		public override HtmlTable MainTableControl => null;
	}
}
