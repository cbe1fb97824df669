/*
 * Serves the page shown inside a description iframe: it exposes the FrameId query value as a
 * JavaScript-encoded global frameId and includes the general and description scripts.
 */
using System.Web;

using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for Description
	/// </summary>
	public class Description : BasePage
	{
		/// <summary>
		/// Setup scripts
		/// </summary>
		protected override void RegisterScripts()
		{
            PageHelper.RegisterStartupJS(this.Page, this.ClientID, string.Format("var frameId='{0}';", HttpUtility.JavaScriptStringEncode(Request["FrameId"])));
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveClientUrl("~/Portal/Scripts/General.js"));
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveClientUrl("~/Portal/UserControls/Description.js"));
		}
	}
}
