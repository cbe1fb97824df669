<%@ Application Language="C#" %>
<script runat="server">
    // The application start, as the module host does it: logging from web.config's log4net section;
    // each of the application's assemblies that holds a module registrator
    // (<assembly>.Properties.DependencyRegistrator, as 016 and 019 have) registers its services in the
    // process-wide container that ServiceLocator resolves from; then the data engine is set up on the
    // database SPS.config names. When the database cannot be reached the failure is logged and the
    // engine, which keeps the connection string, tries again on first use.
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        Valnonex.Hosting.Contracts.ContainerFactory.RegisterModules(
            System.Linq.Enumerable.Cast<System.Reflection.Assembly>(System.Web.Compilation.BuildManager.GetReferencedAssemblies()));
        try
        {
            talnerex.SPS.BizLayer.Engines.BusinessInitializer.IniServiceFramework();
        }
        catch (Exception ex)
        {
            log4net.LogManager.GetLogger(typeof(talnerex.SPS.BizLayer.Engines.BusinessInitializer)).Error("Data engine not initialized", ex);
        }
    }
</script>
