using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Request to create the approval tasks of a workflow step for the given bookings.
    /// </summary>
    [DataContract]
    public class CreateApprovalTasksInfo
    {
        [DataMember]
        public Guid[] BookingObjectIds { get; set; }

        [DataMember]
        public Guid ProcessStep { get; set; }

        [DataMember]
        public DecisionMakersDescriptor DecisionMakers { get; set; }

        [DataMember]
        public DecisionMakersDescriptor DecisionMakerRoles { get; set; }

        /// <summary>
        /// Object ID of a decision maker profile whose expressions find the deciders.
        /// </summary>
        [DataMember]
        public Guid? DecisionMakerProfile { get; set; }

        [DataMember]
        public Guid CustomFormPageId { get; set; }

        [DataMember]
        public Guid CustomFormUXBaseId { get; set; }

        [DataMember]
        public bool SkipTasksWithoutRecipients { get; set; }

        [DataMember]
        public Guid WorkflowProcessInstanceId { get; set; }
    }
}
