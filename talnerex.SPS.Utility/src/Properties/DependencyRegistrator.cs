using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using Valnonex.Hosting.Contracts;
using Valnonex.Services.Client;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.Utility.Properties
{
    /// <summary>
    /// Registers the utility services in the host's container: the attachment file store, the
    /// compliance rule event service;
    /// and hands the history engine to EngineProxy (the history views get it there), and the
    /// container to the service factories, whose calls go to the components registered for the
    /// contracts in process.
    /// </summary>
    public sealed class DependencyRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterSingletonType<IStorageService, FileSystemStorageService>(false);
            // The compliance rule engine's event service (a stand-in here)
            container.RegisterType<talnerex.SPS.Contracts.ComplianceRules.IComplianceRuleEventService, talnerex.SPS.Contracts.ComplianceRules.ComplianceRuleEventServiceStandIn>(false);
            EngineProxy.Register(new HistoryController());
            GenericServiceFactory.ComponentLookup = contract => ContainerFactory.IsRegistered(contract) ? resolver.Get(contract) : null;
        }
    }
}
