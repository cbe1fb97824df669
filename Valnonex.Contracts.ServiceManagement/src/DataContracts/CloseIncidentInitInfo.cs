/*
 * Plain holder of starting values for closing an incident. It carries the error type, the affected
 * asset and service ids, announcement retirement choices, related incidents to close with it, and
 * the IncidentsNoInitiator strings.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class CloseIncidentInitInfo : CloseTicketInitInfo
{
    public int ErrorType { get; set; }
    public Guid AffectedAssetId { get; set; }
    public Guid AffectedServiceId { get; set; }
    public bool RetireAnnouncementChecked { get; set; }
    public Guid[] RetireAnnouncements { get; set; }
    public bool CloseRelatedIncidents { get; set; }
    public Guid[] RelatedIncidents { get; set; }
    public string[] IncidentsNoInitiator { get; set; }
}
