/*
 * Internal low-priority work item that defers a device-based demand action: it captures the
 * inventory event arguments and action, then passes them to the shared DeviceBaseDemandsManager
 * when executed.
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
   internal class DeviceBaseDemandsManagerWorkItem : ObjectWorkItem
   {
      private readonly InventoryEventArgs _args;
      private readonly DemandAction _action;

      /// <summary>
      /// Arguments are stored by reference, so PerformAction sees their state at execution time
      /// rather than at queuing.
      /// </summary>
      public DeviceBaseDemandsManagerWorkItem(InventoryEventArgs args, DemandAction action)
      {
         Priority = WorkItemPriority.Low;
         _args = args;
         _action = action;
      }

      protected override void PerformWork()
      {
         DeviceBaseDemandsManager.Instance.PerformAction(_action, _args);
      }
   }
}
