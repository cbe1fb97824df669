/*
 * Engine contract: Start it, reach the shared reader factory, and observe global and system change
 * events.
 */
using System;

namespace Valnonex.Common.Configuration
{
    public interface ISPSConfigurationEngine
    {
        event EventHandler OnGlobalConfigurationChanged;
        event EventHandler OnSystemConfigurationChanged;

        ConfigurationDataLayerFactory Factory { get; }
        void Start();
    }
}
