/*
 * Describes a stored repository component. It covers identity, display text, icon and icon URI,
 * category, records of its creation and its lock, state and type. The binary component contract
 * extends it.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ComponentInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public string IconUri { get; set; }

        [DataMember]
        public RepositoryCategory Category { get; set; }

        [DataMember]
        public ChangeInfo Created { get; set; }

        [DataMember]
        public ComponentState State { get; set; }

        [DataMember]
        public ComponentType Type { get; set; }

        /// <summary>
        /// Lock reuses ChangeInfo, so it carries a user and a date in the same way as Created.
        /// </summary>
        [DataMember]
        public ChangeInfo Lock { get; set; }

        /// <summary>
        /// System and Hidden travel as integers, not booleans, in the serialized contract.
        /// </summary>
        [DataMember]
        public int System { get; set; }

        [DataMember]
        public int Hidden { get; set; }

    }
}
