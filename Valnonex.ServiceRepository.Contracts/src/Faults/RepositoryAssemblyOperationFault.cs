using Valnonex.ServiceRepository.Contracts.DataContracts;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// ErrorCode is a DataMember, so it is transmitted.
    /// </summary>
    [DataContract]
    public class RepositoryAssemblyOperationFault : FaultWithMessage
    {       
        [DataMember]
        public RepositoryAssemblyOperationErrorCode ErrorCode { get; set; }       
    }
}
