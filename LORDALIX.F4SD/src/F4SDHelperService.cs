/*
 * Reads service desk tickets, users, accounts and assets through filtered fragment queries and
 * turns the result rows into summary, detail and asset objects. It also builds web links for
 * creating, previewing, editing and closing tickets, and a custom-scheme link that carries user,
 * asset or ticket data as query parameters. It can write a solution text back to an activity, and
 * it serves the service's own log files. The class IDs in the static fields are resolved once and
 * then used by every query. Most methods log their begin and end, catch any exception and return
 * null, false or an empty Guid in its place. The get*FromObject helpers turn null, DBNull or
 * unparsable column values into defaults that the callers then test against.
 */
using LORDALIX.FASD.Base;
using LORDALIX.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Data;
using Newtonsoft.Json;
using talnerex.SPS.DataLayer;

namespace LORDALIX.F4SD
{
    /// <summary>
    /// Holds no instance state; besides the static class IDs, the shared inputs are the
    /// configuration provider and the BaseUrl of F4SDM42WebApiController.defaultInstance.
    /// </summary>
    public class F4SDHelperService
    {
        /// <summary>
        /// Action identifier placed into the JSON of the close link built in getTicketDetails.
        /// </summary>
        private const string TicketCloseActionId = "51bb3283-7bd1-e511-9a82-60e327035d31";
        /// <summary>
        /// Placeholders: {0} is the base URL, {1} the activity type name, {2} the URL-encoded JSON
        /// of preset field values.
        /// </summary>
        private const string TicketDirectLinkCreateTemplate = "{0}/wm/app-ServiceDesk/notSet/create-object/{1}?view-options=%7B%22embedded%22:false%7D&presetParams={2}";
        /// <summary>
        /// Placeholders: {0} is the base URL, {1} the activity object id, {2} the URL-encoded
        /// action JSON. The path names the incident type even when the link is built for a service
        /// request.
        /// </summary>
        private const string IncidentDirectLinkCloseTemplate = "{0}/wm/app-ServiceDesk/notSet/preview-object/SPSActivityTypeIncident/{1}/0/?view-options={2}";
        /// <summary>
        /// Placeholders: {0} is the base URL, {1} the object type name read from the common
        /// fragment, {2} the object id.
        /// </summary>
        private const string TicketDirectLinkPreviewTemplate = "{0}/wm/app-ServiceDesk/notSet/preview-object/{1}/{2}/0/";
        private const string TicketDirectLinkEditTemplate = "{0}/wm/app-ServiceDesk/notSet/edit-object/{1}/{2}";
        /// <summary>
        /// Both placeholders go into the create-link JSON and are also returned in DirectLink, so a
        /// caller can find them in the link and replace them with real text.
        /// </summary>
        private const string placeHolderSubject = "PARAM_SUBJECT";
        private const string placeHolderDescription = "PARAM_DESCRIPTION";
        /// <summary>
        /// Base of the custom-scheme link built by getDirectLinkF4SD; its query string holds all of
        /// the data.
        /// </summary>
        private const string c4itf4sdmonLinkBase = "f4sdsend://localhost";

		/// <summary>
		/// Static initializers run once per type, on first use. A failure in any lookup surfaces as
		/// a TypeInitializationException on every later use of the class.
		/// </summary>
		static Guid SPSUserClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
		static Guid SPSAccountClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAccountClassBase");
		static Guid SPSCommonClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase");
		static Guid SPSAccountClassADID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAccountClassAD");
		static Guid SPSActivityClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase");
		static Guid SPSActivityClassIncidentID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassIncident");
		static Guid SPSActivityClassUnitOfWorkID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassUnitOfWork");
		static Guid SPSScCategoryClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSScCategoryClassBase");
		static Guid SPSAssetClassBaseID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase");

		/// <summary>
		/// Numeric state values as they come back from the State column; Closed (204) is also
		/// written as a literal into the ticket list filter.
		/// </summary>
		enum eM42State
        {
            New = 200,
            Assigned = 201,
            InProgress = 202,
            OnHold = 203,
            Closed = 204,
            Planned = 205
        }
        /// <summary>
        /// Entry channel values read from the EntryBy column; only Phone, Email and F4SD have a
        /// counterpart in convertM42EntryByToF4SDCreationSource.
        /// </summary>
        enum eM42EntryBy
        {
            Phone = 0,
            Email = 1,
            Portal = 2,
            CatalogOrder = 3,
            EventTrigger = 4,
            Feedback = 5,
            VisualSupportAgent = 6,
            ComplianceAlert = 7,
            F4SD = 20010
        }

        /// <summary>
        /// Result of getDirectLinkCreateTicket: the link plus the two placeholder strings that the
        /// link contains.
        /// </summary>
        public class DirectLink
        {
            public string Link { get; set; }
            public string SubjectParameter { get; set; }
            public string DescriptionParameter { get; set; }
        }

        /// <summary>
        /// Filled from one row of getAssetsByAsql; the properties with internal setters are set
        /// only there.
        /// </summary>
        public class M42Asset
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string CIName { get; set; }
            public string SKUType { get; set; }
            public string SKUAssetGroup { get; set; }
            public Guid CIId { get; set; }
            public int SKUTypeId { get; internal set; }
            public int SKUAssetGroupId { get; internal set; }
            public string DomainName { get; internal set; }
            public string Sid { get; internal set; }
        }

