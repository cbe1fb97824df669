/*
 * Returns the worker compatibility entries produced when an execution engine is set.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class SetExecutionEngineResult
    {      
        [DataMember]
        public XamlComponentWorkerCompatibility[] WorkersCompatibilities { get; set; }
    }
}
