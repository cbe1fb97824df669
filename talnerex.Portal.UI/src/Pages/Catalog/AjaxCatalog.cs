/*
 * Serves the service catalog page's client-side ordering calls. RegisterOnPage registers the class
 * with the Ajax library and writes the response-key constants and popup control IDs into page
 * script. AddServicesToShoppingCart reads flat 16-field records and runs them through a fixed
 * sequence of checks: custom form permissions, target and custom form prompts, exclusions, then
 * required services. The first check that yields something is returned as an array of rows, each
 * headed by a response key, and the items reach the cart only when every check passes. The
 * remaining methods read or change the cart, the session's selected-service list, or target and
 * combined-service data, returning strings, arrays or JSON.
 */
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Valnonex.Web.UI.Controls.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using talnerex.Portal.Client;
using talnerex.Portal.Client.Common;
using ServiceHelper = talnerex.Portal.Client.Common.ServiceHelper;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Client.ObjectDialogs;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Catalog
{
    /// <summary>
    /// All members are static. Each Ajax-marked method is an independent entry point; they share
    /// state only through SessionHelper and ShoppingCartHelper.
    /// </summary>
    public class AjaxCatalog
    {
        /// <summary>
        /// Each response key is the first element of a response row returned by
        /// AddServicesToShoppingCart. RegisterOnPage copies the same strings into script variables
        /// so the client can tell which kind of row it received.
        /// </summary>
        public const string ResponseKey_ExcludingServices = "ExcludingServices";
        public const string ResponseKey_RequireServices = "RequireServices";
        public const string ResponseKey_CustomForm = "CustomForm";
        public const string ResponseKey_TechnicalTarget = "TechnicalTarget";
        public const string ResponseKey_ServiceAdded = "ServiceAdded";
        public const string ResponseKey_NoPermissionsForCustomForm = "NoPermissionsForCustomForm";

        /// <summary>
        /// Must be called during page setup, because it registers the Ajax type and a startup
        /// script on the page. The popups passed in must already have their IDs, because those IDs
        /// are written into the script.
        /// </summary>
        public static void RegisterOnPage(BasePage page, CatalogPopups catalogPopups)
        {
            // Type registration runs on every call, even when the early return below skips writing
            // the variables.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxCatalog), page);
            if (page.ClientScript.IsClientScriptIncludeRegistered("Catalog"))
            {
                return; // script was already loaed
            }

            // The result is one line of script that declares global variables. Keys are written as
            // quoted strings, while popup IDs are inserted as they are, without quotes.
            var builder = new StringBuilder();
            builder.AppendFormat("var ResponseKey_ExcludingServices = '{0}';", ResponseKey_ExcludingServices);
            builder.AppendFormat("var ResponseKey_RequireServices = '{0}';", ResponseKey_RequireServices);
            builder.AppendFormat("var ResponseKey_CustomForm = '{0}';", ResponseKey_CustomForm);
            builder.AppendFormat("var ResponseKey_TechnicalTarget = '{0}';", ResponseKey_TechnicalTarget);
            builder.AppendFormat("var ResponseKey_ServiceAdded = '{0}';", ResponseKey_ServiceAdded);
            builder.AppendFormat("var ResponseKey_NoPermissionsForCustomForm = '{0}';", ResponseKey_NoPermissionsForCustomForm);
            builder.AppendFormat("var Confirmation_ExcludingServicesInWorkplace = {0};", catalogPopups.ExcludedServicesExistsInWorkplaceConfirmation.ID);
            builder.AppendFormat("var Confirmation_ExcludingServicesInCart = {0};", catalogPopups.ExcludedServicesExistsInCartConfirmation.ID);
            builder.AppendFormat("var Confirmation_ExcludingServicesEachOther = {0};", catalogPopups.ExcludedEachOthersServicesConfirmation.ID);
            builder.AppendFormat("var Confirmation_RequiredServices = {0};", catalogPopups.RequiredServicesExistsConfirmation.ID);
            builder.AppendFormat("var Confirmation_SetRequiredServices = {0};", catalogPopups.ServiceSetRequiredServices.ID);
            builder.AppendFormat("var Confirmation_ServiceAdded = {0};", catalogPopups.ServicesAddedConfirmation.ID);
            builder.AppendFormat("var Confirmation_ServiceSetUpdated = {0};", catalogPopups.CombinedServiceUpdatedConfirmation.ID);
            builder.AppendFormat("var CustomFormPopup = {0};", catalogPopups.CustomFormPopup.PopupID);
            builder.AppendFormat("var TargetRequestPopup = {0};", catalogPopups.TechnicalTargetPopup.PopupID);
            // The final argument makes ClientScript wrap the text in script tags. The
            // "CatalogVariables" key stops a second registration of the same block on the page.
            page.ClientScript.RegisterStartupScript(page.GetType(), "CatalogVariables", builder.ToString(), true);
        }

        #region AjaxShoppingCart

        /// <summary>
        /// Exposed to client script with read-write session access, since the method reads the
        /// order recipient and portfolio from the session and changes the cart. The return is a
        /// jagged array: each inner array is one response row whose element 0 is a ResponseKey_
        /// constant.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static object[][] AddServicesToShoppingCart(string[] serviceIDs, bool isUpdate)
        {
            // A null or fully invalid parameter array yields no items and is rejected just below.
            ShoppingCartItem[] requestParam = ParseRequestParameters(serviceIDs);
            var servicesList = new List<Guid>();
            var notInstallationServicesId = new List<Guid>();
            var additionalServices = new List<Guid>();
            Guid[][] savedRelations = null;

            if (requestParam.Length == 0)
            {
                throw new ArgumentException(@"Incorrect request parameter", "serviceIDs");
            }
            // Saved relations are looked up only for updates. The result is indexed in parallel
            // with requestParam, and the loop below reads element 1 as the saved target ID and
            // element 2 as the saved target service ID.
            if (isUpdate)
            {
                savedRelations = ShoppingCartHelper.GetSavedRelations(requestParam);
            }

            var servicesHierarchy = new Dictionary<Guid, Guid>();
            // Splits items into ordered services and additional installation services. Only
            // ordered services later get prompts and mandatory-installation checks.
            foreach (ShoppingCartItem cartItem in requestParam)
            {
                var serviceId = cartItem.ServiceId;
                if (!cartItem.IsAdditionalService)
                    notInstallationServicesId.Add(serviceId);
                else
                    additionalServices.Add(serviceId);

                // Only items with a parent are recorded, and the first parent seen for a service
                // ID is kept. These child/parent pairs are exactly what
                // GetTargetConfigFromServiceSet queries later.
                if (cartItem.ParentServiceId != Guid.Empty
                    && !servicesHierarchy.ContainsKey(serviceId)) // services can be added to different combined services
                    servicesHierarchy.Add(serviceId, cartItem.ParentServiceId);
            }

            servicesList.AddRange(notInstallationServicesId);
            servicesList.AddRange(additionalServices);

            // Restrictions are ignored so the search returns every requested ID for the current
            // order recipient and portfolio. Portfolio selection follows the global catalog
            // configuration.
            ServicesSearchRequest
                searchRequest = new ServicesSearchRequest
                {
                    IgnoreRestrictions = true,
                    UserId = SessionHelper.CurrentOrderRecipient,
                    WhereExpression = AsqlHelper.BuildInCondition("ID",
                                                                  servicesList),
                    CatalogId = SessionHelper.CurrentPortfolio,
                    CatalogSelectionMode =
                        GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration
                                           .AllowPortfolioSelection
                };

            // set if custom form allowed
            var servicesInfo = GenericServiceFactory.ExecuteRest<ICatalogService, ServicesSearchResponse>(svc => svc.GetServices(searchRequest)).Services;

            // This check comes before everything else. A single requested service whose custom
            // form the user cannot open blocks the whole request with a one-element row.
            bool hasAccessToCustomForm = HasPermissionsForCustomForm(servicesInfo);
            if (!hasAccessToCustomForm)
            {
                return new[] { new object[] { ResponseKey_NoPermissionsForCustomForm } };
            }

            // Mandatory installation entries are gathered here, but they are returned only after
            // the prompt and exclusion checks below have found nothing.
            var requiredResponse = new List<object>();
            if (servicesInfo != null)
            {
                foreach (ServiceData service in
                    servicesInfo.Where(s => notInstallationServicesId.Contains(s.Id)))
                {
                    var mandatoryService = service.InstallationCharge;
                    var additionalService = service.AdditionalInstallationService;
                    if (mandatoryService == InstallationCharge.Mandatory
                        && additionalService != null
                        && !additionalServices.Contains(additionalService.Id)) // ignor install action id provided
                    {
                        AddRequiredServiceToResponse(service, requiredResponse);
                    }
                }
            }

            // Prompt rows are keyed by PositionInCombinedService, so prompts for services inside a
            // combined service come back in set order rather than search-result order.
            var servicesWithFormsParams = new Dictionary<int, List<object[]>>();
            
            // Filled lazily on the first child service that needs a target, so the database query
            // runs at most once per call.
            Dictionary<Guid, bool> selectedAlternativeServices = null;
            
            if (servicesInfo != null)
            {
                foreach (ServiceData service in servicesInfo)
                {
                    var serviceId = service.Id;
                    // One service ID can match several cart items, for example when the same
                    // service sits in two combined services. Each matching item is handled
                    // separately.
                    ShoppingCartItem[] cartItems = ShoppingCartHelper.FindCartItems(requestParam, serviceId);
                    foreach (ShoppingCartItem cartItem in cartItems)
                    {
                        cartItem.ServiceName = service.Name;
                        // A type other than the plain service type marks the item as combined. The
                        // name and this flag are set on additional items as well before they are
                        // skipped, because they are used in the ServiceAdded response.
                        cartItem.IsCombinedService = service.TypeId != PortalConsts.ServiceTypeID;
                        if (!notInstallationServicesId.Contains(serviceId))
                        {
                            continue;
                        }

                        // The saved relation is matched by the item's position in the request
                        // array. It stays null when this is not an update, so isSavedRelation is
                        // false and the saved IDs remain empty GUIDs.
                        int index = savedRelations != null ? Array.IndexOf(requestParam, cartItem) : -1;
                        var savedRelation = index >= 0 ? savedRelations?[index] : null;
                        var serviceTargetType = service.TargetType;
                        bool isSavedRelation = savedRelation != null;
                        Guid savedTargetId = isSavedRelation ? savedRelation[1] : Guid.Empty;
                        Guid savedTargetServiceId = isSavedRelation ? savedRelation[2] : Guid.Empty;

                        // If TargetType not equals none then the service requires a link of its instance to target
                        if (serviceTargetType != ServiceTargetType.None)
                        {
                            // A prompt is considered only when the client supplied neither a
                            // target nor a target service.
                            if (cartItem.TargetId == Guid.Empty && cartItem.TargetServiceId == Guid.Empty)
                            {
                                //If this service adds automatically from service set then select target only if we selected service set target
                                bool isTargetConfigSpecified = true;
                                // Services outside any set keep the default of true. A child of a
                                // set is prompted only when its set entry says the target comes
                                // from the parent.
                                if (servicesHierarchy.ContainsKey(serviceId))
                                {
                                    if (selectedAlternativeServices == null)
                                    {
                                        selectedAlternativeServices = GetTargetConfigFromServiceSet(servicesHierarchy);
                                    }
                                    if (selectedAlternativeServices.TryGetValue(serviceId, out var isChildSpecifiedTarget))
                                    {
                                        isTargetConfigSpecified = isChildSpecifiedTarget;
                                    }
                                }
                                if (isTargetConfigSpecified)
                                {
                                    if (!servicesWithFormsParams.ContainsKey(cartItem.PositionInCombinedService))
                                        servicesWithFormsParams[cartItem.PositionInCombinedService] = new List<object[]>();
                                    // Technical target row: key, service ID, service name, numeric
                                    // target type, and the saved target service ID (or null).
                                    servicesWithFormsParams[cartItem.PositionInCombinedService].Add(new object[] { ResponseKey_TechnicalTarget, serviceId.ToString(), cartItem.ServiceName, ((int)serviceTargetType).ToString(), isSavedRelation ? savedTargetServiceId.ToString() : null });
                                }
                            }
                        }
                        Guid customFormId = service.CustomFormTypeID;
                        // A custom form is requested only when the service defines one, no form
                        // object has been filled yet, and the item is not flagged to skip the
                        // form.
                        if (customFormId != Guid.Empty
                            && cartItem.FormObjectId == Guid.Empty
                            && !cartItem.SkipCustomForm)// do not open second custom form for installation service 
                        {                          
                            // Width and height come from the form type's schema metadata and are
                            // passed to the client as they are, to size the popup.
                            var objectformWidth = SPSDataEngineSchemaReader.TypeGetMetaInfo(customFormId, "Width");
                            var objectformHeight = SPSDataEngineSchemaReader.TypeGetMetaInfo(customFormId, "Height");
                            if (!servicesWithFormsParams.ContainsKey(cartItem.PositionInCombinedService))
                                servicesWithFormsParams[cartItem.PositionInCombinedService] = new List<object[]>();
                            // Custom form row: key, service ID, name, form type ID, width, height,
                            // and the saved target ID (or null).
                            var customFormParam = new object[] { ResponseKey_CustomForm, serviceId.ToString(), cartItem.ServiceName, customFormId.ToString(), objectformWidth, objectformHeight,
                            isSavedRelation ? savedTargetId.ToString() : null};
                            servicesWithFormsParams[cartItem.PositionInCombinedService].Add(customFormParam);
                        }
                    }
                }
            }

            // Positions are sorted ascending and their rows flattened in that order. For example,
            // entries at positions 2 and 0 return position 0's target and form rows first, then
            // position 2's. All pending prompts go back in one response.
            if (servicesWithFormsParams.Count > 0)
            {
                var sortedPositions = new List<int>(servicesWithFormsParams.Keys);
                sortedPositions.Sort();
                return sortedPositions.SelectMany(position => servicesWithFormsParams[position]).ToArray();
            }

            // Build booking target infos for requestd service
            var bookingInfos = Array.ConvertAll(requestParam, info => new BookingTargetInfo
            {
                ID = info.ID != Guid.Empty ? info.ID : Guid.NewGuid(),
                ServiceID = info.ServiceId,
                TargetID = info.TargetId
            });

            // The exclusion checks run in a fixed order: conflicts with installed services ("0"),
            // then with the cart ("1"), then among the requested services ("2"). Only the first
            // non-empty category is returned.
            var excludedServices = Service.GetExcludedServices(bookingInfos);
            // Conflicts are grouped by the excluding service, so each excluding service appears
            // once, described by its first conflict. The row is the key, the category code, and
            // then one formatted string per group.
            var excludedByInstalled = excludedServices.DependedByInstalled
                .GroupBy(i => i.ExcludingServiceID, (pid, gr) => gr.First().FormatExcluding())
                .ToArray();
            if (excludedByInstalled.Length > 0)
            {
                return new object[][]
                        {
                            new object[] { ResponseKey_ExcludingServices, "0"}
                                .Concat(excludedByInstalled).ToArray(),
                        };
            }

            var excludedByCart = excludedServices.DependentByShoppingCart
                .GroupBy(i => i.ExcludingServiceID, (pid, gr) => gr.First().FormatExcluding())
                .ToArray();
            if (excludedByCart.Length > 0)
            {
                return new object[][]
                        {
                            new object[] { ResponseKey_ExcludingServices, "1"}
                                .Concat(excludedByCart).ToArray(),
                        };
            }
            
            // Mutual conflicts are grouped by FormatExtensions.GetKey instead of the excluding ID,
            // and are described with Format rather than FormatExcluding.
            var excludedMutually = excludedServices.DependentMutually
                .GroupBy(FormatExtensions.GetKey, (pid, gr) => gr.First().Format())
                .ToArray();
            if (excludedMutually.Length > 0)
            {
                return new object[][]
                        {
                            new object[] { ResponseKey_ExcludingServices, "2"}
                                .Concat(excludedMutually).ToArray(),
                        };
            }


            // If some mutually required services are not yet in the request, their entries are
            // appended after any mandatory installation entries and returned together in a single
            // row.
            var requiredServices = Service.GetRequiredServices(bookingInfos);
            // Mandatory installation services found above are sent together with any missing
            // mutual requirements; items are added only when neither is outstanding.
            if (requiredServices.DependentMutually.Length > 0
                && MissingMutualDependencies(requiredServices.DependentMutually,
                                              requestParam.Select(s => s.ServiceId)))
            {
                FillMutuallyDependentServiceResponse(requiredServices, requiredResponse);
                return new[] { requiredResponse.ToArray() };
            }
            // No missing mutual requirement remains, but pending mandatory installation services
            // still stop the add.
            if (requiredResponse.Count > 0)
            {
                return new[] { requiredResponse.ToArray() };
            }

            // Reached only when no prompts, exclusions or requirements are outstanding. The count
            // is read after the add, so it includes the new items.
            ShoppingCartHelper.AddToShoppingCart(requestParam);
            var serviceAddedResponse = new List<object> { ResponseKey_ServiceAdded,
                                     ShoppingCartHelper.ShoppingCartItemsCount.ToString()
                                   };

            // Each added item contributes a nested array of name, cart item ID and service ID
            // after the key and the count. Names were filled from the search results above.
            serviceAddedResponse.AddRange(requestParam.Select(info => new object[]
                                                                {
                                                                    info.ServiceName,
// ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                                    info.ID,
// ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                                    info.ServiceId
                                                                }
                                       ));
            return new[] { serviceAddedResponse.ToArray() };
        }

        /// <summary>
        /// Returns true when any service named on either side of a mutual dependency, apart from
        /// empty IDs, is missing from the request. For example, with a pair A–B and a request
        /// holding only A, B is missing and the result is true.
        /// </summary>
        private static bool MissingMutualDependencies(IEnumerable<MutualServicesInfo> dependencies,
            IEnumerable<Guid> includedServices)
        {
            // Union already removes duplicates. Because the query is lazy, Contains is evaluated
            // against includedServices for each candidate when Any runs.
            var requiredServices =
                dependencies.Select(d => d.ExcludedServiceID)
                    .Union(dependencies.Select(d => d.ExcludingServiceID))
                    .Distinct()
                    .Where(id => id != Guid.Empty)
                    .Where(id => !includedServices.Contains(id));
            return requiredServices.Any();
        }

        /// <summary>
        /// The caller must have checked that AdditionalInstallationService is not null. The
        /// required-service row starts with the key once, and then every service adds eight fields.
        /// </summary>
        private static void AddRequiredServiceToResponse(ServiceData service, ICollection<object> requiredResponse)
        {
            var requiredService = service.AdditionalInstallationService;
            Guid id = requiredService.Id;
            var isCombined = service.TypeId != PortalConsts.ServiceTypeID;
            // The key is added only once, so FillMutuallyDependentServiceResponse can append to
            // the same list without heading it a second time.
            if (!requiredResponse.Contains(ResponseKey_RequireServices))
            {
                requiredResponse.Add(ResponseKey_RequireServices);
            }

            // The eight fields are: required service name, required service ID, requesting service
            // ID, "true" marking a mandatory installation, identical-instances flag,
            // multiple-bookings flag, combined flag, and numeric target type.
            requiredResponse.Add(requiredService.Name);
            requiredResponse.Add(id.ToString());
            requiredResponse.Add(service.Id.ToString());
            requiredResponse.Add("true");
            requiredResponse.Add(service.AllowIdenticalInstances.ToString());
            requiredResponse.Add(service.CreateMultipleBookings.ToString());
            requiredResponse.Add(isCombined.ToString());
            requiredResponse.Add(((int)service.TargetType).ToString());
        }

        /// <summary>
        /// Appends mutual requirements in the same eight-field layout as
        /// AddRequiredServiceToResponse. The differences are an empty requesting-service field,
        /// "false" in the fourth field, and a specific target ID in the last field when the
        /// dependency has one.
        /// </summary>
        private static void FillMutuallyDependentServiceResponse(DependentServiceResponse requiredServices, List<object> requiredResponse)
        {
            // Details of all excluded-side services are loaded in one call and indexed by ID for
            // the loop below. The lookup there expects every excluded ID to be present in this
            // dictionary.
            var excludedServices = Service.GetServiceData(Array.ConvertAll(requiredServices.DependentMutually,
                    mi => mi.ExcludedServiceID), true)
                .Select(sd => new ServiceInfo
                {
                    TypeID = sd.TypeId,
                    ID = sd.Id,
                    ServicePortalName = sd.Name,
                    AllowIdenticalInstances = sd.AllowIdenticalInstances,
                    CreateMultipleBookings = sd.CreateMultipleBookings,
                    TargetType = sd.TargetType
                })
                .ToDictionary(sd => sd.ID);

            if (!requiredResponse.Contains(ResponseKey_RequireServices))
            {
                requiredResponse.Add(ResponseKey_RequireServices);
            }

            // Duplicates are removed by service ID, plus target ID when one is set. For example,
            // the same service required for two different targets yields two entries, while the
            // same service with no target yields one.
            foreach (MutualServicesInfo mi in requiredServices.DependentMutually.Distinct(Common.Components.DelegateEqualityComparer.Create<MutualServicesInfo, string>(mi => string.Format(mi.TargetID != Guid.Empty ? "{0}|{1}" : "{0}", mi.ExcludedServiceID, mi.TargetID))))
            {
                ServiceInfo serviceInfo = excludedServices[mi.ExcludedServiceID];
                // An empty type ID is treated as not combined; otherwise the rule is the same as
                // elsewhere (any type other than the plain service type).
                bool isCombinedService = serviceInfo.TypeID != Guid.Empty && serviceInfo.TypeID != PortalConsts.ServiceTypeID;
                requiredResponse.AddRange(new object[] {
                                             mi.FormatExcluded(),
                                             mi.ExcludedServiceID.ToString(),
                                             string.Empty,
                                             "false",
                                             serviceInfo.AllowIdenticalInstances.ToString(),
                                             serviceInfo.CreateMultipleBookings.ToString(),
                                             isCombinedService.ToString(),
                                             mi.TargetID != Guid.Empty ? (object)mi.TargetID : ((int)serviceInfo.TargetType).ToString()
                                         });
            }
        }

        /// <summary>
        /// Maps each child service to whether its entry in the parent set takes its target from the
        /// parent. Services with no matching row are absent from the result, and callers then keep
        /// their default.
        /// </summary>
        private static Dictionary<Guid, bool> GetTargetConfigFromServiceSet(Dictionary<Guid, Guid> servicesHierarchy)
        {
            var whereExpression = new StringBuilder();
            // args: serviceId,parentServiceId
            var servicesTargetSource = new Dictionary<Guid, bool>();
            // Each child/parent pair becomes one parenthesised condition joined with OR. For
            // example, two pairs give "(…A…P1…) OR (…B…P2…)".
            foreach (var item in servicesHierarchy)
            {
                if (whereExpression.Length > 0)
                {
                    whereExpression.Append(" OR ");
                }
                whereExpression.AppendFormat("(Article.ID = '{0}' AND T(SPSArticleClassBase).ID = '{1}')", item.Key, item.Value);
            }
            // Loads only the Article and TargetSourceType columns of matching set-membership rows.
            var result = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"), "Article, TargetSourceType", whereExpression.ToString());
            foreach (DataRow row in result.Rows)
            {
                var serviceId = (Guid)row["Article"];
                var targetSourceType = (int)row["TargetSourceType"];
                // When a service appears in several matching rows, the first row read decides its
                // value.
                if (!servicesTargetSource.ContainsKey(serviceId))
                {
                    servicesTargetSource.Add(serviceId, targetSourceType == (int)ServiceSetTargetSourceType.Parent);
                }
            }
            return servicesTargetSource;
        }

        /// <summary>
        /// Unparsable IDs become empty GUIDs instead of throwing. Audience settings are ignored for
        /// this lookup, and the result comes straight from the order service.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static ComputerTargetInfo GetComputerTargetInfo(string serviceId, string topParentServiceId)
        {
            Guid currentServiceId = ConvertHelper.ParseGuid(serviceId, Guid.Empty);
            Guid topParentId = ConvertHelper.ParseGuid(topParentServiceId, Guid.Empty);
            var testInfo = new RequestTargetInfo
            {
                ServiceId = currentServiceId,
                TopParentServiceId = topParentId,
                OrderRecipient = SessionHelper.CurrentOrderRecipient,
                IngoreAudienceSettings = true
            };

            talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogOrderService orderService = PortalServices.GetOrderService();
            return orderService.GetComputerTargetInfo(testInfo);
        }

        /// <summary>
        /// Unlike the computer and mobile variants, this parses the ID with the Guid constructor,
        /// so a missing or malformed ID throws instead of becoming an empty GUID. The current user
        /// is sent along with the order recipient.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static AccountTargetInfo GetAccountTargetInfo(string serviceId)
        {
            var testInfo = new RequestTargetInfo
            {
                ServiceId = new Guid(serviceId),
                CurrentUser = SessionHelper.CurrentUserID,
                OrderRecipient = SessionHelper.CurrentOrderRecipient
            };

            talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogOrderService orderService = PortalServices.GetOrderService();
            return orderService.GetAccountTargetInfo(testInfo);
        }

        /// <summary>
        /// Parses leniently, like GetComputerTargetInfo, but also passes the current user to the
        /// order service.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static MobileTargetInfo GetMobileTargetInfo(string serviceId)
        {
            var testInfo = new RequestTargetInfo
                                {
                                    ServiceId = ConvertHelper.ParseGuid(serviceId, Guid.Empty),
                                    CurrentUser = SessionHelper.CurrentUserID,
                                    OrderRecipient = SessionHelper.CurrentOrderRecipient
                                };
            talnerex.SPS.Contracts.Portal.ServiceContracts.ICatalogOrderService orderService = PortalServices.GetOrderService();
            return orderService.GetMobileTargetInfo(testInfo);
        }

        /// <summary>
        /// A null list counts as permitted. Services without a custom form are skipped. Any form
        /// the user cannot access, or whose dialog has no tabs (a null tab list counts as zero),
        /// makes the result false.
        /// </summary>
        private static bool HasPermissionsForCustomForm(IEnumerable<ServiceData> services)
        {
            if (services == null)
            {
                return true;
            }
            foreach (ServiceData service in services)
            {
                Guid customFormId = service.CustomFormTypeID;
                if (customFormId == Guid.Empty)
                {
                    continue;
                }
                if (!ShoppingCartHelper.UserHasPermissionsForCustomForm(customFormId)
                    || (DialogTabManager.Instance.GetDialogTabs(customFormId)?.Count ?? 0) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        #region Delete item from shopping cart
        
        /// <summary>
        /// Returns a flat array of alternating item ID and text pairs for the client to show before
        /// removal, or null when no valid IDs were sent.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string[] ValidateItemRemoving(string[] cartItemsId, bool onlyWithRelatedChild)
        {
            List<Guid> cartItemsGuid = PageHelper.ParseStringArrayToGuids(cartItemsId);
            if (cartItemsGuid == null || cartItemsGuid.Count == 0) return null;

            Guid cartId = ShoppingCartHelper.GetShoppingCartId();
            // When the flag is set, only related child items in the current cart are collected;
            // otherwise the shopping cart service collects all related items for the current order
            // recipient.
            var relatedItems = onlyWithRelatedChild
                ? ShoppingCartHelper.GetRelatedChildItems(cartItemsGuid, cartId)
                : PortalServices.GetShoppingCartService().CollectsRelatedItemsForRemoval(cartId, cartItemsGuid, SessionHelper.CurrentOrderRecipient);

            // fill response
            var keys = new List<string>();
            foreach (KeyValuePair<Guid, string> pair in relatedItems)
            {
                keys.Add(pair.Key.ToString());
                keys.Add(pair.Value);
            }
            return keys.ToArray();
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static void ClearShoppingCart()
        {
            ShoppingCartHelper.ClearCart();
        }

        /// <summary>
        /// Returns a single-element array holding the cart item count after the removal, so the
        /// client can refresh its counter.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string[] RemoveItemsWithAllRelated(string[] cartItems)
        {
            List<Guid> cartItemsGuid = PageHelper.ParseStringArrayToGuids(cartItems);
            ShoppingCartHelper.RemoveItemsWithAllRelated(cartItemsGuid.ToArray());
            return new[] { ShoppingCartHelper.ShoppingCartItemsCount.ToString() };
        }

        /// <summary>
        /// Same response as RemoveItemsWithAllRelated, but removal goes through RemoveItems, which
        /// is not given the related items.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string[] RemoveItems(string[] cartItems)
        {
            List<Guid> cartItemsGuid = PageHelper.ParseStringArrayToGuids(cartItems);
            ShoppingCartHelper.RemoveItems(cartItemsGuid.ToArray());
            return new[] { ShoppingCartHelper.ShoppingCartItemsCount.ToString() };
        }

        /// <summary>
        /// Returns nothing; it removes the items through the helper's combined-service update path.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static void RemoveItemsForCombinedServiceUpdate(string[] cartItems)
        {
            var cartItemsGuid = PageHelper.ParseStringArrayToGuids(cartItems);
            ShoppingCartHelper.RemoveItemsForCombinedServiceUpdate(cartItemsGuid.ToArray());
        }
        #endregion

        /// <summary>
        /// Input is a flat list of 16-field records. Fields: 0 service, 1 target, 2 form object, 3
        /// parent service, 4 additional flag, 5 identical instances (default 1), 6 multiple
        /// bookings (default 1), 7 combined flag, 8 added as required, 9 position, 10 parent item,
        /// 11 skip custom form, 12 amount (default 1), 13 target, 14 target service, 15 service
        /// element.
        /// </summary>
        private static ShoppingCartItem[] ParseRequestParameters(IReadOnlyList<string> param)
        {
            if (param == null)
            {
                return new ShoppingCartItem[0];
            }
            var serviceIDs = new List<ShoppingCartItem>();
            // The stride stays at 16 even when a record is skipped, so the records after it remain
            // aligned.
            for (int i = 0; i < param.Count; i += 16)
            {
                var serviceId = ConvertHelper.ParseGuid(param[i]);
                // A record whose first field is not a valid service GUID is dropped entirely.
                if (serviceId == Guid.Empty)
                {
                    continue;
                }
                var item = new ShoppingCartItem(serviceId);
                serviceIDs.Add(item);
                // Each nested check guards the next index, so a short final record fills its
                // leading fields and leaves the rest at the ShoppingCartItem defaults.
                if (i + 1 < param.Count)
                {
                    item.TargetId = ConvertHelper.ParseGuid(param[i + 1], Guid.Empty);
                    if (i + 2 < param.Count)
                    {
                        item.FormObjectId = ConvertHelper.ParseGuid(param[i + 2], Guid.Empty);
                        if (i + 3 < param.Count)
                        {
                            item.ParentServiceId = ConvertHelper.ParseGuid(param[i + 3], Guid.Empty);
                            if (i + 4 < param.Count)
                            {
                                // Flags are true only for the exact value 1; unparsable text falls
                                // back to the default shown in each call.
                                item.IsAdditionalService = ConvertHelper.ParseInt(param[i + 4], 0) == 1 ? true : false;
                                if (i + 5 < param.Count)
                                {
                                    item.AllowIdenticalInstances = ConvertHelper.ParseInt(param[i + 5], 1) == 1 ? true : false;
                                    if (i + 6 < param.Count)
                                    {
                                        item.CreateMultipleBookings = ConvertHelper.ParseInt(param[i + 6], 1) == 1 ? true : false;
                                        if (i + 7 < param.Count)
                                        {
                                            item.IsCombinedService = ConvertHelper.ParseInt(param[i + 7], 0) == 1 ? true : false;
                                            if (i + 8 < param.Count)
                                            {
                                                item.AddedAsRequired = ConvertHelper.ParseInt(param[i + 8], 0) == 1 ? true : false;
                                                if (i + 9 < param.Count)
                                                {
                                                    item.PositionInCombinedService = ConvertHelper.ParseInt(param[i + 9], 0);
                                                    if (i + 10 < param.Count)
                                                    {
                                                        item.ParentItemId = ConvertHelper.ParseGuid(param[i + 10], Guid.Empty);
                                                        if (i + 11 < param.Count)
                                                        {
                                                            item.SkipCustomForm = ConvertHelper.ParseInt(param[i + 11], 0) == 1 ? true : false;

                                                            if (i + 12 < param.Count)
                                                            {
                                                                item.Amount = ConvertHelper.ParseInt(param[i + 12], 1);
                                                                if (i + 13 < param.Count)
                                                                {
                                                                    // When present, field 13 replaces the target set
                                                                    // from field 1.
                                                                    item.TargetId = ConvertHelper.ParseGuid(param[i + 13], Guid.Empty);
                                                                    if (i + 14 < param.Count)
                                                                    {
                                                                        item.TargetServiceId = ConvertHelper.ParseGuid(param[i + 14], Guid.Empty);
                                                                        if (i + 15 < param.Count)
                                                                        {
                                                                            item.ServiceElementId = ConvertHelper.ParseGuid(param[i + 15], Guid.Empty);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return serviceIDs.ToArray();
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        // Update amount and return success info
        public static bool UpdateCartItemOrderAmount(string cartItemId, string orderAmount)
        {
            var result = false;
            Guid itemId = ConvertHelper.ParseGuid(cartItemId, Guid.Empty);
            int amount = ConvertHelper.ParseInt(orderAmount, 0);
            // Zero, negative or unparsable amounts change nothing and return false. The item ID is
            // passed on even when it parsed to an empty GUID.
            if (amount > 0)
            {
                ShoppingCartHelper.UpdateCartItemOrderAmount(itemId, amount);
                result = true;
            }
            return result;
        }

        #endregion

        #region Get/Update selected servises

        /// <summary>
        /// Keeps a per-session list of selected services with at most one entry per service ID. For
        /// example, adding an ID already present or removing one that is absent leaves the list
        /// unchanged.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static void UpdateSelectedServisesList(string serviceId, bool isAdded, bool isCombinedService, bool allowIdenticalInstances, bool createMultipleBookings, string targetType)
        {
            Guid itemId = ConvertHelper.ParseGuid(serviceId, Guid.Empty);

            // An unparsable service ID is ignored silently.
            if (itemId == Guid.Empty)
            {
                return;
            }

            var listItem = new SelectedServiceInfo
            {
                ServiceId = itemId,
                IsCombinedService = isCombinedService,
                AllowIdenticalInstances = allowIdenticalInstances,
                CreateMultipleBookings = createMultipleBookings,
                TargetType = targetType
            };
            // The list is read, changed and then assigned back, so the change is stored through
            // the SelectedServices property setter.
            if (!isAdded && SessionHelper.SelectedServices.Any(item => item.ServiceId == itemId))
            {
                List<SelectedServiceInfo> currentList = SessionHelper.SelectedServices;
                currentList.RemoveAll(selectedService => selectedService.ServiceId == itemId);
                SessionHelper.SelectedServices = currentList;
            }
            else if (isAdded && SessionHelper.SelectedServices.All(item => item.ServiceId != itemId))
            {
                List<SelectedServiceInfo> currentList = SessionHelper.SelectedServices;
                currentList.Add(listItem);
                SessionHelper.SelectedServices = currentList;
            }
        }

        /// <summary>
        /// Returns a snapshot array of the session list.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static SelectedServiceInfo[] GetSelectedServicesList()
        {
            return SessionHelper.SelectedServices.ToArray();
        }

        /// <summary>
        /// Return assembly serives and ServiceElementsIDs
        /// With that data we can check on the client side that we do not need to add services which already in cart.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string[] GetCombinedServiceServicesFromCart(string cartItemIdString, bool withCombinedServiceItem)
        {
            // An invalid cart item ID returns an empty array, not null.
            Guid cartItemId = ConvertHelper.ParseGuid(cartItemIdString, Guid.Empty);
            if (cartItemId == Guid.Empty)
            {
                return new string[0];
            }
            var cartItemsInfo = new List<string>();

            var combinedServices = ShoppingCartHelper.GetCombinedServiceServicesInfo(cartItemId, withCombinedServiceItem);
            // Each entry is one comma-separated string: service ID, parent service ID,
            // identical-instances and multiple-bookings as lowercase "true"/"false", position, and
            // service element ID. For example, "…,…,true,false,2,…".
            IEnumerable<string> combinedServicesInfo = combinedServices.Select(info => $"{info.ServiceId},{info.ParentServiceId},{info.AllowIdenticalInstances.ToString().ToLower()},{info.CreateMultipleBookings.ToString().ToLower()},{info.PositionInCombinedService},{info.ServiceElementId}");

            cartItemsInfo.AddRange(combinedServicesInfo);

            return cartItemsInfo.ToArray();
        }

        #endregion

        /// <summary>
        /// Returns true when the target already has a booking for any of the given child services
        /// that forbid identical instances. The combined service ID is only checked for being
        /// non-empty; it does not appear in the query.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static bool CheckTargetHasAlreadyInstalledServices(string targetIdStr, string combinedServiceIdStr, string[] childServicesStr)
        {
            var result = false;
            Guid targetId = ConvertHelper.ParseGuid(targetIdStr, Guid.Empty);
            Guid combinedServiceId = ConvertHelper.ParseGuid(combinedServiceIdStr, Guid.Empty);

            var childServices = new List<Guid>();

            // Unparsable child IDs are skipped, so only valid GUIDs reach the IN condition.
            if (childServicesStr != null && childServicesStr.Length > 0)
            {
                foreach (string child in childServicesStr)
                {
                    var serviceId = ConvertHelper.ParseGuid(child, Guid.Empty);
                    if (serviceId != Guid.Empty)
                    {
                        childServices.Add(serviceId);
                    }
                }
            }
            // The query runs only when both the target and combined service IDs parse; otherwise
            // the result stays false.
            if (targetId != Guid.Empty && combinedServiceId != Guid.Empty)
            {
                // Selects distinct Service values from service bookings, restricted by the base
                // booking condition from OrderHelper and the three filters below, all joined with
                // AND.
                var servicesRequest = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.SelectDistinct, "Service");
                var whereConditions = new List<string>()
                {
                    OrderHelper.GetServiceBookingBaseWhereExpression(false),
                    string.Format("(Target = '{0}')", targetId),
                    AsqlHelper.BuildInCondition("Service", childServices),
                    "(Service.AllowIdenticalInstances = 0)",
                };
                servicesRequest.Where = String.Join(" AND ", whereConditions.ToArray());
                servicesRequest.Load();

                // Any returned row means at least one matching installed service exists on the
                // target.
                result = servicesRequest.DataSet.Tables[0].Rows.Count > 0;

            }
            return result;
        }

        /// <summary>
        /// Returns JSON with the combined service's name, the mandatory or preselected services the
        /// recipient qualifies for, and a count of its remaining services. An empty or invalid ID
        /// gives an empty name, no services and a count of 0.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string GetCombinedServicesMandatoryServices(string combinedServiceidString)
        {
            var result = new List<object>();
            var combinedServiceId = ConvertHelper.ParseGuid(combinedServiceidString, Guid.Empty);
            var combinedServicesTotalCount = 0;
            var alternativeSetsCount = 0;
            var combinedServiceName = string.Empty;
            if (combinedServiceId != Guid.Empty)
            {
                // Related required services are not loaded, since only the child hierarchy is used
                // here.
                var combinedService = GenericServiceFactory.ExecuteRest<ICatalogService, ServiceInfoDetail>(svc => svc.GetServiceDetails(new ServiceRequestInfo()
                { ServiceId = combinedServiceId, CatalogId = SessionHelper.CurrentPortfolio, UserId = SessionHelper.CurrentOrderRecipient, SkipLoadingRelatedRequiredServices = true }));
                combinedServiceName = combinedService.ServicePortalName;

                // Counts every node in the child hierarchy, nested sets included.
                Hierarchy.PassThrougHierarchy(combinedService.ChildServices, s => s.ChildServices,
                    s => combinedServicesTotalCount++);

                var combinedServices = CombinedServiceHelper.GetCombinedServicesMandatoryServices(combinedService.ChildServices);
                // Services whose prerequisites the current order recipient does not meet are left
                // out. They are then not subtracted from the total below.
                var mandatoryAndPreselected = combinedServices.Where(mandatoryOrPreselectedService =>
                       ServicePrerequisites.RecipientMeetPrerequisites(mandatoryOrPreselectedService.ID, SessionHelper.CurrentOrderRecipient));

                // Positions are numbered from 1 in the order the filtered services are enumerated;
                // the client uses them as PositionInCombinedService.
                var i = 1;
                foreach (var cs in mandatoryAndPreselected)
                {
                    result.Add(new
                    {
                        Name = cs.ServicePortalName,
                        ServiceId = cs.ID,
                        ParentServiceId = cs.ParentServiceId,
                        AllowIdenticalInstances = cs.AllowIdenticalInstances,
                        CreateMultipleBookings = cs.CreateMultipleBookings,
                        IsCombinedService = cs.IsCombinedService,
                        PositionInCombinedService = i,
                        TargetType = (int)cs.TargetType,
                        ServiceGroupId = cs.ServiceGroupId
                    });
                    i++;
                    // The remaining count is the hierarchy total minus the returned services, plus
                    // the alternative sets among them. For example, 10 nodes with 3 returned, one
                    // of them an alternative set, gives 10 − 3 + 1 = 8.
                    if(cs.IsAlternativeSet) alternativeSetsCount++;
                }
            }
            // Substract mandatory from total
            var totalCountOfCombinedServices = combinedServicesTotalCount - result.Count + alternativeSetsCount;
            var response = new
            {
                CombinedServiceName = combinedServiceName,
                Services = result,
                CombinedServicesTotalCount = totalCountOfCombinedServices
            };
            var ser = new JavaScriptSerializer();
            return ser.ToJson(response);
        }

        /// <summary>
        /// Returns the cart's target IDs as JSON, for a service that was ordered without a target
        /// of its own.
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string GetShoppingCartServicesUsedAsTarget(string serviceWithoutTargetGuid)
        {
            Guid serviceWithoutTargetId = ConvertHelper.ParseGuid(serviceWithoutTargetGuid, Guid.Empty);
            // Details of the requested service and the current user's cart are both loaded for the
            // current order recipient and portfolio.
            var serviceWithoutTargetDetails = GenericServiceFactory.ExecuteRest<ICatalogService, ServiceInfoDetail>(svc => svc.GetServiceDetails(new ServiceRequestInfo()
            { ServiceId = serviceWithoutTargetId, CatalogId = SessionHelper.CurrentPortfolio, UserId = SessionHelper.CurrentOrderRecipient }));
            var shoppingCart = GenericServiceFactory.ExecuteRest<ICatalogShoppingCartService, ShoppingCartInfo>(svc => svc.GetShoppingCart(new ShoppingCartRequestInfo()
            {
                UserId = SpsPrincipal.Current.Identity.UserFragmentID,
                OrderRecipientId = SessionHelper.CurrentOrderRecipient,
                CatalogId = SessionHelper.CurrentPortfolio,
                CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                ClientView = false
            }));

            Guid[] servicesIds;
            Guid[] targetsIds;

            // No root item is passed; the service selector maps a null item to the requested
            // service's details and cart items to their own services. Each item's target and
            // target service IDs feed the lookup.
            ServiceHelper.GetTargetIDsForOrderItem<ShoppingCartItemInfoDetails>(null, shoppingCart.Items,
            item => item.Items, item => item == null ? serviceWithoutTargetDetails : item.Service,
            item => item.TargetId, item => item.TargetServiceId, null, out servicesIds, out targetsIds);

            // Only the target IDs are returned; the service IDs produced by the same call are not
            // used.
            return new JavaScriptSerializer().ToJson(targetsIds);
        }
    }
}
