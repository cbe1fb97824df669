/*
 * A fault that identifies a component version by component id and version id, with a details
 * string.
 */
using Valnonex.ServiceRepository.Contracts.DataContracts;
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class VersionInInvalidStateFault : FaultWithMessage
    {
        [DataMember]
        public Guid ComponentId { get; set; }

        [DataMember]
        public Guid VersionId { get; set; }

        /// <summary>
        /// This uses ComponentVersionState, not the component-level ComponentState used by
        /// ComponentInInvalidStateFault.
        /// </summary>
        [DataMember]
        public ComponentVersionState CurrentState { get; set; }

        [DataMember]
        public String Details { get; set; }
    }
}
