/*
 * Tests BasicGrid's column handlers on a grid that Grid builds with one band and the columns Name,
 * State and Date: sorting with and without the shift key, keeping a grouped column sorted,
 * ungrouping, moving a column, and the TotalRows value.
 */
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class BasicGridTests
    {
        private static BasicGrid Grid()
        {
            var grid = new BasicGrid();
            var band = new UltraGridBand();
            grid.Bands.Add(band);
            foreach (string key in new[] { "Name", "State", "Date" })
                band.Columns.Add(new UltraGridColumn(key, key, ColumnType.NotSet, null));
            return grid;
        }

        [Theory]
        [InlineData(false, "Date")]
        [InlineData(true, "Name,Date")]
        public void OnSortColumn_ReplacesTheSortUnlessShiftAddsIt(bool shiftKey, string expected)
        {
            BasicGrid grid = Grid();
            // Name is sorted first, so the next call shows whether that sort is replaced or
            // extended.
            grid.OnSortColumn(0, 0);

            // Without shift the sort becomes Date alone; with shift Date is added after Name. A
            // false return means the sort was not cancelled.
            bool cancelled = grid.OnSortColumn(0, 2, shiftKey);

            Assert.False(cancelled);
            Assert.Equal(expected, string.Join(",", grid.Bands[0].SortedColumns.ConvertAll(c => c.Key)));
        }

        [Fact]
        public void OnSortColumn_KeepsGroupedColumnsSorted()
        {
            BasicGrid grid = Grid();
            UltraGridColumn state = grid.Bands[0].Columns[1];
            // State is grouped and sorted before Name is sorted without shift, yet it must stay in
            // SortedColumns.
            grid.OnGroupColumn(state);
            grid.OnSortColumn(0, 1);

            grid.OnSortColumn(0, 0);

            Assert.Contains(state, grid.Bands[0].SortedColumns);
            grid.OnUnGroupColumn(state);
            Assert.False(state.IsGroupByColumn);
        }

        [Fact]
        public void OnColumnMove_PutsTheColumnAtTheNewPosition()
        {
            BasicGrid grid = Grid();
            UltraGridColumn date = grid.Bands[0].Columns[2];

            // Moving Date to index 0 shifts the other columns right, so Name goes from index 0 to
            // 1.
            grid.OnColumnMove(date, 0);

            Assert.Equal(0, grid.Bands[0].Columns.IndexOf(date));
            Assert.Equal("Name", grid.Bands[0].Columns[1].Key);
        }

        [Fact]
        public void TotalRows_CountsTheRowsUntilSet()
        {
            BasicGrid grid = Grid();
            // Before it is set, TotalRows reads 0 for a grid without rows; once set it keeps the
            // given value and can be adjusted, 120 - 20 = 100.
            Assert.Equal(0, grid.TotalRows);

            grid.TotalRows = 120;
            grid.TotalRows -= 20;

            Assert.Equal(100, grid.TotalRows);
        }
    }
}
