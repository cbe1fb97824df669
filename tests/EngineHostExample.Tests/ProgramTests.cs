using System;
using EscalationController = talnerex.ServiceManager.BizLogic.Engines.EscalationManager.Controller;
using Xunit;

namespace EngineHostExample.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void An_engine_is_found_by_the_end_of_its_name_and_a_name_of_two_is_refused()
        {
            var assemblies = new[] { typeof(EscalationController).Assembly };
            Assert.Equal(typeof(EscalationController), Program.FindEngine(assemblies, "EscalationManager.Controller"));
            Assert.Throws<ArgumentException>(() => Program.FindEngine(assemblies, "Controller"));
        }
    }
}
