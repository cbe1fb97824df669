/*
 * Exposes data-layer settings as typed properties grouped by section: general profiling, query
 * optimization and threshold profiling, each value queried from a configuration provider on every
 * property access. The static manager builds each of those three groups once, on first access, and
 * caches it in a static field. The archiving group is instead built anew on every access, with a
 * getter that resolves the base schema manager only when a value is read. Each property passes its
 * section, key and default to the provider, and yields that same default when no provider is
 * present.
 */
using talnerex.SPS.DataLayer.Schema.Internal;
using Valnonex.Common;
using Valnonex.Common.Configuration;

namespace talnerex.SPS.DataLayer.Configuration
{
    internal class DataLayerConfigurationManager
    {
        /// <summary>
        /// Filled by the matching property on first access and then reused; the ?? assignment takes
        /// no lock, so threads racing the first access may each build an instance, and the last
        /// assignment is the one kept.
        /// </summary>
        private static GeneralProfilingConfiguration _generalProfilingConfiguration;
        private static QueryOptimizationConfiguration _queryOptimizationConfiguration;
        private static ThresholdProfilingConfiguration _thresholdProfilingConfiguration;

        /// <summary>
        /// Private because every member is static, so the class is never instantiated.
        /// </summary>
        private DataLayerConfigurationManager()
        {
        }

        /// <summary>
        /// Fetched from the resolver on each read, but the cached groups capture the provider once
        /// when they are created, so they do not see a provider the resolver returns later.
        /// </summary>
        private static Valnonex.Common.IConfigurationProvider ConfigurationProvider
        {
            get { return ConfigurationProviderResolver.ConfigurationProviderDataLayer; }
        }

        internal static ThresholdProfilingConfiguration ThresholdProfiling
        {
            get { return _thresholdProfilingConfiguration ?? (_thresholdProfilingConfiguration = new ThresholdProfilingConfiguration(ConfigurationProvider)); }
        }

        internal static GeneralProfilingConfiguration  GeneralProfiling
        {
            get { return _generalProfilingConfiguration ?? (_generalProfilingConfiguration = new GeneralProfilingConfiguration(ConfigurationProvider)); }
        }

        internal static QueryOptimizationConfiguration QueryOptimization
        {
            get { return _queryOptimizationConfiguration ?? (_queryOptimizationConfiguration = new QueryOptimizationConfiguration(ConfigurationProvider)); }
        }
        
        /// <summary>
        /// Deferring SPSDataEngine.Instance() inside the lambda means the engine is only touched
        /// when TransactionBatchSize is read, not when this property is read.
        /// </summary>
        internal static ArchivingConfiguration ArchivingConfiguration
        {
            get { return new ArchivingConfiguration(() => SPSDataEngine.Instance().BaseSchemaManager); }
        }
    }

    /// <summary>
    /// Every flag is false when the provider is null, and otherwise is whatever the provider
    /// returns for that key, with false passed as the default.
    /// </summary>
    internal class GeneralProfilingConfiguration
    {
        private readonly IConfigurationProvider _configurationProvider;

        public GeneralProfilingConfiguration(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public bool Enabled
        {
            get
            {
                // The && short-circuits, so the provider is never called when it is null.
                return(_configurationProvider!=null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "Enabled", false));
            }
        }

        public bool TransactionScope
        {
            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "TransactionScope", false));
            }
        }

        public bool ASQLQuery
        {

            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "ASQLQuery", false));
            }
        }

        public bool Update
        {

            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "Update", false));
            }

        }

        public bool Delete
        {

            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "Delete", false));
            }
        }

        public bool Stack
        {
            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "Stack", false));
            }
        }

        public bool SQLQuery
        {

            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "SQLQuery", false));
            }
        }

        public bool LogInternalQueries
        {
            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "LogInternalQueries", false));
            }
        }

        public bool FullLogStandardOperations
        {
            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "FullLogStandardOperations", false));
            }
        }

        public bool LogCommandOperations
        {
            get
            {
                return (_configurationProvider != null) && (_configurationProvider.GetConfigValue("GeneralProfiling", "LogCommandOperations", false));
            }
        }
    }

    internal class QueryOptimizationConfiguration
    {
        private readonly IConfigurationProvider _configurationProvider;

        public QueryOptimizationConfiguration(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        /// <summary>
        /// Provider default and null fallback are the same value, so the result is 50 whether the
        /// provider is missing or has no entry for the key.
        /// </summary>
        public int GuidListAutoParametrization
        {
            get
            {
                return _configurationProvider?.GetConfigValue("QueryOptimization", "GuidListAutoParametrization", 50) ?? 50;
            }
        }

        public int SchemaReaderLockTimeout
        {
            get
            {
                return _configurationProvider?.GetConfigValue("QueryOptimization", "SchemaReaderLockTimeout", 30) ?? 30;
            }
        }

        public int RecompileThreshold
        {
            get
            {
                return _configurationProvider?.GetConfigValue("QueryOptimization", "RecompileThreshold", 7) ?? 7;
            }
        }

        public bool DisableTempTableOptimization
        {
            get
            {
                return (_configurationProvider != null) && _configurationProvider.GetConfigValue("QueryOptimization", "DisableTempTableOptimization", false);
            }

        }

        public bool EnableRebuildStagingIndexes
        {
            get
            {
                return (_configurationProvider != null) && _configurationProvider.GetConfigValue("QueryOptimization", "EnableRebuildStagingIndexes", false);
            }

        }

    }

    /// <summary>
    /// Holds the threshold profiling switch and limit; Enabled defaults to false and Threshold to
    /// 5000 under the same null-provider rules as the other groups.
    /// </summary>
    internal class ThresholdProfilingConfiguration
    {
        private readonly IConfigurationProvider _configurationProvider;

        public ThresholdProfilingConfiguration(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public bool Enabled
        {
            get
            {
                return (_configurationProvider!=null) && (_configurationProvider.GetConfigValue("ThresholdProfiling", "Enabled", false));
            }
        }

        public long Threshold
        {
            get
            {
                return _configurationProvider?.GetConfigValue("ThresholdProfiling", "Threshold", 5000L) ?? 5000L;
            }
        }

        /// <summary>
        /// The factor 10000 equals TimeSpan.TicksPerMillisecond, so Threshold is scaled as
        /// milliseconds: the default 5000 gives 50,000,000 ticks, which is five seconds.
        /// </summary>
        public long ThresholdTicks => Threshold*10000;
    }
}
