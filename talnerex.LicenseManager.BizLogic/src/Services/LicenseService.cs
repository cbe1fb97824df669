/*
 * Exposes the ILicense service contract as a thin facade. Each method passes its arguments
 * unchanged to a singleton component and returns that component's result, with no validation,
 * state or error handling of its own. Most calls go to LicenseManager.Instance. Owner and usage
 * queries, leasing and transfer go to LicenseTransfer.Instance, assignment counts go to
 * AssignmentLicenseManager.Instance, and tenant lookup goes to MultiTenancyManager.Instance.
 * Exceptions from those components reach the caller as they are.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;

namespace talnerex.LicenseManager.BizLogic.Services
{
    using talnerex.LicenseManager.BizLogic.Components.License;

    /// <summary>
    /// Excluded from coverage measurement because no member holds logic beyond a single forwarding
    /// call.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LicenseService : ILicense
    {
        public bool IsReinitRequired(ObjectChanges changes)
        {
            return LicenseManager.Instance.IsReinitRequired(changes);
        }

        /// <summary>
        /// reinitFlag is passed through untouched, so what it controls is decided inside
        /// LicenseManager.ApplyChanges.
        /// </summary>
        public void ApplyChanges(ObjectChanges changes, bool reinitFlag)
        {
            LicenseManager.Instance.ApplyChanges(changes, reinitFlag);
        }

        /// <summary>
        /// Returns void, so nothing comes back for the caller to await or observe. Whether work
        /// continues after return depends on LicenseManager.ApplyChangesAsync.
        /// </summary>
        public void ApplyChangesAsync(ObjectChanges changes, bool reinitFlag)
        {
            LicenseManager.Instance.ApplyChangesAsync(changes, reinitFlag);
        }

        public void SetSoftware(Guid[] licenseObjIds, Guid softwareId)
        {
            LicenseManager.Instance.SetSoftware(licenseObjIds, softwareId);
        }

        public Guid GetSoftware(Guid licenseObjId)
        {
            return LicenseManager.Instance.GetSoftware(licenseObjId);
        }

        public LicenseAvailabilityState GetLicenseAvailabilityState(Guid licenseObjId)
        {
            return LicenseManager.Instance.GetLicenseAvailabilityState(licenseObjId);
        }

        public LicenseUpdateInfoCollection GetBaseLicenseHierarchy(Guid licenseObjId, bool recursive)
        {
            return LicenseManager.Instance.GetBaseLicenseHierarchy(licenseObjId, recursive);
        }

        public LicenseUpdateInfoCollection GetUpgradeLicenseHierarchy(Guid licenseObjId, bool recursive)
        {
            return LicenseManager.Instance.GetUpgradeLicenseHierarchy(licenseObjId, recursive);
        }

        public LicenseStatisticsInfo GetLicenseStatistics(Guid licenseObjId, Guid licenseId)
        {
            return LicenseManager.Instance.GetLicenseStatistics(licenseObjId, licenseId);
        }

        /// <summary>
        /// Owner and usage queries, leasing and transfer are served by LicenseTransfer rather than
        /// LicenseManager, so changes to their behaviour belong there.
        /// </summary>
        public LicenseOwner GetLicenseOwner(Guid licenseObjId)
        {
            return LicenseTransfer.Instance.GetLicenseOwner(licenseObjId);
        }

        public LicenseTargetUsage GetLicenseUsage(Guid licenseObjId)
        {
            return LicenseTransfer.Instance.GetLicenseUsage(licenseObjId);
        }

        public void LeaseLicenses(Guid[] licenseObjIds, ProvideLicenseInfo provideLicenseInfo)
        {
            LicenseTransfer.Instance.LeaseLicenses(licenseObjIds, provideLicenseInfo);
        }

        public LicenseObjectInfoCollection TransferLicenses(Guid[] licenseObjIds, TransferLicenseInfo transferLicenseInfo)
        {
            return LicenseTransfer.Instance.TransferLicenses(licenseObjIds, transferLicenseInfo);
        }

        public LisLicenseCatalogItemInfoCollection LookupLicense(string sku, Guid ou, Guid licenseId)
        {
            return LicenseManager.Instance.LookupLicense(sku, ou, licenseId);
        }

        /// <summary>
        /// Maps to the component's GetAssignmentsStatistics under a different name; both out values
        /// are assigned by that call and returned as it sets them.
        /// </summary>
        public void GetAssignmentsCount(Guid licenseObjId, out int numberOfDemands, out int countOfDemands)
        {
            AssignmentLicenseManager.Instance.GetAssignmentsStatistics(licenseObjId, out numberOfDemands, out countOfDemands);
        }

        /// <summary>
        /// Forwards to the plural StartPostProcessDeletedLicenses with no license ids, so the
        /// component decides which deleted licenses it processes.
        /// </summary>
        public void StartPostProcessDeletedLicense()
        {
            LicenseManager.Instance.StartPostProcessDeletedLicenses();
        }

        /// <summary>
        /// Tenant resolution is delegated to MultiTenancyManager, and the given ou is passed as is.
        /// </summary>
        public Guid GetTenantOrganizationalUnit(Guid ou)
        {
            return MultiTenancyManager.Instance.GetTenantOrganizationalUnit(ou);
        }

        /// <summary>
        /// The component method has a different name here, ProcessEndOfMaintenanceLicense; both
        /// arguments are forwarded unchanged.
        /// </summary>
        public void EndOfMaintenanceLicense(Guid maintenanceLicenseId, EndOfMaintenanceLicenseInfo data)
        {
            LicenseManager.Instance.ProcessEndOfMaintenanceLicense(maintenanceLicenseId, data);
        }

        public void SetLicenseModel(Guid[] licenseObjectIDs, Guid licenseModelID)
        {
            LicenseManager.Instance.SetLicenseModel(licenseObjectIDs, licenseModelID);
        }

        public void ReactivateLicenses(Guid[] licenseIds, bool reinit)
        {
            LicenseManager.Instance.ReactivateLicenses(licenseIds, reinit);
        }

        public void ApplyLicensePoolChanges(ObjectChanges changes)
        {
            LicenseManager.Instance.ApplyLicensePoolChanges(changes);
        }

        public void ResetRestrictedLicensesForSpecifiedTargets(Guid[] targetObjIds)
        {
            LicenseManager.Instance.ResetRestrictedLicensesForSpecifiedTargets(targetObjIds);
        }
    }
}
