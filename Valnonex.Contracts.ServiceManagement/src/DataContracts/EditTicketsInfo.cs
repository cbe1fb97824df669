/*
 * Generic edit request that names a ticket type by TypeId and the tickets to edit by ObjectIds;
 * TypeId is virtual and can be overridden.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class EditTicketsInfo
{
    [DataMember]
    public virtual Guid TypeId { get; set; }

    [DataMember]
    public Guid[] ObjectIds { get; set; }
}
