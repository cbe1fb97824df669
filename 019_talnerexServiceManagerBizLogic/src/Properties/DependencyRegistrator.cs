using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.BizLogic.Services;

namespace talnerex.ServiceManager.BizLogic.Properties
{
    /// <summary>
    /// Registers the service desk service implementations against their contracts, then loads the
    /// module configuration file.
    /// </summary>
    public sealed class DependencyRegistrator : DependencyRegistratorBase
    {
        #region Methods

        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterType<IChangeService, ChangeService>();
            container.RegisterType<ITaskService, TaskService>();
            container.RegisterType<IIncidentService, IncidentService>();
            container.RegisterType<IAnnouncementService, AnnouncementService>();
            container.RegisterType<IKBArticleService, KBArticleService>();
            container.RegisterType<ITicketService, TicketService>();

            // Runs after the explicit registrations, so the module configuration is applied on top
            // of them.
            LoadModuleConfig(container, "Properties.module.config");
        }

        #endregion
    }
}
