/*
 * Holds one breadcrumb link as display text and a target URL; both start empty but are overwritten
 * by whatever the constructor receives, null included.
 */
namespace talnerex.Portal.UI.Components
{
    public class BreadcrumbItem
    {
        private string _url = string.Empty;
        private string _text = string.Empty;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public BreadcrumbItem(string text, string url)
        {
            _text = text;
            _url = url;
        }
    }
}
