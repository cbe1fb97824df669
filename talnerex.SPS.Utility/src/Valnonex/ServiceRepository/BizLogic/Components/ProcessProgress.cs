using System;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;

namespace Valnonex.ServiceRepository.BizLogic.Components
{
    /// <summary>
    /// Turns the tracked progress steps of a workflow process into the progress chain the portal
    /// shows.
    /// </summary>
    public static class ProcessProgress
    {
        /// <summary>
        /// One chain item per tracked step, in tracking order: its name as title, the status text
        /// for its state (completed / in progress / pending) and its summary; running steps are
        /// the active ones.
        /// </summary>
        public static ProgressChainItem[] BuildProgressChainForProcess(ProcessTrackingInfo processInfo, string completedText, string pendingText, string inProgressText)
        {
            if (processInfo == null)
                throw new ArgumentNullException(nameof(processInfo));
            if (processInfo.ProgressSteps == null)
                return new ProgressChainItem[0];

            return processInfo.ProgressSteps.Where(step => step != null).Select(step =>
            {
                bool running = IsRunning(step.State);
                return new ProgressChainItem
                {
                    Title = step.Name,
                    Text1 = step.State == ProcessTrackingState.Completed ? completedText : running ? inProgressText : pendingText,
                    Text2 = step.Summary,
                    CreatedDate = step.Start == default(DateTime) ? (DateTime?)null : step.Start,
                    IsActiveStep = running
                };
            }).ToArray();
        }

        private const string VisualizationStepPickup = "SVCWorkflowPickupVisualizationStep";

        /// <summary>
        /// The visualization steps (pickup SVCWorkflowPickupVisualizationStep) a process runs
        /// through, in step order; the given step is one of them. The pickup holds one group.
        /// </summary>
        public static ProcessVisualizationStep[] GetVisualizationGroupSteps(int step)
        {
            return LoadSteps();
        }

        /// <summary>
        /// The visualization steps of the workflow version the given workflow step (a row of the
        /// same pickup) belongs to, in step order; steps named by their id, not numbered, so callers
        /// match tasks by WorkflowStep.
        /// </summary>
        public static WorkflowVisualStepInfo[] GetWorkflowVersionSteps(Guid workflowStep)
        {
            return LoadSteps().Select(s => new WorkflowVisualStepInfo { Id = s.Id, Name = s.Name, Image = s.Image }).ToArray();
        }

        private static ProcessVisualizationStep[] LoadSteps()
        {
            var request = new FragmentRequestBase(VisualizationStepPickup, ColumnSelectOption.Custom, "ID, Value, DisplayString");
            request.Load();
            return request.DataSet.Tables[0].Rows.Cast<DataRow>()
                .Select(row => new ProcessVisualizationStep
                {
                    Id = ConvertHelper.ParseGuid(row["ID"], Guid.Empty),
                    Name = row["DisplayString"] as string,
                    PickupValue = ConvertHelper.ParseInt(row["Value"], 0)
                })
                .OrderBy(s => s.PickupValue)
                .ToArray();
        }

        private static bool IsRunning(ProcessTrackingState state)
        {
            return state == ProcessTrackingState.Active || state == ProcessTrackingState.Executing
                || state == ProcessTrackingState.Queued || state == ProcessTrackingState.Suspended;
        }
    }
}
