/*
 * Runs a sequence by id on an input file and arguments, reporting through a callback.
 */
using System;
using System.Activities;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface IGdieWorkflowAsyncManager
    {
        void ExecuteGdieSequence(Guid sequenceId, string inputFile, WorkflowArgument[] args, WorkflowActivationCallback callback);
    }
}
