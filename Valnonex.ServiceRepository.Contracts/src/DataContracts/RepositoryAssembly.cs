/*
 * References an assembly stored in the repository by name, id and URI. Binary component records
 * embed this reference.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class RepositoryAssembly
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public String Uri { get; set; }
    }
}
