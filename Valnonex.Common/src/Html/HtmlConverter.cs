using System.Net;
using System.Text.RegularExpressions;

namespace Valnonex.Common.Html
{
    /// <summary>
    /// Converts between HTML and plain text: line-breaking elements become line breaks, other tags
    /// are dropped and entities decoded; plain text is encoded and its line breaks become &lt;br /&gt;.
    /// </summary>
    public static class HtmlConverter
    {
        private static readonly Regex HiddenBlocks = new Regex(@"<(script|style|head)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Whitespace = new Regex(@"\s+");
        private static readonly Regex LineBreaks = new Regex(@"<br\s*/?>|</(p|div|li|tr|h[1-6]|table|ul|ol)\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tags = new Regex(@"<!--.*?-->|<[^>]*>", RegexOptions.Singleline);
        private static readonly Regex SpaceAroundNewLines = new Regex(@"[ \t]*\n[ \t]*");
        private static readonly Regex EmptyLines = new Regex(@"\n{3,}");
        private static readonly Regex HtmlTag = new Regex(@"</?[a-zA-Z][a-zA-Z0-9]*(\s[^<>]*)?/?>");
        private static readonly Regex AnchorStartTag = new Regex(@"<a\b([^>]*\bhref\s*=[^>]*?)(/?)>", RegexOptions.IgnoreCase);
        private static readonly Regex TargetAttribute = new Regex(@"\btarget\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);

        public static string ConvertHtmlToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            string text = HiddenBlocks.Replace(html, string.Empty);
            // Source line breaks are only whitespace in HTML; the markup decides where lines end.
            text = Whitespace.Replace(text, " ");
            text = LineBreaks.Replace(text, "\n");
            text = Tags.Replace(text, string.Empty);
            text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');
            text = SpaceAroundNewLines.Replace(text, "\n");
            text = EmptyLines.Replace(text, "\n\n");
            return text.Trim().Replace("\n", "\r\n");
        }

        /// <summary>
        /// True when the text holds at least one HTML start or end tag (for example "&lt;p&gt;" or
        /// "&lt;/b&gt;"); a lone "&lt;" or "a &lt; b &gt; c" is plain text.
        /// </summary>
        public static bool IsHtml(string text)
        {
            return !string.IsNullOrEmpty(text) && HtmlTag.IsMatch(text);
        }

        /// <summary>
        /// Makes every link (anchor with href) open in a new window: an existing target is replaced
        /// by target="_blank", otherwise the attribute is added.
        /// </summary>
        public static string AdjustAnchorsWithBlankTarget(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            return AnchorStartTag.Replace(html, m =>
            {
                string attributes = m.Groups[1].Value;
                attributes = TargetAttribute.IsMatch(attributes)
                    ? TargetAttribute.Replace(attributes, "target=\"_blank\"")
                    : attributes.TrimEnd() + " target=\"_blank\"";
                return "<a" + attributes + m.Groups[2].Value + ">";
            });
        }

        public static string ConvertPlainTextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            string html = WebUtility.HtmlEncode(text);
            return html.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "<br />");
        }
    }
}
