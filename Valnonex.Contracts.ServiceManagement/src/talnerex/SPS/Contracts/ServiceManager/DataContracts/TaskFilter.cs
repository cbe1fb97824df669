using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Search criteria of tasks; Guid.Empty, null or an empty state list leave that criterion out.
    /// </summary>
    [DataContract]
    public class TaskFilter
    {
        [DataMember]
        public Guid Category { get; set; }

        [DataMember]
        public DateTime? CreatedFrom { get; set; }

        [DataMember]
        public DateTime? CreatedTill { get; set; }

        [DataMember]
        public Guid Responsible { get; set; }

        [DataMember]
        public Guid ResponsibleRole { get; set; }

        [DataMember]
        public ActivityState[] States { get; set; }
    }
}
