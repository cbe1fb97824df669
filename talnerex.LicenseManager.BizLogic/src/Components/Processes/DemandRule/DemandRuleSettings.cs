/*
 * Holds one demand rule's settings as readonly fields, and the constructor copies each argument
 * into its field unchanged. DemandRuleFilterConstructor reads the condition fields to decide which
 * fragments to add: Guid.Empty or a null or empty string means that condition is switched off. The
 * constructor maps the `id` argument to RuleId and the `dataQueryFilter` argument to
 * DataQueryFilterId.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule
{
	internal class DemandRuleSettings{
		public readonly Guid RuleId;
		public readonly Guid RuleObjId;
		public readonly Guid LicenseModel;
		public readonly Guid TargetSoftware;
		public readonly Guid TargetSoftwareObjId;
		public readonly int Language;
		public readonly string EffectiveStatuses;
		public readonly bool CombineCondition;
		public readonly Guid DataQueryId;
		public readonly Guid DataQueryFilterId;
		public readonly string SchemaClassName;
		public readonly string QuerySchemaType;


		public readonly int TargetSoftwareState;

		/// <summary>
		/// Guid.Empty in any of these three fields drops the matching cost center, location or org
		/// unit condition.
		/// </summary>
		public readonly Guid ConditionCostCenter;
		public readonly Guid ConditionLocation;
		public readonly Guid ConditionOrgUnit;

		/// <summary>
		/// A null or empty string here drops the matching prefix filter.
		/// </summary>
		public readonly string FilterByName;
		public readonly string FilterByEnvironment;
		public readonly string FilterByInventoryNumber;
		/// <summary>
		/// When true, targets that already have an active exceptional-software demand are excluded.
		/// </summary>
		public readonly bool FilterBySoftware;
		public readonly bool Enabled;

		/// <summary>
		/// A rule counts as a data-query rule as soon as a non-empty DataQueryId is set.
		/// </summary>
		public bool IsDataQuery => DataQueryId != Guid.Empty;

		public DemandRuleSettings(Guid id, Guid objId, Guid licenseModel, Guid targetSoftware, Guid targetSoftwareObjId, int language,
			int targetSoftwareState, Guid conditionCostCenter, Guid conditionLocation, Guid conditionOrgUnit, string filterByName,
			string filterByEnvironment, string filterByInventoryNumber, bool filterBySoftware, string effectiveStatuses, bool combineCondition, 
			Guid dataQueryId, Guid dataQueryFilter, string schemaClassName, string querySchemaType, bool enabled)
		{
			RuleId = id;
			RuleObjId = objId;
			LicenseModel = licenseModel;
			TargetSoftware = targetSoftware;
			TargetSoftwareObjId = targetSoftwareObjId;
			Language = language;
			EffectiveStatuses = effectiveStatuses;
			CombineCondition = combineCondition;
			DataQueryId = dataQueryId;
			DataQueryFilterId = dataQueryFilter;
			SchemaClassName = schemaClassName;
			QuerySchemaType = querySchemaType;

			TargetSoftwareState = targetSoftwareState;

			ConditionCostCenter = conditionCostCenter;
			ConditionLocation = conditionLocation;
			ConditionOrgUnit = conditionOrgUnit;

			FilterByName = filterByName;
			FilterByEnvironment = filterByEnvironment;
			FilterByInventoryNumber = filterByInventoryNumber;
			FilterBySoftware = filterBySoftware;
			Enabled = enabled;
		}
	}
}
