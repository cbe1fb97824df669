/*
 * Checks that NavigationHistory keeps a separate list of visits for each session, and that
 * PreviousVisitedUrl gives the page before the current one. Visit builds a fresh HttpContext for a
 * URL, attaches the given session and sets HttpContext.Current before calling
 * NavigationHistory.Add, so the history works on the session of the simulated request.
 */
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using talnerex.Portal.UI.Utility;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class NavigationHistoryTests
    {
        private static HttpSessionStateContainer NewSession(string id)
        {
            // An in-process session with the given id, so each simulated user has its own item
            // collection.
            return new HttpSessionStateContainer(id, new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }

        private static void Visit(HttpSessionStateContainer session, string url)
        {
            HttpContext.Current = null;
            var page = new Page();
            var context = new HttpContext(new HttpRequest("x.aspx", url, ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            HttpContext.Current = context;
            // the request a page gets when it is processed
            typeof(Page).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, context.Request);
            NavigationHistory.Add(page);
        }

        [Fact]
        public void PreviousVisitedUrl_IsThePageBeforeTheCurrentOne_PerSession()
        {
            var first = NewSession("first");
            var second = NewSession("second");
            try
            {
                // After 26 visits, p26 is the current page, so the previous page is p25.
                for (int i = 1; i <= 26; i++)
                    Visit(first, "http://localhost/p" + i + ".aspx");
                Assert.Equal("http://localhost/p25.aspx", NavigationHistory.PreviousVisitedUrl);

                // going back in the first session while another session browses
                Visit(second, "http://localhost/a.aspx");
                Visit(second, "http://localhost/b.aspx");
                // Returning to p25 in the first session after the second session's visits must
                // give p24, which shows the other session left this history untouched.
                Visit(first, "http://localhost/p25.aspx");
                Assert.Equal("http://localhost/p24.aspx", NavigationHistory.PreviousVisitedUrl);
            }
            finally
            {
                // Clears the static current context so later tests don't see this request.
                HttpContext.Current = null;
            }
        }
    }
}
