using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Properties;
using talnerex.Portal.BizLayer.Services;
using talnerex.Portal.Client;
using talnerex.SPS.Engines.Workers.WorkflowEngine;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class RegistratorTests
    {
        // The portal pages take the business services through PortalServices; the workflows take
        // IWorkflowEngine: all must come out of the container the registrator fills.
        [Fact]
        public void Registrator_registers_the_services_callers_resolve()
        {
            new DependencyRegistrator().Register(ContainerFactory.Container, ContainerFactory.Resolver);

            Assert.IsType<OrderService>(PortalServices.GetOrderService());
            Assert.IsType<ShoppingCartService>(PortalServices.GetShoppingCartService());
            Assert.IsType<DetectDemandService>(PortalServices.GetBookingService());
            Assert.IsType<ApprovalWorkflowService>(PortalServices.GetApprovalWorkflowService());
            Assert.IsType<PortalProvisioningService>(PortalServices.GetPortalProvisioningService());
            Assert.IsType<WorkflowHostEngine>(ServiceLocator.Current.GetInstance<IWorkflowEngine>());
        }
    }
}
