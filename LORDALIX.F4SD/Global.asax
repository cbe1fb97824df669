<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Http" %>
<script runat="server">
    // The start of the platform's web-services application, which hosts this part's Web API plug-in
    // (routes under api/C4ITF4SDWebApi): logging and the data engine as the portal's start does them,
    // then Web API with the plug-in's attribute routes and a dependency resolver over the process-wide
    // container, in which the host's journal service (a stand-in here) is registered.
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        Valnonex.Hosting.Contracts.ContainerFactory.Container.RegisterType<Valnonex.Contracts.ServiceManagement.ServiceContracts.IJournalService,
            Valnonex.Contracts.ServiceManagement.ServiceContracts.JournalServiceStandIn>(false);
        try
        {
            talnerex.SPS.BizLayer.Engines.BusinessInitializer.IniServiceFramework();
        }
        catch (Exception ex)
        {
            log4net.LogManager.GetLogger(typeof(talnerex.SPS.BizLayer.Engines.BusinessInitializer)).Error("Data engine not initialized", ex);
        }
        GlobalConfiguration.Configure(config =>
        {
            config.MapHttpAttributeRoutes();
            config.DependencyResolver = new ContainerResolver();
        });
    }

    // Controllers are built by the container (their constructor's services from its registrations);
    // every other service Web API asks for is left to its defaults.
    class ContainerResolver : System.Web.Http.Dependencies.IDependencyResolver
    {
        public object GetService(Type serviceType) => typeof(System.Web.Http.Controllers.IHttpController).IsAssignableFrom(serviceType)
            ? Valnonex.Hosting.Contracts.ContainerFactory.Resolver.Get(serviceType) : null;

        public System.Collections.Generic.IEnumerable<object> GetServices(Type serviceType) => new object[0];

        public System.Web.Http.Dependencies.IDependencyScope BeginScope() => this;

        public void Dispose() { }
    }
</script>
