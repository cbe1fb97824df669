using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Publishes a change in the service availability center: summary, planned period, the
    /// service states to set at its start and end, and the affected services.
    /// </summary>
    [DataContract]
    public class AddToSacChangeInfo
    {
        [DataMember]
        public string Summary { get; set; }

        [DataMember]
        public DateTime? StartDateChange { get; set; }

        [DataMember]
        public DateTime? EndDateChange { get; set; }

        [DataMember]
        public int? SetServiceStatusOnChangeStart { get; set; }

        [DataMember]
        public int? SetServiceStatusOnChangeEnd { get; set; }

        [DataMember]
        public Guid[] AffectedServiceIDs { get; set; }

        [DataMember]
        public bool IncludeAffectedServiceInSac { get; set; }
    }
}
