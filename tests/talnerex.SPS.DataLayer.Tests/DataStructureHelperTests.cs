using System;
using System.Data;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    /// <summary>
    /// Moving changed columns between two tables keyed by ID, as an update copies the new time
    /// stamps back and a language row passes its values to its base row.
    /// </summary>
    public class DataStructureHelperTests
    {
        private static DataTable Table(Guid id, string name)
        {
            var table = new DataTable("T");
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("Name", typeof(string));
            table.PrimaryKey = new[] { table.Columns["ID"] };
            table.Rows.Add(id, name);
            return table;
        }

        [Fact]
        public void MoveChanges_ReachesDeletedRows()
        {
            Guid id = Guid.NewGuid();
            DataTable target = Table(id, "old");
            target.AcceptChanges();
            target.Rows[0].Delete();

            DataStructureHelper.MoveChangesTableToTable(target, Table(id, "new"), "Name");

            Assert.Equal(DataRowState.Deleted, target.Rows[0].RowState);
            Assert.Equal("new", target.Rows[0]["Name", DataRowVersion.Original]);
        }

        [Fact]
        public void MoveChanges_WritesIntoAnAddedTarget()
        {
            Guid id = Guid.NewGuid();
            DataTable source = Table(id, "new");
            DataTable target = Table(id, "old");

            DataStructureHelper.MoveChangesRowToRow(source.Rows[0], target.Rows[0], new[] { "Name" });

            Assert.Equal("new", target.Rows[0]["Name"]);
            Assert.Equal("new", source.Rows[0]["Name"]);
        }
    }
}
