using System;
using talnerex.ServiceManager.BizLogic.Properties;
using talnerex.SPS.DataLayer;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.Services.Client;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class ServiceFactoryTests
    {
        // The change pages call IChangeService through GenericServiceFactory: the call reaches the
        // registered ChangeService, which stops at the data layer here (no database).
        [Fact]
        public void Change_page_call_reaches_the_registered_change_service()
        {
            ContainerFactory.Register(new talnerex.SPS.Utility.Properties.DependencyRegistrator());
            ContainerFactory.Register(new DependencyRegistrator());

            Exception error = Record.Exception(() => GenericServiceFactory.Execute<IChangeService>(svc => svc.Withdraw(new WithdrawInfo { ObjectId = Guid.NewGuid(), Reason = "withdrawn" })));
            Assert.IsType<SPSDataEngineException>(error.GetBaseException());
        }
    }
}
