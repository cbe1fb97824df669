/*
 * Service facade over the static ShoppingCart component, where each method forwards to a
 * ShoppingCart method and returns its result. Overloads without a cart object id leave the choice
 * of cart to ShoppingCart, while the others pass the cart explicitly.
 */
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Security;
using System;
using System.Collections.Generic;
using AddToCartResult = talnerex.SPS.Contracts.Portal.DataContracts.AddToCartResult;

namespace talnerex.Portal.BizLayer.Services
{
    public class ShoppingCartService : IShoppingCart, ICatalogShoppingCart
    {
        /// <summary>
        /// The cart id is looked up for the interactive user's UserFragmentID taken from
        /// SpsPrincipal, not for a user supplied by the caller.
        /// </summary>
        public Guid GetShoppingCartId()
        {
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            return ShoppingCart.GetId(userId);
        }

        /// <summary>
        /// Uses a default-constructed request, so every request option keeps its default.
        /// </summary>
        public ShoppingCartInfo GetShoppingCart()
        {
            return GetShoppingCart(new ShoppingCartRequestInfo());
        }

        public ShoppingCartInfo GetShoppingCart(ShoppingCartRequestInfo shoppingCartRequest)
        {
            return ShoppingCart.GetCartInfo(shoppingCartRequest);
        }

        public OrderCostsInfo CalculateCosts(Guid cartObjectId)
        {
            return ShoppingCart.GetCosts(cartObjectId);
        }

        public ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId)
        {
            return ShoppingCart.RemoveItems(cartItemsId);
        }

        public ShoppingCartItemDescriptor[] RemoveItems(Guid cartObjectId, Guid[] cartItemsId, Guid orderRecipient)
        {
            return ShoppingCart.RemoveItems(cartObjectId, cartItemsId, orderRecipient);
        }

        /// <summary>
        /// The removed items and the cart id are handed to ShoppingCart in the reverse order of
        /// this method's parameters.
        /// </summary>
        public Dictionary<Guid, string> CollectsRelatedItemsForRemoval(Guid cartObjectId, List<Guid> removedItems, Guid orderRecipient)
        {
            return ShoppingCart.CollectsRelatedItemsForRemoval(removedItems, cartObjectId, orderRecipient);
        }

        public void ClearShoppingCart()
        {
            ShoppingCart.Clear();
        }
        public void ClearShoppingCart(Guid cartObjectId)
        {
            ShoppingCart.Clear(cartObjectId);
        }

        public void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount)
        {
            ShoppingCart.UpdateCartItemOrderAmount(cartItemId, orderAmount);
        }
        public void UpdateCartItemOrderAmount(Guid cartObjectId, Guid cartItemId, int orderAmount)
        {
            ShoppingCart.UpdateCartItemOrderAmount(cartObjectId, cartItemId, orderAmount);
        }

        public void UpdateShoppingCartOrderForm(Guid userId, Guid orderFormId)
        {
            ShoppingCart.UpdateShoppingCartOrderForm(userId, orderFormId);
        }

        /// <summary>
        /// validateOnly defaults to false; the flag and the recipient ids go to ShoppingCart
        /// unchanged.
        /// </summary>
        public AddToCartResult AddServices(ShoppingCartItemInfo[] items, Guid[] recipientIDs, bool validateOnly = false)
        {
            return ShoppingCart.AddServices(items, recipientIDs, validateOnly);
        }

        /// <summary>
        /// Resolves to the overload above with null recipient ids and validateOnly false, because
        /// items cannot bind to the Guid cart id of the three-argument overload.
        /// </summary>
        public AddToCartResult AddServices(ShoppingCartItemInfo[] items)
        {
            return AddServices(items, null);
        }

        public AddToCartResult AddServices(Guid cartObjectID, ShoppingCartItemInfo[] items, Guid[] orderRecipients)
        {
            return ShoppingCart.AddServices(cartObjectID, items, orderRecipients);
        }

        /// <summary>
        /// Counts cart items for the given recipient rather than for the interactive user.
        /// </summary>
        public int GetCartItemsCount(Guid recipientId)
        {
            return ShoppingCart.GetCartItemsCount(recipientId);
        }

        public bool UpdateCartItemTechnicalTarget(Guid cartItemId, CatalogServiceTargetData[] technicalTargetData, Guid targetServiceId)
        {
            return ShoppingCart.UpdateCartItemTechnicalTarget(cartItemId, technicalTargetData, targetServiceId);
        }
    }
}
