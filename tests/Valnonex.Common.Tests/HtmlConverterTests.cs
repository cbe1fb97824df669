/*
 * Checks HtmlConverter: IsHtml must tell real tags from stray angle brackets and treat null as not
 * HTML, and AdjustAnchorsWithBlankTarget must make links open with target _blank.
 */
using Valnonex.Common.Html;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class HtmlConverterTests
    {
        [Theory]
        [InlineData("<p>Hello</p>", true)]
        [InlineData("line<br/>break", true)]
        [InlineData("a < b > c", false)]
        [InlineData("plain text", false)]
        [InlineData(null, false)]
        public void IsHtml_DetectsTags(string text, bool expected)
        {
            Assert.Equal(expected, HtmlConverter.IsHtml(text));
        }

        /// <summary>
        /// A link with href gets target _blank appended after its attributes, an existing target is
        /// rewritten in place with double quotes, and an anchor without href is left unchanged.
        /// </summary>
        [Theory]
        [InlineData("<a href=\"x\">l</a>", "<a href=\"x\" target=\"_blank\">l</a>")]
        [InlineData("<a target='_self' href=\"x\">l</a>", "<a target=\"_blank\" href=\"x\">l</a>")]
        [InlineData("<a name=\"top\">t</a>", "<a name=\"top\">t</a>")]
        public void AdjustAnchorsWithBlankTarget_SetsBlankTargetOnLinks(string html, string expected)
        {
            Assert.Equal(expected, HtmlConverter.AdjustAnchorsWithBlankTarget(html));
        }
    }
}
