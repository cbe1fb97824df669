/*
 * Checks the SQL CASE expression that GetQuickFilterWhereClause builds from up to three conditions
 * and a label for each combination of them.
 */
using talnerex.SPS.WebUI.Components.Forms;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class SearchQuickFilterTests
    {
        /// <summary>
        /// With high and low set, the combined HL test comes first, then each single condition,
        /// then ELSE; the labels involving medium drop out. No conditions gives the empty literal
        /// ''.
        /// </summary>
        [Theory]
        [InlineData("a=1", null, "b=2", "CASE WHEN ((a=1) and (b=2)) THEN 'HL' WHEN (a=1) THEN 'H' WHEN (b=2) THEN 'L'  ELSE 'none' END")]
        [InlineData(null, null, null, "''")]
        public void QuickFilterColumn_NamesTheMostSpecificMatchFirst(string high, string medium, string low, string expected)
        {
            string clause = BaseSearchPage.GetQuickFilterWhereClause(high, medium, low, "HML", "HM", "HL", "ML", "H", "M", "L", "none");

            Assert.Equal(expected, clause);
        }
    }
}
