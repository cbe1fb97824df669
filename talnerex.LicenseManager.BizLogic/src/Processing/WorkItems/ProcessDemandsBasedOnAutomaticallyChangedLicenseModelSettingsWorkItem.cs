/*
 * Stateless work item that calls the shared LicenseModelRecovery instance to reset demands
 * affected by activated license model setting changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettingsWorkItem : ObjectWorkItem
   {
      protected override void PerformWork()
      {
         LicenseModelRecovery.Instance.ResetDemandsWhenChangeLicenseModelSettingsActivated();
      }
   }
}
