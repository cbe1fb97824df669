using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.SPS.Contracts.Portal.ServiceContracts
{
    /// <summary>
    /// The shopping cart as the portal pages use it (through PortalServices): the members working on
    /// a given cart; ShoppingCartService implements it.
    /// </summary>
    public interface IShoppingCart
    {
        Guid GetShoppingCartId();

        OrderCostsInfo CalculateCosts(Guid cartObjectId);

        ShoppingCartItemDescriptor[] RemoveItems(Guid cartObjectId, Guid[] cartItemsId, Guid orderRecipient);

        Dictionary<Guid, string> CollectsRelatedItemsForRemoval(Guid cartObjectId, List<Guid> removedItems, Guid orderRecipient);

        void ClearShoppingCart(Guid cartObjectId);

        void UpdateCartItemOrderAmount(Guid cartObjectId, Guid cartItemId, int orderAmount);
    }
}
