/*
 * Credentials for the report viewer: it supplies the given Windows identity for impersonation and,
 * under forms authentication, the user's forms authentication cookie.
 */
using System.Net;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using Microsoft.Reporting.WebForms;
using talnerex.SPS.Config;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
	public sealed class SpsUserReportServerCredentials : IReportServerCredentials
	{
		private WindowsIdentity _impersonationUser;

		public SpsUserReportServerCredentials(WindowsIdentity logonIdentity)
		{
			this._impersonationUser = logonIdentity;
		}

		public bool GetFormsCredentials(out Cookie authCookie, out string userName, out string password, out string authority)
		{
			// No cookie is sent unless forms authentication is on and neither viewer integrated
			// security nor the Console STS setting is enabled.
			if (!Provider.Instance.GetBoolean("talnerex.SPS.ReportingServices-useFormsAuthentication", false) ||
				Provider.Instance.GetBoolean("talnerex.SPS.ReportingServices-useViewerIntegratedSecurity", false) ||
				 Provider.Instance.GetBoolean("talnerex.SPS.Console-enableSts", false))
			{
				authCookie = null;
				userName = null;
				password = null;
				authority = null;
				return false;
			}

			userName = password = authority = null;
			var httpCookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
			// Without a forms cookie the user is sent to the login page.
			if (httpCookie == null) HttpContext.Current.Response.Redirect(FormsAuthentication.LoginUrl);
			var cookie = new Cookie(httpCookie.Name, httpCookie.Value);
			// A cookie without a domain gets the request's server name in upper case, so the
			// copied cookie always has a domain.
			if (httpCookie.Domain == null)
			{
				cookie.Domain = HttpContext.Current.Request.ServerVariables["SERVER_NAME"].ToUpper();
			}
			cookie.Expires = httpCookie.Expires;
			cookie.Path = httpCookie.Path;
			cookie.Secure = httpCookie.Secure;
			authCookie = cookie;
			return true;
		}

		public WindowsIdentity ImpersonationUser { get { return _impersonationUser; } }

		/// <summary>
		/// No network credentials are given; access relies on impersonation or the cookie.
		/// </summary>
		public ICredentials NetworkCredentials { get { return null; } }
	}
}
