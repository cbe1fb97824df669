/*
 * Rebuilds license assignments for software whose alternative licenses became invalid, inside one
 * registered process session. Perform registers a process id, builds one composite data-layer
 * command, executes it, then asks the process manager to activate demands and licenses through
 * descriptors carrying that id, and unregisters the id in all cases. When invalid
 * alternative-license software ids are given, the command first removes the affected assignments,
 * sets their demands to Querying and appends statistics and state recalculation; then it stamps
 * the process id on Querying demands of the software to process. The id written into SourceProcess
 * is what ties the updated rows to the activation step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ProcessAlternativeAssignmentsWork : IWork
    {
        /// <summary>
        /// Perform reads InvalidLicenseValidForSoftwareIds.Length unconditionally, so that array
        /// must not be null; the ValidFrom array is only used when the ValidFor array is non-empty.
        /// </summary>
        private Guid[] _softwareForProcessingDemandsIds;
        private Guid[] _invalidLicenseValidForSoftwareIds;
        private Guid[] _invalidLicenseValidFromSoftwareIds;
        /// <summary>
        /// Optional replacement for the process manager; when it is null, ProcessManager returns
        /// the shared BizLogicProcessManager instance.
        /// </summary>
        private IBizlogicProcessManager _processManager;

        /// <summary>
        /// Leaves all three arrays null, so they must be set through the properties before Perform
        /// runs.
        /// </summary>
        public ProcessAlternativeAssignmentsWork()
        {
        }

        public ProcessAlternativeAssignmentsWork(Guid[] softwareForProcessingDemandsIds, Guid[] invalidLicenseValidForSoftwareIds, Guid[] invalidLicenseValidFromSoftwareIds)
        {
            InvalidLicenseValidFromSoftwareIds = invalidLicenseValidFromSoftwareIds;
            InvalidLicenseValidForSoftwareIds = invalidLicenseValidForSoftwareIds;
            SoftwareForProcessingDemandsIds = softwareForProcessingDemandsIds;
        }

        public Guid[] InvalidLicenseValidForSoftwareIds
        {
            get { return _invalidLicenseValidForSoftwareIds; }
            set { _invalidLicenseValidForSoftwareIds = value; }
        }

        public Guid[] InvalidLicenseValidFromSoftwareIds
        {
            get { return _invalidLicenseValidFromSoftwareIds; }
            set { _invalidLicenseValidFromSoftwareIds = value; }
        }

        public Guid[] SoftwareForProcessingDemandsIds
        {
            get { return _softwareForProcessingDemandsIds; }
            set { _softwareForProcessingDemandsIds = value; }
        }

        public virtual IBizlogicProcessManager ProcessManager
        {
            // The fallback is evaluated on every get, so setting the property back to null
            // restores the shared instance.
            get { return _processManager ?? BizLogicProcessManager.Instance; }
            set { _processManager = value; }
        }

        public void Perform()
        {
            // Registered before any command is built because every update below writes this id
            // into SourceProcess and the recalculation queries are built for it.
            Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {
                CommandBase command;

                // Example: with ValidFor = {A} and ValidFrom = {B}, assignments of A's demands to
                // B's licenses are removed and the tagging of SoftwareForProcessingDemandsIds is
                // appended to the same command; with an empty ValidFor array only the tagging is
                // built.
                if (InvalidLicenseValidForSoftwareIds.Length > 0)
                {
                    command = RemoveAssignmentsForAlternativeLicenses(processId, InvalidLicenseValidForSoftwareIds, InvalidLicenseValidFromSoftwareIds);
                    // The tagging filters on State = Querying, which can include demands the
                    // removal step just set to Querying.
                    command.Add(ActivateAssignmentForSoftware(processId, SoftwareForProcessingDemandsIds));
                }
                else
                {
                    command = ActivateAssignmentForSoftware(processId, SoftwareForProcessingDemandsIds);
                }

                // All built steps go through one ExecuteCommand call; activation below starts only
                // after it returns.
                DataLayerHelper.ExecuteCommand(command);

                // Both descriptors are built from the same process id that the command wrote into
                // SourceProcess.
                ProcessManager.ActivateObjectWithinProcess(
                    new DemandActivationDescriptor(processId),
                    new LicenseActivationDescriptor(processId)
                );
            }
            finally
            {
                // Runs even when execution or activation throws, so the process id does not stay
                // registered; the exception still propagates.
                ProcessSessionManager.UnregisterProcess(processId);
            }
        }

        /// <summary>
        /// The one selectionCondition drives the license update, the demand state update and the
        /// delete, so all three act on the same set of assignments; recalculation and license-state
        /// reset for the process id are appended after them.
        /// </summary>
        private static CommandBase RemoveAssignmentsForAlternativeLicenses(Guid processId, IEnumerable<Guid> softwareIds, IEnumerable<Guid> alternativeSoftwareIds)
        {
            // Example: softwareIds {A} and alternativeSoftwareIds {B} select assignments whose
            // demand software is in {A}, whose license software is in {B}, and where the two
            // differ; the inequality skips a license of the demand's own software even if A is in
            // both lists.
            string selectionCondition = string.Format("{0} AND {1} AND T(LCMLicenseDemandClassBase).Software <> AssignedLicense.Software",
               DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software", softwareIds),
               DataLayerHelper.BuildInCondition("AssignedLicense.Software", alternativeSoftwareIds));

            // Stamps the process id on every license whose demand assignments match the condition;
            // it is the first step of the composite, ahead of the delete that removes those
            // assignments.
            UpdateQueryCommand command = new UpdateQueryCommand(
               DataSchemaHelper.SPSAssetClassLicenseStateId,
               "SourceProcess",
               $"'{processId}' AS SourceProcess",
               $"T(SPSAssetClassLicense).DemandAssignments[{selectionCondition}]");

            // Stamps the matching demands and sets them to Querying with reason
            // AlternativeAssignmentUnassigned, which makes them match the State filter used by
            // ActivateAssignmentForSoftware.
            UpdateQueryCommand updateDemandState = new UpdateQueryCommand(
               DataSchemaHelper.LCMLicenseDemandClassStateId,
               "SourceProcess, State, Reason",
               $"'{processId}' AS SourceProcess, {(int)LicenseDemandState.Querying} AS State, {(int)LicenseDemandStateReason.AlternativeAssignmentUnassigned} AS Reason",
               string.Format("T(LCMLicenseDemandClassLicenseAssignment)[{0}]", selectionCondition));
            command.Add(updateDemandState);

            // Deletes the assignment objects themselves; this class id is looked up by name from
            // the data engine schema, while the two state class ids above come from
            // DataSchemaHelper.
            DeleteQueryCommand removeLicenseAssignment = new DeleteQueryCommand(
               SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassLicenseAssignment"),
               selectionCondition);
            command.Add(removeLicenseAssignment);

            // The four recalculation steps are appended in fixed order: demand statistics, license
            // statistics, license state reset, software statistics, each built for the process id.
            CommandBase recalculateDemandStatisticsCommand = LicenseDemandStatistics.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(command, recalculateDemandStatisticsCommand);

            CommandBase recalculateLicenseStatisticsCommand = Components.License.LicenseManager.Instance.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(command, recalculateLicenseStatisticsCommand);

            CommandBase resetLicenseStateCommand = LicenseDemandManager.Instance.ResetLicenseState(processId);
            DataLayerHelper.AppendCommand(command, resetLicenseStateCommand);

            CommandBase recalculateSoftwareStatisticsCommand = Software.Instance.GetRecalculateStatisticsQuery(processId);
            DataLayerHelper.AppendCommand(command, recalculateSoftwareStatisticsCommand);

            return command;
        }

        /// <summary>
        /// Only writes the process id into SourceProcess for demands of the given software that are
        /// in Querying; it changes no state, and the activation in Perform uses descriptors built
        /// from this id.
        /// </summary>
        private static CommandBase ActivateAssignmentForSoftware(Guid processId, IEnumerable<Guid> softwareForProcessingDemands)
        {
            UpdateQueryCommand command = new UpdateQueryCommand(
               DataSchemaHelper.LCMLicenseDemandClassStateId,
               "SourceProcess",
               $"'{processId}' AS SourceProcess",
               $"State={(int)LicenseDemandState.Querying} AND {DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software", softwareForProcessingDemands)}");
            return command;
        }
    }
}
