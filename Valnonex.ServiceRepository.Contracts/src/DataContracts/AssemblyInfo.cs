using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [Serializable]
    [DataContract]
    public class AssemblyInfo
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Version { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public String ProductName { get; set; }
    }
}
