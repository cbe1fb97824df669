using talnerex.SPS.Utility.Configuration;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Cleans user-supplied HTML down to the configured white list before it is shown or stored.
    /// </summary>
    public interface IHtmlSanitationProvider
    {
        string SanitizeHtml(string source);
    }

    public static class HtmlSanitizer
    {
        private static IHtmlSanitationProvider _provider = new HtmlAgilitySanitationProvider();

        public static IHtmlSanitationProvider Provider
        {
            get { return _provider; }
            set { _provider = value ?? new HtmlAgilitySanitationProvider(); }
        }

        public static string SanitizeHtml(string source)
        {
            return _provider.SanitizeHtml(source);
        }
    }
}
