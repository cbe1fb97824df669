/*
 * Data recorded when a workflow process starts, passed to IWorkflowProcessManager.ProcessStart.
 * Related objects and input arguments use custom JSON converters, so their interface-typed arrays
 * are read back as concrete objects.
 */
using System;
using Valnonex.Workflows.Contracts.Data;
using Newtonsoft.Json;

namespace Valnonex.Workflows.Contracts.Process
{
    public class CommonProcessRecord
    {
        public Guid ProcessId { get; set; }

        public string Name { get; set; }

        public Guid WorkflowId { get; set; }

        [JsonConverter(typeof(ObjectReferenceConverter))]
        public IObjectReference[] RelatedObjects { get; set; }

        [JsonConverter(typeof(ArgumentsJsonConverter))]
        public IWorkflowArgument[] InputArguments { get; set; }

        public Guid ParentProcessId { get; set; }

        public string ParentBookmarkName { get; set; }

        public DateTime EventTime { get; set; }

        public WorkflowEngine Engine { get; set; }
    }
}
