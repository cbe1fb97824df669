using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Data of a problem to create. A negative priority is worked out from impact and urgency,
    /// state 0 becomes 200.
    /// </summary>
    [DataContract]
    public class ProblemInfo : TaskInfo
    {
        [DataMember]
        public ProblemEntry? EntryBy { get; set; }
    }
}
