/*
 * Serializable request carrying one deadline together with an array of ticket object ids.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class DeadlineTicketRequest
    {
        [DataMember]
        public Guid[] ObjectIds { get; set; }

        [DataMember]
        public DateTime Deadline { get; set; }
    }
}
