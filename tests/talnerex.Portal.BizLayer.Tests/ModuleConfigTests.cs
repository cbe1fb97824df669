using System;
using System.Linq;
using System.Xml.Linq;
using talnerex.Portal.BizLayer.Provisioning;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Models;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class ModuleConfigTests
    {
        // The module config the DependencyRegistrator loads as "Properties.module.config": every
        // entry must name loadable types whose implementation can be built as the contract, and
        // the workflow helpers the portal's workflows resolve must be registered.
        [Fact]
        public void ModuleConfig_RegistersWorkflowHelpers()
        {
            var assembly = typeof(Digraph).Assembly;
            var name = assembly.GetManifestResourceNames().Single(n => n.EndsWith(".Properties.module.config"));
            XDocument config;
            using (var stream = assembly.GetManifestResourceStream(name))
                config = XDocument.Load(stream);

            var contracts = config.Descendants("register").Select(r =>
            {
                var from = Type.GetType((string)r.Attribute("type"), true);
                var to = Type.GetType((string)r.Attribute("mapTo"), true);
                Assert.IsAssignableFrom(from, Activator.CreateInstance(to));
                return from;
            }).ToList();

            Assert.Contains(typeof(IObjectsCreator), contracts);
            Assert.Contains(typeof(InputArgumentsConverter), contracts);
        }
    }
}
