using Valnonex.ServiceRepository.Contracts.DataContracts;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// ErrorCode has no DataMember, so it is not transmitted.
    /// </summary>
    [DataContract]
    public class RepositoryAssemblyOperationFault : FaultWithMessage
    {       
        public RepositoryAssemblyOperationErrorCode ErrorCode { get; set; }       
    }
}
