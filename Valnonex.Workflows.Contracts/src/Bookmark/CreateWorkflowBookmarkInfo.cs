/*
 * Carries what is needed to create a bookmark for a workflow process instance;
 * IBookmarkRepository.Create takes it and returns a Guid.
 */
using System;

namespace Valnonex.Workflows.Contracts.Bookmark
{
    public class CreateWorkflowBookmarkInfo
    {
        public Guid Key { get; set; }

        public Guid WorkflowProcessInstanceId { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public Guid ExternalObjectId { get; set; }

        public string SchemaType { get; set; }

        public string ExternalSystemUrl { get; set; }
    }
}
