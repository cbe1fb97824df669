/*
 * Serializable request naming a ticket type and the object ids to accept; TypeId is virtual so
 * subclasses can override it.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class AcceptTicketsInfo
    {
        [DataMember]
        public virtual Guid TypeId { get; set; }

        [DataMember]
        public Guid[] ObjectIds { get; set; } 
    }
}
