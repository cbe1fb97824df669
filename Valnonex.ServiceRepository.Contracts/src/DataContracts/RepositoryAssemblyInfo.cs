using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class RepositoryAssemblyInfo : AssemblyInfo
    {
        [DataMember]
        public Guid Id { get; set; }
    }
}
