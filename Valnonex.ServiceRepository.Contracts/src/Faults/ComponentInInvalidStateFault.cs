/*
 * A fault that carries a component's id, its current ComponentState and a details string, in
 * addition to the inherited message and code.
 */
using Valnonex.ServiceRepository.Contracts.DataContracts;
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class ComponentInInvalidStateFault : FaultWithMessage
    {
        [DataMember]
        public Guid ComponentId { get; set; }

        [DataMember]
        public ComponentState CurrentState { get; set; }

        [DataMember]
        public String Details { get; set; }
    }
}
