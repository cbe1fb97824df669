/*
 * Request to return the ticket identified by TicketId to a role, with a comments string.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class ReturnToRoleInfo
{
    [DataMember]
    public Guid TicketId { get; set; }
    [DataMember]
    public string Comments { get; set; }
}
