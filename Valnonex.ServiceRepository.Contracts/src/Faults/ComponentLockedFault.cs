/*
 * A fault that names a user by id and by name, in addition to the inherited message and code.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class ComponentLockedFault : FaultWithMessage
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }
    }
}
