/*
 * Describes an action on an object. It carries the CI and ID guids, the creation time, the acting
 * user's guid and a data form guid. The compliance rule context extends this class.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ObjectActionContext
    {
        [DataMember]
        public Guid CI { get; set; }

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public Guid User { get; set; }

        [DataMember]
        public Guid DataForm { get; set; }
    }
}
