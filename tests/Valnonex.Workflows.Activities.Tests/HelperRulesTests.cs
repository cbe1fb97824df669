/*
 * Checks the value and HTML/plain-text conversion helpers against fixed inputs. Each assertion
 * pairs a cell-like value with the value the helper returns: a typed object, text with spaces or
 * another letter case, DBNull, null or a wrong type. Where no conversion fits, the supplied
 * fallback comes back instead. The theories send markup and text through both directions of the
 * HTML converter and compare whole strings, CRLF line breaks included.
 */
using System;
using Valnonex.Common;
using Valnonex.Common.Html;
using Xunit;

namespace Valnonex.Workflows.Activities.Tests
{
    public class HelperRulesTests
    {
        /// <summary>
        /// Known Guid, so parse results can be compared with a fixed value.
        /// </summary>
        private static readonly Guid Id = new Guid("39571d08-9879-497b-831d-1dd03d1711ff");

        [Fact]
        public void ConvertHelper_ReadsCellValuesOrFallsBackToTheDefault()
        {
            Assert.Equal(Id, ConvertHelper.ParseGuid(Id));
            // A leading space and upper-case letters still parse to the same Guid.
            Assert.Equal(Id, ConvertHelper.ParseGuid(" " + Id.ToString().ToUpperInvariant()));
            // DBNull with no fallback gives Guid.Empty; the next line shows that an explicit
            // fallback is returned for text that is no Guid.
            Assert.Equal(Guid.Empty, ConvertHelper.ParseGuid(DBNull.Value));
            Assert.Equal(Id, ConvertHelper.ParseGuid("no guid", Id));

            Assert.Equal(10013, ConvertHelper.ParseInt("10013"));
            // A boxed short converts instead of falling back, so integer types other than int are
            // accepted.
            Assert.Equal(7, ConvertHelper.ParseInt((short)7, -1));
            // "1.5" is not an integer string, so the fallback -1 comes back rather than a
            // truncated 1.
            Assert.Equal(-1, ConvertHelper.ParseInt("1.5", -1));
            Assert.Equal(-1, ConvertHelper.ParseInt(null, -1));
            // long.MaxValue does not fit an int; the result is 0, the implicit default, not an
            // exception.
            Assert.Equal(0, ConvertHelper.ParseInt(long.MaxValue));

            Assert.Equal(string.Empty, ConvertHelper.ParseString(DBNull.Value));
            Assert.Equal("x", ConvertHelper.ParseString(null, "x"));
            Assert.Equal("1.5", ConvertHelper.ParseString(1.5m));

            // "1" and " True " read as true, "0" reads as false even with a true default, and
            // unrecognised text returns the default.
            Assert.True(ConvertHelper.ParseBool("1"));
            Assert.True(ConvertHelper.ParseBool(" True ", false));
            Assert.False(ConvertHelper.ParseBool("0", true));
            Assert.True(ConvertHelper.ParseBool("maybe", true));

            Assert.Equal(1234.5m, ConvertHelper.ParseDecimal("1234.5"));
            // A double 2.0 converts to 2m.
            Assert.Equal(2m, ConvertHelper.ParseDecimal(2.0));
            Assert.Equal(0m, ConvertHelper.ParseDecimal("abc"));

            var date = new DateTime(2024, 3, 1, 8, 30, 0);
            Assert.Equal(date, ConvertHelper.ParseDateTime(date));
            Assert.Equal(date, ConvertHelper.ParseDateTime("2024-03-01 08:30:00"));
            Assert.Equal(date, ConvertHelper.ParseDateTime(DBNull.Value, date));
        }

        [Theory]
        [InlineData("<p>Dear <b>Ann</b>,</p><p>your order&nbsp;#12 &amp; more</p>", "Dear Ann,\r\nyour order #12 & more")]
        [InlineData("line one<br/>line\n  two<BR>three", "line one\r\nline two\r\nthree")]
        [InlineData("<html><head><title>T</title><style>p{color:red}</style></head><body><div>Hi</div><script>x()</script></body></html>", "Hi")]
        [InlineData("<ul><li>a</li><li>b</li></ul><p></p><p></p><p></p><p>c</p>", "a\r\nb\r\n\r\nc")]
        [InlineData("", "")]
        [InlineData(null, null)]
        public void HtmlToPlainText_KeepsTextAndLineBreaksOnly(string html, string text)
        {
            Assert.Equal(text, HtmlConverter.ConvertHtmlToPlainText(html));
        }

        [Theory]
        [InlineData("a < b & \"c\"\r\nnext\nlast", "a &lt; b &amp; &quot;c&quot;<br />next<br />last")]
        [InlineData(null, null)]
        public void PlainTextToHtml_EncodesAndBreaksLines(string text, string html)
        {
            Assert.Equal(html, HtmlConverter.ConvertPlainTextToHtml(text));
        }
    }
}
