using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// What approval tasks to create for an order (or an approval task found for it): the deciders
    /// (users and roles, optionally each with the bookings they decide), the bookings, and the
    /// approval workflow step, instance, queue and bookmark the tasks belong to.
    /// </summary>
    [DataContract]
    public class ApprovalTaskInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public Guid OrderID { get; set; }

        [DataMember]
        public Guid CreatorID { get; set; }

        [DataMember]
        public Guid[] RecipientUsers { get; set; }

        [DataMember]
        public Guid[] RecipientRoles { get; set; }

        [DataMember]
        public Dictionary<Guid, List<Guid>> DecisionMakersWithRelatedBookings { get; set; }

        [DataMember]
        public Dictionary<Guid, List<Guid>> DecisionMakerRolesWithRelatedBookings { get; set; }

        [DataMember]
        public string BookingFilterForUser { get; set; }

        [DataMember]
        public string BookingFilterForRole { get; set; }

        [DataMember]
        public Guid[] ServiceBookings { get; set; }

        /// <summary>
        /// True while the common approval of the whole order is still open.
        /// </summary>
        [DataMember]
        public bool CreateForOrder { get; set; }

        [DataMember]
        public Guid WorkflowID { get; set; }

        [DataMember]
        public Guid WorkflowStep { get; set; }

        [DataMember]
        public int ApprovalStep { get; set; }

        [DataMember]
        public string WorkflowQueueKey { get; set; }

        [DataMember]
        public Guid BookmarkId { get; set; }

        [DataMember]
        public Guid CustomFormUXBaseId { get; set; }
    }
}
