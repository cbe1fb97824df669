/*
 * Keeps a list of PageBreadcrumbs in the ASP.NET session under one key and builds back links from
 * it. Callers read and replace the whole list with GetBreadcrumbsFromSession and
 * SaveBreadcrumbsToSession and drop the newest page with RemoveLastUrl. BackUrl turns the newest
 * page's back URL into a link tagged with a BreadcrumbNumber parameter.
 */
namespace talnerex.Portal.UI.Components
{
    using System.Collections.Generic;
    using System.Web;
    using talnerex.Portal.UI.Utility;
    using System.Web.SessionState;

    public static class BreadcrumbsHelper
    {
        #region keys

        private static string _breadcrumbsSessionKey = "__Breadcrumbs";
        public static string BreadcrumbsNumberParameter = "BreadcrumbNumber";

        #endregion keys

        /// <summary>
        /// Null outside an HTTP request; the members below index it without a check, so they need a
        /// request with session state.
        /// </summary>
        private static HttpSessionState Session
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Session : null; }
        }

        /// <summary>
        /// BreadcrumbNumber is the total Items count over all stored pages; for example, pages with
        /// 2 and 3 items give 5. Empty when there is no list or the newest page has no back URL.
        /// </summary>
        public static string BackUrl
        {
            get
            {
                List<PageBreadcrumbs> breadcrumbs = GetBreadcrumbsFromSession();
                int breadcrumbLevel = 0;
                string backUrl = string.Empty;
                if (breadcrumbs != null && breadcrumbs.Count > 0)
                {
                    var lastIndex = breadcrumbs.Count - 1;

                    for (int i = 0; i <= lastIndex; i++)
                    {
                        breadcrumbLevel += breadcrumbs[i].Items.Count;
                    }

                    backUrl = breadcrumbs[lastIndex].PageBackUrl;
                }

                return !string.IsNullOrEmpty(backUrl) ? GetBreadcrumbUrl(backUrl, breadcrumbLevel) : string.Empty;
            }
        }

        /// <summary>
        /// Loads breadcrumbss object from Session
        /// </summary>
        public static List<PageBreadcrumbs> GetBreadcrumbsFromSession()
        {
            return (List<PageBreadcrumbs>)Session[_breadcrumbsSessionKey];
        }

        public static int PageBreadcrumbsCount
        {
            get
            {
                List<PageBreadcrumbs> breadcrumbs = (List<PageBreadcrumbs>)Session[_breadcrumbsSessionKey];
                return breadcrumbs != null ? breadcrumbs.Count : 0;
            }
        }

        /// <summary>
        /// Saves breadcrumbs object to Session
        /// </summary>
        public static void SaveBreadcrumbsToSession(List<PageBreadcrumbs> breadcrumbs)
        {
            Session[_breadcrumbsSessionKey] = breadcrumbs;
        }

        /// <summary>
        /// Removes breadcrumbs object from Session
        /// </summary>
        public static void RemoveBreadcrumbsFromSession()
        {
            // Stores null instead of removing the key; the readers here treat null as having no
            // breadcrumbs, for example PageBreadcrumbsCount returns 0.
            Session[_breadcrumbsSessionKey] = null;
        }

        /// <summary>
        /// Returns null for a null or empty url; otherwise it appends "BreadcrumbNumber=n" through
        /// UrlHelper.AddParameterToUrl.
        /// </summary>
        public static string GetBreadcrumbUrl(string url, int breadCrumbNumber)
        {
            string requestUrl = null;
            if (!string.IsNullOrEmpty(url))
            {
                string breadCrumbNumberStr = string.Format("{0}={1}", BreadcrumbsNumberParameter, breadCrumbNumber);
                requestUrl = UrlHelper.AddParameterToUrl(url, breadCrumbNumberStr);
            }
            return requestUrl;
        }

        /// <summary>
        /// Removes only the newest page; a missing or empty list is written back as it was.
        /// </summary>
        public static void RemoveLastUrl()
        {
           List<PageBreadcrumbs> breadcrumbs = (List<PageBreadcrumbs>)Session[_breadcrumbsSessionKey];

           if (breadcrumbs != null && breadcrumbs.Count > 0)
           {
               breadcrumbs.RemoveAt(breadcrumbs.Count - 1);
           }

            Session[_breadcrumbsSessionKey] = breadcrumbs;
        }
    }

    /// <summary>
    /// A URL and its breadcrumb number, the same pair that GetBreadcrumbUrl combines.
    /// </summary>
    public class BreadcrumbsBackUrlParameters
    {
        public string URL;
        public int BreadcrumbNumber;
    }
}
