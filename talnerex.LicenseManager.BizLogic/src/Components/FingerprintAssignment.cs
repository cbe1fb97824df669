/*
 * Links discovered application fingerprints to software products by matching their name,
 * manufacturer and version against non-obsolete match entries. The single-item path loads each
 * unassigned fingerprint, classifies it against entries fetched by name, writes the link or ignore
 * marker plus journal entries, then stores the fingerprint's State and Reason. The batch path
 * loads all candidates and a name-keyed cache of entries once, classifies the rows without linking
 * them and returns the outcomes. Both paths filter entries by version and publisher patterns
 * written in SQL LIKE style in GetMatchEntries, then pick one entry per fingerprint in
 * GetActualMatchEntry, scoped by org unit when company codes are used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using Valnonex.Contracts.Platform.Journal;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// A single shared instance is reached through Instance, and the private constructor stops
    /// other code from creating more. The public entry points return early without reading or
    /// writing anything when ConfigHelper.EnableLongRunningPocesses is false.
    /// </summary>
    public class FingerprintAssignment
    {
        #region Constructor And Singleton provider

        private FingerprintAssignment()
        {
        }

        public static FingerprintAssignment Instance
        {
            get { return SingletonProvider._instance; }
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Processes every unassigned fingerprint with no org-unit restriction, because Guid.Empty
        /// makes BuildUnassignedFingerprintsCondition skip its OU clause.
        /// </summary>
        public void ProcessUnclassifiedFingerprints()
        {
            ProcessUnclassifiedFingerprints(Guid.Empty);
        }

        /// <summary>
        /// Classifies each unassigned fingerprint and stores its state, optionally limited to one
        /// org unit when company codes are used. Work is row by row: an exception for one
        /// fingerprint is logged and the loop goes on. Because ClassifyFingerprint rethrows before
        /// SetClassification runs, that fingerprint keeps its old state and is selected again on
        /// the next run.
        /// </summary>
        public void ProcessUnclassifiedFingerprints(Guid ownership)
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.WriteLog("Assign Fingerprints To Software is disabled. See 'talnerex.LicenseManager-disableLCM' setting in SPS.config.", LogType.INFO);
                return;
            }

            // Only the object id is selected here; ClassifyFingerprint reloads the other columns
            // for each fingerprint.
            var frp = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId, "[Expression-ObjectID] as ObjID");
            frp.SuppressSecurityColumns = true;
            frp.SuppressTypeIDHelperColumn = true;
            frp.Where = BuildUnassignedFingerprintsCondition(ownership);
            frp.Load();
            DataRowCollection rows = frp.DataSet.Tables[frp.SelectTableName].Rows;

            LogHelper.WriteLog(String.Format("Fingerprint Assignment: {0} unassigned Application(s) were found", rows.Count), LogType.INFO);

            foreach (DataRow row in rows)
            {
                Guid fingerprintObjId = (Guid)row["ObjID"];
                try
                {
                    // ClassifyFingerprint writes the software link or ignore marker on the
                    // application, and SetClassification then records State and Reason. A NoMatch
                    // result stores State FingerprintNew with Reason FingerprintNew, which the
                    // selection condition excludes, so unmatched fingerprints are not picked up
                    // again by later runs.
                    var result = ClassifyFingerprint(null, fingerprintObjId);
                    SetClassification(fingerprintObjId, result);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(String.Format("Failed to Activate Fingerprint with ObjectID: {0}. Exception details: {1}", fingerprintObjId, ex.Message), LogType.ERROR);
                }
            }

            LogHelper.WriteLog(String.Format("Old Fingerprint Assignment: {0}.", rows.Count), LogType.INFO);
        }

        public IEnumerable<FingerprintClassifyInfo> BatchProcessUnclassifiedFingerprints()
        {
            return BatchProcessUnclassifiedFingerprints(Guid.Empty);
        }

        /// <summary>
        /// Batch variant: it loads every candidate with the columns the row-based
        /// ClassifyFingerprint needs and classifies them against one cached set of match entries.
        /// It returns the outcomes instead of storing state. The list holds an item for each row
        /// classified without an exception, NoMatch outcomes included, since the row-based overload
        /// returns a new object whenever it does not throw.
        /// </summary>
        public IEnumerable<FingerprintClassifyInfo> BatchProcessUnclassifiedFingerprints(Guid ownership)
        {
            if (!ConfigHelper.EnableLongRunningPocesses)
            {
                LogHelper.WriteLog("Assign Fingerprints To Software is disabled. See 'talnerex.LicenseManager-disableLCM' setting in SPS.config.", LogType.INFO);
                return new List<FingerprintClassifyInfo>();
            }

            FragmentRequestReport frp = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId, "[Expression-ObjectID] as ObjID, ID, Name, Manufacturer, Version, T(SpsCommonClassBase).OU as OU");
            frp.SuppressSecurityColumns = true;
            frp.SuppressTypeIDHelperColumn = true;
            frp.AllowDistinct = true;
            // Adds to the unassigned condition that Name is set and that at least one installed
            // inventory record reports this application.
            frp.Where = BuildUnassignedFingerprintsSoftwareCondition(ownership);
            frp.Load();
            DataRowCollection rows = frp.DataSet.Tables[frp.SelectTableName].Rows;

            LogHelper.WriteLog(String.Format("Batch Fingerprint Assignment: {0} unassigned Application(s) were found", rows.Count), LogType.INFO);

            var result = new List<FingerprintClassifyInfo>(1000);
            if (rows.Count == 0)
            {
                return result;
            }

            // This runs only after the empty check above, so its reset of ClassifiedUsing happens
            // only when there is work. If it yields null, each row falls back to a per-name
            // database query inside GetMatchEntries.
            var allEntries = GetAllPossibleMatchEntries();
            foreach (DataRow row in rows)
            {
                try
                {
                    var classifiedEntry = ClassifyFingerprint(null, row, allEntries);
                    if (classifiedEntry != null)
                    {
                        result.Add(classifiedEntry);
                    }
                }
                catch (Exception ex)
                {
                    // Guid.Empty is passed as the fallback so the error line still gets a value
                    // when ObjID cannot be read.
                    Guid fingerprintObjId = ConvertHelper.ParseGuid(row["ObjID"], Guid.Empty);
                    LogHelper.WriteLog(String.Format("Failed to Activate Fingerprint with ObjectID: {0}. Exception details: {1}", fingerprintObjId, ex.Message), LogType.ERROR);
                }
            }

            LogHelper.WriteLog(String.Format("Batch Fingerprint Assignment: {0}.", rows.Count), LogType.INFO);

            return result;
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Classifies one fingerprint by object id and persists the outcome on the application row.
        /// It returns NoMatch when the application is missing, its sanitized name is empty, no
        /// entry matches, the entry's ignore reason is unknown, or the entry has no SoftwareID.
        /// Database and journal failures are logged with their stack trace and rethrown to the
        /// caller.
        /// </summary>
        public virtual FingerprintClassificationResult ClassifyFingerprint(ProcessContext ctx, Guid fingerprintObjId)
        {
            var result = FingerprintClassificationResult.NoMatch;

            LogHelper.LogDebug(String.Format("Fingerprint Assignment: Processing Application with id '{0}'", fingerprintObjId));

            // Reads the same columns the batch query selects, so both classification paths see the
            // same inputs.
            DataTable table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSApplicationClassBaseId, "ID, Name, Manufacturer, Version, T(SpsCommonClassBase).OU as OU", String.Format("[Expression-ObjectID] = '{0}'", fingerprintObjId));
            if (table.Rows.Count <= 0)
            {
                return result;
            }
            DataRow row = table.Rows[0];

            // Name and manufacturer are stripped of characters not allowed in XML before matching
            // and logging; the version is used as stored.
            var appName = XmlCharacterWhitelist(ConvertHelper.ParseString(row["Name"], String.Empty));
            var appManufacturer = XmlCharacterWhitelist(ConvertHelper.ParseString(row["Manufacturer"], String.Empty));
            var appVersion = ConvertHelper.ParseString(row["Version"], String.Empty);
            LogHelper.LogDebug("Fingerprint Assignment: Application '" + appName + ", " + appManufacturer + ", ver: " + appVersion + "'");

            if (!ValidateSoftwareData(appName))
            {
                return result;
            }

            Guid appId = ConvertHelper.ParseGuid(row["ID"]);

            try
            {
                var ouId = ConvertHelper.ParseGuid(row["OU"]);
                var possibleMatches = GetMatchEntries(appName, appManufacturer, appVersion);
                // The OU scopes the software lookup when company codes are used; see
                // GetActualMatchEntry.
                var match = GetActualMatchEntry(possibleMatches, ouId);
                if (match != null)
                {
                    var matchId = ConvertHelper.ParseGuid(match["MatchID"]);
                    LogHelper.LogDebug(String.Format("Fingerprint Assignment: Actual match entry was found (id = '{0}')", matchId));

                    FingerprintStateReason ignoreReason = (FingerprintStateReason)ConvertHelper.ParseInt(match["IgnoreReason"], 0);
                    // A nonzero IgnoreReason wins over any SoftwareID on the entry, and the
                    // application then only gets ClassifiedUsing, not ReportAs. The mapping is the
                    // same as in GetResult; an unknown reason leaves NoMatch and writes nothing.
                    if (ignoreReason != FingerprintStateReason.None)
                    {
                        switch (ignoreReason)
                        {
                            case FingerprintStateReason.IgnoredManually:
                                result = FingerprintClassificationResult.IgnoredManually;
                                break;
                            case FingerprintStateReason.Ignored:
                                result = FingerprintClassificationResult.Ignored;
                                break;
                            case FingerprintStateReason.ClassifiedManually:
                                result = FingerprintClassificationResult.ClassifiedManually;
                                break;
                            default:
                                LogHelper.Log.Warning("Fingerprint Assignment: Unknown ignore reason '{0}'", ignoreReason);
                                break;
                        }

                        if (result != FingerprintClassificationResult.NoMatch)
                        {
                            // Records which match entry decided the outcome and leaves ReportAs
                            // untouched.
                            UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassBaseId,
                                                                                            "ClassifiedUsing",
                                                                                            String.Format("'{0}' AS ClassifiedUsing", matchId),
                                                                                            String.Format("ID = '{0}'", appId));
                            updateQueryCommand.Execute();

                            LogHelper.WriteLog("Fingerprint Assignment: Application was ignored", LogType.DEBUG);
                        }
                    }
                    else
                    {
                        Guid softwareId = ConvertHelper.ParseGuid(match["SoftwareID"], Guid.Empty);

                        // Without a SoftwareID, meaning no software exists for the entry's
                        // template (possibly after OU scoping in FillSoftwareProductId), the
                        // result stays NoMatch and nothing is written.
                        if (softwareId != Guid.Empty)
                        {
                            // Reads the software currently linked through ReportAs before the
                            // update below replaces it, so that software can get an Unlinked
                            // journal entry. If it is the same software as the new link, that
                            // software receives both an Unlinked and a Linked entry.
                            var frp = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId, "ReportAs.[Expression-ObjectID] as SoftwareObjID, [ID] as AppID");
                            frp.SuppressSecurityColumns = true;
                            frp.SuppressTypeIDHelperColumn = true;
                            frp.Where = String.Format("[ID] = '{0}'", appId);
                            frp.Load();
                            DataTable data = frp.DataSet.Tables[frp.SelectTableName];

                            if (data.Rows.Count > 0)
                            {
                                Guid softwareObjId = ConvertHelper.ParseGuid(data.Rows[0]["SoftwareObjID"], Guid.Empty);
                                if (softwareObjId != Guid.Empty)
                                {
                                    JournalEntryParameterCollection journalParam = new JournalEntryParameterCollection();
                                    journalParam.Add(new JournalEntryResourceStringParameter("linkState",
                                                                                             "Unlinked",
                                                                                             typeof(Software)));
                                    journalParam.Add(new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, appId));

                                    DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId,
                                                             ActivityAction.FingerprintLinkedToSoftware,
                                                             SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParam);
                                }
                            }

                            // Links the application to the software, records the deciding entry
                            // and resets SentToSupport to 0.
                            UpdateQueryCommand cmd = new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassBaseId, "ClassifiedUsing, ReportAs, SentToSupport",
                                string.Format("'{0}' AS ClassifiedUsing, '{1}' AS ReportAs, 0 AS SentToSupport", matchId, softwareId), string.Format("ID = '{0}'", appId));
                            cmd.Execute();

                            // Looks up the object id of the newly linked software for its Linked
                            // journal entry; this path reads it from the software class rather
                            // than from the match row.
                            Guid objId = ConvertHelper.ParseGuid (ClassReader.GetValue("SPSSoftwareClassBase", softwareId, "[Expression-ObjectID]"));
                            JournalEntryParameterCollection linkedJournalParam = new JournalEntryParameterCollection();
                            linkedJournalParam.Add(new JournalEntryResourceStringParameter("linkState", "Linked",
                                                                                            typeof(Software)));
                            linkedJournalParam.Add(new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, appId));

                            DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, objId, ActivityAction.FingerprintLinkedToSoftware,
                                                     SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, linkedJournalParam);

                            LogHelper.WriteLog("Fingerprint Assignment: Application is successfully associated with Software", LogType.DEBUG);
                            result = FingerprintClassificationResult.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Error : " + ex.Message + Environment.NewLine + ex.StackTrace, LogType.ERROR);
                throw ex;
            }

            if (result == FingerprintClassificationResult.NoMatch)
            {
                LogHelper.WriteLog("Fingerprint Assignment: Unable to classify Application", LogType.DEBUG);
            }

            return result;
        }

        /// <summary>
        /// Row-based classification for the batch path: it reads everything from fingerprintRow and
        /// the optional cache and fills a FingerprintClassifyInfo instead of writing link columns.
        /// Unlike the id-based overload, it does not reject an empty name. When possibleMatches is
        /// null, entries are queried by name. ClassifiedUsing is set only when GetResult gives
        /// something other than NoMatch.
        /// </summary>
        public virtual FingerprintClassifyInfo ClassifyFingerprint(ProcessContext ctx, DataRow fingerprintRow, IDictionary<String, IEnumerable<DataRow>> possibleMatches = null)
        {
            Guid fingerprintObjId = ConvertHelper.ParseGuid(fingerprintRow["ObjID"], Guid.Empty);
            var appName = XmlCharacterWhitelist(ConvertHelper.ParseString(fingerprintRow["Name"], String.Empty));
            var appManufacturer = XmlCharacterWhitelist(ConvertHelper.ParseString(fingerprintRow["Manufacturer"], String.Empty));
            var appVersion = ConvertHelper.ParseString(fingerprintRow["Version"], String.Empty);
            Guid appId = ConvertHelper.ParseGuid(fingerprintRow["ID"]);
            var result = new FingerprintClassifyInfo(appId, appVersion, appManufacturer);

            LogHelper.LogDebug(string.Format("Fingerprint Assignment: ID {0}, Application '{1}, {2}, ver: {3}'", fingerprintObjId, appName, appManufacturer, appVersion));

            try
            {
                var ouId = ConvertHelper.ParseGuid(fingerprintRow["OU"]);
                var possibleEntries = GetMatchEntries(appName, appManufacturer, appVersion, possibleMatches);
                var match = GetActualMatchEntry(possibleEntries, ouId);
                if (match != null)
                {
                    result.MatchID = ConvertHelper.ParseGuid(match["MatchID"]);
                    // When the entry went through FillSoftwareProductId, these two columns hold
                    // the OU-scoped software, or DBNull, which gives Guid.Empty.
                    result.SoftwareID = ConvertHelper.ParseGuid(match["SoftwareID"], Guid.Empty);
                    result.SoftwareObjID = ConvertHelper.ParseGuid(match["SoftwareObjID"], Guid.Empty);
                    result.SoftwareTemplateID = ConvertHelper.ParseGuid(match["SoftwareTemplateID"], Guid.Empty);
                    result.SoftwareTemplatePID = ConvertHelper.ParseString(match["SoftwareTemplatePID"], string.Empty);
                    LogHelper.LogDebug(String.Format("Fingerprint Assignment: Actual match entry was found (id = '{0}')", result.MatchID));

                    var ignoreReason = (FingerprintStateReason)ConvertHelper.ParseInt(match["IgnoreReason"], 0);
                    result.ClassificationResult = GetResult(ignoreReason, result.SoftwareObjID);
                    if(result.ClassificationResult != FingerprintClassificationResult.NoMatch)
                    {
                        result.ClassifiedUsing = result.MatchID;
                    }
                    else
                    {
                        LogHelper.WriteLog("Fingerprint Assignment: Unable to classify Application", LogType.DEBUG);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Error : " + ex.Message + Environment.NewLine + ex.StackTrace, LogType.ERROR);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Maps an entry's ignore reason and software object id to a result. Example: reason None
        /// with a non-empty softwareObjID gives Success, and reason None with Guid.Empty gives
        /// NoMatch. An unrecognized nonzero reason is logged as a warning and gives NoMatch.
        /// </summary>
        private FingerprintClassificationResult GetResult(FingerprintStateReason ignoreReason, Guid softwareObjID)
        {
            var result = FingerprintClassificationResult.NoMatch;

            if (ignoreReason != FingerprintStateReason.None)
            {
                switch (ignoreReason)
                {
                    case FingerprintStateReason.IgnoredManually:
                        result = FingerprintClassificationResult.IgnoredManually;
                        break;
                    case FingerprintStateReason.Ignored:
                        result = FingerprintClassificationResult.Ignored;
                        break;
                    case FingerprintStateReason.ClassifiedManually:
                        result = FingerprintClassificationResult.ClassifiedManually;
                        break;
                    default:
                        LogHelper.Log.Warning("Fingerprint Assignment: Unknown ignore reason '{0}'", ignoreReason);
                        break;
                }
            }
            else 
            {
                if (softwareObjID != Guid.Empty)
                {
                    result = FingerprintClassificationResult.Success;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the outcome to the State and Reason stored on the application's state class, which
        /// is addressed by object id. Success becomes Matched with MatchFound, and the three ignore
        /// outcomes become Ignored with the matching reason. NoMatch, or any other value, keeps the
        /// FingerprintNew defaults.
        /// </summary>
        private void SetClassification(Guid fingerprintObjId, FingerprintClassificationResult result)
        {
            FingerprintState state = FingerprintState.FingerprintNew;
            FingerprintStateReason reason = FingerprintStateReason.FingerprintNew;

            switch (result)
            {
                case FingerprintClassificationResult.Success:
                    state = FingerprintState.FingerprintMatched;
                    reason = FingerprintStateReason.MatchFound;
                    break;
                case FingerprintClassificationResult.ClassifiedManually:
                    state = FingerprintState.FingerprintIgnored;
                    reason = FingerprintStateReason.ClassifiedManually;
                    break;
                case FingerprintClassificationResult.Ignored:
                    state = FingerprintState.FingerprintIgnored;
                    reason = FingerprintStateReason.Ignored;
                    break;
                case FingerprintClassificationResult.IgnoredManually:
                    state = FingerprintState.FingerprintIgnored;
                    reason = FingerprintStateReason.IgnoredManually;
                    break;
            }

            var cmd = new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassStateId, "State, Reason", String.Format("{0} as State, {1} AS Reason", (int)state, (int)reason),
                                             String.Format("[Expression-ObjectID] = '{0}'", fingerprintObjId));

            DataLayerHelper.ExecuteCommand(cmd);
        }

        /// <summary>
        /// True for any non-empty name; a name made only of characters that XmlCharacterWhitelist
        /// removed arrives here empty and fails.
        /// </summary>
        private static bool ValidateSoftwareData(String name)
        {
            bool validated = !string.IsNullOrEmpty(name);
            return validated;
        }

        /// <summary>
        /// Keeps only characters allowed by the XML 1.0 Char production that fit in one UTF-16
        /// unit: tab, line feed, carriage return, 0x20 to 0xD7FF and 0xE000 to 0xFFFD. Surrogate
        /// halves are dropped, so a character outside the Basic Multilingual Plane disappears
        /// entirely. Example: A, then the control character 0x01, then B becomes AB. Null in gives
        /// null out.
        /// </summary>
        public static String XmlCharacterWhitelist(String input)
        {
            if (input == null) return null;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                bool ok = (c == '\x9' || c == '\xA' || c == '\xD' ||
                (c >= '\x20' && c <= '\xD7FF') ||
                (c >= '\xE000' && c <= '\xFFFD'));
                if (ok)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the name-keyed cache used by the batch path. It first resets ClassifiedUsing on
        /// applications in the unassigned state, then loads the non-obsolete entries whose Name
        /// equals that of any application with no ClassifiedUsing. The order matters, because the
        /// reset is what puts those applications' names into the EXISTS filter. Keys are the stored
        /// Name values, compared with the default case-sensitive string comparer; GroupBy keeps
        /// keys unique for ToDictionary. The method returns null when the entry query returns null.
        /// </summary>
        private IDictionary<string, IEnumerable<DataRow>> GetAllPossibleMatchEntries()
        {
            //clear all fingerprint Software Links
            var condition = String.Format(@"T(SPSApplicationClassState)[
									ISNULL(State, {0}) = {1} 
								AND ISNULL(Reason, {2}) <> {3}]", (int)FingerprintState.FingerprintNew, (int)FingerprintState.FingerprintNew, (int)FingerprintStateReason.Error, (int)FingerprintStateReason.FingerprintNew);

            // The state filter treats a missing State as FingerprintNew and a missing Reason as
            // Error. Example: State null with Reason null passes, State FingerprintNew with Reason
            // FingerprintNew is excluded, and any other State is excluded.
            UpdateQueryCommand cmd = new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassBaseId,
                                                             "ClassifiedUsing", "NULL AS ClassifiedUsing",
                                                             condition);

            cmd.Execute();

            condition = @"EXISTS(
								SELECT '' FROM SPSApplicationClassBase AS App with (nolock)
								WHERE App.ClassifiedUsing IS NULL AND App.[Name] = me.[Name]
							)";
            var fingerprintMatches = GetMatchEntries(condition);
            return fingerprintMatches?.GroupBy(row => ConvertHelper.ParseString(row["Name"], string.Empty)).ToDictionary(gr => gr.Key, gr => gr.AsEnumerable());
        }

        /// <summary>
        /// Returns the entries for an exact name whose Version and Publisher patterns accept the
        /// given version and manufacturer. Without a cache it queries by name. With a cache it only
        /// looks up the name there, and a missing key gives an empty array without a query.
        /// Example: an entry with Version 5.% and Publisher N/A matches version 5.2 from
        /// manufacturer unknown, but not version 6.0.
        /// </summary>
        internal static DataRow[] GetMatchEntries(string name, string manufacturer, string version, IDictionary<String, IEnumerable<DataRow>> allPossibleEntries = null)
        {
            IEnumerable<DataRow> data = allPossibleEntries == null ? GetMatchEntries(BuildMatchEntryCondition(name)) : null;
            if (data == null && allPossibleEntries != null && allPossibleEntries.ContainsKey(name))
            {
                data = allPossibleEntries[name];
            }

            if (data == null || !data.Any())
            {
                return new DataRow[0];
            }

            // The entry's Publisher is compared with the fingerprint's manufacturer.
            var matchEntries = data.Where(row => CompareNullOrEqual(row, "Version", version) &&
                                                 CompareNullOrEqual(row, "Publisher", manufacturer));
            return matchEntries.ToArray();
        }

        /// <summary>
        /// Queries non-obsolete match entries, optionally narrowed by a SQL condition that may
        /// refer to the entry table as me. Template and software are left-joined, and only software
        /// with GlobalSoftware null is joined. An entry without software therefore still appears
        /// with null software columns, and one entry appears once for each software that uses its
        /// template.
        /// </summary>
        private static IEnumerable<DataRow> GetMatchEntries(string additionalFilter)
        {
            var condition = "me.Obsolete = 0";
            if (!string.IsNullOrEmpty(additionalFilter))
            {
                condition += " AND (" + additionalFilter + ")";
            }
            var rows = DataLayerHelper.GetValuesCollection(@"[LISApplicationMatchEntryClassBase] AS me with (nolock) 
					LEFT JOIN [LISSoftwareProductClassBase] AS ts with (nolock) ON me.[SoftwareTemplate] = ts.[ID]
					LEFT JOIN SPSSoftwareClassBase AS s with (nolock) ON s.Template = ts.[ID] AND s.GlobalSoftware IS NULL",
                                                        @"me.[ID] AS [MatchID],
				me.[IgnoreReason] AS [IgnoreReason],
				me.[Name] AS [Name],
				me.[Version] AS [Version],
				me.[Publisher] AS [Publisher],
				me.[SoftwareTemplate] AS [SoftwareTemplateID],
				s.[ID] AS [SoftwareID],
				s.[Expression-ObjectID] AS [SoftwareObjID],
				ts.[PID] AS [SoftwareTemplatePID]",
                                                        condition);

            return rows?.OfType<DataRow>();
        }

        /// <summary>
        /// Picks a single entry from the filtered matches. Rows are merged per SoftwareTemplateID:
        /// the first row for a template is kept unless a later row for it carries an ignore reason,
        /// which then replaces it. Any merged row with an ignore reason is returned first. Example:
        /// rows A (template T1, no reason) and B (T1, reason 2) merge to B, which is returned.
        /// </summary>
        internal static DataRow GetActualMatchEntry(DataRow[] matchRows, Guid oudId)
        {
            LogHelper.Log.Debug("Fingerprint Assignment: Match count - {0}", matchRows.Length);

            if (matchRows.Length == 0)
            {
                return null;
            }

            // entries with the same softwareTemplate are merged; an entry with an 'ignore reason' takes precedence
            var productMap = new SoftwareProductMap("SoftwareTemplateID");

            foreach (var row in matchRows)
            {
                var softwareTemplateId = ConvertHelper.ParseGuid(row["SoftwareTemplateID"]);
                var hasIgnoreReason = ConvertHelper.ParseInt(row["IgnoreReason"], 0) > 0;

                if (!productMap.Contains(softwareTemplateId))
                {
                    productMap.Add(row);
                }
                else if (hasIgnoreReason)
                {
                    var index = productMap.IndexOf(softwareTemplateId);
                    productMap[index] = row;
                }
            }

            LogHelper.Log.Debug("Fingerprint Assignment: Multiple matches with different Software Product was found -> Ok");

            foreach (var row in productMap)
            {
                var hasIgnoreReason = ConvertHelper.ParseInt(row["IgnoreReason"], 0) > 0;
                if (hasIgnoreReason)
                {
                    return row;
                }
            }

            // Without company codes, or when the fingerprint has no OU, a SoftwareID already
            // joined by the entry query is used as is. Otherwise the software is looked up again,
            // restricted to the OU when one applies.
            if (!MultiTenancyManager.Instance.IsCompanyCodeUsed || oudId == Guid.Empty)
            {
                // Use the entry as it is if the application is linked to any software
                Guid softwareId = ConvertHelper.ParseGuid(productMap[0]["SoftwareID"], Guid.Empty);
                if (softwareId != Guid.Empty)
                {
                    return productMap[0];
                }
            }

            // The returned row is changed in place. With the batch cache it is a shared row, so
            // later fingerprints with the same name see the SoftwareID and SoftwareObjID written
            // here.
            return FillSoftwareProductId(productMap[0], oudId);
        }
        #endregion

        #region Utility Functions

        #region BuildConditionFunctions

        /// <summary>
        /// Condition for GetMatchEntries(string) that compares me.Name with the name as a Unicode
        /// (N-prefixed) SQL literal.
        /// </summary>
        public static String BuildMatchEntryCondition(String name)
        {
            string condition = "N'" + ConvertHelper.EncodeDbString(name) + "' = me.Name";
            return condition;
        }
        #endregion

        #region Data Validating Functions
        /// <summary>
        /// Turns a SQL LIKE pattern into a regular expression. The text is escaped and anchored
        /// with ^ and $ unless it starts or ends with %; then % becomes a lazy .*? and _ becomes a
        /// single any-character dot. Example: %Reader_ becomes .*?Reader.$ and Adobe% becomes
        /// ^Adobe.*?. Regex.Escape leaves % and _ alone, which is why the replacements still find
        /// them.
        /// </summary>
        internal static string ConvertLikeToRegex(string pattern)
        {
            var regex = new StringBuilder(Regex.Escape(pattern));
            bool prefix = !pattern.StartsWith("%");
            if (prefix)
            {
                regex.Insert(0, "^");
            }
            bool postfix = !pattern.EndsWith("%");
            if(postfix)
            {
                regex.Append("$");
            }
            regex.Replace("%", ".*?").Replace("_", ".");
            
            return regex.ToString();
        }

        /// <summary>
        /// True when the row's column, read as a LIKE pattern, matches the given value
        /// case-insensitively after both are trimmed. When the value counts as empty by
        /// IsNullOrEmpty, it matches only a column that also counts as empty. A null column turns
        /// into the pattern ^$, which cannot match a value that passed the emptiness check.
        /// </summary>
        public static bool CompareNullOrEqual(DataRow raw, string name, string value)
        {
            if (!IsNullOrEmpty(value))
            {
                var nullOrPattern = raw[name].ToString().Trim();
                string regexPattern = ConvertLikeToRegex(nullOrPattern);
                return Regex.Match(value.Trim(), regexPattern, RegexOptions.IgnoreCase).Success;
            }
                
            
            return IsNullOrEmpty(ConvertHelper.ParseString(raw[name], String.Empty).Trim());
        }

        /// <summary>
        /// Treats null, empty, whitespace and the placeholders NULL, unknown, unbekannt and N/A
        /// (compared ignoring case in the current culture) as empty.
        /// </summary>
        private static bool IsNullOrEmpty(string value)
        {
            if (!String.IsNullOrEmpty(value) && !value.Equals("NULL", StringComparison.CurrentCultureIgnoreCase)
                && !value.Equals("unknown", StringComparison.CurrentCultureIgnoreCase)
                && !value.Equals("unbekannt", StringComparison.CurrentCultureIgnoreCase) &&
                !value.Equals("N/A", StringComparison.CurrentCultureIgnoreCase) && value.Trim() != String.Empty)
            {
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        [ExcludeFromCodeCoverage]
        private static String BuildUnassignedFingerprintsCondition(Guid ownership)
        {
            var sb = new StringBuilder();

            // Selects fingerprints relevant for licensing, with a null RelevantForLicensing
            // counted as relevant, that are in the unassigned state. The State and Reason filter
            // is the same as in GetAllPossibleMatchEntries.
            String fragment = String.Format(
                "ISNULL(DetectionType.RelevantForLicensing, 1) = 1 AND T(SPSApplicationClassState)[ISNULL(State, {0}) = {1} AND ISNULL(Reason, {2}) <> {3}]",
                (Int32)FingerprintState.FingerprintNew, (Int32)FingerprintState.FingerprintNew, (Int32)FingerprintStateReason.Error, (Int32)FingerprintStateReason.FingerprintNew);

            sb.Append(fragment);

            // With company codes and an ownership OU, only fingerprints whose OU reaches that org
            // unit through the recursive OU relation are kept.
            if (MultiTenancyManager.Instance.IsCompanyCodeUsed && ownership != Guid.Empty)
            {
                sb.AppendFormat(" AND T(SPSCommonClassBase).OU.T(SPSCommonClassBase)[=Recursive(OU).=ID = '{0}' AND [TypeID] = '{1}']", ownership, SPSDataEngineSchemaReader.TypeGetIDFromName("SPSOrgUnitType"));
            }

            return sb.ToString();
        }

        [ExcludeFromCodeCoverage]
        private static String BuildUnassignedFingerprintsSoftwareCondition(Guid ownership)
        {
            var sb = new StringBuilder();

            sb.Append(BuildUnassignedFingerprintsCondition(ownership));
            sb.Append(" AND Name IS NOT NULL AND EXISTS(SUBQUERY(SPSInventoryClassApplication as sica, sica.ID, sica.Installed = 1 AND sica.ReportedApplication = base.ID))");
            return sb.ToString();
        }

        /*provide SoftwareID and SoftwareObjID from the software with the entry's templateID (within the Organization if company codes are used)*/
        internal static DataRow FillSoftwareProductId(DataRow entry, Guid oudId)
        {
            // Looks up software whose Template is the entry's template, restricted to the given OU
            // when company codes are used and an OU is set. The entry's SoftwareID and
            // SoftwareObjID are overwritten with the found values, or with DBNull when nothing is
            // found, and the same row is returned.
            string from = "SPSSoftwareClassBase as s with (nolock)";
            String where = string.Format("s.Template = '{0}'", ConvertHelper.ParseGuid(entry["SoftwareTemplateID"]));
            
            if (MultiTenancyManager.Instance.IsCompanyCodeUsed && oudId != Guid.Empty)
            {
                from += " INNER JOIN [SPSCommonClassBase] as c with (nolock) ON s.[Expression-ObjectID] = c.[Expression-ObjectID]";
                where += string.Format(" AND c.OU = '{0}'", oudId);
            }

            DataRow softwareRow = DataLayerHelper.GetValues(from, "s.[ID] AS [SoftwareID], s.[Expression-ObjectID] AS [SoftwareObjID]", where);

            if (softwareRow != null)
            {
                entry["SoftwareID"] = softwareRow["SoftwareID"];
                entry["SoftwareObjID"] = softwareRow["SoftwareObjID"];
            }
            else
            {
                entry["SoftwareID"] = DBNull.Value;
                entry["SoftwareObjID"] = DBNull.Value;
            }

            return entry;
        }

        /// <summary>
        /// Holds the single instance in a static readonly field, so the runtime creates it once,
        /// when this nested type is initialized.
        /// </summary>
        private class SingletonProvider
        {
            public SingletonProvider()
            { }

            internal static readonly FingerprintAssignment _instance = new FingerprintAssignment();
        }
    }
}
