/*
 * Checks that MissingBookingsGrid keeps its selected rows outside its view state, in a collection
 * held by the session. A new grid that loads the saved view state gets the same selection objects
 * back. Grid exposes the protected SaveViewState and LoadViewState so the test can carry state
 * between two instances, as two requests would.
 */
using System;
using System.IO;
using System.Web;
using talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class MissingBookingsGridTests
    {
        private class Grid : MissingBookingsGrid
        {
            public object Save() { return SaveViewState(); }
            public void Load(object state) { LoadViewState(state); }
        }

        static MissingBookingsGridTests()
        {
            // the session store takes the application state from the first request
            HttpContext.Current = new HttpContext(new HttpRequest("x.aspx", "http://localhost/x.aspx", ""), new HttpResponse(TextWriter.Null));
            // Touched once while a request context exists, after which the context is cleared so
            // the tests run without one.
            SessionDataContainerHelper.GetCollection(Guid.Empty);
            HttpContext.Current = null;
        }

        [Fact]
        public void SelectionGoesToTheSessionAndComesBackOnTheNextRequest()
        {
            var booking = new MissingBookingInfo(Guid.NewGuid());
            var grid = new Grid { ID = "bookings" };
            grid.SelectedRows[booking.Id] = booking;

            var state = (object[])grid.Save();
            // The saved state holds an empty RecordCollection at index 5, so the selection isn't
            // serialized there.
            Assert.Equal(0, ((RecordCollection)state[5]).Count);

            var next = new Grid { ID = "bookings" };
            next.Load(state);
            Assert.Same(booking, next.SelectedRows[booking.Id]);
        }

        [Fact]
        public void EveryPostbackKeepsTheSelectionInTheSameSessionEntry()
        {
            var state = (object[])new Grid { ID = "bookings" }.Save();
            var next = new Grid { ID = "bookings" };
            next.Load(state);

            // The value at index 8 must come through a load and a save unchanged.
            Assert.Equal(state[8], ((object[])next.Save())[8]);
        }
    }
}
