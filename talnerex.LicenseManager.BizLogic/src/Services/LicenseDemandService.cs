using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Repository;
using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Services
{
    [ExcludeFromCodeCoverage]
    public class LicenseDemandService : ILicenseDemand
    {
        #region CommonInterface

        public bool IsReinitRequired(ObjectChanges changes)
        {
            return LicenseDemandManager.Instance.IsReinitRequired(changes);
        }

        public void ApplyChanges(ObjectChanges changes, bool reinitFlag)
        {
            LicenseDemandManager.Instance.ApplyChanges(changes, reinitFlag);
        }

        public void ApplyChangesAsync(ObjectChanges changes, bool reinitFlag)
        {
            LicenseDemandManager.Instance.ApplyChangesAsync(changes, reinitFlag);
        }

        #endregion CommonInterface

        public void RegisterAnonymousDemand(RegisterDemandsInfo registerDemandsInfo)
        {
            // Asynchronous registration; the method returns before any demand exists.
            LicenseDemandManager.Instance.RegisterAnonymousDemandAsync(registerDemandsInfo);
        }

        public void RegisterManualDemands(RegisterDemandsInfo registerDemandsInfo)
        {
            // Asynchronous as well; callers cannot rely on the demands being visible on return.
            LicenseDemandManager.Instance.RegisterManualDemandAsync(registerDemandsInfo);
        }

        public void ApproveDemands(Guid[] demandId, string comment = null)
        {
            LicenseDemandManager.Instance.ApproveDemands(demandId, comment);
        }

        public Guid CreateDemand(LicenseDemandInfo demand)
        {
            return LicenseDemandManager.Instance.CreateDemand(demand);
        }

        public void DenyDemands(Guid[] demandId, string comment = null)
        {
            LicenseDemandManager.Instance.DenyDemands(demandId, comment);
        }

        /// <summary>
        /// Read straight from the repository, not through the manager.
        /// </summary>
        public Guid GetLicenseModel(Guid demandId)
        {
            return LicenseDemandRepository.GetLicenseModel(demandId);
        }

        public void SetLicenseModel(Guid[] demandId, Guid licenseModel)
        {
            // Goes through the editor as a manual setting, not through LicenseDemandManager.
            LicenseDemandEditor.SetLicenseModelManually(demandId, licenseModel);
        }

        public void IgnoreDemands(Guid[] demandId, IgnoreDemandsInfo ignoreDemandsInfo)
        {
            LicenseDemandManager.Instance.IgnoreDemands(demandId, ignoreDemandsInfo);
        }

        public void ResetDemands(Guid[] demandId, string comment = null)
        {
            // Maps onto the qualification reset in the manager.
            LicenseDemandManager.Instance.ResetDemandsQualification(demandId, comment);
        }

        public void SetSoftware(Guid[] demandObjIds, Guid softwareId, Guid overwriteLicenseModel)
        {
            LicenseDemandManager.Instance.SetSoftwareManually(demandObjIds, softwareId, overwriteLicenseModel);
        }

        public Guid GetSoftware(Guid demandId)
        {
            return LicenseDemandRepository.GetSoftware(demandId);
        }

        public void ResetIgnoredDemands(Guid[] demandObjIds, bool preventConsolidation, string reason)
        {
            LicenseDemandManager.Instance.ResetIgnoredDemands(demandObjIds, preventConsolidation, reason);
        }

        public bool ValidateDemandsQualification(Guid[] demandObjIds, string expression)
        {
            return LicenseDemandManager.Instance.ValidateQualification(demandObjIds, expression);
        }

        public IgnoreDemandsInfo GetIgnoreDemandInfo(Guid demandObjId)
        {
            return LicenseDemandManager.Instance.GetIgnoreDemandInfo(demandObjId);
        }

        public void SetCount(Guid[] demandObjIds, int newCount)
        {
            LicenseDemandManager.Instance.SetCount(demandObjIds, newCount);
        }

        /// <summary>
        /// This service should be used only on the ADS1 tenant (HubService) using SPS MT API.
        /// This service doesn't recalculate demands (data query recoveries demands) beacause queries can be missing for non-HUB ad.
        /// </summary>
        public void RelocateTargets(Guid[] targetObjIds)
        {
            // A new manager is built per call for the given targets; it runs synchronously.
            var multiTenancyTargetDemandManager = new MultiTenancyTargetDemandManager(targetObjIds);
            multiTenancyTargetDemandManager.RelocateDemands();
        }

        /// <summary>
        /// This service should be used only on the ADS1 tenant (HubService) using SPS MT API.
        /// This service doesn't recalculate demands (data query recoveries demands) beacause queries can be missing for non-HUB ad.
        /// </summary>
        public void RelocateTargetsAsync(Guid[] targetObjIds)
        {
            // Same relocation run in the background; errors show up there, not to the caller.
            ProcessHelper.ActivateProcessAsync(delegate { RelocateTargets(targetObjIds); });
        }
      
        public void ResetDemandsForSpecifiedTargets(Guid[] targetObjIds)
        {
            // Asynchronous despite the name; returns before the reset is done.
            LicenseDemandManager.Instance.ResetDemandsForSpecifiedTargetsAsync(targetObjIds);
        }

        /// <summary>
        /// This service should be used only on the ADS1 tenant (HubService) using SPS MT API.
        /// This service doesn't process installations demand because it calls relocate service on the ADT context
        /// which has limited query and mt support. The installations must be processed afterwards.
        /// </summary>
        public void RelocateInstallations(Guid[] installationObjIds)
        {
            // Synchronous; installation demands still need separate processing afterwards.
            var multiTenancyInstallationDemandManager = new MultiTenancyInstallationDemandManager(installationObjIds);
            multiTenancyInstallationDemandManager.RelocateDemands();
        }

        /// <summary>
        /// This service should be used only if the demand has been imported from another AD and it needs to be processed locally.
        /// </summary>
        public void ActivateUnqualifiedDemands()
        {
            LicenseDemandManager.Instance.ActivateUnqualifiedDemands();
        }

        /// <summary>
        /// Always reports the certificate as valid.
        /// </summary>
        public bool IsOracleCertificateValid() => true;

        public void ProcessOracleInventory()
        {
            LicenseDemandManager.Instance.ProcessOracleInventoryAsync();
        }

        public void ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettings()
        {
            // Demands (LicenseDemand.LicenseModel) that have restrictions in conflict with changed LicenseModel.LicenseModelSettings will be set to Unqualified
            LicenseDemandManager.Instance.ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettingsAsync();
        }

        public void RemoveInvalidDemandsAsync()
        {
            // Runs in the background; the caller gets no result or error.
            ProcessHelper.ActivateProcessAsync(delegate { RecoveryObjectsManager.Instance.RemoveInvalidDemands(); });
        }

        public void DeleteDemandsAsync(Guid[] demandObjIds)
        {
            ProcessHelper.ActivateProcessAsync(delegate
            {
                // Deletes first, then post-processes, so the follow-up sees the demands already
                // removed.
                LicenseDemandManager.Instance.RemoveDemands(DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));
                RecoveryObjectsManager.Instance.PostProcessDeletedDemands();
            });
        }

        public void CleanupDeletedTargetsAsync()
        {
            // Background run; targets are handled after the call has returned.
            ProcessHelper.ActivateProcessAsync(() => { LicenseDemandManager.Instance.StartPostProcessDeletedTargets(); });
        }
    }
}
