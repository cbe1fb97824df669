/*
 * A property-dialog user control with no content or behaviour of its own beyond what
 * PropertyDialogUserControl provides.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.BizLayer;
using System.Web.UI.WebControls.WebParts;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	public class EmptyContent : PropertyDialogUserControl
	{
		public EmptyContent()
		{ }
	}
}
