using System;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Engines.ShoppingCartReminder;
using talnerex.Portal.BizLayer.Services;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using Valnonex.Common;
using Valnonex.Engines.Contracts.DataContracts;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class CartAndDemandTests
    {
        // Ordering the cart: a chosen service that is no longer available for ordering stops the
        // order before anything is loaded or written.
        [Fact]
        public void Cart_with_a_service_no_longer_available_cannot_be_ordered()
        {
            var service = new ServiceInfo { ID = Guid.NewGuid(), ServiceID = "SVC-1", State = 0 };
            var items = new[] { new ShoppingCartItemInfoDetails(service.ID) { Service = service } };

            Assert.Throws<PandoraException>(() => new ShoppingCartValidator().ValidateItems(Guid.NewGuid(), items));
        }

        // A manual detection must name its service: an empty id would select every service of the
        // scheduled run.
        [Fact]
        public void Manual_demand_detection_needs_a_service()
        {
            Assert.Throws<ArgumentException>(() => new DetectDemandService().ManuallyDetectMissingBookingsForService(Guid.Empty));
        }

        // A reminder run that fails (here: no database) releases the engine's lock, so the next
        // activation runs instead of being skipped as still busy.
        [Fact]
        public void Failed_reminder_run_does_not_block_the_next_activation()
        {
            var controller = new ShoppingCartReminderController();

            Assert.Throws<SPSDataEngineException>(() => controller.Activate(new DTO()));
            Assert.Throws<SPSDataEngineException>(() => controller.Activate(new DTO()));
        }
    }
}
