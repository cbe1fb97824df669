using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Data of an activity to create or update. Unlike the ticket contracts, service, SLA, OLA
    /// and deadline are not nullable: Guid.Empty and DateTime.MinValue mean "not given".
    /// Description and solution come as plain text and as HTML.
    /// </summary>
    [DataContract]
    public class TaskInfo
    {
        [DataMember]
        public Guid ObjectID { get; set; }

        [DataMember]
        public Guid Template { get; set; }

        [DataMember]
        public Guid Service { get; set; }

        [DataMember]
        public string TicketNumber { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public int Urgency { get; set; }

        [DataMember]
        public int Impact { get; set; }

        [DataMember]
        public Guid Creator { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DescriptionHTML { get; set; }

        [DataMember]
        public string Solution { get; set; }

        [DataMember]
        public string SolutionHTML { get; set; }

        [DataMember]
        public Guid Category { get; set; }

        [DataMember]
        public Guid ResponsibleRole { get; set; }

        [DataMember]
        public Guid ResponsibleUser { get; set; }

        [DataMember]
        public Guid SLA { get; set; }

        [DataMember]
        public Guid OLA { get; set; }

        [DataMember]
        public DateTime Deadline { get; set; }

        [DataMember]
        public Guid[] RelatedUsers { get; set; }

        [DataMember]
        public Guid[] ConfigurationItems { get; set; }

        [DataMember]
        public Guid[] SimpleServiceForms { get; set; }

        [DataMember]
        public Guid[] RelatedAssets { get; set; }

        [DataMember]
        public Guid[] RelatedTasks { get; set; }

        [DataMember]
        public Guid User { get; set; }

        [DataMember]
        public bool? NotifyResponsible { get; set; }

        [DataMember]
        public ActivityNotificationMode NotificationMode { get; set; }

        [DataMember]
        public int TaskType { get; set; }

        [DataMember]
        public bool CloseOnTasksCompletion { get; set; }

        [DataMember]
        public bool NewInformationReceived { get; set; }

        [DataMember]
        public bool RecalculateResponsibleRole { get; set; }

        [DataMember]
        public Guid QueueProfile { get; set; }

        /// <summary>
        /// Set when the activity is created for someone else (e.g. from the self-service portal),
        /// so the creator is not made its owner.
        /// </summary>
        [DataMember]
        public bool SkipSettingOwner { get; set; }

        /// <summary>
        /// The journal action the creation is recorded with.
        /// </summary>
        [DataMember]
        public ActivityAction ActivityAction { get; set; }

        [DataMember]
        public Guid[] RelatedIncidents { get; set; }

        [DataMember]
        public Guid[] RelatedProblems { get; set; }

        [DataMember]
        public Guid[] RelatedServices { get; set; }

        [DataMember]
        public Guid[] Bookings { get; set; }

        /// <summary>
        /// Error category of the solution (column ErrorType); 0 (None) means "not given".
        /// </summary>
        [DataMember]
        public int ErrorType { get; set; }
    }
}
