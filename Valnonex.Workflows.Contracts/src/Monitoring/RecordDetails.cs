/*
 * One tracking event of a workflow instance: time, record number, event type, state, activity,
 * fault data and captured variables. MarshalByRefObject lets it cross application domains by
 * reference.
 */
using System;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class RecordDetails : MarshalByRefObject
    {
        public DateTime TimeCreated { get; set; }

        public long RecordNumber { get; set; }

        public EventType EventType { get; set; }

        public State State { get; set; }

        public string ActivityName { get; set; }

        public string ActivityId { get; set; }

        public string FaultSrcId { get; set; }

        public string Exception { get; set; }

        public string Fault { get; set; }

        public Variable[] Variables { get; set; }
    }
}
