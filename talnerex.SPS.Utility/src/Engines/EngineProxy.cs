using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Hosting.Contracts;

namespace talnerex.SPS.Engines
{
    /// <summary>
    /// In-process access to the workers of the registered engine controllers by service interface.
    /// </summary>
    public static class EngineProxy
    {
        private static readonly List<EngineController> Controllers = new List<EngineController>();

        public static void Register(EngineController controller)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));
            lock (Controllers)
            {
                Controllers.Add(controller);
            }
        }

        /// <summary>
        /// The worker of the first registered controller whose worker implements <paramref name="serviceType"/>;
        /// where no engine serves the type, the component the container holds for it.
        /// </summary>
        public static object GetWorker(Type serviceType)
        {
            EngineController controller;
            lock (Controllers)
            {
                controller = Controllers.FirstOrDefault(c => serviceType.IsAssignableFrom(c.HostedWorkerType));
            }
            if (controller != null)
                return controller.GetWorker();
            if (!ContainerFactory.IsRegistered(serviceType))
                throw new InvalidOperationException("No engine or component is registered for " + serviceType.FullName + ".");
            return ContainerFactory.Resolver.Get(serviceType);
        }
    }
}
