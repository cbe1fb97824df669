using System;
using System.Linq;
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

        private static bool IsRunning(ProcessTrackingState state)
        {
            return state == ProcessTrackingState.Active || state == ProcessTrackingState.Executing
                || state == ProcessTrackingState.Queued || state == ProcessTrackingState.Suspended;
        }
    }
}
