/*
 * Builds and runs the demand statistics recalculation procedure, which can be narrowed by license
 * model, demand object or process id. When no demand object id is given, a second procedure that
 * recalculates the server core value is appended to the same command. This happens at most once
 * every 180 seconds, tracked by a static timestamp under a lock. The forcing method runs that
 * second procedure at once and resets the timestamp, so the next appended run waits a full
 * interval.
 */
namespace talnerex.LicenseManager.BizLogic.Repository
{
    using System;
    using talnerex.LicenseManager.BizLogic.Components;
    using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
    using Valnonex.DataLayer.Common;
    using talnerex.SPS.DataLayer;
    using SPSTransactionScope = talnerex.SPS.DataLayer.Transaction.SPSTransactionScope;
    using SPSTransaction = talnerex.SPS.DataLayer.Transaction.SPSTransaction;
    using System.Data.Common;

    internal class StoredProcedureDbHelper
    {
        public static void RecalculateAllDemandsStatistics()
        {
            // Three nulls make every procedure argument NULL and also make the command eligible
            // for the core value step.
            var command = GetRecalculateStatisticsCommand(null, null, null);
            talnerex.LicenseManager.BizLogic.Components.DataLayerHelper.ExecuteCommand(command);
        }
        public static void RecalculateDemandStatistics(Guid? licenseModelId = null, Guid? demandObjId = null, Guid? processId = null)
        {
            var command = GetRecalculateStatisticsCommand(licenseModelId, demandObjId, processId);
            talnerex.LicenseManager.BizLogic.Components.DataLayerHelper.ExecuteCommand(command);
        }

        public static talnerex.SPS.DataLayer.Command.DirectDbCommand GetRecalculateStatisticsCommand(Guid? licenseModelId = null, Guid? demandObjId = null, Guid? processId = null)
        {
            // Each id becomes a quoted GUID literal or the bare word NULL. With only
            // licenseModelId, the text is exec
            // [dbo].[usp_LCM_RecalculateLicenseDemandServerStatistics] '<id>', NULL, NULL.
            string licenseModelStr = licenseModelId.HasValue ? string.Format("'{0}'", licenseModelId.Value) : "NULL";
            string demandObjStr = demandObjId.HasValue ? string.Format("'{0}'", demandObjId.Value) : "NULL";
            string processStr = processId.HasValue ? string.Format("'{0}'", processId.Value) : "NULL";

            LogHelper.WriteStackTrace2Log("Creating demand statistics recalculation command with params: " + licenseModelStr + ", " + demandObjStr + ", " + processStr);

            var command = new talnerex.SPS.DataLayer.Command.DirectDbCommand("exec [dbo].[usp_LCM_RecalculateLicenseDemandServerStatistics] " + licenseModelStr + ", " + demandObjStr + ", " + processStr);

            // Only calls without a demand object id may add the core value step, so a
            // single-demand recalculation never triggers it.
            if (!demandObjId.HasValue)
            {
                TryRecalculateMicrosoftCoreValue(command);
            }

            return command;
        }

        /// <summary>
        /// Starts at MinValue, so the first eligible call always appends the step.
        /// </summary>
        private static DateTime _lastMicrosoftCoreValueRecalculationTime = DateTime.MinValue;
        private static readonly object _microsoftCoreValueLock = new object();

        private static void TryRecalculateMicrosoftCoreValue(talnerex.SPS.DataLayer.Command.DirectDbCommand command)
        {
            // The lock makes the check and the timestamp update one step, so two concurrent
            // builders cannot both append the step within one interval.
            lock (_microsoftCoreValueLock)
            {
                var now = DateTime.UtcNow;
                var timeSinceLastRun = now - _lastMicrosoftCoreValueRecalculationTime;

                // Example: a last run 100 seconds ago gives 100 < 180, so the step is skipped and
                // 80.0 seconds remaining is logged. At 180 seconds or more, it is appended.
                if (timeSinceLastRun.TotalSeconds >= MinimumMicrosoftCoreValueRecalculationIntervalSeconds)
                {
                    LogHelper.WriteStackTrace2Log(
                        $"Adding Microsoft Core Value recalculation to command (last run: {timeSinceLastRun.TotalSeconds:F1}s ago)");
                    // The core value command is appended to the recalculation command, so both run
                    // together.
                    command.Add(new talnerex.SPS.DataLayer.Command.DirectDbCommand("exec [dbo].[usp_LCM_RecalculateServerMicrosoftCoreValue_All]"));
                    // The timestamp is set when the command is built, not when it executes, so
                    // this built command starts the 180-second wait.
                    _lastMicrosoftCoreValueRecalculationTime = now;
                }
                else
                {
                    var remainingSeconds = MinimumMicrosoftCoreValueRecalculationIntervalSeconds - timeSinceLastRun.TotalSeconds;
                    LogHelper.WriteStackTrace2Log(
                        $"Skipping Microsoft Core Value recalculation (rate limited, {remainingSeconds:F1}s remaining)");
                }
            }
        }
        private const int MinimumMicrosoftCoreValueRecalculationIntervalSeconds = 180; // 3 minutes

        public static void ForceRecalculateMicrosoftCoreValue()
        {
            // Runs while holding the same lock, so builders wait until the forced run finishes. If
            // ExecuteCommand throws, the timestamp stays unchanged.
            lock (_microsoftCoreValueLock)
            {
                LogHelper.WriteStackTrace2Log("Forcing Microsoft Core Value recalculation (bypassing rate limit)");
                var command = new talnerex.SPS.DataLayer.Command.DirectDbCommand("exec [dbo].[usp_LCM_RecalculateServerMicrosoftCoreValue_All]");
                talnerex.LicenseManager.BizLogic.Components.DataLayerHelper.ExecuteCommand(command);
                _lastMicrosoftCoreValueRecalculationTime = DateTime.UtcNow;
            }
        }
    }
}
