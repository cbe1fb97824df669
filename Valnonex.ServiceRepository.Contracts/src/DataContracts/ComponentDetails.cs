/*
 * Holds a component's descriptive fields: name, title, description, icon and category id. The
 * binary registration contract builds on this class.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ComponentDetails
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public Guid CategoryId { get; set; }
    }
}
