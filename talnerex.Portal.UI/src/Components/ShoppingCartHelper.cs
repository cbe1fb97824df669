/*
 * Maintains the current user's shopping cart: it caches the cart id and an item count in session,
 * adds catalog items as fragment rows of the cart object, removes items, and answers queries about
 * combined-service structure and required-service relations. Adding runs AddToShoppingCart, then
 * CheckIfServiceIsAlreadyAdded, which may only raise an existing row's OrderAmount, or else
 * CreateCartItems and CreateCartItemFragment. All of these work on one in-memory cart object that
 * is saved by a single Update. Removal goes through RemoveCartItems, which either deletes the
 * removed items' custom forms or records form and target per service path in session, so
 * GetSavedRelations can hand them back when the items are re-added. Most changes end with
 * RecalculateItemsCount, which writes a weighted count into session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using talnerex.Portal.Client;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Helper class to manipulate Shopping Cart
    /// </summary>
    public static class ShoppingCartHelper
    {
        /// <summary>
        /// Shopping cart class base id.
        /// </summary>
        public static readonly Guid ClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCShoppingCartClassBase");

        /// <summary>
        /// Shopping cart class item id.
        /// </summary>
        public static readonly Guid ItemClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCShoppingCartClassItem");

        /// <summary>
        /// Shopping cart type id.
        /// </summary>
        public static readonly Guid TypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SVCShoppingCartType");

        /// <summary>
        /// Shopping cart Base class name
        /// </summary>
        public const string BaseClassName = "SVCShoppingCartClassBase";

        /// <summary>
        /// Shopping cart item class name
        /// </summary>
        public const string ItemClassName = "SVCShoppingCartClassItem";
	    /// <summary>
	    /// Session key under which RemoveItemsForCombinedServiceUpdate stores the form/target
	    /// relations collected by RemoveCartItems; GetSavedRelations reads this entry and clears
	    /// it.
	    /// </summary>
	    private const string _relationsKey = "UpdatedCombinedServiceRelations";
        /// <summary>
        /// Serializes the load, modify and save of the cart object inside RemoveCartItems within
        /// this process; UpdateCartItemTecnicalTarget locks on the type object instead, which is a
        /// separate lock.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Gets Shopping Cart Id.
        /// </summary>
        /// <returns></returns>
        public static Guid GetShoppingCartId()
        {
            // The session value is preferred, and the cart service is asked only while the session
            // holds Guid.Empty, for example on the first call in a session.
            var cartId = SessionHelper.ShoppingCartId != Guid.Empty
                             ? SessionHelper.ShoppingCartId
                             : PortalServices.GetShoppingCartService().GetShoppingCartId();

            // Writing the id back lets later calls skip the service; if the service itself
            // returned Guid.Empty, that is stored and the next call asks the service again.
            SessionHelper.ShoppingCartId = cartId;

            return cartId;
        }

        /// <summary>
        /// Gets or sets cart items count
        /// </summary>
        public static int ShoppingCartItemsCount
        {
            get
            {
                // A negative session value makes the getter recount from the database before
                // answering.
                var count = SessionHelper.ShoppingCartItemsCount;
                if (count < 0)
                {
                    RecalculateItemsCount();
                    count = SessionHelper.ShoppingCartItemsCount;
                    // The recount writes a value of zero or more, and the clamp keeps the getter
                    // from ever returning a negative number.
                    return count >= 0 ? count : 0;
                }

                return count;
            }
            // The setter stores any value, so assigning a negative number makes the next read
            // trigger a recount.
            set { SessionHelper.ShoppingCartItemsCount = value; }
        }

        /// <summary>
        /// Gets shopping cart items count from current session or reloads it from database to get actual value.
        /// </summary>
        /// <param name="reload">Tells if current value for cart items count has to be reloaded from database..</param>
        /// <returns>Number of shopping cart items</returns>
        public static int GetShoppingCartItemsCount(bool reload = false)
        {
            // With reload the count is rebuilt unconditionally; without it the property recounts
            // only when the stored value is negative.
            if (reload)
            {
                RecalculateItemsCount();
            }
            return ShoppingCartItemsCount;
        }

        /// <summary>
        /// Gets the service fragments from shopping cart by service id
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="shoppingCartObject">The shopping cart object.</param>
        /// <returns>The array of service  fragments. </returns>
        private static DataRow[] GetServiceFragmentsFromShoppingCart(Guid serviceId, SPSObject shoppingCartObject)
        {
            // Collects only top-level rows (empty ParentItem) whose Service matches, so child rows
            // of a combined service are never returned even for the same service; an empty id or
            // null cart gives an empty array.
            var result = new List<DataRow>();
            if (serviceId != Guid.Empty && shoppingCartObject != null)
            {
                var itemsCount = shoppingCartObject.GetFragmentCount(ItemClassName);
                for (int i = 0; i < itemsCount; i++)
                {
                    var currentRow = shoppingCartObject[ItemClassName, i];
                    if (currentRow != null)
                    {
                        var shoppingCartServiceId = serviceId;
                        // Missing or unparsable Service and ParentItem values fall back to
                        // Guid.Empty, so a row without a parent counts as top-level.
                        var serviceIdShoppingCart = ConvertHelper.ParseGuid(currentRow["Service"], Guid.Empty);
                        var parentItemId = ConvertHelper.ParseGuid(currentRow["ParentItem"], Guid.Empty);
                        if (serviceIdShoppingCart == shoppingCartServiceId &&
                            parentItemId == Guid.Empty)
                        {
                            result.Add(currentRow);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the installation service for service.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="servicesInfo">The services info.</param>
        /// <returns>The installation service for service. </returns>
        private static ShoppingCartItem GetInstallationServiceForService(Guid serviceId, ShoppingCartItem[] servicesInfo)
        {
            // Returns the first item that is an additional service attached to serviceId, or null
            // when there is none or the inputs are empty.
            ShoppingCartItem result = null;
            if (serviceId != Guid.Empty && servicesInfo != null)
            {
                foreach (var currentServieInfo in servicesInfo)
                {
                    if (currentServieInfo.ParentServiceId == serviceId && currentServieInfo.IsAdditionalService)
                    {
                        result = currentServieInfo;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if service is already added.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="orderAmountIsIncreased">if set to <c>true</c> [order amount is increased].</param>
        /// <param name="serviceFromShoppingCart">Shopping cart service.</param>
        private static void CheckIfServiceIsAlreadyAdded(ShoppingCartItem[] items, SPSObject shoppingCartObj, out bool orderAmountIsIncreased, out DataRow serviceFromShoppingCart)
        {
            // The out values start as "not merged", which is what the caller sees whenever any
            // check below fails.
            orderAmountIsIncreased = false;
            serviceFromShoppingCart = null;
            var orderAmountField = "OrderAmount";
            if (items != null && shoppingCartObj != null)
            {
                // Only the first top-level item of the batch (ParentServiceId empty) decides
                // whether a merge happens.
                var serviceInfo = GetBaseServiceInfo(items);
                if (serviceInfo != null)
                {
                    var shoppingCarItems = GetServiceFragmentsFromShoppingCart(serviceInfo.ServiceId, shoppingCartObj);
                    if (shoppingCarItems.Length > 0)
                    {
                        var installationService = GetInstallationServiceForService(serviceInfo.ServiceId, items);

                        // Combined services are never merged, so adding one always creates new
                        // rows.
                        if (serviceInfo.IsCombinedService == false)
                        {
                            // Merging is allowed only when neither the base service nor its
                            // installation service, if the batch has one, creates multiple
                            // bookings or carries a form object; otherwise every add produces a
                            // separate row.
                            if (serviceInfo.CreateMultipleBookings == false && serviceInfo.FormObjectId == Guid.Empty
                                && (installationService == null || ((installationService.CreateMultipleBookings == false
                                && installationService.FormObjectId == Guid.Empty))))
                            {
                                foreach (var currentService in shoppingCarItems)
                                {
                                    var serviceFormId = ConvertHelper.ParseGuid(currentService["ServiceForm"], Guid.Empty);
                                    var parentServiceId = ConvertHelper.ParseGuid(currentService["ParentItem"], Guid.Empty);
                                    var targetId = ConvertHelper.ParseGuid(currentService["TechnicalTarget"], Guid.Empty);

                                    // The existing row must have no custom form, be top-level and
                                    // share the technical target; for example, a row for target T
                                    // with OrderAmount 2 becomes 3 when the same service is added
                                    // for T again, while a different target gets a new row.
                                    if ((serviceFormId == Guid.Empty &&
                                         parentServiceId == Guid.Empty && 
                                         targetId == serviceInfo.TargetId))
                                    {
                                        // The column is cast to int, and the change stays in the
                                        // in-memory row until AddToShoppingCart calls Update; only
                                        // the first matching row is increased.
                                        currentService[orderAmountField] = (int)currentService[orderAmountField] + 1;

                                        orderAmountIsIncreased = true;
                                        serviceFromShoppingCart = currentService;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the service info of main service.
        /// </summary>
        /// <param name="servicesInfo">The services in list.</param>
        /// <returns>The service info of main service</returns>
        private static ShoppingCartItem GetBaseServiceInfo(ShoppingCartItem[] servicesInfo)
        {
            // Returns the first item with no parent service, or null when every item has a parent
            // or the array is null.
            ShoppingCartItem result = null;
            if (servicesInfo != null)
            {
                foreach (var currentInfo in servicesInfo)
                {
                    if (currentInfo.ParentServiceId == Guid.Empty)
                    {
                        result = currentInfo;
                        break;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Adds the to shopping cart.
        /// </summary>
        /// <param name="items">The items.</param>
        public static void AddToShoppingCart(ShoppingCartItem[] items)
        {
            // An empty or null batch returns before any database access or recount.
            if (items == null || items.Length == 0) return;

            // The cart object is loaded once, and merging or new fragments are applied to it in
            // memory and saved by the single Update further down.
            var shoppingCartObj = GetObject();
            var relations = new Dictionary<Guid, DataRow[]>();
            bool orderAmountIsIncreased;
            DataRow serviceFromShoppingCart;
            CheckIfServiceIsAlreadyAdded(items, shoppingCartObj, out orderAmountIsIncreased, out serviceFromShoppingCart);

            if (!orderAmountIsIncreased)
            {
                // Collects every form id already referenced by existing items, in either form
                // column, so CreateCartItemFragment can reject a new item that points at one of
                // them.
                var contains = new List<Guid>();
                for (int i = 0; i < shoppingCartObj.GetFragmentCount(ItemClassName); i++)
                {
                    var item = shoppingCartObj[ItemClassName, i];
                    if (item["ServiceForm"] is Guid)
                    {
                        contains.Add((Guid)item["ServiceForm"]);
                    }
                    if (item["SimpleServiceForm"] is Guid)
                    {
                        contains.Add((Guid)item["SimpleServiceForm"]);
                    }
                }

                CreateCartItems(shoppingCartObj, items, contains);
            }

            // Update runs in both branches, saving either the raised OrderAmount or the new
            // fragments, and the recount refreshes the session item count afterwards.
            shoppingCartObj.Update();
            RecalculateItemsCount();
        }

        /// <summary>
        /// Creates cart items 
        /// </summary>
        /// <param name="shoppingCartObj">Shopping cart object</param>
        /// <param name="items">Shopping cart items.</param>
        /// <param name="referencedCustomForms">Contains custom forms.</param>
        private static void CreateCartItems(SPSObject shoppingCartObj, ShoppingCartItem[] items, List<Guid> referencedCustomForms)
        {
            // Splits the batch into installation services keyed by parent, top-level plain
            // services, and everything else, which is the combined service and its components.
            if (shoppingCartObj != null && items != null && items.Length > 0)
            {
                var itemsList = new List<ShoppingCartItem>(items);
                var outerItemsList = new List<ShoppingCartItem>();
                var additionalItems = new Dictionary<Guid, ShoppingCartItem>();
                var innerItemsList = new List<ShoppingCartItem>();

                foreach (ShoppingCartItem serviceInfo in itemsList)
                {
                    // Only the first additional service per parent service id is kept; later ones
                    // for the same parent are dropped without notice.
                    if (serviceInfo.IsAdditionalService)
                    {
                        if (!additionalItems.ContainsKey(serviceInfo.ParentServiceId))
                        {
                            additionalItems.Add(serviceInfo.ParentServiceId, serviceInfo);
                        }
                    }
                    else
                    {
                        // Top-level plain services go to the outer list; the combined service
                        // itself and any item with a parent service go to the inner list.
                        if (serviceInfo.ParentServiceId == Guid.Empty &&
                            serviceInfo.IsCombinedService == false) // in case if adding one service from another
                        {
                            outerItemsList.Add(serviceInfo);
                        }
                        else
                        {
                            innerItemsList.Add(serviceInfo);
                        }
                    }
                }

                // The inner list is written only when a top-level combined service is present;
                // without one, its items are not added by this method.
                if (innerItemsList.Count > 0)
                {
                    // When the batch holds several top-level combined services,
                    // GetTopCombinedServiceInfo returns the last one.
                    ShoppingCartItem combinedServiceInfo = GetTopCombinedServiceInfo(itemsList);
                    if (combinedServiceInfo != null)
                    {
                        // first adding combined service fragment
                        var mainRow = CreateCartItemFragment(shoppingCartObj, combinedServiceInfo, referencedCustomForms);
                        // The combined service row is added first so its ID exists before any
                        // component row refers to it through ParentItem.
                        shoppingCartObj.AddFragment(ItemClassName, mainRow);

                        if (additionalItems.ContainsKey(combinedServiceInfo.ServiceId))
                        {
                            // adding related installation service
                            DataRow mainAdditionalRow = CreateCartItemFragment(shoppingCartObj, additionalItems[combinedServiceInfo.ServiceId], referencedCustomForms);
                            mainAdditionalRow["ParentItem"] = mainRow["ID"];
                            shoppingCartObj.AddFragment(ItemClassName, mainAdditionalRow);
                        }

                        // The combined service is taken out so it is not added twice, and the rest
                        // is sorted by ascending PositionInCombinedService, so a parent service
                        // must come before its children in that order for the lookup below to
                        // succeed.
                        innerItemsList.Remove(combinedServiceInfo);
                        innerItemsList.Sort(CompareServiceByPosition);

                        // Maps service id to the latest row created for it, so a component finds
                        // its parent by service rather than by item; when a service occurs twice,
                        // later children link to the newer row.
                        var rowsDictionary = new Dictionary<Guid, DataRow>();
                        rowsDictionary.Add(combinedServiceInfo.ServiceId, mainRow);

                        foreach (ShoppingCartItem serviceInfo in innerItemsList)
                        {
                            var row = CreateCartItemFragment(shoppingCartObj, serviceInfo, referencedCustomForms);
                            if (serviceInfo.ParentServiceId != Guid.Empty)
                            {
                                // The indexer throws KeyNotFoundException when the parent service
                                // has no row yet, which aborts the add before the cart is saved.
                                var   parentRow = rowsDictionary[serviceInfo.ParentServiceId];
                                row["ParentItem"] = parentRow["ID"]; //adding relation to parent service
                            }

                            shoppingCartObj.AddFragment(ItemClassName, row);

                            if (additionalItems.ContainsKey(serviceInfo.ServiceId))
                            {
                                // adding related installation service
                                var additionalInfo = additionalItems[serviceInfo.ServiceId];
                                DataRow additionalRow = CreateCartItemFragment(shoppingCartObj, additionalInfo, referencedCustomForms);
                                additionalRow["ParentItem"] = row["ID"];
                                shoppingCartObj.AddFragment(ItemClassName, additionalRow);
                            }

                            if (!rowsDictionary.ContainsKey(serviceInfo.ServiceId))
                            {
                                rowsDictionary.Add(serviceInfo.ServiceId, row);
                            }
                            else
                            {
                                rowsDictionary[serviceInfo.ServiceId] = row;
                            }
                        }
                    }
                }
                // Plain top-level services are added after the combined block, each followed by
                // its own installation row linked through ParentItem.
                if (outerItemsList.Count > 0)
                {
                    foreach (ShoppingCartItem serviceInfo in outerItemsList)
                    {
                        var row = CreateCartItemFragment(shoppingCartObj, serviceInfo, referencedCustomForms);
                        shoppingCartObj.AddFragment(ItemClassName, row);

                        if (additionalItems.ContainsKey(serviceInfo.ServiceId))
                        {
                            // adding related installation service
                            var additionalInfo = additionalItems[serviceInfo.ServiceId];
                            DataRow additionalRow = CreateCartItemFragment(shoppingCartObj, additionalInfo, referencedCustomForms);
                            additionalRow["ParentItem"] = row["ID"];
                            shoppingCartObj.AddFragment(ItemClassName, additionalRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates cart item.
        /// </summary>
        /// <param name="shoppingCartObj">Shopping cart object</param>
        /// <param name="itemInfo">Shopping cart item.</param>
        /// <param name="referencedCustomForms">Referenced to custom forms</param>
        /// <returns>Created item.</returns>
        private static DataRow CreateCartItemFragment(SPSObject shoppingCartObj, ShoppingCartItem itemInfo, List<Guid> referencedCustomForms)
        {
            // CreateFragment only builds the row; it becomes part of the cart when the caller
            // passes it to AddFragment.
            DataRow result = shoppingCartObj.CreateFragment(ItemClassName);
            result["Service"] = itemInfo.ServiceId;
            result["OrderAmount"] = itemInfo.Amount;
            // The flag is stored as 1 or 0.
            result["AddedAsRequired"] = itemInfo.AddedAsRequired ? 1 : 0;
            if (itemInfo.ServiceElementId != Guid.Empty)
            {
                result["ServiceElement"] = itemInfo.ServiceElementId;
            }
            if (itemInfo.TargetId != Guid.Empty)
            {
                result["TechnicalTarget"] = itemInfo.TargetId;
            }

            // With a provisioning target service but no explicit target, the technical target is
            // taken from that service's targeting record; an explicit TargetId always wins.
            if (itemInfo.TargetServiceId != Guid.Empty)
            {
                result["ProvisioningTargetService"] = itemInfo.TargetServiceId;
                if (itemInfo.TargetId == Guid.Empty)
                {
                    Guid targetId = GetTargetFromServiceId(itemInfo.TargetServiceId);
                    if (targetId != Guid.Empty)
                    {
                        result["TechnicalTarget"] = targetId;
                    }
                }
            }

            // The form object id is first looked up as an SvcServiceFormBase ID, and only when
            // that finds nothing as the UsedInType of an SPSCommonClassBase record.
            if (itemInfo.FormObjectId != Guid.Empty)
            {
                DataTable formDataTable = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SvcServiceFormBase"), "ID",
                    string.Format("ID = '{0}'", itemInfo.FormObjectId));

                if (formDataTable.Rows.Count == 0)
                {
                    formDataTable = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "ID",
                    string.Format("UsedInType = '{0}'", itemInfo.FormObjectId));
                }

                // Exactly one match is required; zero or several only log a warning, and the row
                // is added without a form.
                if (formDataTable.Rows.Count == 1)
                {
                    var formID = (Guid)formDataTable.Rows[0]["ID"];
                    // A form already used by the cart or by an earlier item of the same batch
                    // raises an exception, which leaves AddToShoppingCart before Update, so
                    // nothing from the batch is saved.
                    if (referencedCustomForms.Contains(formID))
                    {
                        LogHelper.WriteFormat(LogType.ERROR, "Service (SPSArticleClassBase.ID = {0}) was not added to the shopping cart because it is reference to the custom form (SPSCommonClassBase.ID = {1}) used by another shopping cart item", itemInfo.ServiceId, formID);
                        throw new Exception("The selected service was not added to shopping cart, because it refers to the wrong custom form. Please try again.");
                    }

                    // Recording the form here makes a later item of the same batch that uses it
                    // fail the check above.
                    referencedCustomForms.Add(formID);
                    // The loaded table's name picks the column: a result named SvcServiceFormBase
                    // fills SimpleServiceForm, any other fills ServiceForm.
                    if (formDataTable.TableName == "SvcServiceFormBase")
                    {
                        result["SimpleServiceForm"] = formID;
                    }
                    else
                    {
                        result["ServiceForm"] = formID;
                    }
                }
                else
                    LogHelper.WriteFormat(LogType.WARN, "Service Form was not added to Cart, because Object with ID = {0} is not found", itemInfo.FormObjectId);
            }

            // A ParentItemId from the item info is copied here, but CreateCartItems may overwrite
            // ParentItem afterwards with the parent row's ID.
            if (itemInfo.ParentItemId != Guid.Empty)
            {
                result["ParentItem"] = itemInfo.ParentItemId;
            }

            // The new fragment's ID is copied back into the item info so the caller can see the
            // cart item id; an empty or unparsable ID leaves the info unchanged.
            Guid fragmentID = ConvertHelper.ParseGuid(result["ID"], Guid.Empty);
            if (fragmentID != Guid.Empty)
            {
                itemInfo.ID = fragmentID;
            }

            return result;
        }

        /// <summary>
        /// Gets the target id from the service id.
        /// </summary>
        /// <param name="serviceId">The service  id.</param>
        /// <returns>The target id</returns>
        private static Guid GetTargetFromServiceId(Guid serviceId)
        {
            // An empty id returns Guid.Empty without a query; zero or several result rows also
            // give Guid.Empty.
            Guid result = Guid.Empty;
            if (serviceId == Guid.Empty)
                return result;

            DataTable dt = FragmentRequestBase.SimpleLoad(
                 SPSDataEngineSchemaReader.ClassGetIDFromName("SpsArticleClassBase"),
                 "T(SPSTargetingClassTarget).ID as TargetId",
                 string.Format("ID = '{0}'", serviceId));

            if (dt.Rows.Count == 1)
            {
                result = (Guid)dt.Rows[0]["TargetId"];
            }

            return result;
        }

        /// <summary>
        /// Gets top combined service info.
        /// </summary>
        /// <param name="servicesList">The services list.</param>
        /// <returns>Top combined service info.</returns>
        private static ShoppingCartItem GetTopCombinedServiceInfo(List<ShoppingCartItem> servicesList)
        {
            // ForEach keeps overwriting the variable, so the last top-level combined item wins and
            // null means none was found.
            ShoppingCartItem topCombinedService = null;
            if (servicesList != null)
            {
                servicesList.ForEach((cartItemInfo) =>
                {
                    if (cartItemInfo.ParentServiceId == Guid.Empty && cartItemInfo.IsCombinedService)
                    {
                        topCombinedService = cartItemInfo;
                    }
                });
            }

            return topCombinedService;
        }

        /// <summary>
        /// Compares service by position.
        /// </summary>
        /// <param name="cartItem1">The cart item1.</param>
        /// <param name="cartItem2">The cart item2.</param>
        /// <returns><c>1</c>, if cart item 2 is bigger (comparison (by position) to cart item one) than the first cart item,
        /// <c>-1</c>, if cart item 1 is bigger (comparison (by position) to cart item two) than the second cart item,
        /// <c>0</c>, if both cart items are equals.</returns>
        private static int CompareServiceByPosition(ShoppingCartItem cartItem1, ShoppingCartItem cartItem2)
        {
            // Sorts ascending by position; because List.Sort is not stable, items with equal
            // positions keep no defined order.
            if (cartItem1.PositionInCombinedService > cartItem2.PositionInCombinedService)
            {
                return 1;
            }
            else if (cartItem1.PositionInCombinedService < cartItem2.PositionInCombinedService)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Remove items with all related items.
        /// </summary>
        /// <param name="cartItemsId">The cart items to remove.</param>
        public static void RemoveItemsWithAllRelated(Guid[] cartItemsId)
        {
            // Which related items get removed is decided by the catalog shopping cart service;
            // afterwards the session count is rebuilt.
            if (cartItemsId == null || cartItemsId.Length == 0)
                return;

            ((ICatalogShoppingCart)PortalServices.GetShoppingCartService()).RemoveItems(cartItemsId);
            RecalculateItemsCount(); 
        }

        /// <summary>
        /// Removes items from cart.
        /// </summary>
        /// <param name="cartItemsId">Array of items to remove.</param>
        public static void RemoveItems(Guid[] cartItemsId)
        {
            if (cartItemsId == null || cartItemsId.Length == 0)
                return;

            // Passing no relations dictionary makes RemoveCartItems delete the custom forms of the
            // removed items.
            RemoveCartItems(GetShoppingCartId(), new List<Guid>(cartItemsId), false, null);
            RecalculateItemsCount();
        }

		/// <summary>
		/// Removes item from the shopping cart and save information necessary for restoring dependcy items.
		/// </summary>
		/// <param name="cartItemsId">The cart items id.</param>
		public static void RemoveItemsForCombinedServiceUpdate(Guid[] cartItemsId)
		{
			if (cartItemsId == null || cartItemsId.Length == 0)
				return;

			// The filled dictionary replaces whatever was stored under the same session key, so
			// only the relations of the latest removal can be restored by GetSavedRelations.
			var relations = new Dictionary<string, Guid[]>();
			RemoveCartItems(GetShoppingCartId(), new List<Guid>(cartItemsId), false, relations);
			SessionHelper.Set(_relationsKey, relations);
			RecalculateItemsCount();
		}

        /// <summary>
        /// Calculates cart total.
        /// </summary>
        /// <returns>Total prices for currently logged user shopping cart.</returns>
        public static OrderCostsInfo CalculateCartTotal()
        {
            // The totals are computed by the shopping cart service for the current cart id.
            return PortalServices.GetShoppingCartService().CalculateCosts(GetShoppingCartId());
        }

        /// <summary>
        /// Clear cart.
        /// </summary>
        public static void ClearCart()
        {
            PortalServices.GetShoppingCartService().ClearShoppingCart(GetShoppingCartId());
            RecalculateItemsCount();
        }
       
        /// <summary>
        /// Update Shopping Cart field with defined value.
        /// </summary>
        /// <param name="className">Shopping Cart class name.</param>
        /// <param name="fieldName">Field to change name.</param>
        /// <param name="value">Value for change.</param>
        public static void UpdateShoppingCartField(string className, string fieldName, object value)
        {
            // Empty names or a null value are ignored without error; DBNull.Value is not null, so
            // it can still be used to clear a field.
            if (!string.IsNullOrEmpty(className) && !string.IsNullOrEmpty(fieldName) && value != null)
            {
                var cartObject = GetObject();
                cartObject[className][fieldName] = value;
                cartObject.Update();
            }
        }

        /// <summary>
        /// Gets the order form id.
        /// </summary>
        /// <returns>The order form id. </returns>
        public static Guid GetOrderFormId()
        {
            // Reads the OrderForm column of the cart's base class; a missing value yields
            // Guid.Empty.
            Guid objectId = GetShoppingCartId();
            Guid result = ConvertHelper.ParseGuid(ObjectReader.GetValue(TypeId, objectId, "RelatedSVCShoppingCartClassBase.OrderForm"), Guid.Empty);

            return result;
        }

        /// <summary>
        /// Recalculates items count
        /// </summary>
        private static void RecalculateItemsCount()
        {
            // The order type is fixed to Installation here, so the query reads AmountInstallation
            // and InstallationCharge.
            var orderType = SelfServiceOrderType.Installation;
            string chargeField = (orderType == SelfServiceOrderType.Installation) ? "Installation" : "Uninstallation";
            int itemsCount = 0;

            // One query loads every item of the cart with its OrderAmount, the service's amount
            // and charge type, and the price type defined for the item's service in an article
            // group whose article is the parent item's service.
            var itemsDt = FragmentRequestBase.SimpleLoad(ItemClassId, 
                                                     string.Format("OrderAmount, Service.Amount{0} as AdditionalAmount, Service.{0}Charge as ChargeType, " +
                                                                    "Subquery(SPSArticleGroupClassArticle as artg, artg.PriceType, artg.Article = base.Service.ID And " +
                                                                    "base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetPriceType", chargeField), 
                                                     string.Format("[Expression-ObjectID] = '{0}'", GetShoppingCartId()));


            foreach (DataRow itemRow in itemsDt.Rows)
            {
                // A missing OrderAmount or service amount counts as 1 and a missing charge type as
                // 0.
                var orderAmount = ConvertHelper.ParseInt(itemRow["OrderAmount"], 1);
                var additionalAmount = ConvertHelper.ParseInt(itemRow["AdditionalAmount"], 1);
                var chargetype = (InstallationCharge)ConvertHelper.ParseInt(itemRow["ChargeType"], 0);

                // For per-unit charging, OrderAmount 2 with service amount 3 counts 6, but only 2
                // when the set's price type is also PerUnit; any other charge type also counts 2.
                if (chargetype == InstallationCharge.PerUnit) //per unit
                {
                    var chargePerUnit = false;

                    //Check if service is mandatory component of a set of services and if the price type per unit for this service is selected.
					if (itemRow["ServiceSetPriceType"] is int)
					{
						ServicePriceType setPricetype;
						switch (setPricetype = (ServicePriceType)itemRow["ServiceSetPriceType"])
						{
							case ServicePriceType.PerUnit:
								chargePerUnit = true;
								break;
							default:
								break;
						}
					}

                    if (!chargePerUnit)
                    {
                        itemsCount += orderAmount * additionalAmount;
					}
                    else
                    {
                        itemsCount += orderAmount;
                    }
                }
                else
                {
                    itemsCount += orderAmount; 
                }
            }

            //Sets items count property
            ShoppingCartItemsCount = itemsCount;
        }

        /// <summary>
        /// Gets cart object.
        /// </summary>
        /// <returns></returns>
        private static SPSObject GetObject()
        {
            // The cart object is loaded fresh on every call.
            Guid shoppingCartObjectId = GetShoppingCartId();
            return ObjectRequest.GetSPSObject(TypeId, shoppingCartObjectId);
        }

        /// <summary>
        /// Updates cart item order amount.
        /// </summary>
        /// <param name="cartItemId"></param>
        /// <param name="orderAmount"></param>
        public static void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount)
        {
            // The cart service applies the new amount, and the recount then brings the session
            // count in line with it.
            PortalServices.GetShoppingCartService().UpdateCartItemOrderAmount(GetShoppingCartId(), cartItemId, orderAmount);
            RecalculateItemsCount();
        }

        /// <summary>
        /// Updates cart item technical target.
        /// </summary>
        /// <param name="cartItemId">The cart item id.</param>
        /// <param name="techicalTargetObjectId">The technical target object id.</param>
        /// <returns>Returns true if update is successfull</returns>
        public static bool UpdateCartItemTecnicalTarget(Guid cartItemId, Guid techicalTargetObjectId)
        {
            return UpdateCartItemTecnicalTarget(cartItemId, techicalTargetObjectId, Guid.Empty);
        }

        /// <summary>
        /// Updates cart item technical target.
        /// </summary>
        /// <param name="cartItemId">The cart item id.</param>
        /// <param name="techicalTargetObjectId">The technical target object id.</param>
        /// <returns>Returns true if update is successfull</returns>
        public static bool UpdateCartItemTecnicalTarget(
            Guid cartItemId, Guid techicalTargetObjectId, Guid targetServiceId)
        {
            bool result = false;
            // Locking on the type object serializes these updates within this process only.
            lock (typeof(ShoppingCartHelper))
            {
                SPSFragment shoppingCartItem = FragmentRequest.GetSPSFragment(ItemClassId, cartItemId);
                // The fragment must belong to the current user's cart; otherwise nothing is
                // written and false is returned.
                if ((Guid)shoppingCartItem["Expression-ObjectID"] == GetShoppingCartId())
                {
                    // Guid.Empty clears the column to DBNull instead of storing an empty id.
                    shoppingCartItem["TechnicalTarget"] = techicalTargetObjectId != Guid.Empty ? techicalTargetObjectId : (object)DBNull.Value; 
                    shoppingCartItem["ProvisioningTargetService"] = targetServiceId != Guid.Empty ? targetServiceId : (object)DBNull.Value; 
                    shoppingCartItem.Update();

                    result = true;
                }
                return result;
            }
        }
        
        /// <summary>
        /// Check user's permissions for custom form.
        /// </summary>
        /// <param name="customFormTypeID"></param>
        /// <returns>User has/not permissions for custom form's fields modification.</returns>
        public static bool UserHasPermissionsForCustomForm(Guid customFormTypeID)
        {
            return PermissionHelper.CurrentUserHasPermissionsForCI(customFormTypeID);
        }

		/// <summary>
		/// Gets info about all service items of a combined service which is necessary for adding the combined service to the cart.
		/// </summary>
		/// <param name="cartItemId">This item is the first one in the array.it is main service of combined service. It can be null</param>
		/// <param name="withCombinedServiceItem">if true returns service info for bundled service too</param>
		/// <returns>array of service infos</returns>
        public static ShoppingCartItem[] GetCombinedServiceServicesInfo(Guid cartItemId, bool withCombinedServiceItem)
        {
			// Loads the given item and its descendants up to four levels below it through
			// ParentItem chains, limited to the current cart; an empty id gives an empty array.
			List<ShoppingCartItem> result = new List<ShoppingCartItem>();
			if (cartItemId != Guid.Empty)
			{
				DataTable dataTable = FragmentRequestBase.SimpleLoad(ItemClassId,
				   "ID, Service, ParentItem, ParentItem.Service as ParentServiceID, ServiceElement,\r\n\t\t\t\t\t\tService.AllowIdenticalInstances as AllowIdenticalInstances, Service.CreateMultipleBookings as CreateMultipleBookings",
				   string.Format("[Expression-ObjectID] = '{0}' AND \r\n\t\t\t\t\t(ID = '{1}' OR ParentItem = '{1}' OR ParentItem.ParentItem = '{1}' OR ParentItem.ParentItem.ParentItem = '{1}' \r\n\t\t\t\t\t\tOR ParentItem.ParentItem.ParentItem.ParentItem = '{1}')", GetShoppingCartId(), cartItemId));

				// Positions start at 1 and follow the order of the query result; a skipped
				// combined item takes no position, but a row without a service still uses one.
				int positionInCombinedService = 0;

				foreach (DataRow currentItem in dataTable.Rows)
				{
					Guid id = ConvertHelper.ParseGuid(currentItem["ID"], Guid.Empty);

					if (withCombinedServiceItem == false && id == cartItemId)
						continue;

					Guid parentItem = ConvertHelper.ParseGuid(currentItem["ParentItem"], Guid.Empty);
					Guid serviceId = ConvertHelper.ParseGuid(currentItem["Service"], Guid.Empty);
					Guid parentServiceId = ConvertHelper.ParseGuid(currentItem["ParentServiceID"], Guid.Empty);
					Guid serviceElementId = ConvertHelper.ParseGuid(currentItem["ServiceElement"], Guid.Empty);

					// Only the value 1 counts as true, and anything else, including null, is
					// false.
					bool AllowIdenticalInstances = ConvertHelper.ParseInt(currentItem["AllowIdenticalInstances"], 0) == 1;
					bool CreateMultipleBookings = ConvertHelper.ParseInt(currentItem["CreateMultipleBookings"], 0) == 1;
					positionInCombinedService++;
					if (serviceId != Guid.Empty)
					{
						ShoppingCartItem itemInfo = new ShoppingCartItem(serviceId);
						itemInfo.ID = id;
						itemInfo.ParentItemId = parentItem;
						itemInfo.ParentServiceId = parentServiceId;
						itemInfo.AllowIdenticalInstances = AllowIdenticalInstances;
						itemInfo.CreateMultipleBookings = CreateMultipleBookings;
						itemInfo.PositionInCombinedService = positionInCombinedService;
						itemInfo.ServiceElementId = serviceElementId;
						result.Add(itemInfo);
					}
				}
            }
            return result.ToArray();
        }

        /// <summary>
        /// Creates and returns relations for all instances in shopping cart.
        /// </summary>
        /// <param name="orderRecipient">Order recipient object id.</param>
        /// <returns>Dictionary with relations.</returns>
		public static Dictionary<Guid, Guid[]> BuildRequiredCartItemsRelations(Guid orderRecipient)
		{
			return BuildRequiredCartItemsRelations(orderRecipient, null);
		}

        /// <summary>
        /// Creates and returns relations for all instances in shopping cart.
        /// </summary>
        /// <param name="orderRecipient">Order recipient object id.</param>
		/// <param name="itemServices">The provided dictionary will be filled with the item id and the corresponding service id.</param>
        /// <returns>Dictionary with relations.</returns>
        public static Dictionary<Guid, Guid[]> BuildRequiredCartItemsRelations(Guid orderRecipient, Dictionary<Guid, Guid> itemServices)
        {
            // The result maps each cart item id to the ids of cart items it requires, directly or
            // through its child items.
            Dictionary<Guid, Guid[]> result = new Dictionary<Guid, Guid[]>();

            DataTable cartItemsSqlResult = FragmentRequestBase.SimpleLoad(ItemClassId, "ID, ParentItem, Service, ParentItem.Service As ParentItemService",
                string.Format("[Expression-ObjectId] = '{0}'", GetShoppingCartId()));

            // An empty cart returns an empty map without asking the order service.
            if (cartItemsSqlResult.Rows.Count == 0)
                return result;

            List<Guid> serviceIds = new List<Guid>();
            Dictionary<Guid, Guid> itemServicesParents = new Dictionary<Guid, Guid>();
            Dictionary<Guid, Guid[]> itemServicesDictionary = new Dictionary<Guid, Guid[]>();

            foreach (DataRow row in cartItemsSqlResult.Rows)
            {
                Guid serviceId = (Guid)row["Service"];
                Guid cartItemId = (Guid)row["ID"];

				if (itemServices != null)
				{
					// Dictionary.Add throws on a repeated key, so the caller's dictionary must not
					// already contain these item ids.
					itemServices.Add(cartItemId, serviceId);
				}

                Guid parentItemId = ConvertHelper.ParseGuid(row["ParentItem"], Guid.Empty);

                // Collects distinct service ids for a single request to the order service.
                if (!serviceIds.Contains(serviceId)) serviceIds.Add(serviceId);

                if (parentItemId != Guid.Empty)
                    itemServicesParents.Add(cartItemId, parentItemId);

                // Maps each service id to all cart items that use it.
                AddValues(itemServicesDictionary, serviceId, cartItemId);
            }

            // Required services are resolved for the order recipient; only those that are also in
            // the cart are considered.
            var requiredServices = PortalServices.GetOrderService().GetDirectRequiredServices(serviceIds.ToArray(), orderRecipient);
            if (requiredServices.Length == 0)
                return result;
            
            foreach (var kvp in requiredServices)
            {
                foreach (var reqServiceId in kvp.Value)
                {
                    if (!serviceIds.Contains(reqServiceId))
                        continue;

                    // Every item of the requiring service is linked to every item of the required
                    // service. For example, item A of service S with parent P and grandparent G,
                    // where S requires R held by item B, adds B to the entries for A, P and G.
                    foreach (var serviceItemId in itemServicesDictionary[kvp.Key])
                    {
                        foreach (var reqServiceItemId in itemServicesDictionary[reqServiceId])
                        {
                            AddValues(result, serviceItemId, reqServiceItemId);

                            Guid serviceItemParentId;
                            if (itemServicesParents.TryGetValue(serviceItemId, out serviceItemParentId))
                            {
                                AddValues(result, serviceItemParentId, reqServiceItemId);

                                // The same variable is reused for the grandparent, so relations
                                // climb at most two levels above the item.
                                if (itemServicesParents.TryGetValue(serviceItemParentId,out serviceItemParentId))
                                {
                                    AddValues(result, serviceItemParentId, reqServiceItemId);
                                }
                            }

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds value/s to the result dictionary for key.
        /// </summary>
        /// <param name="result">Result dictionary.</param>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        private static void AddValues(IDictionary<Guid, Guid[]> result, Guid key, Guid value)
        {
            // Each append copies the array, and duplicates are kept, so the same required item can
            // appear more than once for a key.
            if (result.ContainsKey(key))
            {
                var buff = new List<Guid>(result[key]);
                buff.Add(value);
                result[key] = buff.ToArray();
            }
            else
                result.Add(key, new [] { value });
        }

        /// <summary>
        /// Finds cart items.
        /// </summary>
        /// <param name="serviceInfos">Service information.</param>
        /// <param name="serviceId">Service indentification.</param>
        /// <returns>Array of cart items</returns>
        public static ShoppingCartItem[] FindCartItems(ShoppingCartItem[] serviceInfos, Guid serviceId)
        {
            // A linear scan returning every info with the matching service, in input order.
            var itemsList = new List<ShoppingCartItem>();
            foreach (ShoppingCartItem info in serviceInfos)
            {
                if (info.ServiceId == serviceId)
                {
                    itemsList.Add(info);
                }
            }

            return itemsList.ToArray();
        }

		/// <summary>
		/// Removes items and children from the cart.
		/// </summary>
		/// <param name="cartObjectId">The cart object id.</param>
		/// <param name="cartItemsId">The cart items to remove.</param>
        internal static void RemoveItemsWithParentAndChilds(Guid cartObjectId, List<Guid> cartItemsId)
        {
            // The caller's list is extended in place with the related items reported by the cart
            // service, and then all of them are removed together.
            if (cartItemsId != null && cartItemsId.Count > 0)
            {
                Dictionary<Guid, string> itemsToRemove = PortalServices.GetShoppingCartService().CollectsRelatedItemsForRemoval(cartObjectId, cartItemsId, SessionHelper.CurrentOrderRecipient);
                if (itemsToRemove != null)
                {
                    foreach (var kvp in itemsToRemove)
                    {
                        if (!cartItemsId.Contains(kvp.Key))
                        {
                            cartItemsId.Add(kvp.Key);
                        }
                    }
                }
                
                PortalServices.GetShoppingCartService().RemoveItems(cartObjectId, cartItemsId.ToArray(), SessionHelper.CurrentOrderRecipient);
                RecalculateItemsCount();
            }
        }

		/// <summary>
		/// Gets the saved relations for cart items. Cleares stored relations when done.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <returns></returns>
		internal static Guid[][] GetSavedRelations(ShoppingCartItem[] items)
		{
			Guid[][] result = null;
			// The entry is cleared before use, so saved relations are handed out at most once.
			IDictionary<string, Guid[]> storedRelations = SessionHelper.Get<IDictionary<string, Guid[]>>(_relationsKey);
			SessionHelper.Clear(_relationsKey);
			if (storedRelations != null && storedRelations.Count > 0)
			{
				// The result runs parallel to the items: an entry stays null when no relation
				// matches, and the whole result is null when nothing was stored.
				int count = items.Length;
				result = new Guid[count][];
				for (int i = 0; i < count; i++)
				{
					ShoppingCartItem item = items[i];
					int j = 0;
					// Stored keys are full service paths from the root down to the item, so
					// matching by suffix lets "P_S" find a stored "R_P_S".
					string mainKey = JoinIDs(item.ParentServiceId == Guid.Empty
						? new Guid[] { item.ServiceId }
						: new Guid[] { item.ParentServiceId, item.ServiceId });
					string foundKeyWithSuffix = GetKeyEndingWith(storedRelations, mainKey);
					// Keys made unique with "_1", "_2" suffixes are tried next, up to one more
					// than the number of stored keys.
					while (string.IsNullOrEmpty(foundKeyWithSuffix) && !(j > storedRelations.Count))
					{
						foundKeyWithSuffix = GetKeyEndingWith(storedRelations, string.Format("{0}_{1}", mainKey, ++j));
					}

					if (!string.IsNullOrEmpty(foundKeyWithSuffix))
					{
						Guid[] relationItem = storedRelations[foundKeyWithSuffix];
						// The entry holds the service id, the form id that RemoveCartItems
						// replaced with UsedInType, and the technical target; removing the key
						// lets the next item of the same service take the next entry.
						result[i] = new Guid[] { item.ServiceId, relationItem[0], relationItem[1] };
						storedRelations.Remove(foundKeyWithSuffix);
					}
				}

				//remove forms where  there is no corresponding item in cart 
				if (storedRelations.Count > 0)
				{
					// Relations left over belong to no re-added item, so their custom forms, found
					// through UsedInType, are deleted.
					var emptyFrmIds = new List<Guid>();
					foreach (Guid[] relationItem in storedRelations.Values)
					{
						if (relationItem != null && relationItem.Length > 0 && relationItem[0] != Guid.Empty)
						{
							emptyFrmIds.Add(relationItem[0]);
						}
					}

					var dataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
						"ID, UsedInType, TypeID", AsqlHelper.BuildInCondition("UsedInType", emptyFrmIds));

					foreach (DataRow row in dataTable.Rows)
					{
						Guid typeId = ConvertHelper.ParseGuid(row["TypeID"]);
						Guid usedInTypeId = ConvertHelper.ParseGuid(row["UsedInType"]);
						SPSObject formObject = ObjectRequest.GetSPSObject(typeId, usedInTypeId);
						// Only SPSSecurityException is swallowed, leaving the form in place; any
						// other exception from Delete propagates.
						try
						{
							formObject.Delete();
						}
						catch (talnerex.SPS.DataLayer.Security.SPSSecurityException)
						{
							// It is not a problem if I cannot delete. It will be just orphaned custom form.
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first key in enumeration order that ends with the suffix, ignoring case, or
		/// null when none does.
		/// </summary>
		private static string GetKeyEndingWith(IDictionary<string, Guid[]> dict, string keySuffix)
		{
			foreach (string key in dict.Keys)
			{
				if (key.EndsWith(keySuffix, StringComparison.InvariantCultureIgnoreCase))
				{
					return key;
				}
			}
			return null;
		}

		/// <summary>
		/// Get all corresponding child items
		/// </summary>
		/// <param name="cartItems">The parent items</param>
		/// <param name="cartObjectId"></param>
		/// <returns>A dictionary containing cart items and service names</returns>
        internal static Dictionary<Guid, string> GetRelatedChildItems(List<Guid> cartItems, Guid cartObjectId)
        {
            // Returns item id and service name for the given items and up to four levels of their
            // descendants in the given cart, using SSPName when set and Name otherwise.
            var result = new Dictionary<Guid, string>();
            if (cartItems != null && cartItems.Count > 0)
            {
                FragmentRequestBase fr = new FragmentRequestBase(ItemClassId, ColumnSelectOption.Collective, "ID, ISNULL(Service.SSPName, Service.Name) As ServiceName");

                List<String> conditions = new List<String>();
                conditions.Add(AsqlHelper.BuildInCondition("ID", cartItems));
                conditions.Add(AsqlHelper.BuildInCondition("ParentItem", cartItems));
                conditions.Add(AsqlHelper.BuildInCondition("ParentItem.ParentItem", cartItems));
                conditions.Add(AsqlHelper.BuildInCondition("ParentItem.ParentItem.ParentItem", cartItems));
                conditions.Add(AsqlHelper.BuildInCondition("ParentItem.ParentItem.ParentItem.ParentItem", cartItems));

                string idQuery = string.Join(" OR ", conditions.ToArray());

                string finalQuery = string.Format("[Expression-ObjectID] = '{0}'", cartObjectId);

                fr.Where = string.Format("({0}) AND {1}", idQuery, finalQuery);
                fr.Load();
                foreach (DataRow row in fr.DataSet.Tables[0].Rows)
                {
                    Guid cartId = ConvertHelper.ParseGuid(row["ID"]);
                    string name = row["ServiceName"].ToString();
                    // Rows with an unparsable ID are skipped, and the first name seen for an id is
                    // kept.
                    if (cartId != Guid.Empty && !result.ContainsKey(cartId))
                    {
                        result.Add(cartId, name);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Removes cart items an collects information about relations between forms and services for later restoration.
		/// </summary>
		/// <param name="cartObjectId">The cart object id.</param>
		/// <param name="removingItems">The removing items.</param>
		/// <param name="removeAll">if set to <c>true</c> [remove all].</param>
		/// <param name="relations">The relations.</param>
		private static void RemoveCartItems(Guid cartObjectId, List<Guid> removingItems, bool removeAll, IDictionary<string, Guid[]> relations)
        {
            // With removeAll the list may be empty; otherwise an empty list means nothing to do.
            if ((removingItems == null || removingItems.Count == 0) && !removeAll)
                return;

            // Maps a ServiceForm id to the very array stored in relations, so rewriting its first
            // element later also changes the stored relation.
            var fromAndTargetByService = new Dictionary<Guid, Guid[]>();
            var formIdsToRemove = new List<Guid>();
            // The whole load, change and save of the cart, including form cleanup, runs under the
            // process-wide lock.
            lock (_lockObject)
            {
                SPSObject cartObject = ObjectRequest.GetSPSObject(TypeId, cartObjectId);
                bool baseObjectChanged = false;

                if (removeAll)
                {
                    // Removing everything also detaches the cart's order form and schedules that
                    // form for deletion.
                    if (cartObject[BaseClassName]["OrderForm"] is Guid)
                    {
                        formIdsToRemove.Add((Guid)cartObject[BaseClassName]["OrderForm"]);
                        cartObject[BaseClassName]["OrderForm"] = DBNull.Value;
                        baseObjectChanged = true;
                    }
                }
                // Walks the item fragments backwards; this first pass only records data and clears
                // parent links.
                for (int i = cartObject.GetFragmentCount(ItemClassName) - 1; i >= 0; i--)
                {
                    var fragment = cartObject[ItemClassName, i];
                    var fragId = (Guid)fragment["ID"];
                    if (removeAll || removingItems.Contains(fragId))
                    {
						if (relations != null)
						{
							// Builds the key from the item's service path, which GetSavedRelations
							// later matches by suffix.
							string shoppingCartItemKey = GetShoppingCartItemKey(cartObject, fragment);

							string key = shoppingCartItemKey;
							int j = 0;
							// Items sharing the same service path get keys with "_1", "_2"
							// suffixes so none overwrites another.
							while (relations.ContainsKey(key))
							{
								key = string.Format("{0}_{1}", shoppingCartItemKey, ++j);
							}

							Guid serviceFormId = ConvertHelper.ParseGuid(fragment["ServiceForm"], Guid.Empty);
							Guid technicalTargetId = ConvertHelper.ParseGuid(fragment["TechnicalTarget"], Guid.Empty);
							// Only items with a form or a technical target are recorded, as [form
							// id, target id] with Guid.Empty for whichever is missing.
							if (serviceFormId != Guid.Empty || technicalTargetId != Guid.Empty)
							{
								Guid[] formAndTargetIds = new Guid[] { serviceFormId, technicalTargetId };
								relations.Add(key, formAndTargetIds);
								if (serviceFormId != Guid.Empty)
								{
									fromAndTargetByService.Add(serviceFormId, formAndTargetIds);
								}
							}
						}
						else
						{
							// Without a relations dictionary the item's custom form is scheduled
							// for deletion instead of being kept.
							var serviceFormId = fragment["ServiceForm"];
							if (serviceFormId is Guid)
							{
								formIdsToRemove.Add((Guid)serviceFormId);
							}
						}

						// Parent links of removed items are cleared and saved before any row is
						// deleted.
						if (fragment.IsNull("ParentItem") == false)
						{
							fragment["ParentItem"] = DBNull.Value;
							baseObjectChanged = true;
						}
					}
                }
                if (baseObjectChanged) cartObject.Update();
                // This second pass deletes every selected fragment, and the following Update saves
                // the deletions.
                for (int i = cartObject.GetFragmentCount(ItemClassName) - 1; i >= 0; i--)
                {
                    var fragment = cartObject[ItemClassName, i];
                    var fragId = (Guid)fragment["ID"];

                    if (removeAll || removingItems.Contains(fragId))
                    {
                        fragment.Delete();
                    }
                }

                cartObject.Update();

				// Without forms to delete or relations to complete, the work is done once the cart
				// is saved.
				if (formIdsToRemove.Count == 0 && fromAndTargetByService.Count == 0)
				{
					return;
				}

				// Form ids scheduled for deletion take precedence; otherwise the recorded
				// ServiceForm ids are looked up.
				string condition = formIdsToRemove.Count > 0
                    ? AsqlHelper.BuildInCondition("ID", formIdsToRemove)
						: fromAndTargetByService.Count > 0
						? AsqlHelper.BuildInCondition("ID", fromAndTargetByService.Keys)
						: "0 = 1";
                var dataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                    "ID, UsedInType, TypeID", condition);

                foreach (DataRow row in dataTable.Rows)
                {
                    Guid usedInTypeId = ConvertHelper.ParseGuid(row["UsedInType"]);
                    // In delete mode the form object is loaded by its type and UsedInType id and
                    // deleted; otherwise the recorded form id is replaced with UsedInType so the
                    // stored relation carries that id.
                    if (formIdsToRemove.Count > 0)
                    {
                        Guid typeId = ConvertHelper.ParseGuid(row["TypeID"]);
                        SPSObject formObject = ObjectRequest.GetSPSObject(typeId, usedInTypeId);
                        formObject.Delete();
                    }
                    else if (fromAndTargetByService.Count > 0)
                    {
                        Guid id = ConvertHelper.ParseGuid(row["ID"]);
                        Guid[] formAndTargetIds;
                        if (fromAndTargetByService.TryGetValue(id, out formAndTargetIds))
                        {
                            formAndTargetIds[0] = usedInTypeId;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Pushes the item's service and then each ancestor's service; Stack.ToArray returns the
		/// last pushed first, so root service R, child P and item service S give "R_P_S".
		/// </summary>
		private static string GetShoppingCartItemKey(SPSObject shoppingCart, DataRow itemFragment)
		{
			var itemServiceId = ConvertHelper.ParseGuid(itemFragment["Service"], Guid.Empty);
			var parentItemId = ConvertHelper.ParseGuid(itemFragment["ParentItem"], Guid.Empty);

			var stack = new Stack<Guid>();
			stack.Push(itemServiceId);

			while (parentItemId != Guid.Empty)
			{
				// Each step looks up the parent fragment by id in the cart and stops at a fragment
				// whose ParentItem is empty.
				var parentServiceFragment = shoppingCart[ItemClassName, parentItemId];
				parentItemId = ConvertHelper.ParseGuid(parentServiceFragment["ParentItem"], Guid.Empty);
				stack.Push(ConvertHelper.ParseGuid(parentServiceFragment["Service"], Guid.Empty));
			}
			return JoinIDs(stack.ToArray());
		}

		/// <summary>
		/// Joins the ids with underscores, each in the "D" format of 32 hex digits with hyphens.
		/// </summary>
		private static string JoinIDs(Guid[] ids)
		{
			return string.Join("_", Array.ConvertAll(ids, 
				input => input.ToString("D")));
		}
    }
}
