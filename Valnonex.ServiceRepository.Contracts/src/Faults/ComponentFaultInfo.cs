using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// ComponentId is a DataMember, so it is serialized.
    /// </summary>
    [DataContract]
    public class ComponentFaultInfo : FaultWithMessage
    {
        [DataMember]
        public Guid ComponentId { get; set; }       
    }
}
