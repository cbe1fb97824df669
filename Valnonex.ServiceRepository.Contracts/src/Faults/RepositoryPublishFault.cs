using Valnonex.ServiceRepository.Contracts.DataContracts;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// ErrorCode is transmitted as a DataMember.
    /// </summary>
    [DataContract]
    public class RepositoryPublishFault : FaultWithMessage
    {       
        [DataMember]
        public RepositoryPublishErrorCode ErrorCode { get; set; }       
    }
}
