using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.BizLogic.Components;
using Valnonex.DataLayer.Common;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Workflows;
using Valnonex.Portal.BizLayer.Services;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Services;
using CatalogService = talnerex.Portal.BizLayer.Services.CatalogService;
using Valnonex.Services.Workflow;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using ICatalogOrderService = Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogOrderService;

namespace talnerex.Portal.BizLayer.Properties
{
    /// <summary>
    /// Dependency registrator class
    /// </summary>
    public sealed class DependencyRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        #region IDependencyRegistrator Members

        /// <summary>
        /// Method to perform registrations of container components
        /// </summary>
        /// <param name="container">DI container</param>
        /// <param name="resolver">Dependency resolver instance</param>
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            // Catalog Order Service
            container.RegisterType<ICatalogOrderService, CatalogOrderService>(false);
            // The shopping cart and order services that the portal pages call through the service factories
            container.RegisterType<ICatalogShoppingCartService, CatalogShoppingCartService>(false);
            container.RegisterType<ICatalogOrderRestService, CatalogOrderRestService>(false);

            // Catalog Service
            container.RegisterType<Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogService, Valnonex.Portal.BizLayer.Services.CatalogService>(false);
            // The portal ICatalogService maps to the local CatalogService through the alias, while
            // the line above maps the catalog contract of the same name to the other
            // implementation.
            container.RegisterType<talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogService, CatalogService>(false);

            // Order Service
            container.RegisterType<ISelfServiceOrder, OrderService>(false);

            // Shopping cart and approval decisions, which the portal pages take through PortalServices
            container.RegisterType<IShoppingCart, ShoppingCartService>(false);
            container.RegisterType<IApprovalWorkflow, ApprovalWorkflowService>(false);
            container.RegisterType<IPortalProvisioningService, PortalProvisioningService>(false);

            // Starts and resumes the approval and provisioning workflows
            container.RegisterType<talnerex.SPS.Engines.Workers.WorkflowEngine.IWorkflowEngine, talnerex.SPS.Engines.Workers.WorkflowEngine.WorkflowHostEngine>(false);

            // Demand Detect Service
            container.RegisterType<IServiceBooking, DetectDemandService>(false);

            container.RegisterType<IServiceCatalogCategory, ServiceCategory>(false);
            container.RegisterType<IServiceCatalogPortfolio, Portfolio>(false);

            // The factory is registered as a singleton, so every resolve shares one instance,
            // while the other types here are registered with RegisterType.
            container.RegisterSingletonType<IWorkflowInstanceFactory, WorkflowInstanceFactory>(false);

            // The workflow host's bookmark, process, tracking and instance control services (a stand-in
            // here) and the mobile device management connector (a stand-in here)
            container.RegisterType<Valnonex.ServiceRepository.Contracts.Components.IWorkflowBookmark, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<IWorkflowBookmarkService, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<Valnonex.Workflows.Contracts.Process.IWorkflowProcessManager, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<IProcessTrackingService, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<IWorkflowInstanceService, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<talnerex.SPS.Contracts.AssetManager.IMobileService, talnerex.SPS.Contracts.AssetManager.MobileServiceStandIn>(false);

            // The object store and schema and data readers of the data layer, which the activities of the
            // portal's workflows resolve
            container.RegisterType<Valnonex.ServiceRepository.Contracts.Components.IDbProvider, Valnonex.Persistence.Contracts.DbProvider>(false);
            container.RegisterType<Valnonex.Contracts.Platform.Data.ISchemaReaderProvider, talnerex.SPS.DataLayer.SchemaReaderProvider>(false);
            container.RegisterType<Valnonex.Contracts.Platform.Data.IDataReaderProvider, talnerex.SPS.DataLayer.DataReaderProvider>(false);

            // Module config is loaded last, after the code registrations above.
            LoadModuleConfig(container, "Properties.module.config");
        }

        #endregion
    }
}
