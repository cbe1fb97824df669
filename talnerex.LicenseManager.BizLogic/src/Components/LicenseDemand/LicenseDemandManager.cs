/*
 * Manages license demands by building chained update and delete query commands over the demand
 * state and base classes and executing them. Most public operations follow one pattern: register a
 * new process id, write it into SourceProcess on the rows they select, and append follow-up
 * commands that select rows by that same id. On an exception they unregister the id and rethrow;
 * on success they pass the id to the process manager so the tagged demands and licenses are
 * activated. ResetConsolidatedDemands is the shared helper that releases demands linked to a base
 * demand and hands them over to the caller's process id. The class also recalculates demand counts
 * from count expressions, deletes demands with retries, and turns database-instance and AIX
 * application reports into inventory rows and fingerprints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using Valnonex.DataLayer.Common;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Resources;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.LicenseManager.BizLogic.Services;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    public class LicenseDemandManager
    {
		/// <summary>
		/// Callback shape for UpdateDemandStatistics: it receives the demand object id plus the
		/// source and target state info, and the caller decides what to do with the counters.
		/// </summary>
		public delegate void UpdateStatisticsAction(Guid objectId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> source, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> target);

        public static Guid GlobalOrgUnitObjID = new Guid("4FD96517-E992-49AA-BD2F-EEB9A44AEFA9");

        /// <summary>
        /// The nested holder class creates the single instance, and the constructor below is
        /// private, so Instance is the only way to reach the manager.
        /// </summary>
        private class SingletonProvider { internal static readonly LicenseDemandManager _instance = new LicenseDemandManager(); }

        private LicenseDemandManager() { }

        public static LicenseDemandManager Instance { get { return SingletonProvider._instance; } }

        public DataRow appInventory { get; set; }

        /// <summary>
        /// Backing field for BizlogicProcessManager; it stays null unless a value is assigned
        /// through the setter.
        /// </summary>
        private IBizlogicProcessManager _processManager;
        [ExcludeFromCodeCoverage]
        public virtual IBizlogicProcessManager BizlogicProcessManager
        {
            // Falls back to the shared BizLogicProcessManager.Instance when nothing was assigned.
            // Methods that call through this property use the assigned manager, but a few methods
            // below post to BizLogicProcessManager.Instance directly and bypass it.
            get { return _processManager ?? BizLogicProcessManager.Instance; }
            set { _processManager = value; }
        }

        /// <summary>
        /// Create/Update an non existing demand with the changed information (Trigger by Change/Create Compliance Rule)
        /// </summary>
        /// <param name="demandInfo">Attribute Information for create or update a demand</param>
        /// <returns>ObjectID of the created demand</returns>
        public virtual Guid CreateDemand(LicenseDemandInfo demandInfo)
        {
            // The target/software pair acts as the demand's identity: Guid.Empty means no demand
            // exists yet, and a second call for the same pair updates the existing demand instead
            // of creating another.
            Guid demandObjId = LicenseDemandRepository.GetDemandObjId(demandInfo.Target, demandInfo.Software);

            if (demandObjId == Guid.Empty)
            {
                // New demands get a sequential guid and always start at NoDecision, which
                // overwrites any qualification the caller set; the update branch passes demandInfo
                // on unchanged.
                demandObjId = SequentialGuid.NewSqlGuid();
                demandInfo.Qualification = DemandQualification.NoDecision;

                LicenseDemandFactory.CreateDemand(demandObjId, demandInfo);
            }
            else
            {
                LicenseDemandEditor.UpdateDemand(demandObjId, demandInfo);
            }

            return demandObjId;
        }

        /// <summary>
        /// Approval one or more demands in the confirmation mode
        /// </summary>
        /// <param name="demandObjIds">Array of demand object IDs</param>
        public virtual void ApproveDemands(Guid[] demandObjIds, string comment = null)
        {
            LogHelper.LogDebug(String.Format("Approving {0} license demands", demandObjIds.Length));

            // The IN condition over the given ids is built once and reused for the Unknown-state
            // check and for the where-clause overload.
            string demandObjIdCondition = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds);

            DataTable stateCheck = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassStateId, "ID",
                String.Format("{0} AND State = {1}", demandObjIdCondition, (int) LicenseDemandState.Unknown));

            // If any selected demand is still in state Unknown, the whole batch is refused before
            // anything is written, so this check is all-or-nothing.
            if (stateCheck.Rows.Count > 0)
            {
                throw new ArgumentException(GRM.GetString(typeof(LicenseDemandManager), "Error.Confirm.InvalidDemands"));
            }

            // Runs the state change, activation and work-item queueing first. The comment save and
            // the journal below are separate executions that happen afterwards.
            ApproveDemands(demandObjIdCondition);

            if (!string.IsNullOrWhiteSpace(comment))
            {
                // A comment with real text is stored in the base class Reason column of every
                // listed demand; a null or whitespace comment skips this write.
                CommandBase commentSaveCommand = GetConfirmationDecisionCommentSaveCommand(demandObjIds, comment);
                DataLayerHelper.ExecuteCommand(commentSaveCommand);
            }

            // The journal entry is written for every listed demand whether or not a comment was
            // given; the parameter carries the comment exactly as it was passed.
            JournalEntryParameterCollection parameters = new JournalEntryParameterCollection();
            parameters.AddStringParameter("comment", comment);

            DataLayerHelper.AddEntryToMultipleJournals(
                ActivityAction.ApproveLicenseRequest, 
                SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                parameters,                
                DataSchemaHelper.LCMLicenseDemandClassBaseId,                 
                DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));            
        }

        /// <summary>
        /// Core approval over an arbitrary where clause: matching demands move to Examination with
        /// reason ApprovedForConfirmationMode and are tagged so that the chained commands and the
        /// activation find exactly this batch.
        /// </summary>
        internal void ApproveDemands(string where)
        {
            // The id is written into SourceProcess by the first command, and every later step in
            // this method selects rows by it.
            var processId = ProcessSessionManager.RegisterProcess();

            try
            {
                // Assigned count drops to zero because every assignment is removed below, and
                // missing count becomes the demand's own Count. Example: a demand with Count 5 and
                // 3 licenses assigned ends with 0 assigned and 5 missing.
                var resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                    "State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount",
                    String.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 
									0 AS AssignedLicensesCount,
									T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount",
                        (int) LicenseDemandState.Examination, (int) LicenseDemandStateReason.ApprovedForConfirmationMode,
                        processId), where);

                
                // Marks the same demands Qualified and Approval 1 and clears the ignore flag,
                // ignore reason and BaseDemand link. Its filter reads the SourceProcess written by
                // resetCommand, so it only selects rows once that command has tagged them.
                var demandDetailsCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId,
                    "Qualification, Ignored, IgnoreReason, BaseDemand, Approval",
                    String.Format(@"{0} AS Qualification, 0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand, 1 as Approval", 
                        (int)DemandQualification.Qualified),
                    string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

                // Both follow-up commands select by the SourceProcess the first command writes,
                // which is why they are appended to it rather than run on their own.
                resetCommand.Add(demandDetailsCommand);
                // Removes all license assignments of the tagged demands, matching the zero
                // AssignedLicensesCount set above.
                resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));
              

                DataLayerHelper.ExecuteCommand(resetCommand);
            }
            catch (Exception)
            {
                // On any failure the process id is released and the exception rethrown, so no
                // activation is started for this batch.
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // On success the id is unregistered first and then used for activation, which selects
            // the demands tagged with it.
            ProcessSessionManager.UnregisterProcess(processId);
            BizlogicProcessManager.ActivateDemandWithinProcess(processId);

            // After activation, rule-demand work with the Create action is queued as a batch work
            // item.
            BizlogicProcessManager.Add(new BatchWorkItem(new RuleDemandsManagerWork(DemandAction.Create)));
        }

        /// <summary>
        /// Denies one or more demands in the confirmation mode
        /// </summary>
        /// <param name="demandObjIds">Array of demand object IDs</param>
        public virtual void DenyDemands(Guid[] demandObjIds, string comment = null)
        {
			LogHelper.WriteLog(string.Format("Denying {0} license demands", demandObjIds.Length), LogType.DEBUG);

            Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {
            	// Denied demands go straight to Completed with reason DeniedForConfirmationMode,
            	// and both counters are set to zero.
            	UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
									"State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount", 
									string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess,
									0 AS AssignedLicensesCount, 0 AS MissingLicensesCount", 
													(int) LicenseDemandState.Completed, 
													(int) LicenseDemandStateReason.DeniedForConfirmationMode, 
													processId),
									DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));
				
            	// Unlike approval, denial marks the demands Unqualified with Approval 0. The
            	// filter is again the SourceProcess set by resetCommand.
            	UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
									@"Qualification,
						Ignored, IgnoreReason, BaseDemand, Approval",
									string.Format(@"{0} AS Qualification,
							0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand, 0 AS Approval",
										(int) DemandQualification.Unqualified),
									string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

            	resetCommand.Add(demandDetailsCommand);

				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

				// Demands held in Unable with one of the denied demands as BaseDemand are returned
				// to New, and their links to the denied demands are removed.
				resetCommand.Add(ResetConsolidatedDemands(processId, demandObjIds, string.Empty));

				// Here the comment save and the journal insert are appended to the same chained
				// command, so they go out in the single ExecuteCommand call below.
				if (!string.IsNullOrWhiteSpace(comment))
				{
					resetCommand.Add(GetConfirmationDecisionCommentSaveCommand(demandObjIds, comment));
				}

				JournalEntryParameterCollection parameters = new JournalEntryParameterCollection();
				parameters.AddStringParameter("comment", comment);

				// The journal insert is appended only when at least one id was passed.
				if(demandObjIds.Length > 0)
					resetCommand.Add(DataLayerHelper.GetMultipleEntriesInsertToJournalCommand(
							ActivityAction.DenyLicenseRequest, 
							SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
							parameters,
							DataSchemaHelper.LCMLicenseDemandClassBaseId,
							DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds)));

				DataLayerHelper.ExecuteCommand(resetCommand);
				// Demands left without any source are removed after the batch executes. This call
				// sits inside the try, so a failure here also unregisters the process and
				// rethrows.
				RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // Both descriptors carry the same process id, so license activation and demand
            // activation each pick up the rows tagged by this batch.
            BizlogicProcessManager.ActivateObjectWithinProcess(
                new LicenseActivationDescriptor(processId),
                new DemandActivationDescriptor(processId));

            // Queues rule-demand work with the Remove action, the counterpart of the Create work
            // queued on approval. It goes to BizLogicProcessManager.Instance directly, not through
            // the overridable property.
            BizLogicProcessManager.Instance.Queue.Add(new RuleDemandsManagerWorkItem(DemandAction.Remove));
        }

        /// <summary>
        /// Resets the qualification of one or more demands
        /// </summary>
        /// <param name="demandObjIds">Array of demand object IDs</param>
        public virtual void ResetDemandsQualification(Guid[] demandObjIds, string comment = null)
        {
			LogHelper.LogDebug(String.Format("Resetting qualification for {0} license demands", demandObjIds.Length));

            Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {
            	// Every listed demand goes back to New with reason ResetOfQualification and zero
            	// counters, with no filter on its current state.
            	UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
							"State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount", 
							string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS AssignedLicensesCount, 0 AS MissingLicensesCount",
												(int)LicenseDemandState.New, 
												(int)LicenseDemandStateReason.ResetOfQualification, 
												processId),
							DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

            	// Qualification returns to NoDecision and Approval to 0, so the next qualification
            	// run starts from no decision.
            	UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
            		"Qualification, Ignored, IgnoreReason, BaseDemand, Approval",
					String.Format(@"{0} AS Qualification,
							0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand, 0 as Approval",
										(int) DemandQualification.NoDecision),
            		string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

            	resetCommand.Add(demandDetailsCommand);

				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

				// Demands consolidated under the reset ones are released as well, in the same way
				// as in DenyDemands.
				resetCommand.Add(ResetConsolidatedDemands(processId, demandObjIds, string.Empty));

				if (!string.IsNullOrWhiteSpace(comment))
				{
					resetCommand.Add(GetConfirmationDecisionCommentSaveCommand(demandObjIds, comment));
				}

				JournalEntryParameterCollection parameters = new JournalEntryParameterCollection();
				parameters.AddStringParameter("comment", comment);

				if(demandObjIds.Length > 0)
					resetCommand.Add(
						DataLayerHelper.GetMultipleEntriesInsertToJournalCommand(
							ActivityAction.ResetQualification,
							SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
							parameters,
							DataSchemaHelper.LCMLicenseDemandClassBaseId,
							DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds)));

            	DataLayerHelper.ExecuteCommand(resetCommand);
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // Unlike approve and deny, no rule-demand work item is queued after activation.
            BizlogicProcessManager.ActivateObjectWithinProcess(
                new LicenseActivationDescriptor(processId),
                new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Resets the consolidation of license demands. To be used explicitly by administrators.
        /// </summary>
        /// <param name="processId">Consolidation process id</param>
        public virtual void ResetDemandsConsolidation(Guid processId)
        {
			LogHelper.WriteLog("Resetting consolidation for {0} license requirements", LogType.DEBUG);

			// Two ids are involved: the processId argument selects the demands of an earlier
			// consolidation run, and this new id tags the rows that are reset and then activated.
			Guid demandActivationProcessId = ProcessSessionManager.RegisterProcess();

			try
			{
				// Only demands of that run beyond Examination are reset; Completed demands and
				// demands in Unable with reason ProcessingError are skipped. Example: an Unable
				// demand with reason ProcessingError stays as it is, while an Unable demand with
				// any other reason is reset to New.
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
									"State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount", 
									string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess,
									0 AS AssignedLicensesCount, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount",
														(int)LicenseDemandState.New, 
														(int)LicenseDemandStateReason.ResetOfConsolidation, 
														demandActivationProcessId),
									string.Format("SourceProcess = '{0}' AND State > {1} AND State <> {2} " +
														"AND NOT (State = {3} AND Reason = {4})", 
														processId,
														(int)LicenseDemandState.Examination,
														(int)LicenseDemandState.Completed,
														(int)LicenseDemandState.Unable,
														(int)LicenseDemandStateReason.ProcessingError));

				// Only the ignore flag, ignore reason and BaseDemand link are cleared;
				// Qualification and Approval keep their values here.
				UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
									"Ignored, IgnoreReason, BaseDemand",
									"0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
									string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", demandActivationProcessId));

				resetCommand.Add(demandDetailsCommand);

				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(demandActivationProcessId));

				DataLayerHelper.ExecuteCommand(resetCommand);
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(demandActivationProcessId);
				throw;
			}

			BizlogicProcessManager.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(demandActivationProcessId),
				new DemandActivationDescriptor(demandActivationProcessId));
        }

        /// <summary>
        /// Resets the ignore flag on one or more demands that are part of one or more consolidation
        /// </summary>
        /// <param name="demandObjIds">Array of demand object IDs</param>
        public virtual void ResetIgnoredDemands(Guid[] demandObjIds, bool preventConsolidation, string reason)
        {
			LogHelper.WriteLog(string.Format("Resetting ignore flag for {0} license demands", demandObjIds.Length), LogType.DEBUG);

			Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {

				// No state filter is applied: every listed demand returns to New with reason
				// ResetOfNegativeDecisionOutcome and its missing count set to its Count.
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
								"State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount", 
								string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS AssignedLicensesCount, 
								T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount",
														(int)LicenseDemandState.New, 
														(int)LicenseDemandStateReason.ResetOfNegativeDecisionOutcome, 
														processId),
								DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

				// Ignored is set to 0, but IgnoreReason receives the escaped reason argument
				// rather than NULL, and PreventConsolidation stores the flag as 1 or 0.
				UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
										"Ignored, IgnoreReason, BaseDemand, PreventConsolidation",
										string.Format(@"0 AS Ignored, '{0}' AS IgnoreReason, NULL AS BaseDemand, {1} AS PreventConsolidation", DataLayerHelper.EscapeASQLString(reason), preventConsolidation ? 1 : 0),
										
										string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

				resetCommand.Add(demandDetailsCommand);

				// The software statistics recalculation for this process id is appended after the
				// updates. Assignments are not removed in this path.
				DataLayerHelper.AppendCommand(resetCommand, LicenseDemandStatistics.RecalculateSoftwareStatistics(processId));

				DataLayerHelper.ExecuteCommand(resetCommand);
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            // Only demand activation is requested; no license activation descriptor is used here.
            BizlogicProcessManager.ActivateDemandWithinProcess(processId);
        }

        /// <summary>
        /// Ignores license demands.
        /// </summary>
        /// <param name="demandObjIds"></param>
        /// <param name="ignoreInfo"></param>
        public virtual void IgnoreDemands(Guid[] demandObjIds, IgnoreDemandsInfo ignoreInfo)
        {
			// A base demand is required because ignored demands point to it through BaseDemand. An
			// empty id is rejected before any process is registered.
			if (ignoreInfo.BaseDemandID == Guid.Empty)
				throw new ArgumentException("Guid.Empty is unacceptable value", "ignoreInfo.BaseDemandID");

			LogHelper.LogDebug(String.Format("Ignores {0} license demands", demandObjIds.Length));

			Guid processId = ProcessSessionManager.RegisterProcess();

			try
			{
				// Resetting the demands (uncompleted state) and referenced objects which are not managed
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
					"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
					string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS MissingLicensesCount, 0 AS AssignedLicensesCount", (int)LicenseDemandState.Unable, (int)LicenseDemandStateReason.ProcessingError, processId),
					DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

				// Ignored demands are left in Unable with reason ProcessingError and zero
				// counters. The filtered reset paths in this class exclude exactly that state and
				// reason pair, so they leave ignored demands alone.
				UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
									"Ignored, IgnoreReason, BaseDemand, PreventConsolidation",
					string.Format(@"1 AS Ignored, '{0}' AS IgnoreReason, '{1}' AS BaseDemand, 0 AS PreventConsolidation", DataLayerHelper.EscapeASQLString(ignoreInfo.Reason), ignoreInfo.BaseDemandID),
					string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

				resetCommand.Add(demandDetailsCommand);
				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));
				// Demands that were consolidated under the demands being ignored are released.
				// ResetConsolidatedDemands retags them with this processId, so the activation
				// below reaches them too.
				resetCommand.Add(ResetConsolidatedDemands(processId, demandObjIds, string.Empty));

				// The IgnoreOnList journal entry is written for every listed demand, with no
				// parameters.
				resetCommand.Add(DataLayerHelper.GetMultipleEntriesInsertToJournalCommand(
						ActivityAction.IgnoreOnList, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
						null, DataSchemaHelper.LCMLicenseDemandClassBaseId, DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds)));

				DataLayerHelper.ExecuteCommand(resetCommand);

				// As in DenyDemands, demands without sources are cleaned up inside the try block.
				RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizlogicProcessManager.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId));
        }

		/// <summary>
		/// Moves the listed demands to another software, and optionally to a license model, after
		/// two checks: org units must be compatible, and no other demand may already exist for the
		/// same target and new software.
		/// </summary>
		public virtual void SetSoftwareManually(Guid[] demandObjIds, Guid softwareId, Guid licenseModel)
		{
            // validate Organizational Units
            Guid softwareOu = ConvertHelper.ParseGuid(ClassReader.GetValue("SPSSoftwareClassBase", softwareId, "T(SPSCommonClassBase).OU"), LicenseTransfer.GlobalOrgUnitID);

		    // ParseGuid falls back to LicenseTransfer.GlobalOrgUnitID, so software whose OU cannot
		    // be parsed is treated as global.
		    if (softwareOu == LicenseTransfer.GlobalOrgUnitID) // target software has global Org unit so check if the addressing demands are also global
		    {
		        // For global software, the query looks for an org unit with ISTenant = 1 that is
		        // related through the recursive OUFor path to a demand's OU. Any row it returns
		        // rejects the whole request.
		        DataTable validateOuDt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), "ID",
                    string.Format(@"{0} AND EXISTS(SUBQUERY(SPSOrgUnitClassBase AS ou1, ou1.ID, ou1.ISTenant = 1 
																		AND ou1.ID IN SUBQUERY(SPSOrgUnitClassBase AS ou, ou.ID, 
																			ou.Recursive(OUFor).T(SPSOrgUnitClassBase).ID = base.T(SPSCommonClassBase).OU) ))", DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds)));

		        if (validateOuDt.Rows.Count > 0)
		        {
		            throw new ArgumentException(GRM.GetString(typeof (LicenseDemandManager), "Error.SetSoftware.ValidateCompanyCode"));
		        }
		    }
		    else
		    {
                // For non-global software, every demand's OU must be one of the org units found
                // through the recursive OU path from the software's OU that have the fixed TypeID.
                // Any demand outside that set rejects the request.
                DataTable validateOuDt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), "ID",
                    string.Format("{0} AND T(SPSCommonClassBase).OU NOT IN SUBQUERY(SPSOrgUnitClassBase AS baseOU, baseOU.ID, baseOU.T(SPSCommonClassBase)[Recursive(OU).ID = '{1}' AND [TypeID] = '616bc344-e2b4-408a-bf24-c2f7bda72745'])", 
                        DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds), softwareOu));
		        if (validateOuDt.Rows.Count > 0)
		        {
		            throw new ArgumentException(GRM.GetString(typeof(LicenseDemandManager), "Error.SetSoftware.ValidateCompanyCode"));
		        }
		    }

            // check duplicates if exists			
		    DataTable validateDupesDt = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId, 
		        "[Expression-ObjectID] AS ObjID, Software AS Software, ObjectID as ObjectID, " +
		        string.Format("CASE WHEN EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.ID, d.ID <> base.ID" +
		        " AND d.Software = '{0}' AND d.Target = base.Target)) THEN 1 ELSE 0 END AS DuplicateExists", softwareId),
                DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

			// DuplicateExists is 1 for a listed demand when another demand with the same Target
			// already uses the new software. The rows also carry each demand's current Software,
			// which is reused below for journaling.
			ThrowIfPossibleDemandDuplicatesExist(validateDupesDt.Rows);

			Guid processId = ProcessSessionManager.RegisterProcess();

			try
			{
				// 1. Resetting the demands (uncompleted state) and referenced objects which are not managed				
				// Resetting the license model
				string licFactorCountExpression = (licenseModel == Guid.Empty) ? "1" : LicenseModelRepository.GetCountExpression(licenseModel);
				
				// A licenseModel of Guid.Empty keeps the current model and uses the count
				// expression 1, which is only applied in the license-model branch. This first
				// command moves in-progress demands (beyond Examination, not Completed, not Unable
				// with ProcessingError) back to Examination and tags them.
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(Utility.DataSchemaHelper.LCMLicenseDemandClassStateId,
					"State, Reason, SourceProcess",
                    string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.Examination, (int)LicenseDemandStateReason.ResetOfConsolidation, processId),
					string.Format("{0} AND State > {1} AND State <> {2} AND NOT(State = {3} AND Reason = {4})", DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds), (int)LicenseDemandState.Examination, (int)LicenseDemandState.Completed, (int)LicenseDemandState.Unable, (int)LicenseDemandStateReason.ProcessingError));

				// Tags the software objects whose Demands include the listed demands. At this
				// point that is their current software, because Software is only rewritten further
				// down.
				UpdateQueryCommand swResetCommand = new UpdateQueryCommand(Utility.DataSchemaHelper.SPSCommonClassBaseId,
					"SourceProcess",
					string.Format("'{0}' AS SourceProcess", processId),
					DataLayerHelper.BuildInCondition("T(SPSSoftwareClassBase).Demands.[Expression-ObjectID]", demandObjIds));
				resetCommand.Add(swResetCommand);

				//Reset all assignments through SW consolidation
				UpdateQueryCommand demandAssignmentReset = new UpdateQueryCommand(Utility.DataSchemaHelper.LCMLicenseDemandClassStateId, 
					"SourceProcess",
					string.Format("'{0}' AS SourceProcess", processId),
					string.Format(@"EXISTS(SUBQUERY(LCMLicenseDemandClassState as d, d.id, 
							d.SourceProcess = '{0}' AND d.T(LCMLicenseDemandClassBase).Software.[Expression-ObjectID] = base.[Expression-ObjectID]))",
									processId));
				resetCommand.Add(demandAssignmentReset);

				// With a model, Count is recomputed from the model's count expression for demands
				// with Manual = 0 whose Count differs from it. The demands then receive the model
				// and software, and both SoftwareChanged and LicenseModelSetManually are set to 1.
				if(licenseModel != Guid.Empty)
				{
					// Resetting the count expression and count of demand
					UpdateQueryCommand demandCountCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
								"[Count]", 
								licFactorCountExpression + " as [Count]",
								DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds) + " AND Manual = 0 AND [Count] <> " + licFactorCountExpression);
					resetCommand.Add(demandCountCommand);

					UpdateQueryCommand demandLmCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
							"LicenseModel, Software, SoftwareChanged, LicenseModelSetManually",
							string.Format("'{0}' AS LicenseModel, '{1}' AS Software, 1 AS SoftwareChanged, 1 as LicenseModelSetManually", licenseModel, softwareId),
                            DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

					resetCommand.Add(demandLmCommand);
				}
				else
				{
					// Without a model, only Software and SoftwareChanged change; Count and
					// LicenseModel keep their values.
					UpdateQueryCommand demandDetailCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
							"Software, SoftwareChanged",
							string.Format("'{0}' AS Software, 1 AS SoftwareChanged", softwareId),
                            DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

					resetCommand.Add(demandDetailCommand);
				}
				
				//Resetting the demands (uncompleted state) and referenced objects which are not managed
				UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
									"MissingLicensesCount, AssignedLicensesCount",
									"T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount",
									string.Format("SourceProcess = '{0}'", processId));
				// Appended after the recount, so MissingLicensesCount is taken from the updated
				// Count of every row tagged so far, and the assigned count is zeroed.
				resetCommand.Add(demandDetailsCommand);

				UpdateQueryCommand appliedForRucDemandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
									"Ignored, IgnoreReason, BaseDemand",
									"0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
									string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
				resetCommand.Add(appliedForRucDemandDetailsCommand);

				// All assignments of the tagged demands are removed before their consolidated
				// demands are released.
				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

				// 2. Resetting the referenced objects which are managed (new state)
				resetCommand.Add(ResetConsolidatedDemands(processId, demandObjIds, 
										string.Format("Reason <> {0}", (int)LicenseDemandStateReason.ProcessingError)));

				//Need to re-run demands with a LicenseModel assigned
				if(licenseModel != Guid.Empty)
				{
					// With a model, the listed demands are sent to New instead of Examination.
					// This filter has no lower bound at Examination, so demands in New or
					// Examination are also set to New; Completed demands and Unable demands with
					// ProcessingError are still excluded.
					UpdateQueryCommand hasLmDemandCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason, SourceProcess",
						string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.New, (int)LicenseDemandStateReason.ResetOfConsolidation, processId),
						string.Format("{0} AND State <> {1} AND NOT(State = {2} AND Reason = {3})", DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds), (int)LicenseDemandState.Completed, (int)LicenseDemandState.Unable, (int)LicenseDemandStateReason.ProcessingError));
					resetCommand.Add(hasLmDemandCommand);
				}

				// One ChangeSoftwareManually journal entry is built per listed demand whose
				// previous software differs from the new one. Example: three demands, one of them
				// already on softwareId, produce two entries.
				var journalEntries = new List<JournalEntry>();
				
                foreach (DataRow dupe in validateDupesDt.Rows)
                {
                    Guid demandObjId = ConvertHelper.ParseGuid(dupe["ObjID"]);
                    // A demand without software gives Guid.Empty, which is recorded as
                    // previousSoftware.
                    Guid sw = ConvertHelper.ParseGuid(dupe["Software"], Guid.Empty);
                    if(sw != softwareId)
                    {
                        var je = new JournalEntry(demandObjId, DataSchemaHelper.LCMLicenseDemandTypeId, (int)ActivityAction.ChangeSoftwareManually);
                        je.Parameters.Add(new JournalEntryDataObjectParameter("previousSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, sw));
                        je.Parameters.Add(new JournalEntryDataObjectParameter("newSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, softwareId));
                        je.Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                        journalEntries.Add(je);
                    }
                }

                // The journal insert is appended only when at least one entry was built.
                if (journalEntries.Count > 0)
                {
                    resetCommand.Add(DataLayerHelper.GetMultipleDistinctEntriesInsertToJournalCommand(journalEntries));
                }

				DataLayerHelper.ExecuteCommand(resetCommand);
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

            // start demand workflow in new process
            BizlogicProcessManager.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId));

			// Statistics are recalculated after activation has been requested. This runs outside
			// the try block, so a failure here does not unregister the process.
			CommandBase recalculateStatisticsCommand = LicenseDemandStatistics.RecalculateSoftwareStatistics(processId);

			DataLayerHelper.ExecuteCommand(recalculateStatisticsCommand);
		}

        /// <summary>
        /// Collects the ObjectID column, not ObjID, of rows whose DuplicateExists value reads as
        /// the text "1". If there are none it returns quietly; otherwise it throws a single
        /// ArgumentException.
        /// </summary>
        private void ThrowIfPossibleDemandDuplicatesExist(DataRowCollection demands)
        {
            IEnumerable<DataRow> listDemands = demands.Cast<DataRow>();
            List<string> possibleDuplicates = listDemands
                .Where(x => x["DuplicateExists"].ToString() == "1")
                .Select(x => x["ObjectID"].ToString()).ToList();

            if (!possibleDuplicates.Any())
                return;
            
            string msg = GRM.GetString(typeof(LicenseDemandManager), "Error.SetSoftware.DuplicateExists");
            string strIds = string.Join(",", possibleDuplicates);
            // The message from GRM.GetString is used as a format string, with the ids joined by
            // commas as its first argument. Example: ids A and B are inserted as "A,B".
            msg = string.Format(msg, strIds);

            throw new ArgumentException(msg);
        }
		
		public void ResetDemandsForSpecifiedTargetsAsync(Guid[] targetObjIds)
		{
			// Only queues a work item, so the caller returns before any demand is touched.
			BizLogicProcessManager.Instance.Queue.Add(new ResetDemandsForSpecifiedTargetsWorkItem(targetObjIds));
		}

		public virtual void ResetDemandsForSpecifiedTargets(Guid[] targetObjIds)
		{
            LogHelper.LogDebug(String.Format("Reset Demands for {0} specified targets", targetObjIds.Length));

            Guid processId = ProcessSessionManager.RegisterProcess();

            try
            {
                // Every demand whose Target is one of the given objects is tagged, whatever its
                // state, and its counters are reset to Count missing and 0 assigned.
                string targetCondition = DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Target.[Expression-ObjectID]", targetObjIds);
                UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
                    "SourceProcess, MissingLicensesCount, AssignedLicensesCount",
                    string.Format(@"'{0}' AS SourceProcess, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount", processId),
                    targetCondition);

				// Also tags each demand that a tagged demand refers to through BaseDemand, and
				// resets that demand's counters in the same way.
				UpdateQueryCommand demandRelatedResetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, 
									"SourceProcess, MissingLicensesCount, AssignedLicensesCount",
									string.Format(@"'{0}' AS SourceProcess, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount", processId),
									string.Format(@"EXISTS(Subquery(LCMLicenseDemandClassBase AS d, d.ID, 
										base.T(LCMLicenseDemandClassBase).ID = d.BaseDemand AND 
										d.T(LCMLicenseDemandClassState).SourceProcess = '{0}'))", processId));

                resetCommand.Add(demandRelatedResetCommand);

                // Tagged demands beyond Examination go back to Examination; Completed demands and
                // Unable demands with ProcessingError keep their state.
                UpdateQueryCommand resetStateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason",
                    string.Format(@"{0} AS State, {1} AS Reason", (int)LicenseDemandState.Examination,
                                    (int)LicenseDemandStateReason.ResetOfConsolidation),
                    string.Format("SourceProcess = '{0}' AND State > {1} AND State <> {2} AND NOT(State = {3} AND Reason = {4})",
                        processId, (int)LicenseDemandState.Examination, (int)LicenseDemandState.Completed,
                        (int)LicenseDemandState.Unable, (int)LicenseDemandStateReason.ProcessingError));

                resetCommand.Add(resetStateCommand);

                // Clears the ignore flag, ignore reason and BaseDemand link of every tagged
                // demand. This is appended after the command above that selected demands by
                // BaseDemand.
                UpdateQueryCommand demandDetailsCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
                    "Ignored, IgnoreReason, BaseDemand",
                    "0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
                    string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));

                resetCommand.Add(demandDetailsCommand);

				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

			// With an empty id array, only the filter selects rows: demands whose BaseDemand is
			// tagged by this process and whose Reason is not ProcessingError, without the Unable
			// state check used when ids are given.
			resetCommand.Add(ResetConsolidatedDemands(processId, new Guid[0],
									string.Format("Reason <> {0} AND T(LCMLicenseDemandClassBase).BaseDemand.T(LCMLicenseDemandClassState).SourceProcess = '{1}'",
													(int)LicenseDemandStateReason.ProcessingError, processId)));


                // Finally every tagged demand except Completed ones and Unable demands with
                // ProcessingError goes to New, including those set to Examination a few steps
                // earlier and those handed over by ResetConsolidatedDemands.
                UpdateQueryCommand resetErrorCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason",
                    string.Format(@"{0} AS State, {1} AS Reason", (int)LicenseDemandState.New,
                                    (int)LicenseDemandStateReason.ResetOfConsolidation),
                    string.Format("SourceProcess = '{0}' AND State <> {1} AND NOT(State = {2} AND Reason = {3})",
                        processId,
                        (int)LicenseDemandState.Completed,
                        (int)LicenseDemandState.Unable, (int)LicenseDemandStateReason.ProcessingError));

                resetCommand.Add(resetErrorCommand);

				DataLayerHelper.ExecuteCommand(resetCommand);
            }
            catch (Exception)
            {
                ProcessSessionManager.UnregisterProcess(processId);
                throw;
            }

            BizlogicProcessManager.ActivateObjectWithinProcess(
                new LicenseActivationDescriptor(processId),
                new DemandActivationDescriptor(processId));
		}

        /// <summary>
        /// Sets the number of requested licenses by an demand manually. To be used explicitly by administrators.
        /// </summary>
        /// <param name="demandObjIds">Demand object ids</param>
        /// <param name="newCount">New amount of requested licenses</param>
        public virtual void SetCount(Guid[] demandObjIds, int newCount)
        {
			LogHelper.WriteLog(string.Format("Setting count for {0} license demands", demandObjIds.Length), LogType.DEBUG);

			Guid processId = ProcessSessionManager.RegisterProcess();

			try
			{
				// State and missing count change only for demands beyond Examination that are not
				// Completed and not Unable with ProcessingError. Example: newCount 4 on such a
				// demand gives 4 missing and 0 assigned.
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
							"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount", 
							string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, {3} AS MissingLicensesCount, 0 AS AssignedLicensesCount",
														(int)LicenseDemandState.Examination, 
														(int)LicenseDemandStateReason.ResetOfConsolidation, 
														processId, newCount),
							string.Format("{0} AND State > {1} AND State <> {2} AND NOT(State = {3} AND Reason = {4})",
										  DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds), 
										  (int)LicenseDemandState.Examination,
										  (int)LicenseDemandState.Completed, 
										  (int)LicenseDemandState.Unable,
										  (int)LicenseDemandStateReason.ProcessingError));

				// Count itself is set for every listed demand, including those the state filter
				// skipped, and their ignore flag, ignore reason and BaseDemand link are cleared.
				UpdateQueryCommand countResetCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
					"[Count], Ignored, IgnoreReason, BaseDemand",
					string.Format(@"{0} AS [Count],
						0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand", newCount),
					DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));

				resetCommand.Add(countResetCommand);
				// Only assignments of demands tagged by the state filter are removed.
				resetCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

				// Demands consolidated under these are released, except those whose Reason is
				// ProcessingError.
				resetCommand.Add(ResetConsolidatedDemands(processId, demandObjIds,
									string.Format("Reason <> {0}", (int)LicenseDemandStateReason.ProcessingError)));

				DataLayerHelper.ExecuteCommand(resetCommand);
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizlogicProcessManager.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId));
        }

        /// <summary>
        /// Returns true only when every listed demand satisfies the expression: it counts the
        /// matching base rows and compares that with the array length. Example: 3 ids of which the
        /// expression matches 2 gives false. A repeated id adds to the expected total but matches
        /// only one row.
        /// </summary>
        public bool ValidateQualification(Guid[] demandObjIds, string expression)
        {
            // An empty id array or an empty expression is rejected before any query runs.
            if (demandObjIds.Length == 0) 
                throw new ArgumentOutOfRangeException("demandObjIds");

            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentNullException("expression");
            }
            
            int expectedCount = demandObjIds.Length;
            var cond = new StringBuilder();
            cond.Append(DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjIds));
            cond.Append(" AND (");
            // The caller's expression is wrapped in parentheses so that an OR inside it cannot
            // escape the ID restriction placed before it.
            cond.Append(expression);
            cond.Append(")");

            var fragmentRequest = new FragmentRequestBase(
                "LCMLicenseDemandClassBase",
                ColumnSelectOption.SelectOnlyInDataExpression, 
                "COUNT(base.*) as Result"){Where = cond.ToString(), SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true};

            fragmentRequest.Load();

            // COUNT always yields exactly one row, so Rows[0] is present; the value is cast
            // straight to int.
            int actualCount = (int) fragmentRequest.DataSet.Tables[0].Rows[0]["Result"];

            return expectedCount == actualCount;
        }

		/// <summary>
		/// Returns the ignore reason and base demand only for demands with Ignored = 1; any other
		/// value gives null. The demand must exist, because Rows[0] is read without checking.
		/// </summary>
		public IgnoreDemandsInfo GetIgnoreDemandInfo(Guid demandObjId)
		{
			IgnoreDemandsInfo info = new IgnoreDemandsInfo();

			var fr = new FragmentRequestBase(
				"LCMLicenseDemandClassBase",
				ColumnSelectOption.SelectOnlyInDataExpression,
				"Ignored, IgnoreReason, BaseDemand"){ Where = String.Format("[Expression-ObjectID] = '{0}'", demandObjId), SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true };

			fr.Load();

			int ignoredByte = ConvertHelper.ParseInt(fr.DataSet.Tables[0].Rows[0]["Ignored"]);
			if (ignoredByte == 1)
			{
				info.Reason = (string) fr.DataSet.Tables[0].Rows[0]["IgnoreReason"];
				// A NULL BaseDemand becomes Guid.Empty.
				info.BaseDemandID = ConvertHelper.ParseGuid(fr.DataSet.Tables[0].Rows[0]["BaseDemand"], Guid.Empty);
				return info;
			}
			else
				return null;
		}

        internal void SetDemandStateReason(Guid demandObjId, LicenseDemandState currentState, LicenseDemandStateReason targetReason)
        {
			// Changes only Reason, and only while the demand is still in currentState; if the
			// state has already moved on, no row is updated.
			UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "Reason",
				string.Format(@"{0} AS Reason", (int) targetReason),
				string.Format("[Expression-ObjectID] = '{0}' And State = {1}", demandObjId, (int)currentState));
				
            DataLayerHelper.ExecuteCommand(updateCommand);
        }

		internal void SetDemandConfirmationComplienceCondition(Guid demandObjId)
		{
			// Moves ConfirmationMissingTaskCreated from 0 to 1, and only for demands whose
			// software has toLicense = 1. RaiseMissingConfirmationComplianceRuleEvent later
			// selects flag 1 and sets it to 2, so the flag goes 0, then 1, then 2.
			UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, "ConfirmationMissingTaskCreated",
				@"1 AS ConfirmationMissingTaskCreated",
				string.Format(@"Software.toLicense = 1 AND [Expression-ObjectID] = '{0}' AND ConfirmationMissingTaskCreated = 0", demandObjId));
					
			DataLayerHelper.ExecuteCommand(updateCommand);
		}

        public void StartPostProcessDeletedDemands()
        {
            // Recovery of deleted demand objects and Remove rule-demand work are placed in one
            // BatchWorkItem, recovery first.
            BatchWorkItem recoveryWork = new BatchWorkItem(
                new RecoveryObjectsManagerWork(RecoveryTarget.Demands, RecoveryAction.RecoverDeletedObjects));
            recoveryWork.AddWork(new RuleDemandsManagerWork(DemandAction.Remove));

            BizLogicProcessManager.Instance.Queue.Add(recoveryWork);
        }

		[ExcludeFromCodeCoverage]
		public void StartPostProcessDeletedTargets()
		{
			// Queues recovery of deleted target objects only; no rule-demand work is attached.
			RecoveryObjectsManagerWorkItem work = new RecoveryObjectsManagerWorkItem(RecoveryTarget.Targets, RecoveryAction.RecoverDeletedObjects);

			BizLogicProcessManager.Instance.Queue.Add(work);
		}

		/// <summary>
		/// Builds a command but does not execute it. The command releases consolidated demands:
		/// selected rows go to New with reason ResetOfConsolidation and Count as missing, lose
		/// their BaseDemand link and ignore flag, get their saved license model back, lose their
		/// assignments, and finally carry the caller's processId.
		/// </summary>
		public CommandBase ResetConsolidatedDemands(Guid processId, Guid[] baseDemandObjIds, string additionalFilter)
		{
			// A private process id keeps the rows this command selects apart from rows that
			// already carry the caller's processId until the last step.
			Guid demandProcessId = ProcessSessionManager.RegisterProcess();

			string baseDemandCondition = additionalFilter;
			// With ids, only Unable demands whose BaseDemand is one of the ids are selected,
			// AND-ed with additionalFilter when it is given. Without ids, additionalFilter alone
			// decides; every caller here that passes an empty array also passes a non-empty
			// filter.
			if (baseDemandObjIds.Length > 0)
			{
				baseDemandCondition =
					string.Format(
						@"State = {0} 
                        AND {1}", 
						(int)LicenseDemandState.Unable,
						DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).BaseDemand.[Expression-ObjectID]", baseDemandObjIds));

				if (!string.IsNullOrEmpty(additionalFilter))
					baseDemandCondition += " AND " + additionalFilter;
			}

            UpdateQueryCommand resetConsolidationCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
				string.Format(
					@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount",
					(int) LicenseDemandState.New, (int) LicenseDemandStateReason.ResetOfConsolidation, demandProcessId),
				baseDemandCondition);

            // With ids, the source rows whose SourceDemand is one of the given demands are
            // deleted, which takes those demands out of the consolidation; without ids no source
            // rows are deleted here.
            if (baseDemandObjIds.Length > 0)
            {
				// remove from consolidation
				DeleteQueryCommand resetConsolidationSourceCommand = new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, 
					DataLayerHelper.BuildInCondition("SourceDemand.[Expression-ObjectID]", baseDemandObjIds));

				resetConsolidationCommand.Add(resetConsolidationSourceCommand);
            }

            // ISNULL(OriginalLicenseModel, LicenseModel) restores a model saved before
            // consolidation and then clears the saved copy. Example: LicenseModel B with
            // OriginalLicenseModel A becomes A with no original; with no original, B stays.
            UpdateQueryCommand baseDemandReset = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
                "Ignored, IgnoreReason, BaseDemand, LicenseModel, OriginalLicenseModel",
                @"0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand, 
				ISNULL(OriginalLicenseModel, LicenseModel) as LicenseModel, NULL as OriginalLicenseModel",
                string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", demandProcessId));
            resetConsolidationCommand.Add(baseDemandReset);
            
            // Assignments of the released demands are removed under the private id, before the
            // rows are handed over.
            DataLayerHelper.AppendCommand(resetConsolidationCommand, UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(demandProcessId));

            // This must stay last: the earlier steps select by the private id, and this step moves
            // those rows to the caller's processId so that the caller's activation on that id
            // reaches them.
            UpdateQueryCommand resetConsolidationSubReset = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess",
                string.Format("'{0}' AS SourceProcess", processId), 
                string.Format("SourceProcess = '{0}'", demandProcessId));

            resetConsolidationCommand.Add(resetConsolidationSubReset);

            return resetConsolidationCommand;
        }

		[ExcludeFromCodeCoverage]
		public void ApplyChangesAsync(ObjectChanges changes, bool forceReinit)
		{
			// Queues the change handling as a work item and returns immediately.
			BizLogicProcessManager.Instance.Queue.Add(new ApplyDemandChangesWorkItem(changes, forceReinit));
		}

        public void ApplyChanges(ObjectChanges changes, bool forceReinit)
        {
            // Handles an edit of one demand: Count is recomputed when needed, changes to Manual,
            // RecalculateCountAutomatically and Count are journaled, and then the demand is either
            // restarted from New or only reactivated.
            Guid demandObjId = changes.ObjectID;
			FragmentRequestBase fr = new FragmentRequestBase(
				"LCMLicenseDemandClassBase",
				ColumnSelectOption.SelectOnlyInDataExpression,
				"RecalculateCountAutomatically, LicenseModel.CountExpression AS CountExpression, LicenseModel.InstallationBased as InstallationBased, T(LCMLicenseDemandClassState).State AS ObjState"){ Where = String.Format("[Expression-ObjectID] = '{0}'", demandObjId), SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true };

			fr.Load();

			// The demand must exist, because Rows[0] is read without checking.
			DataRow row = fr.DataSet.Tables[fr.SelectTableName].Rows[0];
			// A missing or unparsable state is read as New.
			LicenseDemandState currentState = (LicenseDemandState) ConvertHelper.ParseInt(row["ObjState"], (int)LicenseDemandState.New);
			// Demands already in New are never reanalysed, even with forceReinit. Others need
			// forceReinit or a change that IsReinitRequired accepts. Example: a Pending demand
			// whose Count changed is reanalysed.
			bool reanalyzeRequired = currentState != LicenseDemandState.New && (forceReinit || IsReinitRequired(changes));
            bool recalculateCountAutomatically = ConvertHelper.ParseBool(row["RecalculateCountAutomatically"], false);
		    // A demand whose license model has no count expression uses 1.
		    string countExpression = ConvertHelper.ParseString(row["CountExpression"], "1");

            if (changes.Classes.ContainsKey("LCMLicenseDemandClassBase"))
            {
            	AttributeChangesCollection changedAttributes = changes.Classes["LCMLicenseDemandClassBase"].Changes;
            	
				// Count is recomputed only when LicenseModel or RecalculateCountAutomatically
				// changed and the stored flag is now true; turning the flag off leaves Count
				// unchanged.
				if (changedAttributes.ContainsKey("LicenseModel") || changedAttributes.ContainsKey("RecalculateCountAutomatically"))
				{
					if (recalculateCountAutomatically)
					{
						ResetDemandCount(countExpression, demandObjId);
					}
				}
				
				if (changedAttributes.ContainsKey("Manual"))
				{
					// Each watched attribute writes its own journal entry right away, with the old
					// and new values parsed to the journal's type.
					JournalEntryParameterCollection manualParameters = new JournalEntryParameterCollection();
                    manualParameters.AddBooleanParameter("previousValue", ConvertHelper.ParseBool(changedAttributes["Manual"].OldValue));
					manualParameters.AddBooleanParameter("newValue", ConvertHelper.ParseBool(changedAttributes["Manual"].NewValue));
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId,
						ActivityAction.ChangeManual, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, manualParameters);
				}

				if (changedAttributes.ContainsKey("RecalculateCountAutomatically"))
				{
					JournalEntryParameterCollection recalculateParameters = new JournalEntryParameterCollection();
                    recalculateParameters.AddBooleanParameter("previousValue", ConvertHelper.ParseBool(changedAttributes["RecalculateCountAutomatically"].OldValue));
					recalculateParameters.AddBooleanParameter("newValue", ConvertHelper.ParseBool(changedAttributes["RecalculateCountAutomatically"].NewValue));
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId,
						ActivityAction.ChangeRecalculation, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, recalculateParameters);
				}

				if (changedAttributes.ContainsKey("Count"))
				{
					JournalEntryParameterCollection parameters = new JournalEntryParameterCollection();
                    parameters.AddIntParameter("previousValue", ConvertHelper.ParseInt(changedAttributes["Count"].OldValue));
					parameters.AddIntParameter("newValue", ConvertHelper.ParseInt(changedAttributes["Count"].NewValue));
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId,
						ActivityAction.ChangeCount, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, parameters);
				}
            }

            if (reanalyzeRequired) // restart analyzer
            {
            	// The process id is registered before the context is opened. The reset runs inside
            	// the context's transaction scope, and scope.Complete() is reached only if
            	// ExecuteCommand did not throw.
            	Guid processId = ProcessSessionManager.RegisterProcess();
			
				// Start process visualization
				using(ObjectStateProcessContext ctx = new ObjectStateProcessContext("Checkout demand", ProcessHelper.CheckoutDemandProcess, demandObjId))
				{
					ProcessManager.Instance.RegisterContext(ctx);
            		using (SPSTransactionScope scope = ctx.CreateTransactionScope())
                	{
                    	try
                    	{
                        	// The demand goes back to New with reason ResetOfConsolidation, its
                        	// consolidated demands are released and its assignments removed, all
                        	// in one chained command.
                        	UpdateQueryCommand finalResetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason, SourceProcess",
								string.Format(@"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.New, (int)LicenseDemandStateReason.ResetOfConsolidation, processId),
								string.Format("[Expression-ObjectID] = '{0}'", demandObjId));

							CommandBase resetConsolidation = ResetConsolidatedDemands(processId, new Guid[] {demandObjId}, string.Empty);
							CommandBase unassignAssignments = UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId);

							finalResetCommand.Add(resetConsolidation);
							finalResetCommand.Add(unassignAssignments);
							
                        	DataLayerHelper.ExecuteCommand(finalResetCommand);

                        	scope.Complete();
                    	}
                    	catch (Exception)
                    	{
                        	ProcessSessionManager.UnregisterProcess(processId);
                        	throw;
                    	}
                	}

                	// TargetState Unqualified is set after the transaction scope has been disposed
                	// and before the context is passed to ActivateLicenseRequirement.
                	ctx.TargetState = (int)LicenseDemandState.Unqualified;
                	BizLogicStateManager.Instance.ActivateLicenseRequirement(ctx, demandObjId);
				}

				// Object activation for the process id runs after the visualization context has
				// been disposed.
				BizlogicProcessManager.ActivateObjectWithinProcess(
                		new LicenseActivationDescriptor(processId),
                		new DemandActivationDescriptor(processId));
            }
			else
            {
				// Demands that are not in New and had no reinit-relevant change get no further
				// action at all.
				if (currentState == LicenseDemandState.New) // only reactivate
				{
					using (ProcessContext ctx = ProcessManager.Instance.CreateContext("Activate demand", ProcessHelper.CheckinDemandProcess, demandObjId))
					{
						BizLogicStateManager.Instance.ActivateLicenseRequirement(ctx, demandObjId);
					}
				}
            }
        }

		public bool IsReinitRequired(ObjectChanges changes)
		{
			if (!changes.Classes.ContainsKey("LCMLicenseDemandClassBase"))
				return false;

			// Any change to one of these four attributes of the base class forces
			// reinitialisation; changes to other attributes or other classes do not.
			string[] reinitAttributes = new[] { "Count", "LicenseModel", "Manual", "RecalculateCountAutomatically"};
			ClassChanges demandClassChanges = changes.Classes["LCMLicenseDemandClassBase"];
			foreach (var attrName in reinitAttributes)
			{
				if (demandClassChanges.Changes.ContainsKey(attrName))
				{
					return true;
				}
			}
			return false;
		}

        public bool IsLicenseModelUsed(Guid licmodelId)
        {
            string cond = string.Format("LicenseModel = '{0}'", licmodelId);
            // Three places are checked in order: software, asset licenses, then demands. The first
            // COUNT above zero returns true, so later queries are skipped.
            DataTable dtSrcSW = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId,
                "Count(base.*) as result",
                cond);
            
            if (dtSrcSW.Rows.Count > 0 && (int)dtSrcSW.Rows[0]["result"] > 0)
            {
                return true;
            }
            else
            {
                DataTable dtSrcACLic = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSAssetClassLicenseId,
                "Count(base.*) as result",
                cond);
                
                if (dtSrcACLic.Rows.Count > 0 && (int)dtSrcACLic.Rows[0]["result"] > 0)
                {
                    return true;
                }
                else
                {
                    DataTable dtSrcDemand = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
                       "Count(base.*) as result",
                       cond);
                
                    if (dtSrcDemand.Rows.Count > 0 && (int)dtSrcDemand.Rows[0]["result"] > 0)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Set new value to Count and CalculatedCount properties
        /// </summary>
        /// <param name="countExpression"></param>
        /// <param name="demandObjId"></param>
        public void ResetDemandCount(string countExpression, Guid demandObjId)
        {
            string condition = string.Format("[Expression-ObjectID] = '{0}'", demandObjId);

            // A null or empty count expression falls back to 1.
            if (string.IsNullOrEmpty(countExpression))
            {
                countExpression = "1";
            }
            try
            {
                CommandBase preUpdateCommand = null;
                // Expressions that read server statistics need those statistics recalculated
                // first, so the recalculation command is placed in front of the Count update and
                // the update is chained to it.
                if (countExpression.Contains("LCMLicenseDemandClassServerStatistics"))
                {
                    preUpdateCommand = StoredProcedureDbHelper.GetRecalculateStatisticsCommand(demandObjId: demandObjId);
                }

				UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
						"[Count]", countExpression + " as [Count]", condition);

                if (preUpdateCommand != null)
                {
                    preUpdateCommand.Add(updateQueryCommand);

                    DataLayerHelper.ExecuteCommand(preUpdateCommand);
                }
                else
                {
                    DataLayerHelper.ExecuteCommand(updateQueryCommand);
                }
            }
            catch (ExpressionParserException x)
            {
                // An expression that cannot be parsed is logged as a warning and the demand's
                // Count is set to 1 instead of the error being passed on.
                LogHelper.LogWarning(string.Format("Unable to set demand count. Expression '{0}' is incorrect. {1}", countExpression, x.ToString()));
                UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"), 
                        "[Count]", "1 as [Count]", condition);

                DataLayerHelper.ExecuteCommand(updateQueryCommand);
            }

        }
		
        [ExcludeFromCodeCoverage]
		private CommandBase GetConfirmationDecisionCommentSaveCommand(Guid[] demandObjectIDs, string comment)
		{
			// The escaped comment goes into the base class Reason column of every listed demand.
			// Only the command is returned; the caller decides when it runs.
			UpdateQueryCommand commentSaveCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, "Reason", "'" + DataLayerHelper.EscapeASQLString(comment) + "' AS Reason", DataLayerHelper.BuildInCondition("[Expression-ObjectID]", demandObjectIDs));
			
			return commentSaveCommand;
		}

		public virtual DemandQualification QualifyDemand(ProcessContext ctx, Guid demandObjId)
		{
			LogHelper.Log.Debug(string.Format("Qualify demand '{0}'", demandObjId));
            
            // Qualified is the default result; only confirmation mode can lower it to NoDecision.
            DemandQualification qualification = DemandQualification.Qualified;
		    bool useConfirmationMode = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableConfirmationMode;
            if (useConfirmationMode)
            {
                FragmentRequestBase frDemand = new FragmentRequestBase("LCMLicenseDemandClassBase", ColumnSelectOption.SelectOnlyInDataExpression, "ID");
			    // In confirmation mode the demand qualifies if it is manual, explicitly approved,
			    // its software allows automatic approval, or one of its sources is a demand rule,
			    // a booking, or a demand that is already Qualified.
			    frDemand.Where = string.Format("[Expression-ObjectID] = '{0}' \r\n" +
					"\t\t\t\t\tAND (Manual = 1 OR Approval = 1 OR Software.AutomaticApproval = 1 OR\r\n\t\t\t\t\t\t\tEXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.ID, base.[Expression-ObjectID] = s.[Expression-ObjectID] \r\n" +
					"\t\t\t\t\t\t\t\tAND (s.SourceDemandRule IS NOT NULL OR s.SourceBooking IS NOT NULL OR s.SourceDemand.Qualification = {1}) )) )", demandObjId, (int)DemandQualification.Qualified);
			    frDemand.SuppressSecurityColumns = true;
			    frDemand.SuppressTypeIDHelperColumn = true;
			    frDemand.Load();

			    if(!DataLayerHelper.IsObjectEmpty(frDemand))
			    {
			        qualification = DemandQualification.Qualified; // qualification passed only with override or dependent from positively qualified demands
			    }
			    else
			    {
			        qualification = DemandQualification.NoDecision;
			    }
            }

            // The result is always written back, even when it matches the stored value.
            UpdateQueryCommand cmd = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, 
                "Qualification", string.Format("{0} AS Qualification", (int)qualification), 
                string.Format("[Expression-ObjectID] = '{0}'", demandObjId));
			DataLayerHelper.ExecuteCommand(cmd);
			
            LogHelper.WriteLog(string.Format("Qualification was finished for demand '{0}', result: {1}", demandObjId, qualification), LogType.DEBUG);

			return qualification;
		}

		public virtual void ActivateUnqualifiedDemands()
		{
			Guid processId = ProcessSessionManager.RegisterProcess();

			try
			{
				// Tags every demand in state Unqualified, with no id list, and then activates all
				// of them under one process id.
				UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess",
					string.Format("'{0}' AS SourceProcess", processId), 
					string.Format("State = {0}", (int)LicenseDemandState.Unqualified));

				DataLayerHelper.ExecuteCommand(resetCommand);
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizlogicProcessManager.ActivateDemandWithinProcess(processId);
        }

		public void ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettingsAsync()
		{
			// Only queues the work item; the processing itself runs later.
			BizLogicProcessManager.Instance.Queue.Add(new ProcessDemandsBasedOnAutomaticallyChangedLicenseModelSettingsWorkItem());
		}

        [ExcludeFromCodeCoverage]
        public void ProcessOracleInventoryAsync()
        {
            // Only queues the inventory work item.
            BizLogicProcessManager.Instance.Queue.Add(new ProcessOracleInventoryWorkItem());
        }

        /// <summary>
        /// The three steps are independent: each failure is logged and swallowed so the next step
        /// still runs. The AIX step is skipped when Provider.Instance.IsLicensed returns false for
        /// the key checked below.
        /// </summary>
        public virtual void ProcessOracleInventory()
        {
            try 
            {
                ProcessOracleApplicationInventory();
            }
            catch(Exception ex)
            {
                LogHelper.LogError(string.Format("ProcessOracleInventory error: {0}", ex));
            }

            try 
            {
                ProcessOraclePartitioning();
            }
            catch(Exception ex)
            {
                LogHelper.LogDebug(string.Format("ProcessOracleInventory error: {0}", ex));
            }
        
            if (!Provider.Instance.IsLicensed("m42AIXInventory")) return;

            try
            {
                ProcessAIXApplicationInventory();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(string.Format("ProcessAIXApplicationInventory error: {0}", ex));
            }

        }

        private void ProcessOraclePartitioning()
        {
            // The condition 1=1 deletes every partition row, so all partition fragments are
            // rebuilt from the current Partitioning text.
            DeleteQueryCommand deleteCommand = new DeleteQueryCommand(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("ASMOracleInstanceClassPartition"),
                    "1=1");
            deleteCommand.Execute();

            FragmentRequestReport fr = new FragmentRequestReport(
                        DataSchemaHelper.ASMOracleInstanceClassBaseId,
                        @"[Expression-ObjectId] as ObjId,
			   Partitioning");

            fr.Load();
            DataTable resultTable = fr.DataSet.Tables[fr.SelectTableName];
            if (resultTable != null && resultTable.Rows.Count > 0)
            {
                foreach (DataRow row in resultTable.Rows)
                {
                    // Each instance object is loaded once, and its partitions are added as new
                    // fragments.
                    var sysObj = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("ASMOracleInstanceType"), ConvertHelper.ParseGuid(row["ObjId"]));
                    var partitions = ParsePartitions(row["Partitioning"].ToString());
                    foreach (var p in partitions)
                    {
                        var newDatRow = sysObj.CreateFragment("ASMOracleInstanceClassPartition");

                        newDatRow["PartID"] = p.PartId;
                        // A Total that is not numeric is stored as 0.
                        newDatRow["Total"] = ConvertHelper.ParseInt(p.Total, 0);
                        newDatRow["Number"] = p.Number;
                        newDatRow["Type"] = p.Type;
                        newDatRow["User"] = p.User;
                        newDatRow["Name"] = p.Name;

                        var provider = System.Globalization.CultureInfo.InvariantCulture;
                        DateTime lastUsage;
                        // Dates must match yyyy-MM-dd_HH:mm:ss exactly under the invariant
                        // culture; a value that does not match leaves the column unset instead of
                        // throwing.
                        if(DateTime.TryParseExact(p.LastUsage, "yyyy-MM-dd_HH:mm:ss", provider, System.Globalization.DateTimeStyles.None, out lastUsage))
                        {
                            newDatRow["LastUsage"] = lastUsage;
                        }

                        DateTime installData;
                        if(DateTime.TryParseExact(p.InstallData, "yyyy-MM-dd_HH:mm:ss", provider, System.Globalization.DateTimeStyles.None, out installData))
                        {
                            newDatRow["InstallData"] = installData;
                        }

                        sysObj.AddFragment("ASMOracleInstanceClassPartition", newDatRow);
                    }

                    // One Update per instance object, after all of its partitions have been added.
                    sysObj.Update();
                }
            }
        }

		[ExcludeFromCodeCoverage]
		private IEnumerable<PartitionEntry> ParsePartitions(string rawRecord)
		{
            var partitions = new List<PartitionEntry>();
			// Splits only on Environment.NewLine and drops empty lines, so text that uses other
			// line endings stays a single entry.
			var entries = rawRecord.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Removes the first header line and the first "No entries found" marker, each matched
            // exactly including its trailing backslash; later copies of either are kept.
            int rec = entries.FindIndex(i => i == "ID;TOTAL;#;USER;TYPE;NAME;INSTALL_DATA;LAST_USAGE\\");
            if (rec >= 0)
            {
                entries.RemoveAt(rec);
            }
            rec = entries.FindIndex(i => i == "No entries found\\");
            if (rec >= 0)
            {
                entries.RemoveAt(rec);
            }

            foreach (string line in entries)
            {
                string[] fields = line.Split(';');
                // A line needs more than 8 semicolon-separated fields, although only the first 8
                // are read. Example: "a;b;c;d;e;f;g;h" has 8 fields and is dropped; with a
                // trailing ';' it has 9 and is kept.
                if (fields.Length > 8)
                {
                    partitions.Add(new PartitionEntry
                    {
                        PartId = fields[0],
                        Total = fields[1],
                        Number = fields[2],
                        User = fields[3],
                        Type = fields[4],
                        Name = fields[5],
                        InstallData = fields[6],
                        LastUsage = fields[7]
                    });
                }
            }

            return partitions;
		}

        private void ProcessOracleApplicationInventory()
        {
            // The order matters: installed inventory that no license entry references is marked
            // uninstalled first, dates are refreshed, and then only the entries not yet linked are
            // turned into inventory.
            UninstallOracleApplications(OracleInventoryContext.OracleDatabase);
            UpdateLastChangeDateOfOracleApplicationInventory();

            // Installation IS NULL selects the entries not yet linked. ProcessOracleLicenseEntry
            // fills in Installation, so a later run does not select that entry again.
            DataTable valueTable = FragmentRequestBase.SimpleLoad(DataSchemaHelper.ASMComplexSystemClassOracleLicenseEntryId,
                @"ID, [Expression-ObjectID] as ComplexSystemObjID,
				[Key], [Type], [Metric], ComputationDate,
				T(SPSInventoryClassBase).LastScanDate as LastScanDate,
				T(SPSInventoryClassBase).LastImportDate as LastImportDate", "Installation IS NULL");

            if (valueTable != null && valueTable.Rows.Count > 0)
            {
                foreach (DataRow valueRow in valueTable.Rows)
                {
                    ProcessOracleLicenseEntry(valueRow);
                }
            }
        }

        private void ProcessAIXApplicationInventory()
        {
            UninstallOracleApplications(OracleInventoryContext.AIXServer);
            // The same where clause first selects the computers to process and at the end clears
            // their AIXApplications, so each reported list is handled once.
            string applicationWhere = "AIXApplications IS NOT NULL";
            DataTable valueTable = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSComputerClassBaseId,
                @"[Expression-ObjectID],
				AIXApplications,
				T(SPSInventoryClassBase).LastScanDate as LastScanDate,
				T(SPSInventoryClassBase).LastImportDate as LastImportDate", applicationWhere);

            if (valueTable != null && valueTable.Rows.Count > 0)
            {
                foreach (DataRow valueRow in valueTable.Rows)
                {
                    ProcessAIXApplicationEntry(valueRow);
                }
            }

            UpdateQueryCommand resetCommand = new UpdateQueryCommand(DataSchemaHelper.SPSComputerClassBaseId,
                        "AIXApplications",
                        "NULL AS AIXApplications",
                        applicationWhere);
            DataLayerHelper.ExecuteCommand(resetCommand);

        }

        [ExcludeFromCodeCoverage]
        private void ProcessAIXApplicationEntry(DataRow entryRow)
        {            
            string data = entryRow["AIXApplications"].ToString();
            // '|' is turned into a line break, so lists separated by pipes or by new lines are
            // both split into entries.
            data = data.Replace("|", Environment.NewLine);

            List<string> instances = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Guid computerObtId = ConvertHelper.ParseGuid(entryRow["Expression-ObjectID"]);
            DateTime entryImported = ConvertHelper.ParseDateTime(entryRow["LastImportDate"], DateTime.MinValue);
            DateTime entryScanned = ConvertHelper.ParseDateTime(entryRow["LastScanDate"], DateTime.MinValue);

            var computerObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSComputerTypeId, computerObtId);

            foreach (string instance in instances)
            {
                // The last space-separated word is taken as the version and everything before the
                // last space as the name; single-word entries are skipped. Example: "Foo Bar 1.2"
                // gives name "Foo Bar" and version "1.2".
                string[] word = instance.Split(new Char[] { ' ' });
                if (word.Length > 1)
                {
                    string version = word[word.Length - 1];
                    string name = instance.Substring(0, instance.LastIndexOf(' '));

                    var instanceEntry = new InstanceEntry
                    {
                        Publisher = "IBM",
                        Name = name,
                        Version = version,
                        LastReport = entryScanned,
                        LastImport = entryImported,
                        DetectionType = InventoryDetectionType.AIXServer,
                        CreatedBy = "Oracle Database Inventory"
                    };

                    // The computer object is updated after each entry, so it is saved once per
                    // application line.
                    Guid entryInventoryID = this.RecordInstanceInventory(computerObj, instanceEntry);
                    computerObj.Update();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void UninstallOracleApplications(OracleInventoryContext context)
        {
			LoggerManager.GetLog().Debug("Mark as uninstalled all {0} application inventory ...", context.ToString());

            // For the database context, installed inventory detected as OracleDatabase that no
            // license entry points to is marked uninstalled.
            string uninstallWhere = String.Format("Installed = 1 AND DetectionType = {0} ", (int)InventoryDetectionType.OracleDatabase)
                                   + "AND NOT EXISTS(Subquery(ASMComplexSystemClassOracleLicenseEntry as le, le.ID, le.Installation = base.ID))";
            
            if (context == OracleInventoryContext.AIXServer)
            {
                // For the AIX context the filter is replaced: every installed inventory row of a
                // computer that still has an AIXApplications list is marked uninstalled before
                // that list is processed again.
                uninstallWhere = "Installed = 1 AND T(SPSComputerClassBase).AIXApplications IS NOT NULL";                
            }

            UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId,
                    "Installed, LastChangeDate",
                    "0 AS Installed, GETDATE() as LastChangeDate",
                    uninstallWhere);

            updateCommand.Execute();
        }

        private void UpdateLastChangeDateOfOracleApplicationInventory()
        {
			LoggerManager.GetLog().Debug("Refresh last change date of Oracle application inventory ...");

            // LastChangeDate only moves forward. It takes the linked entry's ComputationDate, or
            // the current time when that is null, and only when the result is later than the
            // stored value.
            UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.SPSInventoryClassApplicationId, "LastChangeDate",
                                                                      "ISNULL(OracleLicenseEntry.ComputationDate, GETDATE()) as LastChangeDate",
                                                                      "OracleLicenseEntry.ID IS NOT NULL AND Installed = 1 AND ISNULL(OracleLicenseEntry.ComputationDate, GETDATE()) > LastChangeDate");
            updateCommand.Execute();

			// Raw SQL sets each inventory's LastImportDate to the latest ComputationDate among
			// that object's license entries, but only when LastImportDate is empty or older.
			// Example: entries with dates d1 and a later d2 and a stored value earlier than d2
			// give d2.
			DirectDbCommand importDateUpdateCommand = new DirectDbCommand(@"
					UPDATE inv
					SET LastImportDate = le.LastReportDate
					FROM SPSInventoryClassBase inv with (nolock)
					INNER JOIN (select le.[Expression-ObjectID] as ObjectID, MAX(le.ComputationDate) as LastReportDate  
					from ASMComplexSystemClassOracleLicenseEntry le with (nolock)
					GROUP BY le.[Expression-ObjectID]
					) as le ON le.ObjectID = inv.[Expression-ObjectID]
					WHERE inv.LastImportDate IS NULL OR le.LastReportDate > inv.LastImportDate
				");
			updateCommand.Add(importDateUpdateCommand);

			DataLayerHelper.ExecuteCommand(updateCommand);
        }

        [ExcludeFromCodeCoverage]
        private void ProcessOracleLicenseEntry(DataRow entryRow)
        {
            // read instance data
            Guid entryId = ConvertHelper.ParseGuid(entryRow["ID"]);
            Guid computerObtId = ConvertHelper.ParseGuid(entryRow["ComplexSystemObjID"]);
            string idKey = ConvertHelper.ParseString(entryRow["Key"]);
            string metric = ConvertHelper.ParseString(entryRow["Metric"]);
            OracleOptionType optionType = (OracleOptionType)ConvertHelper.ParseInt(entryRow["Type"], 0);
            DateTime referencedDate = ConvertHelper.ParseDateTime(entryRow["ComputationDate"], DateTime.MinValue);
            DateTime entryImported = ConvertHelper.ParseDateTime(entryRow["LastImportDate"], DateTime.MinValue);
            DateTime entryScanned = ConvertHelper.ParseDateTime(entryRow["LastScanDate"], DateTime.MinValue);

            var computerObj = ObjectRequest.GetSPSObject(DataSchemaHelper.ASMComplexSystemTypeId, computerObtId);

            // Edition entries are expanded through the edition pickup list and all other types
            // through the option table; both lookups fall back to the raw key.
            string instanceName = idKey;

            // Convert the instance key into version details 
            if (optionType == OracleOptionType.Edition)
            {
                instanceName = GetOracleFullEdition(idKey);
            }
            else
            {
                instanceName = GetOracleOptionName(idKey);
            }

            // The name combines a fixed prefix, the resolved edition or option name and the metric
            // in brackets, and the version is fixed. So there is one fingerprint per name and
            // metric within a tenant.
            string entryName = "Oracle Database " + instanceName + " (" + metric + ")";

            InstanceEntry instanceEntry = new InstanceEntry
                                              {
                                                  Publisher = "Oracle Corporation",
                                                  Name = entryName,
                                                  Version = "Non-specific",
                                                  LastReport = referencedDate,
                                                  LastImport = entryImported,
                                                  LastScan = entryScanned,
                                                  DetectionType = InventoryDetectionType.OracleDatabase,
                                                  CreatedBy = "Oracle Database Inventory"
                                              };

            Guid entryInventoryID = RecordInstanceInventory(computerObj, instanceEntry);
            computerObj.Update();

			// Links the license entry to the inventory row it produced. This keeps it out of the
			// Installation IS NULL selection and out of the uninstall filter in
			// UninstallOracleApplications.
			UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.ASMComplexSystemClassOracleLicenseEntryId,
					"Installation",
					String.Format("'{0}' as Installation", entryInventoryID),
					String.Format("ID = '{0}'", entryId));
			updateCommand.Execute();
            
			LoggerManager.GetLog().Debug("Processing data for instance '{0}'", instanceEntry);
        }

        [ExcludeFromCodeCoverage]
        private string GetOracleOptionName(string optionAbbrv)
        {
            string name = optionAbbrv;
			FragmentRequestBase fr = new FragmentRequestReport(
				DataSchemaHelper.ASMOracleOptionClassBaseId,
				"Name");

			// The Name of the first row whose Abbrv equals the key wins; with no match, the
			// abbreviation itself is returned.
			fr.Where = "Abbrv = '" + ConvertHelper.EncodeDbString(optionAbbrv) + "'";
			fr.Load();

			DataTable resultTable = fr.DataSet.Tables[fr.SelectTableName];
			if (resultTable != null && resultTable.Rows.Count > 0)
			{
				name = ConvertHelper.ParseString(resultTable.Rows[0]["Name"]);
			}

            return name;
        }

        [ExcludeFromCodeCoverage]
        private string GetOracleFullEdition(string instanceEditionShort)
        {
            string instanceEditionLong = instanceEditionShort;

            // Exactly one pickup row with a non-empty DisplayString is required; zero or several
            // matches keep the short value.
            DataRow[] dataRows = PickupBroker.Instance.GetPickupDataTable("ASMOraclePickupDatabaseEdition").Select("Abbreviation = '" + instanceEditionShort + "'");

            if (dataRows.Length == 1 && !string.IsNullOrEmpty(dataRows[0]["DisplayString"].ToString()))
            {
                instanceEditionLong = ConvertHelper.ParseString(dataRows[0]["DisplayString"]);
            }

            return instanceEditionLong;
        }

        private Guid RecordInstanceInventory(SPSObject systemObj, InstanceEntry entry)
        {
            // Maps the inventory detection type to an application detection type; any type other
            // than the two handled here becomes ASMDetected.
            Guid systemOu = ConvertHelper.ParseGuid(systemObj["SPSCommonClassBase"]["OU"]);
            var detectionType = ApplicationDetectionType.ASMDetected;
            if (entry.DetectionType == InventoryDetectionType.OracleDatabase)
            {
                detectionType = ApplicationDetectionType.OracleDatabase;
            }
            else if (entry.DetectionType == InventoryDetectionType.AIXServer)
            {
                    detectionType = ApplicationDetectionType.AIXServer;
            }
            var appEntry = new ApplicationEntry()
            {
                Name = entry.Name,
                IsOs = false,
                Publisher = entry.Publisher,
                Version = entry.Version,
                CreatedBy = entry.CreatedBy,
                DetectionType = detectionType
            };

            // Fingerprints are looked up and created per tenant org unit of the system's OU, so
            // the same application in two tenants gets two fingerprints.
            Guid tenantOU = MultiTenancyManager.Instance.GetTenantOrganizationalUnit(systemOu);
            Guid fingerprintId = ResolveFingerprint(appEntry, tenantOU);
            // ResolveInventory only matches existing rows that report this fingerprint with the
            // database detection type; otherwise a new inventory fragment with a sequential id is
            // created and added.
            DataRow appInventoryRow = ResolveInventory(systemObj, fingerprintId);

            if (appInventoryRow == null)
            {
				LoggerManager.GetLog().Debug("Creating new inventory '{0}'...", appEntry.Name);

				appInventoryRow = systemObj.CreateFragment("SPSInventoryClassApplication", SequentialGuid.NewSqlGuid());
				UpdateInventoryProperties(appInventoryRow, fingerprintId, entry.DetectionType, entry.LastReport);
				systemObj.AddFragment("SPSInventoryClassApplication", appInventoryRow);
            }
            else
            {
				LoggerManager.GetLog().Debug("Updating existing inventory '{0}'...", entry.Name);
                UpdateInventoryProperties(appInventoryRow, fingerprintId, entry.DetectionType, entry.LastReport);
            }
            // The system's LastImportDate only moves forward, and a report date of MinValue never
            // changes it.
            if (entry.LastReport != DateTime.MinValue && entry.LastReport > ConvertHelper.ParseDateTime(systemObj["SPSInventoryClassBase"]["LastImportDate"], DateTime.MinValue))
            {
                systemObj["SPSInventoryClassBase"]["LastImportDate"] = entry.LastReport;
            }

            // The returned ID is the inventory row's own ID, which ProcessOracleLicenseEntry
            // stores in the entry's Installation column.
            return ConvertHelper.ParseGuid(appInventoryRow["ID"]);
        }

        [ExcludeFromCodeCoverage]
        private void UpdateInventoryProperties(DataRow inventory, Guid applicationId, InventoryDetectionType inventorySource,
                                               DateTime reportedTime)
        {
            // Every call marks the row installed and sets LastChangeDate to the report time. An
            // empty fingerprint id leaves ReportedApplication as it was.
            inventory["Installed"] = true;
            inventory["LastChangeDate"] = reportedTime;
            inventory["DetectionType"] = (int)inventorySource;
            if (applicationId != Guid.Empty)
            {
                inventory["ReportedApplication"] = applicationId;
            }
        }

        /// <summary>
        /// This method tries to locate a confirmed fingerprint (SPSApplicationClassBase) for a certain instance data object, if it exists, returns its ID, 
        /// and if it doesn't exists a new fingerprint record is created, and its new ID is returned.
        /// </summary>
        /// <param name="instanceApplication">The ApplicationEntry representing the instance</param>
        /// <returns>The object ID of a <see cref="SPSApplicationClassBase"/> that matches the supplied inventory</returns>
        [ExcludeFromCodeCoverage]
        private Guid ResolveFingerprint(ApplicationEntry instanceApplication, Guid tenantOu)
        {
            Guid fingerPrintID = Guid.Empty;

            // Matches exact Name, Manufacturer and Version, with NULL treated as an empty string,
            // within the tenant OU. The values pass through EncodeDbString before going into the
            // filter.
            DataTable appData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"), "ID",
                string.Format("Name='{0}' AND ISNULL(Manufacturer, '')='{1}' AND ISNULL(Version,'')='{2}' AND T(SPSCommonClassBase).OU = '{3}'",
                    ConvertHelper.EncodeDbString(instanceApplication.Name), ConvertHelper.EncodeDbString(instanceApplication.Publisher), 
                    ConvertHelper.EncodeDbString(instanceApplication.Version), tenantOu));

            if (appData.Rows.Count > 0)
            {
                DataRow appRow = appData.Rows[0];
                fingerPrintID = ConvertHelper.ParseGuid(appRow["ID"]);
            }

            // If no row matches, or its ID cannot be parsed, a new fingerprint is created.
            if (fingerPrintID == Guid.Empty)
            {
                fingerPrintID = CreateFingerprint(instanceApplication, tenantOu);
            }

            return fingerPrintID;
        }

        [ExcludeFromCodeCoverage]
        private Guid CreateFingerprint(ApplicationEntry application, Guid ouId)
        {
            var newFingerprint = new FingerprintInfo();
            newFingerprint.Name = application.Name;
            newFingerprint.Manufacturer = application.Publisher;
            newFingerprint.Version = application.Version;
            newFingerprint.Lcid = application.LCID;
            newFingerprint.CreatedBy = application.CreatedBy;
            newFingerprint.DetectionType = application.DetectionType;
            // New fingerprints go into the Ignored product group under the given org unit, and the
            // id returned by FingerprintService is used as is.
            newFingerprint.ProductGroup = SoftwareProductGroup.Ignored;
            newFingerprint.OrgUnit = ouId;

            var svc = new FingerprintService();
            Guid fingerPrintID = svc.CreateFingerprint(newFingerprint);

            return fingerPrintID;
        }

        [ExcludeFromCodeCoverage]
        private DataRow ResolveInventory(SPSObject systemObj, Guid applicationId)
        {
            DataRow targetRow = null;
            DataTable invTable = systemObj.ObjectDataSet.Tables["SPSInventoryClassApplication"];

            // Searches the object's already loaded inventory rows in memory, not the database, and
            // returns the first row that matches the object, the fingerprint and the database
            // detection type, or null.
            DataRow[] rows = invTable.Select(string.Format("[Expression-ObjectID] = '{0}' AND ReportedApplication = '{1}'  AND DetectionType = {2}",
                systemObj.ObjectID, applicationId, (int)InventoryDetectionType.OracleDatabase));

            if (rows.Length != 0)
            {
                targetRow = rows[0];
            }
            return targetRow;
        }

        private string RelevantStatuses
        {
            get { return GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.InList(); }
        }

		internal Guid[] CreateDemands(LicenseDemandInfoCollection targetList)
		{
			List<Guid> result = new List<Guid>();
			// Creates or updates one demand per entry and collects the distinct, non-empty ids. A
			// failing entry is logged and skipped so the rest still run. Example: two entries for
			// the same target and software yield one id.
			foreach (LicenseDemandInfo demandInfo in targetList.Values)
			{
				try
				{
					var demand = CreateDemand(demandInfo);
					if (demand != Guid.Empty && !result.Contains(demand))
					{
						result.Add(demand);		
					}
				}
				catch (Exception ex)
				{
					LogHelper.LogDebug(string.Format("Unable to create demand: {0}. Skip record.", ex));
				}
			}
			return result.ToArray();
		}

		internal void RecalculateSoftwareInstallationCount()
		{
			// The whole recalculation is done by the stored procedure; nothing is filtered here.
			DirectDbCommand command = new DirectDbCommand("exec [dbo].[usp_LCM_RecalculateSoftwareInstallationCount]");

			DataLayerHelper.ExecuteCommand(command);
		}

		/// <summary>
		/// Returns false only when the new count falls below the assigned count and surplus
		/// assignments are removed; otherwise true, including when the count did not change.
		/// </summary>
		public bool RecalculateDemandCount(LicenseDemandAssignmentInfo demandInfo)
		{
			Guid processId = Guid.Empty;
			var result = true;

			try
			{
				// Calculate count value
				var count = GetDemandCountByExpression(demandInfo.ObjectId, demandInfo.CountExpression, false);

				if (demandInfo.Count != count)
				{
					// The demand id goes in as the @demandsObjId parameter, which the optional
					// missing-count update below also uses.
					var updateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, "[Count]", string.Format("{0} as [Count]", count), "[Expression-ObjectID] = @demandsObjId");
					updateCommand.AsqlParameters.Add("@demandsObjId", demandInfo.ObjectId);

					// If the count grows, or still covers the assigned licenses, only
					// MissingLicensesCount changes. Example: Count 5 to 3 with 2 assigned gives 1
					// missing. Otherwise the surplus is unassigned: Count 5 to 3 with 4 assigned
					// frees 1 assignment.
					if ((count > demandInfo.Count) || ((demandInfo.AssignedCount <= count)))
					{
						//New count calculated. Update missing and assigned count
						demandInfo.MissingCount = count - demandInfo.AssignedCount;
						var missingCountUpdateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "MissingLicensesCount",
							string.Format("{0} as MissingLicensesCount", demandInfo.MissingCount), "[Expression-ObjectID] = @demandsObjId");
						updateCommand.Add(missingCountUpdateCommand);
					}
					else
					{
						//Remove assignments that are not required.
						processId = ProcessSessionManager.RegisterProcess();

						// Requests exactly the surplus number of this demand's assignments for
						// removal.
						var freeAssignmentsVolume = demandInfo.AssignedCount - count;
						var notRequiredAssignments =
							AssignmentLicenseManager.Instance.GetLicenseDemandAssignments(
								string.Format("[Expression-ObjectID] = '{0}'", demandInfo.ObjectId), null, freeAssignmentsVolume);

						updateCommand.Add(UnAssignmentLicenseManager.Instance.GetRemoveAssignmentsQuery(processId, notRequiredAssignments, true));
						result = false;
					}

					DataLayerHelper.ExecuteCommand(updateCommand);
					// demandInfo is updated in place, so the caller sees the new Count and, in the
					// first branch, the new MissingCount.
					demandInfo.Count = count;
				}
			}
			catch
			{
				if (processId != Guid.Empty)
				{
					ProcessSessionManager.UnregisterProcess(processId);
				}
				throw;
			}

			// License activation is requested only when assignments were removed.
			if (processId != Guid.Empty)
			{
				BizlogicProcessManager.ActivateLicenseWithinProcess(processId);
			}

			return result;
		}


		internal CommandBase ResetLicenseState(Guid processId)
		{
			// Returns a command whose lambda sets the parameter and text. Expired, finite licenses
			// whose FreeCount equals AvailableCount go back to New with reason
			// ResettingNotAssigned; Guid.Empty applies this to all of them, any other id only to
			// licenses tagged with it.
			return new DirectDbCommand(command =>
			{
				string sourceProcessCondition = "";

				if (processId != Guid.Empty)
				{
					command.AddParameter("@SourceProcess", processId);
					sourceProcessCondition = " AND b.SourceProcess = @SourceProcess";
				}

				string sqlStr =
					string.Format(@"
					DECLARE @TempLIStateID TABLE(ID UNIQUEIDENTIFIER)
                    INSERT INTO @TempLIStateID(ID)
                    SELECT b.ID
                    FROM SPSAssetClassLicenseState b with(nolock) 
                    WHERE b.State = {2} {3} AND b.CountInfinite = 0 AND b.FreeCount = b.AvailableCount

                    UPDATE U
	                    SET State = {0},
	                    Reason = {1}
                    FROM @TempLIStateID as t
	                    JOIN SPSAssetClassLicenseState as U on U.ID = t.ID", (int)LicenseState.New, (int)LicenseStateReason.ResettingNotAssigned, (int)LicenseState.Expired, sourceProcessCondition);

				command.CommandText = sqlStr;
			});
		}

        /// <summary>
        /// A plain integer expression is returned directly without any query. Example: "3" gives 3.
        /// Otherwise the expression is evaluated against the demand row; any error is logged and
        /// the result is 1.
        /// </summary>
        internal int GetDemandCountByExpression(Guid demandObjId, string expression, bool recalculateStatistics = true)
		{
			int count = 1;
			try
			{
                if (int.TryParse(expression, out count))
                {
                    return count;
                }
                // TryParse leaves count at 0 when it fails, so it is set back to the default of 1.
                count = 1;

				// Only re-calculate statistics if needed.
				if (recalculateStatistics && expression.Contains("LCMLicenseDemandClassServerStatistics"))
				{
                    StoredProcedureDbHelper.RecalculateDemandStatistics(demandObjId: demandObjId);
				}

				DataTable dtCounter = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
					"(" + expression + ") as LicenseModelCount",
					string.Format("[Expression-ObjectID]= '{0}'", demandObjId));

				// A null or unparsable result keeps 1.
				count = ConvertHelper.ParseInt(dtCounter.Rows[0]["LicenseModelCount"], count);

			}
			catch (Exception ex)
			{
				LogHelper.LogError(string.Format("Unable to evaluate count expression '{0}' for demand '{1}'. {2}", expression, demandObjId, ex));
			}
			return count;
		}

		public virtual void ProcessDeletedDemand(SPSObject demand)
		{
			// A fresh Guid that is not registered with ProcessSessionManager tags the demand.
			// State NULL with reason DemandDeleted marks it deleted before its assignments are
			// removed under that tag.
			Guid demandProcessId = Guid.NewGuid();
			demand["LCMLicenseDemandClassState"]["SourceProcess"] = demandProcessId;
			demand["LCMLicenseDemandClassState"]["State"] = DBNull.Value;
			demand["LCMLicenseDemandClassState"]["Reason"] = (int)LicenseDemandStateReason.DemandDeleted;
			demand.Update();

			// Rule links are only looked at when the demand has source rows.
			if (demand.GetFragmentCount("LCMLicenseDemandClassSource") > 0)
			{
				RecalculateDemandRulesForDeletedDemand(demand);
			}

			//Remove all assignments.
			try
			{
				CommandBase removeAllAssignmentsCommand = UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(demandProcessId);
				// License state rows carrying this id receive reason ResettingNotAssigned; this
				// update is chained after the removal of the assignments.
				UpdateQueryCommand relocateAssignmentCommand = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId, "Reason",
					string.Format("{0} AS Reason", (int)LicenseStateReason.ResettingNotAssigned), string.Format("SourceProcess = '{0}'", demandProcessId));

				removeAllAssignmentsCommand.Add(relocateAssignmentCommand);

				removeAllAssignmentsCommand.Execute();
			}
			catch (Exception ex)
			{
				LogHelper.LogError("Exception occurred.", ex);
				throw;
			}
		}

		private void RecalculateDemandRulesForDeletedDemand(SPSObject demand)
		{
			// Clears SourceDemandRule on the source rows and recalculates the statistics of each
			// distinct rule once.
			if (demand.GetFragmentCount("LCMLicenseDemandClassSource") == 0) return;

			DataRowCollection demandRules = demand.ObjectDataSet.Tables["LCMLicenseDemandClassSource"].Rows;

			List<Guid> demandRulesObjIds = new List<Guid>();

			foreach (DataRow demandRule in demandRules)
			{
				Guid demandRuleObjId = ConvertHelper.ParseGuid(demandRule["SourceDemandRule"], Guid.Empty);

				// A rule already in the list is skipped, so later source rows pointing to the same
				// rule are not modified.
				if (demandRuleObjId != Guid.Empty && !demandRulesObjIds.Contains(demandRuleObjId))
				{
					demandRulesObjIds.Add(demandRuleObjId);
					demandRule["SourceDemandRule"] = DBNull.Value;
				}
			}

			if (demandRulesObjIds.Count > 0)
			{
				// The demand is saved before the rule statistics are recalculated, so the
				// recalculation runs after the cleared links have been written.
				demand.Update();
                LicenseDemandRule.RecalculateStatistics(demandRulesObjIds.ToArray()).Execute();
			}
		}

		internal void RemoveDemands(String whereClause)
		{
			// Up to three attempts, each with three new process ids. After the third failure the
			// exception is only logged, so the caller never sees an error.
			int maxDeadLockReties = 3;
			int currentDeadLockTries = 1;
			bool success = false;

			while (!success && !(currentDeadLockTries > maxDeadLockReties))
			{
				try
				{
					Guid removeDemandProcessId = ProcessSessionManager.RegisterProcess(); // Removed demands
					Guid demandActivationProcessId = ProcessSessionManager.RegisterProcess(); // Handling of Demands, for deactivation of booking and rules
					Guid licenseActivationProcessId = ProcessSessionManager.RegisterProcess(); // Activation of Licenses with decrement of assignment counter


					try
					{
						// whereClause is embedded as a filter on the base class. Matching demands
						// get a NULL state, reason DemandDeleted, zero counters and the removal
						// id.
						UpdateQueryCommand updateCommand = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
							String.Format(@"NULL AS State, {0} AS Reason, '{1}' AS SourceProcess, 0 AS MissingLicensesCount, 0 AS AssignedLicensesCount",
								(int)LicenseDemandStateReason.DemandDeleted, removeDemandProcessId), String.Format("T(LCMLicenseDemandClassBase)[={0}]", whereClause));

						updateCommand.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(removeDemandProcessId));

						// Demands whose BaseDemand is a removed demand are moved to the license
						// activation id.
						string referencedStateQuery = string.Format("T(LCMLicenseDemandClassBase).BaseDemand.T(LCMLicenseDemandClassState).SourceProcess = '{0}'",
													removeDemandProcessId);

						UpdateQueryCommand swNextDemandReset = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess",
																string.Format("'{0}' AS SourceProcess", licenseActivationProcessId), referencedStateQuery);

						updateCommand.Add(swNextDemandReset);

						// Demands that have a removed demand as SourceDemand in one of their
						// sources also move to that id.
						string soureStateQuery = string.Format(@"EXISTS(Subquery(LCMLicenseDemandClassSource as s, s.ID, 
									s.[Expression-ObjectID] = base.[Expression-ObjectID] AND s.SourceDemand.T(LCMLicenseDemandClassState).SourceProcess = '{0}'))",
																		removeDemandProcessId);

						UpdateQueryCommand swSourceDemandReset = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess",
						string.Format("'{0}' AS SourceProcess", licenseActivationProcessId), soureStateQuery);

						updateCommand.Add(swSourceDemandReset);

						// The moved demands are then released through ResetConsolidatedDemands,
						// which ends by retagging them with the demand activation id.
						updateCommand.Add(ResetConsolidatedDemands(demandActivationProcessId, new Guid[0], 
												string.Format("SourceProcess = '{0}'", licenseActivationProcessId)));

						// Last, the source rows that reference removed demands are deleted.
						DeleteQueryCommand deleteConsConstraintsCommand = new DeleteQueryCommand(DataSchemaHelper.LCMLicenseDemandClassSourceId, soureStateQuery);

						updateCommand.Add(deleteConsConstraintsCommand);

						DataLayerHelper.ExecuteCommand(updateCommand);

						// The removed demands are read back by their removal id and deleted one at
						// a time.
						FragmentRequestBase removeProcessIdFr = new FragmentRequestBase("LCMLicenseDemandClassState",
							ColumnSelectOption.SelectOnlyInDataExpression, "[Expression-ObjectID] as ObjID")
						{ Where = string.Format("SourceProcess = '{0}'", removeDemandProcessId), SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true };

						removeProcessIdFr.Load();

						RemoveDemands(removeProcessIdFr);//External module call
					}
					catch (Exception)
					{
						ProcessSessionManager.UnregisterProcess(demandActivationProcessId);
						ProcessSessionManager.UnregisterProcess(licenseActivationProcessId);
						ProcessSessionManager.UnregisterProcess(removeDemandProcessId);
						throw;
					}

					// Licenses are activated under the removal id, and demands under both of the
					// other ids.
					BizlogicProcessManager.ActivateObjectWithinProcess(
						new LicenseActivationDescriptor(removeDemandProcessId),
						new DemandActivationDescriptor(demandActivationProcessId),
						new DemandActivationDescriptor(licenseActivationProcessId));

					success = true;
				}
				catch (System.Exception ex)
				{
					if (currentDeadLockTries == maxDeadLockReties)
					{
						LogHelper.Log.Error(ex.Message, ex);
					}
				}

				currentDeadLockTries = currentDeadLockTries + 1;
			}
		}

		internal void RemoveDemands(FragmentRequestBase demandsList)
		{
			// Each demand gets up to three delete attempts; a demand that keeps failing is logged
			// and skipped, and the loop goes on with the next one.
			DataRowCollection rows = demandsList.DataSet.Tables[demandsList.SelectTableName].Rows;

			foreach (DataRow row in rows)
			{
				int maxDeadLockReties = 3;
				int currentDeadLockTries = 1;
				bool success = false;

				while (!success && !(currentDeadLockTries > maxDeadLockReties))
				{
					try
					{
						// ObjID must hold a Guid, because it is unboxed directly.
						RemoveDemand((Guid)row["ObjID"]);//External module call
						success = true;
					}
					catch (System.Exception ex)
					{
						if (currentDeadLockTries == maxDeadLockReties)
						{
							LogHelper.LogError(string.Format("Exception occurred during remove demand. Skip object. {0}", ex));
						}
					}
					currentDeadLockTries = currentDeadLockTries + 1;
				}
			}
		}

		private void RemoveDemand(Guid demandObjId)
		{
			// The rule links are cleared and the rule statistics recalculated before the demand
			// object is deleted.
			SPSObject demand = ObjectRequest.GetSPSObject(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);

			RecalculateDemandRulesForDeletedDemand(demand);//External module call

			demand.Delete();
		}

		internal void UpdateDemandStatistics(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo,
			ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo, 
			UpdateStatisticsAction decrementDemandCount, UpdateStatisticsAction incrementDemandCount)
		{
			// Approved, Pending and Examination form one open group. Leaving the group calls
			// decrement, entering it calls increment, and any other move calls neither. Example:
			// Pending to Completed decrements, New to Examination increments, Pending to Approved
			// does nothing.
			LicenseDemandState sourceState = sourceInfo.State;
			LicenseDemandState targetState = targetInfo.State;

			// reset incomplete demands
			if ((sourceState == LicenseDemandState.Approved
				|| sourceState == LicenseDemandState.Pending
				|| sourceState == LicenseDemandState.Examination) && 
					(targetState != LicenseDemandState.Pending 
					 && targetState != LicenseDemandState.Approved 
					 && targetState != LicenseDemandState.Examination))
			{
				decrementDemandCount(demandObjId, sourceInfo, targetInfo);
				return;
			}

			if (!(sourceState == LicenseDemandState.Approved
				|| sourceState == LicenseDemandState.Pending
				|| sourceState == LicenseDemandState.Examination) && 
					(targetState == LicenseDemandState.Approved 
					 || targetState == LicenseDemandState.Pending
					 || targetState == LicenseDemandState.Examination))
			{
				incrementDemandCount(demandObjId, sourceInfo, targetInfo);
			}
		}

		public void RegisterManualDemandAsync(RegisterDemandsInfo info)
		{
			// Runs on a thread-pool task and returns at once. Exceptions are logged, not passed
			// on, and the Task is not returned to the caller.
			Task.Run(() =>
			{
				try
				{
					LicenseDemandFactory.RegisterManualDemands(info);
				}
				catch (Exception ex)
				{
					LogHelper.LogError(string.Format("Exception occurred during register manual LRQ. {0}", ex));
				}
			});
		}

		[ExcludeFromCodeCoverage]
		public void RegisterAnonymousDemandAsync(RegisterDemandsInfo info)
		{
			// Same pattern as the manual registration: fire and forget, with errors only logged.
			Task.Run(() =>
			{
				try
				{
					LicenseDemandFactory.RegisterAnonymousDemand(info);
				}
				catch (Exception ex)
				{
					LogHelper.LogError(string.Format("Exception occurred during register anonymous LRQ. {0}", ex));
				}
			});
		}

		public void RecalculateLicenseDemandCount()
		{
			// Only models with a count expression other than 1 that have at least one NoDecision
			// demand are processed.
			var licenseModels = GetLicenseModelsWithCountExpressions();
			UpdateDemandsCountByCountExpression(licenseModels);
		}

		public void UpdateDemandsCountByCountExpression(IEnumerable<LicenseModel> licenseModels)
		{
			// When any model's expression reads server statistics, statistics are recalculated
			// once for all demands up front instead of per model.
			RecalculateServerStatisticsIfNeeded(licenseModels);

			foreach (var licenseModel in licenseModels)
			{
				UpdateDemandsCountByCountExpression(licenseModel);
			}
		}

		public void ReactivateDemandFromStateNew(Guid demandObjId)
		{
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				// Resets this single demand through RecoveryObjectsManager and then activates it
				// directly by its object id.
				CommandBase cmd =
					talnerex.LicenseManager.BizLogic.Components.Processes.RecoveryObjectsManager.Instance.ResetDemands(processId, 
					string.Format("[Expression-ObjectID] = '{0}'", demandObjId), false, true);

				DataLayerHelper.ExecuteCommand(cmd);

				BizLogicStateManager.Instance.ActivateLicenseRequirement(demandObjId);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}
		}

		/// <summary>
		/// Entitles empty demands - demands with undefined count (0 or less)
		/// </summary>
		public void EntitleZeroCountDemandsAsync()
		{
			// Demands with a count of 0 or less are handled by a queued work item.
			BizLogicProcessManager.Instance.Add(new EntitleDemandsWithZeroCountWorkItem());
		}

		public void RaiseMissingConfirmationComplianceRuleEvent()
		{
			// Find demands which are processing
			DataTable demands = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId,
				"ID as ID, [Expression-ObjectID] as ObjectID",
				string.Format(@"ConfirmationMissingTaskCreated = 1 AND 
				   T(LCMLicenseDemandClassState)[State = {0} AND ProcessingStatus = {1}]", (int)LicenseDemandState.Unqualified, LicenseDemandProcessingStatus.Waiting));

			foreach (DataRow row in demands.Rows)
			{
				var id = ConvertHelper.ParseGuid(row["ID"]);
				var objId = ConvertHelper.ParseGuid(row["ObjectID"]);
				
				ProcessDemandWithMissingConfirmation(id, objId); 
			}
		}

		private void ProcessDemandWithMissingConfirmation(Guid licenseDemandId, Guid licenseDemandObjId)
		{
			// Raises the compliance rule event for this demand object before the flag is changed.
			ComplienceRuleHelper.RaiseCREvent(ComplienceRuleHelper.LicenseRequirementConfirmation,
				DataSchemaHelper.LCMLicenseDemandTypeId, licenseDemandObjId);

			// notify details that demand awaiting confirmation is missing
			DirectDbCommand updateCmd = new DirectDbCommand(string.Format(@"
				UPDATE LCMLicenseDemandClassBase SET ConfirmationMissingTaskCreated = 2 WHERE [ID] = '{0}'", licenseDemandId));
			DataLayerHelper.ExecuteCommand(updateCmd);
		}

		private IEnumerable<LicenseModel> GetLicenseModelsWithCountExpressions()
		{
			// ISNULL treats a missing CountExpression as "1", so models without an expression are
			// left out.
			return LicenseModelRepository.GetLicenseModels("ID, CountExpression",
				string.Format(@"ISNULL(CountExpression, '1') <> '1' 
					AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as demand, demand.ID, demand.LicenseModel = base.ID AND demand.Qualification = {0}))", 
					(int)DemandQualification.NoDecision));
		}

		private void UpdateDemandsCountByCountExpression(LicenseModel licenseModel)
		{
			try
			{
				// Demands with an inconsistent count for this model are reset under a new process
				// id, which is then activated for demands only.
				var processId = LicenseModelRecovery.Instance.ResetDemandsWithInconsistentCountExpression(
					licenseModel.Id, licenseModel.CountExpression, new Guid[0], false);

				BizLogicProcessManager.Instance.ActivateObjectWithinProcess(new DemandActivationDescriptor(processId));
			}
			catch (Exception ex)
			{
				// A failure for one model is logged as a warning and the loop carries on with the
				// next model.
				LogHelper.LogWarning(String.Format("Cannot update license demand count for LicenseModel='{0}', CountExpression: '{1}'.{2}Error message: {3}",
					licenseModel.Id, licenseModel.CountExpression, Environment.NewLine, ex.Message));
			}
		}

		private void RecalculateServerStatisticsIfNeeded(IEnumerable<LicenseModel> licenseModels)
		{
			if (!licenseModels.Any(x => x.CountExpression.Contains("LCMLicenseDemandClassServerStatistics"))) return;

			StoredProcedureDbHelper.RecalculateAllDemandsStatistics();
		}
    }
}
