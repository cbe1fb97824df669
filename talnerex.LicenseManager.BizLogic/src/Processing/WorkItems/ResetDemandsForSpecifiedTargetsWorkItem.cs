/*
 * Low-priority work item holding an array of target ids and asking the shared LicenseDemandManager
 * to reset demands for those targets when executed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ResetDemandsForSpecifiedTargetsWorkItem : ObjectWorkItem
    {
        public Guid[] TargetObjIds { get; set; }

        public ResetDemandsForSpecifiedTargetsWorkItem(Guid[] targetObjIds)
        {
            Priority = WorkItemPriority.Low;
            TargetObjIds = targetObjIds;
        }

        protected override void PerformWork()
        {
            // A null array is skipped, while an empty array is still passed on to the manager.
            if (TargetObjIds != null)
            {
                LicenseDemandManager.Instance.ResetDemandsForSpecifiedTargets(TargetObjIds);
            }
        }
    }
}
