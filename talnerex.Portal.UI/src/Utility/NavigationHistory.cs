using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Represents a navigation history container.
    /// </summary>
    public static class NavigationHistory
    {
        private static string _sessionKey = "__NavigationHistory";

        // The maximum size of list with page URLs.
        private static int _maxUrlCount = 25;

        // The index of the previous visited url.
        private static int _previousVisitedUrlIndex
        {
            get
            {
                object index = Session != null ? Session[_sessionKey + "Index"] : null;
                return index is int ? (int)index : -1;
            }
            set
            {
                if (Session != null)
                {
                    Session[_sessionKey + "Index"] = value;
                }
            }
        }

        /// <summary>
        /// Gets the last visited url.
        /// </summary>
        public static string LastVisitedUrl
        {
            get
            {
                List<string> visitedUrls = VisitedUrls;

                return visitedUrls.Count > 0 ? visitedUrls[visitedUrls.Count - 1] : String.Empty;
            }
        }

        /// <summary>
        /// Gets the second visited url.
        /// </summary>
        public static string PreviousVisitedUrl
        {
            get
            {
                string previousVisitedUrl = string.Empty;
                if (_previousVisitedUrlIndex >= 0)
                {
                    List<string> visitedUrls = VisitedUrls;
                    if (visitedUrls.Count > _previousVisitedUrlIndex)
                    {
                        previousVisitedUrl = visitedUrls[_previousVisitedUrlIndex];
                    }
                }

                return previousVisitedUrl;
            }
        }

        /// <summary>
        /// Gets a reference to the current session object.
        /// </summary>
        private static HttpSessionState Session
        {
            get
            {
                return HttpContext.Current != null ? HttpContext.Current.Session : null;
            }
        }

        /// <summary>
        /// Gets a list with the all visited pages.
        /// </summary>
        private static List<string> VisitedUrls
        {
            get
            {
                List<string> visitedUrlList = new List<string>();
                if (Session != null)
                {
                    visitedUrlList = (List<String>)Session[_sessionKey];
                    if (visitedUrlList == null)
                    {
                        visitedUrlList = new List<string>();
                        Session[_sessionKey] = visitedUrlList;
                    }
                }

                return visitedUrlList;
            }
        }

        /// <summary>
        /// Adds a visited page to visit urls list.
        /// </summary>
        /// <param name="page">Reference to the current page.</param>
        public static void Add(Page page)
        {
            if (!page.IsPostBack)
            {
                string currentPageUrl = page.Request.Url.ToString();

                List<string> visitedUrls = VisitedUrls;
                if (visitedUrls.Count <= 0 || String.Compare(visitedUrls[visitedUrls.Count - 1], currentPageUrl, true, CultureInfo.InvariantCulture) != 0)
                {
                    if (!IsBackPage(page))
                    {
                        if (visitedUrls.Count > 0)
                        {
                            _previousVisitedUrlIndex = visitedUrls.Count - 1;
                        }

                        visitedUrls.Add(currentPageUrl);
                        if (visitedUrls.Count > _maxUrlCount)
                        {
                            visitedUrls.RemoveAt(0);
                            _previousVisitedUrlIndex--;
                        }
                    }
                    else if (_previousVisitedUrlIndex >= 0)
                    {
                        _previousVisitedUrlIndex--;
                        if (visitedUrls.Count > 0)
                        {
                            visitedUrls.RemoveAt(visitedUrls.Count - 1);
                        }
                    }

                    if (Session != null)
                    {
                        Session[_sessionKey] = visitedUrls;
                    }
                }
            }
        }

        /// <summary>
        /// Determines, whether the the will to be processed is a back page.
        /// </summary>
        /// <param name="page">The page object to be checked.</param>
        /// <returns>Boolean value. TRUE if the page is a back page, else FALSE.</returns>
        public static bool IsBackPage(Page page)
        {
            return !String.IsNullOrEmpty(PreviousVisitedUrl) &&
                String.Compare(PreviousVisitedUrl, page.Request.Url.ToString(), true, CultureInfo.InvariantCulture) == 0;
        }
    }
}
