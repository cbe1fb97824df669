namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    /// <summary>
    /// Impact of a ticket (column Impact); the higher, the wider the impact.
    /// </summary>
    public enum ScTicketImpact
    {
        Low = 1
    }

    /// <summary>
    /// Urgency of a ticket (column Urgency); the higher, the more urgent.
    /// </summary>
    public enum ScTicketUrgency
    {
        Low = 1
    }

    /// <summary>
    /// Channel a ticket came in by (column EntryBy), the codes of IncidentEntry.
    /// </summary>
    public enum ScTicketEntryBy
    {
        Phone = talnerex.SPS.Contracts.ServiceManager.DataContracts.IncidentEntry.Phone
    }
}
