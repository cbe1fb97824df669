/*
 * Holds breadcrumb data for one page: a URL fixed at construction, a settable back URL and a
 * replaceable list of BreadcrumbItem entries, the last two starting empty instead of null.
 */
using System.Collections.Generic;

namespace talnerex.Portal.UI.Components
{
    public class PageBreadcrumbs
    {
        private string _pageUrl = string.Empty;
        public string PageUrl
        {
            get { return _pageUrl; }
        }

        private string _pageBackUrl = string.Empty;
        public string PageBackUrl
        {
            get { return _pageBackUrl; }
            set { _pageBackUrl = value; }
        }

        private List<BreadcrumbItem> _items = new List<BreadcrumbItem>();
        public List<BreadcrumbItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        /// <summary>
        /// This is the only place PageUrl is set, and a null argument is stored as is.
        /// </summary>
        public PageBreadcrumbs(string pageUrl)
        {
            _pageUrl = pageUrl;
        }
    }
}
