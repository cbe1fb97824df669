using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using IKBArticleService = talnerex.SPS.Contracts.ServiceManager.ServiceContracts.IKBArticleService;

namespace talnerex.ServiceManager.Client
{
    /// <summary>
    /// The service desk services the portal pages call, resolved from the container that the service
    /// desk module registers them in.
    /// </summary>
    public static class SVMServiceContainer
    {
        public static ISvmIncidentService GetIncidentService()
        {
            return ContainerFactory.Resolver.Get<ISvmIncidentService>();
        }

        public static IKBArticleService GetKBArticleService()
        {
            return ContainerFactory.Resolver.Get<IKBArticleService>();
        }
    }
}
