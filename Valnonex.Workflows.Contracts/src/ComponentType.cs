/*
 * Flags enum of component kinds; each value is a separate bit, so kinds combine with bitwise OR.
 */
using System;

namespace Valnonex.Workflows.Contracts
{
    [Flags]
    public enum ComponentType
    {
        WorkflowActivity = 1,
        WorkflowComponentTemplate = 2,
        Workflow = 4,
        WorkflowComponent = 8,
        WorkflowTemplate = 16,
    }
}
