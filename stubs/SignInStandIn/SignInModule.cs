// Stand-in for the platform's sign-in, which no part holds (the pages send an expired session to
// /SPS/Logon/AuthLogon.aspx): it signs each request of the web application in as the one user that
// web.config's appSettings name (SignIn.LoginName, SignIn.UserFragmentID, SignIn.UserObjectID and
// SignIn.Roles, the role ids separated by commas), as a real user record would give them.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;
using System.Web;
using talnerex.SPS.Security;

namespace SignInStandIn
{
    public class SignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) => SignIn(((HttpApplication)sender).Context);
        }

        /// <summary>
        /// The request's user and the thread's principal become the configured user's SpsPrincipal.
        /// </summary>
        private static void SignIn(HttpContext context)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            Guid userFragmentId = Guid.Parse(settings["SignIn.UserFragmentID"]);
            var identity = new SpsIdentity(settings["SignIn.LoginName"], userFragmentId, userFragmentId, Guid.Empty, Guid.Empty)
            {
                UserObjectID = Guid.Parse(settings["SignIn.UserObjectID"])
            };
            var principal = new SpsPrincipal(identity, (settings["SignIn.Roles"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            context.User = principal;
            Thread.CurrentPrincipal = principal;
        }

        public void Dispose()
        {
        }
    }
}
