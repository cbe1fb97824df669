/*
 * Gives read access to configuration: typed section values, key lookups with caller defaults, an
 * initialized flag, a base path and a change event. EmptyConfigurationProvider is the no-op
 * implementation.
 */
using System;
using System.Collections.Concurrent;

namespace Valnonex.Common
{
    public interface IConfigurationProvider
    {
        event EventHandler OnSystemConfigurationChanged;

        T GetConfigValue<T>(string sectionName, string propertyName, T defaultValue = default);

        bool IsInitialized { get; }

        string ApplicationBasePath { get;  }

        bool GetBoolean(string key, bool defaultVal);

        int GetInt(string key, int defaultVal);

        string this[string key] { get; }
    }
}
