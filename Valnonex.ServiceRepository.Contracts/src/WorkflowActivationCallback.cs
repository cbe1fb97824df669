/*
 * Identifies a workflow activation callback by workflow name, instance id, bookmark name and
 * process id. It is serialized under its own workflow activation namespace.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.ServiceRepository.Contracts
{
    [DataContract(Namespace = "http://services.example/Services/WorkflowActivation/v1/")]
    public class WorkflowActivationCallback : IWorkflowActivationCallback
    {
        [DataMember]
        public String WorkflowName { get; set; }

        [DataMember]
        public Guid InstanceId { get; set; }

        [DataMember]
        public String BookmarkName { get; set; }

        [DataMember]
        public Guid ProcessId { get; set; }
    }
}
