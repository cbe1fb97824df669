/*
 * Decides whether a license demand is valid for consolidation. Demand data is loaded in one query
 * into DemandValidationInfo objects. ValidateDemand then checks model and software, the count, and
 * finally the consumer: the demand's classification picks one of several target checks. These
 * compare states against person or asset status lists from global configuration and, for asset
 * models with a user target, count qualifying assets assigned to that user in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation
{
    public class DemandValidationManager
    {
        private static List<int> UserRelevantStatuses
        {
            get { return GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses; }
        }

        private static IReadOnlyCollection<int> AssetRelevantStatuses
        {
            get { return GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses; }
        }

        public static ValidateDemandResult ValidateDemand(Guid demandObjId)
        {
            // A demand id that loads no row is reported as SoftwareIsNotDefined.
            var result = ValidateDemandResult.SoftwareIsNotDefined;
            var demand = GetDemand(demandObjId);
            if (demand != null)
            {
                result = ValidateDemand(demand);
            }

            LogHelper.LogDebug($"Validation was finished for demand '{demandObjId}', result: {result}");

            return result;
        }

        internal static DemandValidationInfo GetDemand(Guid demandObjId)
        {
            // SingleOrDefault returns null when nothing loads and throws if more than one row
            // comes back.
            return GetDemands(new[] {demandObjId}).SingleOrDefault();
        }

        internal static IEnumerable<DemandValidationInfo> GetDemands(IEnumerable<Guid> demandObjIds)
        {
            // Power-state columns are 1 when the computer role does not depend on power status or
            // the power state is active, with nulls read as 0; so a computer with no role is
            // compliant.
            var fragment = new FragmentRequestBase("LCMLicenseDemandClassBase",
                ColumnSelectOption.SelectSimpleColumns,
                @"[Expression-ObjectID] as ObjectId,
				  Software, 
				  Software.T(SPSCommonClassBase).OU as SoftwareTenantId,
				  LicenseModel,
				  LicenseModel.ConsolidationType as ConsolidationType,
				  Manual,
				  Anonymous,
				  [Count] AS [Count],
				  RecalculateCountAutomatically,
				  Target.UsedInTypeSPSComputerType as ComputerObjId,
				  Target.UsedInTypeSPSUserType as UserObjId,
				  Target.T(SPSComputerClassBase).Host as HostId,
				  Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State as HostState,
				  Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).State as PrincipalUserState,
				  Target.T(SPSCommonClassBase).State as ConsumerState,
				  ISNULL(PreventConsolidation, 0) AS PreventConsolidation,
				  CASE WHEN ISNULL(Target.T(SPSComputerClassBase).ComputerRole.DependsOnPowerStatus, 0) = 0
					   OR ISNULL(Target.T(SPSComputerClassBase).PowerState.Active, 0) = 1 THEN 1 ELSE 0 END AS ComputerPowerStateCompliant,
				  CASE WHEN ISNULL(Target.T(SPSComputerClassBase).Host.T(SPSComputerClassBase).ComputerRole.DependsOnPowerStatus, 0) = 0
					   OR ISNULL(Target.T(SPSComputerClassBase).Host.T(SPSComputerClassBase).PowerState.Active, 0) = 1 THEN 1 ELSE 0 END AS HostPowerStateCompliant");

            fragment.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds);
            fragment.SuppressSecurityColumns = true;
            fragment.SuppressTypeIDHelperColumn = true;
            fragment.Load();

            // No data yields an empty list rather than null.
            if (DataLayerHelper.IsObjectEmpty(fragment))
                return new List<DemandValidationInfo>();
            var demandRows = fragment.DataSet.Tables[fragment.SelectTableName].Rows;
            return DataRowEntityParser.Convert<DemandValidationInfo>(demandRows);
        }

        public static ValidateDemandResult ValidateDemand(DemandValidationInfo demand)
        {
            if (demand.LicenseModel == Guid.Empty)
            {
                return ValidateDemandResult.LicenseModelIsNotDefined;
            }
            else if (demand.Software == Guid.Empty)
            {
                return ValidateDemandResult.SoftwareIsNotDefined;
            }

            // A negative count is rejected only when it is recalculated automatically; a manually
            // set negative count passes on.
            if (demand.Count < 0 && demand.RecalculateCountAutomatically)
            {
                return ValidateDemandResult.NegativeCount;
            }

            // PreventConsolidation accepts the demand before any consumer check.
            if (demand.PreventConsolidation)
            {
                return ValidateDemandResult.Valid;
            }

            // Anonymous demands do not have a valid target defined
            if (!demand.Anonymous && !IsConsumerInvalid(demand))
            {
                return ValidateDemandResult.InvalidConsumerConsolidation;
            }

            return ValidateDemandResult.Valid;
        }

        /// <summary>
        /// Returns true when the consumer passes, which is why ValidateDemand negates it. Checks
        /// are tried in order, so a Default or Advanced demand with both a host and a user target
        /// is judged only as a virtual machine demand.
        /// </summary>
        private static bool IsConsumerInvalid(DemandValidationInfo demand)
        {
            if (demand.IsVirtualMachineDemand())
            {
                return IsDemandValidForVirtualMachineTarget(demand);
            }
            
            if (demand.IsNamedUserModelDemandWithAssetTarget())
            {
                return IsNamedUserDemandValid(demand);
            }

            if (demand.IsAssetModelDemandWithUserTarget())
            {
                return IsAssetDemandWithUserTargetValid(demand);
            }

            return IsConsumerStateValid(demand);
        }

        private static bool IsConsumerStateValid(DemandValidationInfo demand)
        {
            // Automatically created demands skip the state check; manual ones need the consumer's
            // state in the person list for user targets and in the asset list otherwise.
            if (!demand.Manual)
            {
                return true;
            }
            
            return demand.IsTargetUser 
                ? UserRelevantStatuses.Contains(demand.ConsumerState)
                : AssetRelevantStatuses.Contains(demand.ConsumerState);
        }

        private static bool IsNamedUserDemandValid(DemandValidationInfo demand)
        {
            // Only computers linked with license should have power state checked. Assets may be used in multiple sources for a named user i.e. workstation, analysis, developer, headless, etc. 
            // As it is user-centric target, any device may be used. If a device is not powered on, but the assigned user is, a license is consumed.
            if (demand.ComputerObjId != Guid.Empty && !demand.ComputerPowerStateCompliant)
            {
                return false;
            }
            
            var demandGeneralTarget = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses;

            if (demand.Manual && !demandGeneralTarget.Contains(demand.ConsumerState))
            {
                return false;
            }

            // The principal user state decides: a target whose assigned user has a state outside
            // the person list fails even when the target itself passes.
            return demandGeneralTarget.Contains(demand.PrincipalUserState);
        }

        private static bool IsDemandValidForVirtualMachineTarget(DemandValidationInfo demand)
        {
            var demandGeneralTarget = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses;

            if (demand.Manual && !demandGeneralTarget.Contains(demand.ConsumerState))
            {
                return false;
            }

            // The target's own power state is not checked here, only the host's state and power
            // state.
            return demandGeneralTarget.Contains(demand.HostState) && demand.HostPowerStateCompliant;
        }

        private static bool IsAssetDemandWithUserTargetValid(DemandValidationInfo demand)
        {
            var demandGeneralTarget = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses;

            if (demand.Manual && !demandGeneralTarget.Contains(demand.ConsumerState))
            {
                return false;
            }

            // Counts assets assigned to the user whose own state is relevant and that are
            // computers; the demand is valid when at least one exists.
            var condition = $"AssignedUser.[Expression-ObjectID] = '{demand.UserObjId}' AND T(SPSCommonClassBase).State in {demandGeneralTarget.InList()}";

            var rootTargetCheck = "T(SPSComputerClassBase)[ISNULL(ComputerRole.DependsOnPowerStatus, 0) = 0 OR ISNULL(PowerState.Active, 0) = 1]";

            // General models require the computer itself to pass the power check; others accept
            // either a host-less computer that passes it or a computer whose host state is
            // relevant.
            if (demand.ConsolidationType == DemandConsolidationType.General)
            {
                condition += " AND (UsedInTypeSPSComputerType IS NOT NULL AND " + rootTargetCheck + ")";
            }
            else
            {
                // Asset demands have to check the root target state
                condition += " AND (UsedInTypeSPSComputerType IS NOT NULL " +
                             "AND ((T(SPSComputerClassBase).Host IS NULL AND " + rootTargetCheck + ")" +
                             "OR (T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State in " + demandGeneralTarget.InList() + ")))";
            }

            if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
            {
                // With company codes in use, software owned by the global org unit counts only
                // assets whose org unit is not linked to a tenant org unit through the recursive
                // OUFor relation. Tenant software counts only assets in org units that reach that
                // tenant through the recursive OU relation and match the given type id.
                if (demand.SoftwareTenantId == LicenseTransfer.GlobalOrgUnitID)
                {
                    condition += @" AND NOT EXISTS(SUBQUERY(SPSOrgUnitClassBase AS ou1, ou1.ID, ou1.ISTenant = 1 
						AND ou1.ID IN SUBQUERY(SPSOrgUnitClassBase AS ou, ou.ID, 
							ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU) ))";
                }
                else
                {
                    condition +=
                        $" AND T(SPSCommonClassBase).OU IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID, {Environment.NewLine}" +
                        $"						baseOU.T(SPSCommonClassBase)[Recursive(OU).ID = '{demand.SoftwareTenantId}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745'])";
                }
            }

            var assetCountTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase"),
                "Count(base.*) as result", condition);

            // Example: a user with one relevant, powered-on workstation gives result 1, so the
            // demand is valid; no qualifying asset gives 0 and the demand is invalid.
            return Valnonex.Common.ConvertHelper.ParseInt(assetCountTable.Rows[0]["result"]) != 0;
        }
    }
}
