/*
 * Recalculates license demand statistics, then moves license demands that have no state yet into
 * an initial state. Demands are read in batches of BatchSize. Each demand has its assignments
 * removed and is reloaded with its state fields. If the loaded state is New, the demand gets its
 * counts or qualification updated, followed by Ignored/Split for an ignored demand with a base
 * demand, or Pending/NewImported otherwise. A failure in the statistics step or in a single demand
 * is logged as a warning, and the run goes on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public class ImportedDemandsProcessor : BusinessProcessContainer
    {
        /// <summary>
        /// Read by each batch query as its TOP value, so a change applies from the next batch.
        /// </summary>
        public static int BatchSize = 500;

        protected override void ExecuteProcess()
        {
            // UpdateStatistics catches its own exceptions, so ProcessDemands runs even when the
            // recalculation fails.
            UpdateStatistics();
            ProcessDemands();
        }

        private static void UpdateStatistics()
        {
            try
            {
                SPS.DataLayer.Command.CommandBase createPostLicQuery =
                    LicenseDemandStatistics.GetRecalculateStatisticsQuery();
                SPS.DataLayer.Command.CommandBase addUnlistedQuery = Software.Instance.GetRecalculateStatisticsQuery();
                var queryToExecute = createPostLicQuery;
                // queryToExecute is the same object as createPostLicQuery; the second query is
                // appended to it, and one Execute runs both.
                queryToExecute.Add(addUnlistedQuery);
                queryToExecute.Execute();
            }
            catch (Exception ex)
            {
                LogHelper.Log.Warning("Exception occurred: {0}", ex);
            }
        }

        private static void ProcessDemands()
        {
            // Keeps reading batches until a query returns no demands with a NULL state. Only a
            // demand that gets a state leaves the query's result set. A demand that fails, or that
            // UpdateDemand skips, stays in the set, so the loop ends once a batch holds only
            // demands that were already read.
            var seenDemands = new HashSet<Guid>();
            while (true)
            {
                var demands = GetNewDemands();
                var count = demands.Rows.Count;
                if (count <= 0)
                {
                    break;
                }

                var hasNewDemand = false;
                foreach (DataRow row in demands.Rows)
                {
                    // HashSet.Add returns false for an ID already seen. Example: batch 1 returns A
                    // and B, B gets a state and A fails; batch 2 returns only A, so hasNewDemand
                    // stays false and the loop stops.
                    if (seenDemands.Add(ConvertHelper.ParseGuid(row["ObjID"])))
                        hasNewDemand = true;
                }
                if (!hasNewDemand)
                {
                    break;
                }

                // count is the batch size, and it includes demands already seen.
                LogHelper.Log.Info("Process imported demands: {0} demands with empty state was found", count);

                ProcessDemands(demands);
            }
        }

        /// <summary>
        /// Each demand has its own try, so one failure does not stop the rest of the batch.
        /// </summary>
        private static void ProcessDemands(DataTable demandTable)
        {
            foreach (DataRow row in demandTable.Rows)
            {
                var demandObjId = ConvertHelper.ParseGuid(row["ObjID"]);
                try
                {
                    ProcessDemand(demandObjId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogWarning($"Exception occurred: {ex}");
                }
            }
        }

        /// <summary>
        /// Returns at most BatchSize rows whose state is NULL; only the ObjID column is read by
        /// callers.
        /// </summary>
        private static DataTable GetNewDemands()
        {
            var execute = new FragmentRequestBase(
                "LCMLicenseDemandClassBase",
                ColumnSelectOption.Business, "ID, [Expression-ObjectID] as ObjID");
            execute.TopClause = BatchSize;
            execute.Where = "T(LCMLicenseDemandClassState).=State IS NULL";
            execute.SuppressSecurityColumns = true;
            execute.SuppressTypeIDHelperColumn = true;
            execute.Load();
            return execute.DataSet.Tables[execute.SelectTableName];
        }

        /// <summary>
        /// Assignments are removed before the load, so they are gone even when the demand turns out
        /// empty or its state is not New. An empty SpsObject or a skipped update ends the call with
        /// no state change.
        /// </summary>
        public static void ProcessDemand(Guid demandObjId)
        {
            UnAssignmentLicenseDemandManager.Instance.RemoveAllDemandAssignments(demandObjId);
            var request = LoadDemand(demandObjId);
            if (request.SpsObject.IsEmpty)
                return;
            UpdateDemand(request, out var updated, out var ignored, out var baseDemand);
            if (!updated)
                return;
            InitDemandState(demandObjId, ignored, baseDemand);
        }

        /// <summary>
        /// The state table's columns are aliased, so UpdateDemand can read and write them by these
        /// names on the same object.
        /// </summary>
        private static ObjectRequest LoadDemand(Guid demandObjId)
        {
            ObjectRequest request = new ObjectRequest(
                DataSchemaHelper.LCMLicenseDemandTypeId,
                demandObjId,
                FragmentSelectOption.BusinessAndRelations);
            FragmentRequestBase demandFragment = new FragmentRequestBase(
                "LCMLicenseDemandClassBase",
                ColumnSelectOption.BusinessAndSystem,
                @"Qualification, Ignored, BaseDemand, 
				 T(LCMLicenseDemandClassState).MissingLicensesCount as MissingLicensesCount, 
				 T(LCMLicenseDemandClassState).AssignedLicensesCount as AssignedLicensesCount, 
				 T(LCMLicenseDemandClassState).State as State");
            request.FragmentRequestList.Add(demandFragment);
            request.Load();
            return request;
        }

        /// <summary>
        /// All three out values are set on every path. Example: Ignored with a BaseDemand zeroes
        /// both counts; Ignored without a BaseDemand, or not ignored, sets Qualification to
        /// NotSatisfied. Either way Update writes the object.
        /// </summary>
        private static void UpdateDemand(ObjectRequest request, out bool updated, out bool ignored, out Guid baseDemand)
        {
            var demand = request.SpsObject["LCMLicenseDemandClassBase"];

            // A missing or unparsable state becomes -1.
            var state = (LicenseDemandState)ConvertHelper.ParseInt(demand["State"], -1);
            if (state != LicenseDemandState.New)
            {
                ignored = false;
                baseDemand = Guid.Empty;
                updated = false;
                return;
            }

            ignored = ConvertHelper.ParseBool(demand["Ignored"]);
            baseDemand = ConvertHelper.ParseGuid(demand["BaseDemand"]);

            if (ignored && baseDemand != Guid.Empty)
            {
                demand["MissingLicensesCount"] = 0;
                demand["AssignedLicensesCount"] = 0;
            }
            else
            {
                demand["Qualification"] = DemandQualification.NotSatisfied;
            }

            request.SpsObject.Update();
            updated = true;
        }

        /// <summary>
        /// Uses the same condition as UpdateDemand, so the state always matches the branch the data
        /// update took.
        /// </summary>
        private static void InitDemandState(Guid demandObjId, bool ignored, Guid baseDemand)
        {
            if (ignored && baseDemand != Guid.Empty)
            {
                StateManager.Instance.InitState<LicenseDemandState, LicenseDemandStateReason>(
                    DataSchemaHelper.LCMLicenseDemandTypeId,
                    demandObjId,
                    LicenseDemandState.Ignored,
                    LicenseDemandStateReason.Split);
            }
            else
            {
                StateManager.Instance.SetState(
                    DataSchemaHelper.LCMLicenseDemandTypeId,
                    demandObjId,
                    LicenseDemandState.Pending,
                    LicenseDemandStateReason.NewImported);
            }
        }
    }
}
