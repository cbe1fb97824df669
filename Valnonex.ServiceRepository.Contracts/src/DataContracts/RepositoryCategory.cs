/*
 * Describes a repository category with its id, name, icon, icon URI and description. Parent is a
 * Guid, so a parent category is referred to by id rather than embedded.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class RepositoryCategory
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public String IconUri { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public Guid Parent { get; set; }
    }
}
