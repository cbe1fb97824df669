using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Data of a ticket (incident or service request) to create.
    /// </summary>
    [DataContract]
    public class TicketActivityInfo : TaskInfo
    {
        [DataMember]
        public IncidentEntry? EntryBy { get; set; }
    }
}
