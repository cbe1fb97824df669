using System;
using System.Collections.Generic;
using Valnonex.Contracts.Platform.Maintenance;

namespace Valnonex.Contracts.Platform
{
    /// <summary>
    /// Produces logs for all Valnonex services
    /// </summary>
    public interface ILogExportFactory
    {
        /// <summary>
        /// The configuration source used to locate log files. It is settable, so it must be
        /// assigned before any of the Get methods are called.
        /// </summary>
        IConfigurationProvider ConfigurationProvider { get; set; }

        /// <summary>
        /// Get console log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetConsoleLog();

        /// <summary>
        /// Get host common log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetHostCommonLog();

        /// <summary>
        /// Get host common x86 log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetHostCommonX86Log();

        /// <summary>
        /// Get service repository log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetServiceRepositoryLog();

        /// <summary>
        /// Get host scheduler log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetHostSchedulerLog();

        /// <summary>
        /// Get security log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetSecurityLog();

        /// <summary>
        /// Get setup wizard log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetSetupWizardLog();

        /// <summary>
        /// Get worker log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetWorkerLog();

        /// <summary>
        /// Get web installer log.
        /// </summary>
        /// <returns>Log info.</returns>
        LogInfo GetWebInstallerLog();

        /// <summary>
        /// Get log by it`s name
        /// </summary>
        /// <param name="name">Name of log.</param>
        /// <returns>log info.</returns>
        /// <remarks>This method should always try to return the log required. Otherwise the log reader, will loose it`s configuration ability and always read the default log.</remarks>
        LogInfo GetLog(string name);

        /// <summary>
        /// Get logs by type.
        /// </summary>
        /// <param name="knownLogs">One or multiple log types.</param>
        /// <returns>Log info.</returns>
        IEnumerable<LogInfo> GetLogs(KnownLog knownLogs);

        /// <summary>
        /// Get all logs.
        /// </summary>
        /// <returns>Log info.</returns>
        IEnumerable<LogInfo> GetAll();
    }

    /// <summary>
    /// Known configuration types.
    /// </summary>
    [Flags]
    public enum KnownConfiguration
    {
        /// <summary>
        /// None of the configurations.
        /// </summary>
        None = 0,

        /// <summary>
        /// Get global configuration.
        /// </summary>
        GlobalConfiguration = 1,

        /// <summary>
        /// Get web configuration.
        /// </summary>
        WebConfiguration = 2,

        /// <summary>
        /// Get application configuration.
        /// </summary>
        ApplicationConfiguration = 4,

        /// <summary>
        /// Get service repository configuration.
        /// </summary>
        ServiceRepositoryConfiguration = 8,

        /// <summary>
        /// Get installed packages configuration.
        /// </summary>
        InstalledPackages = 16,

        /// <summary>
        /// Get all configurations.
        /// </summary>
        All = 2047
    }

    /// <summary>
    /// Known log types.
    /// </summary>
    [Flags]
    public enum KnownLog
    {
        /// <summary>
        /// None of the logs.
        /// </summary>
        None = 0,

        /// <summary>
        /// Get console log.
        /// </summary>
        Console = 1,

        /// <summary>
        /// Get host common log
        /// </summary>
        HostCommon = 2,

        /// <summary>
        /// Get host common x86 log.
        /// </summary>
        HostCommonX86 = 4,

        /// <summary>
        /// Get host scheduler log.
        /// </summary>
        HostScheduler = 8,

        /// <summary>
        /// Get service repository log.
        /// </summary>
        ServiceRepository = 16,

        /// <summary>
        /// Get setup wizard log.
        /// </summary>
        SetupWizard = 32,

        /// <summary>
        /// Get worker log.
        /// </summary>
        Worker = 64,
        /// <summary>
        /// Get security log. Each member is a distinct power of two, so members can be combined,
        /// for example Console | Worker is 65. A new log must take the next free bit, 512. All is
        /// 2047 (the eleven lowest bits), so it already covers bits 512 and 1024. Any log added
        /// beyond bit 1024 would need All to be widened as well.
        /// </summary>
        Security = 128,

        /// <summary>
        /// Get web installer log.
        /// </summary>
        WebInstaller = 256,

        /// <summary>
        /// Get all logs.
        /// </summary>
        All = 2047
    }
}
