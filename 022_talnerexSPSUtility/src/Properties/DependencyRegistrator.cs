using talnerex.SPS.DatabaseFileStorage;
using Valnonex.Hosting.Contracts;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.Utility.Properties
{
    /// <summary>
    /// Registers the utility services in the host's container: the attachment file store.
    /// </summary>
    public sealed class DependencyRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterSingletonType<IStorageService, FileSystemStorageService>(false);
        }
    }
}
