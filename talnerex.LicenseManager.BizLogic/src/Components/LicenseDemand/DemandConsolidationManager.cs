/*
 * Consolidates license demands so that one demand stands in for others on the same target. The
 * downgrade path reads a demand's software, target and consolidation flags. It then either links
 * this demand to an existing open demand whose software is covered by the added software's
 * licenses, or closes other open demands whose software's licenses cover the added software, via
 * CloseConsolidatedDemands. That method builds one composite update keyed by two newly registered
 * process sessions and, once it has executed, starts license and demand processing for them. The
 * AD group check only reads data.
 */
using System;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	public class DemandConsolidationManager
	{
		/// <summary>
		/// Reports whether an SPSSoftwareClassADGroup row exists whose server's demand entity is
		/// the demand's target and whose object id is the demand's software; returns false when the
		/// demand cannot be read or has no target, and changes no data.
		/// </summary>
		public static bool ConsolidateDemandForADGroupHosting(Guid demandObjId)
		{
			bool wasConsolidated = false;
			ObjectReaderResult demand = ObjectReader.GetValues(
				DataSchemaHelper.LCMLicenseDemandTypeId, 
				demandObjId,
				"RelatedLCMLicenseDemandClassBase.Software.[Expression-ObjectID] as Software, RelatedLCMLicenseDemandClassBase.Target as Target");

			if (demand == null)
				return false;

			// An unparsable software value becomes Guid.Empty and is still used in the query
			// below; only an empty target stops early.
			var addedSoftwareId = ConvertHelper.ParseGuid(demand["Software"], Guid.Empty);
			var target = ConvertHelper.ParseGuid(demand["Target"], Guid.Empty);
		    if (target==Guid.Empty)
				return false;


			//get demands from AD servers containing this software as prerequisite to the target
			var prerequisiteData = FragmentRequestBase.SimpleLoad(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassADGroup"), 
				"ID",
				string.Format("Server.T(LCMDemandEntityClassBase).ID = '{0}' AND [Expression-ObjectID] = '{1}' ",
									target,
									addedSoftwareId));

			// Any count above zero yields true; for example, two matching rows still return just
			// true.
			var countRows = prerequisiteData.Rows.Count;
			if (countRows > 0)
			{
				wasConsolidated = true;
			}
			return wasConsolidated;
		}


		/// <summary>
		/// Tries two directions of downgrade consolidation for one demand. The result is true only
		/// when this demand itself was linked to a base demand in case 1; case 2 may close other
		/// demands but still returns false.
		/// </summary>
		public static bool ConsolidateDemandByDowngrades(Guid demandObjId)
		{
			LogHelper.LogDebug(string.Format("Consolidate demand '{0}' by downgrades.", demandObjId));
			bool wasConsolidated = false;
			ObjectReaderResult demand = ObjectReader.GetValues(
				DataSchemaHelper.LCMLicenseDemandTypeId,
				demandObjId,
				@"
					RelatedLCMLicenseDemandClassBase.ID as DemandId,
					RelatedLCMLicenseDemandClassBase.Software.ID as Software, 
					RelatedLCMLicenseDemandClassBase.Software.T(SPSApplicationUsageClassSettings).ConsolidationByDowngrades as ConsolidationByDowngrades,
					RelatedLCMLicenseDemandClassBase.Target as Target,
					RelatedLCMLicenseDemandClassBase.PreventConsolidation AS PreventConsolidation");

			if (demand == null)
				return false;

			var demandId = ConvertHelper.ParseGuid(demand["DemandId"], Guid.Empty);
			var addedSoftwareId = ConvertHelper.ParseGuid(demand["Software"], Guid.Empty);
			var target = ConvertHelper.ParseGuid(demand["Target"], Guid.Empty);
			// Missing or unparsable flags count as false, so without explicit settings case 1 is
			// skipped and prevention is off.
			var consolidationPossible = ConvertHelper.ParseBool(demand["ConsolidationByDowngrades"], false);
			var preventConsolidation = ConvertHelper.ParseBool(demand["PreventConsolidation"], false);		
			
			//CASE 1: lower subsoftware was added 
			//=> closing demands of these software with higher version
			//=> baseDemand is configured to closed demands
			if (!preventConsolidation && consolidationPossible)
			{
				// Matches another demand on the same target that is still NotAssigned or
				// LicenseConflict and whose software appears as LicensesValidFor in a software
				// relation where the added software is LicensesValidFrom.
				string subDemandsWhereClause = string.Format("T(LCMLicenseDemandClassState)[State IS NOT NULL AND State IN ({0}, {1})]", LicenseDemandStateIds.NotAssigned, LicenseDemandStateIds.LicenseConflict)
					+ string.Format(" AND [Expression-ObjectID] <> '{0}' AND Target = '{1}'", demandObjId, target)
					+ string.Format(" AND EXISTS(SUBQUERY([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sd, sd.id, \r\n\t\t\t\t\t\t\t\t\t\t\t\tsd.LicensesValidFrom = '{0}' AND sd.LicensesValidFor = base.Software.ID))", addedSoftwareId);

				FragmentRequestReport fragmentRequest = new FragmentRequestReport(
						DataSchemaHelper.LCMLicenseDemandClassBaseId,
						"[ID] AS DemandID"
					);

				fragmentRequest.Where = subDemandsWhereClause;
				// Only one match is needed; with several candidates, the one returned depends on
				// the query's row order.
				fragmentRequest.TopClause = 1;
				fragmentRequest.RestrictToTypeIds = new Guid[] { DataSchemaHelper.LCMLicenseDemandTypeId };
				fragmentRequest.SuppressSecurityColumns = true;
				fragmentRequest.SuppressTypeIDHelperColumn = true;

				// Execute request
				fragmentRequest.Load();

				System.Data.DataTable data = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName];

				//Baseline / Service Tools / Lync
				if (data.Rows.Count > 0)
				{
					var subDemandId = ConvertHelper.ParseGuid(data.Rows[0]["DemandID"]);
					// This demand and the found one are passed to SetBaseDemand, and the log line
					// names the found demand as the base.
					LicenseDemandRepository.SetBaseDemand(demandId, subDemandId);
					wasConsolidated = true;
					LogHelper.LogDebug(string.Format("Close demand as consolidated by downgrades , Base demand : {0}", subDemandId));
				}

			}
			
			// Case 2 is skipped once case 1 has linked this demand.
			if(wasConsolidated)
				return true;

		    //CASE 2: higher software was added, which require any of the lower subsoftware
		    var demandsWhereClause =
				$@"State IN ({LicenseDemandStateIds.NotAssigned}, {LicenseDemandStateIds.LicenseConflict})
						AND EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,
							d.[Expression-ObjectID] = base.[Expression-ObjectID]
							AND d.[Expression-ObjectID] <> '{demandObjId}'
							AND d.Target = '{target}'
							AND ISNULL(d.PreventConsolidation, 0) = 0
							AND d.Software.T(SPSApplicationUsageClassSettings).ConsolidationByDowngrades = 1
							AND EXISTS(SUBQUERY([SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase] as sd, sd.ID, 
								sd.LicensesValidFrom = d.Software AND sd.LicensesValidFor = '{addedSoftwareId}'))
						))";

		    // Case 2 is the reverse of case 1: it selects state rows of other open demands on the
		    // same target whose own settings allow downgrade consolidation and whose software's
		    // licenses are valid for the added software. It then closes them with this demand as
		    // their base. This runs even when this demand's own PreventConsolidation or
		    // ConsolidationByDowngrades flag blocked case 1.
		    CloseConsolidatedDemands(demandId, demandsWhereClause, LicenseDemandStateReason.ConsolidatedByDowngrades);

			// False is returned whatever case 2 changed.
			return false;
		}


		/// <summary>
		/// Closes every state row matched by demandsWhereClause as Consolidated with the given
		/// reason and zero counts, then links those demands to baseDemandId unless it is
		/// Guid.Empty. Demands that had one of the newly closed demands as their base are released,
		/// their assignments are removed, and processing is started for the affected sessions.
		/// </summary>
		internal static void CloseConsolidatedDemands(Guid baseDemandId, string demandsWhereClause, LicenseDemandStateReason reason)
		{
			LogHelper.LogDebug(string.Format("Close demands included into suite, Base demand : {0}", baseDemandId));

			// The two session ids act as markers in SourceProcess, so later parts of the command
			// can find exactly the rows touched by earlier parts.
			Guid mainProcessSessionId = ProcessSessionManager.RegisterProcess(); //Create process id for closing the demands
			Guid postProcessSessionId = ProcessSessionManager.RegisterProcess(); //Create technical process for recalculation of demands and assignments
			try
			{
				UpdateQueryCommand command = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
					"State, Reason, SourceProcess, MissingLicensesCount, AssignedLicensesCount",
					String.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS MissingLicensesCount, 0 AS AssignedLicensesCount", LicenseDemandStateIds.Consolidated, (int)reason, mainProcessSessionId),
					demandsWhereClause);
				//Close the demands which should be closed, link them to the baseDemand
				if (baseDemandId != Guid.Empty)
				{
					// Selects demands through the SourceProcess value written by the first update,
					// so it has to run after that update.
					UpdateQueryCommand linkToBaseDemand = new UpdateQueryCommand(
						DataSchemaHelper.LCMLicenseDemandClassBaseId,
						"BaseDemand",
						String.Format("'{0}' AS BaseDemand", baseDemandId),
						String.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", mainProcessSessionId));
					command.Add(linkToBaseDemand);
				}

				//exclude all former consolidated demands which are now not included in that suite and needs to handled separate
				UpdateQueryCommand preventConsolidation = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
					"State, Reason, SourceProcess",
					String.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", LicenseDemandStateIds.Excluded, (int)LicenseDemandStateReason.RemovedFromConsolidation, postProcessSessionId),
					String.Format("State > {0} AND State <> {1}", LicenseDemandStateIds.Excluded, 105)
					+ string.Format(" AND NOT (State = {0} AND Reason = {1})", LicenseDemandStateIds.Consolidated, (int)LicenseDemandStateReason.Consolidated)
					+ String.Format(" AND T(LCMLicenseDemandClassBase).BaseDemand.T(LCMLicenseDemandClassState).SourceProcess = '{0}'", mainProcessSessionId));

				// Releases demands whose base demand was just closed in the main session: those
				// with a state above Excluded, other than 105, and not Consolidated with reason
				// Consolidated, become Excluded with reason RemovedFromConsolidation under the
				// post session.
				command.Add(preventConsolidation);

				// Clears BaseDemand for exactly the demands just marked with the post session, so
				// it has to follow the previous update.
				var removeBaseLink = new UpdateQueryCommand(
						DataSchemaHelper.LCMLicenseDemandClassBaseId,
						"BaseDemand",
						"NULL AS BaseDemand",
						String.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", postProcessSessionId));
				command.Add(removeBaseLink);

				//remove assignments for demands 
				//this causes the demands to be recalculated in the post process again
				command.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(mainProcessSessionId));
				// Assignments are removed for the demands of both sessions, so the activation
				// below recalculates them.
				command.Add(UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(postProcessSessionId));
				
				//finally execute the commands
				DataLayerHelper.ExecuteCommand(command);
			}
			catch
			{
				// On failure, both sessions are unregistered and the exception is rethrown, so the
				// activation below never runs for them.
				ProcessSessionManager.UnregisterProcess(mainProcessSessionId);
				ProcessSessionManager.UnregisterProcess(postProcessSessionId);
				throw;
			}

			// Licenses are activated for both sessions, but demand recalculation runs only for the
			// post session, whose demands were released.
			BizLogicProcessManager.Instance.ActivateLicenseWithinProcess(mainProcessSessionId);
			BizLogicProcessManager.Instance.ActivateLicenseWithinProcess(postProcessSessionId);
			BizLogicProcessManager.Instance.ActivateDemandWithinProcess(postProcessSessionId, null);
		}
	}
}
