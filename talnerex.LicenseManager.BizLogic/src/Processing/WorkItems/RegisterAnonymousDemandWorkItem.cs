/*
 * Work item that registers an anonymous demand through LicenseDemandFactory using the
 * RegisterDemandsInfo it carries, and does nothing when no info is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class RegisterAnonymousDemandWorkItem : ObjectWorkItem
   {
      private RegisterDemandsInfo _info;

      /// <summary>
      /// Leaves Info null and, unlike RegisterManualDemandWorkItem, sets no priority, so the base
      /// default applies.
      /// </summary>
      public RegisterAnonymousDemandWorkItem()
      {
      }

      public RegisterAnonymousDemandWorkItem(RegisterDemandsInfo info)
      {
         _info = info;
      }

      public RegisterDemandsInfo Info
      {
         get { return _info; }
         set { _info = value; }
      }

      protected override void PerformWork()
      {
         // A null Info makes the item finish without registering anything.
         if (Info != null)
         {
            LicenseDemandFactory.RegisterAnonymousDemand(Info);
         }
      }
   }
}
