/*
 * Checks that a CustomSearchArea built without an initial class makes exactly one condition, which
 * cannot be removed, when its non-public GetSearchingRows is invoked on its own SearchFields.
 */
using System.Reflection;
using talnerex.Portal.WebUI.Controls;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class CustomSearchAreaTests
    {
        [Fact]
        public void WithoutAnInitialClassTheBuiltInCriteriaGiveTheUserRow()
        {
            var area = new CustomSearchArea();
            typeof(CustomSearchArea).GetMethod("GetSearchingRows", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(area, new object[] { area.SearchFields });

            // the user criterion is the one that cannot be removed
            Assert.False(Assert.Single(area.Conditions).IsRemovable);
        }
    }
}
