/*
 * Names a component dependency by assembly and type. Its properties carry no DataMember attribute,
 * so the data contract serializer skips them.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ComponentDependency
    {
        public string Name { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
    }
}
