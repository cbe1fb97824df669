using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Data of a change request to create: a task with the type and classification of the
    /// change (0: take the template's).
    /// </summary>
    [DataContract]
    public class ChangeInfo : TaskInfo
    {
        [DataMember]
        public int TypeOfChange { get; set; }

        [DataMember]
        public int Classification { get; set; }

        [DataMember]
        public IncidentEntry? EntryBy { get; set; }

        [DataMember]
        public bool StartWorkflowImmediately { get; set; }
    }
}
