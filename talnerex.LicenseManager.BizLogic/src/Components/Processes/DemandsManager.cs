/*
 * Defines a generic base that runs "remove invalid demands" and "create demands" jobs, serialized
 * by named mutexes whose names the subclass supplies. It also exposes query fragments in SQL and
 * in an ASQL dialect that decide which demands to skip. PerformAction decodes the flags and calls
 * the public entry points, removal first. Each entry point holds its mutex for the run and
 * delegates to an abstract *Process method. The Get*Asql helpers substitute a demand alias into
 * the private ASQL templates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using talnerex.SPS.Config;
using talnerex.SPS.Utility.GlobalConfiguration;
using static talnerex.SPS.Utility.GlobalConfiguration.EnumerableExtensions;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    public abstract class DemandsManager<TEventArgs> : IDemandsManager<TEventArgs> where TEventArgs : EventArgs
    {
        #region protected properties

        /// <summary>
        /// Names of the mutexes that serialize creation and removal; the same name means one lock
        /// for every instance and process using it.
        /// </summary>
        protected abstract string CreateLockName { get; }
        protected abstract string RemoveLockName { get; }

        /// <summary>
        /// Static in a generic class, so each closed TEventArgs type reads the setting once at type
        /// initialization; 500 is used when the setting is absent.
        /// </summary>
        protected static int BatchSize = Provider.Settings.GetInt("talnerex.LicenseManager-fetchDataBatchSize", 500);

        #endregion

        #region protected methods
        /// <summary>
        /// Each of these re-reads the global configuration on every access, so changes to it are
        /// seen without a restart; the string forms come from InList and the list forms from
        /// ToList.
        /// </summary>
        protected string RelevantForCompliancePersonStatuses => GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForCompliancePersonStatuses.InList();
        protected string RelevantStatuses => GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.InList();
        protected System.Collections.Generic.List<int> RelevantStatusesList => GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.ToList();
        protected string RelevantForSoftwareStatuses => GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForSoftwareStatuses.InList();
        protected System.Collections.Generic.List<int> RelevantForSoftwareStatusesList => GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.RelevantForSoftwareStatuses.ToList();
        protected bool UseComplianceReconciliationWorkflow => GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.UseComplianceReconciliationWorkflow;
        #endregion

        /// <summary>
        /// DemandAction is treated as bit flags, so Remove and Create together run both. Removal
        /// always runs before creation.
        /// </summary>
        public virtual void PerformAction(DemandAction action, TEventArgs eventArgs)
        {
            if ((action & DemandAction.Remove) == DemandAction.Remove)
                RemoveInvalidDemands(eventArgs);

            if ((action & DemandAction.Create) == DemandAction.Create)
                CreateDemands(eventArgs);
        }

        protected abstract void RemoveInvalidDemandsProcess(TEventArgs args);
        protected abstract void CreateDemandsProcess(TEventArgs args);
        protected abstract void RemoveInvalidDemandsProcess();
        protected abstract void CreateDemandsProcess();

        #region demands manager lock methods
        public void RemoveInvalidDemands(TEventArgs args)
        {
            // When long-running processes are disabled, the call only logs and returns, without
            // touching the mutex.
            if ( !ConfigHelper.EnableLongRunningPocesses )
            {
                LogHelper.LogInfo($"Unable to run Remove Invalid Demands process. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config. ({RemoveLockName})");
                return;
            }
            // The named mutex is created unowned; disposing it at the end of using closes the
            // handle.
            using (var mutex = new Mutex(false, RemoveLockName))
            {
                // TryEnterMutex does not wait, so a concurrent run is skipped and logged rather
                // than queued.
                var hasHandle = TryEnterMutex(mutex);

                if (hasHandle)
                {
                    try
                    {
                        // Exceptions from the subclass are logged and swallowed, so control
                        // reaches ReleaseMutex on the same thread that acquired it.
                        RemoveInvalidDemandsProcess(args);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError($"Exception occurred: {ex}");
                    }

                    mutex.ReleaseMutex();
                }
                else
                {
                    LogHelper.WriteLog($"Remove Demand Processor: Unable to activate process. Another process is already in progress ({RemoveLockName}).", LogType.INFO);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public void CreateDemands(TEventArgs args)
        {
            if ( !ConfigHelper.EnableLongRunningPocesses )
            {
                LogHelper.LogInfo($"Unable to run Create Demands process. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config. ({CreateLockName})");
                return;
            }
            using (var mutex = new Mutex(false, CreateLockName))
            {
                var hasHandle = TryEnterMutex(mutex);

                if (hasHandle)
                {
                    try
                    {
                        CreateDemandsProcess(args);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError($"Exception occurred: {ex}");
                    }

                    mutex.ReleaseMutex();
                }
                else
                {
                    LogHelper.LogInfo($"Create Demand Processor: Unable to activate process. Another process is already in progress ({CreateLockName}).");
                }
            }
        }

        /// <summary>
        /// For alias "d", target becomes "d.Target.[Expression-ObjectID]". The template uses only
        /// {1}, so the null passed for {0} is never inserted.
        /// </summary>
        public static string GetPowerStateConditionAsql(string licenseDemandClassBaseAlias)
        {
            var target = licenseDemandClassBaseAlias + ".Target.[Expression-ObjectID]";
            return string.Format(PowerStateConditionAsql, null, target);
        }
        /// <summary>
        /// For alias "d", {0} becomes "d.Software.[Expression-ObjectID]" and {1} becomes
        /// "d.Target.[Expression-ObjectID]". The result is an EXISTS test for an environment that
        /// links that software to that user or asset.
        /// </summary>
        public static string GetEnvironmentExistsConditionAsql(string licenseDemandClassBaseAlias)
        {
            var software = licenseDemandClassBaseAlias + ".Software.[Expression-ObjectID]";
            var target = licenseDemandClassBaseAlias + ".Target.[Expression-ObjectID]";
            return string.Format(EnvironmentExistsConditionAsql, software, target);
        }

        /// <summary>
        /// True when the software has no entitlement period, the demand has no create date, or
        /// enough days have passed. With period 30, a demand created 45 days ago gives 45 &gt;= 30,
        /// so it matches; one created 10 days ago does not.
        /// </summary>
        public static string GetEntitlementPeriodConditionAsql(string licenseDemandClassBaseAlias)
        {
            return licenseDemandClassBaseAlias + ".Software.EntitlementPeriod IS NULL \r\n" +
                   "                        OR " + licenseDemandClassBaseAlias + ".CreateDate IS NULL \r\n" +
                   "                        OR DATEDIFF(day, " + licenseDemandClassBaseAlias + ".CreateDate, getdate()) >= " + licenseDemandClassBaseAlias + ".Software.EntitlementPeriod";
        }

        /// <summary>
        /// This parameterless overload does not consult ConfigHelper.EnableLongRunningPocesses; it
        /// only takes the mutex and runs the parameterless process.
        /// </summary>
        public void RemoveInvalidDemands()
        {
            using (var mutex = new Mutex(false, RemoveLockName))
            {
                var hasHandle = TryEnterMutex(mutex);

                if (hasHandle)
                {
                    try
                    {
                        RemoveInvalidDemandsProcess();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError($"Exception occurred: {ex}");
                    }

                    mutex.ReleaseMutex();
                }
                else
                {
                    LogHelper.LogInfo($"Remove Demand Processor: Unable to activate process. Another process is already in progress ({RemoveLockName}).");
                }
            }
        }

        /// <summary>
        /// Same pattern as the other entry points, but the release is in a finally block.
        /// </summary>
        public void CreateDemands()
        {
            using (var mutex = new Mutex(false, CreateLockName))
            {
                var hasHandle = TryEnterMutex(mutex);

                if (hasHandle)
                {
                    try
                    {
                        CreateDemandsProcess();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError($"Exception occurred: {ex}");
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    LogHelper.LogInfo($"Create Demand Processor: Unable to activate process. Another process is already in progress ({CreateLockName}).");
                }
            }
        }

        /// <summary>
        /// WaitOne(0, false) returns immediately: true if this thread now owns the mutex, false if
        /// another holder has it.
        /// </summary>
        private static bool TryEnterMutex(Mutex mutex)
        {
            var hasHandle = false;

            try
            {
                hasHandle = mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // AbandonedMutexException means the previous owner ended without releasing the
                // mutex; the wait still grants ownership to this thread, so the call counts as
                // acquired.
                hasHandle = true;
            }
            return hasHandle;
        }

        //demand entries that does not exexcute and does not need new creation when:
        //software - environment related and environment does not exists
        //computer - that depends on powerstate and computer is not switched on
        public static readonly string ExcludingCondition = @"(
			EXISTS (SELECT ''
			FROM [SchemaRelation-SPSEnvironmentClassBase2SPSSoftwareClassBase] additional_env2soft
			INNER JOIN SPSEnvironmentClassBase additional_env ON additional_env.ID = additional_env2soft.[SoftwareProducts] 
			INNER JOIN SPSSoftwareClassBase additional_soft ON additional_soft.ID = additional_env2soft.[Environments]
			LEFT JOIN SPSAssetClassBase additional_asset ON additional_asset.Environment = additional_env.ID 
			LEFT JOIN SPSUserClassBase additional_user ON additional_user.Environment = additional_env.ID 
			WHERE  
			additional_soft.[Expression-ObjectID] = {0} AND
			(additional_user.[Expression-ObjectID] = {1} OR additional_asset.[Expression-ObjectID] = {1})
			) OR 
			EXISTS (SELECT ''
			FROM SPSComputerClassBase c
			INNER JOIN SPSComputerPickupRole r ON r.Value = c.ComputerRole
			INNER JOIN SPSComputerPowerStatePickup p ON p.Value = c.PowerState
			WHERE c.[Expression-ObjectID] = {1} AND r.DependsOnPowerStatus = 1 AND p.Active = 0
			))";

        /// <summary>
        /// The SQL environment branch on its own. It uses explicit joins through the
        /// environment-to-software relation table, with left joins so that a match on either the
        /// user or the asset suffices.
        /// </summary>
        private const string EnvironmentExistsCondition = @"
			EXISTS (SELECT ''
			FROM [SchemaRelation-SPSEnvironmentClassBase2SPSSoftwareClassBase] additional_env2soft
			INNER JOIN SPSEnvironmentClassBase additional_env ON additional_env.ID = additional_env2soft.[SoftwareProducts] 
			INNER JOIN SPSSoftwareClassBase additional_soft ON additional_soft.ID = additional_env2soft.[Environments]
			LEFT JOIN SPSAssetClassBase additional_asset ON additional_asset.Environment = additional_env.ID 
			LEFT JOIN SPSUserClassBase additional_user ON additional_user.Environment = additional_env.ID 
			WHERE  
			additional_soft.[Expression-ObjectID] = {0} AND
			(additional_user.[Expression-ObjectID] = {1} OR additional_asset.[Expression-ObjectID] = {1})
			)";
        /// <summary>
        /// The SQL power-state branch on its own. It references only {1}, so it holds for a
        /// computer whose role depends on power status and whose power state is marked inactive.
        /// </summary>
        private const string PowerStateCondition = @"
			EXISTS (SELECT ''
			FROM SPSComputerClassBase c
			INNER JOIN SPSComputerPickupRole r ON r.Value = c.ComputerRole
			INNER JOIN SPSComputerPowerStatePickup p ON p.Value = c.PowerState
			WHERE c.[Expression-ObjectID] = {1} AND r.DependsOnPowerStatus = 1 AND p.Active = 0
			)";


        /// <summary>
        /// ASQL counterpart of ExcludingCondition with the same placeholders. It uses relation
        /// navigation such as env.SoftwareProducts and c.ComputerRole instead of explicit joins.
        /// </summary>
        public static readonly string ExcludingConditionAsql = @"( 
			EXISTS(SUBQUERY(SPSEnvironmentClassBase  as env, env.ID, 
							env.SoftwareProducts.[Expression-ObjectID] = {0}
							AND (env.Users.[Expression-ObjectID] = {1} OR env.Assets.[Expression-ObjectID] = {1}) )) OR  
			EXISTS(SUBQUERY(SPSComputerClassBase as c, c.ID, c.[Expression-ObjectID] = {1} AND c.ComputerRole.DependsOnPowerStatus = 1 AND c.PowerState.Active = 0)))";

        /// <summary>
        /// Template filled by GetEnvironmentExistsConditionAsql with software in {0} and target in
        /// {1}.
        /// </summary>
        private const string EnvironmentExistsConditionAsql = @" 
			EXISTS(SUBQUERY(SPSEnvironmentClassBase  as env, env.ID, 
							env.SoftwareProducts.[Expression-ObjectID] = {0}
							AND (env.Users.[Expression-ObjectID] = {1} OR env.Assets.[Expression-ObjectID] = {1}) ))";

        /// <summary>
        /// Template filled by GetPowerStateConditionAsql; only {1} appears in it.
        /// </summary>
        private const string PowerStateConditionAsql = @" 
			EXISTS(SUBQUERY(SPSComputerClassBase as c, c.ID, c.[Expression-ObjectID] = {1} AND c.ComputerRole.DependsOnPowerStatus = 1 AND c.PowerState.Active = 0))";

        #endregion
    }
}
