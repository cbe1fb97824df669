/*
 * Assigns open license demands to one license and provides queries about existing
 * demand-to-license assignments. AssignDemands loads the license and seeds a running total from
 * the counts already assigned to it. It then runs a fixed, ordered list of assignment steps while
 * the license still has usage rights. A step, as the model-change step shows, calls back into
 * AssignDemandsToLicense. That method checks the conditions, loads candidate demands and tries
 * each one, updating the running total through a ref and setting demand states. The remaining
 * helpers compute assignment totals, build reduced-count fragments for existing assignments, and
 * detect assignments that exceed a license's count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Assignment;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment.AssignmentStep;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.StateManager;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    public class AssignmentLicenseManager
    {
        /// <summary>
        /// Shared instance through which the assignment steps call back into this manager.
        /// </summary>
        public static AssignmentLicenseManager Instance { get; protected set; } = new AssignmentLicenseManager();

        private AssignmentLicenseManager()
        {
        }

        /// <summary>
        /// Returns the count already assigned plus what each step adds; for example, with 5 already
        /// assigned and a first step adding 3 that leaves no free count, the result is 8 and the
        /// remaining steps are skipped.
        /// </summary>
        public virtual int AssignDemands(ProcessContext ctx, Guid licenseObjId)
        {
            LicenseAssignmentInfo license = LicenseAssignmentInfoProvider.Instance.GetLicenseAssignmentInfo(licenseObjId, string.Empty, null);
            if (license == null)
            {
                LogHelper.LogWarning(string.Format("Attempt to assign demands to deleted license '{0}'", licenseObjId));
                // A missing license is logged and raised as not found against the license asset
                // type rather than returning a count.
                throw new ObjectNotFoundException(SPSDataEngineSchemaReader.TypeGetIDFromName("SPSAssetTypeLicense"), licenseObjId);
            }

            int assignedCount;
            IEnumerable<LicenseAssignmentStep> assignmentSteps;

            // Only the summed count of existing assignments is used as the starting total; the
            // number of assignment rows is discarded.
            GetAssignmentsStatistics(licenseObjId, out _, out assignedCount);

            // Order matters: OEM, exclusive, direct and license-provider demands each run before
            // their downgrade variant, and the two model-change steps, when enabled, come last.
            assignmentSteps = GetAssignmentSteps();

            foreach (var step in assignmentSteps)
            {
                // Checked before every step including the first, so a limited license with no free
                // count returns the existing total without running any step.
                if (license.UnlimitedCount || license.FreeCount > 0)
                    assignedCount += step.AssignLicenseDemands(license, ctx);
                else
                    break;
            }

            return assignedCount;
        }

        /// <summary>
        /// Returns 0 when the preconditions fail, and otherwise the license's remaining rights
        /// after the attempts; the number of units assigned reaches the caller only through
        /// assignedCount.
        /// </summary>
        internal virtual int AssignDemandsToLicense(ProcessContext ctx, LicenseAssignmentInfo license, LicenseUsage licenseUsage, AssignmentType assignmentType, ref int assignedCount)
        {
            if (!IsAssignmentConditionsMet(license, licenseUsage, assignmentType))
            {
                LogHelper.LogDebug(string.Format("License assignment finished before calculations(conditions not met): LicenseID = {0}, Type = {1}, Usage = {2}", license.Id, assignmentType.ToString(), licenseUsage.ToString()));
                return 0;
            }
            // Materialized once so the emptiness check and the loop work on the same set of
            // demands.
            var demands = DemandAssignmentInfoProvider.Instance.GetDemandsForAssignment(license, assignmentType, licenseUsage).ToList();
            if (!demands.Any())
            {
                // With nothing to assign, the license's rights are returned unchanged.
                return license.UsageRightsLeftIncludingUnlimited;
            }
            // Totals only the demand counts handed over for model-change consolidation, not
            // regular assignments; with FreeCount 10 and such demands of 4 and 7, the counter
            // reaches 11 on the second one and the loop stops.
            int counter = 0;
            foreach (var demand in demands)
            {
                // The before and after difference is the amount this demand received; 8 before and
                // 11 after passes 3 to SetDemandState.
                var prevCount = assignedCount;
                var attemptResult = AssignmentHelper.TryAssignFromLicenseSide(ctx, demand, license, licenseUsage, ref assignedCount);
                if (attemptResult == AssignmentAttemptResult.Assigned ||
                    attemptResult == AssignmentAttemptResult.AssignedWithLicenseModelChange)
                {
                    SetDemandState(ctx, demand, assignedCount - prevCount);
                }
                //Special handling for un.licensed software demands with new automatic license model
                else if (attemptResult == AssignmentAttemptResult.ConsolidationRequiredAfterModelChange)
                {
                    // Such a demand is not assigned here: it takes the license's model and its
                    // count is reset against the license's count expression, so it is counted
                    // again before any later assignment.
                    AssignmentModelChangeHelper.ChangeLicenseModel(demand, license.LicenseModel);
                    LicenseDemandManager.Instance.ResetDemandCount(license.CountExpression, demand.ObjectId);
                    //Set Demand To state new to start Demand Lazy Aggregation
                    LicenseDemandManager.Instance.ReactivateDemandFromStateNew(demand.ObjectId);
                    counter += demand.Count;
                    if (counter >= license.FreeCount)
                    {
                        break;
                    }
                }
            }
            // Any other attempt result leaves the demand untouched, and the loop moves on to the
            // next one.
            LogHelper.LogDebug(string.Format("Assign License to Demands: LicenseID = {0}, finish assignments({1})", license.Id, assignmentType.ToString()));

            return license.UsageRightsLeftIncludingUnlimited;
        }

        /// <summary>
        /// Builds a new list on every call, and the configuration flag is read each time, so a
        /// change to it affects the next run.
        /// </summary>
        private IEnumerable<LicenseAssignmentStep> GetAssignmentSteps()
        {
            var retVal = new List<LicenseAssignmentStep>
            {
                new AssignOemDemandsToLicense(),
                new AssignOemDowngradeDemandsToLicense(),
                new AssignExclusiveDemandsToLicense(),
                new AssignExclusiveDowngradeDemandsToLicense(),
                new AssignDirectDemandsToLicense(),
                new AssignDirectDowngradeDemandsToLicense(),
                new AssignLicenseProviderDemandsToLicense(),
                new AssignLicenseProviderDowngradeDemandsToLicense()
            };

            if (GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableAutomaticChangeOfLicenseModel)
            {
                retVal.Add(new AssignOEMDemandsToLicenseWithDifferentLicenseModel());
                retVal.Add(new AssignDemandsToLicenseWithDifferentLicenseModel());
            }

            return retVal;
        }

        /// <summary>
        /// Any failing check blocks the assignment; the in-memory type check runs first, and the
        /// exclusive-rights and alternative checks may query the database before the software and
        /// owner emptiness check.
        /// </summary>
        private bool IsAssignmentConditionsMet(LicenseAssignmentInfo license, LicenseUsage licenseUsage, AssignmentType assignmentType)
        {
            if (LicenseTypeAndUsageMismatch(license, licenseUsage))
            {
                return false;
            }
            if (NoRightsForExclusiveUsageLicense(license.ObjectId, licenseUsage))
            {
                return false;
            }
            if (AlternativeLicenseCannotBeDowngraded(license, assignmentType))
            {
                return false;
            }
            // A license without software or with an empty owner cannot receive demands.
            if (license.Software.Id == Guid.Empty ||
                license.Owner.IsEmpty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies only when the usage includes the Exclusive flag; exclusive usage rows of this
        /// license that still have Count above AssignedCount are counted, and zero such rows means
        /// no rights are left. For example, rows 5/5 and 3/3 give 0 and block the assignment.
        /// </summary>
        private bool NoRightsForExclusiveUsageLicense(Guid licenseObjectId, LicenseUsage licenseUsage)
        {
            bool isExclusive = (licenseUsage & LicenseUsage.Exclusive) == LicenseUsage.Exclusive;
            if (!isExclusive)
            {
                return false;
            }

            int rightsLeft = DataLayerHelper.GetRecordCount("SPSAssetClassLicenseExclusiveUsage",
				string.Format("[Expression-ObjectID] = '{0}' AND ([Count] - AssignedCount) > 0", licenseObjectId));

            return rightsLeft == 0;
        }

        /// <summary>
        /// Only OEM licenses are restricted here: they need the OEM flag in the usage, and non-OEM
        /// licenses never count as a mismatch.
        /// </summary>
        private bool LicenseTypeAndUsageMismatch(LicenseAssignmentInfo license, LicenseUsage licenseUsage)
        {
            return (license.Type == LicenseType.OEM && !((licenseUsage & LicenseUsage.OEM) == LicenseUsage.OEM));
        }

        /// <summary>
        /// Relevant only for alternative-license assignment; it blocks when downgrades are
        /// disallowed or when the license's software has no LicensesValidFor entry.
        /// </summary>
        private bool AlternativeLicenseCannotBeDowngraded(LicenseAssignmentInfo license, AssignmentType assignmentType)
        {
            if (assignmentType != AssignmentType.AlternativeLicense)
            {
                return false;
            }
            if (!license.AllowDowngrades)
            {
                return true;
            }

            bool isAlternative = ClassReader.EvaluateCondition(
                "SpsSoftwareClassBase",
                license.Software.Id,
                "LicensesValidFor.ID is not null");

            return !isAlternative;
        }

        /// <summary>
        /// Joins assignments to licenses by license ID and filters on the license object ID; the
        /// ISNULL makes the count 0, not null, when no assignment exists.
        /// </summary>
        internal void GetAssignmentsStatistics(Guid licenseObjId, out int numberOfDemands, out int countOfDemands)
        {
            var columns = "COUNT(*) AS Number, ISNULL(SUM(A.[Count]), 0) AS [Count]";
            var from = "LCMLicenseDemandClassLicenseAssignment AS A INNER JOIN SPSAssetClassLicense AS L ON A.AssignedLicense = L.ID";
            var where = $"L.[Expression-ObjectID] = '{licenseObjId}'";

            var values = DataLayerHelper.GetValues(from, columns, where);

            numberOfDemands = (int)values["Number"];
            countOfDemands = (int)values["Count"];
        }

        /// <summary>
        /// Loads the assignment rows matching whereCondition and returns fragments with reduced
        /// counts, walking the rows in load order until countOff is used up; with
        /// removeAllAssignments, every row becomes a fragment with Count 0.
        /// </summary>
        internal virtual FragmentInfoCollection GetLicenseDemandAssignments(string whereCondition, AssignmentInfo assignmentInfo, int countOff, bool removeAllAssignments = false)
        {
            var request = new FragmentRequestBase("LCMLicenseDemandClassLicenseAssignment", ColumnSelectOption.DataColumnsOnly, "ID, [Count], [Expression-ObjectID] AS ObjID, AssignedLicense.Type.IsMaintenance as IsMaintenance");
            request.Where = whereCondition;
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            

            // The named parameters that the where condition can reference depend on the concrete
            // info type; for any other type, or null, none are added.
            if (assignmentInfo != null)
            {
                var assignmentLicenseInfo = assignmentInfo as LicenseAssignmentInfo;
                if (assignmentLicenseInfo != null)
                {
                    var globalSoftware = assignmentLicenseInfo.Software.GlobalSoftware;
                    if (assignmentLicenseInfo.Software.Ownership == LicenseTransfer.GlobalOrgUnitID)
                    {
                        // Note: we set always the software ID if the software owner is input tenant
                        // Reason: license settlement uses this methode to detect the demands to be removed.
                        // Since settlement may be executed with a software from AltLicense.ValidFor, the original condition fails.
                        globalSoftware = assignmentLicenseInfo.Software.Id;
                    }
                    request.AsqlParameters.Add("@software", assignmentLicenseInfo.Software.Id);
                    request.AsqlParameters.Add("@licenseModel", assignmentLicenseInfo.LicenseModel);
                    request.AsqlParameters.Add("@softwareOu", assignmentLicenseInfo.Software.Ownership);
                    request.AsqlParameters.Add("@globalSoftware", globalSoftware);
                    request.AsqlParameters.Add("@licenseObjId", assignmentLicenseInfo.ObjectId);
                    request.AsqlParameters.Add("@poolPriority", assignmentLicenseInfo.Owner.LicensePoolPriority);
                    request.AsqlParameters.Add("@licenseId", assignmentLicenseInfo.Id);
                    request.AsqlParameters.Add("@orgUnits", assignmentLicenseInfo.Owner.OrgUnits);
                    request.AsqlParameters.Add("@locations", assignmentLicenseInfo.Owner.Locations);
                    request.AsqlParameters.Add("@costCenters", assignmentLicenseInfo.Owner.CostCenters);
                    request.AsqlParameters.Add("@softwareName", assignmentLicenseInfo.Software.Name);
                    request.AsqlParameters.Add("@versionNumeric", assignmentLicenseInfo.Software.VersionNumber);
                }
                else
                {
                    var assignmentDemandInfo = assignmentInfo as LicenseDemandAssignmentInfo;
                    if (assignmentDemandInfo != null)
                    {
                        request.AsqlParameters.Add("@software", assignmentDemandInfo.Software.Id);
                        request.AsqlParameters.Add("@licenseModel", assignmentDemandInfo.LicenseModel);
                        request.AsqlParameters.Add("@originalLicenseModel", assignmentDemandInfo.OriginalLicenseModel);
                        request.AsqlParameters.Add("@softwareOu", assignmentDemandInfo.Software.Ownership);
                        request.AsqlParameters.Add("@licenseProvider", assignmentDemandInfo.Software.LicenseProvider);
                        request.AsqlParameters.Add("@globalSoftware", assignmentDemandInfo.Software.GlobalSoftware);
                        // Falls back to the owner's target org unit when the demand has no
                        // explicit target.
                        request.AsqlParameters.Add("@target", assignmentDemandInfo.Target != Guid.Empty ? assignmentDemandInfo.Target : assignmentDemandInfo.Owner.TargetOu);
                        request.AsqlParameters.Add("@priority", assignmentDemandInfo.Owner.LicensePoolPriority);
                        // Only the first org unit, location and cost center of the demand owner
                        // are passed, so these lists must have at least one entry.
                        request.AsqlParameters.Add("@demandOu", assignmentDemandInfo.Owner.OrgUnits[0]);
                        request.AsqlParameters.Add("@demandLocation", assignmentDemandInfo.Owner.Locations[0]);
                        request.AsqlParameters.Add("@demandCostCenter", assignmentDemandInfo.Owner.CostCenters[0]);
                        request.AsqlParameters.Add("@globalCostCenter", LicenseTransfer.GlobalCostCenterID);
                        request.AsqlParameters.Add("@softwareName", assignmentDemandInfo.Software.Name);
                        request.AsqlParameters.Add("@versionNumeric", assignmentDemandInfo.Software.VersionNumber);
                    }
                }
            }

            // Loads with read-uncommitted isolation, so rows from transactions not yet committed
            // can be included.
            using (var tx = new SPSTransaction(IsolationLevel.ReadUncommitted))
            {
                request.Load(tx);
            }

            var retVal = new FragmentInfoCollection();
            var table = request.DataSet.Tables[request.SelectTableName];
            if (table.Rows.Count <= 0)  return retVal;

            foreach (DataRow row in table.Rows)
            {
                var objId = Valnonex.Common.ConvertHelper.ParseGuid(row["ObjID"]);
                var id = (Guid) row["ID"];
                var count = (int) row["Count"];

                // Each row's count is reduced by what is still to be taken off, and that amount
                // then shrinks by the row's count; with countOff 2 and rows of 3 and 5, the first
                // fragment gets 1, countOff becomes -1, and the loop ends before the second row.
                if (countOff > 0 || removeAllAssignments)
                {
                    retVal.Add(new talnerex.LicenseManager.BizLogic.Common.DataContracts.FragmentInfo(objId, id){Count = removeAllAssignments ? 0 : count - countOff});

                    countOff = countOff - count;
                }
                else
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// True when the summed assigned demand counts exceed the license count minus the counts
        /// claimed by base license rows; for example, count 10, base 3 and assigned 8 gives 8 &gt;
        /// 7. A license with infinite count never reports invalid assignments.
        /// </summary>
        internal bool ExistsInvalidDemandAssignments(Guid licenseId)
        {
            var totalDemandCount = (int)DataLayerHelper.GetValue(
                "LCMLicenseDemandClassLicenseAssignment a",
                "ISNULL(SUM(ISNULL(a.[Count], 0)), 0) as [Count]",
                $"a.AssignedLicense = '{licenseId}'");

            var baseLicenseCount = (int)DataLayerHelper.GetValue(
                "SPSAssetClassLicenseBaseLicense b",
                "ISNULL(SUM(ISNULL(b.[Count], 0)), 0) as [Count]",
                $"b.BaseLicense = '{licenseId}'");

            var licenseCountResult = ClassReader.GetValues(DataSchemaHelper.SPSAssetClassLicenseId,
                licenseId, @"T(SPSAssetClassLicenseState).[Count] AS [Count],
				T(SPSAssetClassLicenseState).CountInfinite AS CountInfinite");

            // Falls back to 0 and false when the license state values cannot be parsed.
            int licenseCount = Valnonex.Common.ConvertHelper.ParseInt(licenseCountResult["Count"], 0);
            bool countInfinite = Valnonex.Common.ConvertHelper.ParseBool(licenseCountResult["CountInfinite"], false);

            bool result = false;

            if (!countInfinite)
            {
                result = totalDemandCount > licenseCount - baseLicenseCount;
            }
            return result;
        }

        /// <summary>
        /// A demand with nothing missing becomes Assigned; one still missing units becomes
        /// PartlyAssigned only if this attempt assigned something, and otherwise its state is left
        /// as it is.
        /// </summary>
        private static void SetDemandState(ProcessContext context, LicenseDemandAssignmentInfo demand, int countAssigned)
        {
            //only set demand to state assigned when no one is missing
            if (demand.MissingCount <= 0)
            {
                StateManager.Instance.SetState(
                    context,
                    DataSchemaHelper.LCMLicenseDemandTypeId,
                    demand.ObjectId,
                    LicenseDemandState.Assigned,
                    LicenseDemandStateReason.Reactivated);
            }
            else if (countAssigned > 0)
            {
                StateManager.Instance.SetState(
                    context,
                    DataSchemaHelper.LCMLicenseDemandTypeId,
                    demand.ObjectId,
                    LicenseDemandState.PartlyAssigned,
                    LicenseDemandStateReason.PartiallyAssigned);
            }
        }
    }
}
