/*
 * Describes a binary component. It adds the implementing assembly, the implementation type name,
 * an integer ExecuteOnServer value and a worker-compatibility flag to the shared component record.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class BinaryComponentInfo : ComponentInfo
    {
        [DataMember]
        public RepositoryAssembly Assembly { get; set; }

        [DataMember]
        public string ImplementationType { get; set; }

        [DataMember]
        public int ExecuteOnServer { get; set; }

        [DataMember]
        public bool WorkerCompatible { get; set; }
    }
}
