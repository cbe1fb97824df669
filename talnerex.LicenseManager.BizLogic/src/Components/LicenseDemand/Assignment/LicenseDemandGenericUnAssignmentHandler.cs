/*
 * Builds the text of a query condition that selects which existing license assignments may be
 * released to serve a demand. The condition depends on the usage and type being assigned and on
 * the usage and type being released. The handler only stores these four values through its base
 * constructor. GetConditions then concatenates clauses for license model, software, priority or
 * exclusive capacity, version distance, OEM restriction, provider or OU matching, and pool scope,
 * using named parameters that the code running the condition has to bind.
 */
using System;
using System.Text;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment
{
    internal class LicenseDemandGenericUnAssignmentHandler : GenericUnAssignmentHandler<LicenseDemandAssignmentInfo>
    {
        /// <summary>
        /// The constructor takes assignment usage and type, then release usage and type. The base
        /// receives them as both usages first and both types second, so keep this mapping when
        /// changing either signature.
        /// </summary>
        internal LicenseDemandGenericUnAssignmentHandler(LicenseUsage assignmentUsage, AssignmentType assignmentType, LicenseUsage unAssignmentUsage, AssignmentType unAssignmentType)
            : base(assignmentUsage, unAssignmentUsage, assignmentType, unAssignmentType)
        {
        }

        protected override string GetConditions(LicenseUsage assignmentUsage, LicenseUsage unAssignmentUsage, AssignmentType assignmentType, AssignmentType unAssignmentType, LicenseDemandAssignmentInfo demand)
        {
            // An OEM assignment usage may only release OEM, license-model-change or
            // least-version-difference assignments. Any other combination throws
            // NotSupportedException before any text is built.
            if ((assignmentUsage & LicenseUsage.OEM) == LicenseUsage.OEM && unAssignmentUsage != LicenseUsage.OEM &&
                unAssignmentUsage != LicenseUsage.ChangeLicenseModel && !(unAssignmentUsage == LicenseUsage.LeastDifferenceOfVersion))
            {
                throw new NotSupportedException();
            }

            var builder = new StringBuilder();

            // LicenseModel: In case of ChangeLicenseModel the license assignment is only valid 
            // for the original (current) license model of the demand (usage == LeastDifferenceOfVersion)
            if (unAssignmentUsage == LicenseUsage.ChangeLicenseModel)
            {
                // With no original license model recorded, the condition becomes 1 = 0. That
                // matches no row, so the model-change handler releases nothing for this demand.
                if (demand.OriginalLicenseModel == Guid.Empty)
                {
                    builder.Append("1 = 0");
                    return builder.ToString();
                }
                builder.Append("AssignedLicense.LicenseModel = @originalLicenseModel");
            }
            else
            {
                builder.Append("AssignedLicense.LicenseModel = @licenseModel");
            }

            // Take the software check in usage == LicenseProvider out of priority, in case that 
            // the licensemodel is served from a sub-product
            if ((assignmentUsage & LicenseUsage.LicenseProvider) != LicenseUsage.LicenseProvider)
            {
                // Without the LicenseProvider flag, the license's software must belong to
                // @softwareOu. Default assignments need exactly @software; alternative ones need a
                // different software whose LicensesValidFor points to @software.
                builder.Append(" AND AssignedLicense.Software.T(SpsCommonClassBase).OU = @softwareOu");

                if (assignmentType == AssignmentType.DefaultLicense)
                {
                    builder.Append(" And AssignedLicense.Software = @software");
                }
                else
                {
                    builder.Append(
                        " AND AssignedLicense.Software <> @software AND AssignedLicense.Software.LicensesValidFor.ID = @software");
                }
            }
            else
            {
                // With the LicenseProvider flag, the software is checked against @licenseProvider
                // and @globalSoftware instead, falling back to the software itself when it has no
                // global software.
                builder.Append(
                    " AND AssignedLicense.Software.T(SpsCommonClassBase).OU = @licenseProvider");
                builder.Append(" AND ISNULL(AssignedLicense.Software.GlobalSoftware, AssignedLicense.Software) = @globalSoftware");
            }

            // Exclusive usage is the highest usage and 
            // is not restricted by priority
            if ((assignmentUsage & LicenseUsage.Exclusive) == LicenseUsage.Exclusive)
            {
                // Requires an exclusive-usage record for this license object, valid for @target,
                // with capacity left. For example, Count 5 and AssignedCount 5 gives 0 and
                // excludes the license, while AssignedCount 4 leaves 1 and keeps it.
                builder.Append(
                    @" AND EXISTS(SUBQUERY([SPSAssetClassLicenseExclusiveUsage] as r, r.id,
					r.[Expression-ObjectID] = base.AssignedLicense.[Expression-ObjectID] AND 
					r.ValidForTarget= @target AND (r.[Count] - r.AssignedCount) > 0))");
            }
            else
            {
                if (unAssignmentUsage == LicenseUsage.NearestLicensePool)
                {
                    // Nearest pool releases only rows with a lower priority than @priority. Every
                    // other non-exclusive case uses Priority >= @priority instead.
                    builder.Append(" AND Priority < @priority");

                    if (assignmentType == AssignmentType.AlternativeLicense &&
                        unAssignmentType == AssignmentType.AlternativeLicense)
                    {
                        // Null versions count as 1. The row is kept when its license is at least
                        // as close to @versionNumeric as to its current demand software's version.
                        // For example, license 8, current 5 and @versionNumeric 7 gives 3 >= 1, so
                        // it qualifies.
                        builder.Append(
                            " AND ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1)) >= ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - @versionNumeric) ");
                    }
                }
                else
                {
                    builder.Append(" AND Priority >=  @priority");
                }
            }

            // Least different version usage
            if (unAssignmentUsage == LicenseUsage.LeastDifferenceOfVersion)
            {
                // Matches rows whose license carries @softwareName while their demand software has
                // another name. It also matches rows whose license, with the name test relaxed to
                // either condition, is strictly closer to @versionNumeric than to the current
                // version. For example, license 10, current 5 and @versionNumeric 9 gives 5 > 1.
                builder.Append(@" AND ( (AssignedLicense.Software.Name = @softwareName AND AssignedLicense.Software.Name <> T(LCMLicenseDemandClassBase).Software.Name)");
                builder.Append(" OR \t( (AssignedLicense.Software.Name = @softwareName OR AssignedLicense.Software.Name <> T(LCMLicenseDemandClassBase).Software.Name)" +
                               " AND ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - ISNULL(CAST(T(LCMLicenseDemandClassBase).Software.Template.VersionNumeric, integer), 1)) > ABS(ISNULL(CAST(AssignedLicense.Software.Template.VersionNumeric, integer), 1) - @versionNumeric) )");
                builder.Append(" )");
            }

            // OEM restriction
            if ((assignmentUsage & LicenseUsage.OEM) == LicenseUsage.OEM)
            {
                // OEM assignments need licenses bound to devices through the restriction relation,
                // while all others need licenses with no such binding.
                builder.Append(
                    @" AND EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
										r1.RestrictedOnDevices = base.AssignedLicense )) ");
            }
            else
            {
                // Unrestricted licenses must also match on the Exclusive column: it must be 1 only
                // when the released usage is Exclusive, and 0 otherwise.
                builder.Append(
                    @" AND NOT EXISTS(Subquery([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r1, r1.id,
										r1.RestrictedOnDevices = base.AssignedLicense )) ");

                // exclusive restriction - just for not restricted licenses
                builder.Append(unAssignmentUsage == LicenseUsage.Exclusive
                    ? " AND Exclusive = 1 "
                    : " AND Exclusive = 0 ");
            }

            // LicenseProvider
            if (unAssignmentUsage == LicenseUsage.LicenseProvider)
            {
                // For provider release, the row's demand software must name the license software's
                // OU as its provider. Alternative release wants a different global software, and
                // default release wants the same one.
                builder.Append(@" AND T(LCMLicenseDemandClassBase).Software.=LicenseProvider = " +
                               "AssignedLicense.Software.T(SpsCommonClassBase).OU");
                builder.Append(unAssignmentType == AssignmentType.AlternativeLicense
                    ? @" And T(LCMLicenseDemandClassBase).Software.GlobalSoftware <> ISNULL(AssignedLicense.Software.GlobalSoftware, AssignedLicense.Software.id)"
                    : @" And T(LCMLicenseDemandClassBase).Software.GlobalSoftware = ISNULL(AssignedLicense.Software.GlobalSoftware, AssignedLicense.Software.id)");
            }
            else
            {
                // Otherwise the demand software and the license software must share an OU, and
                // must differ for alternative release or be the same for default release.
                builder.Append(@" AND T(LCMLicenseDemandClassBase).Software.T(SpsCommonClassBase).OU = " +
                               "AssignedLicense.Software.T(SpsCommonClassBase).OU");
                builder.Append(unAssignmentType == AssignmentType.AlternativeLicense
                    ? @" And T(LCMLicenseDemandClassBase).Software <> AssignedLicense.Software.id"
                    : @" And T(LCMLicenseDemandClassBase).Software = AssignedLicense.Software.id");
            }

            // Check location
            if (demand.Owner.Locations.Length > 0)
            {
                builder.Append(@" AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSOrgUnitClassBase] as lpr3, lpr3.ID, lpr3.UsageOrgUnits = base.AssignedLicense.LicensePool AND ((base.AssignedLicense.LicensePool.FullHierarchyOU = 0 AND lpr3.LicensePools = @demandOu) OR (base.AssignedLicense.LicensePool.FullHierarchyOU = 1 AND lpr3.LicensePools IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou, ou.Parent, ou.Child = @demandOu) )) ))");
            }

            // Check OrgUnits
            if (demand.Owner.OrgUnits.Length > 0)
            {
                builder.Append(@" AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSLocationClassBase] as lpr1, lpr1.ID, lpr1.UsageLocations = base.AssignedLicense.LicensePool AND ((base.AssignedLicense.LicensePool.FullHierarchyLocation = 0 AND lpr1.LicensePools = @demandLocation) OR (base.AssignedLicense.LicensePool.FullHierarchyLocation = 1 AND lpr1.LicensePools IN SUBQUERY([Schema-PC-SPSLocationType-SPSCommonClassBase-Location] AS loc, loc.Parent, loc.Child = @demandLocation) )) ))");
            }

            // Kostenstelle is only valid for global licenses
            if (demand.Owner.CostCenters.Length > 0)
            {
                // The pool must be usable by @globalCostCenter or @demandCostCenter. This clause
                // is added only when the demand owner has cost centers.
                builder.Append(@" AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSCostCenterClassBase] as lpr, lpr.ID, lpr.UsageCostCenters = base.AssignedLicense.LicensePool AND lpr.LicensePools IN (@globalCostCenter, @demandCostCenter) )) ");
            }

            return builder.ToString();
        }
    }
}
