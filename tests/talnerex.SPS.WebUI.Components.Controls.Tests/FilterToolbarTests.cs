/*
 * Checks that a filter row with only a tag and a where clause, and no display name, still yields a
 * toolbar button keyed by the tag, with the tag as its tooltip.
 */
using System.Data;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class FilterToolbarTests
    {
        [Fact]
        public void FiltersDataSource_TypeWithoutDisplayNameStillGetsItsButton()
        {
            var toolbar = new FilterToolbar();
            DataTable filters = toolbar.CreateFiltersDataTable();
            DataRow row = filters.NewRow();
            row["Tag"] = "Incident";
            row["WhereClause"] = "IsUsedInType(Incident)";
            filters.Rows.Add(row);

            toolbar.FiltersDataSource = filters;

            Assert.Equal("Incident", toolbar.Items.FromKeyButton("Incident").ToolTip);
        }
    }
}
