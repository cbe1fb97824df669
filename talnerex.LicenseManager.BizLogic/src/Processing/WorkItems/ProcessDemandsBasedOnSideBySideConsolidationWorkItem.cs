/*
 * Low-priority work item that, for one software id, runs two resets on the shared
 * RecoveryObjectsManager: first demands with invalid downgrade consolidation, then demands that
 * can be consolidated by downgrades.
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
   public class ProcessDemandsBasedOnSideBySideConsolidationWorkItem : ObjectWorkItem
   {
      public Guid SoftwareObjId { get; set; }

      public ProcessDemandsBasedOnSideBySideConsolidationWorkItem(Guid softwareObjId)
      {
         Priority = WorkItemPriority.Low;
         SoftwareObjId = softwareObjId;
      }

      protected override void PerformWork()
      {
         // The two calls run in this order on the same id; if the first throws, the second does
         // not run.
         RecoveryObjectsManager.Instance.ResetInvalidConsolidatedByDowngradesDemands(SoftwareObjId);
         RecoveryObjectsManager.Instance.ResetDemandsThatCanBeConsolidatedByDowngrades(SoftwareObjId);
      }
   }
}
