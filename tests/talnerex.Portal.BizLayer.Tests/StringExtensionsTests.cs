using talnerex.Portal.Common.Utility;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class StringExtensionsTests
    {
        // The portal UI cuts long names for display (PageHelper.CutString): only a text that is
        // actually cut gets the ending symbol.
        [Theory]
        [InlineData("Notebook Pro 15", 8, "...", "Notebook...")]
        [InlineData("Notebook", 8, "...", "Notebook")]
        [InlineData(null, 8, "...", null)]
        public void Truncate_CutsAndMarksOnlyLongTexts(string value, int maxLength, string ending, string expected)
        {
            Assert.Equal(expected, value.Truncate(maxLength, ending));
        }
    }
}
