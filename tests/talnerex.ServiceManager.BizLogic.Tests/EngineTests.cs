using talnerex.ServiceManager.BizLogic.Properties;
using Valnonex.Engines.Contracts.DataContracts;
using Valnonex.Hosting.Contracts;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class EngineTests
    {
        // The escalation and auto-close engines ask the registered licence provider first; without
        // the service management licence (the licence server refuses here) a run does no work, so
        // it never reaches the database.
        [Fact]
        public void Escalation_and_auto_close_runs_do_nothing_without_the_licence()
        {
            new DependencyRegistrator().Register(ContainerFactory.Container, ContainerFactory.Resolver);

            new Engines.EscalationManager.Controller().Activate(new DTO());
            new Engines.IncidentAutoCloser.Controller().Activate(new DTO());
        }
    }
}
