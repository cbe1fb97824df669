/*
 * Tests the Portfolios tab through Tab, a subclass that makes its protected view-state and grid
 * members public. The first test carries ParentKey from one instance to another through saved view
 * state, as a postback would. It then binds a grid whose InitializeRow handler is the tab's
 * private OnInitializeRow and expects a child row's amount to be blanked. The second test gives a
 * bare Page a request so that ProcessPostBack can run with an empty event argument, and counts
 * reloads on the Grid stub.
 */
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class PortfoliosTests
    {
        /// <summary>
        /// Exposes protected members of Portfolios so the tests can drive view-state tracking,
        /// saving and loading, and set the grid the tab reloads.
        /// </summary>
        private class Tab : Portfolios
        {
            public object Save() { return SaveViewState(); }
            public void Track() { TrackViewState(); }
            public void Load(object state) { LoadViewState(state); }
            public void Use(FragmentGridStandardQuery grid) { SPSPortfolioClassbase = grid; }
        }

        private class Grid : FragmentGridStandardQuery
        {
            public int Reloads;
            public override void ReloadFragmentList() { Reloads++; }
        }

        [Fact]
        public void ChildEntriesStayBlankedWhenAPostbackReloadsTheGrid()
        {
            // the first load sets the parent column after init, as RefreshGrid does
            var first = new Tab();
            // Tracking starts before ParentKey is set, matching a value assigned after init, which
            // is what the saved state has to carry.
            first.Track();
            typeof(Portfolios).GetProperty("ParentKey", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(first, "Parent");
            var postback = new Tab();
            // The second instance knows ParentKey only through the loaded state, as on a postback.
            postback.Load(first.Save());

            var table = new DataTable();
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Parent");
            // The Parent column holds a value, so this row is a child entry.
            table.Rows.Add(12m, "Mail");
            var grid = new UltraWebGrid { DataSource = table };
            grid.Columns.Add("Amount");
            // OnInitializeRow is private, so a delegate bound to the postback instance is attached
            // and DataBind calls it for the row.
            grid.InitializeRow += (InitializeRowEventHandler)typeof(Portfolios).GetMethod("OnInitializeRow", BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate(typeof(InitializeRowEventHandler), postback);
            grid.DataBind();

            Assert.Null(grid.Rows[0].Cells.FromKey("Amount").Value);
        }

        [Fact]
        public void PostbackWithoutAnEventArgumentReloadsTheGrid()
        {
            // a plain submit of the dialog posts no __EVENTARGUMENT
            var page = new Page();
            // Page keeps its request in a private field; setting it lets request-reading code run
            // without hosting. The query string is empty, so no event argument is posted.
            typeof(Page).GetField("_request", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(page, new HttpRequest("PropertyDialogContainer.aspx", "http://localhost/PropertyDialogContainer.aspx", ""));
            var tab = new Tab();
            var grid = new Grid();
            tab.Use(grid);
            page.Controls.Add(tab);

            typeof(Portfolios).GetMethod("ProcessPostBack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tab, new object[] { string.Empty });

            // Exactly one reload, counted by the Grid stub.
            Assert.Equal(1, grid.Reloads);
        }
    }
}
