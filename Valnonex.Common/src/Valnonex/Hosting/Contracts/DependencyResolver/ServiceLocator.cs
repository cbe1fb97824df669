using Unity;

namespace Valnonex.Hosting.Contracts.DependencyResolver
{
    /// <summary>
    /// Service locator over ContainerFactory's container. GetInstance throws when the type cannot
    /// be resolved.
    /// </summary>
    public sealed class ServiceLocator
    {
        private readonly IUnityContainer _container;

        private ServiceLocator(IUnityContainer container) => _container = container;

        public static ServiceLocator Current { get; } = new ServiceLocator(ContainerFactory.Default.Unity);

        public T GetInstance<T>() => _container.Resolve<T>();

        /// <summary>
        /// Resolves the registration made under this name only.
        /// </summary>
        public T GetInstance<T>(string key) => _container.Resolve<T>(key);
    }
}
