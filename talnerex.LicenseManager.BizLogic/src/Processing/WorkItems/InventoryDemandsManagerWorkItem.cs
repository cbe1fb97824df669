/*
 * Low-priority work item that applies a demand action to inventory demands through the shared
 * InventoryDemandsManager, and when the action includes removal also asks RecoveryObjectsManager
 * to remove invalid demands afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.Processes;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InventoryDemandsManagerWorkItem : ObjectWorkItem
    {
        private readonly InventoryEventArgs _args;
        private readonly DemandAction _action;

        public InventoryDemandsManagerWorkItem(InventoryEventArgs args, DemandAction action)
        {
            Priority = WorkItemPriority.Low;
            _args = args;
            _action = action;
        }

        protected override void PerformWork()
        {
            InventoryDemandsManager.Instance.PerformAction(_action, _args);
            // DemandAction is tested as a flag set: the cleanup runs whenever the Remove bit is
            // present, also when combined with other flags, and not otherwise.
            if ((_action & DemandAction.Remove) == DemandAction.Remove)
            {
                RecoveryObjectsManager.Instance.RemoveInvalidDemands();
            }
        }
    }
}
