using System.Data;
using System.Reflection;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class PortfoliosTests
    {
        private class Tab : Portfolios
        {
            public object Save() { return SaveViewState(); }
            public void Track() { TrackViewState(); }
            public void Load(object state) { LoadViewState(state); }
        }

        [Fact]
        public void ChildEntriesStayBlankedWhenAPostbackReloadsTheGrid()
        {
            // the first load sets the parent column after init, as RefreshGrid does
            var first = new Tab();
            first.Track();
            typeof(Portfolios).GetProperty("ParentKey", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(first, "Parent");
            var postback = new Tab();
            postback.Load(first.Save());

            var table = new DataTable();
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Parent");
            table.Rows.Add(12m, "Mail");
            var grid = new UltraWebGrid { DataSource = table };
            grid.Columns.Add("Amount");
            grid.InitializeRow += (InitializeRowEventHandler)typeof(Portfolios).GetMethod("OnInitializeRow", BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate(typeof(InitializeRowEventHandler), postback);
            grid.DataBind();

            Assert.Null(grid.Rows[0].Cells.FromKey("Amount").Value);
        }
    }
}
