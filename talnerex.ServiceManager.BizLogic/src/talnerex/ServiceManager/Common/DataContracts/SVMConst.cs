/*
 * Supplies the ids and names that the service desk code builds queries and checks with. The six
 * fixed type ids are plain readonly fields, the other type and class ids come from a schema lookup
 * on every read, and the rule and template ids come from an appSettings lookup on every read. The
 * string constants are compile-time values, so a change to one reaches calling code only when that
 * code is rebuilt. Nothing here caches a looked-up id, so callers always get the current schema or
 * configuration value.
 */
using System;
using System.Configuration;
using talnerex.SPS.DataLayer;

namespace talnerex.ServiceManager.Common.DataContracts
{
    /// <summary>
    /// Names and ids of the service desk schema. Type ids that the contracts carry are fixed;
    /// the other type and class ids are looked up by name in the current schema when read.
    /// Compliance rule ids and the dummy change template are records of the database, so they
    /// come from the appSettings key "SVMConst.&lt;member&gt;" (Guid.Empty when not set: no rule).
    /// </summary>
    public static class SVMConst
    {
        /// <summary>
        /// Callers such as GeneralSettings.GetDefaultEmailSenderForType test a type id against
        /// these fields with ==, so an id that matches none of them falls through to that caller's
        /// default branch.
        /// </summary>
        public static readonly Guid IncidentTypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
        public static readonly Guid ProblemTypeId = new Guid("ae98d261-1761-4cdb-8675-9c1947799ad1");
        public static readonly Guid TaskTypeId = new Guid("2bd82345-74d9-4fa5-9159-9fd506343cc7");
        /// <summary>
        /// Guid parsing ignores letter case, so the upper-case strings here give the same values as
        /// lower-case ones would.
        /// </summary>
        public static readonly Guid ServiceRequestTypeId = new Guid("173ADD94-1FF9-E611-E182-60E327035D31");
        public static readonly Guid ChangeRequestTypeId = new Guid("036888D0-7E44-4E0B-8572-F53E76D10826");
        public static readonly Guid KBArticleTypeId = new Guid("0a6a2d09-ed94-4738-8773-54a96981f8c2");

        /// <summary>
        /// Each getter calls TypeGetIDFromName again on every access, so a loop that reads one of
        /// these properties does one lookup per pass; copy the value into a local if it is read
        /// often.
        /// </summary>
        public static Guid TicketTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSActivityTypeTicket");
        public static Guid AnnouncementTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SVMAnnouncementType");
        public static Guid ApprovalTaskTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SVCApprovalTaskType");
        public static Guid ChangeApprovalTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeApprovalType");
        public static Guid SPSUserTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSUserType");
        public static Guid SPSContactTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContactType");
        public static Guid SPSSupplierTypeId => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSupplierType");
        public static Guid SPSSecurityTypeRoleId => SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSecurityTypeRole");

        /// <summary>
        /// This is the same string as CLASS_SPSActivityClassBase under a second name. A const may
        /// refer to one declared further down because constants are resolved at compile time.
        /// </summary>
        public const string MetaNameForSPSActivityClassBase = CLASS_SPSActivityClassBase;
        public const string JournalClassName = "SPSJournalClassBase";

        /// <summary>
        /// KbArticleClassId looks up the nested KBArticleClassBase.FragmentName, so renaming that
        /// constant changes which class this property finds.
        /// </summary>
        public static Guid ActivityClassBaseId => SPSDataEngineSchemaReader.ClassGetIDFromName(CLASS_SPSActivityClassBase);
        public static Guid ChangeRequestClassId => SPSDataEngineSchemaReader.ClassGetIDFromName("SVMActivityClassChange");
        public static Guid JournalClassId => SPSDataEngineSchemaReader.ClassGetIDFromName(JournalClassName);
        public static Guid KbArticleClassId => SPSDataEngineSchemaReader.ClassGetIDFromName(KBArticleClassBase.FragmentName);
        public static Guid UserClassId => SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
        public static Guid CommunicationClassId => SPSDataEngineSchemaReader.ClassGetIDFromName("SVMCommunicationClassBase");
        public static Guid SPSScRoleClassBaseId => SPSDataEngineSchemaReader.ClassGetIDFromName(CLASS_SPSScRoleClassBase);

        /// <summary>
        /// The appSettings key is built from the property's own name through nameof, so
        /// Dummy_ChangeTemplateID reads "SVMConst.Dummy_ChangeTemplateID". Renaming a property
        /// therefore changes the key it reads, and existing configuration then no longer matches.
        /// </summary>
        public static Guid Dummy_ChangeTemplateID => Setting(nameof(Dummy_ChangeTemplateID));
        public static Guid CR_Ticket_RemindNoProgress_Id => Setting(nameof(CR_Ticket_RemindNoProgress_Id));
        public static Guid CR_Ticket_ReminderDate_Reached => Setting(nameof(CR_Ticket_ReminderDate_Reached));
        public static Guid CR_Ticket_Resubmission => Setting(nameof(CR_Ticket_Resubmission));
        public static Guid CR_Tickets_AddedComment => Setting(nameof(CR_Tickets_AddedComment));
        public static Guid CR_Tickets_Escalation_Reaction => Setting(nameof(CR_Tickets_Escalation_Reaction));
        public static Guid CR_Tickets_Escalation_Solution => Setting(nameof(CR_Tickets_Escalation_Solution));
        public static Guid CR_Tickets_Forward_To_Role => Setting(nameof(CR_Tickets_Forward_To_Role));

