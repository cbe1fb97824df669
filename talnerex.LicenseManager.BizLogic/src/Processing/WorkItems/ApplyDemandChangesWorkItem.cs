/*
 * Serializable work item that carries a set of object changes and a reinitialization flag. When
 * executed, it passes them to LicenseDemandManager.ApplyChanges, and it does nothing if Changes is
 * null. Both properties are public setters, so they can be replaced after construction and before
 * the item runs.
 */
namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    using System;
    using Valnonex.WorkProcess.Core.Persistance;
    using talnerex.LicenseManager.BizLogic.Common.DataContracts;
    using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
    using Valnonex.WorkProcess.Core.Processing;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ApplyDemandChangesWorkItem : ObjectWorkItem
    {
        public ObjectChanges Changes { get; set; }
        public bool ForceReinit { get; set; }    

        public ApplyDemandChangesWorkItem(ObjectChanges changes, bool forceReinit)
        {
            Priority = WorkItemPriority.Normal;
            Changes = changes;
            ForceReinit = forceReinit;
        }

        protected override void PerformWork()
        {
            if (Changes != null)
            {
                LicenseDemandManager.Instance.ApplyChanges(Changes, ForceReinit);
            }
        }
    }
}
