/*
 * Implements the shopping cart service contract by passing each call to a new ShoppingCartService
 * and returning its result unchanged. No state is kept between calls, so the methods need no call
 * order. Unlike several CatalogOrder methods, none of these opens an SpsBizLogicSecurityContext
 * around the call.
 */
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.BizLayer.Services;

namespace talnerex.Portal.BizLayer.Components
{
    public class CatalogShoppingCart : ICatalogShoppingCartService
    {
        /// <summary>
        /// Items go through without any null or empty check here, and any failure comes straight
        /// from ShoppingCartService.AddServices.
        /// </summary>
        public AddToCartResult AddServices(ShoppingCartItemInfo[] items)
        {
            var shoppingCartService = new ShoppingCartService();
            return shoppingCartService.AddServices(items);
        }

        public void ClearShoppingCart()
        {
            var shoppingCartService = new ShoppingCartService();
            shoppingCartService.ClearShoppingCart();
        }

        public ShoppingCartInfo GetShoppingCart(ShoppingCartRequestInfo shoppingCartRequest)
        {
            var shoppingCartService = new ShoppingCartService();
            return shoppingCartService.GetShoppingCart(shoppingCartRequest);
        }

        /// <summary>
        /// Builds a new default ShoppingCartRequestInfo, so this overload returns what the other
        /// overload returns for default request settings.
        /// </summary>
        public ShoppingCartInfo GetShoppingCart()
        {
            var shoppingCartService = new ShoppingCartService();
            return shoppingCartService.GetShoppingCart(new ShoppingCartRequestInfo());
        }

        public ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId)
        {
            var shoppingCartService = new ShoppingCartService();
            return shoppingCartService.RemoveItems(cartItemsId);
        }

        /// <summary>
        /// orderAmount is not range-checked here, so zero or negative values reach the service as
        /// given.
        /// </summary>
        public void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount)
        {
            var shoppingCartService = new ShoppingCartService();
            shoppingCartService.UpdateCartItemOrderAmount(cartItemId, orderAmount);
        }

        /// <summary>
        /// The count is for the given recipientId, whereas GetShoppingCart takes no recipient.
        /// </summary>
        public int GetCartItemsCount(Guid recipientId)
        {
            var shoppingCartService = new ShoppingCartService();
            return shoppingCartService.GetCartItemsCount(recipientId);
        }
    }
}
