/*
 * Checks that InfragisticsRows, wrapping DataRows of a table, can be written and read back with
 * BinaryFormatter and keeps its rows in order with their values.
 */
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class InfragisticsRowsTests
    {
        [Fact]
        public void GridRows_SurviveAFormatterRoundTrip()
        {
            var table = new DataTable("Tickets");
            table.Columns.Add("ID");
            table.Columns.Add("Name");
            var rows = new InfragisticsRows(new[] { table.Rows.Add("a1", "Alpha"), table.Rows.Add("b2", "Beta") });
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();

            formatter.Serialize(stream, rows);
            // The stream is rewound so Deserialize reads from the start of what Serialize wrote.
            stream.Position = 0;
            var copy = (InfragisticsRows)formatter.Deserialize(stream);

            Assert.Equal(2, copy.Rows.Length);
            Assert.Equal("Beta", copy.Rows[1]["Name"]);
        }
    }
}
