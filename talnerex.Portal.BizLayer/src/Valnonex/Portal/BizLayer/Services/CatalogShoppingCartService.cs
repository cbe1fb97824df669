/*
 * Implements the catalog shopping cart contract by forwarding every cart operation unchanged to
 * its own ShoppingCartService, so results and exceptions come straight from that service. It also
 * resolves a catalog portfolio once at construction and exposes it publicly.
 */
using System;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using ServiceBookingInfo = talnerex.SPS.Contracts.Portal.DataContracts.ServiceBookingInfo;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Services;
using DataContracts = talnerex.SPS.Contracts.Portal.DataContracts;

namespace Valnonex.Portal.BizLayer.Services
{
    public class CatalogShoppingCartService : ICatalogShoppingCartService
    {
        /// <summary>
        /// Created in the constructor and never replaced, since the setter is private; subclasses
        /// can still read it.
        /// </summary>
        protected ShoppingCartService LegacyShoppingCartService { get; private set; }
        public IServiceCatalogPortfolio Portfolio { get; private set; }

        public CatalogShoppingCartService()
        {
            LegacyShoppingCartService = new ShoppingCartService();
            // The locator lookup runs once here, so the portfolio is fixed for this instance's
            // lifetime.
            Portfolio = ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
        }

        public DataContracts.AddToCartResult AddServices(DataContracts.ShoppingCartItemInfo[] items)
        {
            return LegacyShoppingCartService.AddServices(items);
        }

        public void ClearShoppingCart()
        {
            LegacyShoppingCartService.ClearShoppingCart();
        }

        public DataContracts.ShoppingCartInfo GetShoppingCart()
        {
            // Passes a default-constructed request, so this overload behaves the same as calling
            // the other one with a fresh ShoppingCartRequestInfo.
            return GetShoppingCart(new ShoppingCartRequestInfo());
        }

        public DataContracts.ShoppingCartInfo GetShoppingCart(ShoppingCartRequestInfo shoppingCartRequest)
        {
            return LegacyShoppingCartService.GetShoppingCart(shoppingCartRequest);
        }

        public DataContracts.ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId)
        {
            return LegacyShoppingCartService.RemoveItems(cartItemsId);
        }

        public void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount)
        {
            LegacyShoppingCartService.UpdateCartItemOrderAmount(cartItemId, orderAmount);
        }

        public int GetCartItemsCount(Guid recipientId)
        {
            return LegacyShoppingCartService.GetCartItemsCount(recipientId);
        }
    }
}
