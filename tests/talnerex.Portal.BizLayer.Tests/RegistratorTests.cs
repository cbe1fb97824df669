/*
 * Tests that DependencyRegistrator fills the shared container so that PortalServices and
 * ServiceLocator.Current hand out the expected implementations, and that stopping a workflow and
 * cancelling approval bookmarks work through those registrations. Both tests call Register first,
 * because every later lookup reads the container it fills.
 */
using System;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Properties;
using talnerex.Portal.BizLayer.Services;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Client;
using talnerex.SPS.Contracts.AssetManager;
using talnerex.SPS.Engines.Workers.WorkflowEngine;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceModel.Hosting;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Workflows;
using Valnonex.Workflows.Contracts.Process;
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
            // PortalServices getters and ServiceLocator.Current read from ContainerFactory, so
            // this must run before any of the lookups below.
            new DependencyRegistrator().Register(ContainerFactory.Container, ContainerFactory.Resolver);

            Assert.IsType<OrderService>(PortalServices.GetOrderService());
            Assert.IsType<ShoppingCartService>(PortalServices.GetShoppingCartService());
            // The booking service getter resolves to DetectDemandService.
            Assert.IsType<DetectDemandService>(PortalServices.GetBookingService());
            Assert.IsType<ApprovalWorkflowService>(PortalServices.GetApprovalWorkflowService());
            Assert.IsType<PortalProvisioningService>(PortalServices.GetPortalProvisioningService());
            Assert.IsType<WorkflowHostEngine>(ServiceLocator.Current.GetInstance<IWorkflowEngine>());
            Assert.IsType<MobileServiceStandIn>(PortalServices.GetMobileDeviceService());
            Assert.IsType<WorkflowHostStandIn>(ServiceLocator.Current.GetInstance<IProcessTrackingService>());
            Assert.IsType<WorkflowHostStandIn>(ServiceLocator.Current.GetInstance<IWorkflowProcessManager>());

            // Stopping an order's workflow goes through the instance factory to the instance service.
            var processId = Guid.NewGuid();
            // The same process id is read back from the tracking service on the next line, so
            // Terminate has to reach the tracking service the registrator mapped for the state to
            // show Terminated.
            ServiceLocator.Current.GetInstance<IWorkflowInstanceFactory>().GetExecuter().Terminate("Approval", processId, Guid.NewGuid(), "order canceled");
            Assert.Equal(ProcessTrackingState.Terminated, ServiceLocator.Current.GetInstance<IProcessTrackingService>().GetProcessInfo(processId).State);
        }

        // Approval steps of stopped orders: every bookmark is cancelled once (cancelling a
        // cancelled bookmark fails).
        [Fact]
        public void CancelWorkflows_cancels_each_bookmark_once()
        {
            new DependencyRegistrator().Register(ContainerFactory.Container, ContainerFactory.Resolver);
            var bookmarks = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
            // One bookmark for a fresh process instance; its id is passed twice below.
            var bookmarkId = bookmarks.CreateBookmark(new CreateWorkflowBookmarkInfo { Summary = "Approval Task Decision", WorkflowProcessInstanceId = Guid.NewGuid() });

            // The list holds the same id twice and an empty id; an exception on either would fail
            // the test here, so both must be tolerated.
            WorkflowHelper.CancelWorkflows(new[] { bookmarkId, bookmarkId, Guid.Empty });

            // Closing afterwards throws InvalidOperationException, which shows the first cancel
            // went through.
            Assert.Throws<InvalidOperationException>(() => bookmarks.CloseBookmark(bookmarkId));
        }
    }
}
