/*
 * Checks that layout column rows loaded into a plain DataSet, under the table name the typed
 * ContentGridColumnSorting set uses, merge into that set and read back through its typed row
 * accessors.
 */
using System;
using System.Data;
using talnerex.SPS.WebUI.Components.Logic;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class ContentGridColumnSortingTests
    {
        // DbConnect renames the loaded layout-column table and merges it into the typed set.
        [Fact]
        public void MergedLayoutColumns_ReadAsTypedRows()
        {
            var loaded = new DataSet();
            var table = loaded.Tables.Add("ContentGridColumnPosition");
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("InternalColumnName", typeof(string));
            table.Columns.Add("Sorting", typeof(int));
            table.Columns.Add("Format", typeof(string));
            table.Rows.Add(Guid.NewGuid(), "Name", 1, null);
            // The first row has no Format and the second no Sorting, so each row checks how one
            // typed accessor treats a missing value.
            table.Rows.Add(Guid.NewGuid(), "Owner", DBNull.Value, "d");

            var sorting = new ContentGridColumnSorting();
            sorting.Merge(loaded);

            var rows = sorting.ContentGridColumnPosition.Rows;
            Assert.Equal(2, rows.Count);
            var first = (ContentGridColumnSorting.ContentGridColumnPositionRow)rows[0];
            var second = (ContentGridColumnSorting.ContentGridColumnPositionRow)rows[1];
            Assert.Equal("Name", first.InternalColumnName);
            Assert.Equal(1, first.Sorting);
            Assert.True(first.IsFormatNull());
            // A DBNull Sorting reads as 0 instead of throwing, while a missing Format is detected
            // through IsFormatNull, as the first row shows.
            Assert.Equal(0, second.Sorting);
            Assert.Equal("d", second.Format);
        }
    }
}
