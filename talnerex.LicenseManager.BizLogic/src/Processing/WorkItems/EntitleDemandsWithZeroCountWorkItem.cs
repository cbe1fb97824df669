/*
 * Work item that moves every demand whose count is zero and whose state is Querying to Entitled
 * with reason CountIsZero. It first fetches the ids of matching demands from the repository, then
 * sets the state one demand at a time through the shared StateManager; any exception is logged
 * with the item type and rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
   [Serializable]
   [ExcludeFromCodeCoverage]
   public class EntitleDemandsWithZeroCountWorkItem : ObjectWorkItem
   {
      protected override void PerformWork()
      {
         LogHelper.LogDebug($"Run {nameof(EntitleDemandsWithZeroCountWorkItem)}.");
         try
         {
            // Demands with a non-zero count or in any state other than Querying are excluded by
            // this filter; only ObjectId is requested because the loop needs nothing else.
            var filter = $"[Count] = 0 and T(LCMLicenseDemandClassState).State = {(int)LicenseDemandState.Querying}";
            var zeroCountDemands = LicenseDemandRepository.GetDemands("[Expression-ObjectId] as ObjectId", filter);
            foreach (var demand in zeroCountDemands)
            {
               // One call per demand using the demand type id, so an exception partway stops the
               // loop and leaves the remaining demands untouched by this run.
               StateManager.Instance.SetState<LicenseDemandState, LicenseDemandStateReason>(
                                                                                            DataSchemaHelper.LCMLicenseDemandTypeId,
                                                                                            demand.ObjectId,
                                                                                            LicenseDemandState.Entitled,
                                                                                            LicenseDemandStateReason.CountIsZero);
            }
         }
         catch (Exception ex)
         {
            LogHelper.LogError($"Exception occurred in {typeof(EntitleDemandsWithZeroCountWorkItem)}.", ex);
            // A bare throw keeps the original stack trace and lets the caller see the failure
            // after it is logged.
            throw;
         }
      }
   }
}
