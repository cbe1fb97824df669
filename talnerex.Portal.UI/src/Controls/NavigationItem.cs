namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// One entry of the portal's navigation: a top tab, a side navigation node or a breadcrumb.
    /// </summary>
    public class NavigationItem
    {
        public NavigationItem()
        {
        }

        public NavigationItem(string url, string text)
        {
            Url = url;
            Text = text;
        }

        public NavigationItem(string url, string text, string id, bool isActive) : this(url, text)
        {
            ID = id;
            IsActive = isActive;
        }

        public string Url { get; set; }

        public string Text { get; set; }

        public string ID { get; set; }

        public bool IsActive { get; set; }
    }
}
