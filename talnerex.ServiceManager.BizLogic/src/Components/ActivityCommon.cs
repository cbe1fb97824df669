/*
 * Merges several tickets into one parent ticket and closes a single activity as merged. MergeWith
 * first checks that pausing has a reminder date and copies journal entries if asked. It then adds
 * the merged tickets' child incidents, users, assets, services and attachments to the in-memory
 * parent object. Each merged ticket that is not already closed is then either closed through
 * CloseMerged, which may also resume its workflow bookmarks, or paused. For incidents and service
 * requests it copies the chosen parent fields onto the merged tickets, saves the parent once and
 * writes a parent journal entry. CloseMerged loads, closes and saves one activity, then journals
 * the close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.DomainModel;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts.Components;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.Components {
    public abstract partial class ActivityCommon : ActivityBase {
        #region Fields

        private const string _comma = ",";
        /// <summary>
        /// Backing field for TypeAdapter; stays null until the property is first read.
        /// </summary>
        private ITypeAdapter _typeAdapter;

        #endregion

        #region Constructors

        protected ActivityCommon(Guid objectId) : base(objectId, ActivityObjectType.Undefined) {
        }

        protected ActivityCommon(Guid objectId, ActivityObjectType activityType)
            : base(objectId, activityType) {
        }

        #endregion

        #region Properties

        public bool? SendMailToInitiator { get; set; }

        public bool? SendMailToAttachedUsers { get; set; }

        public bool? CloseRelatedIncidents { get; set; }

        public bool? SendMailToRelatedResponsibleUsersOnClose { get; set; }

        public Guid[] InformFurtherUsers { get; set; }

        public Guid[] CausedByTickets { get; set; }

        /// <summary>
        /// Read from the global provider singleton on every access; nothing is cached in this
        /// class.
        /// </summary>
        protected static ServiceDeskConfigurationAttributes ServiceDeskConfiguration {
            get { return GlobalConfigurationProvider.Instance.ServiceDeskConfiguration; }
        }

        /// <summary>
        /// True when this activity's TypeId is one of the six ticket type ids tested by
        /// CheckTicketType.
        /// </summary>
        protected bool IsTicketType {
            get { return CheckTicketType(TypeId); }
        }

        protected ITypeAdapter TypeAdapter {
            get {
                // The adapter is created on first access and the same instance is returned for the
                // rest of this object's life.
                return _typeAdapter ?? (_typeAdapter = TypeAdapterFactory.CreateAdapter());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true if <paramref name="typeId"/> corresponds to a type of activity.
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public static bool CheckTicketType(Guid typeId) {
            // Compares against six fixed type constants; any other id returns false.
            return typeId == SVMConst.TaskTypeId ||
                   typeId == SVMConst.IncidentTypeId ||
                   typeId == SVMConst.TicketTypeId ||
                   typeId == SVMConst.ServiceRequestTypeId ||
                   typeId == SVMConst.ProblemTypeId ||
                   typeId == SVMConst.ChangeRequestTypeId;
        }

        protected abstract TemplateInfo GetTemplateInfo(Guid templateID);

        /// <summary>
        /// Closes the activity as merged into the given parent activity
        /// </summary>
        internal void CloseMerged(Guid parentIncidentObjectId, string solution, string solutionHtml, JournalEntryParameterCollection journalParams, int reason) {
            var objActivity = ObjectBroker.GetObject(TypeId, ObjectId);
            // An activity that is already closed returns here before any change, so a second call
            // for the same activity writes no fields and no journal entry.
            if ((ActivityState) objActivity["SPSCommonClassBase"]["State"] ==
                ActivityState.Closed) return;
            // Reason, error type and both solution texts are handed to PrepareToClosing on the
            // freshly loaded object, ahead of the parent link and the save.
            PrepareToClosing(objActivity, new PrepareClosingInfo() {
                Reason = reason,
                ErrorType = SolutionErrorTypeList.NotDefined,
                Solution = solution,
                SolutionHtml = solutionHtml
            });

            // The parent link is stored only when a parent id is given. Incidents and service
            // requests keep it in the incident class, problems in the base class. For any other
            // type no link is written.
            if (parentIncidentObjectId != Guid.Empty && (TypeId == SVMConst.IncidentTypeId || TypeId == SVMConst.ServiceRequestTypeId)) {
                objActivity["SPSActivityClassIncident"]["ParentMergedIncident"] = parentIncidentObjectId;
            }
            if (parentIncidentObjectId != Guid.Empty && TypeId == SVMConst.ProblemTypeId) {
                objActivity["SPSActivityClassBase"]["ParentMergedProblem"] = parentIncidentObjectId;
            }

            // Raised before Update, so it runs ahead of the save of the closed activity.
            FireModifyingDataObjectEvent(objActivity);
            objActivity.Update();
            // The Close journal entry is credited to the current interactive user and carries the
            // HTML solution as its comment.
            var journal = new JournalEntry(objActivity.ObjectID, objActivity.TypeID,
                (int) ActivityAction.Close) {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = solutionHtml
            };
            // The optional parameters (MergeWith passes ones naming the parent ticket and its
            // creator) are appended in collection order; null adds nothing.
            if (journalParams != null) {
                foreach (var journalEntryParameterBase in journalParams) {
                    journal.Parameters.Add(journalEntryParameterBase);
                }
            }
            var journalEntryId = JournalManager.AddJournalEntry(journal);
            // A caller-supplied HTML solution ends the method here. When it is empty, as in the
            // MergeWith close path where null is passed, the solution is rebuilt from the journal
            // entry just written.
            if (!string.IsNullOrEmpty(solutionHtml)) return;
            //Strip the html
            var entry = JournalManager.GetObjectEntries(journal.ObjectId, journal.VisibleInPortal,
                $"ID = '{journalEntryId}'").FirstOrDefault();
            // The entry is read back by its new id so the stored body can be used; a missing entry
            // gives a null body.
            var body = entry?.Body;
            // An empty or whitespace body leaves the Solution fields as they are.
            if (string.IsNullOrWhiteSpace(body)) return;
            // The HTML body is turned into plain text and passed through PrepareString before it
            // goes into the quoted literal of the update query.
            var solutionPlainText = AsqlHelper.PrepareString(HtmlConverter.ConvertHtmlToPlainText(body));
            // This direct update of Solution and SolutionHtml on this ObjectId's base row runs
            // after objActivity.Update, so these values are written last.
            var command = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
                "Solution, SolutionHtml",
                $"'{solutionPlainText}' AS Solution, '{AsqlHelper.PrepareString(body)}' AS SolutionHtml",
                $"[Expression-ObjectID] = '{ObjectId:D}'");
            command.Execute();
        }

        /// <summary>
        /// Merges other tickets into this ticket
        /// </summary>
        /// <param name="info"></param>
        public void MergeWith(MergeTicketsInfo info) {
            // Precondition: pausing needs a reminder date, closing does not. For example
            // CloseMergedActivities false with ReminderDate null throws here, before anything is
            // changed.
            if (!info.CloseMergedActivities && info.ReminderDate==null) {
                throw new ArgumentException("Reminder Date is mandatory for pausing of the merged activities");
            }

            // Journal copying runs before any relation changes and targets this ticket's ObjectId.
            if (info.CopyJournal) {
                MigrateJournalEntries(ObjectId, info.ObjectIds);
            }

            // All Migrate calls below add references to this loaded parent in memory; they are
            // persisted by the single Update near the end.
            var incidentObj = ObjectRequest.GetSPSObject(TypeId, ObjectId);
            // A creator value that cannot be parsed becomes Guid.Empty, which is still put into
            // the "user" journal parameter.
            var creatorId = Valnonex.Common.ConvertHelper.ParseGuid(incidentObj["SPSActivityClassBase"]["Creator"], Guid.Empty);
            incidentObj["SPSActivityClassBase"]["CloseRelatedIncidents"]=true;
            // Label such as "INC-12 - Printer down" in double quotes, built from the parent's
            // number and subject; used in the debug log and in the pause text.
            var incLabel =
                $"\"{incidentObj["SPSActivityClassBase"]["TicketNumber"]} - {incidentObj["SPSActivityClassBase"]["Subject"]}\"";
            // The parent id given to the merged tickets is the incident class ID for incidents and
            // service requests, the base class ID for problems, and stays empty for other types,
            // so CloseMerged then writes no parent link.
            Guid parentActivityId = Guid.Empty;
            if (TypeId == SVMConst.IncidentTypeId || TypeId == SVMConst.ServiceRequestTypeId) {
                parentActivityId = (Guid)incidentObj["SPSActivityClassIncident"]["ID"];
            }
            if (TypeId == SVMConst.ProblemTypeId) {
                parentActivityId = (Guid)incidentObj["SPSActivityClassBase"]["ID"];
            }

            // One shared collection is attached to each merged ticket's close or pause journal
            // entry, pointing at the parent ticket and its creator.
            var journalParams = new JournalEntryParameterCollection() {
                new JournalEntryDataObjectParameter("ticket", SVMConst.ActivityClassBaseId,
                    (Guid) incidentObj["SPSActivityClassBase"]["ID"]),
                new JournalEntryDataObjectParameter("user", SVMConst.UserClassId, creatorId)
            };

            // These only add references to the parent in memory; order matters little since each
            // query excludes links the parent already has or checks existing refs.
            MigrateRelatedIncidents(incidentObj, info.ObjectIds);
            MigrateUsers(incidentObj, info.ObjectIds);
            MigrateAssets(incidentObj, info.ObjectIds);
            MigrateRelatedServices(incidentObj, info.ObjectIds);
            if (info.CopyAttachments) {
                MigrateAttachments(ObjectId, info.ObjectIds);
            }

            // One query loads object id, activity ID, state, number and subject for all merged
            // tickets through an IN condition on their object ids.
            var incidentDataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"),
                "[Expression-ObjectID] AS ObjID, ID, T(SPSCommonClassBase).State As State, TicketNumber, Subject",
                DALHelper.BuildInCondition("[Expression-ObjectID]", info.ObjectIds));

            var lMerged = new List<Guid>();
            foreach (DataRow mergedIncidentRow in incidentDataTable.Rows) {
                var state = (ActivityState) mergedIncidentRow["State"];
                // Already closed merged tickets are skipped entirely: they are neither closed nor
                // paused again and do not appear in the parent journal's ticket list.
                if (state == ActivityState.Closed) continue;
                var ticketNumber = $"\"{mergedIncidentRow["TicketNumber"]} - {mergedIncidentRow["Subject"]}\"";
                // Only parseable activity IDs are collected; lMerged feeds the "tickets" parameter
                // of the parent journal entry.
                var activityID = Valnonex.Common.ConvertHelper.ParseGuid(mergedIncidentRow["ID"], Guid.Empty);
                if (activityID != Guid.Empty) {
                    lMerged.Add(activityID);
                }
                // The parent's TypeId is used for the merged tickets too, both for the log label
                // and for loading each ticket object.
                var type = GetTicketTypeFromTypeId(TypeId);
                LogHelper.WriteLog($"Merge {type} {ticketNumber} with {type} {incLabel}", LogType.DEBUG);
                var ticketObject =
                    GetRelatedTicketObject(new ObjectDescriptor(
                        (Guid) mergedIncidentRow["ObjID"],
                        TypeId));
                if (info.CloseMergedActivities) {
                    // Null solutions make CloseMerged fill the merged ticket's solution from the
                    // body of its own close journal entry.
                    ticketObject.CloseMerged(parentActivityId, null, null, journalParams, info.Reason);
                    //Resume workflow if it was waiting for closing this task
                    var taskObjectId=Valnonex.Common.ConvertHelper.ParseGuid(mergedIncidentRow["ObjID"], Guid.Empty);
                    // Bookmarks are looked up by the merged ticket's object id; only when at least
                    // one exists is the IWorkflowBookmark service resolved and its related
                    // bookmarks closed.
                    if (!info.DisableProceedWorkflow && taskObjectId != Guid.Empty) {
                        var bookmarkDataTableBookmark = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("PLSLWorkflowBookmarkClassBase"),
                            $"ID As BookmarkId",
                            $"ExternalObjectId = '{taskObjectId}'");
                        if (bookmarkDataTableBookmark.Rows.Count > 0) {
                            LogHelper.DebugFormat("Resuming Workflow related to Task ID = {0}", taskObjectId);
                            var serviceProvider=ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
                            serviceProvider.CloseObjectRelatedBookmarks(taskObjectId);
                        }
                    }
                }
                else {
                    if (info.ReminderDate.HasValue) {
                        // The localized "MergedWith" format string gets the parent label, and the
                        // same text is used as plain and HTML solution of the pause.
                        var solution = string.Format(GetPageString("MergedWith"), incLabel);
                        ticketObject.Pause(info.ReminderDate.Value, solution, solution, info.Reason, false,
                                          parentActivityId, journalParams);
                    }
                    else {
                        LogHelper.WriteLog("Reminder Date is not defined for Paused Merged Activities", LogType.ERROR);
                    }
                }

            }
            // Raised on the parent before the field copying and the save.
            FireModifyingDataObjectEvent(incidentObj);
            // SLA, OLA, category, role and solution are copied only when the parent is an incident
            // or service request.
            if (TypeId == SVMConst.IncidentTypeId || TypeId == SVMConst.ServiceRequestTypeId) {
                UpdateMergedActivities(incidentObj, info);
            }
            incidentObj.Update();
            // The parent journal action records whether the merged tickets were closed or paused.
            var action = info.CloseMergedActivities ? ActivityAction.MergedWithClosingMergedTicket : ActivityAction.MergedWithPausingMergedTicket;
            var parentJournal = new JournalEntry(incidentObj.ObjectID, TypeId, (int)action);
            parentJournal.Parameters.Add(new JournalEntryDataObjectParameter("tickets", SVMConst.ActivityClassBaseId, lMerged.ToArray()));
            // The parent entry uses CurrentUser, while CloseMerged credits the interactive
            // principal.
            parentJournal.Creator = CurrentUser;
            JournalManager.AddJournalEntry(parentJournal);
        }

        /// <summary>
        /// Copies chosen fields from the parent's in-memory base row onto every merged ticket, one
        /// update query per enabled option, selecting rows by the type's default column against the
        /// merged ids.
        /// </summary>
        private static void UpdateMergedActivities(ISPSObject spsObject, MergeTicketsInfo info) {
            var dataRow = spsObject["SPSActivityClassBase"];

            if (info.SetSla) {
                // A null parent SLA produces a NULL literal, so the merged tickets' SLA is cleared
                // rather than left as it was; OLA, category and role follow the same rule.
                var val = dataRow.IsNull("SLA") ? "NULL as SLA" : $"'{(Guid)dataRow["SLA"]}' as SLA";
                var updateCommand = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
                    "SLA",
                    val,
                    spsObject.ConfigurationItem.DefaultUsedInTypeColumnName.BuildInCondition(info.ObjectIds));
                updateCommand.Execute();
            }

            if (info.SetOla) {
                var val = dataRow.IsNull("OLA") ? "NULL as OLA" : $"'{(Guid)dataRow["OLA"]}' as OLA";
                var updateCommand = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
                    "OLA",
                    val,
                    spsObject.ConfigurationItem.DefaultUsedInTypeColumnName.BuildInCondition(info.ObjectIds));
                updateCommand.Execute();
            }

            if (info.SetCategoryAndRole) {
                var categoryValue = dataRow.IsNull("Category") ? "NULL as Category" : $"'{(Guid)dataRow["Category"]}' as Category";
                var recipientRoleValue = dataRow.IsNull("RecipientRole") ? "NULL as RecipientRole" : $"'{(Guid)dataRow["RecipientRole"]}' as RecipientRole";
                var updateCommand = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
                    "Category, RecipientRole",
                    categoryValue + ", " + recipientRoleValue,
                    spsObject.ConfigurationItem.DefaultUsedInTypeColumnName.BuildInCondition(info.ObjectIds));
                updateCommand.Execute();
            }
            if (info.CopySolution) {
                // Single quotes are doubled to fit the quoted literal, so O'Neil is written as
                // 'O''Neil'; Guid values above need no such step.
                var solutionValue = dataRow.IsNull("Solution") ? "NULL as Solution" : "'" + ((string)dataRow["Solution"])?.Replace("'", "''") + "' as Solution";
                var solutionHtmlValue = dataRow.IsNull("SolutionHTML") ? "NULL as SolutionHTML" : "'" + ((string)dataRow["SolutionHTML"])?.Replace("'", "''") + "' as SolutionHTML";
                var updateCommand = new UpdateQueryCommand(SVMConst.ActivityClassBaseId,
                    "Solution, SolutionHTML",
                    solutionValue + "," + solutionHtmlValue,
                    spsObject.ConfigurationItem.DefaultUsedInTypeColumnName.BuildInCondition(info.ObjectIds));
                updateCommand.Execute();
            }
        }

        /// <summary>
        /// Adds to the parent's ConfigurationItems the assets linked to merged tickets, leaving out
        /// assets already linked to the parent through Tasks and the parent incident's own asset.
        /// </summary>
        private void MigrateAssets(SPSObject spsObject, IEnumerable<Guid> mergedIds) {
            //getting current asset to exclude it
            var currentAssetId = Guid.Empty;
            // Only incidents read their asset; for other types the exclusion compares against
            // Guid.Empty.
            if (TypeId == SVMConst.IncidentTypeId) {
                if (spsObject["SpsActivityClassIncident"]["Asset"] is Guid currentAsset) {
                    currentAssetId = currentAsset;
                }
            }

            //gettings all assets that are related to incidents
            var mergedIdsString = DALHelper.BuildInCondition("[Expression-ObjectID]", mergedIds);
            // Two lookups: assets whose Tasks include a merged ticket, and assets whose Incident
            // is a merged ticket; both drop assets whose Tasks already include the parent.
            var relatedTasks = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "ID",
                $"Tasks.{mergedIdsString} AND NOT Exists(SubQuery(SPSCommonClassBase AS A, A.ID, base.ID = A.ID AND A.Tasks.[Expression-ObjectID] = '{ObjectId}')) " +
                $"AND T(SPSAssetClassBase).ID <> '{currentAssetId}'");
            var relatedIncidents = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "ID",
                $"T(SPSAssetClassBase).Incident.{mergedIdsString} AND NOT Exists(SubQuery(SPSCommonClassBase AS A, A.ID, base.ID = A.ID AND A.Tasks.[Expression-ObjectID] = '{ObjectId}')) " +
                $"AND T(SPSAssetClassBase).ID <> '{currentAssetId}'");
            // Incident-linked ids come first, then task-linked ids not yet in the list, so an
            // asset found by both queries is added once.
            var assetIds = relatedIncidents.Rows.Cast<DataRow>()
                .Select(row => (Guid) row["ID"]).ToList();
            assetIds.AddRange(
                relatedTasks.Rows.Cast<DataRow>()
                    .Where(row => !assetIds.Contains((Guid) row["ID"]))
                    .Select(row => (Guid) row["ID"]));

            //adding references
            if (!assetIds.Any()) return;
            // References are added in memory only; duplicates against the parent's existing
            // ConfigurationItems are avoided solely by the query's Tasks exclusion.
            foreach (var assetId in assetIds) {
                spsObject.AddRef("SPSActivityClassBase",
                    "ConfigurationItems", assetId);
            }
        }

        /// <summary>
        /// Collects users attached to any merged ticket or initiating one, except the parent's
        /// initiator, and attaches those not already attached to the parent.
        /// </summary>
        private static void MigrateUsers(SPSObject spsObject, IEnumerable<Guid> mergedIds) {
            //all actot's users that are not initiators - these users will be added as  attached to parent
            var initoatorId = spsObject["SPSActivityClassBase"].Field<Guid?>("Initiator").GetValueOrDefault();
            var mergedIdsString = DALHelper.BuildInCondition("[Expression-ObjectID]", mergedIds);
            var attachedUsers =

                FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"), "ID",
                    $"(ID IN SUBQUERY([SchemaRelation-SPSActivityClassBase2SPSUserClassBase] as AttachedActivitiesRel, " +
                    $"AttachedActivitiesRel.AttachedActivities, AttachedActivitiesRel.AttachedUsers.{mergedIdsString}) " +
                    $"OR ID IN SUBQUERY(SPSActivityClassBase as Act, Act.Initiator,  Act.{mergedIdsString} AND Act.Initiator IS NOT NULL)) AND ID <> '{initoatorId}'");

            //adding references
            if (attachedUsers.Rows.Count <= 0) return;
            // Existing attached users are read once and checked before each AddRef so no user is
            // attached twice.
            var currentAttachedUsers = spsObject.Related["SPSActivityClassBase", "AttachedUsers"].GetRef();

            foreach (DataRow attachedUser in attachedUsers.Rows) {
                var userId = attachedUser.Field<Guid>("ID");
                if (!currentAttachedUsers.Contains(userId)) {
                    spsObject.AddRef("SPSActivityClassBase", "AttachedUsers", userId);
                }
            }
        }

        /// <summary>
        /// Adds to the parent's Services the article records linked to merged tickets through
        /// RelatedTickets or Tickets, except the parent's own service and ones already present.
        /// </summary>
        private static void MigrateRelatedServices(SPSObject spsObject, IEnumerable<Guid> mergedIds) {
            //all Catalogs and Articles related to mrged tickets and not to parent incident
            var parentServiceId = Valnonex.Common.ConvertHelper.ParseGuid(spsObject["SPSActivityClassBase"]["Service"], Guid.Empty);
            // When the parent has no service the extra filter is an empty string and nothing is
            // excluded.
            var parentServiceIdString = parentServiceId == Guid.Empty ? string.Empty : $"AND ID <> '{parentServiceId}'";
            var mergedIdsString = DALHelper.BuildInCondition("[Expression-ObjectID]", mergedIds);
            var relatedToTask = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "ID",
                $"RelatedTickets.{mergedIdsString} {parentServiceIdString}");
            var relatedToIncident = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "ID",
                $"Tickets.{mergedIdsString} {parentServiceIdString}");


            var relatedTicketIds = relatedToTask.Rows.Cast<DataRow>()
                .Select(row => (Guid)row["ID"]).ToList();
            relatedTicketIds.AddRange(
                relatedToIncident.Rows.Cast<DataRow>()
                .Where(row => !relatedTicketIds.Contains((Guid)row["ID"]))
                .Select(row => (Guid)row["ID"]));

            //adding references
            if (!relatedTicketIds.Any())
                return;
            var currentServices = spsObject.Related["SPSActivityClassBase", "Services"].GetRef();
            foreach (var svcId in relatedTicketIds.Where(svcId => !currentServices.Contains(svcId))) {
                spsObject.AddRef("SPSActivityClassBase", "Services", svcId);
            }
        }

        private void MigrateRelatedIncidents(SPSObject spsObject, IEnumerable<Guid> mergedIds) {
            // Child incidents of the merged tickets (other than this ticket and ones already its
            // children) plus the merged tickets themselves become ChildActivities of the parent.
            var mergedIdsString = DALHelper.BuildInCondition("[Expression-ObjectID]", mergedIds);
            //all child Incidents that are not in child incidents collection parent incident
            var dtIncidents = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"), "ID",
                $"(UsedInTypeSPSActivityTypeIncident IS NOT NULL AND ParentActivities.{mergedIdsString} AND [Expression-ObjectID] <> '{ObjectId}'" +
                $" AND NOT Exists(Subquery(SPSActivityClassBase as CI, CI.id, base.ID = CI.ID AND CI.ParentActivities.[Expression-ObjectID] = '{ObjectId}')))");
            //the merged activities themselves
            var unmergedIncidents = FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"), "ID", mergedIdsString ?? "");
            // Child incidents come first, then merged tickets not already listed, so no id is
            // added twice.
            var relatedIncidentIds = dtIncidents.Rows.Cast<DataRow>()
                .Select(row => (Guid) row["ID"]).ToList();

            relatedIncidentIds.AddRange(
                unmergedIncidents.Rows.Cast<DataRow>()
                    .Where(row => !relatedIncidentIds.Contains((Guid) row["ID"]))
                    .Select(row => (Guid) row["ID"]));


            //adding references
            if (!relatedIncidentIds.Any())
                return;
            // Existing children are read once and checked before each AddRef to avoid duplicate
            // references.
            var currentIncidents = spsObject.Related["SPSActivityClassBase", "ChildActivities"].GetRef();

            foreach (var incId in relatedIncidentIds) {
                if (!currentIncidents.Contains(incId)) {
                    spsObject.AddRef("SPSActivityClassBase", "ChildActivities", incId);
                }
            }
        }

        /// <summary>
        /// For each merged ticket, every journal entry is copied to the target as a new entry
        /// tagged with the source ticket number; the source entries stay in place.
        /// </summary>
        private void MigrateJournalEntries(Guid targetId, IEnumerable<Guid> mergedIds) {
            foreach (var mergedId in mergedIds) {
                // The ticket number is read using the parent's TypeId for the merged id.
                var ticketNumber = ObjectReader.GetValue(TypeId, mergedId,
                    "RelatedSPSActivityClassBase.TicketNumber");
                var entryDataTable =
                    FragmentRequestBase.SimpleLoad(SVMConst.JournalClassId,
                        "Solution, SolutionHTML, " +
                        "Description, CreatedDate, " +
                        "Creator, JournalEntry, " +
                        "ActivityAction, SolutionParams, " +
                        "OriginalSolution, OriginalSolutionHtml, " +
                        "VisibleInPortal, UsedInType, " +
                        "TypeID",
                        $"UsedInType = '{mergedId}'");
                foreach (DataRow journalEntry in entryDataTable.Rows) {
                    var parameters = new JournalEntryParameterCollection();
                    // A non-string SolutionParams value, such as DBNull, keeps the empty
                    // collection.
                    if (journalEntry["SolutionParams"] is string serialized) {
                        parameters = JournalEntryParameterCollection.Deserialize(serialized);
                    }

                    // Entries already tagged as copies are skipped, as are ones whose parameters
                    // deserialize to null. If A was merged into B and B is later merged into C,
                    // B's entries copied from A are not copied to C.
                    if (parameters == null || parameters.Any(parameter =>
                            parameter.Name == "journalCopiedTicketId")) {
                        continue;
                    }
                    // Two tags are added: a resource label and the source ticket number followed
                    // by ". ".
                    parameters.Add(new JournalEntryResourceStringParameter("journalCopiedFromTicket",
                        "JournalCopiedFromTicket", typeof(ActivityCommon)));
                    parameters.Add(new JournalEntryParameter("journalCopiedTicketId",
                        $"{ticketNumber}. "));
                    // Each copy gets a fresh id, points to the target and the parent's type, and
                    // keeps the original creation date and creator.
                    var entryFragment = FragmentRequest.CreateFragment(SVMConst.JournalClassId, Guid.NewGuid());
                    entryFragment["UsedInType"] = targetId;
                    entryFragment["TypeID"] = TypeId;
                    entryFragment["Solution"] = journalEntry["Solution"];
                    entryFragment["SolutionHTML"] = journalEntry["SolutionHTML"];
                    entryFragment["Description"] = journalEntry["Description"];
                    entryFragment["CreatedDate"] = journalEntry["CreatedDate"];
                    entryFragment["Creator"] = journalEntry["Creator"];
                    entryFragment["JournalEntry"] = journalEntry["JournalEntry"];
                    entryFragment["ActivityAction"] = journalEntry["ActivityAction"];
                    entryFragment["OriginalSolution"] = journalEntry["OriginalSolution"];
                    entryFragment["OriginalSolutionHtml"] = journalEntry["OriginalSolutionHtml"];
                    entryFragment["VisibleInPortal"] = journalEntry["VisibleInPortal"];
                    // The serialized parameters include the two copy tags, which is what later
                    // merges test to skip this entry.
                    entryFragment["SolutionParams"] = parameters.Serialize();
                    entryFragment.Update();
                }
            }
        }

        #endregion
    }
}
