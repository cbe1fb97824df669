/*
 * Converts between Telerik RadDocument objects and HTML strings, and uses PreMailer to move CSS
 * from style blocks into inline attributes. The static constructor builds two HTML format
 * providers with the same settings. FormatProvider handles imports and exports with no event
 * handlers attached. FormatExportingProvider carries the handlers that rewrite placeholder UI
 * containers during export. DocumentToHtml and DocumentToHtmlForPlainText swap which handler is
 * subscribed on that shared static provider before exporting, so one provider emits either styled
 * placeholder markup or bracketed variable names.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using PreMailer.Net;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.Model;

namespace Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager
{
    internal static class HtmlConverter
    {
        /// <summary>
        /// Used for every import and for exports when isRadHtml is true; this class attaches no
        /// exporting handlers to it, so placeholders export with the provider's default handling.
        /// </summary>
        private static readonly HtmlFormatProvider FormatProvider;

        /// <summary>
        /// The only provider whose InlineUIContainerExporting event this class subscribes to, so
        /// placeholder rewriting happens only on exports that go through it.
        /// </summary>
        private static readonly HtmlFormatProvider FormatExportingProvider;

        private static CultureInfo _stylesCultureInfo;

        /// <summary>
        /// Lazily builds a culture with "." as decimal separator and no group separator, so a font
        /// size of 10.5 is written as "10.5" in CSS whatever the current culture is; the field is
        /// filled on first use without locking.
        /// </summary>
        private static CultureInfo StylesCultureInfo
        {
            get
            {
                if (_stylesCultureInfo != null)
                {
                    return _stylesCultureInfo;
                }

                _stylesCultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                _stylesCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                _stylesCultureInfo.NumberFormat.NumberGroupSeparator = string.Empty;

                return _stylesCultureInfo;
            }
        }

        /// <summary>
        /// Runs once before first use, so both providers share identical import and export settings
        /// before any handler is attached.
        /// </summary>
        static HtmlConverter()
        {
            FormatProvider = new HtmlFormatProvider();
            FormatExportingProvider = new HtmlFormatProvider();

            foreach (HtmlFormatProvider formatProvider in new[] { FormatProvider, FormatExportingProvider })
            {
                HtmlExportSettings exportSettings = formatProvider.ExportSettings;
                // A new settings object with Fragment export level is created only when none
                // exists; existing export settings keep their level but still get DontExportStyles
                // below.
                if (exportSettings == null)
                {
                    exportSettings = new HtmlExportSettings
                    {
                        DocumentExportLevel = DocumentExportLevel.Fragment
                    };
                    formatProvider.ExportSettings = exportSettings;
                }

                // Keeps the document's style repository out of the exported HTML.
                exportSettings.StyleRepositoryExportMode = StyleRepositoryExportMode.DontExportStyles;

                HtmlImportSettings importSettings = formatProvider.ImportSettings;

                if (importSettings == null)
                {
                    formatProvider.ImportSettings = importSettings = new HtmlImportSettings();
                }

                importSettings.UseDefaultStylesheetForFontProperties = true;
            }
        }

        /// <summary>
        /// The default of true selects the handler-free FormatProvider; false selects
        /// FormatExportingProvider.
        /// </summary>
        private static HtmlFormatProvider GetHtmlFormatter(bool isRadHtml = true)
        {
            return isRadHtml ? FormatProvider : FormatExportingProvider;
        }

        /// <summary>
        /// Removes the styled handler, attaches the plain-text one for this single export, and
        /// detaches it in finally even if Export throws. The styled handler is not re-added here;
        /// the next DocumentToHtml call adds it again.
        /// </summary>
        public static string DocumentToHtmlForPlainText(RadDocument document)
        {
            try
            {
                FormatExportingProvider.ExportSettings.InlineUIContainerExporting -= OnPlaceholderExporting;
                FormatExportingProvider.ExportSettings.InlineUIContainerExporting += OnPlaceholderExportingForPlainText;
                return GetHtmlFormatter(false).Export(document);
            }
            finally
            {
                FormatExportingProvider.ExportSettings.InlineUIContainerExporting -= OnPlaceholderExportingForPlainText;
            }
        }

        public static string DocumentToHtml(RadDocument document, bool isRadHtml = true)
        {
            // Removing before adding keeps exactly one subscription however often this is called,
            // since removing a delegate that isn't subscribed does nothing. With isRadHtml true,
            // the subscription is still made but the provider used does not raise it.
            FormatExportingProvider.ExportSettings.InlineUIContainerExporting -= OnPlaceholderExporting;
            FormatExportingProvider.ExportSettings.InlineUIContainerExporting += OnPlaceholderExporting;

            return GetHtmlFormatter(isRadHtml).Export(document);
        }

        public static RadDocument HtmlToDocument(string html)
        {
            return GetHtmlFormatter(true).Import(html);
        }

        /// <summary>
        /// Returns the input unchanged when it is null, blank, or has no "&lt;style " (with
        /// trailing space, any case); only then does PreMailer run, removing the style elements
        /// when removeStyleElements is true.
        /// </summary>
        public static string NormalizeHtml(string html, bool removeStyleElements = false)
        {
            if (string.IsNullOrWhiteSpace(html) || html.IndexOf("<style ", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                return html;
            }
            // Only this exact uppercase, unquoted spelling is rewritten to the lowercase quoted
            // form; other spellings reach PreMailer as they are.
            html = html.Replace("<STYLE type=text/css>", "<style type=\"text/css\">").Replace("</STYLE>", "</style>");
            return PreMailer.Net.PreMailer.MoveCssInline(html, removeStyleElements).Html;
        }

        /// <summary>
        /// Handles only containers whose UiElement is a Border with a TextBlock child; anything
        /// else returns early with the export untouched. For a non-table Tag such as " Status ",
        /// the trimmed "Status" goes through GetPlaceHolderVariableName and the result is emitted
        /// inside square brackets.
        /// </summary>
        private static void OnPlaceholderExportingForPlainText(object sender, InlineUIContainerExportingEventArgs e)
        {
            var container = e.InlineUIContainer.UiElement as Border;

            var textBlock = container?.Child as TextBlock;

            if (textBlock == null)
            {
                return;
            }

            // Convert.ToString turns a null Tag into an empty string, so a missing Tag counts as a
            // non-table placeholder instead of throwing.
            var isTable = Convert.ToString(textBlock.Tag).StartsWith("TableID_");

            if (!isTable)
            {

                e.HtmlContent = $"[{PlaceHolderReplaceManager.GetPlaceHolderVariableName(Convert.ToString(textBlock.Tag).Trim())}]";
            }

            // Cleared for table and non-table placeholders alike; table placeholders keep the
            // provider's default HTML content.
            e.CommentContent = string.Empty;
        }

        /// <summary>
        /// Emits a span that copies the TextBlock's font, colours and first text decoration as
        /// inline CSS, wrapped in cell or placeholder begin/end tags from
        /// PlaceHolderReplaceManager.
        /// </summary>
        private static void OnPlaceholderExporting(object sender, InlineUIContainerExportingEventArgs e)
        {
            var container = e.InlineUIContainer.UiElement as Border;
            var textBlock = container?.Child as TextBlock;

            if (textBlock == null)
            {
                return;
            }

            string fontSize = textBlock.FontSize.ToString(StylesCultureInfo);
            // A brush's string form is "#AARRGGBB", and Remove(1, 2) drops the alpha pair, e.g.
            // "#FF336699" becomes "#336699". A null Background gives an empty colour; Foreground
            // has no null check.
            string bgColor = textBlock.Background?.ToString().Remove(1, 2) ?? string.Empty;
            string fgColor = textBlock.Foreground.ToString().Remove(1, 2);
            string fontFamily = textBlock.FontFamily.ToString();
            string fontWeight = textBlock.FontWeight.ToString();
            string fontStyle = textBlock.FontStyle.ToString();
            // Only the first decoration's location, such as Underline, is exported.
            string textdecoration = textBlock.TextDecorations != null && textBlock.TextDecorations.Count > 0
                     ? textBlock.TextDecorations[0].Location.ToString()
                     : string.Empty;

            var isTable = Convert.ToString(textBlock.Tag).StartsWith("TableID_");
            if (isTable)
            {
                var textDecorationExportLine = string.IsNullOrEmpty(textdecoration)
                    ? string.Empty
                    : $"text-decoration: {textdecoration};";

                // Triple braces put literal braces around the Border's Tag, e.g. Tag "Amount"
                // yields "{Amount}"; the text-decoration declaration appears only when a
                // decoration exists.
                var tableContent = $"<span style=\"font-family: '{fontFamily}';font-style: {fontStyle};font-weight: {fontWeight};font-size: {fontSize}px;color: {fgColor};background-color: {bgColor};{textDecorationExportLine}\" >{{{Convert.ToString(container.Tag)}}}</span>";

                // CELL_PLACE_HOLDER_TAG_BEGIN is used as a format string filled with the
                // TextBlock's Tag.
                var dynamicTableContent = $"{string.Format(PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_BEGIN, textBlock.Tag)}{tableContent}{PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_END}";

                e.HtmlContent = dynamicTableContent;
            }
            else
            {
                var strTBText = Convert.ToString(textBlock.Tag).Trim();
                var placeHolderContent = PlaceHolderReplaceManager.GetPlaceHolderVarNameWithPrefix(strTBText);

                string replaceContent;

                if (!string.IsNullOrEmpty(textdecoration))
                {
                    // The doubled braces leave a literal "{0}" in the span, which
                    // ReplacePlaceHolderAction later fills through string.Format with the
                    // variable's value.
                    replaceContent = $"<span style=\"font-family: '{fontFamily}';font-style: {fontStyle};font-weight: {fontWeight};font-size: {fontSize}px;color: {fgColor};background-color: {bgColor};text-decoration: {textdecoration};\" >{{0}}</span>";
                }
                else
                {
                    replaceContent = $"<span style=\"font-family: '{fontFamily}';font-style: {fontStyle};font-weight: {fontWeight};font-size: {fontSize}px;color: {fgColor};background-color: {bgColor};\" >{{0}}</span>";
                }

                // Falls back to PLACE_HOLDER_ID_NOT_FOUND when the name lookup returns null or
                // empty.
                var fieldContent = !string.IsNullOrEmpty(placeHolderContent) ? placeHolderContent : PlaceHolderReplaceManager.PLACE_HOLDER_ID_NOT_FOUND;

                var placeHolderContentHtml = $"{string.Format(PlaceHolderReplaceManager.PLACE_HOLDER_TAG_BEGIN, fieldContent)}{replaceContent}{PlaceHolderReplaceManager.PLACE_HOLDER_TAG_END}";

                e.HtmlContent = placeHolderContentHtml;
            }

            e.CommentContent = string.Empty;
        }
    }
}
