/*
 * Setup directives for a package: flags for maintenance mode and restarts, script file lists as
 * strings, and a list of inline scripts that GetScripts filters by script type and by installation
 * phase.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Contracts.Common.ConfigurationProject
{
    public class PackageSetupDirectives
    {
        public bool MaintenanceMode { get; set; }

        public bool RecycleWebApplication { get; set; }

        public bool RestartM42WindowsServices { get; set; }

        public string InstallationSQLFiles { get; set; }

        public string UninstallationSQLFiles { get; set; }

        public string InstallationPSFiles { get; set; }

        public string UninstallationPSFiles { get; set; }

        public List<SetupDirectiveScriptInfo> Scripts { get; set; } = new List<SetupDirectiveScriptInfo>();

        /// <summary>
        /// Gets the scripts that match type and installation type declared scripts.
        /// </summary>
        /// <param name="scriptType">Type of the script.</param>
        /// <param name="scriptInstallationType">Type of the script installation.</param>
        public IEnumerable<SetupDirectiveScriptInfo> GetScripts(SetupDirectiveScriptTypes scriptType, SetupDirectiveScriptInstallationTypes scriptInstallationType)
        {
            // A null or empty list yields nothing. The sequence is lazy, so this check runs on the
            // first enumeration, not when GetScripts is called.
            if (Scripts == null || !Scripts.Any())
            {
                yield break;
            }

            foreach (var script in Scripts)
            {
                // Skips scripts whose Content is null, empty or whitespace, then compares the
                // stored ints with the enum values. For example, Sql with PreInstallation matches
                // ScriptType 1 and ScriptInstallationType 1.
                if (!string.IsNullOrWhiteSpace(script.Content)
                    && script.ScriptType == (int)scriptType
                    && script.ScriptInstallationType == (int)scriptInstallationType)
                {
                    yield return script;
                }
            }
        }
    }
}
