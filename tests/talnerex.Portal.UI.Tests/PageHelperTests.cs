/*
 * Checks that ConvertListToJSArrayVariable backslash-escapes single quotes and backslashes inside
 * each quoted array item.
 */
using System.Collections.Generic;
using talnerex.Portal.UI.Utility;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class PageHelperTests
    {
        [Fact]
        public void ConvertListToJSArrayVariable_EscapesQuotesInItems()
        {
            Assert.Equal("['O\\'Brien','C:\\\\Temp'];", PageHelper.ConvertListToJSArrayVariable(new List<string> { "O'Brien", "C:\\Temp" }));
        }
    }
}
