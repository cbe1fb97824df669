using System;
using Valnonex.Hosting.Contracts.DependencyResolver;

namespace Valnonex.Services.Client
{
    /// <summary>
    /// Calls a service contract in process: the component registered for it in the dependency
    /// container (by the modules' registrators) instead of a channel as GenericServiceFactory does.
    /// (Stands in the web UI, its only user, since Valnonex.Contracts.Platform has no container.)
    /// </summary>
    public static class GenericComponentFactory
    {
        public static void Execute<TService>(Action<TService> action)
        {
            action(ServiceLocator.Current.GetInstance<TService>());
        }
    }
}
