using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Withdraws an incident; the reasons go to the journal, visible in the portal if asked.
    /// </summary>
    [DataContract]
    public class WithdrawIncidentInfo
    {
        [DataMember]
        public Guid IncidentId { get; set; }

        [DataMember]
        public string Reasons { get; set; }

        [DataMember]
        public bool JournalEntryVisibleInPortal { get; set; }
    }
}
