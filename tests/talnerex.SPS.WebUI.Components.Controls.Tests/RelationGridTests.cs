/*
 * Drives two grids through RaisePostBackEvent, as a page does on postback. An export argument
 * makes the grid hand its export script to the RegisterExportScript handler. Update and delete
 * arguments on a multi-fragment grid change rows of a DataTable held in an SPSObject, which the
 * grid reaches through its parent container.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class RelationGridTests
    {
        /// <summary>
        /// Replaces the export with a fixed script, so the test sees exactly what is passed on.
        /// </summary>
        private class ExportingGrid : BasicGrid
        {
            protected override string RunExportToExcel() => "window.open('x.xls');";
        }

        [Fact]
        public void ExportPostBack_HandsTheExportScriptToTheGridsContainer()
        {
            var grid = new ExportingGrid();
            string script = null;
            // The handler captures the script from the event arguments and returns true.
            grid.RegisterExportScript += (s, args) => { script = args.Script; return true; };

            grid.RaisePostBackEvent("ExportExcel");

            Assert.Equal("window.open('x.xls');", script);
        }

        /// <summary>
        /// A minimal bound-controls container where only SpsObject carries data. The grid is placed
        /// inside it so it can find the object it writes into.
        /// </summary>
        private class ObjectPanel : Panel, ISPSBoundControlsContainer
        {
            public event DataObjectChangedEventHandler DataObjectChanged { add { } remove { } }
            public string Key => "";
            public SPSObject SpsObject { get; set; }
            public SPSObject AttachedObject => null;
            public Guid ObjectID => Guid.Empty;
            public Guid ObjectTypeID => Guid.Empty;
            public int FragmentIndex => 0;
            public bool ReadOnly { get; set; }
            public bool CheckSecurity(ISPSAttributeControl control) => true;
            public void LoadSpsObject() { }
            public void WriteSpsObject() { }
        }

        [Fact]
        public void MultiFragmentGrid_WritesCellEditsAndDeletionsIntoTheObject()
        {
            // The true flag lets Activator use a non-public parameterless constructor as well.
            var spsObject = (SPSObject)Activator.CreateInstance(typeof(SPSObject), true);
            DataTable table = spsObject.ObjectDataSet.Tables.Add("Items");
            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("Amount", typeof(decimal));
            // A primary key on ID lets the postback argument's row id, and Rows.Find, locate a
            // row.
            table.PrimaryKey = new[] { table.Columns[0] };
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            table.Rows.Add(first, 1m);
            table.Rows.Add(second, 2m);
            // AcceptChanges leaves both rows Unchanged. Only the postbacks below then mark rows as
            // modified or deleted, and the Deleted row state can be counted on its own.
            table.AcceptChanges();
            var grid = new SpsMultiFragmentGrid { SpsClass = "Items" };
            new ObjectPanel { SpsObject = spsObject }.Controls.Add(grid);
            grid.Columns.Add(new UltraGridColumn("Amount", "Amount", ColumnType.NotSet, null) { BaseColumnName = "Amount" });
            grid.DataSource = table;
            grid.DataBind();

            // Argument formats are Update:row id:column:value and Delete:row id.
            grid.RaisePostBackEvent("Update:" + first + ":Amount:5");
            grid.RaisePostBackEvent("Delete:" + second);

            Assert.Equal(5m, table.Rows.Find(first)["Amount"]);
            Assert.Single(table.Select(null, null, DataViewRowState.Deleted));
            // After the edits the grid flags that it must reload its rows from the object.
            Assert.True(grid.ReloadGridFromObject);
        }
    }
}
