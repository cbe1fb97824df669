namespace talnerex.SPS.Utility.GlobalConfiguration
{
    using System;
    using Valnonex.Common;
    using talnerex.SPS.DataLayer;

    /// <summary>
	/// SPSGlobalConfigurationClassServiceDesk
	/// </summary>
    public sealed class ServiceDeskConfigurationAttributes : BaseConfigurationAttributes, IServiceDeskConfiguration
    {
        /// <summary>
        /// Configuration class name passed to the base constructor; the base loads settings for
        /// this class, so it must match the stored class name exactly.
        /// </summary>
        private const string _serviceDeskConfigurationClassName = "SPSGlobalConfigurationClassServiceDesk";

        /// <summary>
        /// Each field is a Result wrapper filled only by Reload; until a row has been loaded they
        /// hold their default value, so getters read the default wrapper's Value.
        /// </summary>
        private Valnonex.Common.Result<bool> _addSspLinkToEmails;
        private Valnonex.Common.Result<bool> _enableAutoAccepting;
        private Valnonex.Common.Result<string> _defaultSenderIncidents;
        private Valnonex.Common.Result<string> _defaultSenderTickets;
        private Valnonex.Common.Result<string> _defaultSenderServiceRequests;
        private Valnonex.Common.Result<string> _defaultSenderProblems;
        private Valnonex.Common.Result<string> _defaultSenderChanges;
        private Valnonex.Common.Result<string> _defaultSenderTasks;
        private Valnonex.Common.Result<string> _excludeComputersWhereStatusIn;
        private Valnonex.Common.Result<string> _excludeUsersWhereStatusIn;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleIncidents;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleTickets;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleServiceRequests;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleProblems;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleTasks;
        private Valnonex.Common.Result<Guid> _defaultResponsibleRoleChanges;
        private Valnonex.Common.Result<Guid> _defaultCategoryIncidents;
        private Valnonex.Common.Result<Guid> _defaultCategoryTickets;
        private Valnonex.Common.Result<Guid> _defaultCategoryServiceRequests;
        private Valnonex.Common.Result<Guid> _defaultCategoryProblems;
        private Valnonex.Common.Result<Guid> _defaultCategoryTasks;
        private Valnonex.Common.Result<Guid> _defaultCategoryChanges;
        private Valnonex.Common.Result<Guid> _defaultChangeTemplate;
        /// <summary>
        /// Read with a default of 0 when the column is null or missing.
        /// </summary>
        private Valnonex.Common.Result<int> _defaultSpanPauseTickets;
        private Valnonex.Common.Result<int> _kbSearchResultPageSize;
        private Valnonex.Common.Result<bool> _rdpConnectionUseIp;
        /// <summary>
        /// The point-near values are read in minutes and default to 0 when unset, so a zero value
        /// means the setting was never stored.
        /// </summary>
        private Valnonex.Common.Result<int> _taskSolutionPointNear;
        private Valnonex.Common.Result<int> _taskReactionPointNear;
        private Valnonex.Common.Result<int> _changeSolutionPointNear;
        private Valnonex.Common.Result<int> _changeReactionPointNear;
        private Valnonex.Common.Result<int> _problemSolutionPointNear;
        private Valnonex.Common.Result<int> _problemReactionPointNear;
        private Valnonex.Common.Result<int> _incidentSolutionPointNear;
        private Valnonex.Common.Result<int> _incidentReactionPointNear;
        private Valnonex.Common.Result<int> _ticketSolutionPointNear;
        private Valnonex.Common.Result<int> _ticketReactionPointNear;
        private Valnonex.Common.Result<int> _serviceRequestSolutionPointNear;
        private Valnonex.Common.Result<int> _serviceRequestReactionPointNear;

        /// <summary>
        /// Settings below are all populated in the same Reload pass as the ones above; a new field
        /// needs both a declaration here and an assignment there.
        /// </summary>
        private Valnonex.Common.Result<bool> _disableActiveX;
        private Valnonex.Common.Result<bool> _disableIncidentRating;
        private Valnonex.Common.Result<bool> _disableKbaRating;
        private Valnonex.Common.Result<string> _sendEmailSubjectTemplate;
        private Valnonex.Common.Result<bool> _enableKbArticleVersion;
        private Valnonex.Common.Result<bool> _closeIncidentOnResponseTimeout;
        private Valnonex.Common.Result<int> _incidentUserResponseTimeOut;
        private Valnonex.Common.Result<int> _daysAllowedToReopenClosedTicket;
        private Valnonex.Common.Result<bool> _inheritTicketOwnershipFromInitiator;
        private Valnonex.Common.Result<bool> _enableWorkspaces;
        private Valnonex.Common.Result<bool> _noProgressActivitiesRemind;
        private Valnonex.Common.Result<string> _noProgressRemindWhereStatusIn;
        private Valnonex.Common.Result<int> _noProgressStartReminderDay;
        private Valnonex.Common.Result<int> _noProgressRepeatNotificationCycle;
        private Valnonex.Common.Result<int> _noProgressRemindEvery;
        private Valnonex.Common.Result<bool> _inheritTaskOwnershipFromInitiator;
        private Valnonex.Common.Result<bool> _ticketAndServiceRequestEnabled;
        private Valnonex.Common.Result<bool> _usePrefillAsset;
        private Valnonex.Common.Result<bool> _setNewInfoOnNewJournalEntryAdd;
        private Valnonex.Common.Result<bool> _setNewInfoOnNewJournalEntryResponsibleAdd;
        private Valnonex.Common.Result<bool> _enableKnowledgeBaseSearchDuringTicketCreation;
        private Valnonex.Common.Result<bool> _keepResponsibleRoleOnEmptyDefaultsFromChangedItem;
        private Valnonex.Common.Result<string> _callTrackerAdditionalPhoneNumberAttributes;

        /// <summary>
        /// initializes the component
        /// </summary>
        public ServiceDeskConfigurationAttributes()
            : base(_serviceDeskConfigurationClassName)
        {
        }

        /// <summary>
        /// gets the exclude computers where status in
        /// </summary>
        /// <value>The exclude computers where status in.</value>
        public string ExcludeComputersWhereStatusIn
        {
            // Raw stored text; this class does not split or parse the status list, so callers
            // interpret its format.
            get { return _excludeComputersWhereStatusIn.Value; }
        }

        /// <summary>
        /// Gets the Task Reaction point near in minutes
        /// </summary>
        public int TaskReactionPointNear
        {
            get { return _taskReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Task Solution point near in minutes
        /// </summary>
        public int TaskSolutionPointNear
        {
            get { return _taskSolutionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Incident Reaction point near in minutes
        /// </summary>
        public int IncidentReactionPointNear
        {
            get { return _incidentReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Incident Solution point near in minutes
        /// </summary>
        public int IncidentSolutionPointNear
        {
            get { return _incidentSolutionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Ticket Reaction point near in minutes
        /// </summary>
        public int TicketReactionPointNear
        {
            get { return _ticketReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Ticket Solution point near in minutes
        /// </summary>
        public int TicketSolutionPointNear
        {
            get { return _ticketSolutionPointNear.Value; }
        }
        /// <summary>
        /// Gets the ServiceRequest Reaction point near in minutes
        /// </summary>
        public int ServiceRequestReactionPointNear
        {
            get { return _serviceRequestReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the ServiceRequest Solution point near in minutes
        /// </summary>
        public int ServiceRequestSolutionPointNear
        {
            get { return _serviceRequestSolutionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Problem Reaction point near in minutes
        /// </summary>
        public int ProblemReactionPointNear
        {
            get { return _problemReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Problem Solution point near in minutes
        /// </summary>
        public int ProblemSolutionPointNear
        {
            get { return _problemSolutionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Change Reaction point near in minutes
        /// </summary>
        public int ChangeReactionPointNear
        {
            get { return _changeReactionPointNear.Value; }
        }
        /// <summary>
        /// Gets the Change Solution point near in minutes
        /// </summary>
        public int ChangeSolutionPointNear
        {
            get { return _changeSolutionPointNear.Value; }
        }

        /// <summary>
        /// gets whether to auto accept an incident being closed.
        /// </summary>
        /// <value>The enable auto accepting.</value>
        public bool EnableAutoAccepting
        {
            get { return _enableAutoAccepting.Value; }
        }

        /// <summary>
        /// gets whether to use IP or computer name and domain for the remote desktop connection (RDP).
        /// </summary>
        /// <value>
        /// <c>true</c> if RDP should use IP for Computer Live; otherwise, <c>false</c> .
        /// </value>
        public bool RDPConnectionUseIP
        {
            get { return _rdpConnectionUseIp.Value; }
        }

        /// <summary>
        /// gets the max number of articles to return in the knowledge base search results.
        /// </summary>
        /// <value>The KB search result page size.</value>
        public int KBSearchResultPageSize
        {
            get { return _kbSearchResultPageSize.Value; }
        }
        /// <summary>
        /// gets the default category for Incidents
        /// </summary>
        public Guid DefaultCategoryIncidents
        {
            get { return _defaultCategoryIncidents.Value; }
        }
        /// <summary>
        /// gets the default category for tickets
        /// </summary>
        public Guid DefaultCategoryTickets
        {
            get { return _defaultCategoryTickets.Value; }
        }
        /// <summary>
        /// gets the default category for service requests
        /// </summary>
        public Guid DefaultCategoryServiceRequests
        {
            get { return _defaultCategoryServiceRequests.Value; }
        }
        /// <summary>
        /// gets the default category for problems
        /// </summary>
        public Guid DefaultCategoryProblems
        {
            get { return _defaultCategoryProblems.Value; }
        }
        /// <summary>
        /// gets the default category for tasks
        /// </summary>
        public Guid DefaultCategoryTasks
        {
            get { return _defaultCategoryTasks.Value; }
        }
        /// <summary>
        /// gets the default category for changes
        /// </summary>
        public Guid DefaultCategoryChanges
        {
            get { return _defaultCategoryChanges.Value; }
        }
        /// <summary>
        /// Gets the default change template.
        /// </summary>
        /// <value>The default change template.</value>
        public Guid DefaultChangeTemplate
        {
            get { return _defaultChangeTemplate.Value; }
        }

        /// <summary>
        /// gets the default span pause time of tickets.
        /// </summary>
        /// <value>The default span pause time.</value>
        public int DefaultSpanPauseTickets
        {
            get { return _defaultSpanPauseTickets.Value; }
        }

        /// <summary>
        /// gets the default responsible role for incidents
        /// </summary>
        public Guid DefaultResponsibleRoleIncidents
        {
            get { return _defaultResponsibleRoleIncidents.Value; }
        }
        /// <summary>
        /// gets the default responsible role for tickets
        /// </summary>
        public Guid DefaultResponsibleRoleTickets
        {
            get { return _defaultResponsibleRoleTickets.Value; }
        }
        /// <summary>
        /// gets the default responsible role for service requests
        /// </summary>
        public Guid DefaultResponsibleRoleServiceRequests
        {
            get { return _defaultResponsibleRoleServiceRequests.Value; }
        }
        /// <summary>
        /// gets the default responsible role for problems
        /// </summary>
        public Guid DefaultResponsibleRoleProblems
        {
            get { return _defaultResponsibleRoleProblems.Value; }
        }
        /// <summary>
        /// gets the default responsible role for tasks
        /// </summary>
        public Guid DefaultResponsibleRoleTasks
        {
            get { return _defaultResponsibleRoleTasks.Value; }
        }
        /// <summary>
        /// gets the default responsible role for changes
        /// </summary>
        public Guid DefaultResponsibleRoleChanges
        {
            get { return _defaultResponsibleRoleChanges.Value; }
        }

        /// <summary>
        /// gets the default sender for incidents
        /// </summary>
        public string DefaultSenderIncidents
        {
            get { return _defaultSenderIncidents.Value; }
        }
        /// <summary>
        /// gets the default sender for tickets
        /// </summary>
        public string DefaultSenderTickets
        {
            get { return _defaultSenderTickets.Value; }
        }
        /// <summary>
        /// gets the default sender for service requests
        /// </summary>
        public string DefaultSenderServiceRequests
        {
            get { return _defaultSenderServiceRequests.Value; }
        }
        /// <summary>
        /// gets the default sender for problems
        /// </summary>
        public string DefaultSenderProblems
        {
            get { return _defaultSenderProblems.Value; }
        }
        /// <summary>
        /// gets the default sender for changes
        /// </summary>
        public string DefaultSenderChanges
        {
            get { return _defaultSenderChanges.Value; }
        }
        /// <summary>
        /// gets the default sender for tasks
        /// </summary>
        public string DefaultSenderTasks
        {
            get { return _defaultSenderTasks.Value; }
        }

        /// <summary>
        /// gets whether to add SSP HTTP/S links to emails
        /// </summary>
        public bool AddSSPLinkToEmails
        {
            get { return _addSspLinkToEmails.Value; }
        }

        /// <summary>
        /// gets whether HTML is enabled or not.
        /// </summary>
        public bool EnableHtmlMode
        {
            // Always true regardless of stored configuration; there is no backing field and Reload
            // does not touch it.
            get { return true; }
        }

        /// <summary>
        /// gets whether or not ActiveX controls should be enabled.
        /// </summary>
        public bool DisableActiveX
        {
            get { return _disableActiveX.Value; }
        }

        /// <summary>
        /// gets the exclude users where status in
        /// </summary>
        /// <value>The exclude users where status in.</value>
        public string ExcludeUsersWhereStatusIn
        {
            get { return _excludeUsersWhereStatusIn.Value; }
        }

        /// <summary>
        /// gets whether KB articles are versioned
        /// </summary>
        public bool EnableKbArticleVersion
        {
            get { return _enableKbArticleVersion.Value; }
        }

        /// <summary>
        /// gets whether incident rating is disabled
        /// </summary>
        public bool DisableIncidentRating
        {
            get { return _disableIncidentRating.Value; }
        }
        /// <summary>
        /// gets whether KB article rating is disabled
        /// </summary>
        public bool DisableKBArticleRating
        {
            get { return _disableKbaRating.Value; }
        }
        /// <summary>
        /// Gets the send email subject template.
        /// </summary>
        /// <value>The send email subject template.</value>
        public string SendEmailSubjectTemplate
        {
            get { return _sendEmailSubjectTemplate.Value; }
        }
        /// <summary>
        /// Gets a value indicating whether [close incident on response timeout].
        /// </summary>
        /// <value><c>true</c> if [close incident on response timeout]; otherwise, <c>false</c> .</value>
        public bool CloseIncidentOnResponseTimeout
        {
            get { return _closeIncidentOnResponseTimeout.Value; }
        }
        /// <summary>
        /// Gets the incident user response time out.
        /// </summary>
        /// <value>The incident user response time out.</value>
        public int IncidentUserResponseTimeOut
        {
            get { return _incidentUserResponseTimeOut.Value; }
        }
        /// <summary>
        /// Gets the days allowed to reopen closed ticket.
        /// </summary>
        /// <value>The days allowed to reopen closed ticket.</value>
        public int DaysAllowedToReopenClosedTicket
        {
            get { return _daysAllowedToReopenClosedTicket.Value; }
        }
        /// <summary>
        /// Gets a value indicating whether [inherit ticket ownership from initiator].
        /// </summary>
        /// <value>
        /// <c>true</c> if [inherit ticket ownership from initiator]; otherwise, <c>false</c> .
        /// </value>
        public bool InheritTicketOwnershipFromInitiator
        {
            get { return _inheritTicketOwnershipFromInitiator.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether tickets are kept in workspaces.
        /// </summary>
        public bool EnableWorkspaces
        {
            get { return _enableWorkspaces.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether responsibles are reminded of tickets without progress.
        /// </summary>
        public bool NoProgressActivitiesRemind
        {
            get { return _noProgressActivitiesRemind.Value; }
        }

        /// <summary>
        /// Gets the status list (SQL IN list) of tickets for which responsibles are reminded.
        /// </summary>
        public string NoProgressRemindWhereStatusIn
        {
            get { return _noProgressRemindWhereStatusIn.Value; }
        }

        /// <summary>
        /// Gets the number of days without change after which the first reminder is sent.
        /// </summary>
        public int NoProgressStartReminderDay
        {
            get { return _noProgressStartReminderDay.Value; }
        }

        /// <summary>
        /// Gets the repeat cycle of reminders (2: every NoProgressRemindEvery days, 3: once).
        /// </summary>
        public int NoProgressRepeatNotificationCycle
        {
            get { return _noProgressRepeatNotificationCycle.Value; }
        }

        /// <summary>
        /// Gets the number of days between two reminders.
        /// </summary>
        public int NoProgressRemindEvery
        {
            get { return _noProgressRemindEvery.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether changed ownership of tasks should be inherited from initiator.
        /// </summary>
        /// <value>
        /// <c>true</c> if [inherit task ownership from initiator]; otherwise, <c>false</c> .
        /// </value>
        public bool InheritTaskOwnershipFromInitiator
        {
            get { return _inheritTaskOwnershipFromInitiator.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether [ticket and service request enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ticket and service request enabled]; otherwise, <c>false</c> .
        /// </value>
        public bool TicketAndServiceRequestEnabled
        {
            get { return _ticketAndServiceRequestEnabled.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the content of the prefill asset field should be used for the prefill dynamic value.
        /// </summary>
        /// <value><c>true</c> if the prefill is used; otherwise, <c>false</c> .</value>
        public bool UsePrefillAsset
        {
            get { return _usePrefillAsset.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the NewJournalEntry values should be set for the current responsible user when a new incident ticket or problem journal note is saved.
        /// </summary>
        /// <value><c>true</c> if set; otherwise, <c>false</c> .</value>
        public bool SetNewInfoOnNewJournalEntryAdd
        {
            get { return _setNewInfoOnNewJournalEntryAdd.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the NewJournalEntry values should be set for the current responsible user when responsible role or responsible user is changed for incident ticket or problem.
        /// </summary>
        /// <value><c>true</c> if set; otherwise, <c>false</c> .</value>
        public bool SetNewInfoOnNewJournalEntryResponsibleAdd
        {
            get { return _setNewInfoOnNewJournalEntryResponsibleAdd.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the knowledge base articles search should be done while an incident ticket is beeing created or not.
        /// </summary>
        /// <value><c>true</c> if search is enabled...</value>
        public bool EnableKnowledgeBaseSearchDuringTicketCreation
        {
            get { return _enableKnowledgeBaseSearchDuringTicketCreation.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether the responsible role should keep the original value if there is no default on the category for the changed item.
        /// </summary>
        /// <value><c>true</c> if responsible role should be kept...</value>
        public bool KeepResponsibleRoleOnEmptyDefaultsFromChangedItem
        {
            get { return _keepResponsibleRoleOnEmptyDefaultsFromChangedItem.Value; }
        }
        /// <summary>
        /// Gets define additional Phone number attributes for Call Tracker
        /// </summary>
        public string CallTrackerAdditionalPhoneNumberAttributes
        {
            get { return _callTrackerAdditionalPhoneNumberAttributes.Value; }
        }

        /// <summary>
        /// reloads the GlobalConfiguration.ServiceDeskConfigurationAttributes from the database.
        /// </summary>
        public override void Reload()
        {
            // Loads the stored settings for the class name given to the base constructor.
            var settings = LoadDataTable();
            // With no table or no rows the fields keep their previous values and IsInitialized is
            // not changed, so a failed reload leaves earlier settings in place.
            if ((settings != null) && (settings.Rows.Count > 0))
            {
                // Only the first row is used; any further rows are ignored.
                var serviceDeskConfiguration = settings.Rows[0];

                // Each getter supplies the fallback used when the column is null or missing, so
                // the defaults here define behaviour on an empty configuration row.
                _addSspLinkToEmails = serviceDeskConfiguration.GetBoolean("AddSSPLinkToEmails", false);
                _enableAutoAccepting = serviceDeskConfiguration.GetBoolean("EnableAutoAccepting", false);
                _defaultSenderIncidents = serviceDeskConfiguration.GetString("DefaultSenderIncidents", string.Empty);
                _defaultSenderTickets = serviceDeskConfiguration.GetString("DefaultSenderTickets", string.Empty);
                _defaultSenderServiceRequests = serviceDeskConfiguration.GetString("DefaultSenderServiceRequests", string.Empty);
                _defaultSenderProblems = serviceDeskConfiguration.GetString("DefaultSenderProblems", string.Empty);
                _defaultSenderChanges = serviceDeskConfiguration.GetString("DefaultSenderChanges", string.Empty);
                _defaultSenderTasks = serviceDeskConfiguration.GetString("DefaultSenderTasks", string.Empty);
                _rdpConnectionUseIp = serviceDeskConfiguration.GetBoolean("RDPConnectionUseIP", false);
                // Guid.Empty is the fallback for every role, category and template, meaning no
                // default is configured.
                _defaultResponsibleRoleIncidents = serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleIncidents", Guid.Empty);
                _defaultResponsibleRoleTickets = serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleTickets", Guid.Empty);
                _defaultResponsibleRoleServiceRequests =
                    serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleServiceRequests", Guid.Empty);
                _defaultResponsibleRoleProblems = serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleProblems", Guid.Empty);
                _defaultResponsibleRoleTasks = serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleTasks", Guid.Empty);
                _defaultResponsibleRoleChanges = serviceDeskConfiguration.GetGuid("DefaultResponsibleRoleChanges", Guid.Empty);
                _defaultCategoryIncidents = serviceDeskConfiguration.GetGuid("DefaultCategoryIncidents", Guid.Empty);
                _defaultCategoryTickets = serviceDeskConfiguration.GetGuid("DefaultCategoryTickets", Guid.Empty);
                _defaultCategoryServiceRequests = serviceDeskConfiguration.GetGuid("DefaultCategoryServiceRequests", Guid.Empty);
                _defaultCategoryProblems = serviceDeskConfiguration.GetGuid("DefaultCategoryProblems", Guid.Empty);
                _defaultCategoryTasks = serviceDeskConfiguration.GetGuid("DefaultCategoryTasks", Guid.Empty);
                _defaultCategoryChanges = serviceDeskConfiguration.GetGuid("DefaultCategoryChanges", Guid.Empty);
                _defaultChangeTemplate = serviceDeskConfiguration.GetGuid("DefaultChangeTemplate", Guid.Empty);
                _defaultSpanPauseTickets = serviceDeskConfiguration.GetInt32("DefaultSpanPauseTickets", 0);
                _closeIncidentOnResponseTimeout = serviceDeskConfiguration.GetBoolean("CloseIncidentOnResponseTimeout", false);
                // The column name spelled "Responce" differs from the property name; it must match
                // the stored column, not the property.
                _incidentUserResponseTimeOut = serviceDeskConfiguration.GetInt32("IncidentUserResponceTimeOut", 0);
                _daysAllowedToReopenClosedTicket =
                    serviceDeskConfiguration.GetInt32("DaysAllowedToReopenClosedTicket", 0);
                _kbSearchResultPageSize = serviceDeskConfiguration.GetInt32("KBSearchResultPageSize", 0);
                _taskReactionPointNear = serviceDeskConfiguration.GetInt32("TaskReactionPointNear", 0);
                _taskSolutionPointNear = serviceDeskConfiguration.GetInt32("TaskSolutionPointNear", 0);
                _incidentReactionPointNear = serviceDeskConfiguration.GetInt32("IncidentReactionPointNear", 0);
                _incidentSolutionPointNear = serviceDeskConfiguration.GetInt32("IncidentSolutionPointNear", 0);
                _ticketReactionPointNear = serviceDeskConfiguration.GetInt32("TicketReactionPointNear", 0);
                _ticketSolutionPointNear = serviceDeskConfiguration.GetInt32("TicketSolutionPointNear", 0);
                _serviceRequestReactionPointNear = serviceDeskConfiguration.GetInt32("ServiceRequestReactionPointNear", 0);
                _serviceRequestSolutionPointNear = serviceDeskConfiguration.GetInt32("ServiceRequestSolutionPointNear", 0);
                _changeReactionPointNear = serviceDeskConfiguration.GetInt32("ChangeReactionPointNear", 0);
                _changeSolutionPointNear = serviceDeskConfiguration.GetInt32("ChangeSolutionPointNear", 0);
                _problemReactionPointNear = serviceDeskConfiguration.GetInt32("ProblemReactionPointNear", 0);
                _problemSolutionPointNear = serviceDeskConfiguration.GetInt32("ProblemSolutionPointNear", 0);
                _excludeComputersWhereStatusIn =
                    serviceDeskConfiguration.GetString("ExcludeComputersWhereStatusIn", string.Empty);
                _excludeUsersWhereStatusIn =
                    serviceDeskConfiguration.GetString("ExcludeUsersWhereStatusIn", string.Empty);
                _disableActiveX = serviceDeskConfiguration.GetBoolean("DisableActiveX", false);
                _disableIncidentRating = serviceDeskConfiguration.GetBoolean("DisableIncidentRating", false);
                // Column name "DisableKbArticleRating" differs in casing from the field; the
                // lookup string is what must match storage.
                _disableKbaRating = serviceDeskConfiguration.GetBoolean("DisableKbArticleRating", false);
                _enableKbArticleVersion = serviceDeskConfiguration.GetBoolean("EnableKBArticleVersion", false);
                // Stored column is "SendMailSubjectTemplate" while the property is
                // SendEmailSubjectTemplate.
                _sendEmailSubjectTemplate = serviceDeskConfiguration.GetString("SendMailSubjectTemplate", string.Empty);
                // Defaults to true, unlike most boolean flags here, so ownership is inherited when
                // the setting is absent.
                _inheritTicketOwnershipFromInitiator =
                    serviceDeskConfiguration.GetBoolean("InheritTicketOwnershipFromInitiator", true);
                _enableWorkspaces = serviceDeskConfiguration.GetBoolean("EnableWorkspaces", false);
                _noProgressActivitiesRemind = serviceDeskConfiguration.GetBoolean("NoProgressActivitiesRemind", false);
                _noProgressRemindWhereStatusIn = serviceDeskConfiguration.GetString("NoProgressRemindWhereStatusIn", string.Empty);
                _noProgressStartReminderDay = serviceDeskConfiguration.GetInt32("NoProgressStartReminderDay", 0);
                _noProgressRepeatNotificationCycle = serviceDeskConfiguration.GetInt32("NoProgressRepeatNotificationCycle", 0);
                _noProgressRemindEvery = serviceDeskConfiguration.GetInt32("NoProgressRemindEvery", 0);
                _inheritTaskOwnershipFromInitiator =
                    serviceDeskConfiguration.GetBoolean("InheritTaskOwnershipFromInitiator", false);
                _ticketAndServiceRequestEnabled =
                    serviceDeskConfiguration.GetBoolean("TicketAndServiceRequestEnabled", false);
                // Also defaults to true when unset, as does SetNewInfoOnNewJournalEntryAdd below.
                _usePrefillAsset = serviceDeskConfiguration.GetBoolean("UsePrefillAsset", true);
                _setNewInfoOnNewJournalEntryAdd = serviceDeskConfiguration.GetBoolean("SetNewInfoOnNewJournalEntryAdd", true);
                _setNewInfoOnNewJournalEntryResponsibleAdd =
                    serviceDeskConfiguration.GetBoolean("SetNewInfoOnNewJournalEntryResponsibleAdd", false);
                _enableKnowledgeBaseSearchDuringTicketCreation =
                    serviceDeskConfiguration.GetBoolean("EnableKnowledgeBaseSearchDuringTicketCreation", false);
                _keepResponsibleRoleOnEmptyDefaultsFromChangedItem =
                    serviceDeskConfiguration.GetBoolean(
                        "KeepResponsibleRoleOnEmptyDefaultsFromChangedItem", false);
                // Falls back to null rather than an empty string, so callers of
                // CallTrackerAdditionalPhoneNumberAttributes must handle null; column name omits
                // "Number".
                _callTrackerAdditionalPhoneNumberAttributes =
                    serviceDeskConfiguration.GetString("CallTrackerAdditionalPhoneAttributes", null);

                // Set only after every field has been assigned, so a consumer seeing true never
                // sees a partly filled object.
                IsInitialized = true;
            }
        }
    }
}
