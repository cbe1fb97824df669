/*
 * Decides whether a license demand should be consolidated by its consumer. It loads the demand's
 * target, host, user and power-state facts in one read, then applies one of three rule branches
 * chosen by the consolidation type. The Guid overload loads the facts through GetDemandInfo and
 * passes them to the info overload. Manual demands and demands with consolidation prevented never
 * qualify. The code only reads data and writes nothing back.
 */
using System;
using System.Data;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation {
	internal class ConsumerConsolidator {
		/// <summary>
		/// Logs a warning and returns false when no demand row is found for the id, so an unknown
		/// id is treated as needing no consolidation.
		/// </summary>
		public static bool NeedConsolidation(Guid demandObjId) {
			var demand = GetDemandInfo(demandObjId);

			if (demand == null) {
				LogHelper.LogWarning($"Demand not found for consolidation by consumer {nameof(demandObjId)} = '{demandObjId}'");
				return false;
			}

			return NeedConsolidation(demand);
		}

		public static bool NeedConsolidation(ConsumerConsolidationDemandInfo demand) {
			LogHelper.LogDebug($"Consolidate demand with id '{demand.DemandId}' by metric");
			bool needsConsolidation = false;
			// These flags are checked before any configuration or database access, so manual or
			// blocked demands cost no queries.
			if (demand.PreventConsolidation || demand.Manual) {
				return false;
			}

			// Both lists hold state codes; HostState is checked against the asset list and
			// PrincipalUserState against the person list.
			var activeStatuses = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses;
			var personStatuses = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses;

			var consolidationType = demand.ConsolidationType;
			// The two computer types can reach both the host branch and the user branch. The
			// principal-user-preferred type can only reach the user branch.
			var isComputerConsolidation = consolidationType == DemandConsolidationType.ConsumerComputerPerInstallation ||
			                              consolidationType == DemandConsolidationType.ConsumerComputerRelevantForCompliance;

			// The branches are exclusive. A computer demand whose host passes these checks gets
			// its answer here and never reaches the user branch, even if that answer is false. One
			// that fails any check, for example with HostId equal to Guid.Empty, falls through to
			// the branches below.
			if (isComputerConsolidation &&
			    demand.HostId != Guid.Empty &&
			    activeStatuses.Contains(demand.HostState) &&
			    demand.HostPowerStateCompliant) {
				// Counts license relations for the demand's target whose restricting license still
				// has FreeCount above zero. The license must be for the demand's software, or,
				// when AllowDowngrades is set, for software linked to it through the
				// LicensesValidFor/LicensesValidFrom relation. An unparsable result counts as 0.
				var installationConsolidationDemands = ConvertHelper.ParseInt(
					DataLayerHelper.GetValue(@"[SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] dr with(nolock)
                            inner join SPSAssetClassLicense l with(nolock) on dr.RestrictedOnDevices = l.Id
                            inner join SPSAssetClassLicenseState s with(nolock) on s.[Expression-ObjectID] = l.[Expression-ObjectID]",
						"COUNT('') as result",
						$@"s.FreeCount > 0 AND dr.Licenses = '{demand.Target}' AND
							(l.Software = '{demand.Software}' 
								OR (AllowDowngrades = 1 
									AND EXISTS(SELECT '' FROM [SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] sr  with(nolock) WHERE sr.LicensesValidFor = l.Software AND sr.LicensesValidFrom = '{demand.Software}') )
							)"), 0);
				// Consolidation is needed only when no such license exists. For example, a count
				// of 2 free covering licenses gives false.
				needsConsolidation = installationConsolidationDemands == 0;
			} else if (consolidationType == DemandConsolidationType.ConsumerPerson &&
			           demand.ComputerObjId != Guid.Empty &&
			           demand.ComputerPowerStateCompliant &&
			           personStatuses.Contains(demand.PrincipalUserState)) {
				// The person branch needs no query; every fact comes from the snapshot loaded by
				// GetDemandInfo.
				needsConsolidation = true;
			} else if ((isComputerConsolidation || consolidationType == DemandConsolidationType.ConsumerComputerRelevantForCompliancePrincipalUserPreferred) &&
			           demand.UserObjId != Guid.Empty) {
				// Base filter for the user branch: assets assigned to the demand's user whose
				// state is in the active asset list.
				var filter = $"AssignedUser.[Expression-ObjectID] = '{demand.UserObjId}' AND T(SPSCommonClassBase).State in {activeStatuses.InList()}";
				var computerPowerStateCondition = "T(SPSComputerClassBase)[ISNULL(ComputerRole.DependsOnPowerStatus, 0) = 0 OR ISNULL(PowerState.Active, 0) = 1]";
				// The user-preferred type counts only computers that are power-compliant
				// themselves. The other types also count a hosted computer when its host's state
				// is active, whatever its own power state.
				if (consolidationType == DemandConsolidationType.ConsumerComputerRelevantForCompliancePrincipalUserPreferred) {
					filter = filter + " AND (UsedInTypeSPSComputerType IS NOT NULL AND " + computerPowerStateCondition + ")";
				} else {
					filter += $@" AND (UsedInTypeSPSComputerType IS NOT NULL 
									AND ((T(SPSComputerClassBase).Host IS NULL AND {computerPowerStateCondition})
									OR (T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State in {activeStatuses.InList()})))";
				}
				var result = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassBase"),
					"Count(base.*) as result",
					filter);
				// The count query yields a single row, so row 0 holds the total. One matching
				// asset is enough to return true.
				needsConsolidation = ConvertHelper.ParseInt(result.Rows[0]["result"], 0) > 0;
			}
			return needsConsolidation;
		}

		/// <summary>
		/// Reads the demand and its related objects in one call. Each power flag is 1 when the
		/// computer role does not depend on power status or the power state is active. Because of
		/// ISNULL, a missing role counts as compliant. Returns null when the reader finds nothing;
		/// otherwise the columns are converted into the info class by their aliases.
		/// </summary>
		public static ConsumerConsolidationDemandInfo GetDemandInfo(Guid demandObjId) {
			var demandValues = ObjectReader.GetValues(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId, @"
					RelatedLCMLicenseDemandClassBase.ID as DemandId,
					RelatedLCMLicenseDemandClassBase.Manual as Manual,
                    RelatedLCMLicenseDemandClassBase.Software as Software,
                    RelatedLCMLicenseDemandClassBase.Target as Target,
					RelatedLCMLicenseDemandClassBase.LicenseModel.ConsolidationType as ConsolidationType, 
					RelatedLCMLicenseDemandClassBase.Target.UsedInTypeSPSComputerType as ComputerObjId,
					RelatedLCMLicenseDemandClassBase.Target.UsedInTypeSPSUserType as UserObjId,
					RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).Host as HostId,
					RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).Host.T(SPSCommonClassBase).State as HostState,
					RelatedLCMLicenseDemandClassBase.Target.T(SPSAssetClassBase).AssignedUser.T(SPSCommonClassBase).State as PrincipalUserState,
					ISNULL(RelatedLCMLicenseDemandClassBase.PreventConsolidation, 0) AS PreventConsolidation,
					CASE WHEN ISNULL(RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).ComputerRole.DependsOnPowerStatus, 0) = 0
						OR ISNULL(RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).PowerState.Active, 0) = 1 THEN 1 ELSE 0 END AS ComputerPowerStateCompliant,
					CASE WHEN ISNULL(RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).Host.T(SPSComputerClassBase).ComputerRole.DependsOnPowerStatus, 0) = 0
						OR ISNULL(RelatedLCMLicenseDemandClassBase.Target.T(SPSComputerClassBase).Host.T(SPSComputerClassBase).PowerState.Active, 0) = 1 THEN 1 ELSE 0 END AS HostPowerStateCompliant");
			if (demandValues == null) return null;
			return ObjectReaderResultEntityParser.Convert<ConsumerConsolidationDemandInfo>(demandValues);
		}

		/// <summary>
		/// Snapshot of one demand as loaded by GetDemandInfo. The property names match the query
		/// aliases, and HostState and PrincipalUserState are raw state codes.
		/// </summary>
		public class ConsumerConsolidationDemandInfo {
			public Guid DemandId { get; set; }
			public Guid Software { get; set; }
			public Guid Target { get; set; }
			public DemandConsolidationType ConsolidationType { get; set; }
			public bool Manual { get; set; }
			public Guid ComputerObjId { get; set; }
			public Guid UserObjId { get; set; }
			public Guid HostId { get; set; }
			public int HostState { get; set; }
			public int PrincipalUserState { get; set; }
			public bool PreventConsolidation { get; set; }
			public bool ComputerPowerStateCompliant { get; set; }
			public bool HostPowerStateCompliant { get; set; }
		}
	}
}
