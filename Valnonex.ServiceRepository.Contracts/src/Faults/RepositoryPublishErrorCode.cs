/*
 * Data contract error codes for publishing; NotSpecified is 0 and therefore the default.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public enum RepositoryPublishErrorCode
    {
        [EnumMember]
        NotSpecified,
        [EnumMember]
        AgentNotStarted
    }
}
