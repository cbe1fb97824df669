/*
 * Builds composite data-layer commands that undo demand-to-license assignments. Demand states go
 * back to Unassigned with an Unknown reason, and the affected license states are stamped with the
 * calling process. Assignment rows are deleted or have their Count rewritten, and statistics for
 * demands, licenses and software are recalculated. Each method chains sub-commands onto a first
 * UpdateQueryCommand and returns it unexecuted for the caller to run. The overloads select
 * assignments by license object IDs, by a process stamp, or by a prepared FragmentInfoCollection,
 * which the internal filter-based method fetches first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    public class UnAssignmentLicenseManager
    {
        /// <summary>
        /// Created once by the static initializer; the private constructor stops other code from
        /// creating further instances.
        /// </summary>
        public static UnAssignmentLicenseManager Instance { get; protected set; } = new UnAssignmentLicenseManager();

        private UnAssignmentLicenseManager()
        {}

        public CommandBase RemoveAllAssignments(Guid processId, Guid licenseObjId)
        {
            // Wraps the single ID in a one-element array so both overloads share one code path.
            return RemoveAllAssignments(processId, new Guid[] { licenseObjId });
        }

        public CommandBase RemoveAllAssignments(Guid processId, IEnumerable<Guid> licenseObjIds)
        {
            // Picks demand states through their assignment's AssignedLicense, so it must run while
            // the assignment rows still exist, ahead of the delete chained below.
            UpdateQueryCommand command = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassState"),
                "State, Reason, SourceProcess",
                string.Format("{0} AS State, {1} AS Reason, @Process AS SourceProcess", DemandState.Unassigned, UnassignmentReasonType.Unknown),
                "T(LCMLicenseDemandClassLicenseAssignment).AssignedLicense.[Expression-ObjectID] in (@IDs)"
            );
            command.AsqlParameters.Add("@Process", processId);
            command.AsqlParameters.Add("@IDs", licenseObjIds);

            // Stamps the licenses themselves with the process so later statistics and
            // process-filtered queries can find them.
            UpdateQueryCommand stampLicensesCommand = new UpdateQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
                "SourceProcess",
                "@Process AS SourceProcess",
                "[Expression-ObjectID] in (@IDs)"
            );
            stampLicensesCommand.AsqlParameters.Add("@Process", processId);
            stampLicensesCommand.AsqlParameters.Add("@IDs", licenseObjIds);
            command.Add(stampLicensesCommand);

            // Removes every assignment pointing at any of the given licenses, whichever demand
            // owns it.
            DeleteQueryCommand deleteAssignmentsCommand = new DeleteQueryCommand(
                SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment"),
                "AssignedLicense.[Expression-ObjectID] in (@IDs)"
            );
            deleteAssignmentsCommand.AsqlParameters.Add("@IDs", licenseObjIds);
            command.Add(deleteAssignmentsCommand);

            // Recalculation is chained in a fixed order: demands, then licenses, then software.
            command.Add(LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId));
            command.Add(LicenseManager.Instance.GetRecalculateStatisticsQuery(processId));
            command.Add(Software.Instance.GetRecalculateStatisticsQuery(processId));
            return command;
        }

        public CommandBase RemoveAllAssignments(Guid processId)
        {
            // Same as passing false, so statistics are always recalculated.
            return RemoveAllAssignments(processId, false);
        }

        public CommandBase RemoveAllAssignments(Guid processId, bool skipLicenseRecalculation)
        {
            // Selects demands whose assigned license is already stamped with this process, and
            // stamps those demands with the process too.
            UpdateQueryCommand myquery = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassStateId,
                "SourceProcess, State, Reason",
                string.Format("@Process AS SourceProcess, {0} AS State, {1} AS Reason",
                    DemandState.Unassigned,
                    UnassignmentReasonType.Unknown),
                "T(LCMLicenseDemandClassLicenseAssignment).=AssignedLicense.=T(SPSAssetClassLicenseState).=SourceProcess = @Process"
            );

            myquery.AsqlParameters.Add("@Process", processId);

            // Stamps licenses not yet carrying this process that still have an assignment from a
            // demand the previous update stamped; the NULL check keeps unstamped licenses in the
            // filter.
            UpdateQueryCommand myqueryUnassignLicenses = new UpdateQueryCommand(
                DataSchemaHelper.SPSAssetClassLicenseStateId,
                "SourceProcess",
                "@Process AS SourceProcess",
                @"(SourceProcess IS NULL OR SourceProcess <> @Process) AND
								EXISTS(SUBQUERY(LCMLicenseDemandClassLicenseAssignment AS assignment, assignment.ID, 
								   base.[Expression-ObjectID] = assignment.AssignedLicense.[Expression-ObjectID] AND
								   assignment.T(LCMLicenseDemandClassState).SourceProcess = @Process))"
            );

            myqueryUnassignLicenses.AsqlParameters.Add("@Process", processId);

            myquery.Add(myqueryUnassignLicenses);

            // Deletes assignments of every demand stamped with this process, so it relies on both
            // updates above running first.
            DeleteQueryCommand deleteQuery = new DeleteQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassLicenseAssignmentId,
                "T(LCMLicenseDemandClassState).SourceProcess = @Process"
            );

            deleteQuery.AsqlParameters.Add("@Process", processId);

            myquery.Add(deleteQuery);

            // Logs while the command is being built, not when it is executed.
            LogHelper.WriteStackTrace2Log(processId, false);

            // When true, no statistics are recalculated, and the caller must arrange that itself.
            if (skipLicenseRecalculation == false)
            {
                myquery.Add(LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId));
                myquery.Add(LicenseManager.Instance.GetRecalculateStatisticsQuery(processId));
                myquery.Add(Software.Instance.GetRecalculateStatisticsQuery(processId));
            }
            return myquery;
        }

        [ExcludeFromCodeCoverage]
        internal CommandBase GetRemoveAssignmentsQuery(Guid processId, Guid licenseObjId, int countOff, CreatedAssignmentType assignmentType)
        {
            StringBuilder filter = new StringBuilder();

            filter.AppendFormat("AssignedLicense.[Expression-ObjectID] = '{0}'", licenseObjId);

            switch (assignmentType)
            {
                case CreatedAssignmentType.AlternativeLicense:
                    // Keeps only non-exclusive assignments whose demand's software differs from
                    // the license's software.
                    filter.Append(" AND T(LCMLicenseDemandClassBase).Software <>  AssignedLicense.Software AND Exclusive <> 1");
                    break;
                case CreatedAssignmentType.ExclusiveUsages:
                    // Keeps exclusive assignments for which the license has no exclusive-usage
                    // record valid for the demand's Target. When Target is null, the demand's OU
                    // entity ID is used instead.
                    filter.AppendFormat(@" AND Exclusive = 1 AND NOT EXISTS(SUBQUERY(SPSAssetClassLicenseExclusiveUsage as r, r.id, 
						r.[Expression-ObjectID] = '{0}' AND r.ValidForTarget = ISNULL(base.T(LCMLicenseDemandClassBase).Target, base.T(SPSCommonClassBase).OU.T(LCMDemandEntityClassBase).ID) ))", licenseObjId);
                    break;
                case CreatedAssignmentType.NonExclusive:
                    // Any other assignmentType adds no clause, so every assignment to the license
                    // is selected.
                    filter.Append(" AND Exclusive = 0");
                    break;
            }

            FragmentInfoCollection assignments = AssignmentLicenseManager.Instance.GetLicenseDemandAssignments(filter.ToString(), null, countOff, false);

            return this.GetRemoveAssignmentsQuery(processId, assignments);
        }

        public CommandBase GetRemoveAssignmentsQuery(Guid processId, FragmentInfoCollection assignmentsMap, bool setCountFieldOfDemandToZero = false)
        {
            // An empty map yields null, not an empty command, so callers must check for null
            // before running it.
            if (!assignmentsMap.Any())
                return null;

            // Every demand in the map is set to Unassigned, including those whose assignment row
            // is kept below with a positive Count.
            UpdateQueryCommand updateCommand = GetUnAssignDemandsQuery(processId, assignmentsMap);
            UpdateQueryCommand unassignLicensesCommand = GetUnAssignLicensesQuery(processId, assignmentsMap);

            updateCommand.Add(unassignLicensesCommand);

            foreach (var assignment in assignmentsMap)
            {
                CommandBase query;
                // The non-short-circuit | evaluates both sides but gives the same result as ||.
                // For example, Count 3 rewrites Count to 3, while Count 0 with the flag false
                // deletes the row. With the flag true, a zero or negative Count is written as 0.
                if (assignment.Count > 0 | setCountFieldOfDemandToZero)
                {
                    query = GetUpdateAssignmentCountFieldQuery(assignment);
                }
                else
                {
                    query = GetDeleteAssignmentQuery(assignment);
                }

                DataLayerHelper.AppendCommand(updateCommand, query);
            }

            // Recalculation is appended last, after all per-assignment changes, in the order
            // demands, licenses, software.
            var recalculationLicenseDemands = LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(updateCommand, recalculationLicenseDemands);
            var recalculationLicenses = LicenseManager.Instance.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(updateCommand, recalculationLicenses);
            var recalculationSoftware = Software.Instance.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(updateCommand, recalculationSoftware);

            return updateCommand;
        }

        private static DeleteQueryCommand GetDeleteAssignmentQuery(FragmentInfo assignment)
        {
            // Removes a single assignment row by its FragmentId.
            DeleteQueryCommand command = new DeleteQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassLicenseAssignmentId,
                "[ID] = @ID"
            );

            command.AsqlParameters.Add("@ID", assignment.FragmentId);
            return command;
        }

        private static UpdateQueryCommand GetUpdateAssignmentCountFieldQuery(FragmentInfo assignment)
        {
            // Negative counts are clamped to 0, so -2 is stored as 0.
            int count = assignment.Count > 0 ? assignment.Count : 0;
            UpdateQueryCommand command = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassLicenseAssignmentId,
                "[Count]",
                string.Format("{0} AS [Count]", count),
                "[ID] = @ID"
            );

            command.AsqlParameters.Add("@ID", assignment.FragmentId);
            return command;
        }

        private static UpdateQueryCommand GetUnAssignDemandsQuery(Guid processId, FragmentInfoCollection assignmentsMap)
        {
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassStateId,
                "State, Reason, SourceProcess",
                string.Format("{0} as State, {1} as Reason, @Process AS SourceProcess",
                    DemandState.Unassigned,
                    UnassignmentReasonType.Unknown),
                "[Expression-ObjectID] in (@IDs)"
            );

            updateCommand.AsqlParameters.Add("@Process", processId);
            // ObjectIDs is used to match demand objects here, and to match license demand
            // assignments in GetUnAssignLicensesQuery.
            updateCommand.AsqlParameters.Add("@IDs", assignmentsMap.ObjectIDs);
            return updateCommand;
        }

        private static UpdateQueryCommand GetUnAssignLicensesQuery(Guid processId, FragmentInfoCollection assignmentsMap)
        {
            // Stamps each license reached through its DemandAssignments from any of the given
            // object IDs.
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(
                DataSchemaHelper.SPSAssetClassLicenseStateId,
                "SourceProcess",
                "@Process AS SourceProcess",
                "T(SPSAssetClassLicense).DemandAssignments.[Expression-ObjectID] in (@IDs)"
            );

            updateCommand.AsqlParameters.Add("@Process", processId);
            updateCommand.AsqlParameters.Add("@IDs", assignmentsMap.ObjectIDs);
            return updateCommand;
        }
    }
}
