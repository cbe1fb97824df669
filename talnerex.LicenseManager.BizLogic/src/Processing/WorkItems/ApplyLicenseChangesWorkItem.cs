/*
 * Serializable work item holding object changes and a reinitialization flag for licenses. Running
 * it forwards both to LicenseManager.ApplyChanges, and a null Changes makes it a no-op. The
 * settable properties can be changed any time before execution.
 */
namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    using System;
    using Valnonex.WorkProcess.Core.Persistance;
    using talnerex.LicenseManager.BizLogic.Common.DataContracts;
    using talnerex.LicenseManager.BizLogic.Components.License;
    using Valnonex.WorkProcess.Core.Processing;
    using System.Diagnostics.CodeAnalysis;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ApplyLicenseChangesWorkItem : ObjectWorkItem
    {
        public ObjectChanges Changes { get; set; }
        public bool ForceReinit { get; set; }

        public ApplyLicenseChangesWorkItem(ObjectChanges changes, bool forceReinit)
        {
            Priority = WorkItemPriority.Normal;
            Changes = changes;
            ForceReinit = forceReinit;
        }

        protected override void PerformWork()
        {
            if (Changes != null)
            {
                LicenseManager.Instance.ApplyChanges(Changes, ForceReinit);
            }
        }
    }
}
