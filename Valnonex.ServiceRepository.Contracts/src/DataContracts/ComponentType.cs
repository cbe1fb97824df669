/*
 * Flags enum of component kinds with one bit each, so kinds can combine; for example Workflow |
 * WorkflowTemplate = 4 + 16 = 20.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [Flags]
    public enum ComponentType
    {
        WorkflowActivity = 1,
        WorkflowComponentTemplate = 2,
        Workflow = 4,
        WorkflowComponent = 8,
        WorkflowTemplate = 16
    }
}
