/*
 * Exposes the ISoftware service contract by forwarding each call to a singleton. Most calls go to
 * Software.Instance, while template application, LIS state and template differences go to
 * LisCatalog.Instance. Arguments and results pass through unchanged and the class keeps no state,
 * so any validation, transactions and ordering between calls live in those components. SetLisState
 * is the one method with logic of its own, a loop over the given ids.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;

namespace talnerex.LicenseManager.BizLogic.Services
{
    /// <summary>
    /// Excluded from coverage measurement; the members contain only forwarding calls and one loop.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SoftwareService : ISoftware
    {
        public bool IsLicenseModelReinitRequired(ObjectChanges changes)
        {
            return Software.Instance.IsLicenseModelReinitRequired(changes);
        }

        /// <summary>
        /// reinitRequired is passed through untouched to Software.ApplyLicenseModelChanges.
        /// </summary>
        public void ApplyLicenseModelChanges(ObjectChanges changes, bool reinitRequired)
        {
            Software.Instance.ApplyLicenseModelChanges(changes, reinitRequired);
        }

        public void ApplyChanges(ObjectChanges changes)
        {
            Software.Instance.ApplyChanges(changes);
        }

        /// <summary>
        /// The Async variants forward to the matching Async component methods. Being void, they
        /// return nothing the caller can await.
        /// </summary>
        public void ApplyChangesAsync(ObjectChanges changes)
        {
            Software.Instance.ApplyChangesAsync(changes);
        }

        public void NormalizationCustomSoftwareProduct(Guid softwareObjId)
        {
            Software.Instance.NormalizationCustomSoftwareProduct(softwareObjId);
        }

        public void NormalizationCustomSoftwareProductAsync(Guid softwareObjId)
        {
            Software.Instance.NormalizationCustomSoftwareProductAsync(softwareObjId);
        }

        /// <summary>
        /// resetExistingDemands is handed to Software.SetLicenseModel as given; this class does not
        /// touch demands itself.
        /// </summary>
        public void SetLicenseModel(Guid[] softwareObjId, Guid licenseModelId, bool resetExistingDemands)
        {
            Software.Instance.SetLicenseModel(softwareObjId, licenseModelId, resetExistingDemands);
        }

        public void SetBaseline(Guid[] softwareObjId, Guid verifiedBy)
        {
            Software.Instance.SetBaseline(softwareObjId, verifiedBy);
        }

        public Guid GetLicenseModel(Guid softwareObjId)
        {
            return Software.Instance.GetLicenseModel(softwareObjId);
        }

        public bool GetReportingMode(Guid softwareObjId)
        {
            return Software.Instance.GetReportingMode(softwareObjId);
        }

        public void SetReportingMode(Guid[] softwareObjId, bool enableReporting)
        {
            Software.Instance.SetReportingMode(softwareObjId, enableReporting);
        }

        public void SetApprovalMode(Guid[] softwareObjIds, SoftwareApprovalType approvalMode, bool resetExistingManualDemands)
        {
            Software.Instance.SetApprovalMode(softwareObjIds, approvalMode, resetExistingManualDemands);
        }

        /// <summary>
        /// Forwards to GetCurrentApprovalMode, the component's name for this query.
        /// </summary>
        public SoftwareApprovalType GetApprovalMode(Guid softwareObjId)
        {
            return Software.Instance.GetCurrentApprovalMode(softwareObjId);
        }

        public void AssignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo)
        {
            Software.Instance.AssignFingerprints(softwareObjId, assignFingerprintsInfo);
        }

        public void AssignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo)
        {
            Software.Instance.AssignADGroups(softwareObjId, assignADGroupsInfo);
        }

        public void UnassignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo)
        {
            Software.Instance.UnassignADGroups(softwareObjId, assignADGroupsInfo);
        }

        public void UnassignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo)
        {
            Software.Instance.UnassignFingerprints(softwareObjId, assignFingerprintsInfo);
        }

        public void UpdateDowngrades(Guid softwareObjId, SoftwareDowngradesChanges softwareDowngradesChanges)
        {
            Software.Instance.UpdateDowngrades(softwareObjId, softwareDowngradesChanges);
        }

        public void UpdateSuite(Guid softwareObjId, SoftwareSuiteInfo softwareSuiteInfo)
        {
            Software.Instance.UpdateSuite(softwareObjId, softwareSuiteInfo);
        }

        public FragmentInfoCollection GetFragmentInfo(Guid[] fragmentIds)
        {
            return Software.Instance.GetFragmentInfo(fragmentIds);
        }

        /// <summary>
        /// Forwards to StartPostProcessDeletedSoftware with no ids, so the component chooses which
        /// deleted software to handle.
        /// </summary>
        public void StartPostProcessDeletedSoftwareAsync()
        {
            Software.Instance.StartPostProcessDeletedSoftware();
        }

        /// <summary>
        /// Template changes are applied through LisCatalog.ApplyTemplateChangesToSoftware rather
        /// than through Software.
        /// </summary>
        public void ApplyTemplateToSoftware(SoftwareChanges changes)
        {
            LisCatalog.Instance.ApplyTemplateChangesToSoftware(changes);
        }

        public void SetLisState(Guid[] softwareObjIds, LisState state)
        {
            // Makes one LisCatalog.SetLisState call per id, in array order. An empty array makes
            // no calls and a null array throws. If one call throws, the remaining ids are not
            // processed.
            foreach (var id in softwareObjIds)
            {
                LisCatalog.Instance.SetLisState(id, state);
            }
        }

        public Guid GetSoftwareTemplate(Guid softwareObjId)
        {
            return Software.Instance.GetSoftwareTemplate(softwareObjId);
        }

        public void SetLicenseProvider(Guid[] softwareObjIds, Guid licenseProviderId)
        {
            Software.Instance.SetLicenseProvider(softwareObjIds, licenseProviderId);
        }

        public void SetLisAutoSync(Guid[] softwareObjIds, bool lisAutoSync)
        {
            Software.Instance.SetLisAutoSync(softwareObjIds, lisAutoSync);
        }

        public SoftwareChanges GetDifferencesFromTemplate(Guid softwareObjId, Guid softwareTemplateObjId)
        {
            // Passes false as the third argument. GetAllDifferencesFromTemplate makes the same
            // call with true, and that is the only difference between the two.
            return LisCatalog.Instance.GetDifferencesFromTemplate(softwareObjId, softwareTemplateObjId, false);
        }

        public MultiFragmentChanges GetDifferencesFromTemplateForFragments(Guid softwareObjId, Guid softwareTemplateObjId)
        {
            return LisCatalog.Instance.GetDifferencesFromTemplateForFragments(softwareObjId, softwareTemplateObjId);
        }

        public MultiFragmentChanges PrepareDifferenesFromTemplateForMultiFragments(string fragmentClassName, Guid[] fragemtIds)
        {
            // Forwards the fragment class name and ids to LisCatalog unchanged; unlike the other
            // template-difference methods, no software or template id is involved.
            return LisCatalog.Instance.PrepareDifferenesFromTemplateForMultiFragments(fragmentClassName, fragemtIds);
        }

        public SoftwareChanges GetAllDifferencesFromTemplate(Guid softwareObjId, Guid softwareTemplateObjId)
        {
            return LisCatalog.Instance.GetDifferencesFromTemplate(softwareObjId, softwareTemplateObjId, true);
        }

        public Guid GetGlobalSoftware(Guid software)
        {
            return Software.Instance.GetGlobalSoftware(software);
        }

        public Guid GetTenantSoftware(Guid globalSoftware, Guid ou)
        {
            return Software.Instance.GetTenantSoftware(globalSoftware, ou);
        }

        /// <summary>
        /// exceptSoftwareObjId and deleteDisconnected are passed through, so which software is
        /// excluded or deleted is decided in Software.
        /// </summary>
        public void DisconnectSoftwareFromLISTemplate(Guid templateId, Guid exceptSoftwareObjId, bool deleteDisconnected)
        {
            Software.Instance.DisconnectSoftwareFromLISTemplate(templateId, exceptSoftwareObjId, deleteDisconnected);
        }

        public bool IsTemplateRelatedToRelevantSoftware(Guid templateId, Guid tenantId)
        {
            return Software.Instance.IsTemplateRelatedToRelevantSoftware(templateId, tenantId);
        }

        public SoftwareUsageValidationResult ValidateSoftwareUsage(Guid softwareObjId)
        {
            return Software.Instance.ValidateSoftwareUsage(softwareObjId);
        }
    }
}
