/*
 * Builds the restriction clause, in the object query syntax used for demands (T(...) casts,
 * SUBQUERY, EXISTS), that selects demands matching a demand rule. Each condition is a separate
 * parenthesized fragment property built from the base table alias set once in the constructor. The
 * two public builders choose which fragments apply from a DemandRuleSettings and join them with
 * AND. Parameters such as @ruleId, @targetSoftware and @conditionOrgUnit stay as named
 * placeholders that the caller must bind when running the query.
 */
using System;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule
{
	/// <summary>
	/// Constructs the restriction part of the query that finds demands that correspond to the demand rule.
	/// </summary>
	internal class DemandRuleFilterConstructor
	{
		private const string OrgUnitTypeId = "616BC344-E2B4-408A-BF24-C2F7BDA72745";
		private const string LocationTypeId = "5d8bc342-8e64-485f-b066-d4885b38fd15";

		private readonly string _baseTableAlias;
		/// <summary>
		/// Fragments that point back at the outer row from inside a subquery use this, so they
		/// always carry a prefix, falling back to "base." when no alias was given.
		/// </summary>
		private string _mandatoryTableAlias => string.IsNullOrEmpty(_baseTableAlias) ? "base." : _baseTableAlias;

		public DemandRuleFilterConstructor(string baseTableAlias = "")
		{
			// A trailing dot is added only when missing: "d" becomes "d.", "d." stays as is, and
			// an empty alias stays empty so the fragments use unqualified names.
			_baseTableAlias = !string.IsNullOrEmpty(baseTableAlias) && !baseTableAlias.EndsWith(".")
				? baseTableAlias + "."
				: baseTableAlias;
		}

		/// <summary>
		/// The source-software and target-software conditions always apply; optional conditions
		/// apply only when their setting is non-empty. For example, with only ConditionCostCenter
		/// set and FilterBySoftware false, the result is Source AND (Different OR Same) AND
		/// CostCenter AND Environment AND AssetStatus.
		/// </summary>
		public string BuildRestrictionsFilterToQueryDemand(DemandRuleSettings ruleSettings)
		{
			var filters = new[]
			{
				new { Filter = SourceSoftwareFilterForDemand, Apply = true },
				new { Filter = $"({TargetSoftwareIsDifferentFromDemandSoftwareFilter} OR {TargetAndSourceSoftwareAreSameFilter})", Apply = true },
				new { Filter = OrganizationalUnitFilter, Apply = ruleSettings.ConditionOrgUnit != Guid.Empty },
				new { Filter = CostCenterFilter, Apply = ruleSettings.ConditionCostCenter != Guid.Empty },
				new { Filter = LocationFilter, Apply = ruleSettings.ConditionLocation != Guid.Empty },
				new { Filter = FilterByName, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByName) },
				new { Filter = FilterByInventoryNumber, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByInventoryNumber) },
				new { Filter = FilterByAssetEnvironment, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByEnvironment) },
				new { Filter = FilterBySoftware, Apply = ruleSettings.FilterBySoftware },
				new { Filter = FilterByEnvironment, Apply = true },
				new { Filter = FilterByAssetStatus, Apply = true }
			};

			// Every fragment is wrapped in parentheses, so joining with AND keeps any OR inside a
			// fragment grouped.
			return string.Join(" AND ", filters.Where(f => f.Apply).Select(f => f.Filter));
		}

		/// <summary>
		/// Same optional conditions as the demand query but without the two software conditions;
		/// the environment and asset-status fragments always apply, so the result is never empty.
		/// </summary>
		public string BuildRestrictionsFilterToQueryDemandSource(DemandRuleSettings ruleSettings)
		{
			var filters = new[]
			{
				new { Filter = OrganizationalUnitFilter, Apply = ruleSettings.ConditionOrgUnit != Guid.Empty },
				new { Filter = CostCenterFilter, Apply = ruleSettings.ConditionCostCenter != Guid.Empty },
				new { Filter = LocationFilter, Apply = ruleSettings.ConditionLocation != Guid.Empty },
				new { Filter = FilterByName, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByName) },
				new { Filter = FilterByInventoryNumber, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByInventoryNumber) },
				new { Filter = FilterByAssetEnvironment, Apply = !string.IsNullOrEmpty(ruleSettings.FilterByEnvironment) },
				new { Filter = FilterBySoftware, Apply = ruleSettings.FilterBySoftware },
				new { Filter = FilterByEnvironment, Apply = true },
				new { Filter = FilterByAssetStatus, Apply = true }
			};

			return string.Join(" AND ", filters.Where(f => f.Apply).Select(f => f.Filter));
		}

		/// <summary>
		/// Together with the next fragment, this matches demands whose software differs from the
		/// target software.
		/// </summary>
		private string TargetSoftwareIsDifferentFromDemandSoftwareFilter =>
			"(" + _baseTableAlias + "Software <> @targetSoftware)";

		/// <summary>
		/// It also matches demands for the target software itself when the license model differs,
		/// was not set manually and has no recorded original model.
		/// </summary>
		private string TargetAndSourceSoftwareAreSameFilter =>
			"(" + _baseTableAlias + "Software = @targetSoftware AND "
			+ _baseTableAlias + "Software.LicenseModel <> @licenseModel AND "
			+ _baseTableAlias + "LicenseModelSetManually = 0 AND "
			+ _baseTableAlias + "OriginalLicenseModel IS NULL)";

		private string SourceSoftwareFilterForDemand =>
				$"(EXISTS(Subquery([SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase] as sr, sr.id, sr.SourceInDemandRule = {_mandatoryTableAlias}Software" +
				" AND sr.BaseSoftware = @ruleId)))";

		private string OrganizationalUnitFilter =>
			$"({_baseTableAlias}Target.T(SPSCommonClassBase).OU IN " +
			//backlink attribute does not work in queries. OU.=Target(WithoutClasses).=RecursiveNodes(WithClasses).OU.=TypeID doesn't help for this task
			"SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID, " +
			" baseOU.=T(SPSCommonClassBase).=Recursive(OU).=ID = @conditionOrgUnit" +
			" AND baseOU.=T(SPSCommonClassBase).=TypeID = '" + OrgUnitTypeId + "'" +
			"))";

		private string CostCenterFilter =>
			$"({_baseTableAlias}Target.T(SPSCommonClassBase).CostCenter = @conditionCostCenter)";

		/// <summary>
		/// Applies the same subtree-and-type check to locations, using the location type ID.
		/// </summary>
		private string LocationFilter =>
			$"({_baseTableAlias}Target.T(SPSCommonClassBase).Location IN " +
						"SUBQUERY(SPSLocationClassBase AS baseLoc, baseLoc.ID, " +
						"baseLoc.=T(SPSCommonClassBase).=Recursive(Location).=ID = @conditionLocation" +
						" AND baseLoc.=T(SPSCommonClassBase).=TypeID = '" + LocationTypeId + "'" +
			"))";

		/// <summary>
		/// Excludes targets whose name starts with the given prefix, taking the first non-null of
		/// computer name, user last name, OU name or location name.
		/// </summary>
		private string FilterByName =>
			$"(NOT(COALESCE({_baseTableAlias}Target.T(SPSComputerClassBase).Name, " +
			$"{_baseTableAlias}Target.T(SPSUserClassBase).LastName, " +
			$"{_baseTableAlias}Target.T(SPSOrgUnitClassBase).Name, " +
			$"{_baseTableAlias}Target.T(SPSLocationClassBase).Name) LIKE @filterByName + '%'))";

		/// <summary>
		/// Only computer targets are tested; any other target passes.
		/// </summary>
		private string FilterByInventoryNumber =>
			$"({_baseTableAlias}Target.UsedInTypeSPSComputerType IS NULL OR \t\r\n\t\t\t\t " +
			$"NOT ({_baseTableAlias}Target.T(SPSAssetClassBase).InventoryNumber LIKE @filterByInventoryNumber + '%'))";

		/// <summary>
		/// Computers without an environment pass; the others are excluded when the environment name
		/// starts with the given prefix.
		/// </summary>
		private string FilterByAssetEnvironment =>
			$"({_baseTableAlias}Target.UsedInTypeSPSComputerType IS NULL OR {_baseTableAlias}Target.T(SPSAssetClassBase).Environment IS NULL" +
			$"\r\n" +
			$"                    OR NOT ({_baseTableAlias}Target.T(SPSAssetClassBase).Environment.Name LIKE @filterByEnvironment + '%') )";

		/// <summary>
		/// Excludes a target that already has another demand in a state past Discovered and not
		/// Closed, whose software is listed as an exception for this rule.
		/// </summary>
		private string FilterBySoftware =>
			$"(NOT Exists(Subquery(LCMLicenseDemandClassBase as ex, ex.id, " +
			$"\r\n" +
			$"                            ex.Target ={_mandatoryTableAlias}Target " +
			$"\r\n" +
			$"\t\t\t\t\t\t    AND ex.T(LCMLicenseDemandClassState).State > {(int)LicenseDemandState.Discovered} AND ex.T(LCMLicenseDemandClassState).State <> {(int)LicenseDemandState.Closed}" +
			$"\r\n" +
			$"\t\t\t\t\t\t    AND Exists(Subquery([SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase1] as fs, fs.ID, fs.FilterBySoftware = @ruleId AND ex.Software = fs.ExceptionalFor ))\r\n" +
			$"\t\t\t\t\t    )) )";

		/// <summary>
		/// Negates the shared excluding condition from DemandsManager, filling its two slots with
		/// the target software object parameter and the target's object ID.
		/// </summary>
		private string FilterByEnvironment =>
			"(NOT " + string.Format(DemandsManager<RuleDemandsEventArgs>.ExcludingConditionAsql,
				"@targetSoftwareObjId",
				$"{_mandatoryTableAlias}Target.[Expression-ObjectID]") + ")";

		/// <summary>
		/// Non-computer targets pass; computers must have a state from the configured status list,
		/// which is read each time this property is accessed.
		/// </summary>
		private string FilterByAssetStatus =>
			$"({_baseTableAlias}Target.UsedInTypeSPSComputerType IS NULL " +
			$"\r\n" +
			$"\t\t\t  OR {_baseTableAlias}Target.T(SPSCommonClassBase).State IN {GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.InList()} )";
	}
}
