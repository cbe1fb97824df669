// Stand-in for Telerik.Windows.Documents.FormatProviders.Html, which no registry serves: exports a
// RadDocument to HTML and imports HTML into one. An inline UI container travels as its XAML in a
// "{InlineUIContainer}" comment, followed by its HTML content and a "{/InlineUIContainer}" comment.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public enum DocumentExportLevel
    {
        Document,
        Fragment
    }

    public enum StyleRepositoryExportMode
    {
        ExportStylesAsCssClasses,
        DontExportStyles
    }

    public class InlineUIContainerExportingEventArgs : EventArgs
    {
        public InlineUIContainerExportingEventArgs(InlineUIContainer inlineUIContainer, string htmlContent, string commentContent)
        {
            this.InlineUIContainer = inlineUIContainer;
            this.HtmlContent = htmlContent;
            this.CommentContent = commentContent;
        }

        public InlineUIContainer InlineUIContainer { get; }

        public string HtmlContent { get; set; }

        public string CommentContent { get; set; }
    }

    public class HtmlExportSettings
    {
        public DocumentExportLevel DocumentExportLevel { get; set; }

        public StyleRepositoryExportMode StyleRepositoryExportMode { get; set; }

        public event EventHandler<InlineUIContainerExportingEventArgs> InlineUIContainerExporting;

        internal InlineUIContainerExportingEventArgs OnInlineUIContainerExporting(InlineUIContainer container, string commentContent)
        {
            var args = new InlineUIContainerExportingEventArgs(container, string.Empty, commentContent);
            this.InlineUIContainerExporting?.Invoke(this, args);
            return args;
        }
    }

    public class HtmlImportSettings
    {
        public bool UseDefaultStylesheetForFontProperties { get; set; }
    }

    public class HtmlFormatProvider
    {
        internal const string ContainerComment = "{InlineUIContainer}";
        internal const string ContainerEndComment = "{/InlineUIContainer}";

        public HtmlFormatProvider()
        {
            this.ExportSettings = new HtmlExportSettings();
            this.ImportSettings = new HtmlImportSettings();
        }

        public HtmlExportSettings ExportSettings { get; set; }

        public HtmlImportSettings ImportSettings { get; set; }

        public string Export(RadDocument document)
        {
            var html = new StringBuilder();
            foreach (Block block in document.Blocks)
            {
                this.ExportElement(block, html);
            }

            // StyleRepositoryExportMode is never read here, so the output carries only bare p,
            // table and text markup with no style information, unlike Telerik's exporter, which
            // writes the document's formatting as CSS.
            return this.ExportSettings.DocumentExportLevel == DocumentExportLevel.Fragment
                ? html.ToString()
                : "<html><head></head><body>" + html + "</body></html>";
        }

        private void ExportElement(DocumentElement element, StringBuilder html)
        {
            switch (element)
            {
                case Paragraph paragraph:
                    html.Append("<p>");
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        this.ExportElement(inline, html);
                    }
                    html.Append("</p>");
                    break;
                case Span span:
                    html.Append(WebUtility.HtmlEncode(span.Text ?? string.Empty));
                    break;
                case InlineUIContainer container:
                    var args = this.ExportSettings.OnInlineUIContainerExporting(container, ContainerComment + XamlWriter.Save(container));
                    bool withComments = !string.IsNullOrEmpty(args.CommentContent);
                    if (withComments) html.Append("<!--").Append(args.CommentContent).Append("-->");
                    html.Append(args.HtmlContent);
                    if (withComments) html.Append("<!--").Append(ContainerEndComment).Append("-->");
                    break;
                case Table table:
                    html.Append("<table><tbody>");
                    foreach (TableRow row in table.Rows)
                    {
                        html.Append("<tr>");
                        foreach (TableCell cell in row.Cells)
                        {
                            html.Append("<td>");
                            foreach (Block block in cell.Blocks)
                            {
                                this.ExportElement(block, html);
                            }
                            html.Append("</td>");
                        }
                        html.Append("</tr>");
                    }
                    html.Append("</tbody></table>");
                    break;
            }
        }

        public RadDocument Import(string html)
        {
            var document = new RadDocument();
            var body = new HtmlParser().ParseDocument(html ?? string.Empty).Body;
            if (body != null)
            {
                ImportBlocks(body, document.Blocks);
            }

            return document;
        }

        private static bool IsBlock(INode node)
        {
            return node is IElement element && new[] { "P", "DIV", "TABLE", "H1", "H2", "H3", "H4", "H5", "H6", "LI", "UL", "OL", "BLOCKQUOTE", "PRE" }.Contains(element.TagName);
        }

        /// <summary>Block elements become paragraphs or tables; loose inline content is gathered into paragraphs.</summary>
        private static void ImportBlocks(INode parent, DocumentElementCollection<Block> blocks)
        {
            Paragraph loose = null;
            INode node = parent.FirstChild;
            while (node != null)
            {
                if (node is IElement element && element.TagName == "TABLE")
                {
                    loose = null;
                    blocks.Add(ImportTable(element));
                }
                else if (IsBlock(node) && ((IElement)node).Children.Any(c => IsBlock(c)))
                {
                    loose = null;
                    ImportBlocks(node, blocks);
                }
                else if (IsBlock(node))
                {
                    loose = null;
                    var paragraph = new Paragraph();
                    ImportInlines(node, paragraph);
                    blocks.Add(paragraph);
                }
                else
                {
                    if (loose == null)
                    {
                        loose = new Paragraph();
                        blocks.Add(loose);
                    }
                    node = ImportInline(node, loose);
                }

                node = node?.NextSibling;
            }
        }

        private static Table ImportTable(IElement tableElement)
        {
            var table = new Table();
            foreach (IElement rowElement in tableElement.QuerySelectorAll("tr").Where(r => r.Closest("table") == tableElement))
            {
                var row = new TableRow();
                foreach (IElement cellElement in rowElement.Children.Where(c => c.TagName == "TD" || c.TagName == "TH"))
                {
                    var cell = new TableCell();
                    ImportBlocks(cellElement, cell.Blocks);
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }

            return table;
        }

        private static void ImportInlines(INode parent, Paragraph paragraph)
        {
            INode node = parent.FirstChild;
            while (node != null)
            {
                node = ImportInline(node, paragraph)?.NextSibling;
            }
        }

        /// <summary>Imports one inline node and returns the last node it consumed.</summary>
        private static INode ImportInline(INode node, Paragraph paragraph)
        {
            if (node.NodeType == NodeType.Text)
            {
                paragraph.Inlines.Add(new Span(node.TextContent));
            }
            else if (node.NodeType == NodeType.Comment && node.NodeValue.StartsWith(ContainerComment))
            {
                // The content between the comments is the container's HTML stand-in: skipped.
                INode end = node.NextSibling;
                while (end != null && !(end.NodeType == NodeType.Comment && end.NodeValue == ContainerEndComment))
                {
                    end = end.NextSibling;
                }

                if (XamlReader.Parse(node.NodeValue.Substring(ContainerComment.Length)) is InlineUIContainer container)
                {
                    paragraph.Inlines.Add(container);
                }

                return end ?? node;
            }
            else if (node is IElement element && element.TagName == "BR")
            {
                paragraph.Inlines.Add(new Span("\n"));
            }
            else if (node is IElement)
            {
                ImportInlines(node, paragraph);
            }

            return node;
        }
    }
}
