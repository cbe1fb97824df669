using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// ComponentId has no DataMember, so it is never serialized.
    /// </summary>
    [DataContract]
    public class ComponentFaultInfo : FaultWithMessage
    {
        public Guid ComponentId { get; set; }       
    }
}
