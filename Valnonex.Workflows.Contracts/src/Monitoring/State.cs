/*
 * Lifecycle states in tracking records; Undefined is zero, the default of an unset field.
 */
namespace Valnonex.Workflows.Contracts.Monitoring
{
    public enum State
    {
        Undefined = +0,

        Closed = 1,

        Completed = 2,

        Deleted = 3,

        Executing = 4,

        Idle = 5,

        Persisted = 6,

        Resumed = 7,

        Started = 8,

        Unloaded = 9,
    }
}
