/*
 * Web service client for the report server whose requests carry the caller's authentication cookie
 * and browser language. Each request gets a new cookie container holding the custom auth cookie
 * or, failing that, the translated forms cookie.
 */
using System;
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using talnerex.SPS.Config;
using talnerex.SPS.WebUI.Components.ReportingService2008;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
	/// <summary>
	/// Proxy class that handles cookie transfer between all servers
	/// that use this proxy class and ReportServer
	/// </summary>
	public class ReportServerProxy : ReportingService2005
	{
		protected override WebRequest GetWebRequest(Uri uri)
		{
			var request = (HttpWebRequest)base.GetWebRequest(uri);
			var cookies = new CookieContainer();
			request.CookieContainer = cookies;

			// The custom cookie is preferred; the forms cookie is used only when no custom one
			// exists, and the choice is kept for later requests on this proxy.
			if (AuthCookie == null)
				AuthCookie = Utilities.TranslateCookie(HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName]);

			var rsAuthCookie = AuthCookie;
			if (rsAuthCookie != null)
				request.CookieContainer.Add(rsAuthCookie);

			// -1 means no timeout, so long report calls are not cut off.
			request.Timeout = -1;
			request.Headers.Add("Accept-Language", HttpContext.Current.Request.Headers["Accept-Language"]);
			return request;
		}

		private Cookie _authcookie;
		/// <summary>
		/// Looks up the custom auth cookie lazily; while it is absent the value stays null and each
		/// read looks again.
		/// </summary>
		private Cookie AuthCookie
		{
			get
			{
				if (this._authcookie == null)
					this._authcookie =
						Utilities.TranslateCookie(HttpContext.Current.Request.Cookies[Utilities.CustomAuthCookieName]);
				return this._authcookie;
			}
			set { this._authcookie = value; }
		}
	}
}
