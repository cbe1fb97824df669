/*
 * Loads one license record and turns it into a LicenseAssignmentInfo, and builds the ASQL filter
 * that picks which existing demand assignments may be released for a license. The provider runs a
 * FragmentRequestReport over the license class with a fixed column list and picks one row when
 * several match. It then maps that row's columns into the info object and clears the unlimited
 * flag when unavailable base-license associations exist. The unassignment handler builds a
 * condition string from usage flags, assignment types and the license's owner scope, using named
 * parameters such as @licenseModel, @software and @softwareOu that this class never adds itself.
 */
using Valnonex.Common;
using System;
using System.Data;
using System.Linq;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common.Extensions;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    public class LicenseAssignmentInfoProvider
    {
        #region Properties, indexers, events (in this order)
        /// <summary>
        /// Shared instance; the private constructor means instances are only created here.
        /// </summary>
        public static LicenseAssignmentInfoProvider Instance { get; protected set; } = new LicenseAssignmentInfoProvider();
        #endregion
        #region Constructors and destructor (in this order)
        private LicenseAssignmentInfoProvider()
        {
        }
        #endregion
        #region Public methods.

        /// <summary>
        /// Passes Guid.Empty and no demand, so the caller's where expression is used as given and
        /// no parameters are added.
        /// </summary>
        internal LicenseAssignmentInfo GetLicenseAssignmentInfo(string whereExpression)
        {
            return GetLicenseAssignmentInfo(Guid.Empty, whereExpression);
        }

        /// <summary>
        /// A non-empty licenseObjId replaces the caller's filter. Otherwise a demand only adds
        /// parameters, and whereExpression must reference them. Returns null when nothing matches.
        /// </summary>
        internal LicenseAssignmentInfo GetLicenseAssignmentInfo(Guid licenseObjId
            , string whereExpression
            , LicenseDemandAssignmentInfo demandInfo = null)
        {
            // OUDepth and LocationDepth are the depths of the pool's usage org unit and location;
            // their sum ranks rows below and becomes the pool priority.
            FragmentRequestReport spsAssetClassLicenseRequest = new FragmentRequestReport(
                DataSchemaHelper.SPSAssetClassLicenseId, @"ID, [Expression-ObjectID], LicensePool, 
				Software, Software.Name as SoftwareName, Software.Template.VersionNumeric as VersionNumeric, 
				LicenseModel, LicenseModel.CountExpression as CountExpression,
				LicenseModel.ConsolidationType as ConsolidationType,
				T(SPSAssetClassLicenseState).CountInfinite as CountInfinite, 
				T(SPSAssetClassLicenseState).FreeCount as FreeCount, 
				T(SPSAssetClassLicenseState).[Count] as [Count], 
				T(SPSAssetClassLicenseState).AvailableCount as AvailableCount, 
				Type, Type.IsMaintenance as IsMaintenance, 
				LicensePool.FullHierarchyLocation as AllowInheritanceByLocation, LicensePool.FullHierarchyOU as AllowInheritanceByOrgUnit, AllowDowngrades, 
				Subquery([Schema-SPSOrgUnitType-SPSCommonClassBase-OU] as ou, ou.Depth, ou.IDBase = base.LicensePool.UsageOrgUnits.Id) as OUDepth,
				Subquery([Schema-SPSLocationType-SPSCommonClassBase-Location] as loc, loc.Depth, loc.IDBase = base.LicensePool.UsageLocations.Id) as LocationDepth,
				Software.T(SpsCommonClassBase).OU as SoftwareOU, Software.GlobalSoftware as GlobalSoftware,Software.LicenseProvider as LicenseProvider");

            if (licenseObjId != Guid.Empty)
            {
                spsAssetClassLicenseRequest.AsqlParameters.Add("@licenseObjId", licenseObjId);
                // Overwrites the caller's whereExpression, so any filter passed with a license id
                // is ignored.
                whereExpression = "[Expression-ObjectID] = @licenseObjId";
            }
            else if (demandInfo != null)
            {
                // Reads the first element of the owner's cost centers, org units and locations
                // below, so each must hold at least one entry.
                spsAssetClassLicenseRequest.AsqlParameters.Add("@demandLicenseModel", demandInfo.LicenseModel);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@demandSoftware", demandInfo.Software.Id);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@globalSoftware", demandInfo.Software.GlobalSoftware);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@licenseProvider", demandInfo.Software.LicenseProvider);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@target", demandInfo.Target);
                // Falls back to the owner's TargetOu when the demand has no explicit target.
                spsAssetClassLicenseRequest.AsqlParameters.Add("@exclusiveTarget", demandInfo.Target != Guid.Empty ? demandInfo.Target : demandInfo.Owner.TargetOu);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@globalCostCenter", LicenseTransfer.GlobalCostCenterID);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@demandCostCenter", demandInfo.Owner.CostCenters[0]);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@demandOu", demandInfo.Owner.OrgUnits[0]);
                spsAssetClassLicenseRequest.AsqlParameters.Add("@demandLocation", demandInfo.Owner.Locations[0]);
            }

            spsAssetClassLicenseRequest.Where = whereExpression;
            spsAssetClassLicenseRequest.Load();

            DataTable data = spsAssetClassLicenseRequest.DataSet.Tables[spsAssetClassLicenseRequest.SelectTableName];
            if (data.Rows.Count <= 0)
                return null;

            DataRow row = data.Rows[0];
            // Several matches are narrowed to one row; with exactly one row, that row is used
            // directly.
            if (data.Rows.Count > 1)
            {
                if (demandInfo != null && demandInfo.AssignmentType == AssignmentType.AlternativeLicense)
                {
                    // Rows are sorted by deepest pool first, then by closest version, and grouped
                    // by name; GroupBy keeps first-appearance order and element order. Example:
                    // demand version 5, equal depths, rows at versions 4 and 7 give distances 1
                    // and 2, so version 4 comes first. A missing version counts as 1.
                    var grouped = data
                        .AsEnumerable()
                        .OrderByDescending(r => r.ParseInt("OUDepth") + r.ParseInt("LocationDepth"))
                        .ThenBy(r => Math.Abs(r.ParseInt("VersionNumeric", 1) - demandInfo.Software.VersionNumber))
                        .GroupBy(r => r.ParseString("SoftwareName"));
                    // A group named like the demand's software wins, and its best-ranked row is
                    // taken. Otherwise the first group's first row is simply the best-ranked row
                    // overall.
                    var groupWithSameName = grouped.Where(g => g.Key == demandInfo.Software.Name);
                    if (groupWithSameName.Any())
                    {
                        row = groupWithSameName.First().First();
                    }
                    else
                    {
                        row = grouped.First().First();
                    }
                }
                else
                {
                    // The deepest pool wins; OrderByDescending is stable, so ties keep the order
                    // in which rows were loaded.
                    row = data.AsEnumerable()
                        .OrderByDescending(r => r.ParseInt("OUDepth") + r.ParseInt("LocationDepth"))
                        .First();
                }
            }
            return GetLicenseAssignmentInfo(row);
        }
        #endregion
        #region Non-Public methods (including private/guard methods).
        /// <summary>
        /// Maps one result row of the query above into a LicenseAssignmentInfo; column names must
        /// match the aliases in that query.
        /// </summary>
        private LicenseAssignmentInfo GetLicenseAssignmentInfo(DataRow licenseRow)
        {
            Guid licenseObjId = licenseRow["ID"].ParseGuid();
            Guid licenseCustomId = licenseRow["Expression-ObjectID"].ParseGuid();
            // The asset type id is resolved by name on every call.
            var result = new LicenseAssignmentInfo(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeLicense"), licenseCustomId, licenseObjId);

            Guid licensePoolId = licenseRow["LicensePool"].ParseGuid(Guid.Empty);
            // A null pool column yields Guid.Empty, which is passed on unchanged.
            result.Owner.FillByLicensePool(licensePoolId);

            result.Software = new SoftwareInfo();
            result.Software.Id = licenseRow["Software"].ParseGuid(Guid.Empty);
            result.Software.Name = licenseRow["SoftwareName"].ParseString(string.Empty);
            result.Software.Ownership = licenseRow["SoftwareOU"].ParseGuid(Guid.Empty);
            // An empty GlobalSoftware falls back to the software's own id; the
            // ISNULL(GlobalSoftware, id) in the handler's provider conditions uses the same
            // fallback.
            result.Software.GlobalSoftware = licenseRow["GlobalSoftware"].ParseGuid(result.Software.Id);
            result.Software.LicenseProvider = licenseRow["LicenseProvider"].ParseGuid(Guid.Empty);
            // Default version 1 matches the default used in ranking and the ISNULL(..., 1) in the
            // handler's version comparisons.
            result.Software.VersionNumber = licenseRow["VersionNumeric"].ParseInt(1);

            result.FreeCount = licenseRow["FreeCount"].ParseInt();
            result.UnlimitedCount = licenseRow["CountInfinite"].ParseBool();
            result.LicenseModel = licenseRow["LicenseModel"].ParseGuid(Guid.Empty);
            result.CountExpression = licenseRow["CountExpression"].ParseString(string.Empty);
            result.Type = (Common.DataContracts.LicenseType)licenseRow["Type"].ParseInt();
            result.IsMaintenance = licenseRow["IsMaintenance"].ParseBool();
            result.AllowRoamingByLocation = licenseRow["AllowInheritanceByLocation"].ParseBool();
            result.AllowRoamingByOrgUnit = licenseRow["AllowInheritanceByOrgUnit"].ParseBool();
            result.AllowDowngrades = licenseRow["AllowDowngrades"].ParseBool();
            // Same depth sum used to rank rows, e.g. OU depth 2 plus location depth 1 gives
            // priority 3.
            result.Owner.LicensePoolPriority = licenseRow["OUDepth"].ParseInt() + licenseRow["LocationDepth"].ParseInt();

            if (result.UnlimitedCount)
            {
                // Counts associations where this license is the base license and
                // BaseLicenseAvailable is 0; any such row makes the license count as limited.
                int baseAssignments = (int)DataLayerHelper.GetValue("SPSAssetClassLicenseBaseLicense assoc", "COUNT(assoc.ID)"
                    , string.Format("assoc.BaseLicense = '{0}' AND assoc.BaseLicenseAvailable = 0", licenseObjId));
                if (baseAssignments != 0)
                {
                    result.UnlimitedCount = false;
                }
            }

            return result;
        }

        #endregion
    }
	
	/// <summary>
	/// Supplies the license-specific filter text for the generic unassignment handler.
	/// </summary>
	internal class LicenseGenericUnAssignmentHandler:GenericUnAssignmentHandler<LicenseAssignmentInfo>
	{
        /// <summary>
        /// Keeps a demand unless all its sources come from demands that were fulfilled by
        /// consumer-level consolidation, had an original model and now carry the assigned license's
        /// model. The enum values are interpolated into the query text.
        /// </summary>
        private string DemandIsResultOfConsumerConsolidationAfterModelChangeFilter
        {
            get
            {
                return $@"	NOT EXISTS(SUBQUERY(
				LCMLicenseDemandClassSource as ds, ds.Id, 
				ds.[Expression-ObjectID] = base.[Expression-ObjectID] AND
				ds.SourceDemand.T(LCMLicenseDemandClassState)[State = {LCMDemandAssignmentStateEnumInto.Fulfilled} AND Reason = {LCMDemandAssignmentStateFulfilledReasonEnumInto.ConsumerLevelConsolidation}] AND
				ds.SourceDemand.OriginalLicenseModel IS NOT NULL AND 
				ds.SourceDemand.LicenseModel = base.AssignedLicense.LicenseModel
			)) OR
			EXISTS(SUBQUERY(
				LCMLicenseDemandClassSource as ds, ds.Id, 
				ds.[Expression-ObjectID] = base.[Expression-ObjectID] AND
				(
					ds.SourceDemand IS NULL OR
					ds.SourceDemand.OriginalLicenseModel IS NULL OR 
					ds.SourceDemand.LicenseModel <> base.AssignedLicense.LicenseModel
				)
			))
		";
            }
        }

        /// <summary>
        /// Arguments are forwarded in a different order: both usages first, then both assignment
        /// types.
        /// </summary>
        internal LicenseGenericUnAssignmentHandler(LicenseUsage assignmentUsage, AssignmentType assignmentType, LicenseUsage unAssignmentUsage, AssignmentType unAssignmentType)
		:base(assignmentUsage,unAssignmentUsage,assignmentType,unAssignmentType)
		{
		}

		protected override string GetConditions(LicenseUsage assignmentUsage, LicenseUsage unAssignmentUsage, AssignmentType assignmentType, AssignmentType unAssignmentType, LicenseAssignmentInfo license)
		{
			StringBuilder conditions=new StringBuilder();

			// unAssignmentUsage is tested with equality here and below, while assignmentUsage is
			// tested bitwise. A combined unassignment value therefore gives Exclusive = 0.
			conditions.Append(unAssignmentUsage==LicenseUsage.Exclusive?" Exclusive = 1 ":" Exclusive = 0 ");
			if(unAssignmentUsage==LicenseUsage.LicenseProvider)
			{
				conditions.Append(" And T(LCMLicenseDemandClassBase).Software.=LicenseProvider is not null");
				conditions.Append(" And T(LCMLicenseDemandClassBase).Software.GlobalSoftware is not null");
			}

			if(unAssignmentUsage==LicenseUsage.ChangeLicenseModel)
			{
				// Opens a bracket qualifier on the demand base class that stays open until the
				// closing bracket appended below. Everything in between filters inside it.
				conditions.Append(" And T(LCMLicenseDemandClassBase)[OriginalLicenseModel = @licenseModel");
			}
			else
			{
				conditions.Append(" And T(LCMLicenseDemandClassBase)[LicenseModel = @licenseModel");
			}

			// Without the LicenseProvider flag, the demand's software must have the same owning
			// OU. A default license needs the same software, while an alternative needs different
			// software whose LicensesValidFrom is @software. With the flag, @softwareOu is
			// compared with the software's LicenseProvider instead.
			if((assignmentUsage & LicenseUsage.LicenseProvider)!=LicenseUsage.LicenseProvider)
			{
				conditions.Append(" AND Software.T(SpsCommonClassBase).OU = @softwareOu");
				conditions.Append(assignmentType==AssignmentType.DefaultLicense?" And Software = @software":" And Software <> @software AND Software.LicensesValidFrom.ID = @software ");
			}
			else
			{
				conditions.Append(" AND Software.LicenseProvider = @softwareOu");
				conditions.Append(" And Software.=GlobalSoftware = @globalSoftware");
			}
			conditions.Append(" ] ");

			// A demand qualifies either when it has @softwareName but is assigned to differently
			// named software, or when its current version distance is strictly larger than this
			// license's. Example: demand 5, assigned 3, @versionNumeric 6 gives 2 > 1.
			if(unAssignmentUsage==LicenseUsage.LeastDifferenceOfVersion)
			{
				conditions.Append(" AND ( (T(LCMLicenseDemandClassBase).Software.Name = @softwareName AND AssignedLicense.Software.Name <> T(LCMLicenseDemandClassBase).Software.Name)");
				conditions.Append("\tOR \t( (T(LCMLicenseDemandClassBase).Software.Name = @softwareName OR AssignedLicense.Software.Name <> T(LCMLicenseDemandClassBase).Software.Name)");
				conditions.Append("\tAND ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1)) > ABS(@versionNumeric - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1)) )");
				conditions.Append("\t)");
			}
			
			// An exclusive assignment needs an exclusive-usage row of this license for the
			// demand's target (or its OU's demand entity) with remaining count above zero.
			if((assignmentUsage & LicenseUsage.Exclusive)==LicenseUsage.Exclusive)
			{
                conditions.Append(@"And Exists(Subquery([SPSAssetClassLicenseExclusiveUsage] as r, r.id, r.[Expression-ObjectID] = @licenseObjId 
					AND r.ValidForTarget = ISNULL(base.T(LCMLicenseDemandClassBase).Target, base.T(SPSCommonClassBase).OU.T(LCMDemandEntityClassBase).ID)  
					AND (r.[Count] - r.AssignedCount) > 0))");
			}
			else
			{
				if(unAssignmentUsage==LicenseUsage.NearestLicensePool)
				{
					// Returns a condition that matches nothing and discards the text built so far.
					if(!license.AllowRoamingByLocation &&!license.AllowRoamingByOrgUnit)
						return "1=0";

					// Only demands held by a pool of lower priority qualify. The version check
					// uses >= here, unlike the strict > in the least-difference branch, so equal
					// distances also pass.
					conditions.Append(" AND LicensePriority < @poolPriority");
					if(assignmentType==AssignmentType.AlternativeLicense
						&& unAssignmentType==AssignmentType.AlternativeLicense)
					{
						conditions.Append("\tAND ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1)) >= ABS(@versionNumeric - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1))");
					}
				}
			}

			// OEM: the demand's target must be a device this license is restricted to. The
			// currently assigned license must itself be device-restricted only when unassigning
			// for OEM, and must not be otherwise.
			if((assignmentUsage & LicenseUsage.OEM)==LicenseUsage.OEM)
			{
                conditions.Append(@" AND EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r2, r2.id,
								r2.RestrictedOnDevices = @licenseId AND r2.Licenses = base.T(LCMLicenseDemandClassBase).Target)) ");

                conditions.Append(@" AND " + (unAssignmentUsage== LicenseUsage.OEM ? string.Empty : "NOT") + @" EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
										r1.RestrictedOnDevices = base.AssignedLicense )) ");
			}
			else
			{
                // Non-OEM: neither this license nor the currently assigned one may be restricted
                // to devices.
                conditions.Append(@" AND NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
										r1.RestrictedOnDevices = @licenseId)) ");
                conditions.Append(@" AND NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r3, r3.id,
									r3.RestrictedOnDevices = base.AssignedLicense ))");
			}

			// The demand software's LicenseProvider must equal the assigned software's owning OU.
			// An alternative unassignment then needs a different global software, any other needs
			// the same one.
			if(unAssignmentUsage==LicenseUsage.LicenseProvider)
			{
				conditions.AppendFormat(@" AND T(LCMLicenseDemandClassBase).Software.=LicenseProvider = AssignedLicense.Software.T(SpsCommonClassBase).OU");
				conditions.AppendFormat(unAssignmentType==AssignmentType.AlternativeLicense?" And T(LCMLicenseDemandClassBase).Software.GlobalSoftware <> ISNULL(AssignedLicense.Software.GlobalSoftware, AssignedLicense.Software.id)":" And T(LCMLicenseDemandClassBase).Software.GlobalSoftware = ISNULL(AssignedLicense.Software.GlobalSoftware, AssignedLicense.Software.id)");
			}
			else
			{
                // With company codes in use, the demand software and the assigned software must
                // share an owning OU.
                if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
                {
                    conditions.AppendFormat(@" AND T(LCMLicenseDemandClassBase).Software.T(SpsCommonClassBase).OU = AssignedLicense.Software.T(SpsCommonClassBase).OU");
                }
                conditions.AppendFormat(unAssignmentType==AssignmentType.AlternativeLicense?" And T(LCMLicenseDemandClassBase).Software.Id  <> AssignedLicense.Software.id":" And T(LCMLicenseDemandClassBase).Software = AssignedLicense.Software.id");
			}

            // The consumer-consolidation filter is added only when unassigning alternative
            // licenses.
            if (unAssignmentType == AssignmentType.AlternativeLicense)
            {
                conditions.AppendFilterWithAndClause(DemandIsResultOfConsumerConsolidationAfterModelChangeFilter);
            }

			// With roaming, child org units or locations of the owner's ones also match, through
			// the parent-child schema. Without roaming, only the listed ones match.
			if(license.Owner.OrgUnits.Length!=0 || license.Owner.Locations.Length!=0)
			{
				if(license.Owner.OrgUnits.Length!=0)
				{
					conditions.AppendFormat(license.AllowRoamingByOrgUnit? @" And T(SPSCommonClassBase).OU IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou, ou.Child, ou.Parent IN (@orgUnits))"
						: @" And T(SPSCommonClassBase).OU IN (@orgUnits)");
				}

				if(license.Owner.Locations.Length!=0)
				{
					conditions.AppendFormat(license.AllowRoamingByLocation? @" AND T(SPSCommonClassBase).Location IN SUBQUERY([Schema-PC-SPSLocationType-SPSCommonClassBase-Location] AS loc, loc.Child, loc.Parent IN (@Locations))"
						: @" AND T(SPSCommonClassBase).Location In (@locations)");
				}
			}

			// The cost-center filter is skipped when the owner has no cost centers or any of them
			// is the global cost center.
			if(license.Owner.CostCenters.Length!=0 && !Array.Exists(license.Owner.CostCenters, costCenter => costCenter==LicenseTransfer.GlobalCostCenterID))
			{
				conditions.Append(@" AND T(SPSCommonClassBase).CostCenter In (@costCenters)");
			}

		    return conditions.ToString();
		}
		
	}
}
