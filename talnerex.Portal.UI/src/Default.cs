/*
 * Redirects each request to the default portal page during load, so this page renders nothing of
 * its own.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI
{
	/// <summary>
	/// Summary description for Default.
	/// </summary>
	public class Default : System.Web.UI.Page
	{
	    protected override void OnLoad(EventArgs e)
		{
			RedirectToDefaultTabulator();
			
			base.OnLoad(e);
		}

		protected void RedirectToDefaultTabulator()
		{
			// This redirect ends the response, so the base.OnLoad call after it is never reached.
			Response.Redirect(HomePageHelper.DefaultPortalPage);
		}
	}
}
