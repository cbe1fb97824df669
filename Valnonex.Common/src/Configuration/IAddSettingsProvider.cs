/*
 * Has a single operation that adds a setting as a string key and string value.
 */
using System.Collections.Concurrent;

namespace Valnonex.Common.Configuration
{
    public interface IAddSettingsProvider
    {
        void Add(string key, string value);
    }
}
