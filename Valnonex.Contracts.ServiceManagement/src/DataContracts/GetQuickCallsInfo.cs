/*
 * Query parameters for reading quick calls for a user. They mirror GetAnnouncementsInfo's filter,
 * order, Start and Count, plus a SkipAudienceCheck flag.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class GetQuickCallsInfo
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

    [DataMember]
    public bool SkipAudienceCheck { get; set; }
}
