/*
 * Extends the inherited fault message and code with an error type and error details, both as
 * strings.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class RestErrorData : FaultWithMessage
    {      
        [DataMember]
        public string Type { get; set; }
      
        [DataMember]
        public string Details { get; set; }
    }   
}
