/*
 * Acts as a null-object IConfigurationProvider: every lookup returns the caller's default or null,
 * and IsInitialized is false. ConfigurationProviderResolver hands it out when no real provider
 * loads.
 */
using System;
using System.Configuration;

namespace Valnonex.Common.Configuration
{
    public class EmptyConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// The no-op handler keeps the event's delegate non-null even when nothing has subscribed.
        /// </summary>
        public event EventHandler OnSystemConfigurationChanged = new EventHandler((sender, args) => { });

        public ConfigurationSection GetSection(string name)
        {
            return null;
        }

        public T GetConfigValue<T>(string sectionName, string propertyName, T defaultValue = default(T))
        {
            return defaultValue;
        }

        public bool IsInitialized => false;
        public string ApplicationBasePath => null;

        public bool GetBoolean(string key, bool defaultVal)
        {
            return defaultVal;
        }

        public int GetInt(string key, int defaultVal)
        {
            return defaultVal;
        }

        public string this[string key] => null;
    }
}
