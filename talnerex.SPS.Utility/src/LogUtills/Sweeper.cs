/*
 * Runs the log sweep as an engine task. Activate reads the lifetime in days from settings,
 * defaulting to 120, builds a LogFilesAndFoldersSweeper for the application's Logs folder and runs
 * it.
 */
using System;
using System.IO;
using log4net;
using talnerex.SPS.Config;
using talnerex.SPS.Engines;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.Utility.LogUtills
{
    public class Sweeper : EngineWorker
    {
        private readonly ILog _logger = LoggerManager.GetLogger();

        /// <summary>
        /// activationParms is not read. The sweeper logs its own errors during Sweep, so these
        /// catches mainly report construction failures, such as ArgumentException for a missing
        /// Logs folder. Each is logged as a warning and none is rethrown.
        /// </summary>
        public override void Activate(DTO activationParms)
        {
            try
            {
                _logger.Debug(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"));
                
                var sweeper =
                   new LogFilesAndFoldersSweeper(
                       TimeSpan.FromDays(Provider.Settings.GetInt(
                           "talnerex.SPS.LogSweeper-logFilesLifeTime", 120)));
                sweeper.Sweep();
            }
            catch (ArgumentException e)
            {
                _logger.Warn("LogSweeper was initialized with invalid parameters.", e);
            }
            catch (IOException e)
            {
                _logger.Warn("An exception occurred while perfoming IO operations.", e);
            }
            catch (Exception e)
            {
                _logger.Warn("Unknown exception occurs while perfoming sweep out of log files.", e);
            }
        }
    }
}
