/*
 * Registers this module's service implementations in the dependency container. It then registers
 * implementations for contracts owned by other modules, the licence provider instance and the
 * data-layer providers, and finally loads further registrations from the module config. The using
 * aliases at the top decide which of the like-named contract and implementation types each
 * unqualified name means.
 */
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceManager.BizLogic.Services;
using ICommonActivityService = talnerex.SPS.Contracts.ServiceManager.ServiceContracts.ICommonActivityService;
using TicketService = talnerex.ServiceManager.BizLogic.Services.TicketService;
using CommonActivityService = talnerex.ServiceManager.BizLogic.Services.CommonActivityService;
using SvmIncidentService = talnerex.ServiceManager.BizLogic.Services.IncidentService;

namespace talnerex.ServiceManager.BizLogic.Properties
{
    public sealed class DependencyRegistrator : DependencyRegistratorBase, IDependencyRegistrator
    {
        #region Methods

        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            // Unqualified names come from the imported Valnonex namespaces, unless an alias at the
            // top of the file redirects them to a talnerex type.
            container.RegisterType<IChangeService, ChangeService>();
            container.RegisterType<ITaskService, TaskService>();
            container.RegisterType<IIncidentService, IncidentService>();
            container.RegisterType<IAnnouncementService, AnnouncementService>();
            container.RegisterType<IKBArticleService, KBArticleService>();
            // TicketService here is the talnerex class, through the alias.
            container.RegisterType<ITicketService, TicketService>();
            // Resolved from the container by the activity components and the portal.
            container.RegisterType<IActivityService, ActivityService>();
            // ISvmIncidentService is served by the talnerex IncidentService through the
            // SvmIncidentService alias, while IIncidentService above gets the unaliased
            // IncidentService.
            container.RegisterType<ISvmIncidentService, SvmIncidentService>();
            // ICommonActivityService is the talnerex SPS contract, through the alias.
            container.RegisterType<ICommonActivityService, CommonActivityService>();
            // The talnerex SPS contracts for knowledge-base articles, tasks and changes share
            // short names with the ones registered above, so both sides are written out in full.
            container.RegisterType<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.IKBArticleService, talnerex.ServiceManager.BizLogic.Services.KBArticleService>();
            container.RegisterType<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.ITaskService, talnerex.ServiceManager.BizLogic.Services.TaskService>();
            container.RegisterType<talnerex.SPS.Contracts.ServiceManager.ServiceContracts.IChangeService, talnerex.ServiceManager.BizLogic.Services.ChangeService>();

            // The workflow host's bookmark, tracking and instance control services, the mobile device
            // management connector, the master data account service, the e-mail engine and the service
            // desk application's workspace and close-ticket services (stand-ins here); kept when
            // another module registered them first.
            container.RegisterType<Valnonex.ServiceRepository.Contracts.Components.IWorkflowBookmark, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            // These use the same workflow host type as the line before, so one implementation
            // answers four interfaces.
            container.RegisterType<Valnonex.ServiceRepository.Contracts.ServiceContracts.IProcessTrackingService, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<Valnonex.ServiceRepository.Contracts.ServiceContracts.IWorkflowInstanceService, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<Valnonex.ServiceRepository.Contracts.Components.Monitoring.IProcessTrackingManager, Valnonex.ServiceModel.Hosting.WorkflowHostStandIn>(false);
            container.RegisterType<talnerex.SPS.Contracts.AssetManager.IMobileService, talnerex.SPS.Contracts.AssetManager.MobileServiceStandIn>(false);
            container.RegisterType<talnerex.SPS.Contracts.MasterData.DataContracts.IAccountService, talnerex.SPS.Contracts.MasterData.DataContracts.AccountServiceStandIn>(false);
            container.RegisterType<Valnonex.Email.Contracts.ServiceContracts.IEmailService, Valnonex.Email.Contracts.ServiceContracts.EmailServiceStandIn>(false);
            // One service desk application type serves both the workspace contract and the
            // close-ticket contract.
            container.RegisterType<Valnonex.ServiceManager.Contracts.ServiceContracts.IWorkspaceService, Valnonex.ServiceManager.Contracts.ServiceContracts.ServiceDeskApplicationStandIn>(false);
            container.RegisterType<Valnonex.Contracts.ServiceManagement.ServiceContracts.ICloseTicketHelperService, Valnonex.ServiceManager.Contracts.ServiceContracts.ServiceDeskApplicationStandIn>(false);

            // The product's licence provider, which the engines ask for the service management licence.
            container.RegisterInstance<Valnonex.Contracts.Platform.Licensing.ILicenseProvider>(talnerex.SPS.Licensing.Provider.Instance);

            // The object store and schema and data readers of the data layer, taken by the activity service
            // and the workflow activities.
            container.RegisterType<Valnonex.ServiceRepository.Contracts.Components.IDbProvider, Valnonex.Persistence.Contracts.DbProvider>(false);
            // Types from the talnerex SPS data layer back the platform's schema reader and data
            // reader contracts.
            container.RegisterType<Valnonex.Contracts.Platform.Data.ISchemaReaderProvider, talnerex.SPS.DataLayer.SchemaReaderProvider>(false);
            container.RegisterType<Valnonex.Contracts.Platform.Data.IDataReaderProvider, talnerex.SPS.DataLayer.DataReaderProvider>(false);

            // Runs after every registration made in code above and reads additional registrations
            // named by "Properties.module.config".
            LoadModuleConfig(container, "Properties.module.config");
        }

        #endregion
    }
}
