/*
 * Checks that registering the utility module's dependency registrator makes EngineProxy return a
 * HistoryWorker for IHistory, and that the container resolves the compliance rule event service to
 * the expected type.
 */
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;
using Valnonex.Hosting.Contracts;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
    public class HistoryEngineTests
    {
        [Fact]
        public void ModuleStartHandsTheHistoryEngineToEngineProxy()
        {
            ContainerFactory.Register(new talnerex.SPS.Utility.Properties.DependencyRegistrator());

            var worker = EngineProxy.GetWorker(typeof(IHistory));
            Assert.IsType<HistoryWorker>(worker);
            // A second request must return the very same worker, so it is kept once rather than
            // built per call.
            Assert.Same(worker, EngineProxy.GetWorker(typeof(IHistory)));
            Assert.IsType<talnerex.SPS.Contracts.ComplianceRules.ComplianceRuleEventServiceStandIn>(ContainerFactory.Resolver.Get<talnerex.SPS.Contracts.ComplianceRules.IComplianceRuleEventService>());
        }
    }
}
