/*
 * Assigns available licenses to a license demand until its shortfall is covered. AssignLicenses
 * reloads the demand, refreshes its statistics and runs an ordered list of assignment steps
 * against the same demand object, stopping once MissingCount reaches zero. AssignLicensesToDemand
 * handles one set of usage flags and one assignment type: it checks preconditions, then repeatedly
 * queries for a matching license, tries the assignment and marks the license Assigned on success.
 * When an assignment needs consolidation after a license model change, it switches the demand's
 * model, resets its count and reactivates it, which ends that loop.
 */
using System;
using System.Text;
using System.Collections.Generic;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Common;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment.AssignmentStep;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment
{
    /// <summary>
    /// Give license demands manager logic
    /// </summary>
    public class AssignmentLicenseDemandManager
    {
        /// <summary>
        /// ctor.
        /// </summary>
        private AssignmentLicenseDemandManager() { }

        /// <summary>
        /// Gets singleton instance of <see cref="AssignmentLicenseDemandManager"/>.
        /// </summary>
        public static AssignmentLicenseDemandManager Instance { get; protected set; } = new AssignmentLicenseDemandManager();

        /// <summary>
        /// Assign licenses to license demand.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="demandObjId"></param>
        public virtual int AssignLicenses(ProcessContext ctx, Guid demandObjId)
        {
            //There is a chance that the demand was deleted when it is actually being assigned and reached this place in that case we should not make an effort to assign it to license
            var demandInfo = DemandAssignmentInfoProvider.Instance.GetFirstDemandAssignmentInfo(demandObjId, string.Empty, null);

            // Returning 0 reports no shortfall for a demand that no longer exists, and in that
            // case no statistics are updated and no step runs.
            if (demandInfo == null)
            {
                LogHelper.LogDebug(string.Format("Attempt to assign licenses to deleted demand '{0}'", demandObjId));
                return 0;
            }

            // Statistics are refreshed before any step runs, keyed by the demand's object id
            // rather than the loaded info object.
            LicenseDemandStatistics.UpdateDemandStatistics(demandObjId);

            // A new step list is built on every call, so a change to the automatic license-model
            // setting takes effect on the next assignment.
            var steps = GetAssignmentSteps();

            foreach (var step in steps)
            {
                // MissingCount is checked before each step, so a demand that is already covered
                // runs no step at all, and once a step covers it every later step is skipped.
                if (demandInfo.MissingCount > 0)
                    step.AssignLicensesToDemand(demandInfo, ctx);
                else
                    break;
            }

            // The result is the shortfall left on the same demandInfo object the steps received; 0
            // means fully covered.
            return demandInfo.MissingCount;
        }

        /// <summary>
        /// Assign all possible licenses to demand with the specified AssignmentType.
        /// </summary>
        internal virtual int AssignLicensesToDemand(ProcessContext ctx, LicenseDemandAssignmentInfo demand, LicenseUsage licenseUsage, AssignmentType assignmentType, ref int assignedCount)
        {
            int missingCount;
            // When preconditions fail, no license is queried. The returned value depends on the
            // cause: missing exclusive rights or an empty software id or owner return the demand's
            // full MissingCount, while an alternative-license call for software with no
            // LicensesValidFrom entry returns 0.
            if (!IsAssignmentConditionsMet(demand, licenseUsage, assignmentType, out missingCount))
            {
                LogHelper.LogDebug(string.Format("Demand license assignment finished before calculations(conditions not met): DemandID = {0}, Type = {1}, Usage = {2}", demand.Id, assignmentType.ToString(), licenseUsage.ToString()));
                return missingCount;
            }

            // NotAssigned is only a starting value that lets the loop condition admit the first
            // iteration.
            var result = AssignmentAttemptResult.NotAssigned;

            // Licenses are fetched one at a time while something is missing. The loop stops after
            // a consolidation or impossible model change, or when no matching license is left; any
            // other result leads to another query.
            while (demand.MissingCount > 0
                    && result != AssignmentAttemptResult.ConsolidationRequiredAfterModelChange
                    && result != AssignmentAttemptResult.ModelChangeNotPossible)
            {
                var license = GetLicenseForAssignment(demand, licenseUsage, assignmentType);

                if (license == null)
                {
                    break;
                }

                LogHelper.LogDebug(string.Format("Assign Demand to License:  DemandID = {0}, LicenseID = {1}.", demand.ObjectId, license.ObjectId));

                // assignedCount is passed by reference, so each successful attempt adds to the
                // caller's running total across iterations.
                result = AssignmentHelper.TryAssignFromDemandSide(ctx, demand, license, licenseUsage, ref assignedCount);

                // Both a plain assignment and an assignment with a model change move the license
                // into the Assigned state.
                if (result == AssignmentAttemptResult.Assigned || result == AssignmentAttemptResult.AssignedWithLicenseModelChange)
                {
                    SetLicenseAssignedState(ctx, license);
                }
                else if (result == AssignmentAttemptResult.ConsolidationRequiredAfterModelChange)
                {
                    // Order matters: the demand takes the license's model first, then its count is
                    // reset so it is recalculated from the license's CountExpression, and only
                    // then is it reactivated. The while condition then ends the loop on this
                    // result.
                    AssignmentModelChangeHelper.ChangeLicenseModel(demand, license.LicenseModel);

                    //Reset count to auto recalculate
                    LicenseDemandManager.Instance.ResetDemandCount(license.CountExpression, demand.ObjectId);

                    //After switching license models recalculate assignments
                    LicenseDemandManager.Instance.ReactivateDemandFromStateNew(demand.ObjectId);
                }
            }

            return demand.MissingCount;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one decides the out value;
        /// missingCount stays 0 unless a check sets it.
        /// </summary>
        private bool IsAssignmentConditionsMet(LicenseDemandAssignmentInfo demandInfo, LicenseUsage licenseUsage, AssignmentType assignmentType, out int missingCount)
        {
            missingCount = 0;

            if (NoRightsForExclusiveUsageLicense(demandInfo, licenseUsage))
            {
                missingCount = demandInfo.MissingCount;
                return false;
            }

            if (AlternativeLicenseCannotBeDowngraded(demandInfo, assignmentType))
            {
                return false;
            }

            // The license query uses the demand's software and owner details, so a demand lacking
            // either is not searched.
            if (demandInfo.Software.Id == Guid.Empty || demandInfo.Owner.IsEmpty)
            {
                missingCount = demandInfo.MissingCount;
                return false;
            }

            return true;
        }

        private bool NoRightsForExclusiveUsageLicense(LicenseDemandAssignmentInfo demandInfo, LicenseUsage licenseUsage)
        {
            // Only applies when the usage flags include Exclusive; other usages never fail this
            // check.
            var exclusiveUsage = (licenseUsage & LicenseUsage.Exclusive) == LicenseUsage.Exclusive;

            if (!exclusiveUsage)
                return false;

            // The demand's own Target is used; Guid.Empty falls back to the owner's TargetOu.
            var targetOusg = demandInfo.Target != Guid.Empty ? demandInfo.Target : demandInfo.Owner.TargetOu;

            // Counts exclusive-usage records for that target that still have capacity. For
            // example, Count 5 with AssignedCount 5 leaves 0 and is not counted, so if no other
            // record exists the check fails.
            var recordCount = DataLayerHelper.GetRecordCount("SPSAssetClassLicenseExclusiveUsage", string.Format("ValidForTarget='{0}' AND ([Count] - AssignedCount) > 0", targetOusg));

            return recordCount == 0;
        }

        private bool AlternativeLicenseCannotBeDowngraded(LicenseDemandAssignmentInfo demandInfo, AssignmentType assignmentType)
        {
            // Only alternative-license calls are restricted here; default-license calls always
            // pass.
            if (assignmentType != AssignmentType.AlternativeLicense)
            {
                return false;
            }

            // Evaluated on the demand's software record; when it has no LicensesValidFrom entry
            // the call ends without querying licenses.
            var hasLicenseValidFor = ClassReader.EvaluateCondition("SpsSoftwareClassBase", demandInfo.Software.Id, "LicensesValidFrom.ID is not null");

            return (!hasLicenseValidFor);
        }

        /// <summary>
        /// Builds a condition string piece by piece, then runs it with up to four org-unit and
        /// location variants and returns the first license found, or null.
        /// </summary>
        private LicenseAssignmentInfo GetLicenseForAssignment(LicenseDemandAssignmentInfo demandInfo, LicenseUsage licenseUsage, AssignmentType assignmentType)
        {
            var objectCondition = new StringBuilder();

            // The demand object stays tagged with this assignment type after the call, even when
            // null is returned.
            demandInfo.AssignmentType = assignmentType;
            // In model-change mode, licenses of another model qualify, but only for demands whose
            // count is recalculated automatically; all other demands get null immediately.
            if ((licenseUsage & LicenseUsage.ChangeLicenseModel) == LicenseUsage.ChangeLicenseModel) //Find any licenses with different license model
            {
                if (!demandInfo.RecalculateCountAutomatically)
                    return null;

                // Same-model licenses are allowed only when the demand has an
                // OriginalLicenseModel, by splicing a constant true or false into the condition.
                // The license's model must also equal its software's model and be one of the
                // demand software's relevant models.
                var restrictOriginalLicenseModel = demandInfo.OriginalLicenseModel != Guid.Empty ? "1=1" : "1=0";

                objectCondition.Append(" (LicenseModel <> @demandLicenseModel OR (LicenseModel = @demandLicenseModel AND " + restrictOriginalLicenseModel + ")) AND LicenseModel = Software.LicenseModel");
                objectCondition.Append(@" AND EXISTS(Subquery(SPSSoftwareClassRelevantLicenseModels as rlm, rlm.ID, 
													rlm.T(SPSSoftwareClassBase).ID = @demandSoftware AND 
													rlm.LicenseModel = base.LicenseModel ))");
            }
            else
            {
                objectCondition.AppendFormat(" LicenseModel = @demandLicenseModel");
            }

            // Only valid licenses in Active or Assigned state are candidates; the enum values are
            // inlined as integers.
            objectCondition.AppendFormat(" AND ValidationResult = {0} AND T(SPSAssetClassLicenseState).State IN ({1}, {2})",
                (int)LicenseValidationResult.Valid, (int)LicenseState.Active, (int)LicenseState.Assigned);

            // Default licenses must belong to the demand's software, or with the LicenseProvider
            // flag to the global software under the provider's OU. Alternative licenses must allow
            // downgrades and be valid for that software.
            if (assignmentType == AssignmentType.DefaultLicense)
            {
                if ((licenseUsage & LicenseUsage.LicenseProvider) == LicenseUsage.LicenseProvider)
                {
                    objectCondition.Append(" And ISNULL(Software.GlobalSoftware, Software) = @globalSoftware AND Software.T(SpsCommonClassBase).OU = @licenseProvider");
                }
                else
                {
                    objectCondition.Append(" And Software = @demandSoftware");
                }
            }
            else if (assignmentType == AssignmentType.AlternativeLicense)
            {
                if ((licenseUsage & LicenseUsage.LicenseProvider) == LicenseUsage.LicenseProvider)
                {
                    objectCondition.Append(" And AllowDowngrades = 1 AND (Software.GlobalSoftware.LicensesValidFor.ID = @globalSoftware OR Software.LicensesValidFor.ID =  @globalSoftware) AND Software.T(SpsCommonClassBase).OU = @licenseProvider");
                }
                else
                {
                    objectCondition.AppendFormat(" And AllowDowngrades = 1 AND Software.LicensesValidFor.ID =  @demandSoftware ");
                }
            }

            // Skipped only for alternative licenses with the Direct flag. Otherwise the demand
            // must have a source with no source demand or whose source demand has no original
            // license model, or be manual. The object id is formatted in at once, so these braces
            // don't clash with the {0} and {1} placeholders added later.
            if (assignmentType != AssignmentType.AlternativeLicense || (licenseUsage & LicenseUsage.Direct) != LicenseUsage.Direct)
            {
                objectCondition.Append(string.Format(@" And (
					Exists(Subquery(
						LCMLicenseDemandClassSource as ds, ds.Id, 
						ds.[Expression-ObjectID] = '{0}' And (
							ds.SourceDemand Is Null Or ds.SourceDemand.OriginalLicenseModel is null
						)
					))
					OR
					Exists(Subquery(
						LCMLicenseDemandClassBase as d, d.Id, 
						d.[Expression-ObjectID] = '{1}' And d.Manual = 1
					))
				)", demandInfo.ObjectId, demandInfo.ObjectId)); //demand dependence from license
            }

            if ((licenseUsage & LicenseUsage.LicenseProvider) == LicenseUsage.LicenseProvider)
            {
                switch (assignmentType)
                {
                    case AssignmentType.DefaultLicense:
                        objectCondition.Append(" And ISNULL(Software.GlobalSoftware, Software) = @globalSoftware AND Software.T(SpsCommonClassBase).OU = @licenseProvider");
                        break;
                    case AssignmentType.AlternativeLicense:
                        objectCondition.Append(" And AllowDowngrades = 1 AND (Software.GlobalSoftware.LicensesValidFor.ID = @globalSoftware OR Software.LicensesValidFor.ID =  @globalSoftware) AND Software.T(SpsCommonClassBase).OU = @licenseProvider");
                        break;
                }
            }
            else
            {
                switch (assignmentType)
                {
                    case AssignmentType.DefaultLicense:
                        objectCondition.Append(" And Software = @demandSoftware");
                        break;
                    case AssignmentType.AlternativeLicense:
                        objectCondition.AppendFormat(" And AllowDowngrades = 1 AND Software.LicensesValidFor.ID =  @demandSoftware ");
                        break;
                }
            }

            // A license qualifies if it has free count, or if it has infinite count and no
            // base-license association marked BaseLicenseAvailable = 0; the group's closing
            // parenthesis is on the next line.
            objectCondition.AppendFormat(" AND (T(SPSAssetClassLicenseState).FreeCount > 0");
            objectCondition.AppendFormat(@" OR (T(SPSAssetClassLicenseState).CountInfinite = 1 AND NOT EXISTS(Subquery(SPSAssetClassLicenseBaseLicense as assoc, assoc.ID, assoc.BaseLicense = base.ID AND assoc.BaseLicenseAvailable = 0)) ))");

            // OEM usage requires a device restriction matching the demand target. Every other
            // usage excludes device-restricted licenses, and Exclusive also requires
            // exclusive-usage capacity for the exclusive target.
            if ((licenseUsage & LicenseUsage.OEM) == LicenseUsage.OEM)
            {
                objectCondition.Append(@" AND EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r, r.id,
							r.RestrictedOnDevices = base.[ID] AND r.Licenses = @target))");
            }
            else
            {
                objectCondition.Append(@" AND NOT EXISTS(SUBQUERY([SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] as r, r.id, r.RestrictedOnDevices = base.[ID]))");

                if ((licenseUsage & LicenseUsage.Exclusive) == LicenseUsage.Exclusive)
                {
                    objectCondition.Append(@" AND EXISTS(SUBQUERY(SPSAssetClassLicenseExclusiveUsage as r, r.id,
						r.[Expression-ObjectID] = base.[Expression-ObjectID] AND r.ValidForTarget= @exclusiveTarget AND (r.[Count] - r.AssignedCount) > 0))");
                }
            }

            // {0} stays a literal placeholder, filled later with a location clause; with no
            // locations it is never appended and the location variants have no effect.
            if (demandInfo.Owner.Locations.Length > 0)
            {
                objectCondition.Append(@"
					AND (
						{0}
					)");
            }


            // {1} is filled later with an org-unit clause, and only appears when the owner has org
            // units.
            if (demandInfo.Owner.OrgUnits.Length > 0)
            {
                objectCondition.Append(@"
					AND (
						{1}
					)");
            }

            if (demandInfo.Owner.CostCenters.Length > 0)
            {
                // The license's pool must be linked to the demand's cost center or the global cost
                // center.
                objectCondition.Append(" AND EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSCostCenterClassBase] as lpr, lpr.ID, lpr.UsageCostCenters = base.LicensePool AND lpr.LicensePools IN (@globalCostCenter, @demandCostCenter) )) ");
            }

            // Start time for the elapsed time written to the debug log after the search.
            var start = DateTime.Now;

            // Each array holds a hierarchy variant, matching pools flagged for full hierarchy
            // whose unit is a parent of the demand's unit, and an exact-match variant for pools
            // without that flag.
            var orgUnitCheckWithFullHierarchy = new string[]
            {
                "EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSOrgUnitClassBase] as lpr3, lpr3.ID, lpr3.UsageOrgUnits = base.LicensePool AND base.LicensePool.FullHierarchyOU = 1 AND lpr3.LicensePools IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou, ou.Parent, ou.Child = @demandOu) ))",
                "EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSOrgUnitClassBase] as lpr4, lpr4.ID, lpr4.UsageOrgUnits = base.LicensePool AND base.LicensePool.FullHierarchyOU = 0 AND lpr4.LicensePools = @demandOu))" //without hierarchy, simple equality is mandatory
            };

            var locationCheckWithFullHierarchy = new string[]
             {
                "EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSLocationClassBase] as lpr1, lpr1.ID, lpr1.UsageLocations = base.LicensePool AND base.LicensePool.FullHierarchyLocation = 1 AND lpr1.LicensePools IN SUBQUERY([Schema-PC-SPSLocationType-SPSCommonClassBase-Location] AS loc, loc.Parent, loc.Child = @demandLocation) ))",
                "EXISTS(SUBQUERY([SchemaRelation-LCMLicensePoolClassBase2SPSLocationClassBase] as lpr2, lpr2.ID, lpr2.UsageLocations = base.LicensePool AND base.LicensePool.FullHierarchyLocation = 0 AND lpr2.LicensePools = @demandLocation))"   //without hierarchy, simple equality is mandatory
             };

            LicenseAssignmentInfo license = null;
            // Attempts run in this order until one returns a license: location hierarchy with
            // org-unit hierarchy, location exact with org-unit hierarchy, location hierarchy with
            // org-unit exact, then both exact. Extra format arguments are ignored when their
            // placeholder was not appended.
            for (int j = 0; license == null && j < orgUnitCheckWithFullHierarchy.Length; j++)
            {
                for (int i = 0; license == null && i < locationCheckWithFullHierarchy.Length; i++)
                {
                    // The @ names are not bound here; the condition string and demandInfo both go
                    // to the provider.
                    license = LicenseAssignmentInfoProvider.Instance.GetLicenseAssignmentInfo(Guid.Empty, string.Format(objectCondition.ToString(), locationCheckWithFullHierarchy[i], orgUnitCheckWithFullHierarchy[j]), demandInfo);
                }
            }

            // The text "null" is logged when nothing matched.
            string licenseObjId = license != null ? license.ObjectId.ToString() : "null";
            LogHelper.LogDebug(string.Format("License ='{0}' was found for DemandObjectId = '{1}'. Elapsed time {2}", licenseObjId, demandInfo.ObjectId, DateTime.Now - start));

            return license;
        }

        /// <summary>
        /// Step order sets priority: OEM, then exclusive, direct and license-provider usage, each
        /// followed by its downgrade variant.
        /// </summary>
        private IEnumerable<LicenseDemandAssignmentStep> GetAssignmentSteps()
        {
            var assignmentSteps = new List<LicenseDemandAssignmentStep>
            {
                new AssignOemLicensesToDemand(),
                new AssignOemDowngradeLicensesToDemand(),
                new AssignExclusiveLicensesToDemand(),
                new AssignExclusiveDowngradeLicensesToDemand(),
                new AssignDirectLicensesToDemand(),
                new AssignDirectDowngradeLicensesToDemand(),
                new AssignLicenseProviderLicensesToDemand(),
                new AssignLicenseProviderDowngradeLicensesToDemand()
            };

            // Model-change steps run last, and only when automatic license-model change is enabled
            // in the global configuration.
            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                assignmentSteps.Add(new AssignOEMLicensesToDemandWithDifferentLicenseModel());
                assignmentSteps.Add(new AssignLicensesToDemandWithDifferentLicenseModel());
            }
            return assignmentSteps;
        }

        private static void SetLicenseAssignedState(ProcessContext context, LicenseAssignmentInfo license)
        {
            // Moves the license to Assigned with reason Assign through the state manager, using
            // the license's type and object ids.
            StateManager.Instance.SetState<LicenseState, LicenseStateReason>(context, license.TypeId, license.ObjectId, LicenseState.Assigned, LicenseStateReason.Assign);
        }
    }
}
