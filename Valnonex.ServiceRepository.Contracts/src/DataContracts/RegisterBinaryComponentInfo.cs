/*
 * Registers a binary component. It adds a component type, the id of the assembly holding the
 * implementation and the implementation type name to the component details.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class RegisterBinaryComponentInfo : ComponentDetails
    {
        [DataMember]
        public ComponentType Type { get; set; }

        [DataMember]
        public Guid ImplementationAssemblyId { get; set; }

        [DataMember]
        public String ImplementationType { get; set; }
    }
}
