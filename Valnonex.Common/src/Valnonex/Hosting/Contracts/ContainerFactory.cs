using System;
using System.Collections.Generic;
using System.Reflection;
using Valnonex.Common.Collections;

namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// The process-wide container. The host runs each module's IDependencyRegistrator through
    /// Register; ServiceLocator.Current resolves from the same container.
    /// </summary>
    public static class ContainerFactory
    {
        internal static readonly UnityDependencyContainer Default = CreateDefault();

        public static IDependencyContainer Container => Default;

        public static IDependencyResolver Resolver => Default;

        public static void Register(IDependencyRegistrator registrator) => registrator.Register(Default, Default);

        /// <summary>
        /// A module has registered a component for the contract.
        /// </summary>
        public static bool IsRegistered(Type contract) => Default.Unity.IsRegistered(contract, null);

        /// <summary>
        /// Runs the module registrator (&lt;assembly&gt;.Properties.DependencyRegistrator) of each given
        /// assembly that has one, as the host does at its start.
        /// </summary>
        public static void RegisterModules(IEnumerable<Assembly> assemblies)
        {
            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(assembly.GetName().Name + ".Properties.DependencyRegistrator", false);
                if (type != null && typeof(IDependencyRegistrator).IsAssignableFrom(type))
                    Register((IDependencyRegistrator)Activator.CreateInstance(type));
            }
        }

        private static UnityDependencyContainer CreateDefault()
        {
            var container = new UnityDependencyContainer();
            // The in-process cache, so CacheDefault and the caches of the data and portal layers
            // work without a host registration; a module may replace it.
            container.RegisterSingletonType<ICacheProvider, CacheProvider>();
            return container;
        }
    }
}
