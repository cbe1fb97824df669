/*
 * Tests F4SDM42WebApiController against a fake journal service, a temporary log folder and a data
 * engine whose schema exists only in memory, so database lookups fail. xUnit builds a new instance
 * for each test, giving each test its own folder and controller. Dispose replaces the static log
 * manager and deletes the folder so no file logger carries over.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using LORDALIX.F4SD;
using LORDALIX.Logging;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Xunit;

namespace LORDALIX.F4SD.Tests
{
    public class F4SDM42WebApiControllerTests : IDisposable
    {
        /// <summary>
        /// Records the arguments of GetJournalList as one string and returns preset entries; its
        /// other members throw because the controller is not expected to call them.
        /// </summary>
        private class FakeJournalService : IJournalService
        {
            public JournalEntryInfo[] Entries;
            public string Call;

            public JournalEntryInfo[] GetJournalList(Guid objectId, bool allowedInPortal, int start, int count, string objectLinkTemplate, int timeOffset)
            {
                Call = objectId + " " + allowedInPortal + " " + start + " " + count;
                return Entries;
            }

            public Guid AddJournalEntry(AddJournalEntryInfo entryInfo) { throw new NotSupportedException(); }
            public void UpdateJournalEntry(JournalEntryInfo entryInfo) { throw new NotSupportedException(); }
            public void InsertMultipleEntries(AddJournalEntryInfo info, Guid ddID, string whereExpression) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// A unique folder for each test instance, so the log files of parallel or earlier tests do
        /// not mix.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "f4sd-" + Guid.NewGuid().ToString("N"));
        private readonly FakeJournalService Journal = new FakeJournalService();
        private readonly F4SDM42WebApiController Controller;

        public F4SDM42WebApiControllerTests()
        {
            // Reading Started runs the static Start, so the engine counts as initialised before
            // the controller is built.
            Assert.True(HostedDataEngine.Started);
            Controller = new F4SDM42WebApiController(Journal) { Request = new HttpRequestMessage(HttpMethod.Get, "https://portal.local/m42Services/api/c4itf4sdwebapi/log") };
        }

        public void Dispose()
        {
            // The static log manager is replaced so the next test starts without the file logger;
            // a failed folder delete is ignored.
            cLogManager.Instance.Close();
            cLogManager.Instance = new cLogManager();
            cLogManager.DefaultLogger = cLogManager.Instance.GetLogger();
            try { Directory.Delete(Dir, true); } catch { }
        }

        /// <summary>
        /// Writes Warning, Info, Error and Warning entries. The Error entry holds markup so
        /// encoding can be checked, and the flush makes the file complete before the controller
        /// reads it.
        /// </summary>
        private string StartLog()
        {
            var FileName = Path.Combine(Dir, "app.log");
            cLogManagerFile.CreateInstance(FileName);
            cLogManager.LogEntry("first", LogLevels.Warning);
            cLogManager.LogEntry("skipped", LogLevels.Info);
            cLogManager.LogEntry("<b>", LogLevels.Error);
            cLogManager.LogEntry("third", LogLevels.Warning);
            cLogManager.Instance.Flush();
            return FileName;
        }

        [Fact]
        public void IsAlive_AnswersNoContent()
        {
            Assert.Equal(HttpStatusCode.NoContent, Controller.isAlive().StatusCode);
        }

        [Theory]
        [InlineData("True", "Debug")]
        [InlineData("0", "Info")]
        [InlineData(null, null)]
        public void SetDebugMode_SwitchesTheLogLevel(string debug, string expected)
        {
            cLogManager.DefaultLogger.Manager.Level = LogLevels.Warning;
            // "True" gives Debug and "0" gives Info. Null gives a null result and leaves the level
            // at Warning.
            Assert.Equal(expected, Controller.setDebugMode(debug).Result);
            Assert.Equal(expected ?? "Warning", cLogManager.DefaultLogger.Manager.Level.ToString());
        }

        [Fact]
        public void GetLog_ShowsTheLastMatchingLinesEncoded()
        {
            StartLog();
            // Three lines match the case-insensitive level filter, and asking for 2 keeps the last
            // two: the Error line, then "third".
            var Html = Controller.getLog("0", 2, "warning,ERROR").Content.ReadAsStringAsync().Result;

            var Rows = Regex.Matches(Html, "<tr>.*</tr>").Cast<Match>().Select(m => m.Value).ToList();
            Assert.Equal(2, Rows.Count);
            Assert.EndsWith("<td><nobr>Error</nobr></td><td><nobr>&lt;b&gt;</nobr></td></tr>", Rows[0]);
            Assert.EndsWith("<td><nobr>Warning</nobr></td><td><nobr>third</nobr></td></tr>", Rows[1]);
        }

        [Fact]
        public void GetLog_DownloadZipsEveryLogFileOfTheFolder()
        {
            StartLog();
            // The zip must take older.log but not notes.txt, since only .log files are packed; it
            // is named after the current log file.
            File.WriteAllText(Path.Combine(Dir, "older.log"), "old");
            File.WriteAllText(Path.Combine(Dir, "notes.txt"), "no log");

            var Response = Controller.getLog("1");

            Assert.Equal("app.zip", Response.Content.Headers.ContentDisposition.FileName);
            using (var Zip = new ZipArchive(Response.Content.ReadAsStreamAsync().Result))
                Assert.Equal(new[] { "app.log", "older.log" }, Zip.Entries.Select(e => e.Name).OrderBy(n => n));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void GetLog_WithoutFileLoggerGivesNull(string download)
        {
            // No StartLog here, so there is no file logger, and both view and download give null.
            Assert.Null(Controller.getLog(download));
        }

        [Fact]
        public void GetTicketHistory_ListsTheFirst50EntriesAsPlainText()
        {
            var Ticket = Guid.NewGuid();
            // The HTML text must come back as plain text: each paragraph becomes a CRLF-separated
            // line and &amp; becomes &.
            var Entry = new JournalEntryInfo { Id = Guid.NewGuid(), CreatedDate = new DateTime(2024, 5, 6), Creator = "Agent", Header = "Comment", Text = "<p>Printer</p><p>fixed &amp; tested</p>", VisibleInPortal = true };
            Journal.Entries = new[] { Entry };

            var Item = Assert.Single(Controller.getTicketHistory(Ticket).Result);

            // The controller asks for entries not limited to the portal, starting at 0, at most
            // 50.
            Assert.Equal(Ticket + " False 0 50", Journal.Call);
            Assert.Equal(new object[] { Entry.Id, Ticket, "Agent", Entry.CreatedDate.Value, "Comment", Entry.Text, "Printer\r\nfixed & tested", true },
                new object[] { Item.JournalId, Item.ActivityObjectId, Item.CreatedBy, Item.CreationDate, Item.Header, Item.DescriptionHtml, Item.Description, Item.IsVisibleForUser });
        }

        [Fact]
        public void GetTicketHistory_JournalFailureGivesNull()
        {
            // With the fake returning null entries, the controller answers null rather than
            // throwing.
            Journal.Entries = null;
            Assert.Null(Controller.getTicketHistory(Guid.NewGuid()).Result);
        }

        [Fact]
        public void WithoutDataLayer_LookupsAnswerNothing()
        {
            // The schema classes exist but every query fails without a database, so the lookups
            // give null. The update answers BadRequest both for an empty ID and for a real one.
            Assert.Null(Controller.getDirectLinkF4SD(Guid.NewGuid(), "Valnonex.Unknown").Result);
            Assert.Null(Controller.getDirectLinkF4SD(Guid.NewGuid(), "User").Result);
            Assert.Null(Controller.getTicketList("S-1-5-21-1-2-3-1001", 24).Result);
            Assert.Null(Controller.getDirectLinkCreateTicket("S-1-5-21-1-2-3-1001", "PC1").Result);
            Assert.Equal(HttpStatusCode.BadRequest, Controller.updateActivitySolution(Guid.Empty, "<p>done</p>").Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Controller.updateActivitySolution(Guid.NewGuid(), "<p>done</p>").Result.StatusCode);
        }
    }
}
