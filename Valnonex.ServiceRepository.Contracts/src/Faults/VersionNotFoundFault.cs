/*
 * A fault that identifies a version by component id and version id, in addition to the inherited
 * message and code.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
         [DataContract]
         public class VersionNotFoundFault : FaultWithMessage
         {
            [DataMember]
            public Guid ComponentId { get; set; }

            [DataMember]
            public Guid VersionId { get; set; }
         }
}
