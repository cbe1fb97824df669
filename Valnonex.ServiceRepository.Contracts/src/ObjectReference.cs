using Valnonex.Workflows.Contracts;
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// TypeId, ObjectId and Type are required, so deserialization fails when any is absent.
    /// </summary>
    [DataContract(Namespace = "http://services.example/Services/ProcessActivation/v1/")]
    [KnownType( typeof( Guid[] ) )]
    public class ObjectReference : Valnonex.Workflows.Contracts.IObjectReference
    {
        [DataMember(IsRequired = true)]
        public Guid TypeId { get; set; }

        [DataMember(IsRequired = true)]
        public Guid ObjectId { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember(IsRequired = true)]
        public int Type { get; set; }

        /// <summary>
        /// Values of Type: Reference, a related object of the data layer (the same kind as ObjectReferenceType.SPS).
        /// </summary>
        public static class ReferenceType
        {
            public const int Reference = ObjectReferenceType.SPS;
        }
    }
}
