/*
 * Records the assignment of usage rights from one license to one license demand, and keeps the
 * related counts in step. CreateLicenseDemandAssignment loads the demand through
 * GetDemandTypeObject and limits the requested count to the demand's missing count. It then writes
 * a new assignment fragment and the new assigned and missing counts, and calls
 * UpdateAssignmentNumbers. That method either writes the license, exclusive-usage and software
 * statistics, or, when a demand count recalculation returns false, reads the assignment count and
 * free count back from the database. The demand and license infos given to the constructor are
 * used by every method and changed in place.
 */
using System;
using System.Linq;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
    internal class AssignmentFactory
    {
        #region Private fields

        /// <summary>
        /// Demand being served; CreateLicenseDemandAssignment overwrites its AssignedCount and
        /// MissingCount.
        /// </summary>
        private readonly LicenseDemandAssignmentInfo _demand;

        /// <summary>
        /// License providing the usage rights; unless UnlimitedCount is set, its FreeCount is
        /// lowered or reloaded by UpdateAssignmentNumbers.
        /// </summary>
        private readonly LicenseAssignmentInfo _license;

        #endregion Private fields

        #region Constructor
        public AssignmentFactory(LicenseDemandAssignmentInfo demand, LicenseAssignmentInfo license)
        {
            _demand = demand;
            _license = license;
        }
        #endregion Constructor

        #region Internal Method Implementation

        /// <summary>
        /// Assigns up to countToAssign usage rights; a request above the missing count is cut down,
        /// so asking for 5 with 3 missing assigns 3. If the stored counts do not fit together it
        /// throws InvalidOperationException before anything is written.
        /// </summary>
        internal void CreateLicenseDemandAssignment(int countToAssign, bool isExclusiveUsage)
        {
            var demandType = GetDemandTypeObject();
            var demandState = demandType["LCMLicenseDemandClassState"];
            var demandBase = demandType["LCMLicenseDemandClassBase"];

            int demandCount = Valnonex.Common.ConvertHelper.ParseInt(demandBase["Count"], 0);
            int missingCount = Valnonex.Common.ConvertHelper.ParseInt(demandState["MissingLicensesCount"], 0);
            int assignedCount = Valnonex.Common.ConvertHelper.ParseInt(demandState["AssignedLicensesCount"], 0);

            countToAssign = countToAssign > missingCount
                ? missingCount : countToAssign;

            // With Count 10, AssignedLicensesCount 8 and MissingLicensesCount 3, countToAssign
            // stays 3, and 8 + 3 = 11 exceeds 10, so the call throws.
            if (assignedCount + countToAssign > demandCount)
            {
                throw new InvalidOperationException(
                    string.Format("Failed to create LRQ entitlement as current LRQ statistics is wrong. LRQ ObjectID - {0}",_demand.ObjectId));
            }

            _demand.AssignedCount = assignedCount + countToAssign;
            // Missing is recomputed from the demand total, not from the stored missing count: with
            // Count 10, assigned 6 and 2 to assign, assigned becomes 8 and missing becomes 2.
            _demand.MissingCount = demandCount - _demand.AssignedCount;
            // The fragment is added to the loaded demand object before the state columns are set
            // and Update is called on that same object.
            var assignmentId = AddAssignmentFragment(demandType, countToAssign, isExclusiveUsage);
            demandState["MissingLicensesCount"] = _demand.MissingCount;
            demandState["AssignedLicensesCount"] = _demand.AssignedCount;
            demandType.Update();

            // countToAssign is passed by ref; when recalculation fails it is replaced by the Count
            // stored for the new assignment row, and the debug log reports that value.
            UpdateAssignmentNumbers(assignmentId, isExclusiveUsage, ref countToAssign);
            LogHelper.LogDebug(string.Format(
                "Create License Demand Assignments: DemandID = {0}, LicenseID = {1}, {2} usage right(s) was assigned",
                _demand.ObjectId, _license.ObjectId, countToAssign));
        }

        #endregion Internal Method Implementation

        #region Private Method Definition

        /// <summary>
        /// Returns the ID read from the new fragment, which UpdateAssignmentNumbers uses to read
        /// the stored Count back by [ID].
        /// </summary>
        private Guid AddAssignmentFragment(SPSObject demandType, int count, bool isExclusiveUsage)
        {
            bool isRoaming = IsLicenseRoaming(_demand.Owner, _license.Owner);
            var fragment = demandType.CreateFragment("LCMLicenseDemandClassLicenseAssignment");
            var id = Valnonex.Common.ConvertHelper.ParseGuid(fragment["ID"]);
            fragment["AssignedLicense"] = _license.Id;
            fragment["Count"] = count;
            fragment["Roaming"] = isRoaming;
            fragment["Exclusive"] = isExclusiveUsage;
            fragment["Priority"] = _demand.Owner.LicensePoolPriority;
            fragment["LicensePriority"] = _license.Owner.LicensePoolPriority;
            demandType.AddFragment("LCMLicenseDemandClassLicenseAssignment", fragment);

            return id;
        }

        /// <summary>
        /// Requests only the two state counts and the model and Count columns of the demand, found
        /// by its type ID and ObjectId.
        /// </summary>
        private SPSObject GetDemandTypeObject()
        {
            var spsObjRequest = new ObjectRequest(
                SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseDemandType"),
                _demand.ObjectId, FragmentSelectOption.FragmentWithName);

            var fragmentState = new FragmentRequestBase(
                "LCMLicenseDemandClassState", ColumnSelectOption.ColumnNames,
                "MissingLicensesCount, AssignedLicensesCount");
            spsObjRequest.FragmentRequestList.Add(fragmentState);

            var fragmentBase = new FragmentRequestBase(
                "LCMLicenseDemandClassBase", ColumnSelectOption.ColumnNames, 
                "LicenseModel, OriginalLicenseModel, [Count]");
            spsObjRequest.FragmentRequestList.Add(fragmentBase);

            // The filter 0 <> 0 is always false, so no existing assignment rows are loaded, while
            // the assignment fragment is still part of the request.
            var fragmentAssignment = new FragmentRequestBase(
                "LCMLicenseDemandClassLicenseAssignment", ColumnSelectOption.None, "")
            {
                Where = "0 <> 0"
            };

            spsObjRequest.FragmentRequestList.Add(fragmentAssignment);
            spsObjRequest.Load();

            return spsObjRequest.SpsObject;
        }

        /// <summary>
        /// Recalculation runs only when the demand recalculates its count automatically and its
        /// CountExpression refers to the assignment fragment; otherwise the flag stays true and the
        /// update branch runs.
        /// </summary>
        private void UpdateAssignmentNumbers(Guid assignmentId, 
            bool isExclusiveUsage, ref int assignmentCount)
        {
            var recalculateSuccesfully = true;
            if (_demand.RecalculateCountAutomatically
                && _demand.CountExpression.Contains("LCMLicenseDemandClassLicenseAssignment"))
            {
                recalculateSuccesfully = LicenseDemandManager.Instance
                    .RecalculateDemandCount(_demand);
            }

            //Count Recalculation was Successfull
            if (recalculateSuccesfully)
            {

                // License-side counts are written first, then software counts; the in-memory
                // FreeCount is then lowered to match, so assigning 3 from FreeCount 10 leaves 7.
                UpdateLicenseAssignmentStatistics(assignmentCount, isExclusiveUsage);
                UpdateAssignmentStatistics(assignmentCount);
                // If the License is unlimited, then no need to recalculate the free usage
                if (!_license.UnlimitedCount)
                {
                    _license.FreeCount -= assignmentCount;
                }
            }
            //If the Count Recalculation failed, the statistics are read back instead of being updated here
            else
            {
                // get the actual assignment count for assignment
                assignmentCount = DataLayerHelper.GetIntValueOrZero(
                    "LCMLicenseDemandClassLicenseAssignment with(nolock)",
                    "[Count]", string.Format("[ID]='{0}'", assignmentId));

                // If the License is unlimited, then no need to recalculate the free usage
                if (!_license.UnlimitedCount)
                {
                    _license.FreeCount = DataLayerHelper.GetIntValueOrZero(
                        "SPSAssetClassLicenseState with(nolock)",
                        "FreeCount", string.Format("[Expression-ObjectID]='{0}'", _license.ObjectId));
                }
            }
        }

        /// <summary>
        /// Builds one command chain. A limited license gets FreeCount reduced by assignedCount, and
        /// an unlimited license with a nonzero FreeCount gets it set to 0. Exclusive usage also
        /// raises AssignedCount in the license's exclusive-usage row for the target OU. The two
        /// FreeCount cases exclude each other, so at most one of them sets cmd.
        /// </summary>
        private void UpdateLicenseAssignmentStatistics(int assignedCount, bool isExclusiveUsage)
        {
            CommandBase cmd = null;
            if (!_license.UnlimitedCount)
            {
                var cmdDecreaseFreeCount = new UpdateQueryCommand(
                    DataSchemaHelper.SPSAssetClassLicenseStateId, "FreeCount",
                    string.Format("(FreeCount - {0}) as FreeCount", assignedCount),
                    string.Format("T(SPSAssetClassLicense).ID = '{0}'", _license.Id));

                cmd = cmdDecreaseFreeCount;
            }

            if (_license.UnlimitedCount && _license.FreeCount != 0)
            {
                // If the License is unlimitted but FreeCount is not '0' then need to update the FreeCount to '0'
                var cmdDecreaseFreeCount = new UpdateQueryCommand(
                    DataSchemaHelper.SPSAssetClassLicenseStateId, "FreeCount",
                    "0 as FreeCount", string.Format("T(SPSAssetClassLicense).ID = '{0}'", _license.Id));

                cmd = cmdDecreaseFreeCount;
            }

            if (isExclusiveUsage)
            {
                // The demand's own Target is used; Guid.Empty falls back to the demand owner's
                // TargetOu.
                var targetOu = _demand.Target != Guid.Empty
                    ? _demand.Target : _demand.Owner.TargetOu;

                var cmdUpdateExclusiveUsageAssignedCount = new UpdateQueryCommand(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseExclusiveUsage"),
                    "AssignedCount", string.Format("(AssignedCount + {0}) as AssignedCount", assignedCount),
                    string.Format("T(SPSAssetClassLicense).ID = '{0}' AND ValidForTarget='{1}'", _license.Id, targetOu));

                // The exclusive-usage update becomes the whole command when no FreeCount update
                // was built; otherwise it is added to that command.
                if (cmd == null)
                {
                    cmd = cmdUpdateExclusiveUsageAssignedCount;
                }
                else
                {
                    cmd.Add(cmdUpdateExclusiveUsageAssignedCount);
                }
            }

            // For an unlimited license whose FreeCount is already 0, without exclusive usage, cmd
            // is still null here.
            DataLayerHelper.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Adds assignmentCount to the demand software's AssignedCount. For a license of different
        /// software, the same amount is added to the demand software's Downgraded and subtracted
        /// from the license software's Downgraded. For example, assigning 4 from B to a demand for
        /// A gives A AssignedCount +4, A Downgraded +4 and B Downgraded -4.
        /// </summary>
        private void UpdateAssignmentStatistics(int assignmentCount)
        {
            var downgradeCount = _demand.Software.Id != _license.Software.Id
                ? assignmentCount : 0;

            var cmdAssignedCount = new UpdateQueryCommand(
                DataSchemaHelper.SPSSoftwareClassBaseId, "AssignedCount, Downgraded",
                string.Format("(AssignedCount + {0}) as AssignedCount, (Downgraded + {1}) AS Downgraded", assignmentCount, downgradeCount),
                string.Format("ID = '{0}'", _demand.Software.Id));

            if (_demand.Software.Id != _license.Software.Id)
            {
                var cmdDowngrade = new UpdateQueryCommand(
                    DataSchemaHelper.SPSSoftwareClassBaseId, "Downgraded",
                    string.Format("(Downgraded - {0}) AS Downgraded", assignmentCount),
                    string.Format("ID = '{0}'", _license.Software.Id));

                // Chained onto the first command, so both updates run through the single Execute
                // call.
                cmdAssignedCount.Add(cmdDowngrade);
            }

            cmdAssignedCount.Execute();
        }

        /// <summary>
        /// Returns false only when the license owner contains the demand owner's first org unit,
        /// first location and first cost center; missing any one makes the assignment roaming. Only
        /// element 0 of each demand list is read, so each list needs at least one entry.
        /// </summary>
        private bool IsLicenseRoaming(ObjectOwnership demandInfo, ObjectOwnership licenseInfo)
        {
            return !(licenseInfo.OrgUnits.Contains(demandInfo.OrgUnits[0])
                && licenseInfo.Locations.Contains(demandInfo.Locations[0]))
                || !licenseInfo.CostCenters.Contains(demandInfo.CostCenters[0]);
        }

        #endregion Private Method Definition
    }
}
