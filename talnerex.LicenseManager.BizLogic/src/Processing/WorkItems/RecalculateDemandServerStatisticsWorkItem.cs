/*
 * Low-priority work item carrying a license model id and a demand id, which it passes to a
 * stored-procedure helper to recalculate statistics for that demand when executed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RecalculateDemandServerStatisticsWorkItem : ObjectWorkItem
    {
        public Guid LicenseModelId { get; set; }
        public Guid DemandObjId { get; set; }

        public RecalculateDemandServerStatisticsWorkItem(Guid licenseModelId, Guid demandObjId)
        {
            Priority = WorkItemPriority.Low;
            LicenseModelId = licenseModelId;
            DemandObjId = demandObjId;
        }

        protected override void PerformWork()
        {
            // Both ids are read from the public properties at run time, so values changed after
            // construction are the ones used.
            StoredProcedureDbHelper.RecalculateDemandStatistics(LicenseModelId, DemandObjId);
        }
    }
}
