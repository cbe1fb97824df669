/*
 * Contract of ConfigurationDataLayerFactory: register or fetch one reader per type, and list the
 * stored global and system readers.
 */
using System.Collections.Generic;

namespace Valnonex.Common.Configuration
{
    public interface IConfigurationDataLayerFactory
    {
        T GetOrAdd<T>(T reader) where T : IConfigurationDataLayerReader;
        IEnumerable<IGlobalConfigurationReader> GetGlobalConfigurationReaders();
        IEnumerable<ISystemConfigurationReader> GetSystemConfigurationReaders();
    }
}
