/*
 * A fault that carries a component's id, in addition to the inherited message and code.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class ComponentSystemFault : FaultWithMessage
    {
        [DataMember]
        public Guid ComponentId { get; set; }
    }
}
