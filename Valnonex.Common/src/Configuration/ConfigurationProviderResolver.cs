/*
 * Resolves two configuration providers and caches each in a static field, trying fallbacks when a
 * resolution step throws. Both getters share LockObj and check the field again inside the lock, so
 * concurrent first reads resolve only once. The general provider can end up null. The data-layer
 * provider falls back as far as an EmptyConfigurationProvider.
 */
using System;

namespace Valnonex.Common.Configuration
{
    public static class ConfigurationProviderResolver
    {
        private static IConfigurationProvider _configurationProvider;

        public static IConfigurationProvider ConfigurationProvider
        {
            get
            {
                // This is the fast path without the lock. Only a non-null provider short-circuits
                // here, so a null result is retried on the next read.
                if (_configurationProvider != null)
                {
                    return _configurationProvider;
                }

                try
                {
                    lock (LockObj)
                    {
                        if (_configurationProvider == null)
                        {
                            try
                            {
                                _configurationProvider =
                                    Hosting.Contracts.DependencyResolver.ServiceLocator.Current
                                        .GetInstance<IConfigurationProvider>();
                            }
                            catch(Exception)
                            {
                                // Runs when the service locator throws and loads the provider by
                                // assembly name and type name instead.
                                _configurationProvider =
                                    DynamicInstanceProvider.Load<IConfigurationProvider>(
                                        "talnerex.SPS.Config",
                                        "talnerex.SPS.Config.DefaultConfigurationProvider");
                            }
                        }
                    }
                }
                catch
                {
                    // Reached if the fallback load throws. The getter then returns null instead of
                    // passing the exception on.
                    _configurationProvider = null;
                }

                return _configurationProvider;
            }
        }

        private static IConfigurationProvider _configurationProviderDataLayer;

        public static IConfigurationProvider ConfigurationProviderDataLayer
        {
            get
            {
                if (_configurationProviderDataLayer != null)
                {
                    return _configurationProviderDataLayer;
                }

                try
                {
                    TrySetupDataLayerProvider();
                }
                catch
                {
                    // Any exception escaping setup leaves the caller with an empty provider whose
                    // getters return the supplied defaults.
                    _configurationProviderDataLayer = new EmptyConfigurationProvider();
                }

                return _configurationProviderDataLayer;
            }
        }

        private static readonly object LockObj = new object();

        private static void TrySetupDataLayerProvider()
        {
            lock (LockObj)
            {
                if (_configurationProviderDataLayer == null)
                {
                    try
                    {
                        // Asks the locator for the IConfigurationProvider registered under this
                        // name.
                        _configurationProviderDataLayer =
                            Hosting.Contracts.DependencyResolver.ServiceLocator.Current
                                .GetInstance<IConfigurationProvider>("talnerex.sps.datalayer.dll.config");
                    }
                    catch(Exception)
                    {
                        try
                        {
                            // The second fallback is a ConfigFileWatched built from the executing
                            // assembly, which is the one containing this code.
                            _configurationProviderDataLayer =
                                new ConfigFileWatched(System.Reflection.Assembly.GetExecutingAssembly());
                        }
                        catch
                        {
                            _configurationProviderDataLayer = new EmptyConfigurationProvider();
                        }
                    }
                }
            }
        }
    }
}
