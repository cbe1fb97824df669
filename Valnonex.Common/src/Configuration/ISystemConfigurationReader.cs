/*
 * Adds typed getters, writes and removal to the base reader contract. When no default is passed,
 * GetInt uses -1, GetBoolean uses false and GetString uses null.
 */
using System.Collections.Generic;

namespace Valnonex.Common.Configuration
{
    public interface ISystemConfigurationReader : IConfigurationDataLayerReader
    {
        string GetString(string key, string defaultValue = null);
        bool GetBoolean(string key, bool defaultValue = false);
        IEnumerable<SPSConfigurationItem> GetAll();
        int GetInt(string key, int defaultValue = -1);
        void SetString(string key, string value);
        bool Remove(string key);
    }
}
