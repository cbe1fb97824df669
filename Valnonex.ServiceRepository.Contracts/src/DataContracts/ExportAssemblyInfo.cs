using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ExportAssemblyInfo : RepositoryAssemblyInfo
    {
        [DataMember]
        public Guid[] DependsOn { get; set; }
    }
}
