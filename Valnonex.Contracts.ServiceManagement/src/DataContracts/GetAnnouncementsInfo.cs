/*
 * Query parameters for reading announcements for a user: a filter string, a sort expression, and
 * the integers Start and Count.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class GetAnnouncementsInfo
{
    [DataMember]
    public Guid UserId { get; set; }

    [DataMember]
    public string Filter { get; set; }

    [DataMember]
    public string OrderBy { get; set; }

    [DataMember]
    public int Start { get; set; }

    [DataMember]
    public int Count { get; set; }
}
