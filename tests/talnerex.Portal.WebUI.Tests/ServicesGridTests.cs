/*
 * Checks that ServicesGrid keeps the same value at index 8 of its saved view state through a load
 * and a save, so every postback uses the same session entry for the selection. Grid exposes the
 * protected view state methods. The static constructor gives the session store one request context
 * first.
 */
using System;
using System.IO;
using System.Web;
using talnerex.Portal.WebUI.Wizards.AssignServices;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using Xunit;

namespace talnerex.Portal.WebUI.Tests
{
    public class ServicesGridTests
    {
        private class Grid : ServicesGrid
        {
            public object Save() { return SaveViewState(); }
            public void Load(object state) { LoadViewState(state); }
        }

        static ServicesGridTests()
        {
            // the session store takes the application state from the first request
            HttpContext.Current = new HttpContext(new HttpRequest("x.aspx", "http://localhost/x.aspx", ""), new HttpResponse(TextWriter.Null));
            SessionDataContainerHelper.GetCollection(Guid.Empty);
            HttpContext.Current = null;
        }

        [Fact]
        public void EveryPostbackKeepsTheSelectionInTheSameSessionEntry()
        {
            var state = (object[])new Grid { ID = "services" }.Save();
            var next = new Grid { ID = "services" };
            next.Load(state);

            Assert.Equal(state[8], ((object[])next.Save())[8]);
        }
    }
}
