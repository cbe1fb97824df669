/*
 * Outcome of a finished process: instance, result, process id, time, detail text and outputs keyed
 * by name.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Workflows.Contracts.Process
{
    public class UpdateProcessEndInfo
    {
        public Guid WorklowInstanceId { get; set; }

        public WorkflowProcessResult Result { get; set; }

        public Guid ProcessId { get; set; }

        public DateTime EventTime { get; set; }

        public string Details { get; set; }

        public IDictionary<string, object> Outputs { get; set; }
    }
}
