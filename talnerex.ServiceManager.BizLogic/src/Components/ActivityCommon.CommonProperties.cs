/*
 * Shared data operations for activities. They compute SLA escalation points, withdraw an activity
 * by closing it with an error reason, add comments, copy TaskInfo or TicketBaseInfo values onto an
 * SPSObject's data rows, and journal category and role changes. UpdateCommonProperties drives the
 * copy, calling the queue-or-user, service, SLA, responsible-role and related-object helpers in
 * that order. Roles found on the queue profile and on the SLA come back through ref parameters and
 * feed the responsible-role step. The Fill and Update helpers only change rows in memory, while
 * Withdraw, AddComment and UpdateTicket call Update themselves and write journal entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using ConvertHelper = Valnonex.Common.ConvertHelper;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts.Components;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common;
using talnerex.ServiceManager.Common.DataContracts;
using NotificationMode = talnerex.SPS.Contracts.ServiceManager.DataContracts.ActivityNotificationMode;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The ActivityCommon class implements operations that are common for all Activities.
    /// </summary>
    public abstract partial class ActivityCommon : ActivityBase
    {
        #region Data Methods

        #region escalation points calculation methods

        /// <summary>
        /// Sets the escalation points on the activity, calculated from the SLA, priority, ticket type,
        /// start date and pausing periods. A point with a zero value is set to the current time.
        /// </summary>
        /// <param name="dataObject">The data object with the supplied data to calculate the points and the activity data object itself.</param>
        /// <param name="getEscalationDataFunc">The function to get data for escalation point calculation from the data object.</param>
        internal static void SetEscalationPoints(SPSObject dataObject, Func<SPSObject, (Guid? SLA, DateTime? StartDate, PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> getEscalationDataFunc)
        {
            // The activity class row is the source of the priority and the target of both
            // escalation points.
            DataRow escalationRow = dataObject[SVMConst.CLASS_SPSActivityClassBase];
            // The caller's function picks the SLA, start date, pausing periods and target column
            // names. The same method can therefore fill either pair of point columns.
            var escalationData = getEscalationDataFunc(dataObject);
            Guid? sla = escalationData.SLA;
            DateTime? activityStartDate = escalationData.StartDate;
            PausingPeriod[] pausingPeriods = escalationData.PausingPeriods;
            string reactionPointPropName = escalationData.ReactionPointPropertyName;
            string solutionPointPropName = escalationData.SolutionPointPropertyName;

            // A null priority becomes -1 and is passed on as it is to the SLA calculation.
            int priority = escalationRow.Field<int?>(SVMConst.PROP_Priority) ?? -1;
            // When no ticket type is found for the type ID, a null ticket-type value is passed to
            // the calculation instead of a converted one.
            TicketType? ticketType = GetTicketTypeFromTypeId(dataObject.TypeID);
            int? ticketTypeValue = ticketType != null ? (int?)ServiceLevelAgreement.ConvertTicketTypeToServiceTicketsType(ticketType.Value) : null;

            // Both the SLA and the start date are required. If either is null, the method returns
            // without touching the row, so any existing point values stay.
            if (sla != null && activityStartDate != null)
            {
                // The GetValueOrDefault calls cannot fall back to defaults here, because both
                // values were checked for null just above.
                ActivityEscalationData data = ServiceLevelAgreement.CalculateEscalationPoints(
                    sla.GetValueOrDefault(), priority, ticketTypeValue, activityStartDate.GetValueOrDefault(), pausingPeriods);

                // column must be set to null otherwise escalation will not work
                SetValueOrDbNull(escalationRow, reactionPointPropName, data.ReactionPoint, data.ReactionPointZeroValue);
                SetValueOrDbNull(escalationRow, solutionPointPropName, data.SolutionPoint, data.SolutionPointZeroValue);
            }
        }

        /// <summary>
        /// Writes one escalation point column. The zero-value flag wins over the computed value,
        /// and a null value becomes DBNull.
        /// </summary>
        private static void SetValueOrDbNull(DataRow row, string columnName, object value, bool zeroValue)
        {
            // The ?? binds tighter than ?:, so the zero flag is tested first. For example,
            // zeroValue true gives DateTime.UtcNow even if value is set, while zeroValue false
            // with value null gives DBNull.Value.
            row[columnName] = zeroValue ? DateTime.UtcNow : value ?? DBNull.Value;
        }

        #endregion

        /// <summary>
        /// Closes the task as error
        /// </summary>
        /// <param name="solution">solution from user, plain text</param>
        /// <param name="solutionHtml">The solution HTML.</param>
        /// <param name="journalEntryVisibleInPortal">if set to <c>true</c> [journal entry visible in portal].</param>
        public void Withdraw(string solution, string solutionHtml, bool journalEntryVisibleInPortal)
        {
            // Each pair names a class table and the columns to load from it. The BookmarkId entry
            // is a subquery that looks up a workflow bookmark whose ExternalObjectId equals this
            // object's ID, and it is read after the update to decide whether a workflow must be
            // resumed.
            string[][] dataSetFilter =
            {
                new [] { SVMConst.CLASS_SPSCommonClassBase, $"{SVMConst.PROP_Reason}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_Recipient}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_Creator}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ErrorType}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_WorkflowID}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ClosedDate}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ReminderDate}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_NotifyAttachedUsersOnClose}, {SVMConst.PROP_NotifyInitiatorOnClose}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ReactionTimeEscalated}, {SVMConst.PROP_SolutionTimeEscalated}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, "SUBQUERY(PLSLWorkflowBookmarkClassBase As WB, WB.ID, WB.ExternalObjectId = base.[Expression-ObjectID]) As BookmarkId" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_OlaStartDate}, {SVMConst.PROP_OlaReactionTimeEscalated}, {SVMConst.PROP_OlaSolutionTimeEscalated}" }
            };

            // Set Reason to Activity Error
            int reason = TypeId == SVMConst.ChangeRequestTypeId ? 10013 : 10001;
            // The HTML is sanitized only when non-empty. The same sanitized text goes into the
            // closing data and into the journal entry, so both hold identical content.
            if (!string.IsNullOrEmpty(solutionHtml))
                solutionHtml = HtmlSanitizer.SanitizeHtml(solutionHtml);
            // The object is loaded with only the filtered columns, so PrepareToClosing and any
            // event handlers see just these fields.
            SPSObject spsObject = GetObjectWithSolutions(TypeId, ObjectId, dataSetFilter, true);
            // ResetRecipient false keeps the current recipient on the closed activity, and
            // ErrorType is set to the None category.
            PrepareToClosing(spsObject, new PrepareClosingInfo { Reason = reason, ErrorType = (int)ErrorCategory.None, ResetRecipient = false, Solution = solution, SolutionHtml = solutionHtml });
            // The modifying event fires before Update, so handlers can still act on the prepared
            // changes before they are saved.
            FireModifyingDataObjectEvent(spsObject);
            spsObject.Update();

            // Resume Workflow
            if (spsObject["SPSActivityClassBase"]["BookmarkId"] is Guid)
            {
                _logger.Debug("Resuming Workflow related to Change ID = {0}", spsObject.ObjectID);
                // The bookmark service is resolved only when a bookmark exists, and all bookmarks
                // related to this object are closed.
                IWorkflowBookmark bookmark = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
                bookmark.CloseObjectRelatedBookmarks(spsObject.ObjectID, null);
            }

            // Add Journal Entry
            JournalEntry jeSolved = new JournalEntry(ObjectId, TypeId, (int)JournalEntryTypes.CreatorClosed)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = solutionHtml,
                VisibleInPortal = journalEntryVisibleInPortal
            };
            // The journal entry is written only after the update and any bookmark closing have
            // run, so a failure earlier leaves no CreatorClosed entry.
            JournalManager.AddJournalEntry(jeSolved);
        }

        /// <summary>
        /// Add comment to activity
        /// </summary>
        /// <param name="comment">Comment</param>
        /// <param name="visibleInPortal">if true, visible for customer in portal</param>
        /// <param name="parameters">Journal Entry parameters</param>
        public void AddComment(string comment, bool visibleInPortal, JournalEntryParameterBase[] parameters = null)
        {
            // The current user is both the comment's creator and the person checked for
            // responsibility when deciding on the new-information flag.
            Guid contact = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            // Text already in HTML is sanitized, while plain text is converted to HTML. The stored
            // comment is therefore always HTML.
            JournalEntry journalEntry = new JournalEntry(ObjectId, TypeId, (int)JournalEntryTypes.Comment)
            {
                Creator = contact,
                Comments = HtmlConverter.IsHtml(comment) ? HtmlSanitizer.SanitizeHtml(comment) : HtmlConverter.ConvertPlainTextToHtml(comment),
                VisibleInPortal = visibleInPortal
            };

            // A null or empty parameter array adds nothing, and the entry is saved without
            // parameters.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var param in parameters)
                {
                    journalEntry.Parameters.Add(param);
                }
            }

            // The comment is saved before the ticket is loaded. If the later update throws, the
            // journal entry still exists.
            JournalManager.AddJournalEntry(journalEntry);

            // Set NewInformationReceived and reactivate work ticket
            string[][] dataSetFilter =
            {
                new [] { SVMConst.CLASS_SPSCommonClassBase, $"{SVMConst.PROP_State}" },
                new [] { SVMConst.CLASS_SPSCommonClassBase, $"{SVMConst.PROP_Reason}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_NewInformationReceived}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_EscalationStopped}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ReactionPoint}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_SolutionPoint}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_PausedMinutes}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_ReminderDate}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_Recipient}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_RecipientRole}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_OlaReactionPoint}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_OlaSolutionPoint}" },
                new [] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_OlaPausedMinutes}" },
            };

            // Only state, reason, new-info, escalation, OLA, reminder and recipient columns are
            // loaded for the reopen and flag logic below.
            SPSObject spsObject = GetObjectWithSolutions(TypeId, ObjectId, dataSetFilter.ToArray(), true);

            // A comment on a ticket whose state equals the Close action's state reopens it: the
            // reminder is cleared, the state goes back to InProcess and the reason is cleared.
            if ((int)spsObject[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_State] == GetActionStateValue(ActivityAction.Close))
            {
                spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_ReminderDate] = DBNull.Value; // delete reminder
                SetState(spsObject, (int)ActivityState.InProcess); // in progress
                spsObject[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_Reason] = DBNull.Value;
            }

            // Set new info
            ServiceDeskConfigurationAttributes globalConfigurationDto = ServiceDeskConfiguration;
            // Responsibility is judged from the loaded object against the commenting user, and it
            // selects which of two configuration switches applies.
            bool isResponsible = ActivityHelper.IsUserResponsible(contact, spsObject);
            // Example: with SetNewInfoOnNewJournalEntryAdd on and the commenter not responsible,
            // the flag is set. A responsible commenter sets it only when
            // SetNewInfoOnNewJournalEntryResponsibleAdd is on.
            if ((globalConfigurationDto.SetNewInfoOnNewJournalEntryAdd && !isResponsible) ||
                (globalConfigurationDto.SetNewInfoOnNewJournalEntryResponsibleAdd && isResponsible))
            {
                spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_NewInformationReceived] = 1;
            }

            // A single Update saves both the reopen changes and the new-information flag.
            spsObject.Update();

            // The compliance rule event is raised only for portal-visible comments, and only after
            // the ticket has been saved.
            if (visibleInPortal)
                ComplianseRuleHelper.RaiseCREvent(SVMConst.CR_Tickets_AddedComment, new ObjectDescriptor(ObjectId, TypeId));
        }

        /// <summary>
        /// Fill some properties (Ownership, Category, RecipientRole) of activity using Queue Profile information
        /// </summary>
        /// <param name="info">Data object to save properties to</param>
        /// <param name="spsObject">Information with properties</param>
        /// <param name="roleFromQueue">role from Queue</param>
        protected void FillCommonPropertiesQueueProfile(TaskInfo info, SPSObject spsObject, ref Guid roleFromQueue)
        {
            // Loads the queue profile row by its ID. The profile's role is resolved to a role ID
            // and aliased as RecipientRole, so it can be read with the same property name as the
            // activity column.
            DataTable dt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("ITSMEQMClassBase"),
                                  $"{SVMConst.PROP_CostCenter}, {SVMConst.PROP_Location}, {SVMConst.PROP_OU}, {SVMConst.PROP_Category}, {SVMConst.PROP_Role}.T({SVMConst.CLASS_SPSScRoleClassBase}).ID as {SVMConst.PROP_RecipientRole}",
                                  $"ID = '{info.QueueProfile}'");

            // If no profile row is found, nothing changes and roleFromQueue keeps the value passed
            // in.
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                // Null cost center, location or OU values are passed to SetOwnership as
                // Guid.Empty.
                ActivityHelper.SetOwnership(spsObject, row.Field<Guid?>(SVMConst.PROP_CostCenter).GetValueOrDefault(),
                    row.Field<Guid?>(SVMConst.PROP_Location).GetValueOrDefault(), row.Field<Guid?>(SVMConst.PROP_OU).GetValueOrDefault());

                // The profile's category is copied into info only when the object has no category
                // yet. UpdateCommonProperties then writes info.Category to the row.
                if (ConvertHelper.ParseGuid(spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_Category]) == Guid.Empty)
                {
                    info.Category = row.Field<Guid?>(SVMConst.PROP_Category).GetValueOrDefault();
                }

                // A DBNull role is read as Guid.Empty.
                roleFromQueue = row.Field<Guid?>(SVMConst.PROP_RecipientRole).GetValueOrDefault();
                // The queue column is set only when the profile row exists.
                spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_Queue] = info.QueueProfile;
            }
        }   // FillCommonPropertiesQueueProfile

        /// <summary>
        /// Fill some properties of activity
        /// </summary>
        /// <param name="info">Data object to save properties to</param>
        /// <param name="spsObject">Information with properties</param>
        public void FillCommonPropertiesUser(TaskInfo info, SPSObject spsObject)
        {
            // With no user given, ownership is left unchanged.
            if (info.User == Guid.Empty)
                return;

            // Whether ownership is inherited depends on the ticket type. The inherited case uses
            // the supplied user, and the other case uses the current interactive user.
            Guid sourceUser = ActivityHelper.IsTicketOwnershipInherited(spsObject.TypeID)
                ? info.User // If inherit, apply the corresponding source object user as owner object user
                : SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID; // If not inherit apply work ticket creator as owner object user

            ActivityHelper.SetOwnership(spsObject, sourceUser);
        } // FillCommonPropertiesUser

        /// <summary>
        /// Fill some properties of activity
        /// </summary>
        /// <param name="info">Data object to save properties to</param>
        /// <param name="baseInfo">The base info.</param>
        /// <param name="spsObject">Information with properties</param>
        public void FillCommonPropertiesService(TaskInfo info, TicketBaseInfo baseInfo, SPSObject spsObject)
        {
            // The base info takes precedence over info whenever it is supplied, even if its
            // service is null.
            Guid? newSvcGuid = baseInfo != null ? baseInfo.Service : info.Service;

            // A null service clears the column.
            if (!newSvcGuid.HasValue)// no service
            {
                spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_Service] = DBNull.Value;
            }
            else
            {
                // The write depends on info.Service, not on newSvcGuid. With a value in newSvcGuid
                // but an empty info.Service, the column keeps its current value.
                if (info.Service != Guid.Empty)// service
                {
                    spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_Service] = newSvcGuid;
                }
            }
        } // FillCommonPropertiesService


        /// <summary>
        /// Fill some properties (SLA, Role) of activity using SLA information
        /// </summary>
        /// <param name="info">Data object to save properties to</param>
        /// <param name="baseInfo">Ticket base info. If it is set, other properties from info-parameter will be ignored</param>
        /// <param name="spsObject">Information with properties</param>
        /// <param name="slaFromTemplate">SLA information from template</param>
        /// <param name="roleFromSla">Role information from SLA</param>
        protected void FillCommonPropertiesSla(TaskInfo info, TicketBaseInfo baseInfo, SPSObject spsObject, Guid slaFromTemplate, ref Guid roleFromSla)
        {
            DataRow spsObjectRow = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            // As with the service, a supplied baseInfo decides the SLA even when its own SLA is
            // null.
            Guid? newSla = baseInfo != null ? baseInfo.SLA : info.SLA;

            //Attention: Default SLA values have priority
            if (newSla != null && newSla != Guid.Empty) // SLA Found
            {
                // An explicit, non-empty SLA takes precedence over the template SLA and over the
                // tightest-SLA lookup.
                spsObjectRow[SVMConst.PROP_SLA] = newSla;
            }
            else if (slaFromTemplate != Guid.Empty) //SLA from Template Found
            {
                spsObjectRow[SVMConst.PROP_SLA] = slaFromTemplate;
            }
            else
            {
                // With neither an explicit nor a template SLA, the SLA is chosen by
                // SetTightestSlaForTicket.
                SetTightestSlaForTicket(spsObject);
            }

            // The SLA is read back from the row, so it reflects whichever of the three branches
            // wrote it.
            Guid objActivitySLAGuid = ConvertHelper.ParseGuid(spsObjectRow[SVMConst.PROP_SLA]);
            // roleFromSla is replaced by the SLA's FulfillmentResponsibleRole only when an SLA is
            // set; otherwise the caller's value stays.
            if (objActivitySLAGuid != Guid.Empty)
                roleFromSla = ConvertHelper.ParseGuid(ClassReader.GetValue(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceLevelAgreementClassBase"),
                                                                           objActivitySLAGuid, "FulfillmentResponsibleRole"));
        } // FillCommonPropertiesSla

        /// <summary>
        /// Getting related objects for info
        /// </summary>
        /// <param name="info">Information with properties</param>
        /// <param name="spsObject">Information with properties</param>
        protected void FillCommonPropertiesRelated(TaskInfo info, SPSObject spsObject)
        {
            // Every reference is added to the object's related collections in memory; nothing is
            // saved here.
            if (info.RelatedUsers != null && info.RelatedUsers.Length > 0)
            {
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_AttachedUsers];
                foreach (Guid id in info.RelatedUsers) fr.AddRef(id);
            }

            if (info.RelatedTasks != null && info.RelatedTasks.Length > 0)
            {

                // Related tasks are attached through the common class's Tasks collection, not the
                // activity class.
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSCommonClassBase, "Tasks"];
                foreach (Guid id in info.RelatedTasks) fr.AddRef(id);
            }

            // Incidents and problems share the ChildActivities collection, so it is fetched once
            // before both loops.
            FragmentRequestRelated immediateChildActivities = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, "ChildActivities"];

            // Only null is checked here, and an empty array simply adds nothing.
            if (info.RelatedIncidents != null)
            {
                foreach (Guid id in info.RelatedIncidents) immediateChildActivities.AddRef(id);
            }

            if (info.RelatedProblems != null)
            {
                foreach (Guid id in info.RelatedProblems) immediateChildActivities.AddRef(id);
            }

            if (info.RelatedServices != null && info.RelatedServices.Length > 0)
            {
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, "Services"];
                foreach (Guid id in info.RelatedServices) fr.AddRef(id);
            }

            // The configuration item list starts with the common-class IDs of the related assets,
            // and explicit configuration items are merged into it below.
            List<Guid> ciFromAssets = new List<Guid>();
            //---related assets
            if (info.RelatedAssets != null && info.RelatedAssets.Length > 0)
            {
                // Maps each related asset ID to its common-class ID with one IN query. Security
                // and type-ID helper columns are suppressed, so only CommonID is needed from each
                // row.
                FragmentRequestBase assetsRequest = new FragmentRequestBase(SVMConst.CLASS_SPSAssetClassBase,
                    ColumnSelectOption.List,
                    $"T({SVMConst.CLASS_SPSCommonClassBase}).{SVMConst.PROP_ID} as CommonID"
                )
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    Where = DALHelper.BuildInCondition(SVMConst.PROP_ID, info.RelatedAssets)
                };
                assetsRequest.Load();

                DataRowCollection assetRows = assetsRequest.DataSet.Tables[assetsRequest.SelectTableName].Rows;
                // The asset-derived IDs are added without a duplicate check among themselves.
                ciFromAssets.AddRange(assetRows.Cast<DataRow>().Select(row => ConvertHelper.ParseGuid(row["CommonID"])));
            }


            //---related configuration items
            if (info.ConfigurationItems != null && info.ConfigurationItems.Length > 0)
            {
                // Explicit items are merged, skipping IDs already present and Guid.Empty. Example:
                // assets map to {A} and ConfigurationItems is {A, Empty, B}, which gives the list
                // {A, B}.
                foreach (Guid cfg in info.ConfigurationItems)
                {
                    if (ciFromAssets.Contains(cfg))
                        continue;
                    if (cfg == Guid.Empty)
                        continue;

                    ciFromAssets.Add(cfg);
                }
            }

            if (ciFromAssets.Count > 0)
            {
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, "ConfigurationItems"];
                foreach (Guid id in ciFromAssets) fr.AddRef(id);
            }

            List<Guid> serviceForms = new List<Guid>();
            // Service forms are deduplicated and Guid.Empty is skipped, the same way as
            // configuration items.
            if (info.SimpleServiceForms != null && info.SimpleServiceForms.Length > 0)
            {
                foreach (Guid cfg in info.SimpleServiceForms)
                {
                    if (serviceForms.Contains(cfg))
                        continue;
                    if (cfg == Guid.Empty)
                        continue;

                    serviceForms.Add(cfg);
                }
            }
            //---related service forms
            if (serviceForms.Count > 0)
            {
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_SimpleServiceForms];
                foreach (Guid id in serviceForms) fr.AddRef(id);
            }
            //---related bookings
            if (info.Bookings != null && info.Bookings.Length > 0)
            {
                // Bookings are added as given, with no check for duplicates or empty IDs.
                FragmentRequestRelated fr = spsObject.Related[SVMConst.CLASS_SPSActivityClassBase, "Bookings"];
                foreach (Guid id in info.Bookings) fr.AddRef(id);
            }
        }

        /// <summary>
        /// Update logical properties of TaskInfo to SPS-Object
        /// </summary>
        /// <param name="spsObject">Sps-Object to update</param>
        /// <param name="baseInfo">Ticket base info.</param>
        public void UpdateCommonProperties(TicketBaseInfo baseInfo, SPSObject spsObject)
        {
            // A fresh TaskInfo is filled from the base info. Both are then passed on, and baseInfo
            // still decides service, SLA, OLA and deadline.
            TaskInfo info = new TaskInfo();
            Task.FillTaskInfoFromTicketBaseInfo(info, baseInfo);

            UpdateCommonProperties(info, baseInfo, spsObject);
        }

        /// <summary>
        /// Update logical properties of TaskInfo to SPS-Object
        /// </summary>
        /// <param name="spsObject">Sps-Object to update</param>
        /// <param name="info">Data object to save properties to</param>
        /// <param name="baseInfo">Ticket base info.</param>
        protected void UpdateCommonProperties(TaskInfo info, TicketBaseInfo baseInfo, SPSObject spsObject)
        {
            // roleFromQueue stays Guid.Empty unless a queue profile supplies a role.
            Guid roleFromQueue = Guid.Empty;
            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];

            // Queue profile
            if (info.QueueProfile != Guid.Empty)
            {
                // A queue profile and an explicit user are handled as alternatives. Only the user
                // branch sets ownership from a user and sets the initiator.
                FillCommonPropertiesQueueProfile(info, spsObject, ref roleFromQueue);
            }
            else
            {
                //User
                FillCommonPropertiesUser(info, spsObject);

                if (info.User != Guid.Empty)
                    row[SVMConst.PROP_Initiator] = info.User;
            }

            // Service
            FillCommonPropertiesService(info, baseInfo, spsObject);

            // -1 means "leave unchanged" for priority, urgency, impact and, further down, state.
            if (info.Priority > -1)
                row[SVMConst.PROP_Priority] = info.Priority;

            if (info.Urgency > -1)
                row[SVMConst.PROP_Urgency] = info.Urgency;

            if (info.Impact > -1)
                row[SVMConst.PROP_Impact] = info.Impact;

            // The category may have come from the queue profile, which copies it into info when
            // the object had none.
            if (info.Category != Guid.Empty)
                row[SVMConst.PROP_Category] = info.Category;

            Guid roleFromSla = Guid.Empty;
            // The template SLA is passed as Guid.Empty, so without an explicit SLA the tightest
            // SLA is chosen.
            FillCommonPropertiesSla(info, baseInfo, spsObject, Guid.Empty, ref roleFromSla);

            // OLA
            Guid? ola = baseInfo != null ? baseInfo.OLA : info.OLA;

            // A non-empty OLA starts its clock now with zero paused minutes. Otherwise every OLA
            // field is cleared, including both OLA escalation points.
            if (ola != null && ola != Guid.Empty)
            {
                row[SVMConst.PROP_OLA] = ola;
                row[SVMConst.PROP_OlaStartDate] = DateTime.UtcNow;
                row[SVMConst.PROP_OlaPausedMinutes] = 0;
            }
            else
            {
                row[SVMConst.PROP_OLA] = DBNull.Value;
                row[SVMConst.PROP_OlaStartDate] = DBNull.Value;
                row[SVMConst.PROP_OlaPausedMinutes] = 0;
                row[SVMConst.PROP_OlaReactionPoint] = DBNull.Value;
                row[SVMConst.PROP_OlaSolutionPoint] = DBNull.Value;
            }

            // Subject
            if (!string.IsNullOrEmpty(info.Subject))
            {
                // Subjects longer than the column's MaxLength are cut to fit, ending in "...".
                // Example: maxLen 10 and a 14-character subject give its first 7 characters plus
                // "...", 10 in total.
                int maxLen = row.Table.Columns[SVMConst.PROP_Subject].MaxLength;

                row[SVMConst.PROP_Subject] = info.Subject.Length > maxLen ? string.Concat(info.Subject.Substring(0, maxLen - 3), "..."): info.Subject;
            }

            // Description
            if (!string.IsNullOrEmpty(info.DescriptionHTML))
            {
                // The plain-text description is derived from the HTML, so both columns change
                // together.
                row[SVMConst.PROP_DescriptionHTML] = info.DescriptionHTML;
                row[SVMConst.PROP_Description] = HtmlConverter.ConvertHtmlToPlainText(info.DescriptionHTML);
            }

            // Solution
            if (!string.IsNullOrEmpty(info.SolutionHTML))
            {
                row[SVMConst.PROP_SolutionHTML] = info.SolutionHTML;
                // The solution follows the same rule: the plain text is derived from the HTML and
                // both columns are written together.
                row[SVMConst.PROP_Solution] = HtmlConverter.ConvertHtmlToPlainText(info.SolutionHTML);
            }

            // Responsible User
            if (info.ResponsibleUser != Guid.Empty)
                row[SVMConst.PROP_Recipient] = info.ResponsibleUser;

            // SetState is given any non-negative state; -1 leaves it untouched.
            if (info.State > -1)
                SetState(spsObject, info.State);

            // Creator / Requestor
            if (info.Creator != Guid.Empty)
                row[SVMConst.PROP_Creator] = info.Creator;

            // Responsible Role
            if (info.ResponsibleRole != Guid.Empty)
                row[SVMConst.PROP_RecipientRole] = info.ResponsibleRole;

            // Gathers every candidate role (SLA, template, category and queue) and passes them
            // together to FillCommonPropertiesResponsibleRole.
            if (info.RecalculateResponsibleRole)
            {
                // The category written just above is preferred, and otherwise the one already on
                // the row is used.
                Guid category = info.Category != Guid.Empty ? info.Category : ConvertHelper.ParseGuid(row[SVMConst.PROP_Category], Guid.Empty);
                TemplateInfo catInfo = GetCategoryInfo(category);

                Guid templateId = Guid.Empty;
                string tmplClass = null, tmplProp = null;
                ActivityHelper.GetTemplateInfo(spsObject, ref templateId, ref tmplClass, ref tmplProp);
                // A template given in info overrides the template found on the object.
                Guid templateIdChecked = info.Template == Guid.Empty ? templateId : info.Template;

                // The template's role is read using the class and property that GetTemplateInfo
                // reported; without a template it is Guid.Empty.
                Guid roleFromTemplate = templateIdChecked == Guid.Empty
                    ? Guid.Empty
                    : ConvertHelper.ParseGuid(ClassReader.GetValue(tmplClass, templateIdChecked, tmplProp), Guid.Empty);

                FillCommonPropertiesResponsibleRole(info, spsObject, catInfo.Category, roleFromSla, roleFromTemplate, catInfo.RecipientRole, roleFromQueue);
            }

            // Related objects
            FillCommonPropertiesRelated(info, spsObject);

            // Notification
            if (info.NotifyResponsible != null)
                row[SVMConst.PROP_NotifyResponsible] = info.NotifyResponsible.Value;

            // NotificationMode.None leaves the stored mode unchanged.
            if (info.NotificationMode != NotificationMode.None)
                row[SVMConst.PROP_NotificationMode] = info.NotificationMode;

            // This value comes from the instance property, not from info.
            if (this.SendMailToAttachedUsers != null)
                row[SVMConst.PROP_NotifyAttachedUsers] = this.SendMailToAttachedUsers;

            // Task Type
            if (info.TaskType > 0)
                row[SVMConst.PROP_TaskType] = info.TaskType;

            // error type
            if (info.ErrorType > (int)ErrorCategory.None)
                row[SVMConst.PROP_ErrorType] = info.ErrorType;

            // A supplied baseInfo with a null deadline clears the date. Otherwise the deadline is
            // written only when it lies in the future, and a past deadline leaves the column
            // unchanged.
            if (baseInfo != null && baseInfo.Deadline == null)
            {
                row["ProcessUntilDate"] = DBNull.Value;
            }
            else if (info.Deadline > DateTime.UtcNow)
            {
                row["ProcessUntilDate"] = info.Deadline;
            }
        } // UpdateCommonProperties

        /// <summary>
        /// Updates the ticket.
        /// </summary>
        /// <param name="spsObject">The SPS object.</param>
        /// <param name="ticketInfo">Data for updating</param>
        /// <param name="creator">The creator of the added comment journal entry.</param>
        protected virtual void UpdateTicket(SPSObject spsObject, TicketBaseInfo ticketInfo, Guid creator)
        {
            // Both change entries are built before Update, comparing the original and current row
            // values, and they are added only after the update.
            JournalEntry jeCategory = GetJournalEntryIfValueChanged(spsObject, SVMConst.CLASS_SPSScCategoryClassBase, (int)JournalEntryTypes.CategoryChanged, SVMConst.PROP_Category);
            JournalEntry jeRole = GetJournalEntryIfValueChanged(spsObject, SVMConst.CLASS_SPSScRoleClassBase, (int)JournalEntryTypes.RoleChanged, SVMConst.PROP_RecipientRole);

            // The object is saved before any journal entry is added, so a failed update writes no
            // entries.
            spsObject.Update();

            // The extra comment is added only when the ticket info supports journal entries and
            // carries non-empty text.
            if (ticketInfo is ITicketInfoJournalEntryAdd && !string.IsNullOrEmpty(((ITicketInfoJournalEntryAdd)ticketInfo).JournalEntry))
            {
                // The text is handled as in AddComment: HTML is sanitized and plain text is
                // converted, but the creator is the supplied one.
                JournalEntry journalEntry = new JournalEntry(ObjectId, TypeId, (int)JournalEntryTypes.Comment)
                {
                    Comments = HtmlConverter.IsHtml(((ITicketInfoJournalEntryAdd)ticketInfo).JournalEntry)
                        ? HtmlSanitizer.SanitizeHtml(((ITicketInfoJournalEntryAdd)ticketInfo).JournalEntry)
                        : HtmlConverter.ConvertPlainTextToHtml(((ITicketInfoJournalEntryAdd)ticketInfo).JournalEntry),
                    VisibleInPortal = ((ITicketInfoJournalEntryAdd)ticketInfo).JournalEntryVisibleInPortal,
                    Creator = creator
                };
                // The comment entry is added before the category and role change entries.
                JournalManager.AddJournalEntry(journalEntry);
            }

            if (jeCategory != null)
            {
                JournalManager.AddJournalEntry(jeCategory);
            }

            if (jeRole != null)
            {
                JournalManager.AddJournalEntry(jeRole);
            }
        } // UpdateTicket

        /// <summary>
        /// Gets the journal entry if value changed.
        /// </summary>
        /// <param name="spsObject">The SPS object.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="propertyName">Name of the Guid-property</param>
        /// <returns>The journal entry with the old and new value, or null if the value did not change.</returns>
        public static JournalEntry GetJournalEntryIfValueChanged(SPSObject spsObject, string className, int entryType, string propertyName)
        {
            JournalEntry journalEntry = null;
            // Only the first row of the activity class table is examined.
            DataRow row = spsObject.ObjectDataSet.Tables[SVMConst.CLASS_SPSActivityClassBase].Rows[0];

            // A DBNull current value produces no entry. The != compares the boxed objects by
            // reference, so the Guid comparison below makes the real value test.
            if (row[propertyName] is Guid && row[propertyName, DataRowVersion.Original] != row[propertyName])
            {
                // The original value is parsed with ConvertHelper.ParseGuid rather than cast,
                // unlike the current value, which is already known to be a Guid.
                Guid oldGuid = ConvertHelper.ParseGuid(row[propertyName, DataRowVersion.Original]);
                Guid newGuid = (Guid)row[propertyName];
                if (oldGuid != newGuid)
                {
                    // The entry's creator is the current interactive user, not a caller-supplied
                    // one.
                    journalEntry = new JournalEntry(spsObject.ObjectID, spsObject.TypeID, entryType)
                    {
                        Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
                    };
                    // The old and new parameters carry the class name, so each GUID refers to an
                    // object of that class.
                    journalEntry.Parameters.Add(new JournalEntryDataObjectParameter("old", className, oldGuid));
                    journalEntry.Parameters.Add(new JournalEntryDataObjectParameter("new", className, newGuid));
                }
            }

            return journalEntry;
        }
        #endregion
    }
}
