using System;
using System.Diagnostics;
using System.Reflection;

namespace Valnonex.Common
{
    [DebuggerNonUserCode()]
    public class DynamicInstanceProvider
    {
        /// <summary>
        /// Tries to get the instance of a module's implementation
        /// </summary>
        /// <typeparam name="TInterface">Type of the interface</typeparam>
        /// <param name="sAssemblyName">E.g: Valnonex.T4DataService</param>
        /// <param name="typeName">E.g: Valnonex.RemoteData.T4DataService</param>
        /// <returns>Returns an instance of the interface or null if no instance could be created.</returns>
        public static TInterface Load<TInterface>(string sAssemblyName, string typeName)
            where TInterface : class
        {
            // Culture is fixed to neutral so only the neutral assembly is loaded.
            var assemblyName = new AssemblyName(sAssemblyName + ", Culture=neutral");
            try
            {
                var assembly = Assembly.Load(assemblyName);
                
                // The type must expose a static property named Instance; a missing assembly, type
                // or property gives null.
                object instance = assembly?.GetType(typeName)?.GetProperty("Instance")?.GetValue(null, null);
                // An instance that does not implement TInterface also gives null.
                return instance as TInterface;
            }
            catch (Exception)
            {
                // Any load or reflection failure is swallowed and reported as null.
                return default(TInterface);
            }
        }
    }
}
