/*
 * Carries what is needed to create a bookmark on a workflow process instance. This is a key, a
 * summary and a description, plus an external object's id, its schema type and a system URL.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class CreateWorkflowBookmarkInfo
    {
        [DataMember]
        public Guid Key { get; set; }

        [DataMember]
        public Guid WorkflowProcessInstanceId { get; set; }

        [DataMember]
        public String Summary { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public Guid ExternalObjectId { get; set; }

        [DataMember]
        public String SchemaType { get; set; }

        [DataMember]
        public String ExternalSystemUrl { get; set; }
    }
}
