/*
 * Checks that UIHelper.FixUrlTarget adds target="_blank" to each anchor and replaces any existing
 * target. It matches tags without regard to case, leaves tags such as abbr alone and passes null
 * through.
 */
using talnerex.ServiceManager.Client;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class UIHelperTests
    {
        [Theory]
        [InlineData("<p>see <a href=\"x.htm\">x</a></p>", "<p>see <a href=\"x.htm\" target=\"_blank\">x</a></p>")]
        [InlineData("<A HREF='y' TARGET='_self'>y</A>", "<A HREF='y' target=\"_blank\">y</A>")]
        [InlineData("<a name=top/>", "<a name=top target=\"_blank\"/>")]
        [InlineData("<abbr>no link</abbr>", "<abbr>no link</abbr>")]
        [InlineData(null, null)]
        public void FixUrlTarget_OpensEveryLinkInANewWindow(string html, string expected)
        {
            Assert.Equal(expected, UIHelper.FixUrlTarget(html));
        }
    }
}