        /// <summary>
        /// These class names are the names passed to ClassGetIDFromName and used to prefix columns
        /// in query text, as in the T(...) form that KBArticleHelper builds.
        /// </summary>
        public const string CLASS_SPSActivityClassBase = "SPSActivityClassBase";
        public const string CLASS_SPSAssetClassBase = "SPSAssetClassBase";
        public const string CLASS_SPSCommonClassBase = "SPSCommonClassBase";
        public const string CLASS_SPSScCategoryClassBase = "SPSScCategoryClassBase";
        public const string CLASS_SPSScRoleClassBase = "SPSScRoleClassBase";

        /// <summary>
        /// These are column names for query and property code; they must match the schema's
        /// spelling exactly, and several KBArticleClassBase.PropertyName members reuse them.
        /// </summary>
        public const string PROP_AttachedUsers = "AttachedUsers";
        public const string PROP_Category = "Category";
        public const string PROP_ClosedDate = "ClosedDate";
        public const string PROP_CostCenter = "CostCenter";
        public const string PROP_Creator = "Creator";
        public const string PROP_Description = "Description";
        public const string PROP_DescriptionHTML = "DescriptionHTML";
        public const string PROP_ErrorType = "ErrorType";
        public const string PROP_EscalationStopped = "EscalationStopped";
        public const string PROP_ID = "ID";
        public const string PROP_Impact = "Impact";
        public const string PROP_Initiator = "Initiator";
        public const string PROP_Location = "Location";
        public const string PROP_NewInformationReceived = "NewInformationReceived";
        public const string PROP_NotificationMode = "NotificationMode";
        public const string PROP_NotifyAttachedUsers = "NotifyAttachedUsers";
        public const string PROP_NotifyAttachedUsersOnClose = "NotifyAttachedUsersOnClose";
        public const string PROP_NotifyInitiatorOnClose = "NotifyInitiatorOnClose";
        public const string PROP_NotifyResponsible = "NotifyResponsible";
        public const string PROP_OLA = "OLA";
        public const string PROP_OU = "OU";
        public const string PROP_OlaPausedMinutes = "OlaPausedMinutes";
        public const string PROP_OlaReactionPoint = "OlaReactionPoint";
        public const string PROP_OlaReactionTimeEscalated = "OlaReactionTimeEscalated";
        public const string PROP_OlaSolutionPoint = "OlaSolutionPoint";
        public const string PROP_OlaSolutionTimeEscalated = "OlaSolutionTimeEscalated";
        public const string PROP_OlaStartDate = "OlaStartDate";
        public const string PROP_PausedMinutes = "PausedMinutes";
        public const string PROP_Priority = "Priority";
        public const string PROP_Queue = "Queue";
        public const string PROP_ReactionPoint = "ReactionPoint";
        public const string PROP_ReactionTimeEscalated = "ReactionTimeEscalated";
        public const string PROP_Reason = "Reason";
        public const string PROP_Recipient = "Recipient";
        public const string PROP_RecipientRole = "RecipientRole";
        public const string PROP_ReminderDate = "ReminderDate";
        public const string PROP_Role = "Role";
        public const string PROP_SLA = "SLA";
        public const string PROP_Service = "Service";
        public const string PROP_SimpleServiceForms = "SimpleServiceForms";
        public const string PROP_Solution = "Solution";
        public const string PROP_SolutionHTML = "SolutionHTML";
        public const string PROP_SolutionPoint = "SolutionPoint";
        public const string PROP_SolutionTimeEscalated = "SolutionTimeEscalated";
        public const string PROP_State = "State";
        public const string PROP_Subject = "Subject";
        public const string PROP_TaskType = "TaskType";
        public const string PROP_Urgency = "Urgency";
        public const string PROP_WorkflowID = "WorkflowID";

        /// <summary>
        /// The knowledge base article class and its properties.
        /// </summary>
        public static class KBArticleClassBase
        {
            public const string FragmentName = "SVMKBArticleClassBase";
            /// <summary>
            /// KBArticleHelper puts this name in T(...) before State, so the expired-state check
            /// tests the common fragment's State column and not a column of the article fragment.
            /// </summary>
            public const string SPSCommonFragmentName = CLASS_SPSCommonClassBase;

            /// <summary>
            /// Members that alias a PROP_ constant always hold the same string as it, while
            /// ArticleID, CreatedBy, Type, VisibleInSSP and the other own strings belong only to
            /// the article class.
            /// </summary>
            public static class PropertyName
            {
                public const string ArticleID = "ArticleID";
                public const string CostCenter = PROP_CostCenter;
                public const string CreatedBy = "CreatedBy";
                public const string CreatedOn = "CreatedOn";
                public const string LastRevisedBy = "LastRevisedBy";
                public const string LastRevisedOn = "LastRevisedOn";
                public const string Location = PROP_Location;
                public const string OU = PROP_OU;
                public const string Reason = PROP_Reason;
                public const string Solution = PROP_Solution;
                public const string SolutionText = "SolutionText";
                public const string State = PROP_State;
                public const string Subject = PROP_Subject;
                public const string Type = "Type";
                public const string VisibleInSSP = "VisibleInSSP";
            }
        }

        /// <summary>
        /// The value is looked up under "SVMConst." plus the given name. A missing key yields null
        /// from AppSettings, and TryParse fails on null, so the result is Guid.Empty; an unparsable
        /// value such as "abc" also gives Guid.Empty rather than an exception.
        /// </summary>
        private static Guid Setting(string name)
        {
            Guid value;
            return Guid.TryParse(ConfigurationManager.AppSettings["SVMConst." + name], out value) ? value : Guid.Empty;
        }
    }
}
