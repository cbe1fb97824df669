/*
 * Filters a component search by component type, by name and by the IsNotHidden flag.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ComponentSearchCreteria
    {
        [DataMember]
        public ComponentType Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsNotHidden { get; set; }
    }
}
