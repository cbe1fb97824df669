using System;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Properties;
using talnerex.Portal.BizLayer.Services;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Xunit;

namespace talnerex.Portal.BizLayer.Tests
{
    public class ServiceFactoryTests
    {
        // The pages call the catalog services through the service factories and take the order
        // worker through EngineProxy: each reaches the registered implementation in
        // process, which here stops at the data layer (no database), not at a channel.
        [Fact]
        public void Page_calls_reach_the_registered_implementations()
        {
            ContainerFactory.Register(new talnerex.SPS.Utility.Properties.DependencyRegistrator());
            ContainerFactory.Register(new DependencyRegistrator());

            Assert.IsType<SPSDataEngineException>(Record.Exception(() => GenericServiceFactory.ExecuteRest<ICatalogShoppingCartService, ShoppingCartInfo>(svc => svc.GetShoppingCart())).GetBaseException());
            Assert.IsType<SPSDataEngineException>(Record.Exception(() => new RestGenericServiceFactory<ICatalogOrderRestService>().Execute(svc => svc.CreateOrderFromShoppingCart(new OrderInfo { RequestorID = Guid.NewGuid() }))).GetBaseException());
            Assert.IsType<OrderService>(EngineProxy.GetWorker(typeof(ISelfServiceOrder)));
        }

        // Adding services to catalogs through the page call: a catalog that cannot be loaded
        // (here: no database) fails the call, so the page does not report the items as created.
        [Fact]
        public void Catalog_items_that_cannot_be_created_fail_the_call()
        {
            ContainerFactory.Register(new talnerex.SPS.Utility.Properties.DependencyRegistrator());
            ContainerFactory.Register(new DependencyRegistrator());
            var item = new Valnonex.ServiceCatalog.Contracts.DataContracts.CatalogItem { CatalogId = Guid.NewGuid(), ServiceId = Guid.NewGuid(), Level = 1 };

            Assert.IsType<SPSDataEngineException>(Record.Exception(() => GenericServiceFactory.ExecuteRest<Valnonex.ServiceCatalog.Contracts.ServiceContracts.ICatalogService>(svc => svc.CreateCatalogItems(new[] { item })))?.GetBaseException());
        }
    }
}
