using System;
using System.Runtime.Serialization;
using Valnonex.Workflows.Contracts;

namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// A named input value passed to a workflow; Value may hold any serializable object.
    /// </summary>
    [DataContract(Namespace = "http://services.example/Services/WorkflowActivation/v1/")]
    public class WorkflowArgument : IWorkflowArgument
    {
        public WorkflowArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}
