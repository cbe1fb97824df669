/*
 * Declares the service contracts of the license management logic as signatures only, with no
 * behavior: licenses, license demands, software, fingerprints, demand rules, multi-tenancy,
 * metering inventory, the LIS update and data queries. Several contracts pair a check that returns
 * a bool for an ObjectChanges with apply methods that take the same changes plus a bool flag, so a
 * caller can decide first and pass the answer on. Each Set method takes an array of object ids and
 * applies one value to all of them. Every method ending in Async returns void, so the contract
 * gives callers no task to await and no result.
 */
using System;
using System.Collections.Generic;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Common.ServiceContracts
{
	/// <summary>
	/// Licenses are addressed by their object id; GetLicenseStatistics and LookupLicense also take
	/// a separate licenseId.
	/// </summary>
	public interface ILicense
	{
		/// <summary>
		/// The bool it returns fits the reinitFlag that ApplyChanges and ApplyChangesAsync take for
		/// the same ObjectChanges.
		/// </summary>
		bool IsReinitRequired(ObjectChanges changes);
		void ApplyChanges(ObjectChanges changes, bool reinitFlag);
		/// <summary>
		/// Same parameters as ApplyChanges, but nothing returned tells the caller when the work has
		/// finished.
		/// </summary>
		void ApplyChangesAsync(ObjectChanges changes, bool reinitFlag);
		void SetSoftware(Guid[] licenseObjIds, Guid softwareId);
		Guid GetSoftware(Guid licenseObjId);
		LicenseAvailabilityState GetLicenseAvailabilityState(Guid licenseObjId);
		LicenseUpdateInfoCollection GetBaseLicenseHierarchy(Guid licenseObjId, bool recursive);
		LicenseUpdateInfoCollection GetUpgradeLicenseHierarchy(Guid licenseObjId, bool recursive);
		LicenseStatisticsInfo GetLicenseStatistics(Guid licenseObjId, Guid licenseId);
		LicenseOwner GetLicenseOwner(Guid licenseObjId);
		LicenseTargetUsage GetLicenseUsage(Guid licenseObjId);
		void LeaseLicenses(Guid[] licenseObjIds, ProvideLicenseInfo provideLicenseInfo);
		LicenseObjectInfoCollection TransferLicenses(Guid[] licenseObjIds, TransferLicenseInfo transferLicenseInfo);
		LisLicenseCatalogItemInfoCollection LookupLicense(string sku, Guid ou, Guid licenseId);
		/// <summary>
		/// Both counts come back through out parameters, which every implementation must assign
		/// before it returns.
		/// </summary>
		void GetAssignmentsCount(Guid licenseObjId, out int numberOfDemands, out int countOfDemands);
		void StartPostProcessDeletedLicense();
		Guid GetTenantOrganizationalUnit(Guid ou);
		void EndOfMaintenanceLicense(Guid maintenanceLicenseId, EndOfMaintenanceLicenseInfo data);
		void SetLicenseModel(Guid[] licenseObjectIDs, Guid licenseModelID);
		void ReactivateLicenses(Guid[] licenseIds, bool reinit);
		void ApplyLicensePoolChanges(ObjectChanges changes);
		void ResetRestrictedLicensesForSpecifiedTargets(Guid[] targetObjIds);
	}

	/// <summary>
	/// Enable and Disable take the same array of tenant object ids, so one call covers many
	/// tenants.
	/// </summary>
	public interface ILcmMultiTenancy
	{
		void Enable(Guid[] tenantObjIds);
		void Disable(Guid[] tenantObjIds);
	}

	public interface IMeteringInventoryService
	{
		void SyncMeteringInventory();
		Guid ResolveFingerprint(ApplicationEntry application, Guid ouId);
	}

	public interface ILicenseDemand
	{
		bool IsReinitRequired(ObjectChanges changes);
		void ApplyChanges(ObjectChanges changes, bool reinitFlag);
		void ApplyChangesAsync(ObjectChanges changes, bool reinitFlag);
		void RegisterAnonymousDemand(RegisterDemandsInfo registerDemandsInfo);
		void RegisterManualDemands(RegisterDemandsInfo registerDemandsInfo);
		/// <summary>
		/// When the comment is omitted, null is passed. In C# the default value comes from the type
		/// the call is made through, so calls through this interface get null whatever default an
		/// implementing class declares.
		/// </summary>
		void ApproveDemands(Guid[] demandId, string comment = null);
		Guid CreateDemand(LicenseDemandInfo demand);
		void DenyDemands(Guid[] demandId, string comment = null);
		Guid GetLicenseModel(Guid demandId);
		void SetLicenseModel(Guid[] demandId, Guid licenseModel);
		void IgnoreDemands(Guid[] demandId, IgnoreDemandsInfo ignoreDemandsInfo);
		void ResetDemands(Guid[] demandId, string comment = null);
		void SetSoftware(Guid[] demandObjIds, Guid softwareId, Guid overwriteLicenseModel);
		Guid GetSoftware(Guid demandId);
		void ResetIgnoredDemands(Guid[] demandObjIds, bool preventConsolidation, string reason);
		bool ValidateDemandsQualification(Guid[] demandObjIds, string expression);
		IgnoreDemandsInfo GetIgnoreDemandInfo(Guid demandObjId);
		void SetCount(Guid[] demandObjIds, int newCount);
		void RelocateTargets(Guid[] targetObjIds);
		void RelocateTargetsAsync(Guid[] targetObjIds);
		void ResetDemandsForSpecifiedTargets(Guid[] targetObjIds);
		void RelocateInstallations(Guid[] installationObjIds);
		void ActivateUnqualifiedDemands();
		bool IsOracleCertificateValid();
		void ProcessOracleInventory();
		void ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettings();
		void RemoveInvalidDemandsAsync();
		void DeleteDemandsAsync(Guid[] demandObjIds);
		void CleanupDeletedTargetsAsync();
	}

	/// <summary>
	/// Software changes take two paths: license-model changes go through
	/// IsLicenseModelReinitRequired and ApplyLicenseModelChanges with a flag, while ApplyChanges
	/// and ApplyChangesAsync take ObjectChanges without one.
	/// </summary>
	public interface ISoftware
	{
		bool IsLicenseModelReinitRequired(ObjectChanges changes);
		void ApplyLicenseModelChanges(ObjectChanges changes, bool reinitRequired);
		void ApplyChanges(ObjectChanges changes);
		void ApplyChangesAsync(ObjectChanges changes);
		void NormalizationCustomSoftwareProduct(Guid softwareObjId);
		void NormalizationCustomSoftwareProductAsync(Guid softwareObjId);
		void SetLicenseModel(Guid[] softwareObjId, Guid licenseModelId, bool resetExistingDemands);
		void SetBaseline(Guid[] softwareObjId, Guid verifiedBy);
		Guid GetLicenseModel(Guid softwareObjId);
		bool GetReportingMode(Guid softwareObjId);
		void SetReportingMode(Guid[] softwareObjId, bool enableReporting);
		void SetApprovalMode(Guid[] softwareObjIds, SoftwareApprovalType approvalMode, bool resetExistingManualDemands);
		SoftwareApprovalType GetApprovalMode(Guid softwareObjId);
		void AssignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo);
		void AssignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo);
		void UnassignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo);
		void UnassignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo);
		void UpdateDowngrades(Guid softwareObjId, SoftwareDowngradesChanges softwareDowngradesChanges);
		void UpdateSuite(Guid softwareObjId, SoftwareSuiteInfo softwareSuiteInfo);
		FragmentInfoCollection GetFragmentInfo(Guid[] fragmentIds);
		void StartPostProcessDeletedSoftwareAsync();
		void ApplyTemplateToSoftware(SoftwareChanges changes);
		void SetLisState(Guid[] softwareObjIds, LisState state);
		Guid GetSoftwareTemplate(Guid softwareObjId);
		void SetLicenseProvider(Guid[] softwareObjIds, Guid licenseProviderId);
		void SetLisAutoSync(Guid[] softwareObjIds, bool lisAutoSync);
		SoftwareChanges GetDifferencesFromTemplate(Guid softwareObjId, Guid softwareTemplateObjId);
		MultiFragmentChanges GetDifferencesFromTemplateForFragments(Guid softwareObjId, Guid softwareTemplateObjId);
		MultiFragmentChanges PrepareDifferenesFromTemplateForMultiFragments(string fragmentClassName, Guid[] fragemtIds);
		SoftwareChanges GetAllDifferencesFromTemplate(Guid softwareObjId, Guid softwareTemplateObjId);
		Guid GetGlobalSoftware(Guid software);
		Guid GetTenantSoftware(Guid globalSoftware, Guid ou);
		void DisconnectSoftwareFromLISTemplate(Guid templateId, Guid exceptSoftwareObjId, bool deleteDisconnected);
		bool IsTemplateRelatedToRelevantSoftware(Guid templateId, Guid tenantId);
		SoftwareUsageValidationResult ValidateSoftwareUsage(Guid softwareObjId);
	}

	/// <summary>
	/// Execute, GetProgress and Recover take no arguments, so the state of an update run must be
	/// held by the implementation rather than passed in by callers.
	/// </summary>
	public interface ILisUpdateManager
	{
		void Execute();
		ProcessProgress GetProgress();
		void Recover();
	}

	public interface IInventoryDemandsWorker
	{
		void RemoveInvalidInventoryDemands();
		void RemoveExpiredUninstalledApplications();
		void CreateDemandsFromComputerInventory();
		/// <summary>
		/// Overload of the parameterless method above that takes the computer object ids to work
		/// on.
		/// </summary>
		void CreateDemandsFromComputerInventory(Guid[] computerObjIds);
	}

	/// <summary>
	/// The two lookup methods return List&lt;Guid&gt; rather than arrays, so callers receive a list
	/// they can change.
	/// </summary>
	public interface ILicenseDemandRule
	{
		Guid CreateLicenseDemandRule(LicenseDemandRuleInfo demandRuleInfo);
		LicenseDemandRuleInfo GetLicenseDemandRuleInfo(Guid demandRuleObjId);
		void UpdateLicenseDemandRule(Guid demandRuleObjId, LicenseDemandRuleInfo demandRuleInfo);
		void ProcessDeleteDemandRule(Guid demandRuleObjId);
		void ActivateDemandCreationAsync(Guid demandRuleObjId, bool justCreated);
		List<Guid> GetLrqRuleNewDemandsConsumers(Guid ruleObjId);
		List<Guid> GetDemandsCreatedFromRule(Guid ruleObjId);
	}

	public interface IFingerprint
	{
		Guid CreateFingerprint(FingerprintInfo fingerprintInfo);
		/// <summary>
		/// The reason is a plain int, so the compiler accepts any value.
		/// </summary>
		void IgnoreFingerprints(Guid[] fingerprintObjIds, int reason);
		void ResetFingerprints(Guid[] fingerprintObjIds);
		void AssignFingerprints(Guid[] fingerprintObjIds, Guid softwareId);
		void ClassifyFingerprints();
	}

	public interface IDataQueryFactory
	{
		/// <summary>
		/// filterExpression defaults to null under the same interface-default rule as the demand
		/// methods. The result is an IEnumerable&lt;Guid&gt;, so a caller that enumerates it twice
		/// may need to copy it into a list first.
		/// </summary>
		IEnumerable<Guid> FetchDataQueryObjectResult(Guid dataQueryId, Guid dataQueryFilterId, string type, string filterExpression = null);
		IEnumerable<Guid> FetchDataQueryClassResult(Guid dataQueryId, Guid dataQueryFilterId, string type, string filterExpression = null);
	}

	public interface IDemandsDirectFactory
	{
		/// <summary>
		/// Statuses arrive as List&lt;int&gt; rather than an enum type, so the compiler does not
		/// check the status values.
		/// </summary>
		void CreateDemands(List<int> relevantStatuses, List<int> relevantForSoftwareStatuses, InventoryFilterType filterType, Guid[] ids);
	}
}
