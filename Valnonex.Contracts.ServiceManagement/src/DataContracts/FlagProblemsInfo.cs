/*
 * Serializable request about one problem object: a comment and a flag saying whether it is a known
 * error.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class FlagProblemsInfo
    {
        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public bool KnownError { get; set; }
    }
}
