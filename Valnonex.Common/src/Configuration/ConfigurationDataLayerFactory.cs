/*
 * Keeps one configuration reader per reader type in a process-wide registry. A reader is reloaded
 * whenever it is fetched while not yet initialized. The Get*Readers methods filter the stored
 * readers by the interface each one implements, so a reader implementing both appears in both
 * lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Valnonex.Common.Configuration
{
    public class ConfigurationDataLayerFactory : IConfigurationDataLayerFactory
    {
        private readonly ConcurrentDictionary<Type, IConfigurationDataLayerReader> _readers = new ConcurrentDictionary<Type, IConfigurationDataLayerReader>();

        public IEnumerable<IGlobalConfigurationReader> GetGlobalConfigurationReaders() => _readers.Values.OfType<IGlobalConfigurationReader>();

        public IEnumerable<ISystemConfigurationReader> GetSystemConfigurationReaders() => _readers.Values.OfType<ISystemConfigurationReader>();

        private static ConfigurationDataLayerFactory _instance;

        public static ConfigurationDataLayerFactory Instance => _instance ?? (_instance = new ConfigurationDataLayerFactory());

        private ConfigurationDataLayerFactory()
        {
        }

        public T GetOrAdd<T>(T reader) where T : IConfigurationDataLayerReader
        {
            if (reader == null || string.IsNullOrEmpty(reader.ClassName))
            {
                throw new ArgumentException(nameof(reader));
            }

            // The key is the compile-time T, not the reader's runtime type. A second GetOrAdd<T>
            // with a different reader returns the first one stored and drops the new one.
            var storedReader = _readers.GetOrAdd(typeof(T), reader);

            // Runs on every call while IsInitialized stays false, not just on the first.
            if (!storedReader.IsInitialized)
            {
                storedReader.Reload();
            }

            return (T) storedReader;
        }
    }
}
