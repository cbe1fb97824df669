using System.Web;

namespace Valnonex.Common.Html
{
    /// <summary>
    /// Changes to HTML texts.
    /// </summary>
    public static class HtmlContentHelper
    {
        /// <summary>
        /// Puts the text (HTML-encoded) as a heading of the given level (1-6) in front of the
        /// content, in bold when asked; null content gives the heading alone.
        /// </summary>
        public static string AddHeaderToHtmlContent(string htmlContent, string header, int level, bool bold)
        {
            string text = HttpUtility.HtmlEncode(header ?? string.Empty);
            if (bold)
                text = "<b>" + text + "</b>";
            return $"<h{level}>{text}</h{level}>" + (htmlContent ?? string.Empty);
        }
    }
}
