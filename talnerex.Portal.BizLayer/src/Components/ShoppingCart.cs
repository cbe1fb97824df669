/*
 * Manages a per-user shopping cart stored as one object whose item fragments, target fragments and
 * form references are read and written through fragment queries and object updates. Reading goes
 * GetId → GetItemsInfo → GetCosts: the cart is found or created, item rows are built into a
 * parent/child tree, optionally price-adjusted against the user's catalogs, and then folded into
 * one CalculationInfo per item. Adding goes AddServices → ValidateAddToCart →
 * AddItemsToShoppingCart; the validator stops at the first failing check, and rows are written
 * only after Success on a call that is not validate-only. Removal first widens the requested IDs
 * through CollectsRelatedItemsForRemoval, then RemoveCartItems detaches links and deletes rows.
 * The static LockObject serialises removal, order-amount updates and target updates within the
 * process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using Valnonex.Common.Extensions;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using Valnonex.Hosting.Contracts;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;

using Valnonex.Resources;
namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// A static class with no per-call state of its own: cart data is loaded from stored objects on
    /// every call. The only shared in-memory state is LockObject and the IDs resolved once when the
    /// type initialises. The lock guards RemoveCartItems, UpdateCartItemOrderAmount and
    /// UpdateCartItemTechnicalTarget, while AddItemsToShoppingCart uses a transaction scope
    /// instead.
    /// </summary>
    public static class ShoppingCart
    {
        /// <summary>
        /// These names serve as fragment keys on the cart object, for example
        /// shoppingCartObj[ItemClassName, i]. They are also passed to the schema lookups that
        /// produce the matching Guid IDs below.
        /// </summary>
        public const string BaseClassName = "SVCShoppingCartClassBase";
        public const string ItemClassName = "SVCShoppingCartClassItem";
        public const string ItemTargetClassName = "SVCShoppingCartClassTarget";

        /// <summary>
        /// Column list for one service, formatted twice by GetItemsInfo: {0} is the path prefix of
        /// the source article and {1} the alias prefix. With ("Service.", "") the first line
        /// becomes "Service.ID As ServiceID". With ("Service.AdditionalInstallationService.",
        /// "AdditionalInstallationService") it becomes "... As
        /// AdditionalInstallationServiceServiceID", the column GetItemsInfo checks to decide
        /// whether an installation service exists. HasRequiredServices is 1 when a relation row
        /// points at the article through RequiredServices, and 0 otherwise.
        /// </summary>
        private const string ServiceColumnsFormat =
            "\t{0}ID As {1}ServiceID,\r\n" +
            "\t{0}[Expression-ObjectID] As {1}ServiceObjectID,\r\n" +
            "\t{0}Name as {1}ServiceName,\r\n" +
            "\tISNULL({0}SSPName, {0}Name) as {1}ServicePortalName,\r\n" +
            "\t{0}ArticleID as {1}ServiceNumber,\r\n" +
            "\t{0}SSPImagePath As {1}PortalImagePath,\r\n" +
            "\t{0}SSPIconPath As {1}PortalIconPath,\r\n" +
            "\t{0}CreateMultipleBookings as {1}CreateMultipleBookings,\r\n" +
            "\t{0}AllowIdenticalInstances as {1}AllowIdenticalInstances,\r\n" +
            "\t{0}TargetType as {1}TargetType,\r\n" +
            "\t{0}TargetType.DisplayString as {1}TargetTypeDisplayString,\r\n" +
            "\t{0}PaymentCycle As {1}PaymentCycle,\r\n" +
            "\t{0}PaymentMethod As {1}PaymentMethod,\r\n" +
            "\t{0}PaymentCycle.DisplayString As {1}PaymentCycleDisplayString,\r\n" +
            "\t{0}PaymentMethod.DisplayString As {1}PaymentMethodDisplayString,\r\n" +
            "\t{0}Amount As {1}PaymentAmount,\r\n" +
            "\t{0}Amount__CC As {1}PaymentAmountCC,\r\n" +
            "\t{0}AdditionalInstallationCharge As {1}AdditionalInstallationCharge,\r\n" +
            "\t{0}AdditionalInstallationService.Amount As {1}AdditionalServiceAmount,\r\n" +
            "\t{0}AdditionalInstallationService As {1}AdditionalInstallationService,\r\n" +
            "\t{0}AdditionalUninstallationService As {1}AdditionalUninstallationService,\r\n" +
            "\t{0}AdditionalRepairService As {1}AdditionalRepairService,\r\n" +
            "\t{0}AmountUninstallation As {1}AmountUninstallation,\r\n" +
            "\t{0}AdditionalUnInstallationCharge As {1}AdditionalUnInstallationCharge,\r\n" +
            "\t{0}AmountRepair As {1}AmountRepair,\r\n" +
            "\t{0}AmountInstallation as {1}AmountInstallation,\r\n" +
            "\t{0}InstallationCharge as {1}ChargeType,\r\n" +
            "\t{0}UninstallationCharge as {1}UninstallChargeType,\r\n" +
            "\t{0}RepairCharge as {1}RepairChargeType,\r\n" +
            "\t{0}AdditionalRepairCharge as {1}AdditionalRepairCharge,\r\n" +
            "\t{0}SSPFormTypeID As {1}CustomFormTypeID,\r\n" +
            "\t{0}T(SPSCommonClassBase).State as {1}ServiceState,\r\n" +
            "\t{0}SSPFormIsOptional as {1}SSPFormIsOptional,\r\n" +
            "\t{0}Software as {1}SoftwareID,\r\n" +
            "\t{0}SKU as {1}SkuID,\r\n" +
            "\t{0}ServiceType as {1}ServiceType,\r\n" +
            "\t{0}ServiceType.DisplayString as {1}ServiceTypeDisplayString,\r\n" +
            "\t{0}UninstallationMode as {1}UninstallationMode,\r\n" +
            "\t{0}RepairMode as {1}RepairMode,\r\n" +
            "\t{0}SSPDescription as {1}SSPDescription,\r\n" +
            "\t{0}SSPDescriptionHTML as {1}SSPDescriptionHTML,\r\n" +
            "\t{0}InstallationCharge.DisplayString as {1}InstallationChargeDisplayString,\r\n" +
            "\t{0}RepairCharge.DisplayString as {1}RepairChargeDisplayString,\r\n" +
            "\t{0}UninstallationCharge.DisplayString as {1}UninstallationChargeDisplayString,\r\n" +
            "\t{0}AdjustmentBookingIgnoreInstallCharge as {1}AdjustmentBookingIgnoreInstallCharge,\r\n" +
            "\t{0}AdjustmentBookingIgnoreUninstallCharge as {1}AdjustmentBookingIgnoreUninstallCharge,\r\n" +
            "\t{0}InstanceTypeId as {1}InstanceTypeId,\r\n" +
            "\t{0}ProvisioningProcess as {1}ProvisioningProcess,\r\n" +
            "\t{0}MinDeliveryTime AS {1}MinDeliveryTime,\r\n" +
            "\t{0}MinDeliveryTimeUnit AS {1}MinDeliveryTimeUnit,\r\n" +
            "\t{0}MaxDeliveryTime AS {1}MaxDeliveryTime,\r\n" +
            "\t{0}MaxDeliveryTimeUnit AS {1}MaxDeliveryTimeUnit,\r\n" +
            "\t{0}PrerequisitesAsql AS {1}PrerequisitesAsql,\r\n" +
            "\t{0}UsedInTypeSPSArticleTypeService as {1}UsedInTypeSPSArticleTypeService,\r\n" +
            "\t{0}UsedInTypeSVCServiceTypeBundle as {1}UsedInTypeSVCServiceTypeBundle,\r\n" +
            "\t{0}UsedInTypeSVCServiceTypeConfigGroup as {1}UsedInTypeSVCServiceTypeConfigGroup,\r\n" +
            "\t{0}UsedInTypeSPSArticleTypeGroup as {1}UsedInTypeSPSArticleTypeGroup,\r\n" +
            "\t{0}T(SPSRatingSummaryClassBase).[Count] as {1}RateCount,\r\n" +
            "\t{0}T(SPSRatingSummaryClassBase).[Average] as {1}RateAverage,\r\n" +
            "\tCASE WHEN EXISTS(SUBQUERY(\r\n" +
            "\t\t\t\t\t\t[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS R1,\r\n" +
            "\t\t\t\t\t\tR1.id,\r\n" +
            "\t\t\t\t\t\tbase.{0}ID = R1.RequiredServices\r\n" +
            "\t\t\t\t\t)) THEN 1 ELSE 0 END AS {1}HasRequiredServices,\r\n" +
            "\t{0}Featured as {1}Featured,\r\n" +
            "\t{0}OneFromOptionalRequired as {1}OneFromOptionalRequired,\r\n" +
            "\t{0}ServiceFormMode as {1}ServiceFormMode,\r\n" +
            "\t{0}ConsiderTarget AS {1}ConsiderTarget";

        /// <summary>
        /// <see cref="object"/>, который будет играть роль механизма блокировки внутри метода для обеспечения
        /// синхронного доступа к общим ресурсам из разных потоков. Это необходимо для синхронизации потоков,
        /// отвечающих за работу с корзиной заказов. В случае, когда поток выполняет работу с корзиной, все остальные
        /// потоки переходят в режим ожидания, пока текущий поток не закончит работу и не вернет блокировку.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// Идентификатор фрагмента, содержащего информацию о корзине
        /// </summary>
        public static readonly Guid ClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName(BaseClassName);
        /// <summary>
        /// Идентификатор фрагмента, содержащего информацию о позиции корзины
        /// </summary>
        public static readonly Guid ItemClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(ItemClassName);
        /// <summary>
        /// Class of the per-item target rows. Queries in this file read and write its Target,
        /// Recipient and CartItem columns, which link one cart item to a technical target for each
        /// recipient.
        /// </summary>
        public static readonly Guid ItemTargetClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(ItemTargetClassName);
        /// <summary>
        /// Идентификатор типа, к которому относится корзина
        /// </summary>
        public static readonly Guid TypeId = SPSDataEngineSchemaReader.TypeGetIDFromName("SVCShoppingCartType");

        /// <summary>
        /// Looks up localized text through GRM, keyed by this class's type and the given resource
        /// ID.
        /// </summary>
        private static string GetResourceString(string id)
        {
            return GRM.GetString(typeof(talnerex.Portal.BizLayer.Components.ShoppingCart), id);
        }

        /// <summary>
        /// Получение корзины текущего пользователя
        /// </summary>
        /// <returns></returns>
        internal static ShoppingCartInfo GetCartInfo()
        {
            // No UserID is set, so the core overload falls back to the interactive principal.
            // ClientView = true makes GetItemsInfo run the catalog price adjustment.
            ShoppingCartRequestInfo cartRequest = new ShoppingCartRequestInfo() { ClientView = true };
            return GetCartInfo(cartRequest);
        }

        /// <summary>
        /// Same as the parameterless overload but for an explicit user, still with catalog price
        /// adjustment enabled.
        /// </summary>
        internal static ShoppingCartInfo GetCartInfo(Guid userId)
        {
            var cartRequest = new ShoppingCartRequestInfo() { UserID = userId, ClientView = true };
            return GetCartInfo(cartRequest);
        }
        /// <summary>
        /// ClientView = false skips the combined-service and catalog price adjustment in
        /// GetItemsInfo, so costs use the prices filled from the stored rows.
        /// </summary>
        public static ShoppingCartInfo GetShoppingCartForProcessing(Guid userId)
        {
            ShoppingCartRequestInfo cartRequest = new ShoppingCartRequestInfo() { UserID = userId, ClientView = false };
            return GetCartInfo(cartRequest);
        }

        /// <summary>
        /// Resolves the user, recipients and currency, finds or creates the cart, then loads the
        /// item tree and prices it. The request object is modified in place: its OrderRecipientIDs
        /// may be replaced, and GetItemsInfo reads the request again to choose catalogs.
        /// </summary>
        internal static ShoppingCartInfo GetCartInfo(ShoppingCartRequestInfo cartRequest)
        {
            var cartInfo = new ShoppingCartInfo();
            var userId = cartRequest.UserID;
            // if we don't have UserId then set to current user id
            if (userId == Guid.Empty)
            {
                // An empty UserID means the current interactive user, identified by the
                // principal's user fragment ID.
                var principal = SpsPrincipal.Current.InteractivePrincipal;
                userId = principal.Identity.UserFragmentID;
            }
            // Recipients default to the resolved user when the list is null, empty or contains
            // Guid.Empty. For example {A, Guid.Empty} becomes {userId}, which drops A.
            if (cartRequest.OrderRecipientIDs == null || !cartRequest.OrderRecipientIDs.Any() ||
                cartRequest.OrderRecipientIDs.Contains(Guid.Empty))
                cartRequest.OrderRecipientIDs = new[] { userId };

            // An explicit currency code in the request takes precedence; otherwise the user's
            // preferred currency is used. The chosen code is also stamped on the resulting costs.
            var currencyCode = cartRequest.CostsCurrencyCode;
            if (string.IsNullOrEmpty(currencyCode))
            {
                currencyCode = talnerex.Portal.BizLayer.Utility.Common.GetUserPrefferedCurrencyCode(userId);
            }

            // GetId creates and saves a new cart when the user has none, so even this read can
            // persist a cart object.
            var cartObjectId = GetId(userId);
            if (cartObjectId != Guid.Empty)
            {
                cartInfo.Requestor = userId;
                // OrderForm falls back to Guid.Empty when the related value is missing or cannot
                // be parsed as a Guid.
                cartInfo.OrderForm = ConvertHelper.ParseGuid(ObjectReader.GetValue(TypeId, cartObjectId, "Related" + BaseClassName + ".OrderForm"), Guid.Empty);
                cartInfo.ObjectId = cartObjectId;
                // Items are loaded before costs because GetCosts works on the item tree returned
                // here, not on the stored rows.
                cartInfo.Items = GetItemsInfo(cartRequest, cartObjectId);
                cartInfo.Costs = GetCosts(cartInfo.Items, currencyCode);
                cartInfo.Costs.CurrencyCode = currencyCode;
            }

            return cartInfo;
        }

        /// <summary>
        /// Returns the object ID of the user's newest cart, ordered by CreatedDate descending. When
        /// no cart row has Requestor equal to the user, it creates a new cart.
        /// </summary>
        internal static Guid GetId(Guid userId)
        {
            var request = new FragmentRequestBase(ClassBaseId, ColumnSelectOption.ExcludeAll, "[Expression-ObjectID] As ObjID, CreatedDate")
            {
                Where = $"Requestor = '{userId}'"
            };
            // Sorting by CreatedDate descending makes row 0 the most recent cart when the same
            // requestor has more than one.
            request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "CreatedDate", "Desc" }));
            request.Load();
            var dataTable = request.DataSet.Tables[0];

            if (dataTable.Rows.Count > 0)
                return (Guid)dataTable.Rows[0]["ObjID"];

            // No cart was found, so a new object is created with the current UTC time and the
            // requestor, saved by Update, and its ObjectID returned. The next call finds this row.
            var spsObject = ObjectRequest.CreateObject(TypeId);
            spsObject[BaseClassName]["CreatedDate"] = DateTime.UtcNow;
            spsObject[BaseClassName]["Requestor"] = userId;
            spsObject.Update();

            return spsObject.ObjectID;
        }

        /// <summary>
        /// Loads every item row of the cart in one query, builds a ServiceInfo and item details per
        /// row, links children to their parents, and returns only the top-level items with their
        /// subtrees in Items. With ClientView set, it also applies combined-service adjustments and
        /// catalog price adjustment. Each row triggers two or three further queries, for targets
        /// and for forms.
        /// </summary>
        private static ShoppingCartItemInfoDetails[] GetItemsInfo(ShoppingCartRequestInfo shoppingCartRequest, Guid cartObjectId)
        {
            var result = new List<ShoppingCartItemInfoDetails>();
            // An empty cart ID gives an empty array without querying.
            if (cartObjectId == Guid.Empty)
            {
                return result.ToArray();
            }

            // The select list combines the service columns, the same columns for the service's
            // installation service under the AdditionalInstallationService alias prefix, the item
            // fields, and four subqueries. The subqueries read PriceType, its display string,
            // AllowChangeQuantity and AdditionalCharge from the article-group entry that links
            // this service to the parent item's service.
            var dt = FragmentRequestBase.SimpleLoad(ItemClassId,
                string.Format(ServiceColumnsFormat, "Service.", string.Empty) + "," +
                string.Format(ServiceColumnsFormat, "Service.AdditionalInstallationService.", "AdditionalInstallationService") +
                ", ServiceElement, ProvisioningTargetService, OrderAmount, ParentItem, ID,\r\n" +
                "\t\t\t\t\t\tParentItem.Service as ParentServiceID,\r\n" +
                "\t\t\t\t\t\tAddedAsRequired, ParentItem.Service.AdditionalInstallationService as ParentAdditionalService,\r\n" +
                "\t\t\t\t\t\tSubquery(SPSArticleGroupClassArticle as artg, artg.PriceType.DisplayString, artg.Article = base.Service.ID And base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetPriceTypeDisplay,\t\t\t\t\t\r\n" +
                "\t\t\t\t\t\tSubquery(SPSArticleGroupClassArticle as artg, artg.PriceType, artg.Article = base.Service.ID And base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetPriceType,\r\n" +
                "\t\t\t\t\t\tSubquery(SPSArticleGroupClassArticle as artg, artg.AllowChangeQuantity, artg.Article = base.Service.ID And base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetAllowChangeQuantity,\r\n" +
                "\t\t\t\t\t\tSubquery(SPSArticleGroupClassArticle as artg, artg.AdditionalCharge, artg.Article = base.Service.ID And base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetAdditionalCharge\r\n" +
                "\t\t\t\t\t",
                $"[Expression-ObjectID] = '{cartObjectId}'");
            // itemsInfo groups child items by the ID of their parent item. allItems keeps every
            // row in load order, so a parent can be found whichever of the two was read first.
            var itemsInfo = new Dictionary<Guid, List<ShoppingCartItemInfoDetails>>();
            var allItems = new List<ShoppingCartItemInfoDetails>();
            foreach (DataRow row in dt.Rows)
            {
                // Installation service configured on the parent item's service. It is used below
                // to flag this row as that parent's installation item.
                var parentAdditionalServiceId = ConvertHelper.ParseGuid(row["ParentAdditionalService"], Guid.Empty);
                var service = new ServiceInfo();
                ServiceHelper.FillServiceInfoFromDataRow(service, row, "", true);

                var installationServiceId =
                    ConvertHelper.ParseGuid(row["AdditionalInstallationServiceServiceID"], Guid.Empty);
                // The installation service is filled from the prefixed columns only when its ID
                // column holds a value. Otherwise InstallationService stays null, and costs treat
                // it as zero with no payment.
                if (installationServiceId != Guid.Empty)
                {
                    service.InstallationService = new ServiceInfoDetail();
                    ServiceHelper.FillServiceInfoFromDataRow(service.InstallationService, row, "AdditionalInstallationService", true);
                }

                var technicalTargets = new List<CatalogServiceTargetData>();
                // Targets are read per item from the target class, one row per recipient. Missing
                // Target or Recipient values become Guid.Empty.
                var targetsData = FragmentRequestBase.SimpleLoad(ItemTargetClassId, "Target, Recipient, CartItem", $"CartItem = '{ConvertHelper.ParseGuid(row["ID"])}'").Rows;
                if (targetsData != null && targetsData.Count > 0)
                {
                    technicalTargets.AddRange(targetsData.Cast<DataRow>().Select(targetRow => new CatalogServiceTargetData()
                    {
                        TechnicalTargetID = ConvertHelper.ParseGuid(targetRow["Target"], Guid.Empty),
                        RecipientID = ConvertHelper.ParseGuid(targetRow["Recipient"], Guid.Empty),
                    }));
                }

                var cartItemId = ConvertHelper.ParseGuid(row["ID"]);
                // Forms are first looked up through the simple service form relation. Only when
                // that returns no rows is the custom form relation to SPSCommonClassBase queried,
                // so an item carries one kind of form or the other.
                var formTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SVCShoppingCartClassItem2SvcServiceFormBase"), "FormForShoppingCarts.Recipient As RecipientID, FormForShoppingCarts.ID as ID", $"SimpleServiceForms = '{cartItemId}'");
                if (formTable.Rows.Count == 0)
                {
                    formTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SVCShoppingCartClassItem2SPSCommonClassBase"), "FormForShoppingCarts.Recipient As RecipientID, FormForShoppingCarts.ID as ID, FormForShoppingCarts.[Expression-ObjectID] as ObjectID", $"ServiceForms = '{cartItemId}'");
                }
                var catalogCustomFormData = new List<CatalogServiceFormData>();
                if (formTable.Rows != null && formTable.Rows.Count > 0)
                {
                    // FormObjectID depends on which query returned the rows. The simple-form table
                    // has no ObjectID column, so its ID serves as both FormID and FormObjectID;
                    // custom forms take the form's object ID.
                    catalogCustomFormData.AddRange(formTable.Rows.Cast<DataRow>().Select(formRow => new CatalogServiceFormData() { FormObjectID = formTable.TableName == "SchemaRelation-SVCShoppingCartClassItem2SvcServiceFormBase" ? ConvertHelper.ParseGuid(formRow["ID"], Guid.Empty) : ConvertHelper.ParseGuid(formRow["ObjectID"], Guid.Empty), FormID = ConvertHelper.ParseGuid(formRow["ID"], Guid.Empty), RecipientID = ConvertHelper.ParseGuid(formRow["RecipientID"], Guid.Empty) }));
                }

                // Columns that can be null are parsed with defaults: amount 0, combined price type
                // 0, additional charge 0, flags false and IDs Guid.Empty. IsCombinedService is
                // true for every service type other than PortalConsts.ServiceTypeID.
                var shoppingCartItem = new ShoppingCartItemInfoDetails(service.ID)
                {
                    Service = service,
                    ID = ConvertHelper.ParseGuid(row["ID"], Guid.Empty),
                    ParentItem = ConvertHelper.ParseGuid(row["ParentItem"], Guid.Empty),
                    Amount = ConvertHelper.ParseInt(row["OrderAmount"], 0),
                    FormData = catalogCustomFormData.ToArray(),
                    TargetData = technicalTargets.ToArray(),
                    AddedAsRequired = ConvertHelper.ParseBool(row["AddedAsRequired"], false),
                    IsCombinedService = service.TypeID != PortalConsts.ServiceTypeID,
                    ParentServiceId = ConvertHelper.ParseGuid(row["ParentServiceID"], Guid.Empty),
                    CombinedServicePriceType = ConvertHelper.ParseInt(row["ServiceSetPriceType"], 0),
                    CombinedServicePriceTypeString = ConvertHelper.ParseString(row["ServiceSetPriceTypeDisplay"], string.Empty),
                    CombinedServiceAdditionalCharge = ConvertHelper.ParseDecimal(row["ServiceSetAdditionalCharge"], decimal.Zero),
                    CombinedServiceAllowChangeQuantity = ConvertHelper.ParseBool(row["ServiceSetAllowChangeQuantity"], false),
                    TargetServiceId = ConvertHelper.ParseGuid(row["ProvisioningTargetService"], Guid.Empty),
                    ServiceElementId = ConvertHelper.ParseGuid(row["ServiceElement"], Guid.Empty),
                    Price = service.Price
                };
                // An item counts as an installation item only when its parent's service names an
                // installation service and that ID equals this item's service. Without a parent,
                // the value would compare against Guid.Empty, and the guard keeps the flag false.
                shoppingCartItem.IsAdditionalService = parentAdditionalServiceId != Guid.Empty &&
                                                        parentAdditionalServiceId == shoppingCartItem.ServiceId;
                // Child items and items added as required can be neither removed nor changed in
                // quantity. A top-level item whose service creates multiple bookings can be
                // removed, but its amount cannot change.
                var isTreeItem = shoppingCartItem.ParentItem != Guid.Empty;
                shoppingCartItem.RemoveAllowed = !isTreeItem && !shoppingCartItem.AddedAsRequired;
                shoppingCartItem.ChangeOrderAmountAllowed = !isTreeItem && !shoppingCartItem.AddedAsRequired && !service.CreateMultipleBookings;

                // Children are grouped by parent ID; only parentless rows become roots of the
                // returned array.
                if (shoppingCartItem.ParentItem != Guid.Empty)
                {
                    if (!itemsInfo.TryGetValue(shoppingCartItem.ParentItem, out var items))
                    {
                        items = new List<ShoppingCartItemInfoDetails>();
                        itemsInfo.Add(shoppingCartItem.ParentItem, items);
                    }
                    items.Add(shoppingCartItem);
                }
                else
                {
                    result.Add(shoppingCartItem);
                }
                allItems.Add(shoppingCartItem);
            }

            // Each parent's Items array is set from its group. A row whose ParentItem matches no
            // loaded item is attached to nothing, so it is missing from the returned tree.
            foreach (var pair in itemsInfo)
            {
                foreach (var parentItem in allItems.Where(shoppingCartItem => shoppingCartItem.ID == pair.Key))
                {
                    parentItem.Items = pair.Value.ToArray();
                }
            }

            // ClientView requests catalog-aware prices. The service catalog portfolio is resolved
            // from the service locator and applied to every root and, through the hierarchy walk,
            // to every descendant.
            if (shoppingCartRequest.ClientView)
            {
                var portfolio = DependencyResolver.ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
                // A catalog in the request restricts pricing to that single catalog; otherwise all
                // catalogs available to the order recipients are used.
                var allowedCatalogs = shoppingCartRequest.CatalogID != Guid.Empty
                    ? new[] { shoppingCartRequest.CatalogID }
                    : portfolio.GetUserCatalogIDs(shoppingCartRequest.OrderRecipientIDs);

                foreach (var shoppingCartItem in result)
                {
                    // Combined roots are rebuilt from the combined-service definition in the
                    // allowed catalogs, so their children take price types and charges from it
                    // before AdjustServicePrices runs.
                    if (shoppingCartItem.IsCombinedService)
                    {
                        var combinedServiceType = talnerex.Portal.Bizlayer.Components.CombinedServiceBuilder.GetCombinedServiceTypeFromTypeId(shoppingCartItem.Service.TypeID);
                        var services = new talnerex.Portal.Bizlayer.Components.CombinedServiceBuilder(allowedCatalogs);
                        var serviceSetElement = services.GetCombinedServiceInfoById(shoppingCartItem.Service.ID, combinedServiceType);
                        ApplyCombinedServiceAdjustments(shoppingCartItem, serviceSetElement);
                    }

                    var parentService = (IServicePriceData)null;
                    if (shoppingCartItem.ParentItem != Guid.Empty)
                    {
                        parentService = allItems.Find(cartItem => cartItem.ID == shoppingCartItem.ParentItem).Service;
                    }

                    // adjust prices are done on SVC level
                    portfolio.AdjustServicePrices(shoppingCartItem.Service, allowedCatalogs, parentService, false);

                    // The installation service is priced against the main service's own catalog
                    // only, and only when the main service reports one.
                    if (shoppingCartItem.Service.InstallationService != null && shoppingCartItem.Service.Catalog != null)
                    {
                        portfolio.AdjustServicePrices(shoppingCartItem.Service.InstallationService,
                       new[] { shoppingCartItem.Service.Catalog.Id }, null, false);
                    }

                    // Every descendant is marked with the root's service ID as
                    // TopCombinedServiceId and price-adjusted with the same catalog list.
                    if (shoppingCartItem.Items != null)
                    {
                        Hierarchy.PassThrougHierarchy(shoppingCartItem.Items, ci => ci.Items, ci =>
                        {
                            if (ci.Service != null)
                            {
                                ci.Service.TopCombinedServiceId = shoppingCartItem.ServiceId;
                                portfolio.AdjustServicePrices(ci.Service, allowedCatalogs, parentService, false);
                            }
                        });
                    }
                }
            }

            // Only top-level items are returned; children are reachable through Items.
            return result.ToArray();
        }

        /// <summary>
        /// Turns an installation item into a free one: price zero, payment method NoPayment and
        /// cycle OneTime. The display strings come from the matching pickup lists. A null item is
        /// ignored.
        /// </summary>
        private static void InstallationServiceSkipCharge(ShoppingCartItemInfoDetails installationServiceCartItem)
        {
            if (installationServiceCartItem != null)
            {
                installationServiceCartItem.Service.Price = decimal.Zero;
                installationServiceCartItem.Service.PaymentMethod = PaymentMethod.NoPayment;
                installationServiceCartItem.Service.PaymentMethodDisplayString =
                    PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod", "DisplayString", "Value",
                        (int)PaymentMethod.NoPayment);
                installationServiceCartItem.Service.PaymentCycle = PaymentCycle.OneTime;
                installationServiceCartItem.Service.PaymentCycleDisplayString =
                    PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentCycle", "DisplayString", "Value",
                        (int)PaymentCycle.OneTime);
            }
        }

        /// <summary>
        /// Walks the combined-service definition alongside the cart subtree. Installation children
        /// take the definition's installation service. Other children are matched to the first
        /// definition element with the same service, parent service and group, copy its pricing,
        /// and recurse into their own children with that element. Nothing happens when the item has
        /// no children or the definition is null.
        /// </summary>
        private static void ApplyCombinedServiceAdjustments(ShoppingCartItemInfoDetails parentCartItem, talnerex.Portal.Common.DataContracts.CombinedServiceInfo serviceSetElement)
        {
            if (parentCartItem?.Items == null || serviceSetElement == null)
                return;
            foreach (var serviceItemInfoDetails in parentCartItem.Items)
            {
                // This is the configured installation service for a combined service (serviceItemInfoDetails.IsAdditionalService == true)
                if (serviceItemInfoDetails.IsAdditionalService)
                {
                    // Without an installation service configured in the definition, the cart's
                    // installation child keeps its loaded values.
                    if (serviceSetElement.InstallationInfo?.AdditionalService != null)
                    {
                        serviceItemInfoDetails.Service.Initialize(serviceSetElement.InstallationInfo.AdditionalService);
                        // The parent's InstallationService is replaced as well, so
                        // GetCartItemsCosts reads the definition's installation price for the
                        // parent.
                        parentCartItem.Service.InstallationService = serviceSetElement.InstallationInfo.AdditionalService;
                        serviceItemInfoDetails.Service.PriceAdjusted = serviceSetElement.InstallationInfo.AdditionalService.PriceAdjusted;
                        // If parent combined service has ServicePriceType "On State Child Service", it should skip installation service charge too!
                        if (parentCartItem.Service.PriceType == ServicePriceType.OnStateComponentService || parentCartItem.Service.PriceType == ServicePriceType.OnStateProvisioningService)
                        {
                            InstallationServiceSkipCharge(serviceItemInfoDetails);
                        }
                    }
                }
                else
                {
                    // Looking for a child service of combined service in "ServiceSetElement"
                    foreach (var childService in serviceSetElement.ChildElements)
                    {
                        // All three IDs must match. A child whose combination is not in the
                        // definition keeps its loaded values, and its subtree is not visited.
                        if (childService.ID == serviceItemInfoDetails.ServiceId && childService.ParentService.ID == serviceItemInfoDetails.ParentServiceId && childService.ServiceGroupId == serviceItemInfoDetails.ServiceElementId)
                        {
                            serviceItemInfoDetails.Service.Initialize(childService);
                            // Setting "PriceAdjusted". This value is used to display Catalog Price when "PriceType" is "Included in combining service":
                            serviceItemInfoDetails.Service.PriceAdjusted = childService.PriceAdjusted;
                            // The item-level Price is copied separately from the service fields
                            // set by Initialize.
                            serviceItemInfoDetails.Price = childService.Price;
                            serviceItemInfoDetails.Service.PriceType = childService.PriceType;
                            serviceItemInfoDetails.Service.ChargeInSet = childService.ChargeInSet;
                            // Duplicate this value to display price type on CATALOG level. Usually ShoppingCartItem added as child has "ServicePriceType" None(0). Need to update it here.
                            serviceItemInfoDetails.CombinedServicePriceType = (int)serviceItemInfoDetails.Service.PriceType;
                            // The display text comes from the service-set payment method pickup
                            // list, keyed by the numeric price type just copied.
                            serviceItemInfoDetails.CombinedServicePriceTypeString = PickupBroker.Instance.GetPickupValueString("SVCServiceSetPickupPaymentMethod", "DisplayString", "Value", (int)serviceItemInfoDetails.Service.PriceType);
                            // ChargeInSet becomes the additional charge that GetCartItemsCosts
                            // uses as the payment amount for OnStateProvisioningService children.
                            serviceItemInfoDetails.CombinedServiceAdditionalCharge = serviceItemInfoDetails.Service.ChargeInSet;
                            // The recursion passes the matched element as the new definition, so
                            // nested combined services are resolved level by level.
                            ApplyCombinedServiceAdjustments(serviceItemInfoDetails, childService);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes costs for a single item and its subtree. A null item yields an empty
        /// OrderCostsInfo, and an empty currency code falls back to the user's preferred currency.
        /// </summary>
        public static OrderCostsInfo GetCartItemCosts(
            ShoppingCartItemInfoDetails cartItem,
            Guid userId,
            string currencyCode)
        {
            if (cartItem != null)
            {
                if (string.IsNullOrEmpty(currencyCode))
                {
                    currencyCode = talnerex.Portal.BizLayer.Utility.Common.GetUserPrefferedCurrencyCode(userId);
                }
                var costs = GetCosts(new[] { cartItem }, currencyCode);
                costs.CurrencyCode = currencyCode;
                return costs;
            }
            return new OrderCostsInfo();
        }

        /// <summary>
        /// Reloads the items of the given cart and prices them in the request's currency code
        /// exactly as given, without the user-preference fallback used by GetCartInfo.
        /// </summary>
        internal static OrderCostsInfo GetCosts(ShoppingCartRequestInfo cartRequestInfo, Guid cartObjectId)
        {
            var shoppingCartInfo = GetItemsInfo(cartRequestInfo, cartObjectId);
            return GetCosts(shoppingCartInfo, cartRequestInfo.CostsCurrencyCode);
        }

        /// <summary>
        /// Flattens the tree into one CalculationInfo per item, keyed by item ID, and hands them
        /// all to Order.CalculateCosts. Passing null as the parent marks the given items as the top
        /// level.
        /// </summary>
        internal static OrderCostsInfo GetCosts(ShoppingCartItemInfoDetails[] cartItems, string currencyCode)
        {
            var calculationsDictionary = new Dictionary<Guid, CalculationInfo>();
            GetCartItemsCosts(null, cartItems, calculationsDictionary, currencyCode);
            return Order.CalculateCosts(calculationsDictionary.Values.ToArray());
        }

        /// <summary>
        /// Recursive walk in which parentItem is the item whose Items are being processed, or null
        /// at the top. Each item's record is added to calculationsDictionary before its children
        /// are visited, so children can read or change their parent's record.
        /// </summary>
        internal static void GetCartItemsCosts(
            ShoppingCartItemInfoDetails parentItem,
            ShoppingCartItemInfoDetails[] cartItems,
            Dictionary<Guid, CalculationInfo> calculationsDictionary,
            string currencyCode)
        {
            if (cartItems != null)
            {
                foreach (var cartItem in cartItems)
                {
                    var objectId = cartItem.ID;
                    var parentObjectId = cartItem.ParentItem;
                    // service could be defects a additional attributes which should be considered
                    var calculation = new CalculationInfo
                    {
                        PaymentAmount = cartItem.Service.Price,
                        CalculationPaymentMethod = cartItem.Service.PaymentMethod,
                        CalculationPaymentCycle = cartItem.Service.PaymentCycle,
                        OrderAmount = cartItem.Amount,
                        AdditionalServiceAmount = cartItem.Service.InstallationService?.Price ?? decimal.Zero,
                        AdditionalServiceAmountCC = cartItem.Service.InstallationService?.PriceCC,
                        AdditionaAmount = cartItem.Service.AmountInstallation,
                        AdditionalServicePaymentMethod = cartItem.Service.InstallationService?.PaymentMethod ??
                                                         PaymentMethod.NoPayment,
                        AdditionalServicePaymentCycle = cartItem.Service.InstallationService?.PaymentCycle ??
                                                        PaymentCycle.OneTime,
                        IsAdditionalService = cartItem.IsAdditionalService,
                    };

                    // Regular items carry their installation charge. Installation items instead
                    // have their quantity multiplied by the parent service's installation amount.
                    if (!calculation.IsAdditionalService)
                    {
                        calculation.AdditionalInstallationCharge = cartItem.Service.AdditionalInstallationCharge;
                    }
                    else
                    {
                        // Example: an installation item with Amount 1 under a parent whose
                        // AmountInstallation is 3 gets OrderAmount 3. At the top level, with no
                        // parent, it becomes 0.
                        calculation.OrderAmount *= parentItem != null ? parentItem.Service.AmountInstallation : 0;
                    }

                    calculation.ChargeType = cartItem.Service.ChargeType;

                    // Price-type rules apply only to children of a parent whose service type is
                    // not the plain service type, that is, children inside a combined service.
                    // Price types other than the three listed leave the record unchanged.
                    if (parentItem != null && parentItem.Service.TypeID != PortalConsts.ServiceTypeID)
                    {
                        switch ((ServicePriceType)cartItem.CombinedServicePriceType)
                        {
                            // Selected service 'YES' means that the price of the parent combined service should be increased by the price of the child service
                            case ServicePriceType.OnStateSurcharge:
                                // Surcharge children add their ChargeInSet to the parent's record,
                                // which already exists because parents are added before children.
                                // The child's own record keeps its normal price.
                                calculationsDictionary.TryGetValue(parentObjectId, out var calcParent);
                                if (calcParent != null)
                                {
                                    calcParent.Surcharge += cartItem.Service.ChargeInSet;
                                }
                                break;
                            // Selected service 'NO' means that the child service should be equal settings from the parent
                            case ServicePriceType.OnStateProvisioningService:
                                // Provisioning children inherit the parent's payment method and
                                // cycle, preferring the parent's already computed record and
                                // falling back to the parent service. They are charged their
                                // combined-service additional charge, without installation costs.
                                calculationsDictionary.TryGetValue(parentObjectId, out var item);
                                var newPaymentMethod = item?.CalculationPaymentMethod ??
                                                       parentItem.Service.PaymentMethod;
                                var newPaymentCycle = item?.CalculationPaymentCycle ?? parentItem.Service.PaymentCycle;
                                // When the inherited method is NoPayment, the child uses Recipient
                                // with a OneTime cycle instead, whatever cycle the parent had.
                                if (newPaymentMethod == PaymentMethod.NoPayment)
                                {
                                    newPaymentMethod = PaymentMethod.Recipient;
                                    newPaymentCycle = PaymentCycle.OneTime;
                                }

                                calculation.CalculationPaymentMethod = newPaymentMethod;
                                calculation.CalculationPaymentCycle = newPaymentCycle;
                                calculation.PaymentAmount = cartItem.CombinedServiceAdditionalCharge;
                                calculation.ConsiderAdditionalInstallationCosts = false;
                                break;
                            // Component children cost nothing: zero amount, NoPayment, OneTime and
                            // no installation costs.
                            case ServicePriceType.OnStateComponentService:
                                calculation.PaymentAmount = decimal.Zero;
                                calculation.CalculationPaymentMethod = PaymentMethod.NoPayment;
                                calculation.CalculationPaymentCycle = PaymentCycle.OneTime;
                                calculation.ConsiderAdditionalInstallationCosts = false;
                                break;
                        }
                    }

                    // Conversion to currencyCode is applied to the record before it is stored.
                    CombinedServiceCosts.ApplyCurrencyRates(cartItem.Service, calculation, currencyCode);
                    // Dictionary.Add throws if the same item ID occurs twice in the tree. The
                    // record must be stored before the recursion so the children's surcharge and
                    // provisioning rules can see it.
                    calculationsDictionary.Add(objectId, calculation);
                    if (cartItem.Items != null)
                    {
                        GetCartItemsCosts(cartItem, cartItem.Items, calculationsDictionary, currencyCode);
                    }
                }
            }
        }

        /// <summary>
        /// Prices the stored cart with a newly constructed request object, so ClientView, catalog
        /// and currency take that object's initial values.
        /// </summary>
        internal static OrderCostsInfo GetCosts(Guid cartObjectId)
        {
            return GetCosts(new ShoppingCartRequestInfo(), cartObjectId);
        }

        /// <summary>
        /// Removes items from the current user's cart, creating the cart first if the user has
        /// none. The user also serves as order recipient for the dependency lookup.
        /// </summary>
        internal static ShoppingCartItemDescriptor[] RemoveItems(Guid[] cartItemsId)
        {
            var principal = SpsPrincipal.Current.InteractivePrincipal;
            var userId = principal.Identity.UserFragmentID;
            var cartObjectId = GetId(userId);
            return RemoveItems(cartObjectId, cartItemsId, userId);
        }

        /// <summary>
        /// Either deletes the requested items together with everything tied to them, or deletes
        /// nothing and reports the extra items. Returns an empty array when deletion took place or
        /// when no IDs were passed.
        /// </summary>
        internal static ShoppingCartItemDescriptor[] RemoveItems(
            Guid cartObjectId,
            Guid[] cartItemsId,
            Guid orderRecipient)
        {
            var removingItems = new List<ShoppingCartItemDescriptor>();
            if (cartItemsId != null && cartItemsId.Length > 0)
            {
                var items = new List<Guid>(cartItemsId);
                // The list passed in is a copy, so the parent IDs that
                // CollectsRelatedItemsForRemoval appends do not change the caller's array.
                var removedItems = CollectsRelatedItemsForRemoval(cartItemsId.ToList(), cartObjectId, orderRecipient);
                // More collected items than requested means removal would take other items with
                // it. Example: removing one child of a combined service also pulls in its top
                // parent and that parent's other descendants, so the count exceeds 1.
                var isForDeletion = removedItems.Count > cartItemsId.Length;
                if (isForDeletion)
                {
                    // Only the items the caller did not name are reported, with their service
                    // names; nothing is deleted on this path.
                    foreach (var pair in removedItems)
                    {
                        if (!items.Contains(pair.Key))
                        {
                            var item = new ShoppingCartItemDescriptor()
                            {
                                ID = pair.Key,
                                ServiceName = pair.Value,
                            };
                            removingItems.Add(item);
                        }
                    }
                }
                else
                {
                    // No extra items: the requested IDs plus any collected ones not already listed
                    // are deleted.
                    var removingItemsId = new List<Guid>(cartItemsId);
                    foreach (var pair in removedItems)
                    {
                        if (!removingItemsId.Contains(pair.Key))
                        {
                            removingItemsId.Add(pair.Key);
                        }
                    }
                    RemoveCartItems(cartObjectId, removingItemsId);
                }
            }

            return removingItems.ToArray();
        }

        /// <summary>
        /// Partial removal that leaves ClearContext and RemoveRelatedObjects at their initial
        /// values.
        /// </summary>
        internal static void RemoveCartItems(Guid cartObjectId, List<Guid> removingItems)
        {
            RemoveCartItems(new ClearShoppingCartInfo
            {
                CartObjectId = cartObjectId,
                ItemsToRemove = removingItems,
                RemoveAllCartItems = false
            });
        }

        /// <summary>
        /// Removal runs in two locked phases. The first reloads the cart, clears OrderForm and
        /// optionally the recipient context, detaches the parent links and form references of the
        /// selected rows, and saves. It then removes target references, deletes the rows, saves
        /// again and deletes the collected related objects. The second phase reloads the cart and
        /// deletes the released target fragments.
        /// </summary>
        private static void RemoveCartItems(ClearShoppingCartInfo clearCartInfo)
        {
            // Nothing to do when no IDs are given and a full clear is not requested. A full clear
            // ignores ItemsToRemove, which may then be null.
            if ((clearCartInfo.ItemsToRemove == null || clearCartInfo.ItemsToRemove.Count == 0) && !clearCartInfo.RemoveAllCartItems)
                return;

            var relatedObjectsToRemove = new List<Guid>();
            // Target IDs collected in the first phase and consumed in the second.
            var targetsForRelease = new ConcurrentBag<Guid>();
            lock (LockObject)
            {
                // The cart is loaded inside the lock, so concurrent callers of the locked methods
                // in this process see each other's saved changes.
                var shoppingCartObj = ObjectRequest.GetSPSObject(TypeId, clearCartInfo.CartObjectId);
                // Any removal detaches the order form from the cart.
                shoppingCartObj[BaseClassName]["OrderForm"] = DBNull.Value;

                // ClearContext also resets the recipient, the catalog and the modification
                // timestamp, and drops every Recipients reference.
                if (clearCartInfo.ClearContext)
                {
                    shoppingCartObj[BaseClassName]["Recipient"] = DBNull.Value;
                    shoppingCartObj[BaseClassName]["Catalog"] = DBNull.Value;
                    shoppingCartObj[BaseClassName]["LastModificationDate"] = AsqlHelper.PrepareDateTime(DateTime.UtcNow);

                    var recipientsIds = shoppingCartObj.Related[BaseClassName, "Recipients"].GetRef().Cast<Guid>();
                    foreach (var recipientsId in recipientsIds)
                    {
                        shoppingCartObj.Related[BaseClassName, "Recipients"].RemoveRef(recipientsId);
                    }
                }

                var objectRelationsAreChanged = false;
                if (clearCartInfo.RemoveRelatedObjects)
                {
                    var orderFormObject = shoppingCartObj[BaseClassName]["OrderForm"];
                    if (orderFormObject is Guid orderFormId)
                    {
                        relatedObjectsToRemove.Add(orderFormId);
                        objectRelationsAreChanged = true;
                    }
                }

                // Counts down from the last fragment. This pass only edits rows and references;
                // the second pass deletes.
                for (var i = shoppingCartObj.GetFragmentCount(ItemClassName) - 1; i >= 0; i--)
                {
                    var row = shoppingCartObj[ItemClassName, i];
                    var rowId = (Guid)row["ID"];
                    if (clearCartInfo.RemoveAllCartItems || clearCartInfo.ItemsToRemove.Contains(rowId))
                    {
                        // A selected child has its ParentItem cleared, and the cart is marked for
                        // an intermediate save.
                        if (row["ParentItem"] is Guid)
                        {
                            row["ParentItem"] = DBNull.Value;
                            objectRelationsAreChanged = true;
                        }
                        // References to simple and custom forms are removed for the row. The IDs
                        // are materialised with ToArray first because the same arrays are reused
                        // below to queue the form objects for deletion.
                        var simpleServiceFormsIds = shoppingCartObj.Related[ItemClassName, "SimpleServiceForms"].GetRef(rowId).Cast<Guid>().ToArray();
                        foreach (var simpleServiceFormId in simpleServiceFormsIds)
                        {
                            shoppingCartObj.Related[ItemClassName, "SimpleServiceForms"].RemoveRef(simpleServiceFormId, rowId);
                        }
                        var customFormsIds = shoppingCartObj.Related[ItemClassName, "ServiceForms"].GetRef(rowId).Cast<Guid>().ToArray();
                        foreach (var customFormId in customFormsIds)
                        {
                            shoppingCartObj.Related[ItemClassName, "ServiceForms"].RemoveRef(customFormId, rowId);
                        }

                        // With RemoveRelatedObjects, the form objects themselves are queued for
                        // deletion after the cart is saved.
                        if (clearCartInfo.RemoveRelatedObjects)
                        {
                            relatedObjectsToRemove.AddRange(simpleServiceFormsIds);
                            relatedObjectsToRemove.AddRange(customFormsIds);
                        }
                    }
                }

                // The intermediate save writes the cleared parent links before any row is deleted
                // in the next pass.
                if (objectRelationsAreChanged)
                {
                    shoppingCartObj.Update();
                }

                // Second pass, again counting down, so the indices of rows not yet visited stay
                // valid if a deletion removes a row from the collection.
                for (var i = shoppingCartObj.GetFragmentCount(ItemClassName) - 1; i >= 0; i--)
                {
                    var row = shoppingCartObj[ItemClassName, i];
                    var rowId = (Guid)row["ID"];
                    if (clearCartInfo.RemoveAllCartItems || clearCartInfo.ItemsToRemove.Contains(rowId))
                    {
                        // Each technical target reference of the row is removed, and its ID is
                        // kept for the second locked phase.
                        var targetIds = shoppingCartObj.Related[ItemClassName, "TechnicalTargets"].GetRef(rowId).Cast<Guid>();
                        foreach (var targetId in targetIds)
                        {
                            targetsForRelease.Add(targetId);
                            shoppingCartObj.Related[ItemClassName, "TechnicalTargets"].RemoveRef(targetId, rowId);
                        }
                        row.Delete();
                    }
                }

                // Saves the deleted rows and removed references in one update.
                shoppingCartObj.Update();

                // Related form objects are deleted inside an SpsBizLogicSecurityContext scope,
                // after the cart no longer references them.
                using (new SpsBizLogicSecurityContext())
                {
                    RemoveRelatedObjects(relatedObjectsToRemove.ToArray());
                }
            }

            // The second phase reloads the cart, deletes the target fragments addressed by the
            // collected IDs, then saves.
            lock (LockObject)
            {
                var shoppingCartObj = ObjectRequest.GetSPSObject(TypeId, clearCartInfo.CartObjectId);
                foreach (var targetId in targetsForRelease)
                {
                    shoppingCartObj[ItemTargetClassName, targetId].Delete();
                }
                shoppingCartObj.Update();
            }
        }

        /// <summary>
        /// Deletes form objects by ID, checking both storage kinds: rows of SPSCommonClassBase and
        /// rows of SvcServiceFormBase whose ID is listed. For each one, the Recipient reference is
        /// removed before the object is deleted. An empty collection returns without querying.
        /// </summary>
        private static void RemoveRelatedObjects(IReadOnlyCollection<Guid> baseIds)
        {
            if (baseIds.Count == 0)
                return;

            var serviceForms = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
                "ID, [Expression-ObjectID], TypeID, Recipient", AsqlHelper.BuildInCondition("ID", baseIds));

            foreach (DataRow serviceForm in serviceForms.Rows)
            {
                // The object is opened by the type and object ID read from the row, while the
                // reference is removed by the fragment ID.
                var sps = ObjectRequest.GetSPSObject((Guid)serviceForm["TypeID"], (Guid)serviceForm["Expression-ObjectID"]);
                sps.Related["SPSCommonClassBase", "Recipient"].RemoveRef((Guid)serviceForm["Recipient"], (Guid)serviceForm["ID"]);
                sps.Delete();
            }

            serviceForms = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SvcServiceFormBase"),
                "[ID], TypeID, Recipient", AsqlHelper.BuildInCondition("ID", baseIds));

            foreach (DataRow serviceForm in serviceForms.Rows)
            {
                // For this class the row ID is used as the object ID when opening the form.
                var sps = ObjectRequest.GetSPSObject((Guid)serviceForm["TypeID"], (Guid)serviceForm["ID"]);
                sps.Related["SvcServiceFormBase", "Recipient"].RemoveRef((Guid)serviceForm["Recipient"], (Guid)serviceForm["ID"]);
                sps.Delete();
            }
        }

        /// <summary>
        /// Returns the top ancestor of each given item in the cart, without duplicates, looking at
        /// most four levels up. Items with no parent contribute nothing.
        /// </summary>
        private static List<Guid> GetRelatedTopParentItems(Guid cartObjectId, IEnumerable<Guid> removedItems)
        {
            // COALESCE picks the highest non-null ancestor. For C under B under A,
            // ParentItem.ParentItem is A and the deeper paths are null, so TopParentID is A.
            var query = new FragmentRequestBase(ItemClassName, ColumnSelectOption.ExcludeAll, "ID, COALESCE(ParentItem.ParentItem.ParentItem.ParentItem,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tParentItem.ParentItem.ParentItem,\r\n\t\t\t\t\t\t\t\t\t\t\t\t\tParentItem.ParentItem, ParentItem) as TopParentID");
            var conds = new List<string> {$"[Expression-ObjectID] = '{cartObjectId}'", AsqlHelper.BuildInCondition("ID", removedItems)};
            query.Where = string.Join(" AND ", conds.ToArray());
            query.Load();
            var parentIds = new List<Guid>();
            foreach (DataRow row in query.DataSet.Tables[0].Rows)
            {
                var topId = ConvertHelper.ParseGuid(row["TopParentID"], Guid.Empty);
                if (topId != Guid.Empty && !parentIds.Contains(topId))
                {
                    parentIds.Add(topId);
                }
            }

            return parentIds;
        }

        /// <summary>
        /// Формирует список элементов для удаления. В случае, когда удаляемый элемент связан, как require,
        /// с другим элементом корзины, то связанный элемент, также должен быть удален. Важно, что не проверяется,
        /// что один из элементов может быть required также для других элементов, в таком случае другие элементы
        /// будут работать некорректно.
        /// </summary>
        /// <param name="removedItems"></param>
        /// <param name="cartObjectId"></param>
        /// <returns></returns>
        internal static Dictionary<Guid, string> CollectsRelatedItemsForRemoval(
            List<Guid> removedItems,
            Guid cartObjectId,
            Guid orderRecipient)
        {
            // Добавление родительских элементов выбранных для удаления
            var parentIds = GetRelatedTopParentItems(cartObjectId, removedItems);
            // The top parents are appended to the caller's list, so removing any child takes its
            // whole top-level tree with it.
            if (parentIds.Count > 0)
            {
                removedItems.AddRange(parentIds);
            }

            // Добавление элементов, которые входят в состав
            var relatedItems = GetRelatedChildItems(removedItems, cartObjectId);

            // The cart is loaded without price adjustment to get the item tree and the service
            // names for items added later. orderRecipient serves as both user and recipient.
            var cartInfo = new ShoppingCartRequestInfo
            {
                UserID = orderRecipient,
                OrderRecipientIDs = new[] { orderRecipient },
                ClientView = false,
            };
            var cart = GetCartInfo(cartInfo);
            var shoppingCartItemRequiredNames = new Dictionary<Guid, string>();

            // Добавление Required зависимостей
            var requiredRelations = BuildRequiredCartItemsRelations(orderRecipient, null, cartObjectId);
            var addedItems = new List<Guid>();
            // Required relations map a cart item to the items it requires. Extension is considered
            // only when at least one item being removed is a key, that is, when it requires
            // something.
            if (requiredRelations.Count > 0)
            {
                var needExtend = false;
                foreach (var index in requiredRelations)
                {
                    if (relatedItems.ContainsKey(index.Key))
                    {
                        needExtend = true;
                        break;
                    }
                }

                if (needExtend)
                {
                    // Inverts the relations: for each required item, the list of items that
                    // require it.
                    var requiredByOtherItems = new Dictionary<Guid, List<Guid>>();
                    foreach (var index in requiredRelations)
                    {
                        foreach (var value in index.Value)
                        {
                            if (!requiredByOtherItems.TryGetValue(value, out var parents))
                            {
                                parents = new List<Guid>();
                                requiredByOtherItems.Add(value, parents);
                            }
                            parents.Add(index.Key);
                        }
                    }

                    // Names of every item in the loaded tree, keyed by item ID, used when required
                    // items are added to the result.
                    Hierarchy.PassThrougHierarchy(cart.Items, ci => ci.Items,
                        ci => shoppingCartItemRequiredNames.Add(ci.ID, ci.Service.ServicePortalName));

                    foreach (var index in requiredRelations)
                    {
                        var itemId = index.Key;
                        if (!relatedItems.ContainsKey(itemId))
                            continue;
                        var requireValues = index.Value;
                        foreach (var requireValue in requireValues)
                        {
                            // A required item not already being removed is added only when every
                            // item that requires it is being removed. Example: A and B both
                            // require R; removing A alone keeps R, while removing A and B adds R.
                            var result = false;
                            if (!relatedItems.ContainsKey(requireValue))
                            {
                                var parents = requiredByOtherItems[requireValue];
                                result = true;
                                foreach (var parent in parents)
                                {
                                    if (!relatedItems.ContainsKey(parent))
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                            }

                            // Items absent from the loaded tree have no name entry and are not
                            // added here.
                            if (result && shoppingCartItemRequiredNames.ContainsKey(requireValue))
                            {
                                addedItems.Add(requireValue);
                                relatedItems.Add(requireValue, shoppingCartItemRequiredNames[requireValue]);
                            }
                        }
                    }
                }
            }

            // В случае, если элемент добавлен, как
            // контейнер определенного сервиса, в том числе
            // через состав комбинированного сервиса, то в корзину
            // должен быть добавлен соответствующий сервис
            var itemsServicesId = new List<Guid>();

            // Определение сервисов, которые встречаются в минимум одном элементе корзины
            Hierarchy.PassThrougHierarchy(cart.Items, ci => ci.Items, ci =>
            {
                // Collects the distinct services of all items currently marked for removal.
                if (relatedItems.Keys.ToList().Contains(ci.ID) &&
                    !itemsServicesId.Contains(ci.ServiceId))
                {
                    itemsServicesId.Add(ci.ServiceId);
                }
            });

            // Проверка, что в корзине сервис используется минимум в одном элементе и
            // на данный элемент ссылается ProvisioningTargetService
            Hierarchy.PassThrougHierarchy(cart.Items, ci => ci.Items, ci =>
            {
                // Any item whose ProvisioningTargetService is one of those services is removed
                // too, under its own service name.
                if (ci.TargetServiceId != Guid.Empty &&
                    itemsServicesId.Contains(ci.TargetServiceId))
                {
                    if (!relatedItems.ContainsKey(ci.ID))
                    {
                        addedItems.Add(ci.ID);
                        relatedItems.Add(ci.ID, ci.Service.ServicePortalName);
                    }
                }
            });

            // Items added through required or target links bring their descendants, up to four
            // levels, into the result as well.
            if (addedItems.Count > 0)
            {
                // Добавление к дополнительным элементам, их дочерних елементов.
                // Необходимо, когда элемент добавлен по обратной ссылкке, как
                // ProvisioningTargetService и является родительским для одного
                // из элементов, который уже добавлен на удаление.
                var parentItems = GetRelatedChildItems(addedItems, cartObjectId);
                foreach (var pair in parentItems)
                {
                    if (!relatedItems.ContainsKey(pair.Key))
                    {
                        relatedItems.Add(pair.Key, pair.Value);
                    }
                }
            }

            // Keys are item IDs and values service names. The set holds the requested items found
            // in the cart, their top parents and all added dependents.
            return relatedItems;
        }
        /// <summary>
        /// Returns the given items and their descendants up to four levels deep within the given
        /// cart, each with its portal name or, if that is missing, its plain service name. Null or
        /// empty input gives an empty dictionary without a query.
        /// </summary>
        internal static Dictionary<Guid, string> GetRelatedChildItems(
            List<Guid> cartItems,
            Guid cartObjectId)
        {
            var result = new Dictionary<Guid, string>();

            if (cartItems != null && cartItems.Count > 0)
            {
                var query = new FragmentRequestBase(ItemClassId, ColumnSelectOption.ExcludeAll, @"ID, ISNULL(Service.SSPName, Service.Name) As ServiceName");
                var conds = new List<string>
                {
                    AsqlHelper.BuildInCondition("ID", cartItems),
                    AsqlHelper.BuildInCondition("ParentItem", cartItems),
                    AsqlHelper.BuildInCondition("ParentItem.ParentItem", cartItems),
                    AsqlHelper.BuildInCondition("ParentItem.ParentItem.ParentItem", cartItems),
                    AsqlHelper.BuildInCondition("ParentItem.ParentItem.ParentItem.ParentItem", cartItems)
                };

                // The five IN conditions are joined with OR, so a row matches when it or any of
                // its first four ancestors is listed. The cart condition is ANDed outside the
                // parentheses.
                var itemsWhereCondition = string.Join(" OR ", conds.ToArray());
                var shoppingCartsCondition = $"[Expression-ObjectID] = '{cartObjectId}'";
                query.Where = "(" + itemsWhereCondition + ") AND " + shoppingCartsCondition;
                query.Load();

                foreach (DataRow row in query.DataSet.Tables[0].Rows)
                {
                    var itemId = ConvertHelper.ParseGuid(row["ID"]);
                    var itemName = row["ServiceName"].ToString();
                    // Empty IDs and repeats are skipped.
                    if (itemId != Guid.Empty && !result.ContainsKey(itemId))
                    {
                        result.Add(itemId, itemName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает список зависимостей, которые обязательные для добавления, в зависимости от сервиса.
        /// </summary>
        /// <param name="orderRecipient">Идентификатор пользователя для которого будет формироваться заказ</param>
        /// <param name="itemServices">Словарь ключами являются идентификаторы элементов корзины, а значениями - идентификаторы сервисов в них.</param>
        /// <returns></returns>
        internal static Dictionary<Guid, Guid[]> BuildRequiredCartItemsRelations(
            Guid orderRecipient,
            Dictionary<Guid, Guid> itemServices,
            Guid cartObjectId)
        {
            // Maps cart item IDs to the item IDs they require, derived from service-level required
            // relations. itemServices, when not null, receives every item's service ID. An empty
            // cart or no required services gives an empty dictionary.
            var result = new Dictionary<Guid, Guid[]>();
            // One query reads every item of the cart with its parent and service.
            var fragments = FragmentRequestBase.SimpleLoad(ItemClassId, "ID, ParentItem, Service, ParentItem.Service As ParentItemService", $"[Expression-ObjectId] = '{cartObjectId}'");
            if (fragments.Rows.Count == 0)
                return result;

            var services = new List<Guid>();
            var parents = new Dictionary<Guid, Guid>();
            // itemParents maps a service ID to the IDs of the cart items holding it; parents maps
            // an item to its parent item.
            var itemParents = new Dictionary<Guid, Guid[]>();
            foreach (DataRow row in fragments.Rows)
            {
                var serviceId = (Guid)row["Service"];
                var itemId = (Guid)row["ID"];
                // Dictionary.Add on itemServices throws if the caller's dictionary already holds
                // an item ID.
                itemServices?.Add(itemId, serviceId);
                var itemParent = ConvertHelper.ParseGuid(row["ParentItem"], Guid.Empty);
                if (!services.Contains(serviceId))
                {
                    services.Add(serviceId);
                }

                if (itemParent != Guid.Empty)
                {
                    parents.Add(itemId, itemParent);
                }
                AddValues(itemParents, serviceId, itemId);
            }
            // Each entry pairs a service in the cart with the services it directly requires, read
            // below through Key and Value.
            var requiredServices = ServiceHelper.GetDirectRequiredServices(services.ToArray(), orderRecipient);
            if (requiredServices.Length == 0)
                return result;
            foreach (var index in requiredServices)
            {
                foreach (var value in index.Value)
                {
                    // Only required services present in the cart produce relations.
                    if (services.Contains(value))
                    {
                        // Every item of the requiring service is linked to every item of the
                        // required service, and the link is repeated for the requiring item's
                        // parent and grandparent. Example: item X of service S under P under G,
                        // with S requiring T held by item Y, gives X→Y, P→Y and G→Y.
                        foreach (var parentId in itemParents[index.Key])
                        {
                            foreach (var serviceItemId in itemParents[value])
                            {
                                AddValues(result, parentId, serviceItemId);
                                if (parents.TryGetValue(parentId, out var parent))
                                {
                                    AddValues(result, parent, serviceItemId);
                                    if (parents.TryGetValue(parent, out parent))
                                    {
                                        AddValues(result, parent, serviceItemId);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends a value to the array under key, copying the array each time; duplicate values
        /// are kept.
        /// </summary>
        private static void AddValues(IDictionary<Guid, Guid[]> result, Guid key, Guid value)
        {
            if (result.ContainsKey(key))
            {
                var values = new List<Guid>(result[key]) { value };
                result[key] = values.ToArray();
            }
            else
            {
                result.Add(key, new[] { value });
            }
        }

        /// <summary>
        /// Clears the current user's cart, creating it first if none exists.
        /// </summary>
        internal static void Clear()
        {
            var principal = SpsPrincipal.Current.InteractivePrincipal;
            var userId = principal.Identity.UserFragmentID;
            var cartObjectId = GetId(userId);
            Clear(cartObjectId);
        }

        /// <summary>
        /// Full clear: removes every item and deletes the related form objects, without resetting
        /// the cart's recipient context.
        /// </summary>
        internal static void Clear(Guid cartObjectId)
        {
            RemoveCartItems(new ClearShoppingCartInfo
            {
                CartObjectId = cartObjectId,
                ItemsToRemove = null,
                RemoveAllCartItems = true,
                RemoveRelatedObjects = true
            });
        }

        /// <summary>
        /// Extend method <see cref="Clear(Guid)"/>
        /// </summary>
        /// <param name="clearCartInfo">Clear shopping cart settings</param>
        public static void Clear(ClearShoppingCartInfo clearCartInfo)
        {
            // All settings, including ClearContext and RemoveRelatedObjects, come from the caller.
            RemoveCartItems(clearCartInfo);
        }

        /// <summary>
        /// Uses the current user's cart, which GetId creates if it is missing.
        /// </summary>
        internal static void UpdateCartItemOrderAmount(Guid cartItemId, int orderAmount)
        {
            var principal = SpsPrincipal.Current.InteractivePrincipal;
            var userId = principal.Identity.UserFragmentID;
            var cartObjectId = GetId(userId);
            UpdateCartItemOrderAmount(cartObjectId, cartItemId, orderAmount);
        }

        /// <summary>
        /// Sets the same order amount on the item and each of its descendants up to four levels,
        /// saving each fragment separately inside the lock. An item ID not in the cart matches no
        /// row, and nothing changes.
        /// </summary>
        internal static void UpdateCartItemOrderAmount(
            Guid cartObjectId,
            Guid cartItemId,
            int orderAmount)
        {
            lock (LockObject)
            {
                var removedItems = new List<Guid>(new[] { cartItemId });
                // GetRelatedChildItems returns the item itself plus its descendants, so children
                // follow the parent's amount.
                var relatedItems = GetRelatedChildItems(removedItems, cartObjectId);
                foreach (var pair in relatedItems)
                {
                    var spsFragment = FragmentRequest.GetSPSFragment(ItemClassId, pair.Key);
                    spsFragment["OrderAmount"] = orderAmount;
                    spsFragment.Update();
                }
            }
        }

        /// <summary>
        /// Replaces technical targets of an item in the current user's cart and sets its
        /// ProvisioningTargetService. Returns false without changes when the item belongs to
        /// another cart.
        /// </summary>
        public static bool UpdateCartItemTechnicalTarget(Guid cartItemId, CatalogServiceTargetData[] technicalTargetData, Guid targetServiceId)
        {
            var cartItemTargetUpdated = false;
            lock (LockObject)
            {
                var principal = SpsPrincipal.Current.InteractivePrincipal;
                var userId = principal.Identity.UserFragmentID;

                var userCartItem = FragmentRequest.GetSPSFragment(ItemClassId, cartItemId);
                // Ownership check: the item's object ID must equal the current user's cart. GetId
                // creates a cart if the user has none, and a fresh cart cannot hold this existing
                // item.
                if ((Guid)userCartItem["Expression-ObjectID"] == GetId(userId))
                {
                    var cartItemTargetsForUpdate = new Dictionary<Guid, CatalogServiceTargetData>();
                    // Stored target rows of the item, one per recipient.
                    var targetsData = FragmentRequestBase.SimpleLoad(ItemTargetClassId, "ID, Target, Recipient, CartItem", $"CartItem = '{cartItemId}'").Rows;
                    if (targetsData != null && targetsData.Count > 0)
                    {
                        foreach (DataRow row in targetsData)
                        {
                            var recipientID = ConvertHelper.ParseGuid(row["Recipient"], Guid.Empty);
                            var targetID = ConvertHelper.ParseGuid(row["Target"], Guid.Empty);
                            // A stored target row is updated when the new data has an entry for
                            // the same recipient with a different target; the first such entry
                            // wins. Recipients missing from the new data keep their target, and
                            // new recipients without a stored row are not added.
                            var newCartItemTarget = technicalTargetData.FirstOrDefault(t => t.RecipientID == recipientID && t.TechnicalTargetID != targetID);
                            if (newCartItemTarget != null)
                            {
                                cartItemTargetsForUpdate.Add(ConvertHelper.ParseGuid(row["ID"]), newCartItemTarget);
                            }
                        }
                    }

                    if (cartItemTargetsForUpdate.Count > 0)
                    {
                        foreach (var cartItemTarget in cartItemTargetsForUpdate)
                        {
                            var cartItemTargetFragment = FragmentRequest.GetSPSFragment(ItemTargetClassId, cartItemTarget.Key);
                            // An empty new target clears the stored value with DBNull.
                            cartItemTargetFragment["Target"] = cartItemTarget.Value.TechnicalTargetID != Guid.Empty ? (object)cartItemTarget.Value.TechnicalTargetID : DBNull.Value;
                            cartItemTargetFragment.Update();
                        }

                        var newTechnicalTarget = cartItemTargetsForUpdate.Values.FirstOrDefault(t => t.TechnicalTargetID != Guid.Empty);
                        if (newTechnicalTarget != null)
                        {
                            var updatedTargetId = GetServiceTargetId(newTechnicalTarget.TechnicalTargetID);
                            if (updatedTargetId != Guid.Empty)
                            {
                                userCartItem["ProvisioningTargetService"] = updatedTargetId;
                            }
                        }
                    }

                    // Stores targetServiceId, or DBNull when it is empty, as the item's
                    // ProvisioningTargetService before saving the item.
                    userCartItem["ProvisioningTargetService"] = targetServiceId != Guid.Empty ? (object)targetServiceId : DBNull.Value;
                    userCartItem.Update();

                    cartItemTargetUpdated = true;
                }
            }
            return cartItemTargetUpdated;
        }

        /// <summary>
        /// Added order form id for user cart
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="orderFormId">Order form id</param>
        public static void UpdateShoppingCartOrderForm(Guid userId, Guid orderFormId)
        {
            // Empty user or form IDs are ignored; otherwise the form is written to the user's
            // cart, which GetId creates if it is missing.
            if (userId == Guid.Empty || orderFormId == Guid.Empty)
                return;

            var cartId = GetId(userId);
            if (cartId == Guid.Empty)
                return;

            var cart = ObjectRequest.GetSPSObject(TypeId, cartId);
            cart[BaseClassName]["OrderForm"] = orderFormId;
            cart.Update();
        }

        /// <summary>
        /// Counts cart units rather than rows. An empty recipientId means the current user, whose
        /// cart is created if it is missing. Each row adds its OrderAmount, multiplied by the
        /// service's installation amount when the installation charge is FlatRate and the row is
        /// not a component child of a combined service.
        /// </summary>
        internal static int GetCartItemsCount(Guid recipientId)
        {
            if (recipientId == Guid.Empty)
            {
                var principal = SpsPrincipal.Current.InteractivePrincipal;
                recipientId = principal.Identity.UserFragmentID;
            }

            var result = 0;
            var conditions = new List<string>
            {
                "OrderAmount",
                "Service.AmountInstallation as AdditionalAmount",
                "Service.InstallationCharge as ChargeType",
                "Subquery(SPSArticleGroupClassArticle as artg, artg.PriceType, artg.Article = base.Service.ID And base.ParentItem.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetPriceType"
            };
            // Only the resolved recipient's cart is counted; GetId is called here with that
            // recipient.
            var dt = FragmentRequestBase.SimpleLoad(ItemClassId,
                string.Join(",", conditions),
                $"[Expression-ObjectID] = '{GetId(recipientId)}'");
            foreach (DataRow row in dt.Rows)
            {
                // Null amounts count as 1 here, unlike the default of 0 used by GetItemsInfo.
                var orderAmount = ConvertHelper.ParseInt(row["OrderAmount"], 1);
                var additionalAmount = ConvertHelper.ParseInt(row["AdditionalAmount"], 1);
                var chargeType = (InstallationCharge)ConvertHelper.ParseInt(row["ChargeType"], 0);
                if (chargeType == InstallationCharge.FlatRate)
                {
                    var isCombinedServiceSelectedChild = false;
                    // The subquery value exists only for children of a combined service. Any other
                    // or missing value keeps the multiplication.
                    if (row["ServiceSetPriceType"] is int serviceSetPriceType)
                    {
                        switch ((ServicePriceType)serviceSetPriceType)
                        {
                            case ServicePriceType.OnStateComponentService:
                                isCombinedServiceSelectedChild = true;
                                break;
                        }
                    }

                    if (!isCombinedServiceSelectedChild)
                    {
                        // Example: OrderAmount 2 and AmountInstallation 3 with FlatRate add 6. The
                        // same row as a component child adds 2, as does any row with another
                        // charge type.
                        result += orderAmount * additionalAmount;
                    }
                    else
                    {
                        result += orderAmount;
                    }
                }
                else
                {
                    result += orderAmount;
                }
            }
            return result;
        }

        internal static AddToCartResult AddServices(ShoppingCartItemInfo[] items, Guid[] recipientIDs, bool validateOnly = false)
        {
            var principal = SpsPrincipal.Current.InteractivePrincipal;
            var userId = principal.Identity.UserFragmentID;

            // Null recipients default to the current user alone.
            return AddServices(GetId(userId), items, recipientIDs ?? new[] { userId }, validateOnly);
        }

        /// <summary>
        /// Добавляет сервисы в корзину для текущего пользователя
        /// </summary>
        /// <param name="items">Информация о добавляемых сервисах</param>
        /// <returns>Результат добавления в корзину</returns>
        internal static AddToCartResult AddServices(ShoppingCartItemInfo[] items)
        {
            // Adds to the current user's cart with that user as the sole recipient.
            return AddServices(items, null);
        }

        /// <summary>
        /// Добавляет сервисы в корзину для текущего пользователя
        /// </summary>
        /// <param name="cartObjectID">Ид. корзины</param>
        /// <param name="items">Информация о добавляемых сервисах</param>
        /// <returns>Результат добавления в корзину</returns>
        internal static AddToCartResult AddServices(Guid cartObjectID, ShoppingCartItemInfo[] items, Guid[] orderRecipients, bool validateOnly = false)
        {
            // Validation always runs. Items are written only when it reports Success and
            // validateOnly is false, and the result is returned either way.
            var result = ValidateAddToCart(cartObjectID, items, orderRecipients);
            if (result.ErrorCode == AddToCartErrorCode.Success && !validateOnly)
            {
                AddItemsToShoppingCart(cartObjectID, items);
            }

            return result;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns on the first failure with its error code,
        /// message and offending service data. Any exception thrown inside the checks becomes
        /// AddToCartErrorCode.Fail with the exception message.
        /// </summary>
        private static AddToCartResult ValidateAddToCart(Guid cartObjectID, ShoppingCartItemInfo[] items, Guid[] orderRecipients)
        {
            var result = new AddToCartResult
            {
                ErrorCode = AddToCartErrorCode.Success
            };

            // Null or empty items fail before any query.
            if (items == null || items.Length == 0)
            {
                result.ErrorCode = AddToCartErrorCode.ItemsAreEmpty;
                result.Message = GetResourceString("AddToCartResultItemsAreEmpty");
                return result;
            }

            try
            {
                //Если несколько ордер рецепиентов, выбранные сервисы не могут содержать сервисы с SSPForm
                if (orderRecipients.Length > 1)
                {
                    // With more than one recipient, any service names returned by
                    // GetSspFormRestrictedServiceNames block the add. Those names are returned
                    // without a message.
                    var notValidServiceNames = ServiceHelper.GetSspFormRestrictedServiceNames(
                        Array.ConvertAll(items, it => it.ServiceId));
                    if (notValidServiceNames != null && notValidServiceNames.Length > 0)
                    {
                        result.ErrorCode = AddToCartErrorCode.NotValidServices;
                        result.NotValidServiceNames = notValidServiceNames;
                        return result;
                    }
                }
                
                // Создание словаря BookingTargetInfo
                var bookingTargets = Array.ConvertAll(items, item => new BookingTargetInfo 
                {
                    ID = item.ID,
                    ServiceID = item.ServiceId,
                    TargetDisplayNameByID = item.TargetData?.DistinctBy(t => t.TechnicalTargetID)
                                                            ?.ToDictionary(t => t.TechnicalTargetID, t => ServiceHelper.GetTargetDisplayName(t.TechnicalTargetID)),
                    TargetData = item.TargetData
                });
                // Определение списка исключений для сервисов
                var excludedServices = ServiceHelper.GetExcludedServices(
                    bookingTargets, orderRecipients, cartObjectID, false);

                // Если выбранные сервисы конфликтуют с установленными на рабочих местах сервисами, то нельзя добавить в корзину
                var excludingDepsOnWPIds = Array.ConvertAll(excludedServices.DependedByInstalled, msi => msi.ExcludingServiceID);
                // Names are formatted as "Name (T1,T2)" when target display names exist, and as
                // just "Name" otherwise.
                var excludingDepsOnWPNames = Array.ConvertAll(excludedServices.DependedByInstalled,
                    msi => string.Format(msi.TargetDisplayNameByID != null && msi.TargetDisplayNameByID.Any() ? "{0} ({1})" : "{0}",
                        msi.ExcludingServiceName, string.Join(",", msi.TargetDisplayNameByID != null ? msi.TargetDisplayNameByID.Values.ToArray() : new string[0])));
                if (excludingDepsOnWPIds.Length != 0)
                {
                    result.ErrorCode = AddToCartErrorCode.ExcludingServicesInWorkplace;
                    result.Message = GetResourceString("AddToCartResultExcludingServicesInWorkplace");
                    result.ServicesId = excludingDepsOnWPIds;
                    result.NotValidServiceNames = excludingDepsOnWPNames;
                    return result;
                }

                // Если выбранные сервисы конфликтуют с сервисами, добавленными в корзину, то нельзя добавить в корзину
                var excludingDepsOnCaIds = Array.ConvertAll(excludedServices.DependentByShoppingCart, msi => msi.ExcludingServiceID);
                var excludingDepsOnCaNames = Array.ConvertAll(excludedServices.DependentByShoppingCart,
                    msi => string.Format(msi.TargetDisplayNameByID != null && msi.TargetDisplayNameByID.Any() ? "{0} ({1})" : "{0}",
                        msi.ExcludingServiceName, string.Join(",", msi.TargetDisplayNameByID != null ? msi.TargetDisplayNameByID.Values.ToArray() : new string[0])));
                if (excludingDepsOnCaIds.Length != 0)
                {
                    result.ErrorCode = AddToCartErrorCode.ExcludingServicesInCart;
                    result.Message = GetResourceString("AddToCartResultExcludingServicesInCart");
                    result.ServicesId = excludingDepsOnCaIds;
                    result.NotValidServiceNames = excludingDepsOnCaNames;
                    return result;
                }

                // Если конфликтуют сервисы, выбранные для добавления, то ни их нельзя добавить в корзину
                var excludingDepsSc = Array.ConvertAll(excludedServices.DependentMutually,
                    msi => string.Format(msi.TargetDisplayNameByID != null && msi.TargetDisplayNameByID.Any() ? "{0} - {1} ({2})" : "{0} - {1}",
                        msi.ExcludedServiceName, msi.ExcludingServiceName, string.Join(",", msi.TargetDisplayNameByID != null ? msi.TargetDisplayNameByID.Values.ToArray() : new string[0])));
                // Mutual exclusions among the new items fail the add as soon as the list is
                // non-empty; the formatted names are not put on the result.
                if (excludingDepsSc.Length != 0)
                {
                    result.ErrorCode = AddToCartErrorCode.ExcludingEachOther;
                    result.Message = GetResourceString("AddToCartResultExcludingEachOther");
                    return result;
                }

                // Check combined service should have at least one child in cart
                var servicesId = new HashSet<Guid>(items.Select(it => it.ServiceId));
                // Maps each given service that requires children to its name. A combined item
                // listed there fails unless another item names it as ParentItem and its service as
                // ParentServiceId.
                var combinedServicesMapping = ServiceHelper.GetCombinedServicesWithRequiredChildren(servicesId);
                foreach (var item in items)
                {
                    var serviceId = item.ServiceId;
                    if (item.IsCombinedService && combinedServicesMapping.TryGetValue(serviceId, out var serviceName))
                    {
                        if (!Array.Exists(items, it => it.ParentItem == item.ID && it.ParentServiceId == serviceId))
                        {
                            result.ErrorCode = AddToCartErrorCode.CombinedServiceHaveNoSelectedChildren;
                            result.Message = "combinedServiceEmptyChildren";
                            result.ServiceName = serviceName;
                            return result;
                        }
                    }
                }


                // Проверка, что сервисы, для которых требуется указывать цель, содержат цель
                var servicesMissingTarget = GetServicesMissingTechnicalTarget(items, out var servicesTargetSource);
                // Если такие сервисы есть, то их нельзя добавить в корзину
                if (servicesMissingTarget.Length != 0)
                {
                    result.ErrorCode = AddToCartErrorCode.ServicesMissingTarget;
                    result.Message = GetResourceString("AddToCartResultServicesMissingTarget");
                    result.ServicesId = servicesMissingTarget;
                    result.NotValidServiceNames = GetServiceDisplays(servicesMissingTarget);
                    return result;
                }

                // Проверка сервисов, для которых требуется ввод SSP формы
                var servicesToAdd = GetServicesRequireCustomForm(servicesId);
                // Services needing a custom form must have FormData, except installation items
                // added as required under a parent service. Each failing service ID is reported
                // once.
                if (servicesToAdd != null && servicesToAdd.Count > 0)
                {
                    var errorServices = new List<Guid>();
                    foreach (var item in items)
                    {
                        var isAdditionalServiceAddedAsRequired = item.ParentServiceId != Guid.Empty && item.AddedAsRequired;
                        if (servicesToAdd.Contains(item.ServiceId) && (item.FormData == null || item.FormData.Length <= 0)
                            && !isAdditionalServiceAddedAsRequired && !errorServices.Contains(item.ServiceId))
                        {
                            errorServices.Add(item.ServiceId);
                        }
                    }

                    // Если блокирующие проверки не пройдены, то сервисы нельзя добавить в корзину
                    if (errorServices.Count > 0)
                    {
                        result.ErrorCode = AddToCartErrorCode.ServicesMissingCustomForm;
                        result.Message = GetResourceString("AddToCartResultServicesMissingCustomForm");
                        result.ServicesId = errorServices.ToArray();
                        return result;
                    }
                }

                var selectedServices = items.Select(item => item.ServiceId).ToList();
                // The required-service lookup returns its findings in DependentMutually. They are
                // grouped by ExcludedServiceID, the first entry of each group is kept with its
                // first target, and services already among the new items are dropped.
                var required = ServiceHelper.GetRequiredServices(bookingTargets, orderRecipients, cartObjectID);
                result.MissingRequiredServices = required.DependentMutually != null && required.DependentMutually.Length > 0
                        ? required.DependentMutually.Select(msi => new { targetId = msi.TargetDisplayNameByID != null && msi.TargetDisplayNameByID.Any() ? msi.TargetDisplayNameByID.Keys.FirstOrDefault() : Guid.Empty, sourceService = msi.ExcludedServiceID, msi.ExcludedServiceName })
                        .GroupBy(s => s.sourceService)
                        .Select(gr => gr.First())
                        .Select(msi => new RequiredServiceInfo { Id = msi.sourceService, Name = msi.ExcludedServiceName, TargetId = msi.targetId })
                        .Where(s => !selectedServices.Contains(s.Id)).ToArray()
                        : new RequiredServiceInfo[0];

                // Any remaining missing required service blocks the add, and the IDs of those
                // services are reported.
                if (result.MissingRequiredServices?.Length > 0)
                {
                    result.ErrorCode = AddToCartErrorCode.MissingRequiredServices;
                    result.Message = GetResourceString("AddToCartResultRequiredServicesExist");
                    result.ServicesId = result.MissingRequiredServices.Select(s => s.Id).ToArray();
                    return result;
                }

            }
            catch (Exception ex)
            {
                result.ErrorCode = AddToCartErrorCode.Fail;
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns the IDs of services that still need a technical target. Only items with no
        /// TargetData, or with an empty target entry, are checked. Top-level items count when their
        /// article's TargetType is not 0; child items count when their combined-service entry sets
        /// the target source to ShoppingCart. servicesTargetSource receives that entry for each
        /// child service.
        /// </summary>
        private static Guid[] GetServicesMissingTechnicalTarget(IEnumerable<ShoppingCartItemInfo> cartItems, out Dictionary<Guid, ServiceSetTargetSourceType> servicesTargetSource)
        {
            var servicesMissingTarget = new List<Guid>();
            var servicesWithServiceSetInCart = new Dictionary<Guid, Guid>();
            var servicesWithoutParent = new List<Guid>();
            servicesTargetSource = new Dictionary<Guid, ServiceSetTargetSourceType>();
            // Обработка сервисов, включенных в комбинированный сервис
            foreach (var shoppingCartItem in cartItems)
            {
                // Не добавляем сервисы, у которых уже выбрана цель и сервисы, которые не требуют выбора цели в сервис-каталоге
                if (shoppingCartItem.TargetData == null ||
                    shoppingCartItem.TargetData.Any(target => target.TechnicalTargetID == Guid.Empty))
                {
                    if (shoppingCartItem.ParentServiceId != Guid.Empty)
                    {
                        // The first parent service seen for a service ID is kept; later items with
                        // the same service are not checked against other parents.
                        if (!servicesWithServiceSetInCart.ContainsKey(shoppingCartItem.ServiceId))
                        {
                            servicesWithServiceSetInCart.Add(shoppingCartItem.ServiceId, shoppingCartItem.ParentServiceId);
                        }
                    }
                    else
                    {
                        servicesWithoutParent.Add(shoppingCartItem.ServiceId);
                    }
                }
            }

            if (servicesWithoutParent.Count > 0)
            {
                servicesMissingTarget.AddRange(GetServiceIdsTargetRequired(servicesWithoutParent));
            }
            
            // Проверка, что сервисы, добавленные в корзину, через состав комбинированного сервиса,
            // выбрали источник выбора цели Workplace
            if (servicesWithServiceSetInCart.Keys.Count > 0)
            {
                // For child services, the target source configured on the combined-service entry
                // decides, and only ShoppingCart counts as missing.
                servicesTargetSource = GetTargetConfigFromServiceSet(servicesWithServiceSetInCart);
                servicesTargetSource.ToList().ForEach(kv =>
                {
                    if (kv.Value == ServiceSetTargetSourceType.ShoppingCart)
                    {
                        servicesMissingTarget.Add(kv.Key);
                    }
                });
            }

            return servicesMissingTarget.ToArray();
        }

        /// <summary>
        /// Builds one OR clause per service/parent pair and reads TargetSourceType from the
        /// matching article-group entries whose article has a non-zero TargetType. Services without
        /// such an entry are absent from the result, and the first row per article wins.
        /// </summary>
        private static Dictionary<Guid, ServiceSetTargetSourceType> GetTargetConfigFromServiceSet(
            Dictionary<Guid, Guid> servicesHierarchy)
        {
            var builder = new StringBuilder();
            var results = new Dictionary<Guid, ServiceSetTargetSourceType>();
            foreach (var serviceId in servicesHierarchy)
            {
                if (builder.Length > 0)
                {
                    builder.Append(" OR ");
                }
                // Each pair adds a clause matching the article, its parent article and a non-zero
                // TargetType.
                builder.AppendFormat("(Article.ID = '{0}' AND Article.TargetType <> {2} AND T(SPSArticleClassBase).ID = '{1}')",
                    serviceId.Key, serviceId.Value, 0);
            }
            var articles = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"),
                "Article, TargetSourceType", builder.ToString());
            foreach (DataRow row in articles.Rows)
            {
                var articleId = (Guid)row["Article"];
                var source = (ServiceSetTargetSourceType)ConvertHelper.ParseInt(row["TargetSourceType"], 10);
                if (!results.ContainsKey(articleId))
                {
                    results.Add(articleId, source);
                }
            }
            return results;
        }

        /// <summary>
        /// Returns the subset of the given services whose article TargetType is not 0.
        /// </summary>
        private static List<Guid> GetServiceIdsTargetRequired(List<Guid> serviceIds)
        {
            var result = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"),
                "ID", AsqlHelper.BuildInCondition("ID", serviceIds) + " AND TargetType <> 0");
            return result.Rows.Cast<DataRow>().Select(row => row.Field<Guid>("ID")).ToList();
        }

        /// <summary>
        /// Writes items inside a read-committed SPSTransactionScope. If the first parentless item
        /// matches an existing cart row that can absorb it, that row's OrderAmount is raised and no
        /// rows are added; otherwise all items are added. Complete is reached only when no
        /// exception is thrown.
        /// </summary>
        private static void AddItemsToShoppingCart(Guid cartObjectId, ShoppingCartItemInfo[] items)
        {
            if (items == null || items.Length == 0)
                return;

            using (var txScope = new SPSTransactionScope(SPSTransactionScopeOption.Required, new SPSTransactionOptions(IsolationLevel.ReadCommitted)))
            {
                var cart = ObjectRequest.GetSPSObject(TypeId, cartObjectId);
                bool alreadyAdded;
                DataRow service;
                CheckIfServiceIsAlreadyAdded(items, cart, out alreadyAdded, out service);

                if (!alreadyAdded)
                {
                    // Идентификаторы заказных форм, которые уже включены в корзину, так как форма не содержит информацию
                    // о получателе, по которой можно было бы проверить, что форма относится к другому item-у корзины.
                    var referencedCustomForms = new List<Guid>();
                    // Collects every form already referenced by any item, so AddCartItemFragment
                    // can refuse a form that is attached to another item.
                    for (var i = 0; i < cart.GetFragmentCount(ItemClassName); i++)
                    {
                        var item = cart[ItemClassName, i];
                        var formIds = cart.Related[ItemClassName, "ServiceForms"].GetRef(item.Field<Guid>("ID")).Cast<Guid>().ToArray();
                        if (formIds.Length != 0)
                        {
                            referencedCustomForms.AddRange(formIds);
                        }
                        var simpleFormIds = cart.Related[ItemClassName, "SimpleServiceForms"].GetRef(item.Field<Guid>("ID")).Cast<Guid>().ToArray();
                        if (simpleFormIds.Length != 0)
                        {
                            referencedCustomForms.AddRange(simpleFormIds);
                        }
                    }

                    AddCartItems(cart, items, referencedCustomForms);
                }

                // In the merge case this Update persists the raised OrderAmount. In the add case
                // the items have already been saved by AddCartItemFragment.
                cart.Update();
                txScope.Complete();
            }
        }

        /// <summary>
        /// Sorts items into three groups and writes them. Required installation items with a parent
        /// service go into additionalServicesMapping, keyed by that parent service. Parentless
        /// plain services are top-level and get their configured installation service mapped
        /// automatically. Everything else, including parentless combined services, is written as
        /// one combined tree.
        /// </summary>
        private static void AddCartItems(SPSObject shoppingCartObj, IReadOnlyCollection<ShoppingCartItemInfo> items, ICollection<Guid> referencedCustomForms)
        {
            if (shoppingCartObj == null || items == null || items.Count == 0)
                return;

            var itemsList = new List<ShoppingCartItemInfo>(items);
            var topLevelItems = new List<ShoppingCartItemInfo>();
            var additionalServicesMapping = new Dictionary<Guid, ShoppingCartItemInfo>();
            var itemsWithParentItems = new List<ShoppingCartItemInfo>();

            foreach (var item in itemsList)
            {
                var isAdditionalServiceAddedAsRequired = item.ParentServiceId != Guid.Empty && item.AddedAsRequired;

                if (isAdditionalServiceAddedAsRequired)
                {
                    // Only the first required installation item per parent service is kept.
                    if (!additionalServicesMapping.ContainsKey(item.ParentServiceId))
                    {
                        additionalServicesMapping.Add(item.ParentServiceId, item);
                    }
                }
                else if (item.ParentServiceId == Guid.Empty && !item.IsCombinedService)
                {
                    // Добавление к неродительским элементам, которые являются сервисами, инсталляционных сервисов.
                    var installationService = GetInstallationServiceForService(item.ServiceId);
                    // The generated installation item carries only the service ID and the parent
                    // service. An installation item already mapped for this service is not
                    // replaced.
                    if (installationService != null)
                    {
                        if (!additionalServicesMapping.ContainsKey(item.ServiceId))
                        {
                            var additionalItem = new ShoppingCartItemInfo(installationService.ID)
                            {
                                ParentServiceId = item.ServiceId,
                            };
                            
                            additionalServicesMapping.Add(item.ServiceId, additionalItem);
                        }
                    }
                    topLevelItems.Add(item);
                }
                else
                {
                    itemsWithParentItems.Add(item);
                }
            }

            // The tree is written only when a parentless combined service is found; otherwise
            // these items are not written at all.
            if (itemsWithParentItems.Count > 0)
            {
                // With several parentless combined services, the last one in the list is used.
                var combinedService = GetTopCombinedServiceInfo(itemsList);
                if (combinedService != null) // Может быть случай, когда параметр items.ParentItem был по ошибке передан пустым клиентом в веб-сервисе
                {
                    var itemFragment = SetShoppingCartItem(shoppingCartObj, combinedService, referencedCustomForms, additionalServicesMapping);
                    itemsWithParentItems.Remove(combinedService);

                    // fragmentsMap maps a service ID to the row written for it, and children find
                    // their parent row through their ParentServiceId. Each parent must therefore
                    // appear earlier in the list than its children, or the lookup throws
                    // KeyNotFoundException. When two items share a service, the later row stays in
                    // the map.
                    var fragmentsMap = new Dictionary<Guid, DataRow>() { { combinedService.ServiceId, itemFragment } };

                    foreach (var item in itemsWithParentItems)
                    {
                        var itemFragmentCopy = SetShoppingCartItem(shoppingCartObj, item, referencedCustomForms, additionalServicesMapping,
                            (row, itemInfo) =>
                        {
                            if (itemInfo.ParentServiceId != Guid.Empty)
                            {
                                // Looks up the parent's row by parent service ID and copies its ID
                                // into ParentItem.
                                var parentNode = fragmentsMap[item.ParentServiceId];
                                row["ParentItem"] = parentNode["ID"];
                            }
                        });

                        // The new row becomes the parent candidate for later items that name this
                        // service as their parent.
                        fragmentsMap[item.ServiceId] = itemFragmentCopy;
                    }
                }
            }

            // Top-level plain services are written after the tree, each followed by its
            // installation item if one is mapped.
            foreach (var item in topLevelItems)
            {
                SetShoppingCartItem(shoppingCartObj, item, referencedCustomForms, additionalServicesMapping);
            }
        }

        /// <summary>
        /// Adds the item row, lets setParentAction link it, links an explicit ParentItem when that
        /// item exists in the cart, and adds the mapped installation item as a child row of the new
        /// row.
        /// </summary>
        private static DataRow SetShoppingCartItem(
            SPSObject shoppingCartObj,
            ShoppingCartItemInfo item,
            ICollection<Guid> referencedCustomForms,
            Dictionary<Guid, ShoppingCartItemInfo> additionalServicesMapping,
            Action<DataRow, ShoppingCartItemInfo> setParentAction = null)
        {
            var itemFragment = AddCartItemFragment(shoppingCartObj, item, referencedCustomForms);

            setParentAction?.Invoke(itemFragment, item);

            if (item.ParentItem != Guid.Empty)
            {
                SetParentCatalogItem(shoppingCartObj, itemFragment, item.ParentItem);
            }

            // The mapping is keyed by service ID, so each item of that service gets its own
            // installation row.
            if (additionalServicesMapping.TryGetValue(item.ServiceId, out var additionalService))
            {
                var additionalServiceItemRow = AddCartItemFragment(shoppingCartObj, additionalService, referencedCustomForms);
                additionalServiceItemRow["ParentItem"] = itemFragment["ID"];
            }

            return itemFragment;
        }

        /// <summary>
        /// Sets ParentItem only when a fragment with parentCatalogItemId exists in the cart object;
        /// null arguments or an empty ID do nothing.
        /// </summary>
        private static void SetParentCatalogItem(SPSObject shoppingCartObj, DataRow catalogItemFragment, Guid parentCatalogItemId)
        {
            if (shoppingCartObj != null && catalogItemFragment != null && parentCatalogItemId != Guid.Empty)
            {
                var catalogItemFragmentsFromShoppingCart = GetCatalogItemsFragmentsFromShoppingCart(shoppingCartObj, (fragment) =>
                {
                    var id = ConvertHelper.ParseGuid(fragment["ID"], Guid.Empty);
                    return id == parentCatalogItemId;
                });

                if (catalogItemFragmentsFromShoppingCart != null && catalogItemFragmentsFromShoppingCart.Length > 0)
                {
                    catalogItemFragment["ParentItem"] = parentCatalogItemId;
                }
            }
        }

        /// <summary>
        /// Returns the last parentless combined item in the list, or null.
        /// </summary>
        private static ShoppingCartItemInfo GetTopCombinedServiceInfo(List<ShoppingCartItemInfo> servicesList)
        {
            ShoppingCartItemInfo topCombinedService = null;
            servicesList?.ForEach(cartItemInfo =>
            {
                if (cartItemInfo.ParentServiceId == Guid.Empty && cartItemInfo.IsCombinedService)
                {
                    topCombinedService = cartItemInfo;
                }
            });

            return topCombinedService;
        }

        /// <summary>
        /// Creates one item row, saves it to obtain its ID, then adds target rows, links forms and
        /// sets ParentItem. The ID is also written back to itemInfo.ID, and the cart is saved after
        /// each stage that changes it.
        /// </summary>
        private static DataRow AddCartItemFragment(SPSObject shoppingCartObj, ShoppingCartItemInfo itemInfo, ICollection<Guid> referencedCustomForms)
        {
            // Добавление в корзину одного сервиса
            var itemFragment = shoppingCartObj.CreateFragment(ItemClassName);
            itemFragment["Service"] = itemInfo.ServiceId;
            itemFragment["OrderAmount"] = itemInfo.Amount;
            itemFragment["AddedAsRequired"] = itemInfo.AddedAsRequired ? 1 : 0;
            if (itemInfo.ServiceElementId != Guid.Empty)
            {
                itemFragment["ServiceElement"] = itemInfo.ServiceElementId;
            }
            shoppingCartObj.AddFragment(ItemClassName, itemFragment);
            shoppingCartObj.Update();
            // The ID is read after the Update above.
            var newItemFragmentId = itemFragment.Field<Guid>("ID");
            itemInfo.ID = newItemFragmentId;
            
            // When every target is set, the provisioning target service is derived from the first
            // target, and one target row is added per entry.
            if (itemInfo.TargetData != null && itemInfo.TargetData.Any() && itemInfo.TargetData.All(t => t.TechnicalTargetID != Guid.Empty))
            {
                //Определяем-по первому
                var svcTargetId = GetServiceTargetId(itemInfo.TargetData.First().TechnicalTargetID);
                // GetServiceTargetId returns Guid.Empty unless exactly one service matches; in
                // that case any TargetServiceId given by the caller is kept.
                if (svcTargetId != Guid.Empty)
                {
                    itemInfo.TargetServiceId = svcTargetId;
                }

                foreach (var catalogServiceTargetData in itemInfo.TargetData)
                {
                    var priceTypeFragment = shoppingCartObj.CreateFragment(ItemTargetClassName);
                    priceTypeFragment["Target"] = catalogServiceTargetData.TechnicalTargetID;
                    priceTypeFragment["Recipient"] = catalogServiceTargetData.RecipientID;
                    priceTypeFragment["CartItem"] = newItemFragmentId;
                    shoppingCartObj.AddFragment(ItemTargetClassName, priceTypeFragment);
                }

                shoppingCartObj.Update();
            }

            // With a target service, it is stored on the item. If every target entry is empty, the
            // service's own target is stored for each recipient instead.
            if (itemInfo.TargetServiceId != Guid.Empty)
            {
                itemFragment["ProvisioningTargetService"] = itemInfo.TargetServiceId;
                if (itemInfo.TargetData != null && itemInfo.TargetData.Any() && itemInfo.TargetData.All(t => t.TechnicalTargetID == Guid.Empty))
                {
                    var targetId = GetTargetFromServiceId(itemInfo.TargetServiceId);
                    if (targetId != Guid.Empty)
                    {
                        foreach (var catalogServiceTargetData in itemInfo.TargetData)
                        {
                            var priceTypeFragment = shoppingCartObj.CreateFragment(ItemTargetClassName);
                            priceTypeFragment["Target"] = targetId;
                            priceTypeFragment["Recipient"] = catalogServiceTargetData.RecipientID;
                            priceTypeFragment["CartItem"] = newItemFragmentId;
                            shoppingCartObj.AddFragment(ItemTargetClassName, priceTypeFragment);
                        }
                    }
                }

                shoppingCartObj.Update();
            }

            // Добавление заказной формы
            if (itemInfo.FormData != null && itemInfo.FormData.Length > 0 && itemInfo.FormData.All(f => f.FormObjectID != Guid.Empty))
            {
                // Forms are handled only when every entry has an object ID. Simple forms are
                // looked up by ID; if none match, custom forms are looked up by UsedInType.
                var tbl = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SvcServiceFormBase"), "ID", AsqlHelper.BuildInCondition("ID", itemInfo.FormData.Select(f => f.FormObjectID)));
                if(tbl.Rows.Count == 0) {
                    tbl = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "ID, UsedInType", AsqlHelper.BuildInCondition("UsedInType", itemInfo.FormData.Select(f => f.FormObjectID)));
                }
                if (tbl.Rows.Count > 0)
                {
                    // Each form row is paired with the recipient of the FormData entry it came
                    // from, matched by ID for simple forms and by UsedInType for custom forms.
                    var referencedForms = tbl.Rows.Cast<DataRow>().Select(dataRow => new { CustomFormID = dataRow.Field<Guid>("ID"), RecipientID = itemInfo.FormData.First(f => f.FormObjectID == (tbl.TableName == "SvcServiceFormBase" ? ConvertHelper.ParseGuid(dataRow["ID"]) : ConvertHelper.ParseGuid(dataRow["UsedInType"]))).RecipientID });

                    foreach (var referencedForm in referencedForms)
                    {
                        // A form already referenced by another item aborts the whole add: the
                        // error is logged and an exception is thrown. The exception leaves
                        // AddItemsToShoppingCart before its transaction is completed and is not
                        // caught by ValidateAddToCart.
                        if (referencedCustomForms.Contains(referencedForm.CustomFormID))
                        {
                            LogHelper.WriteFormat(LogType.ERROR, "Service (SPSArticleClassBase.ID = {0}) was not added to the shopping cart because it is reference to the custom form (SPSCommonClassBase.ID = {1}) used by another shopping cart item", itemInfo.ServiceId, referencedForm.CustomFormID);
                            throw new Exception("The selected service was not added to shopping cart, because it refers to the wrong custom form. Please try again.");
                        }

                        // The form is recorded so a later item in the same call cannot reuse it.
                        referencedCustomForms.Add(referencedForm.CustomFormID);

                        // Simple forms are linked through SimpleServiceForms, with their Recipient
                        // set on the fragment class given by the fixed ID. Custom forms go through
                        // ServiceForms and the common class.
                        if (tbl.TableName == "SvcServiceFormBase")
                        {
                        shoppingCartObj.Related[ItemClassName, "SimpleServiceForms"].AddRef(referencedForm.CustomFormID, newItemFragmentId);
                        var serviceFormFragment = FragmentRequest.GetSPSFragment(new Guid("184e1215-b1fe-4bcd-9fc6-70035a33a4f3"), referencedForm.CustomFormID, "Recipient");
                        serviceFormFragment["Recipient"] = referencedForm.RecipientID;
                        serviceFormFragment.Update();
                        }
                        else
                        {
                            shoppingCartObj.Related[ItemClassName, "ServiceForms"].AddRef(referencedForm.CustomFormID, newItemFragmentId);
                            var customFormFragment = FragmentRequest.GetSPSFragment(PortalConsts.CommonClassBaseID, referencedForm.CustomFormID, "Recipient");
                            customFormFragment["Recipient"] = referencedForm.RecipientID;
                            customFormFragment.Update();

                        }
                    }

                    shoppingCartObj.Update();
                }
                else
                {
                    // When no matching form is found, only a warning is logged, and the item stays
                    // in the cart without a form.
                    LogHelper.WriteFormat(LogType.WARN, "Service Form was not added to Cart, because Object with one of the IDs = {0} is not found", string.Join(", ", itemInfo.FormData.Select(f => f.FormObjectID)));
                }
            }

            // The explicit parent item is set last, after targets and forms.
            if (itemInfo.ParentItem != Guid.Empty)
            {
                itemFragment["ParentItem"] = itemInfo.ParentItem;
            }
            return itemFragment;
        }

        /// <summary>
        /// Finds the service whose targeting target ID equals targetId. Zero or several matches, or
        /// an empty input, give Guid.Empty.
        /// </summary>
        private static Guid GetServiceTargetId(Guid targetId)
        {
            var serviceId = Guid.Empty;
            if (targetId != Guid.Empty)
            {
                var select = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SpsArticleClassBase"), "[Id]", $"T(SPSTargetingClassTarget).ID = '{targetId}'");
                if (select.Rows.Count == 1)
                {
                    serviceId = (Guid)select.Rows[0]["ID"];
                }
            }

            return serviceId;
        }

        /// <summary>
        /// Inverse lookup of the service's targeting target ID, with the same exactly-one-row rule.
        /// </summary>
        private static Guid GetTargetFromServiceId(Guid serviceId)
        {
            var targetId = Guid.Empty;
            if (serviceId != Guid.Empty)
            {
                var select = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SpsArticleClassBase"), "T(SPSTargetingClassTarget).ID as TargetId", $"ID = '{serviceId}'");
                if (select.Rows.Count == 1)
                {
                    targetId = (Guid)select.Rows[0]["TargetId"];
                }
            }

            return targetId;
        }
        /// <summary>
        /// Decides whether the first parentless item can be merged into an existing top-level cart
        /// row of the same service by raising that row's OrderAmount by 1. Merging requires a
        /// non-combined service without multiple bookings, no form data, and no installation
        /// service with a form type.
        /// </summary>
        private static void CheckIfServiceIsAlreadyAdded(
            ShoppingCartItemInfo[] items,
            SPSObject shoppingCartObj,
            out bool orderAmountIsIncreased,
            out DataRow serviceFromShoppingCart)
        {
            orderAmountIsIncreased = false;
            serviceFromShoppingCart = null;

            if (items != null && shoppingCartObj != null)
            {
                // createMultipleBookings stays true when no parentless item exists, and
                // baseService is then null.
                var baseService = GetBaseServiceInfo(items, out var createMultipleBookings);

                if (baseService != null)
                {
                    var baseServicesFromShoppingCart = GetServiceFragmentsFromShoppingCart(baseService.ServiceId, shoppingCartObj);
                    if (baseServicesFromShoppingCart.Length != 0)
                    {
                        var installationService = GetInstallationServiceForService(baseService.ServiceId);
                        if (!baseService.IsCombinedService && !createMultipleBookings
                            && (baseService.FormData == null || baseService.FormData.Length <= 0)
                            && (installationService == null || installationService.CustomFormTypeID == Guid.Empty))
                        {
                            foreach (var cartItem in baseServicesFromShoppingCart)
                            {
                                // A row with custom form references is not merged.
                                var itemHasChildren = shoppingCartObj.Related[ItemClassName, "ServiceForms"].GetRef(cartItem.Field<Guid>("ID")).Cast<Guid>().Any();
                                var isBaseService = ConvertHelper.ParseGuid(cartItem["ParentItem"], Guid.Empty) == Guid.Empty;

                                var targetData = FragmentRequestBase.SimpleLoad(ItemTargetClassId, "Target", $"CartItem = '{cartItem["ID"]}'").Rows;
                                var targetsInCart = new List<Guid>();
                                if (targetData != null && targetData.Count > 0)
                                {
                                    targetsInCart = targetData.Cast<DataRow>().Select(row => ConvertHelper.ParseGuid(row["Target"], Guid.Empty)).ToList();
                                }
                                // A merge requires every target already on the row to be among the
                                // new targets. Example: row {T1} with new {T1, T2} merges; row
                                // {T1, T2} with new {T1} does not. A new item without TargetData
                                // merges with any row.
                                var targetsToAdd = baseService.TargetData?.Select(t => t.TechnicalTargetID).ToList();
                                // Только дополнительные опции базового сервиса могут быть добавлены несколько раз
                                // Условие: отсутствуют дочерние сервисы и является базовым сервисом
                                if (!itemHasChildren && isBaseService && (targetsToAdd == null || !targetsInCart.Except(targetsToAdd).Any()))
                                {
                                    // The amount grows by 1 regardless of the new item's Amount,
                                    // and only the first eligible row is changed.
                                    cartItem["OrderAmount"] = (int)cartItem["OrderAmount"] + 1;
                                    orderAmountIsIncreased = true;
                                    serviceFromShoppingCart = cartItem;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the installation service ID and its form type for a service. Returns null when
        /// the service is missing or not unique, or has no installation service.
        /// </summary>
        private static ServiceInfo GetInstallationServiceForService(Guid serviceId)
        {
            ServiceInfo result = null;
            if (serviceId != Guid.Empty)
            {
                var data = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                    "AdditionalInstallationService, AdditionalInstallationService.ServiceForm as AdditionalServiceForm",
                    $"ID = '{serviceId}'");

                if (data != null && data.Rows?.Count == 1)
                {
                    var installationServiceId = ConvertHelper.ParseGuid(data.Rows[0]["AdditionalInstallationService"], Guid.Empty);
                    if (installationServiceId != Guid.Empty)
                    {
                        result = new ServiceInfo()
                        {
                            ID = installationServiceId,
                            CustomFormTypeID = ConvertHelper.ParseGuid(data.Rows[0]["AdditionalServiceForm"], Guid.Empty),
                        };
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the cart item rows that satisfy condition, in index order; a null condition
        /// matches nothing.
        /// </summary>
        private static DataRow[] GetCatalogItemsFragmentsFromShoppingCart(SPSObject shoppingCartObject, Func<DataRow, bool> condition)
        {
            var fragmentsResult = new List<DataRow>();
            if (shoppingCartObject != null)
            {
                for (var i = 0; i < shoppingCartObject.GetFragmentCount(ItemClassName); i++)
                {
                    var fragment = shoppingCartObject[ItemClassName, i];
                    if (fragment != null)
                    {
                        if (condition != null && condition(fragment))
                        {
                            fragmentsResult.Add(fragment);
                        }
                    }
                }
            }

            return fragmentsResult.ToArray();
        }

        /// <summary>
        /// Top-level rows of the given service; an empty serviceId matches nothing.
        /// </summary>
        private static DataRow[] GetServiceFragmentsFromShoppingCart(Guid serviceId, SPSObject shoppingCartObject)
        {
            var fragments = GetCatalogItemsFragmentsFromShoppingCart(shoppingCartObject, (fragment) =>
            {
                var fragmentServiceId = ConvertHelper.ParseGuid(fragment["Service"], Guid.Empty);
                var fragmentParentItemId = ConvertHelper.ParseGuid(fragment["ParentItem"], Guid.Empty);
                return serviceId != Guid.Empty && fragmentServiceId == serviceId && fragmentParentItemId == Guid.Empty;
            });

            return fragments;
        }

        /// <summary>
        /// Picks the first item without a parent service and reads its CreateMultipleBookings flag,
        /// treating a missing value as 1, which means true.
        /// </summary>
        private static ShoppingCartItemInfo GetBaseServiceInfo(ShoppingCartItemInfo[] servicesInfo, out bool createMultipleBookings)
        {
            ShoppingCartItemInfo baseServiceInfo = null;
            createMultipleBookings = true;
            if (servicesInfo != null)
            {
                foreach (var info in servicesInfo)
                {
                    if (info.ParentServiceId == Guid.Empty)
                    {
                        baseServiceInfo = info;
                        createMultipleBookings = 
                            ConvertHelper.ParseInt(ClassReader.GetValue(PortalConsts.ServiceClassBaseID, info.ServiceId, "CreateMultipleBookings"), 1) == 1;
                        break;
                    }
                }
            }

            return baseServiceInfo;
        }
        /// <summary>
        /// Определяет список сервисов, среди которых не должно быть хотя бы одного из выбранных сервисов.
        /// </summary>
        /// <param name="cartObjectId">Идентификатор корзины</param>
        /// <param name="servicesId">Список выбранных сервисов</param>
        /// <returns></returns>
        internal static List<ShoppingCartItemInfo> GetServicesFromCartExcludingForService(Guid cartObjectId, List<Guid> servicesId)
        {
            // Returns cart items whose service is named as RelatedExcludingServices in a relation
            // row whose ExcludingServices is in servicesId. Each result carries the service ID and
            // the item ID.
            var itemsInfo = new List<ShoppingCartItemInfo>();
            var conds = new List<string>
            {
                $"[Expression-ObjectID] = '{cartObjectId}'",
                "EXISTS(SUBQUERY([SchemaRelation-SPSArticleClassBase2SPSArticleClassBase] AS E, E.ID, " +
                AsqlHelper.BuildInCondition("E.ExcludingServices", servicesId) +
                " AND base.Service = E.RelatedExcludingServices))"
            };
            var result = FragmentRequestBase.SimpleLoad(ItemClassId, "ID, Service, ISNULL(Service.SSPName, Service.Name) as ServiceName", string.Join(" AND ", conds.ToArray()));
            foreach (DataRow row in result.Rows)
            {
                var serviceId = ConvertHelper.ParseGuid(row["Service"], Guid.Empty);
                var itemId = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
                if (itemId != Guid.Empty && serviceId != Guid.Empty)
                {
                    var shoppingCartItem = new ShoppingCartItemInfo(serviceId)
                    {
                        ID = itemId,
                    };
                    itemsInfo.Add(shoppingCartItem);
                }
            }
            return itemsInfo;
        }

        /// <summary>
        /// Возвращает список сервисов (идентификаторы), для которых нужно добавлять обязательную заказную форму
        /// </summary>
        /// <param name="servicesId">Список идентификаторов выбранных сервисов.</param>
        /// <returns></returns>
        private static List<Guid> GetServicesRequireCustomForm(IReadOnlyCollection<Guid> servicesId)
        {
            // Resolves each service's form type from the service or, if that is empty, from its
            // provisioning workflow configuration, and collects the IDs of services where a form
            // type is found. Null or empty input gives an empty list.
            var results = new List<Guid>();
            if (servicesId != null && servicesId.Count != 0)
            {
                var retDt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                    "ID, COALESCE(SSPFormTypeID, ProvisioningProcess.WorkflowConfiguration.SSPFormTypeID) As SSPFormTypeID",
                    AsqlHelper.BuildInCondition("ID", servicesId));
                foreach (DataRow dr in retDt.Rows)
                {
                    Guid serviceId = (Guid)dr["ID"];
                    Guid customFormTypeId = ConvertHelper.ParseGuid(dr["SSPFormTypeID"], Guid.Empty);
                    if (customFormTypeId != Guid.Empty && !results.Contains(customFormTypeId))
                    {
                        results.Add(serviceId);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns SSPName values for the given services in query order. It uses SSPName alone,
        /// without the Name fallback used elsewhere in this class.
        /// </summary>
        private static string[] GetServiceDisplays(IEnumerable<Guid> serviceIDs)
        {
            var retDt = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                "ID, SSPName",
                AsqlHelper.BuildInCondition("ID", serviceIDs));
            return retDt.Rows.Cast<DataRow>().Select(r => r.Field<string>("SSPName")).ToArray();
        }
    }
}
