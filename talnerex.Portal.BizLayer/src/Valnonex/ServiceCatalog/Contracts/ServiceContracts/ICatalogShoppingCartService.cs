using System;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.ServiceContracts
{
    /// <summary>
    /// The current user's shopping cart as the portal's REST clients call it; implemented by
    /// CatalogShoppingCartService and CatalogShoppingCart. (Stands beside the portal data
    /// contracts it uses.)
    /// </summary>
    public interface ICatalogShoppingCartService
    {
        AddToCartResult AddServices(ShoppingCartItemInfo[] items);
        void ClearShoppingCart();
        ShoppingCartInfo GetShoppingCart();
        ShoppingCartInfo GetShoppingCart(ShoppingCartRequestInfo shoppingCartRequest);
        ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId);
        void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount);
        int GetCartItemsCount(Guid recipientId);
    }
}