        /// <summary>
        /// Lazy iterator: the stream is opened on the first MoveNext, not at the call, and is
        /// disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<string> ReadLines(Func<Stream> streamProvider, Encoding encoding)
        {
            using (var stream = streamProvider())
            using (var reader = new StreamReader(stream, encoding))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Builds the custom-scheme link for a user, an asset or a ticket, found by its expression
        /// object id. It returns null when no parameter could be added, when the type is unknown,
        /// or on any exception.
        /// </summary>
        internal async Task<String> getDirectLinkF4SD(Guid EOID, string type)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                // The base has no query, so the collection parsed from it starts empty and only
                // the Add calls below fill it.
                var builder = new UriBuilder(c4itf4sdmonLinkBase);
    	        var queryString = HttpUtility.ParseQueryString(builder.Query);

                // Only the text after the last dot counts, in lower case; for example
                // "Some.Namespace.Incident" selects "incident". Any other type adds nothing and
                // falls through to the null result.
                switch (type.ToLowerInvariant().Split('.').Last())
                {
                    case "person":
                    case "user":
                        // Only the first matching user is used; a user without a name adds no
                        // parameters.
                        var user = getUsersByAsql($"[Expression-ObjectId]='{EOID}'")?.First();
                        if (!string.IsNullOrEmpty(user?.Name))
                        {
                            queryString.Add("command", "search");
                            queryString.Add("value", user.Name);
                        }                        
                        break;
                    case "asset":
                        // The extra condition restricts the match to assets that are used in the
                        // computer type.
                        var asset = getAssetsByAsql($"UsedInTypeSPSComputerType is not null AND [Expression-ObjectId]='{EOID}'")?.First();
                        if (asset != null)
                        {
                            if (!String.IsNullOrEmpty(asset.Name))
   	                            queryString.Add("assetName", asset.Name);
                            if (!String.IsNullOrEmpty(asset.DomainName))
   	                            queryString.Add("assetDomainName", asset.DomainName);
                            if (!String.IsNullOrEmpty(asset.Sid))
   	                            queryString.Add("assetSid", asset.Sid);
                        }
    			        break;
                    case "incident":
                    case "servicerequest":
                    case "ticket":
                        // Reuses the full ticket detail load for a single id, so its skip rules
                        // also apply here; a ticket that getTicketDetails drops yields no ticket
                        // parameters.
                        var ticket = (await getTicketDetails(new List<Guid>{EOID}))?.First();
                        if (ticket != null)
                        {
   	                        queryString.Add("ticketObjectId", ticket.TicketObjectId.ToString());

                            // AffectedUserId holds the initiator id from getTicketDetails and is
                            // Guid.Empty when the ticket row had no initiator.
                            if (ticket.AffectedUserId != Guid.Empty)
                            {
                                var aUser = getUsersByAsql($"ID = '{ticket.AffectedUserId}'")?.First();
                                if (!string.IsNullOrEmpty(aUser?.Name))
   	                                queryString.Add("userName", aUser.Name);

                                // All accounts owned by the affected user go into one "Sids"
                                // value, joined with ", ". An account with no SID adds an empty
                                // segment to the list.
                                var accounts = getAccountsByAsql($"Owner='{ticket.AffectedUserId}'");
                                if (accounts!=null)
                                {
                                    var Sids = String.Join(", ",Array.ConvertAll(accounts.ToArray(),x=>x.Sid));
                                    if (!string.IsNullOrEmpty(Sids))
   	                                    queryString.Add("Sids", Sids);
                                }
                            }
                            // Asset parameters use the same keys as in the "asset" case, so a
                            // receiver reads them the same way for both kinds of link.
                            if (ticket.AssetId != Guid.Empty)
                            {
                                var aAsset = getAssetsByAsql($"ID='{ticket.AssetId}'")?.First();

                                if (aAsset != null)
                                {
   	                                if (!string.IsNullOrEmpty(aAsset.Name))
    	                                queryString.Add("assetName", aAsset.Name);
   	                                if (!string.IsNullOrEmpty(aAsset.DomainName))
    	                                queryString.Add("assetDomainName", aAsset.DomainName);
   	                                if (!string.IsNullOrEmpty(aAsset.Sid))
    	                                queryString.Add("assetSid", aAsset.Sid);
                                }
                            }
                        }
    			        break;
                }
                // The collection's ToString URL-encodes each name and value; UriBuilder adds the
                // leading "?".
                builder.Query = queryString.ToString();	
                // An empty query means nothing was found, so null is returned instead of a bare
                // base link.
                return string.IsNullOrEmpty(builder.Query) ? null : builder.ToString();
            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }

        }

        /// <summary>
        /// Returns summaries of the activities whose initiator has an AD account SID in userSids.
        /// Open tickets are always included; closed ones only if ClosedDate falls within the last
        /// `hours` hours. The list is sorted by ticket number in descending order.
        /// </summary>
        internal async Task<List<cF4SDTicketSummary>> getTicketListByUser(List<string> userSids, int hours)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                // Awaiting an already completed task continues synchronously, so the whole body
                // runs on the caller's thread.
                await Task.Delay(0);
                var f4sdTicketList = new List<cF4SDTicketSummary>();
                var asql = AsqlHelper.BuildInCondition("Initiator.Accounts.T(SPSAccountClassAd).Sid", userSids);
                // Both ends of the window are in UTC; with hours = 24, `since` is exactly one day
                // before `till`.
                var since = AsqlHelper.PrepareDateTime(DateTime.UtcNow.AddHours(-hours), true);
                var till = AsqlHelper.PrepareDateTime(DateTime.UtcNow, true);
                // Settings are reloaded on every call, so a change to the ticket and service
                // request flag takes effect on the next request.
                F4SDM42WebApiController.defaultInstance._globalConfigurationProvider.ReloadSettings();
                // With the flag set, tickets and service requests are listed as well as incidents;
                // without it, only incidents.
                if (F4SDM42WebApiController.defaultInstance._globalConfigurationProvider.ServiceDeskConfiguration.TicketAndServiceRequestEnabled)
                {
                    asql += " AND (UsedInTypeSPSActivityTypeIncident is not null or UsedInTypeSPSActivityTypeTicket is not null or UsedInTypeSPSActivityTypeServiceRequest is not null)";
                } else
                {
                    asql += " AND (UsedInTypeSPSActivityTypeIncident is not null)";
                }
                // The parenthesis opened here is closed on the next line. The condition keeps any
                // non-closed activity, or a closed one whose ClosedDate lies strictly inside the
                // window. With hours = 0, since equals till, so no closed activity can match.
                asql += " AND (T(SPSCommonClassBase).State <> 204";  // State closed
                asql +=                $" OR (ClosedDate > {since} AND ClosedDate < {till}))"; // OR Closed in the time period

                cLogManager.LogEntry($"ASql Filter: {asql}");
                // AssetName takes the first non-null of the computer name, the SIM card phone
                // number, the generic asset name and the asset object id. AssetCIName is the name
                // of the asset's object type.
                var dataTable = FragmentRequestBase.SimpleLoad(SPSActivityClassBaseID,
                    "[Expression-ObjectID] as EOID, TicketNumber, Subject, COALESCE(T(SPSActivityClassIncident).Asset.T(SPSComputerClassBase).Name, T(SPSActivityClassIncident).Asset.T(SPSAssetClassSIMCard).PhoneNumber, T(SPSActivityClassIncident).Asset.Name, T(SPSActivityClassIncident).Asset.objectid) as AssetName, SUBQUERY(BasicSchemaObjectType AS t, t.Name, t.ID=base.T(SPSActivityClassIncident).Asset.T(SPSCommonClassBase).TypeID) as AssetCIName",
                    asql);
                if (dataTable == null)
                {
                    cLogManager.LogEntry($"no activity entry list found with Initiator='"+string.Join(", ", Array.ConvertAll(userSids.ToArray(), x => x.ToString()))+"'", LogLevels.Warning);
                    return null;
                }
                var dataRows = dataTable.Rows;
                if (dataRows == null)
                {
                    cLogManager.LogEntry($"no rows in activity entry list found with Initiator='"+string.Join(", ", Array.ConvertAll(userSids.ToArray(), x => x.ToString()))+"'", LogLevels.Warning);
                    return null;
                }

                cLogManager.LogEntry($"{dataRows.Count} Activity found for Initiator={string.Join(", ", Array.ConvertAll(userSids.ToArray(), x => x.ToString()))}");

                // Rows without an expression object id, a ticket number or a subject are skipped.
                // A missing asset name or asset type name is only logged and leaves an empty
                // string.
                for (var i = 0; i < dataRows.Count; ++i)
                {
                    var dataRow = dataRows[i];

                    var EOID = getGuidFromObject(dataRow["EOID"]);
                    if (EOID == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no expression object id found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    var TicketNumber = getStringFromObject(dataRow["TicketNumber"]);
                    if (TicketNumber == String.Empty)
                    {
                        cLogManager.LogEntry($"no TicketNumber found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    var AssetName = getStringFromObject(dataRow["AssetName"]);
                    if (AssetName == String.Empty)
                    {
                        cLogManager.LogEntry($"no AssetName found for activity entry");
                    }

                    var AssetCIName = getStringFromObject(dataRow["AssetCIName"]);
                    if (AssetCIName == String.Empty)
                    {
                        cLogManager.LogEntry($"no AssetCIName found for activity entry");
                    }

                    var Summary = getStringFromObject(dataRow["Subject"]);
                    if (Summary == String.Empty)
                    {
                        cLogManager.LogEntry($"no Subject found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    // A separate state query runs for every row, so the cost grows with the number
                    // of tickets.
                    var stateTable = FragmentRequestBase.SimpleLoad(SPSCommonClassBaseID,
                        "State.Value as State, State.DisplayString as StateDisp",
                        $"[Expression-ObjectID] = '{EOID}'");

                    // A row with no common-fragment state row is skipped rather than listed with
                    // an unknown state.
                    if (stateTable?.Rows == null || stateTable.Rows.Count < 1)
                    {
                        cLogManager.LogEntry($"SPSCommonClassBase fragment not found: ClassId={SPSCommonClassBaseID}, ObjectId={EOID}");
                        continue;
                    }

                    var Status = getIntFromObject(stateTable.Rows[0]["State"]);
                    var StatusDisp = getStringFromObject(stateTable.Rows[0]["StateDisp"]);

                    cLogManager.LogEntry($"Activity found {i+1}/{dataRows.Count}: ObjectID={EOID}, TicketNumber={TicketNumber}, Subject={Summary}, State={Status}");

                    f4sdTicketList.Add(new cF4SDTicketSummary()
                    {
                        TicketObjectId = EOID,
                        Name = TicketNumber,
                        AssetCIName = AssetCIName,
                        AssetName = AssetName,
                        StatusId = convertM42StatusToF4SDStatus(Status),
                        Status = StatusDisp,
                        Summary = Summary
                    });
                }

                // The sort is ascending by string and then reversed, so the order is
                // string-descending, not numeric. For example, "T100" sorts before "T99", and
                // after Reverse "T99" comes first.
                f4sdTicketList = f4sdTicketList.OrderBy(x => x.Name).ToList();
                f4sdTicketList.Reverse();
                return f4sdTicketList;

            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }

        }

        /// <summary>
        /// Builds a web link that opens a new ticket form with subject, description, initiator and
        /// asset already filled in. The subject and description are placeholders that the caller
        /// replaces. Returns null on any exception.
        /// </summary>
        internal async Task<DirectLink> getDirectLinkCreateTicket(string sid, string assetname)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                await Task.Delay(0);

                F4SDM42WebApiController.defaultInstance._globalConfigurationProvider.ReloadSettings();
                var isTicketAndServiceRequestEnabled = F4SDM42WebApiController.defaultInstance._globalConfigurationProvider.ServiceDeskConfiguration.TicketAndServiceRequestEnabled;
                // Guid.Empty when the SID is empty, fails the pattern check or matches no user;
                // the initiator is then left unset.
                var userId = getUserBySid(sid);
                // A null asset, from an empty name or no match, leaves the incident section out of
                // the JSON.
                var asset = getAssetByName(assetname);

                // Json.NET writes the expando objects as nested JSON, for example
                // {"SPSActivityClassBase":{"Subject":"PARAM_SUBJECT","DescriptionHTML":"PARAM_DESCRIPTION","Initiator":"<guid>"},"SPSActivityClassIncident":{"Asset":"<guid>"}}.
                dynamic presetParams = new ExpandoObject();
                presetParams.SPSActivityClassBase = new ExpandoObject();
                presetParams.SPSActivityClassBase.Subject = placeHolderSubject;
                presetParams.SPSActivityClassBase.DescriptionHTML = placeHolderDescription;

                if (userId!=Guid.Empty)
                {
                    presetParams.SPSActivityClassBase.Initiator = userId;
                }

                if (asset != null)
                {
                   presetParams.SPSActivityClassIncident = new ExpandoObject();
                   presetParams.SPSActivityClassIncident.Asset = asset.Id;
                }

	            // Follows the same configuration flag as the ticket list, so links create tickets
	            // when that flag is set and incidents when it is not.
	            var activityTypeName = isTicketAndServiceRequestEnabled ? "SPSActivityTypeTicket" : "SPSActivityTypeIncident";
                // UrlEncode leaves letters and underscores unchanged, so the placeholders appear
                // in the link exactly as written and a plain string replace can find them.
                var directLink = string.Format(TicketDirectLinkCreateTemplate, F4SDM42WebApiController.defaultInstance.BaseUrl, activityTypeName, HttpUtility.UrlEncode(JsonConvert.SerializeObject(presetParams)));

                var directLinkObject = new DirectLink();
                directLinkObject.Link = directLink;
                directLinkObject.DescriptionParameter = placeHolderDescription;
                directLinkObject.SubjectParameter = placeHolderSubject;

                return directLinkObject;
            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }

        }

        /// <summary>
        /// Loads full details for each activity id, with a hierarchical category path, asset data,
        /// state and web links. Tickets are returned newest first by creation date. Rows missing
        /// required data are skipped, but a failed category query returns null for the whole call.
        /// </summary>
        internal async Task<List<cF4SDTicket>> getTicketDetails(List<Guid> ticketObjectIds)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                await Task.Delay(0);

                var f4sdTicketList = new List<cF4SDTicket>();
                // One query covers all requested ids; the per-ticket queries further down run once
                // for each returned row.
                var asql = AsqlHelper.BuildInCondition("[Expression-ObjectId]", ticketObjectIds);
                cLogManager.LogEntry($"ASql Filter: {asql}");
                // The Initiator column reads "LastName, FirstName", or just the last name when the
                // first name is null, because ', ' + NULL is null and ISNULL turns it into ''.
                var dataTable = FragmentRequestBase.SimpleLoad(SPSActivityClassBaseID,
                    "[Expression-ObjectId] as EOID, TicketNumber, "+
                    "Subject, Category.Name as Category, Category as CategoryId, CreatedDate, ClosedDate, "+
                    "Initiator as InitiatorId, Initiator.LastName + ISNULL(', ' + Initiator.FirstName,'') as Initiator, "+
                    "DescriptionHTML, Priority, Priority.Description as PrioDisp, SolutionHTML",
                    asql);

                if (dataTable == null)
                {
                    cLogManager.LogEntry($"no activity entry list found with [Expression-ObjectId]='"+string.Join(", ", Array.ConvertAll(ticketObjectIds.ToArray(), x => x.ToString()))+"'", LogLevels.Warning);
                    return null;
                }
                var dataRows = dataTable.Rows;
                if (dataRows == null)
                {
                    cLogManager.LogEntry($"no rows in activity entry list found with [Expression-ObjectId]='"+string.Join(", ", Array.ConvertAll(ticketObjectIds.ToArray(), x => x.ToString()))+"'", LogLevels.Warning);
                    return null;
                }

                // A ticket number, category id, category name, creation date and subject are
                // required; a missing initiator, description, solution or closing date is allowed.
                foreach (DataRow dataRow in dataRows)
                {
                    var EOID = getGuidFromObject(dataRow["EOID"]);
                    if (EOID == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no expression object id found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    // A ticket without an initiator keeps AffectedUserId as Guid.Empty, which
                    // getDirectLinkF4SD checks before it looks up the user.
                    var InitiatorId = getGuidFromObject(dataRow["InitiatorId"]);
                    var Initiator = getStringFromObject(dataRow["Initiator"]);

                    if (InitiatorId == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no Initiator id found for activity entry", LogLevels.Warning);
                    }

                    var TicketNumber = getStringFromObject(dataRow["TicketNumber"]);
                    if (TicketNumber == String.Empty)
                    {
                        cLogManager.LogEntry($"no TicketNumber found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    var CategoryId = getGuidFromObject(dataRow["CategoryId"]);
                    if (CategoryId == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no Initiator object id found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    var Category = getStringFromObject(dataRow["Category"]);
                    if (Category == String.Empty)
                    {
                        cLogManager.LogEntry($"no Category found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    // DateTime.MinValue is what getDateTimeFromObject returns for a missing or
                    // unparsable date, so it marks a missing value here.
                    var CreationDate = getDateTimeFromObject(dataRow["CreatedDate"]);
                    if (CreationDate == DateTime.MinValue)
                    {
                        cLogManager.LogEntry($"no CreationDate found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    // Left as DateTime.MinValue for tickets that have not been closed.
                    var ClosingDate = getDateTimeFromObject(dataRow["ClosedDate"]);

                    // The HTML is converted to plain text only when it is present, so an empty
                    // value stays an empty string without calling the converter.
                    var DescriptionHtml = getStringFromObject(dataRow["DescriptionHTML"]);
                    var Description = String.Empty;
                    if (DescriptionHtml != String.Empty) {
                        Description = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(DescriptionHtml);
                    }

                    var SolutionHtml = getStringFromObject(dataRow["SolutionHTML"]);
                    var Solution = String.Empty;
                    if (SolutionHtml != String.Empty) {
                        Solution = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(SolutionHtml);
                    }

                    var Summary = getStringFromObject(dataRow["Subject"]);
                    if (Summary == String.Empty)
                    {
                        cLogManager.LogEntry($"no Subject found for activity entry", LogLevels.Warning);
                        continue;
                    }

                    var Priority = getIntFromObject(dataRow["Priority"]);
                    var PriorityDisp = getStringFromObject(dataRow["PrioDisp"]);


                    cLogManager.LogEntry("get category information: "+asql);
                    // The filter variable is reused for the category query, so from here on it no
                    // longer holds the ticket id condition.
                    asql = $"Recursive(Children).T(SPSScCategoryClassBase).Id='{CategoryId}'";

                    // Unlike the other per-ticket lookups, a missing category result ends the
                    // whole call with null and discards the tickets collected so far.
                    var categoryTable = FragmentRequestBase.SimpleLoad(SPSScCategoryClassBaseID, "Name", asql);
                    if (categoryTable == null)
                    {
                        cLogManager.LogEntry($"no Category entry list found with Initiator='{CategoryId}'", LogLevels.Warning);
                        return null;
                    }
                    var categoryRows = categoryTable.Rows;
                    if (categoryRows == null)
                    {
                        cLogManager.LogEntry($"no rows in Category entry list found with Initiator='{CategoryId}'", LogLevels.Warning);
                        return null;
                    }

                    var CategoryHierarchical = "";
                    var CategorySeparator = " > ";
                    // Rows are joined from last to first; for example, rows "Printer" then
                    // "Hardware" become "Hardware > Printer > ", and the trailing separator is
                    // then removed.
                    for (var i = categoryRows.Count - 1; i >= 0; --i)
                    {
                        CategoryHierarchical += categoryRows[i]["Name"]?.ToString() + CategorySeparator;
                    }
                    // When there are no rows the string stays empty and nothing is removed. Remove
                    // cuts from the last separator to the end, which is the trailing one.
                    if (CategoryHierarchical.EndsWith(CategorySeparator))
                    {
                        CategoryHierarchical = CategoryHierarchical.Remove(CategoryHierarchical.LastIndexOf(CategorySeparator));
                    }

                    // AssetAffected is used in preference to Asset, both for the id and for the
                    // display name. The name falls back through computer name, phone number,
                    // generic name and object id.
                    var incidentTable = FragmentRequestBase.SimpleLoad(SPSActivityClassIncidentID,
                        "EntryBy as EntryBy, EntryBy.DisplayString as EntryByDisp, COALESCE(AssetAffected, Asset) as Asset, COALESCE(COALESCE(AssetAffected.T(SPSComputerClassBase).Name, AssetAffected.T(SPSAssetClassSIMCard).PhoneNumber, AssetAffected.Name, AssetAffected.objectid), COALESCE(Asset.T(SPSComputerClassBase).Name, Asset.T(SPSAssetClassSIMCard).PhoneNumber, Asset.Name, Asset.objectid)) as AssetName",
                        $"[Expression-ObjectID] = '{EOID}'");

                    // Activities with no incident fragment row are skipped.
                    if (incidentTable?.Rows == null || incidentTable.Rows.Count < 1)
                    {
                        cLogManager.LogEntry($"SPSActivityClassIncident fragment not found: ClassId={SPSActivityClassIncidentID}, ObjectId={EOID}");
                        continue;
                    }

                    var AssetId = getGuidFromObject(incidentTable.Rows[0]["Asset"]);
                    var AssetName = getStringFromObject(incidentTable.Rows[0]["AssetName"]);
                    var CreationSourceId = getIntFromObject(incidentTable.Rows[0]["EntryBy"]);
                    var CreationSource = getStringFromObject(incidentTable.Rows[0]["EntryByDisp"]);


                    M42Asset Asset = null;
                    if (AssetId != Guid.Empty)
                    {
                        // An asset id with no matching asset row leaves Asset null, so the
                        // ticket is returned without asset data.
                        Asset = getAssetsByAsql($"ID = '{AssetId}'")?.First();
                    }

                    // CIName is the name of the activity's object type; it goes into the preview
                    // and edit links and decides below whether a close link is offered.
                    var stateTable = FragmentRequestBase.SimpleLoad(SPSCommonClassBaseID,
                        "State, State.DisplayString as StateDisp, SUBQUERY(BasicSchemaObjectType AS t, t.Name, t.ID=base.TypeID) as CIName",
                        $"[Expression-ObjectID] = '{EOID}'");

                    if (stateTable?.Rows == null || stateTable.Rows.Count < 1)
                    {
                        cLogManager.LogEntry($"SPSCommonClassBase fragment not found: ClassId={SPSCommonClassBaseID}, ObjectId={EOID}");
                        continue;
                    }

                    var Status = getIntFromObject(stateTable.Rows[0]["State"]);
                    var StatusDisp = getStringFromObject(stateTable.Rows[0]["StateDisp"]);
                    var CIName = getStringFromObject(stateTable.Rows[0]["CIName"]);

                    // Serialized to JSON and URL-encoded as the view options of the close link.
                    var actionParams = new {
                        objectId = EOID,
                        type = CIName,
                        viewType = "action",
                        actionId = TicketCloseActionId
                    };

                    var directLinkPreview = string.Format(TicketDirectLinkPreviewTemplate, F4SDM42WebApiController.defaultInstance.BaseUrl, CIName, EOID);
                    var directLinkEdit = string.Format(TicketDirectLinkEditTemplate, F4SDM42WebApiController.defaultInstance.BaseUrl, CIName, EOID);
                    var directLinkCloseParam = HttpUtility.UrlEncode(JsonConvert.SerializeObject(actionParams));
                    var directLinkClose = string.Format(IncidentDirectLinkCloseTemplate, F4SDM42WebApiController.defaultInstance.BaseUrl, EOID, directLinkCloseParam);

                    cLogManager.LogEntry($"Activity found: ObjectID={EOID}, TicketNumber={TicketNumber}, Subject={Summary}, State={Status}");

                    var f4sdTicket = new cF4SDTicket()
                    {
                        TicketObjectId= EOID,
                        Name= TicketNumber,
                        CIName= CIName,
                        StatusId= convertM42StatusToF4SDStatus(Status),
                        Status= StatusDisp,
                        Summary= Summary,
                        AffectedUserId = InitiatorId,
                        AffectedUser= Initiator,
                        CreationDate= CreationDate,
                        ClosingDate=ClosingDate,
                        DescriptionHtml=DescriptionHtml,
                        Description=Description,
                        SolutionHtml=SolutionHtml,
                        Solution=Solution,
                        Priority=PriorityDisp,
                        PriorityId=Priority,
                        CreationSourceId=convertM42EntryByToF4SDCreationSource(CreationSourceId),
                        CreationSource=CreationSource,
                        CategoryHierarchical=CategoryHierarchical,
                        CategoryId=CategoryId,
                        Category=Category,
                        DirectLinkPreview=directLinkPreview,
                    };

                    // Asset fields are copied only when the asset lookup succeeded; the display
                    // name comes from the incident query, not from the asset row.
                    if (Asset!=null)
                    {
                        f4sdTicket.AssetId = AssetId;
                        f4sdTicket.AssetName = AssetName;
                        f4sdTicket.AssetCIId = Asset.CIId;
                        f4sdTicket.AssetCIName = Asset.CIName;
                        f4sdTicket.AssetSKUAssetGroupId = Asset.SKUAssetGroupId;        
                        f4sdTicket.AssetSKUAssetGroup = Asset.SKUAssetGroup;       
                        f4sdTicket.AssetSKUTypeId = Asset.SKUTypeId;
                        f4sdTicket.AssetSKUType = Asset.SKUType;
                    }
                    // Closed tickets get a preview link only; open ones also get an edit link.
                    if (f4sdTicket.StatusId!=cF4SDTicket.enumTicketStatus.CLOSED)
                    {
                        f4sdTicket.DirectLinkEdit = directLinkEdit;
                    }
                    // The comparison ignores case through ToUpper. Only incident and service
                    // request types that are not closed get a close link.
                    if (CIName.ToUpper()==("SPSACTIVITYTYPEINCIDENT") || CIName.ToUpper()=="SPSACTIVITYTYPESERVICEREQUEST")
                    {
                        if (f4sdTicket.StatusId!=cF4SDTicket.enumTicketStatus.CLOSED)
                        {        
                            f4sdTicket.DirectLinkClose = directLinkClose;
                        }
                    }

                    f4sdTicketList.Add(f4sdTicket);
                }

                // Ascending order followed by Reverse gives newest first; tickets with the same
                // creation date also end up in reverse order of how they were loaded.
                f4sdTicketList = f4sdTicketList.OrderBy( x => x.CreationDate).ToList();
                f4sdTicketList.Reverse();
                return f4sdTicketList;

            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }
        }

        /// <summary>
        /// Reads the journal of one activity through the journal service and maps each entry to a
        /// journal item, in the order the service returns them. An entry whose CreatedDate is null
        /// makes .Value throw, so the catch returns null for the whole list.
        /// </summary>
        internal async Task<List<cF4SDTicket.cTicketJournalItem>> GetJournalEntries(Guid activityEOID)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                await Task.Delay(0);

                var journalItems = new List<cF4SDTicket.cTicketJournalItem>();
                var journalEntriesInfos = F4SDM42WebApiController.defaultInstance._journalService.GetJournalList(activityEOID, false, 0, 50, null, 0);

                cLogManager.LogEntry($"{journalEntriesInfos.Length} Journal entries found for ObjectID={activityEOID}");

                for (var i=0; i<journalEntriesInfos.Length; ++i)
                {
                    var journalEntryInfo = journalEntriesInfos[i];
                    cLogManager.LogEntry($"Journal entry {i+1}/{journalEntriesInfos.Length}: ID={journalEntryInfo.Id}, CreatedDate={journalEntryInfo.CreatedDate}, CreatedBy={journalEntryInfo.Creator}, Header={journalEntryInfo.Header}");
                    journalItems.Add(new cF4SDTicket.cTicketJournalItem()
                    {
                        JournalId = journalEntryInfo.Id,
                        ActivityObjectId = activityEOID,
                        CreatedBy = journalEntryInfo.Creator,
                        CreationDate = journalEntryInfo.CreatedDate.Value,
                        DescriptionHtml = journalEntryInfo.Text,
                        Description = Valnonex.Common.Html.HtmlConverter.ConvertHtmlToPlainText(journalEntryInfo.Text),
                        Header = journalEntryInfo.Header,
                        IsVisibleForUser = journalEntryInfo.VisibleInPortal,
                    });
                }

                return journalItems;
            
            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }

        }

        /// <summary>
        /// Writes a new SolutionHTML on the activity with the given expression object id. Returns
        /// true only after the update call returns; an empty id, no matching activity or any
        /// exception gives false.
        /// </summary>
        internal async Task<bool> updateActivitySolution(Guid objectId, string solutionHtml)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                await Task.Delay(0);

                if (objectId == Guid.Empty)
                {
                    return false;
                }

                // The expression object id is first resolved to the activity's fragment ID, which
                // GetFragment and UpdateFragment take.
                var dataTable = FragmentRequestBase.SimpleLoad(SPSActivityClassBaseID, "ID", $"[Expression-ObjectID] = '{objectId}'");
                if (dataTable?.Rows == null || dataTable.Rows.Count < 1)
                {
                    cLogManager.LogEntry($"SPSActivityClassBase fragment not found: ClassId={SPSActivityClassBaseID}, ObjectId={objectId}");
                    return false;
                }

                var activityID = getGuidFromObject(dataTable.Rows[0]["ID"]);
                var fragment = ObjectBroker.GetFragment(SPSActivityClassBaseID, activityID);

                // Only this field is changed; the rest of the loaded fragment is written back as
                // it was read.
                fragment["SolutionHTML"] = solutionHtml;

                ObjectBroker.UpdateFragment(SPSActivityClassBaseID, fragment);
                return true;
            
            }
            catch(Exception ex)
            {
                cLogManager.LogException(ex);
                return false;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }

        }

        /// <summary>
        /// Runs an asset query with the given filter and maps each row to an M42Asset. Returns null
        /// for an empty filter, for no rows or on an exception, so callers can use ?.First() on a
        /// non-empty result.
        /// </summary>
        private List<M42Asset> getAssetsByAsql(string Filter)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                if (string.IsNullOrEmpty(Filter)) return null;
                var assets = new List<M42Asset>();

                cLogManager.LogEntry("ASql Filter: " + Filter);
                // CIName and CIId come from the asset's object type; SKUAssetGroup is the display
                // string found by matching the SKU asset group value; domain and SID are read from
                // the AD computer fragment and are empty for other assets.
                var dataTable = FragmentRequestBase.SimpleLoad(SPSAssetClassBaseID,
                    "Id, COALESCE(T(SPSComputerClassBase).Name, T(SPSAssetClassSIMCard).PhoneNumber, Name) as AssetName, SUBQUERY(BasicSchemaObjectType AS t, t.Name, t.ID=base.T(SPSCommonClassBase).TypeID) as CIName, SUBQUERY(BasicSchemaObjectType AS t, t.Id, t.ID=base.T(SPSCommonClassBase).TypeID) as CIId, SKU.Type as SKUTypeId, SKU.Type.DisplayString as SKUType, SKU.Type.AssetGroup as SKUAssetGroupId, SUBQUERY(SPSAssetPickupTypeCategory AS ag, ag.DisplayString, ag.Value=base.SKU.Type.AssetGroup) as SKUAssetGroup, T(SPSComputerClassAD).Domain.NT4Name as DomainName, T(SPSComputerClassAD).Sid as Sid",
                    Filter);

                if (dataTable?.Rows == null || dataTable.Rows.Count < 1)
                {
                    cLogManager.LogEntry($"SPSAssetClassBase fragment not found: ClassId={SPSActivityClassIncidentID}, Filter={Filter}");
                    return null;
                }

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    var asset = new M42Asset() {
                        Id = getGuidFromObject(dataRow["Id"]),
                        Name    = getStringFromObject(dataRow["AssetName"]),
                        CIName = getStringFromObject(dataRow["CIName"]),
                        CIId = getGuidFromObject(dataRow["CIId"]),
                        SKUTypeId = getIntFromObject(dataRow["SKUTypeId"]),
                        SKUType = getStringFromObject(dataRow["SKUType"]),
                        SKUAssetGroupId = getIntFromObject(dataRow["SKUAssetGroupId"]),
                        SKUAssetGroup = getStringFromObject(dataRow["SKUAssetGroup"]),
                        DomainName = getStringFromObject(dataRow["DomainName"]),
                        Sid = getStringFromObject(dataRow["Sid"]),
                    };

                    assets.Add(asset);
                    cLogManager.LogEntry($"Asset found: Id={asset.Id}, Name={asset.Name}, CIName={asset.CIName}");
                } 

        	    return assets;
            }
            catch(Exception ex) {
                cLogManager.LogException(ex);
                return null;
            } 
            finally 
            {
                cLogManager.LogMethodEnd(CM);
            }
        }

        /// <summary>
        /// Finds the first asset whose computer name, SIM card phone number or generic name equals
        /// the given text exactly. Returns null for an empty name, no match or an exception.
        /// </summary>
        private M42Asset getAssetByName(string assetname)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                if (string.IsNullOrEmpty(assetname)) return null;

                // Single quotes are doubled so the name stays inside the quoted literal; for
                // example, PC'01 becomes 'PC''01'.
                var escapedName = assetname.Replace("'", "''");
                var asql = $"T(SPSComputerClassBase).Name = '{escapedName}' OR T(SPSAssetClassSIMCard).PhoneNumber = '{escapedName}' OR Name = '{escapedName}'";
                return getAssetsByAsql(asql)?.First();
            }
            catch(Exception ex) {
                cLogManager.LogException(ex);
                return null;
            } 
            finally 
            {
                cLogManager.LogMethodEnd(CM);
            }
        }

        /// <summary>
        /// Returns the Id of the first user that has an AD account, or a primary account, with the
        /// given SID. Returns Guid.Empty for an empty or malformed SID, for no match, or on an
        /// exception.
        /// </summary>
        private Guid getUserBySid(string sid)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {
                // At least one dash-separated group is needed between the authority and the last
                // number. "S-1-5-21-1-2-3-500" matches, but a short form such as "S-1-5-18" does
                // not, because after "S-1-5-" only "18" remains.
                var sidPattern = @"^S-\d-\d+-(\d+-){1,14}\d+$";
                if (string.IsNullOrEmpty(sid)) return Guid.Empty;

                if (!System.Text.RegularExpressions.Regex.IsMatch(sid, sidPattern))
                {
                    cLogManager.LogEntry($"no valid sid:'{sid}'", LogLevels.Warning);
                    return Guid.Empty;
                }

                // Matching either account path lets a SID find a user through any of its accounts,
                // not only the primary one.
                var users = getUsersByAsql($"Accounts.T(SPSAccountClassAD).Sid = '{sid}' OR PrimaryAccount.T(SPSAccountClassAD).Sid = '{sid}'");
                return users?.First()?.Id ?? Guid.Empty;
            }
            catch(Exception ex) {
                cLogManager.LogException(ex);
                return Guid.Empty;
            } 
            finally 
            {
                cLogManager.LogMethodEnd(CM);
            }            

        }

        /// <summary>
        /// Maps user rows to M42User objects with the name as "LastName, FirstName". Returns null
        /// when the query finds no rows; rows without an Id or an expression object id are skipped,
        /// so the list can be empty even when rows came back.
        /// </summary>
        private List<M42User> getUsersByAsql(string asqlFilter)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {

                var users = new List<M42User>();

                cLogManager.LogEntry("ASql Filter: " + asqlFilter);
                var dataTable = FragmentRequestBase.SimpleLoad(SPSUserClassBaseID, "Id as Id, [Expression-ObjectID] as UserEOID, T(SPSCommonClassBase).State as State, LastName + ISNULL(', ' + FirstName,'') as Name", asqlFilter);
                if (dataTable?.Rows == null || dataTable.Rows.Count < 1)
                {
                    cLogManager.LogEntry($"no user entry list found with asql='"+asqlFilter+"'", LogLevels.Warning);
                    return null;
                }

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // The column is selected as "Id" but read as "ID"; DataRow's name lookup falls
                    // back to a case-insensitive match, so both refer to the same column.
                    var id = getGuidFromObject(dataRow["ID"]);
                    if (id == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no id found for user entry", LogLevels.Warning);
                        continue;
                    }

                    var userEOID = getGuidFromObject(dataRow["UserEOID"]);
                    if (userEOID == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no expression object id found for user entry", LogLevels.Warning);
                        continue;
                    }

                    var Name = getStringFromObject(dataRow["Name"]);
                    if (string.IsNullOrEmpty(Name))
                    {
                        cLogManager.LogEntry($"no Name found for entry");
                    }

                    var state = getIntFromObject(dataRow["State"]);
                    cLogManager.LogEntry($"User found: ID={id}, ObjectID={userEOID}, State={state}");
                    // A state other than 2023 is only logged; the user is still added to the
                    // result.
                    if(state!=2023)
                    {
                        cLogManager.LogEntry($"User is not active");
                    }
                    users.Add(new M42User(){Id=id, EOID=userEOID, Name=Name, State=state});
                } 

        	    return users;
            }
            catch(Exception ex) {
                cLogManager.LogException(ex);
                return null;
            } 
            finally 
            {
                cLogManager.LogMethodEnd(CM);
            }            
        }
        
        /// <summary>
        /// Maps account rows to M42Account objects with their AD SID and user principal name.
        /// Returns null when no rows come back; rows without an Id or an expression object id are
        /// skipped.
        /// </summary>
        private List<M42Account> getAccountsByAsql(string asqlFilter)
        {
            var CM = MethodBase.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);

            try
            {

                var accounts = new List<M42Account>();

                cLogManager.LogEntry("ASql Filter: " + asqlFilter);
                var dataTable = FragmentRequestBase.SimpleLoad(SPSAccountClassBaseID, "Id as Id, [Expression-ObjectID] as EOID, T(SPSCommonClassBase).State as State, T(SPSAccountClassAD).Sid as Sid, T(SPSAccountClassAD).UserPrincipalName as UserPrincipalName", asqlFilter);
                if (dataTable?.Rows == null || dataTable.Rows.Count < 1)
                {
                    cLogManager.LogEntry($"no account entry list found with asql='"+asqlFilter+"'", LogLevels.Warning);
                    return null;
                }

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    var id = getGuidFromObject(dataRow["ID"]);
                    if (id == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no id found for entry", LogLevels.Warning);
                        continue;
                    }

                    var eoid = getGuidFromObject(dataRow["EOID"]);
                    if (eoid == Guid.Empty)
                    {
                        cLogManager.LogEntry($"no expression object id found for entry", LogLevels.Warning);
                        continue;
                    }

                    // A missing SID or user principal name is only logged; the account is kept
                    // with an empty string.
                    var Sid = getStringFromObject(dataRow["Sid"]);
                    if (string.IsNullOrEmpty(Sid))
                    {
                        cLogManager.LogEntry($"no Sid found for entry");
                    }

                    var UserPrincipalName = getStringFromObject(dataRow["UserPrincipalName"]);
                    if (string.IsNullOrEmpty(UserPrincipalName))
                    {
                        cLogManager.LogEntry($"no UserPrincipalName found for entry");
                    }

                    var state = getIntFromObject(dataRow["State"]);
                    cLogManager.LogEntry($"Account found: ID={id}, ObjectID={eoid}, State={state}");
                    accounts.Add(new M42Account(){Id=id, EOID=eoid, State=state, UserPrincipalName=UserPrincipalName, Sid=Sid});
                } 

        	    return accounts;
            }
            catch(Exception ex) {
                cLogManager.LogException(ex);
                return null;
            } 
            finally 
            {
                cLogManager.LogMethodEnd(CM);
            }            
        }        

        /// <summary>
        /// Two modes. With download "1" it returns every *.log file from the log directory as a zip
        /// attachment, or null on an exception. Otherwise it renders the current log file as an
        /// HTML table, filtered and trimmed to the last maxLines rows, with no exception handling.
        /// </summary>
        internal HttpResponseMessage privGetLog(string download, int maxLines, HttpRequestMessage request, string filter)
        {
            var resultMessage = new HttpResponseMessage();

            if (download=="1")
            {
                var CM = MethodBase.GetCurrentMethod();
                cLogManager.LogMethodBegin(CM);

                try
                {
                    // The cast requires the default logger to be file based; any other manager
                    // throws, which the catch turns into a null response.
                    var logFile = ((cLogManagerFile)cLogManager.DefaultLogger.Manager).GetLogFileName();


                    // The stream is not disposed here because the response content takes it over;
                    // leaveOpen true keeps the archive's Dispose from closing it.
                    var stream = new MemoryStream();
                    using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    {
                        // Every .log file in the directory of the current log file is added, not
                        // only the current file.
                        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(logFile),"*.log"))
                        {
                            // FileShare.ReadWrite allows a file to be read while the logger still
                            // has it open for writing.
                            using (var fs = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            using (var f = archive.CreateEntry(Path.GetFileName(file)).Open())
                            {
                                fs.CopyTo(f);
                            }
                        }
                    }

                    // Rewinds after the archive is disposed, which writes the zip directory, so
                    // the response reads the complete archive from the start.
                    stream.Position = 0;
                    var response = request.CreateResponse(HttpStatusCode.OK);
                    response.Content = new StreamContent(stream);
                    // The attachment is named after the current log file, with .zip in place of
                    // its extension.
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = Path.GetFileNameWithoutExtension(logFile) + ".zip"
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    return response;

                }
                catch(Exception ex)
                {
                    cLogManager.LogException(ex);
                    return null;
                }
                finally
                {
                    cLogManager.LogMethodEnd(CM);
                }
            }

            var logFileName = ((cLogManagerFile)cLogManager.DefaultLogger.Manager).GetLogFileName();
            using (var inStream = new FileStream(logFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                // The whole file is read into memory before filtering, so maxLines limits only the
                // output, not the reading.
                var lines = ReadLines(()=>inStream, Encoding.UTF8).ToList();
                var sb = new StringBuilder();
                sb.AppendLine("<html><body><table>");
                var lst = new List<string>();
                foreach (var line in lines)
                {
                    // Each line is split into tab-separated fields, and each field becomes one
                    // table cell.
                    var items = line.Split('\t');
                    // The filter is a comma-separated list matched, ignoring case, against the
                    // fourth field (index 3). Lines with fewer than five fields are dropped when a
                    // filter is given. Entries are not trimmed, so "warning,error" keeps an
                    // "ERROR" line but "warning, error" does not.
                    if (string.IsNullOrEmpty(filter) || !string.IsNullOrEmpty(filter) &&  items.Length>4 && filter.ToLowerInvariant().Split(',').Contains(items[3].ToLowerInvariant()))
                    {
                        // Every field is HTML-encoded, so log text cannot add markup to the page.
                        lst.Add("<tr><td><nobr>" + string.Join("</nobr></td><td><nobr>", items.Select(x => HttpUtility.HtmlEncode(x))) + "</nobr></td></tr>");
                    }
                }
                // Keeps only the last maxLines matching rows; for example, 1000 matches with
                // maxLines 200 skip the first 800. Zero or a negative value keeps all rows.
                if (maxLines>0)
                {
                    lst = lst.Skip(Math.Max(0,lst.Count()-maxLines)).ToList();
                }
                foreach (var line in lst)
                {
                    sb.AppendLine(line);
                }
                sb.AppendLine("</table></body></html>");
                resultMessage.Content = new StringContent(sb.ToString());
                resultMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/html") { CharSet = Encoding.UTF8.HeaderName };
                // The extra CodePage header carries 65001, the UTF-8 code page.
                resultMessage.Content.Headers.Add("CodePage", Encoding.UTF8.CodePage.ToString());
                return resultMessage;
            }
        }

        /// <summary>
        /// Only New, InProgress and Closed have a counterpart; Assigned, OnHold, Planned and any
        /// unknown number map to Unknown. Note that InProgress, not Assigned, is reported as
        /// INPROGRESS.
        /// </summary>
        private cF4SDTicket.enumTicketStatus convertM42StatusToF4SDStatus(int state)
        {
            switch ((eM42State)state)
            {
                case eM42State.New: return cF4SDTicket.enumTicketStatus.NEW;
                case eM42State.Closed: return cF4SDTicket.enumTicketStatus.CLOSED;
                case eM42State.InProgress: return cF4SDTicket.enumTicketStatus.INPROGRESS;
                default: return cF4SDTicket.enumTicketStatus.UNKNOWN;
            }
        }

        /// <summary>
        /// Portal, CatalogOrder, EventTrigger, Feedback, VisualSupportAgent, ComplianceAlert and
        /// any unlisted number all map to Unknown.
        /// </summary>
        private cF4SDTicket.enumTicketCreationSource convertM42EntryByToF4SDCreationSource(int entryBy)
        {
            switch ((eM42EntryBy)entryBy)
            {
                case eM42EntryBy.Email: return cF4SDTicket.enumTicketCreationSource.Mail;
                case eM42EntryBy.Phone: return cF4SDTicket.enumTicketCreationSource.Phone;
                case eM42EntryBy.F4SD: return cF4SDTicket.enumTicketCreationSource.F4SD;
                default: return cF4SDTicket.enumTicketCreationSource.Unknown;
            }
        }

        /// <summary>
        /// A boxed int or long is cast directly; in the default unchecked context a long outside
        /// the int range wraps, so 4294967297 becomes 1. Other values are parsed from their text,
        /// so "12.0" or a decimal with a fraction gives the default.
        /// </summary>
        private int getIntFromObject(object o, int Default = 0)
        {
            try
            {
                if (o == null) return Default;
                if (o is DBNull) return Default;
                if (o is int) return (int)o;
                if (o is long) return (int)(long)o;
                if (int.TryParse(o.ToString(),out var i)) return i;
            }
            catch
            {
            }
            return Default;
        }

        /// <summary>
        /// Only DateTime values and strings are accepted; strings are parsed with the current
        /// culture. Any other type, or a failed parse, gives DateTime.MinValue, which callers treat
        /// as missing.
        /// </summary>
        private DateTime getDateTimeFromObject(object o)
        {
            try
            {
                if (o == null) return DateTime.MinValue;
                if (o is DBNull) return DateTime.MinValue;
                if (o is DateTime) return (DateTime)o;
                if (o is string && DateTime.TryParse(o.ToString(),out var i)) return i;
            }
            catch
            {
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Null and DBNull give the default, an empty string unless another is passed; any other
        /// value uses its ToString.
        /// </summary>
        private string getStringFromObject(object o, string Default = "")
        {
            try
            {
                if (o == null) return Default;
                if (o is DBNull) return Default;
                return o.ToString();
            }
            catch
            {
            }
            return Default;
        }

        /// <summary>
        /// Accepts a Guid or any value whose text parses as a Guid; everything else, including a
        /// failed parse, gives Guid.Empty, which callers treat as missing.
        /// </summary>
        private Guid getGuidFromObject(object o)
        {
            try
            {
                if (o == null) return Guid.Empty;
                if (o is DBNull) return Guid.Empty;
                if (o is Guid) return (Guid)o;
                if (Guid.TryParse(o.ToString(),out var i)) return i;
            }
            catch
            {
            }
            return Guid.Empty;
        }
    }
}
