/*
 * Low-priority work item that keeps an inventory event's arguments and a demand action from
 * construction and, when run, hands both to PerformAction on the shared
 * CloudSubscriptionDemandsManager instance.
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
   public class CloudSubscriptionDemandsManagerWorkItem : ObjectWorkItem
   {
      /// <summary>
      /// Both fields are readonly, so the item always runs with the arguments and action given to
      /// its constructor.
      /// </summary>
      private readonly InventoryEventArgs _args;
      private readonly DemandAction _action;

      public CloudSubscriptionDemandsManagerWorkItem(InventoryEventArgs args, DemandAction action)
      {
         Priority = WorkItemPriority.Low;
         _args = args;
         _action = action;
      }

      protected override void PerformWork()
      {
         CloudSubscriptionDemandsManager.Instance.PerformAction(_action, _args);
      }
   }
}
