using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using Valnonex.Hosting.Contracts;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.Utility.Properties
{
    /// <summary>
    /// Registers the utility services in the host's container: the attachment file store;
    /// and hands the history engine to EngineProxy (the history views get it there).
    /// </summary>
    public sealed class DependencyRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterSingletonType<IStorageService, FileSystemStorageService>(false);
            EngineProxy.Register(new HistoryController());
        }
    }
}
