using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    /// <summary>
    /// A fault that adds nothing to the inherited message and code.
    /// </summary>
    [DataContract]
    public class InvalidComponentTypeFault : FaultWithMessage
    {
       
    }
}
