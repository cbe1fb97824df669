/*
 * Low-priority work item that wraps a RuleDemandsManagerWork descriptor built from rule demand
 * event arguments and a demand action, and runs it when executed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RuleDemandsManagerWorkItem : ObjectWorkItem
    {
        private readonly RuleDemandsManagerWork _work;

        public RuleDemandsManagerWorkItem(RuleDemandsEventArgs args, DemandAction action)
        {
            Priority = WorkItemPriority.Low;
            _work = new RuleDemandsManagerWork(args, action);
        }

        /// <summary>
        /// Builds the event arguments from Guid.Empty and otherwise behaves like the two-argument
        /// constructor, including Low priority.
        /// </summary>
        public RuleDemandsManagerWorkItem(DemandAction action) : this(new RuleDemandsEventArgs(Guid.Empty), action)
        {
        }

        protected override void PerformWork()
        {
            // Any exception from the descriptor propagates out of PerformWork unhandled.
            _work.Perform();
        }
    }
}
