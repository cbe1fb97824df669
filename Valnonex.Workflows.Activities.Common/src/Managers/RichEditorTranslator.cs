/*
 * Converts between Telerik RadDocument objects and HTML strings through
 * PlaceHolderManager.HtmlConverter, and cleans HTML by moving CSS inline, optionally after
 * stripping the InlineUIContainer comment markers.
 */
using System;

using Telerik.Windows.Documents.Model;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public static class RichEditorTranslator
    {
        //Translation to RadHtml format
        public static string TranslateRadDocumentToRadHtml(RadDocument radDocument)
        {
            if (radDocument != null)
            {
                return PlaceHolderManager.HtmlConverter.DocumentToHtml(radDocument, true);
            }
            else throw new InvalidOperationException("Could not translate from xaml into RadDocument format - radXaml argument is empty");
        }

        /// <summary>
        /// Empty input returns an empty string without parsing; otherwise the HTML is first turned
        /// into a document and then rendered by the converter's plain-text path.
        /// </summary>
        public static string TranslateRadHtmlToHtmlForPlainText(string radHtml)
        {
            if (string.IsNullOrEmpty(radHtml))
            {
                return string.Empty;
            }

            var document = TranslateHtmlToRadDocument(radHtml);
            if (document == null)
            {
                throw new InvalidOperationException("Could not translate from xaml into RadDocument format - radXaml argument is empty");
            }

            return PlaceHolderManager.HtmlConverter.DocumentToHtmlForPlainText(document);
        }

        /// <summary>
        /// Never throws for bad input: empty HTML and any conversion exception both give a new
        /// empty RadDocument, so callers cannot tell a parse failure from empty content.
        /// </summary>
        public static RadDocument TranslateHtmlToRadDocument(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return new RadDocument();
            }

            try
            {
                return PlaceHolderManager.HtmlConverter.HtmlToDocument(html);
            }
            catch
            {
                return new RadDocument();
            }
        }

        public static string MoveCssInline(string html)
        {            
            return PlaceHolderManager.HtmlConverter.NormalizeHtml(html, false);
        }

        public static string MoveCssInlineWithoutStyles(string html)
        {            
            return PlaceHolderManager.HtmlConverter.NormalizeHtml(html, true);
        }

        /// <summary>
        /// Removes the InlineUIContainer comment markers and then moves CSS inline; HTML treated
        /// this way no longer matches the row-prototype pattern of InjectCustomTableSectionAction,
        /// which needs those markers.
        /// </summary>
        public static string NormalizeHtml(string html)
        {
            html = html
                        .Replace("<!--{InlineUIContainer}-->", string.Empty)
                        .Replace("<!--{/InlineUIContainer}-->", string.Empty);
            return MoveCssInline(html);
        }
    }
}
