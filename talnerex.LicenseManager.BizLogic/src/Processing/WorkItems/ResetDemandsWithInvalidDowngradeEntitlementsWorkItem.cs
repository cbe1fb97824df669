/*
 * Low-priority work item that, for one software id, asks the shared RecoveryObjectsManager to
 * reset demands with invalid downgrade entitlements.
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
   public class ResetDemandsWithInvalidDowngradeEntitlementsWorkItem : ObjectWorkItem
   {
      public Guid SoftwareObjId { get; set; }

      public ResetDemandsWithInvalidDowngradeEntitlementsWorkItem(Guid softwareObjId)
      {
         Priority = WorkItemPriority.Low;
         SoftwareObjId = softwareObjId;
      }

      protected override void PerformWork()
      {
         // The id is read from the settable property at run time, not fixed at construction.
         RecoveryObjectsManager.Instance.ResetDemandsWithInvalidDowngradeEntitlements(SoftwareObjId);
      }
   }
}
