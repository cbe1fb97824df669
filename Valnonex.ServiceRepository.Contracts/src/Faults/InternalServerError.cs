/*
 * A fault that adds nothing to the inherited message and code.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class InternalServerError : FaultWithMessage
    {
    
    }
}
