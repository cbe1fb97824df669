/*
 * Reopen request listing ticket ids with a free-text reason string.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class RequestReopenTicketsInfo
{
    [DataMember]
    public Guid[] ObjectIds { get; set; }
    [DataMember]
    public string Reason { get; set; }
}
