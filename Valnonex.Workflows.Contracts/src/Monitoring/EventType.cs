/*
 * Kinds of tracking records held in RecordDetails; Undefined is zero, so an unset EventType reads
 * as Undefined.
 */
namespace Valnonex.Workflows.Contracts.Monitoring
{
    public enum EventType
    {
        Undefined = +0,

        WorkflowInstanceRecord = 100,

        ActivityStateRecord = 103,

        BookmarkResumptionRecord = 107,

        WorkflowInstanceUnhandledExceptionRecord = 108,

        WorkflowInstanceSuspendedRecord = 109,

        WorkflowInstanceTerminatedRecord = 110,

        WorkflowInstanceAbortedRecord = 111,
    }
}
