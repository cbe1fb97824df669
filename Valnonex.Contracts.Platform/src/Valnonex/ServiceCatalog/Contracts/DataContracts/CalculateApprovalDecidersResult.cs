using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// The users and roles that would decide the approval tasks of an order.
    /// </summary>
    [DataContract]
    public class CalculateApprovalDecidersResult
    {
        [DataMember]
        public Guid[] DecisionMakersIds { get; set; }

        [DataMember]
        public Guid[] DecisionMakersRolesIds { get; set; }
    }
}
