using System;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>
    /// Runs activity calls on services taken from the host's container. The Rest variants run the
    /// call in the system data context (unrestricted by the user's rights) when the container has
    /// a data provider.
    /// </summary>
    public class ServiceExecutor
    {
        private readonly IDependencyResolver _resolver;

        public ServiceExecutor(IDependencyResolver resolver)
        {
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }
            _resolver = resolver;
        }

        public T Get<T>() where T : class
        {
            return _resolver.Get<T>();
        }

        public void Execute<T>(Action<T> action) where T : class
        {
            action(Get<T>());
        }

        public TResult Execute<T, TResult>(Func<T, TResult> action) where T : class
        {
            return action(Get<T>());
        }

        public void ExecuteRest<T>(Action<T> action) where T : class
        {
            using (EnterSystemContext())
            {
                action(Get<T>());
            }
        }

        public TResult ExecuteRest<T, TResult>(Func<T, TResult> action) where T : class
        {
            using (EnterSystemContext())
            {
                return action(Get<T>());
            }
        }

        private IDisposable EnterSystemContext()
        {
            IDbProvider dbProvider = _resolver.TryGet<IDbProvider>();
            return dbProvider == null ? null : dbProvider.SetSystemDataContext();
        }
    }
}
