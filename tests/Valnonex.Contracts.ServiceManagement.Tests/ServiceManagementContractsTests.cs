/*
 * Checks the service management data contracts the way clients meet them. JSON round trips through
 * DataContractJsonSerializer show which defaults a request gets when a field is left out, which
 * fixed type IDs requests send, and that computed members such as DisplayString and Duration are
 * filled. Further tests cover ServiceManagerException's message formatting, the announcement enum
 * values and reading from a DataRow, the KB search response's article list, and that the WCF
 * contracts can be hosted or described. FromJson and ToJson are the helpers the serialization
 * tests share.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle;
using Valnonex.Contracts.ServiceManagement;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets;
using Xunit;

namespace Valnonex.Contracts.ServiceManagement.Tests
{
    public class ServiceManagementContractsTests
    {
        /// <summary>
        /// Reads a UTF-8 JSON string as T through the data contract of T.
        /// </summary>
        private static T FromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// Writes value with the contract of the static type T and returns the JSON text decoded as
        /// UTF-8.
        /// </summary>
        private static string ToJson<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public void CloseRequestsOmittingValuesGetTheDocumentedDefaults()
        {
            // Both a constructed object and one read from "{}" are checked, because the serializer
            // does not run the constructor, so the defaults have to appear on both paths.
            foreach (var close in new[] { new CloseTicketInfo(), FromJson<CloseTicketInfo>("{}") })
            {
                Assert.Equal(408, close.Reason);
                Assert.Equal(1, close.ErrorType);
                Assert.Equal(8, close.ActivityAction);
            }

            // Only Reason is given, so 401 replaces its default while the incident fields still
            // take theirs.
            var problem = FromJson<CloseProblemInfo>("{\"Reason\":401}");
            Assert.Equal(401, problem.Reason);
            Assert.Equal(408, problem.IncidentsClosingReason);
            Assert.Equal(1, problem.IncidentsErrorType);

            // A change close defaults to a different Reason, 10010, than a ticket close, while its
            // problem and incident closing reasons default to 408.
            var change = FromJson<CloseChangeInfo>("{}");
            Assert.Equal(10010, change.Reason);
            Assert.Equal(408, change.ProblemsClosingReason);
            Assert.Equal(408, change.IncidentsClosingReason);
        }

        [Fact]
        public void CreateAndUpdateRequestsOmittingValuesGetTheirDefaults()
        {
            // A partial JSON body keeps the sent field and fills each left-out field with its
            // default.
            var created = FromJson<IncidentTicketInfo>("{\"Subject\":\"Printer\"}");
            Assert.Equal("Printer", created.Subject);
            Assert.Equal(200, created.State);
            Assert.Equal(-1, created.Impact);
            Assert.Equal(Guid.Empty, created.Service);

            // An update leaves State unchanged (-1) instead of the 200 used for creates, and
            // always targets an incident.
            var update = FromJson<UpdateIncidentInfo>("{}");
            Assert.Equal(-1, update.State);
            Assert.Equal(TicketType.Incident, update.ActivityTicketType);
            Assert.Null(update.Asset);
            Assert.Null(update.UserReachableAt);
            // A constructed update gets the same -1 as a deserialized one.
            Assert.Equal(-1, new UpdateIncidentInfo().State);
        }

        [Theory]
        [InlineData(typeof(IncidentSearchRequest), "fe098714-ac94-47f1-9724-df5bac86b3fb")]
        [InlineData(typeof(ProblemSearchRequest), "ae98d261-1761-4cdb-8675-9c1947799ad1")]
        [InlineData(typeof(ServiceRequestSearchRequest), "173add94-1ff9-e611-e182-60e327035d31")]
        [InlineData(typeof(ChangeSearchRequest), "036888d0-7e44-4e0b-8572-f53e76d10826")]
        [InlineData(typeof(TaskSearchRequest), "2bd82345-74d9-4fa5-9159-9fd506343cc7")]
        public void EachTicketSearchSearchesItsOwnType(Type requestType, string typeId)
        {
            // Each request type gets its TypeId from its parameterless constructor alone; the base
            // type TicketSearchRequest is only used to read it.
            var request = (TicketSearchRequest)Activator.CreateInstance(requestType);
            Assert.Equal(new Guid(typeId), request.TypeId);
        }

        [Fact]
        public void FixedTypeRequestsSendTheirTypeId()
        {
            // The ID is looked for in the JSON text, not on the object, so TypeId must be a
            // serialized member.
            Assert.Contains("\"TypeId\":\"fe098714-ac94-47f1-9724-df5bac86b3fb\"", ToJson(new MergeIncidentsInfo()));
            Assert.Contains("\"TypeId\":\"d5bb06bd-f7fd-e611-d080-0050569b7bb0\"", ToJson(new ReopenServiceRequestsInfo()));
            Assert.Contains("\"TypeId\":\"48bc06bd-f7fd-e611-d080-0050569b7bb0\"", ToJson(new ReopenTicketsInfo()));
        }

        [Fact]
        public void SearchResultsDisplayNumberAndSubject()
        {
            // DisplayString joins TicketNumber and Subject as "number: subject", for knowledge
            // base results too.
            Assert.Equal("IN-17: Printer jam", new TicketSearchResultItem { TicketNumber = "IN-17", Subject = "Printer jam" }.DisplayString);
            Assert.Equal("KB-3: Reset", new KbArticleSearchResultItem { TicketNumber = "KB-3", Subject = "Reset" }.DisplayString);
        }

        [Fact]
        public void TrackedTimeRunsFromItsStart()
        {
            // A StartDate two minutes back gives a Duration near 120 seconds; the upper bound of
            // 130 leaves room for a slow run.
            var status = new TrackTimeItemStatus { StartDate = DateTime.UtcNow.AddMinutes(-2) };
            Assert.InRange(status.Duration, 119.0, 130.0);
        }

        [Fact]
        public void TrackedTimeStatusIsSentWithItsDuration()
        {
            var json = ToJson(new TrackTimeItemStatus { TicketId = "IN-17", StartDate = DateTime.UtcNow.AddMinutes(-2) });
            // Duration is written into the JSON although it is computed; about 120 seconds makes
            // the value start with 1.
            Assert.Contains("\"Duration\":1", json);
            Assert.Equal("IN-17", FromJson<TrackTimeItemStatus>(json).TicketId);
        }

        [Fact]
        public void ExceptionFormatsItsMessage()
        {
            // The message is a format string filled with the following arguments, here {0} with
            // T1.
            Assert.Equal("Ticket T1 not found", new ServiceManagerException("Ticket {0} not found", "T1").Message);
            var inner = new InvalidOperationException();
            // An exception as second argument becomes InnerException instead of a format argument.
            Assert.Same(inner, new ServiceManagerException("failed", inner).InnerException);
        }

        /// <summary>
        /// Empty implementation of ITicketManagementService that gives the host test a service type
        /// to open.
        /// </summary>
        private sealed class TicketManagement : ServiceContracts.ITicketManagementService
        {
            public Guid Create(TicketType ticketType, TicketCreateInfo info) => Guid.Empty;
            public void Accept(Guid[] ids) { }
            public void TakeOver(Guid[] ticketIds) { }
            public void ReturnToRole(Guid ticketId, string comments) { }
            public void Forward(ForwardTicketsInfo data) { }
            public void Close(CloseIncidentsInfo data) { }
            public void Pause(RequestPauseTicketsInfo data) { }
            public void Reopen(RequestReopenTicketsInfo data) { }
            public void TrackWorkingTime(TrackTimeTicketsInfo data) { }
            public void SetDeadline(DeadlineTicketRequest data) { }
            public void SetRecurrency(RecurrencyTicketRequest data) { }
            public string GetTicketEntityType(Guid ticketId) => null;
        }

        [Fact]
        public void TicketManagementWebHostOpens()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the web
            // host can bind that port.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The test passes when the host opens on the contract and closes again without
            // throwing.
            var host = new System.ServiceModel.Web.WebServiceHost(typeof(TicketManagement), new Uri("http://localhost:" + port + "/"));
            host.Open();
            host.Close();
        }

        [Fact]
        public void AnnouncementVisibilityMatchesTheStoredVisibleValue()
        {
            // The Visible column holds 1 (always shown) or 2 (shown inside the From/Until window).
            Assert.Equal(AnnouncementVisibility.WithoutLimitations, (AnnouncementVisibility)1);
            // Two names share each stored value, so either name matches the same row.
            Assert.Equal(AnnouncementVisibility.Infinitely, (AnnouncementVisibility)1);
            Assert.Equal(AnnouncementVisibility.Range, (AnnouncementVisibility)2);
            Assert.Equal(AnnouncementVisibility.Intervallically, (AnnouncementVisibility)2);
        }

        [Fact]
        public void AnnouncementIsReadFromItsRow()
        {
            var table = new DataTable();
            table.Columns.Add("Subject", typeof(string));
            table.Columns.Add("Message", typeof(string));
            table.Columns.Add("CreatedDate", typeof(DateTime));
            var created = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            table.Rows.Add("Outage", "<p>Mail is down</p>", created);
            // A row of DBNull shows how missing values read: Subject as null and CreatedDate as
            // DateTime.MinValue.
            table.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);

            var first = new Announcement(table.Rows[0]);
            Assert.Equal("Outage", first.Subject);
            Assert.Equal("<p>Mail is down</p>", first.Message);
            Assert.Equal(created, first.CreatedDate);

            var empty = new Announcement(table.Rows[1]);
            Assert.Null(empty.Subject);
            Assert.Equal(DateTime.MinValue, empty.CreatedDate);
        }

        [Fact]
        public void KbArticleSearchResponseCarriesTheAddedArticles()
        {
            var response = new KBArticlesSerachResponse();
            // Two AddArticles calls must add up rather than replace, and keep their order.
            response.AddArticles(new[] { new KBArticleData { ArticleId = "KB-1" } });
            response.AddArticles(new[] { new KBArticleData { ArticleId = "KB-2" } });

            // The round trip shows the articles sit in the serialized member Articles, which comes
            // back as a list.
            var copy = FromJson<KBArticlesSerachResponse>(ToJson(response));
            Assert.Equal(new[] { "KB-1", "KB-2" }, copy.Articles.ConvertAll(a => a.ArticleId));
        }

        [Fact]
        public void IncidentServiceExposesQuickCalls()
        {
            // GetContract builds the description from the contract's attributes, and Find looks
            // the operation up by name.
            var contract = System.ServiceModel.Description.ContractDescription.GetContract(typeof(ServiceContracts.IIncidentService));
            Assert.NotNull(contract.Operations.Find("GetQuickCalls"));
        }
    }
}
