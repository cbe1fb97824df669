/*
 * Low-priority work item that registers manual demands through LicenseDemandFactory from the
 * RegisterDemandsInfo it carries, skipping registration when that info is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class RegisterManualDemandWorkItem : ObjectWorkItem
   {
      private RegisterDemandsInfo _info;

      /// <summary>
      /// Both constructors set Low priority, so an item built empty and filled later through Info
      /// runs at the same priority.
      /// </summary>
      public RegisterManualDemandWorkItem()
      {
         Priority = WorkItemPriority.Low;
      }

      public RegisterManualDemandWorkItem(RegisterDemandsInfo info)
      {
         Priority = WorkItemPriority.Low;
         _info = info;
      }

      public RegisterDemandsInfo Info
      {
         get { return _info; }
         set { _info = value; }
      }


      protected override void PerformWork()
      {
         // Checked at run time, so Info can be assigned after construction; if it is still null
         // nothing is registered.
         if (Info != null)
         {
            LicenseDemandFactory.RegisterManualDemands(Info);
         }
      }
   }
}
