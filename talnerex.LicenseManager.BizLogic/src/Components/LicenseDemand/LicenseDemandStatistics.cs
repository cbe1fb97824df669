/*
 * Keeps the MissingLicensesCount and AssignedLicensesCount statistics on demand state rows in line
 * with license assignments. Bulk recalculation is returned as a SQL command for callers to run,
 * optionally limited to one source process, while per-demand updates execute at once. On a state
 * transition, UpdateDemandStatistics checks whether the demand moves into or out of the Obsolete,
 * Declined and Render states and calls one of two delegates. The public overload passes
 * ResetDemandStatistics and SetDemandStatistics as those delegates.
 */
using System;
using Valnonex.DataLayer.Common;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	/// <summary>
	/// Defines demand statistics properties updates.
	/// </summary>
	class LicenseDemandStatistics
	{
		/// <summary>
		/// An empty Guid means no process filter, so the command covers every demand.
		/// </summary>
		internal static CommandBase GetRecalculateStatisticsQuery()
		{
			return GetRecalculateStatisticsQuery(Guid.Empty);
		}

		/// <summary>
		/// Calculates missing and assigned counts <see cref="LicenseDemandInfo.MissingLicensesCount"/>
		/// <see cref="LicenseDemandInfo.AssignedLicensesCount"/>.
		/// Filters by process <paramref name="processId"/>
		/// </summary>
		internal static CommandBase GetRecalculateStatisticsQuery(Guid processId)
		{
			LogHelper.WriteLog(string.Format("Recalculate demand statistical fields. ProcessId = '{0}'", processId), LogType.DEBUG);

			DirectDbCommand command = new DirectDbCommand(commandStatistics =>
			{
				// "1 = 1" keeps the WHERE clause valid when no process filter applies.
				string filter = "1 = 1 ";

				if (processId != Guid.Empty)
				{
					filter = "ds.SourceProcess = @SourceProcess ";
					commandStatistics.AddParameter("@SourceProcess", processId);
				}

				// Demands with no state, or in Undefined, Ordered or Received, get zero for both
				// counts. Others get Count minus the summed assignment counts as missing: Count 5
				// with assignments 2 and 1 gives missing 2 and assigned 3. Only rows whose stored
				// values differ go into the table variable, so the UPDATE touches only stale rows.
				string queryText = string.Format(@"
						DECLARE @TempLicenseDemandMLCALC TABLE (ID UNIQUEIDENTIFIER PRIMARY KEY, MissingLicensesCount INT, AssignedLicensesCount INT)

                        INSERT INTO @TempLicenseDemandMLCALC(ID, MissingLicensesCount, AssignedLicensesCount)
                        SELECT dat.ID, dat.NewMissingLicensesCount, dat.NewAssignedLicensesCount
						FROM (SELECT	ds.ID,
								(CASE 
									WHEN ds.State IS NULL OR ds.State IN ({1}, {2}, {3}) THEN 0
									ELSE d.[Count] - ISNULL(gd.[Count], 0)
									END
								) as NewMissingLicensesCount,
								(CASE 
									WHEN ds.State IS NULL OR ds.State IN ({1}, {2}, {3}) THEN 0
									ELSE ISNULL(gd.[Count], 0)
									END
								) as NewAssignedLicensesCount,
								ds.AssignedLicensesCount,
								ds.MissingLicensesCount
							FROM LCMLicenseDemandClassBase d with (nolock)
							INNER JOIN LCMLicenseDemandClassState ds with (nolock) ON ds.[Expression-ObjectID] = d.[Expression-ObjectID]
							LEFT JOIN
							(
								SELECT SUM(ISNULL([Count], 0)) as [Count], a.[Expression-ObjectID] 
								FROM LCMLicenseDemandClassLicenseAssignment AS a with (nolock) 
								GROUP BY a.[Expression-ObjectID]
							) gd ON gd.[Expression-ObjectID] = d.[Expression-ObjectID] 
							WHERE {0}
							) as dat
						WHERE dat.AssignedLicensesCount != dat.NewAssignedLicensesCount
							OR dat.MissingLicensesCount != dat.NewMissingLicensesCount

                        UPDATE ds
                        SET MissingLicensesCount = t.MissingLicensesCount,
	                        AssignedLicensesCount = t.AssignedLicensesCount
                        FROM @TempLicenseDemandMLCALC as t
	                        JOIN LCMLicenseDemandClassState as ds on  ds.ID = t.ID
                        ", filter, (int)LicenseDemandState.Undefined, (int)LicenseDemandState.Ordered, (int)LicenseDemandState.Received);

				commandStatistics.CommandText = queryText;
			});

			return command;
		}

		/// <summary>
		/// Pairs ResetDemandStatistics with leaving the Obsolete, Declined, Render group and
		/// SetDemandStatistics with entering it.
		/// </summary>
		public static void UpdateDemandStatistics(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			UpdateDemandStatistics(demandObjId, sourceInfo, targetInfo, ResetDemandStatistics, SetDemandStatistics);
		}

		/// <summary>
		/// Always sums assignments, so assigned is the summed assignment Count and missing is the
		/// demand Count minus that.
		/// </summary>
		internal static void UpdateDemandStatistics(Guid demandObjId)
		{
			UpdateDemandStatistics(demandObjId, false);
		}

		private static void SetDemandStatistics(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			// Only Obsolete and Declined targets read assignments; any other target, such as
			// Render, stores zero assigned and the full Count as missing. With Count 4 and 3
			// assigned, Declined gives 1 and 3, but Render gives 4 and 0.
			bool skipAssignments = !(targetInfo.State == LicenseDemandState.Obsolete || targetInfo.State == LicenseDemandState.Declined);

			UpdateDemandStatistics(demandObjId, skipAssignments);
		}

		private static void UpdateDemandStatistics(Guid demandObjId, bool skipAssignments)
		{
			int assignedLicensesCount = 0;

			if (!skipAssignments)
			{
				// ISNULL around SUM yields 0 when the demand has no assignment rows, so the int
				// cast always gets a value.
				assignedLicensesCount = (int)DataLayerHelper.GetValue("LCMLicenseDemandClassLicenseAssignment",
						@"ISNULL(SUM(ISNULL([Count], 0)), 0) as Assigned",
						string.Format(@"[Expression-ObjectID] = '{0}'", demandObjId));
			}

			//update statistics
			UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"MissingLicensesCount, AssignedLicensesCount",
				string.Format(@"(T(LCMLicenseDemandClassBase).[Count] - {0}) AS MissingLicensesCount, {1} AS AssignedLicensesCount", assignedLicensesCount, assignedLicensesCount),
				string.Format(@"[Expression-ObjectID] = '{0}'", demandObjId));
			DataLayerHelper.ExecuteCommand(command);
		}

		/// <summary>
		/// Sets both counts to zero on the demand's state row, whatever its Count or assignments.
		/// </summary>
		protected static void ResetDemandStatistics(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			//update statistics
			UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
				"MissingLicensesCount, AssignedLicensesCount",
				"0 AS MissingLicensesCount, 0 AS AssignedLicensesCount",
				string.Format(@"[Expression-ObjectID] = '{0}'", demandObjId));
			DataLayerHelper.ExecuteCommand(command);
		}

		/// <summary>
		/// The first delegate runs when the demand leaves the Obsolete, Declined, Render group, and
		/// the second when it enters it. Transitions within the group, or entirely outside it, call
		/// neither.
		/// </summary>
		internal static void UpdateDemandStatistics(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo, LicenseDemandManager.UpdateStatisticsAction decrementDemandCount, LicenseDemandManager.UpdateStatisticsAction incrementDemandCount)
		{
			LicenseDemandState sourceDemandStatus = sourceInfo.State;
			LicenseDemandState targetDemandStatus = targetInfo.State;

			if ((sourceDemandStatus == LicenseDemandState.Obsolete ||
				sourceDemandStatus == LicenseDemandState.Declined ||
				sourceDemandStatus == LicenseDemandState.Render) &&
				(targetDemandStatus != LicenseDemandState.Obsolete &&
				targetDemandStatus != LicenseDemandState.Declined &&
				targetDemandStatus != LicenseDemandState.Render))
			{
				//exclude from compliance
				decrementDemandCount(demandObjId, sourceInfo, targetInfo);
			}
			else if ((targetDemandStatus == LicenseDemandState.Obsolete ||
				 targetDemandStatus == LicenseDemandState.Declined ||
				 targetDemandStatus == LicenseDemandState.Render) &&
				(sourceDemandStatus != LicenseDemandState.Obsolete &&
				sourceDemandStatus != LicenseDemandState.Declined &&
				sourceDemandStatus != LicenseDemandState.Render))
			{
				//include in compliance
				incrementDemandCount(demandObjId, sourceInfo, targetInfo);
			}
		}

		/// <summary>
		/// The three Recalculate methods each return an unexecuted command for one process, for
		/// software, demand and license statistics, delegating to each component's own query.
		/// </summary>
		internal static CommandBase RecalculateSoftwareStatistics(Guid processId)
		{
			return Software.Instance.GetRecalculateStatisticsQuery(processId);
		}

		internal static CommandBase RecalculateDemandStatistics(Guid processId)
		{
			return GetRecalculateStatisticsQuery(processId);
		}

		internal static CommandBase RecalculateLicenseStatistics(Guid processId)
		{
			return License.LicenseManager.Instance.GetRecalculateStatisticsQuery(processId);
		}
	}
}
