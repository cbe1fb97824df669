/*
 * Follows a mail text from editor HTML to final text. HtmlTranslatorNonRada.ConvertHtml turns each
 * editor placeholder into a place_holder element, or a cell_place_holder inside a table, with a
 * styled span built from the XAML font attributes. PlaceHolderReplaceManager then puts values in
 * by id. A dynamic table is cut into a DYNAMIC_TABLE wrapper with an empty ROW_PROTOTYPE, and
 * PlaceHolderDynamicTablesManager builds rows from the row prototype that are put back into it.
 * PlaceHolderCacheManager keeps prototypes per activity, property and culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;
using Valnonex.Workflows.Activities.Common.Managers;
using Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager;
using Xunit;

namespace Valnonex.Workflows.Activities.Common.Tests
{
    public class PlaceHolderTests
    {
        /// <summary>
        /// The span ConvertHtml writes from the TextBlock attributes in Placeholder. Colors lose
        /// their alpha byte: #FF112233 becomes #112233 and #FFFFFFFF becomes #FFFFFF. A FontSize of
        /// 10.5 becomes 10.5px.
        /// </summary>
        private const string Span = "<span style=\"font-family: 'Arial';font-style: Normal;font-weight: Bold;font-size: 10.5px;color: #112233;background-color: #FFFFFF;\">";

        // An editor placeholder as the rich-text editor writes it: its XAML in a comment, a stand-in image, a closing comment.
        private static string Placeholder(string borderTag, string tag, bool closed = true)
        {
            return "<!--{InlineUIContainer}<InlineUIContainer xmlns:av=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                + "<av:Border Tag=\"" + borderTag + "\"><av:TextBlock Tag=\"" + tag + "\" FontSize=\"10.5\" Foreground=\"#FF112233\" Background=\"#FFFFFFFF\" "
                + "FontFamily=\"Arial\" FontWeight=\"Bold\" FontStyle=\"Normal\" /></av:Border></InlineUIContainer>--><img src=\"ph.png\">"
                + (closed ? "<!--{/InlineUIContainer}-->" : string.Empty);
        }

        [Fact]
        public void EditorHtmlBecomesMailTextWithVariableValues()
        {
            // The tag "Ticket;Owner" gives the id "TicketOwner": prefix and name joined without
            // the semicolon.
            string prototype = HtmlTranslatorNonRada.ConvertHtml("<html><head></head><body><p><span>Dear </span>" + Placeholder("0", "Ticket;Owner") + "<span>, hello</span></p></body></html>");
            Assert.Contains("<place_holder id=\"TicketOwner\">", prototype);

            string text = PlaceHolderReplaceManager.ReplacePlaceHoldersByValues(new Dictionary<string, string> { { "TicketOwner", "Ann" } }, prototype);

            // The marker comments stay but are emptied, the value goes inside the styled span, and
            // the img is dropped.
            Assert.Contains("<p><span>Dear </span><!--{InlineUIContainer}-->" + Span + "Ann</span><!--{/InlineUIContainer}--><span>, hello</span></p>", text);
            Assert.DoesNotContain("img", text);
        }

        [Fact]
        public void PlaceholderWithoutClosingCommentIsLeftAsItIs()
        {
            // Without its closing comment the placeholder is not converted and stays as it was.
            string prototype = HtmlTranslatorNonRada.ConvertHtml("<p><span>a</span>" + Placeholder("0", "Ticket;Owner", closed: false) + "</p>");
            Assert.DoesNotContain("place_holder", prototype);
            Assert.Contains("<!--{InlineUIContainer}<InlineUIContainer", prototype);
        }

        [Theory]
        [InlineData("Owner")]
        [InlineData("a;b;c")]
        public void PlaceholderTagMustHoldPrefixAndName(string tag)
        {
            // A tag with one part or three parts throws InvalidOperationException; exactly two
            // parts separated by a semicolon are needed.
            Assert.Throws<InvalidOperationException>(() => HtmlTranslatorNonRada.ConvertHtml("<p><span>a</span>" + Placeholder("0", tag) + "</p>"));
        }

        [Fact]
        public void VariableMissingFromValuesStopsTheReplacement()
        {
            string prototype = HtmlTranslatorNonRada.ConvertHtml("<p><span>a</span>" + Placeholder("0", "Ticket;Owner") + "</p>");
            // The values have no "TicketOwner", so replacement throws instead of leaving the
            // placeholder in place.
            Assert.Throws<InvalidOperationException>(() => PlaceHolderReplaceManager.ReplacePlaceHoldersByValues(new Dictionary<string, string> { { "TicketState", "x" } }, prototype));
        }

        [Fact]
        public void DynamicTableIsFilledWithOneRowPerDataRow()
        {
            // Preparing the table section needs the WPF-based table schema (no Mono runtime), so the row prototype is cut here.
            var tableId = "TableID_" + Guid.NewGuid();
            // A tag that begins with "TableID_" becomes a cell_place_holder whose span holds a {0}
            // format slot. The regex takes the tr element as the row prototype.
            string row = Regex.Match(HtmlTranslatorNonRada.ConvertHtml("<table><tbody><tr><td><p>" + Placeholder("0", tableId) + "</p></td></tr></tbody></table>"), "<tr>.*</tr>").Value;
            Assert.Equal("<tr><td><p><!--{InlineUIContainer}--><cell_place_holder id=\"" + tableId + "\">" + Span + "{0}</span></cell_place_holder><!--{/InlineUIContainer}--></p></td></tr>", row);

            var data = new DataTable();
            data.Columns.Add("Name");
            var columns = new List<DynamicColumn> { new DynamicColumn { Index = 0, AttributeType = AttributeType.StringType } };
            // Builds one copy of the row per DataRow, with {0} replaced by the value in column
            // Index 0. The empty dictionary ties no currency column.
            string rows = PlaceHolderDynamicTablesManager.GenerateTableRowsBasedOnPrototype(new[] { data.Rows.Add("Ann"), data.Rows.Add("Bob") }, row, columns, new Dictionary<int, int>());
            // The DYNAMIC_TABLE wrapper is removed and ROW_PROTOTYPE is replaced by the rows
            // stored for that table id.
            string filled = PlaceHolderReplaceManager.ReplaceDynamicTableRowPrototypesByValues("<p>x</p><DYNAMIC_TABLE ID='" + tableId + "'><table><tr><th>Name</th></tr><ROW_PROTOTYPE></ROW_PROTOTYPE></table></DYNAMIC_TABLE>", new Dictionary<string, string> { { tableId, rows } });

            Assert.Equal("<p>x</p><table><tr><th>Name</th></tr>" + row.Replace("{0}", "Ann") + row.Replace("{0}", "Bob") + "</table>", filled);
            // A DYNAMIC_TABLE whose id has no entry in the dictionary throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => PlaceHolderReplaceManager.ReplaceDynamicTableRowPrototypesByValues(filled + "<DYNAMIC_TABLE ID='TableID_x'></DYNAMIC_TABLE>", new Dictionary<string, string>()));
        }

        /// <summary>
        /// Int 7 with "0.0" gives "7.0", and decimal 2.5 with "0.00" gives "2.50". Currency with
        /// "CC" appends the code from the tied column ("12.50 EUR"), while "N" gives only "12.50".
        /// DBNull gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(AttributeType.IntType, "0.0", 7, null, "7.0")]
        [InlineData(AttributeType.DecimalType, "0.00", 2.5, null, "2.50")]
        [InlineData(AttributeType.Currency, "CC", 12.5, "EUR", "12.50 EUR")]
        [InlineData(AttributeType.Currency, "N", 12.5, "EUR", "12.50")]
        [InlineData(AttributeType.StringType, null, null, null, "")]
        public void TableCellsAreFormattedByColumnType(AttributeType type, string format, object value, string currency, string expected)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture fixes "." as the decimal separator whatever the machine's culture
            // is; the finally block restores the old culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var data = new DataTable();
                data.Columns.Add("Value", typeof(object));
                data.Columns.Add("Currency");
                var column = new DynamicColumn { Index = 0, AttributeType = type, Format = format == null ? null : new DynamicColumnFormat(format, string.Empty) };

                // The dictionary ties column 0 to column 1, where the currency code "EUR" is read
                // for the Currency cases.
                string row = PlaceHolderDynamicTablesManager.GenerateTableRowsBasedOnPrototype(new[] { data.Rows.Add(value ?? DBNull.Value, currency) }, "<td>{0}</td>", new List<DynamicColumn> { column }, new Dictionary<int, int> { { 0, 1 } });

                Assert.Equal("<td>" + expected + "</td>", row);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // HtmlPrototype needs the WPF-based table schema (no Mono runtime), so the table section is cut through the action's handler.
        private class TableSectionCutter : InjectCustomTableSectionAction
        {
            /// <summary>
            /// Runs ReplaceActionHandler on each table element, matched non-greedily. As a side
            /// effect the handler fills DicDynTableRows.
            /// </summary>
            public string Cut(string html) => Regex.Replace(html, "<table[^>]+>[\\s\\S]*?</table>", ReplaceActionHandler);
        }

        [Fact]
        public void RowPrototypeStopsAtItsOwnRow()
        {
            string cell = "<td class=\"c\"><p class=\"p\"><!--{InlineUIContainer}--><cell_place_holder id=\"TableID_1\">{0}</cell_place_holder><!--{/InlineUIContainer}--></p></td>";
            string footer = "<tr><td class=\"c\"><p class=\"p\">Sum</p></td></tr>";
            var cutter = new TableSectionCutter();

            string html = cutter.Cut("<table border=\"1\"><tr>" + cell + cell + "</tr>" + footer + "</table>");

            // The first tr, which holds the cell placeholder, becomes the prototype and the footer
            // row after it stays in place. The table's attributes are kept, and the wrapper takes
            // its ID from the placeholder id.
            Assert.Equal("<DYNAMIC_TABLE ID='TableID_1'><table border=\"1\"><ROW_PROTOTYPE></ROW_PROTOTYPE>" + footer + "</table></DYNAMIC_TABLE>", html);
            Assert.Equal("<tr>" + cell + cell + "</tr>", cutter.DicDynTableRows["TableID_1"]);
        }

        [Fact]
        public void PrototypeIsCachedPerActivityPropertyAndCulture()
        {
            var activityId = Guid.NewGuid();
            PlaceHolderCacheManager.AddPropertyByLocale(activityId, "Body", 9, "<p>en</p>");
            // A second add for the same activity, property and culture, shown here for culture 9,
            // replaces the first; culture 7 is kept apart.
            PlaceHolderCacheManager.AddPropertyByLocale(activityId, "Body", 7, "<p>de</p>");
            PlaceHolderCacheManager.AddPropertyByLocale(activityId, "Body", 9, "<p>en2</p>");

            Assert.Equal("<p>en2</p>", PlaceHolderCacheManager.GetHtmlPrototypeForPropertyByLocale(activityId, "Body", 9).Html);
            Assert.Equal("<p>de</p>", PlaceHolderCacheManager.GetHtmlPrototypeForPropertyByLocale(activityId, "Body", 7).Html);
            // A property that was never added is not contained.
            Assert.False(PlaceHolderCacheManager.Contains(activityId, "Subject", 9));
        }
    }
}
