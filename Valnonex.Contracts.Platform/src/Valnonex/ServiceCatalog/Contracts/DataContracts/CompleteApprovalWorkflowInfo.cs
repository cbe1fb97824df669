using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The bookings (object IDs, all of one order) whose approval workflow instance has finished.
    /// </summary>
    [DataContract]
    public class CompleteApprovalWorkflowInfo
    {
        [DataMember]
        public Guid[] BookingObjectIds { get; set; }

        [DataMember]
        public Guid WorkflowInstanceId { get; set; }
    }
}
