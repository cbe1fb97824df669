/*
 * Supplies IConfigurationProvider values by reading the global configuration singleton on each
 * property access, so changes there are seen immediately.
 */
using Valnonex.Contracts.Platform;

namespace talnerex.SPS.Utility
{
    public class AppGlobalConfigurationProvider : IConfigurationProvider
    {
        public string ApplicationBasePath { get { return GlobalConfiguration.GlobalConfigurationProvider.Instance.SystemSettings.ApplicationBasePath; } }

        public string ApplicationBinFolder { get { return GlobalConfiguration.GlobalConfigurationProvider.Instance.SystemSettings.ApplicationBinFolder; } }

        /// <summary>
        /// Unlike the two paths, this value is looked up by a named system setting key.
        /// </summary>
        public string DbConnectionString { get { return GlobalConfiguration.GlobalConfigurationProvider.Instance.SystemSettings[@"talnerex.SPS.DataLayer-databaseConnectString"]; } }
    }
}
