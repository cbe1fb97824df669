using System.Text.RegularExpressions;

namespace talnerex.ServiceManager.Client
{
    /// <summary>
    /// Helpers for showing service desk texts in the portal.
    /// </summary>
    public static class UIHelper
    {
        private static readonly Regex AnchorTag = new Regex(@"<a\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex TargetAttribute = new Regex(@"\starget\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// The HTML is shown inside a frame, so every link is made to open in a new window: a target
        /// the link already has is replaced by "_blank", a link without one gets it. Null stays null.
        /// </summary>
        public static string FixUrlTarget(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            return AnchorTag.Replace(html, m =>
            {
                string tag = TargetAttribute.Replace(m.Value, string.Empty);
                int end = tag.EndsWith("/>") ? tag.Length - 2 : tag.Length - 1;
                return tag.Substring(0, end) + " target=\"_blank\"" + tag.Substring(end);
            });
        }
    }
}
