/*
 * Declares the cart contract, where most operations come in pairs: one overload names the cart by
 * cartObjectId, and for removal also an order recipient, while the other leaves them out; removal
 * returns item descriptors, and CollectsRelatedItemsForRemoval returns a map keyed by Guid.
 */
using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// The portal shopping cart; overloads without a cart id work on the current user's cart.
    /// Implemented by talnerex.Portal.BizLayer.Services.ShoppingCartService.
    /// </summary>
    public interface ICatalogShoppingCart
    {
        Guid GetShoppingCartId();
        ShoppingCartInfo GetShoppingCart();
        ShoppingCartInfo GetShoppingCart(ShoppingCartRequestInfo shoppingCartRequest);
        OrderCostsInfo CalculateCosts(Guid cartObjectId);
        ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId);
        /// <summary>
        /// The signatures taking cartObjectId match those of IShoppingCart, so one class
        /// implementing both interfaces can serve both with the same methods.
        /// </summary>
        ShoppingCartItemDescriptor[] RemoveItems(Guid cartObjectId, Guid[] cartItemsId, Guid orderRecipient);
        Dictionary<Guid, string> CollectsRelatedItemsForRemoval(Guid cartObjectId, List<Guid> removedItems, Guid orderRecipient);
        void ClearShoppingCart();
        void ClearShoppingCart(Guid cartObjectId);
        void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount);
        void UpdateCartItemOrderAmount(Guid cartObjectId, Guid cartItemId, int orderAmount);
        /// <summary>
        /// validateOnly is optional and defaults to false, so a call passing only items and
        /// recipients always sends false.
        /// </summary>
        AddToCartResult AddServices(ShoppingCartItemInfo[] items, Guid[] recipientIDs, bool validateOnly = false);
        AddToCartResult AddServices(ShoppingCartItemInfo[] items);
        AddToCartResult AddServices(Guid cartObjectID, ShoppingCartItemInfo[] items, Guid[] orderRecipients);
        int GetCartItemsCount(Guid recipientId);
    }
}
