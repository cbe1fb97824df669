/*
 * Query parameters for reading incidents: a where-clause string, user and tabulator ids, a sort
 * expression, and the integers Start and Count.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class GetIncidentsInfo
{
    [DataMember]
    public string Where { get; set; }
    [DataMember]
    public Guid UserId { get; set; }
    [DataMember]
    public Guid TabulatorId { get; set; }
    [DataMember]
    public string OrderBy { get; set; }
    [DataMember]
    public int Start { get; set; }
    [DataMember]
    public int Count { get; set; }
}
