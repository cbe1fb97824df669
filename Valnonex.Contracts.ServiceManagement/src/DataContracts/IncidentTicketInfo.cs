/*
 * Incident ticket data added to the base ticket: computer, affected asset and service ids, a
 * reachable-at text and an SSP flag.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class IncidentTicketInfo : TicketBaseInfo
{
    [DataMember]
    public Guid ComputerId { get; set; }

    [DataMember]
    public Guid AffectedAsset { get; set; }

    [DataMember]
    public Guid AffectedService { get; set; }

    [DataMember]
    public string UserReachableAt { get; set; }

    [DataMember]
    public bool CreateFromSSP { get; set; }

    public IncidentTicketInfo()
    {
        SetDefaults();
    }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        SetDefaults();
    }

    /// <summary>
    /// Called from the constructor and from OnDeserializing, since the serializer skips
    /// constructors. EntryBy 2 and Priority -1 therefore hold unless a payload or caller supplies
    /// other values.
    /// </summary>
    private void SetDefaults()
    {
        EntryBy = 2;
        Priority = -1;
    }
}
