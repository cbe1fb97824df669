/*
 * Checks how BasicGrid handles a SelectAll postback: Server mode raises FillSelectAllRows and
 * ServerCurrentPage raises FillSelectAllRowsCurrentPage, each with the posted flag, while None
 * raises neither. SelectAllStatus is true only when an event was raised with true.
 */
using talnerex.SPS.WebUI.Components.Controls.Grids;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class GridSelectAllTests
    {
        [Theory]
        [InlineData(SelectMode.Server, "SelectAll:true", "all:True")]
        [InlineData(SelectMode.ServerCurrentPage, "SelectAll:false", "page:False")]
        [InlineData(SelectMode.None, "SelectAll:true", "")]
        public void SelectAllPostBack_RaisesTheEventOfTheMode(SelectMode mode, string argument, string expected)
        {
            var grid = new BasicGrid { SelectAllMode = mode };
            string raised = "";
            grid.FillSelectAllRows += (s, value) => raised += "all:" + value;
            grid.FillSelectAllRowsCurrentPage += (s, value) => raised += "page:" + value;

            grid.RaisePostBackEvent(argument);

            Assert.Equal(expected, raised);
            Assert.Equal(expected.EndsWith("True"), grid.SelectAllStatus);
        }
    }
}
