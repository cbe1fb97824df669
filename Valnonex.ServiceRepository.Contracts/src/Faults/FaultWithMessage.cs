/*
 * The base of every fault contract here, supplying a message string and a code string.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class FaultWithMessage
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Code { get; set; }
    }
}
