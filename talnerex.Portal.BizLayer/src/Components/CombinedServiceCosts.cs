/*
 * Works out the cost totals for a combined service. The first CalculateServicesTotal loads the
 * service, and optionally its parent, through CombinedServiceBuilder, picks a target currency and
 * passes the result to the second overload. CalculateCombinedServiceTotal turns the root, its
 * installation additional service, its required services and, when service groups are given, the
 * selected child tree into a list of CalculationInfo lines. OrderService.CalculateCosts then sums
 * these lines into an OrderCostsInfo. ApplyCurrencyRates converts each line as it is built, and a
 * shared list of service IDs stops an additional service from being added twice across the tree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valnonex.Common;
using AsqlHelper = Valnonex.Common.AsqlHelper;
using Valnonex.Hosting.Contracts.DependencyResolver;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.ComplianceRules;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.BizLayer.Services;
using talnerex.Portal.Bizlayer.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using Valnonex.Resources;

namespace talnerex.Portal.BizLayer.Components
{
    public class CombinedServiceCosts
    {
        #region CalculateServicesTotal

        /// <summary>
        /// Entry point working from a request object; returns an empty OrderCostsInfo when no
        /// combined service ID is given, otherwise resolves the service tree and delegates to the
        /// overload below.
        /// </summary>
        public static OrderCostsInfo CalculateServicesTotal(GetCombinedServiceCostsInfo getCostsInfo)
        {
            // When service groups are given, an ID IN-condition restricts which groups the builder
            // loads; with no groups the clause is empty and nothing is filtered.
            var whereClause = getCostsInfo?.ServiceGroupIds?.Count() > 0 ?
                AsqlHelper.BuildInCondition("ID", getCostsInfo.ServiceGroupIds) :
                 string.Empty;
           
            if (getCostsInfo?.CombinedServiceId != null && getCostsInfo.CombinedServiceId != Guid.Empty)
            {
                var serviceCatalogPortfolio = DependencyResolver.ServiceLocator.Current.GetInstance <IServiceCatalogPortfolio>();
                // An explicit catalog wins; with an empty CatalogId the catalogs visible to the
                // order recipients are used instead.
                var catalogIds = getCostsInfo.CatalogId != Guid.Empty ? new Guid[] { getCostsInfo.CatalogId } : serviceCatalogPortfolio.GetUserCatalogIDs(getCostsInfo.OrderRecipientIDs);

                var combinedServiceBuilder = new CombinedServiceBuilder(catalogIds, getCostsInfo.OrderRecipientIDs);
                CombinedServiceInfo parentCombinedService = null;
                // With a parent ID, the parent is loaded first (limited to the parent group if one
                // is set) and, if the requested service is one of its children, that child
                // replaces it as the starting node; otherwise the loaded parent itself stays the
                // starting node.
                if (!getCostsInfo.CombinedParentServiceId.Equals(Guid.Empty))
                {
                    var whereClauseParent = !getCostsInfo.ServiceParentGroupId.Equals(Guid.Empty) ?
                        string.Format("ID = '{0}'", getCostsInfo.ServiceParentGroupId) :
                        string.Empty;
                    parentCombinedService = combinedServiceBuilder.GetCombinedServiceInfoById(getCostsInfo.CombinedParentServiceId,
                        getCostsInfo.CombinedServiceType, whereClauseParent);
                    if (parentCombinedService.ID == getCostsInfo.CombinedParentServiceId && parentCombinedService.ChildElements.Any(s => s.ID == getCostsInfo.CombinedServiceId))
                    {
                        parentCombinedService = parentCombinedService.ChildElements.FirstOrDefault(s => s.ID == getCostsInfo.CombinedServiceId);
                    }
                }
                // Without a parent the service is loaded directly by ID; with one, the builder
                // expands the starting node using the group filter.
                var combinedService = parentCombinedService == null
                    ? combinedServiceBuilder.GetCombinedServiceInfoById(getCostsInfo.CombinedServiceId, getCostsInfo.CombinedServiceType, whereClause)
                    : combinedServiceBuilder.GetCombinedServiceInfoExt(parentCombinedService, whereClause);
                if (parentCombinedService != null)
                {
                    // Only when the expansion returned the requested service are its children
                    // appended to the starting node, so the totals see the filtered children under
                    // the node that keeps its parent link.
                    if (combinedService.ID == getCostsInfo.CombinedServiceId)
                    {
                        foreach (var childService in combinedService.ChildElements)
                        {
                            parentCombinedService.ChildElements.Add(childService);
                        }
                    }
                }
                else
                {
                    parentCombinedService = combinedService;
                }

                string toCurrencyCode = getCostsInfo.CurrencyCode;
                // A currency is chosen only for a CombinedServiceParent with no currency in the
                // request. With valid recipients (non-empty and no empty GUID) it is the current
                // interactive user's preferred currency; otherwise it is the catalog's currency.
                if (parentCombinedService.ServiceType == CombinedServiceType.CombinedServiceParent && string.IsNullOrWhiteSpace(toCurrencyCode))
                {
                    if (getCostsInfo.OrderRecipientIDs != null && getCostsInfo.OrderRecipientIDs.Any() && !getCostsInfo.OrderRecipientIDs.Contains(Guid.Empty))
                    {
                        toCurrencyCode = Utility.Common.GetUserPrefferedCurrencyCode(SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);
                    }
                    else
                    {
                        if (parentCombinedService.Catalog != null)
                        {
                            toCurrencyCode = parentCombinedService.Catalog?.CurrencyCode;
                        }
                    }
                }

                return CalculateServicesTotal(parentCombinedService,
                    getCostsInfo.ServiceIds, getCostsInfo.ServiceGroupIds, toCurrencyCode);
            }
            else
            {
                return new OrderCostsInfo();
            }
        }
        /// <summary>
        /// Calculates the totals and stamps the result with the currency used; a blank code means
        /// the global default currency, for example null gives DefaultCurrency.CurrencyCode.
        /// </summary>
        public static OrderCostsInfo CalculateServicesTotal(CombinedServiceInfo combinedServiceInfo,
            Guid[] servicesId, Guid[] serviceGroupsId, string currencyCode = null)
        {
            var result = CalculateCombinedServiceTotal(combinedServiceInfo, currencyCode, servicesId, serviceGroupsId);
            result.CurrencyCode = string.IsNullOrWhiteSpace(currencyCode)
                ? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode
                : currencyCode;

            return result;
        }

        public static OrderCostsInfo CalculateCombinedServiceTotal(CombinedServiceInfo combinedServiceInfo, string currencyCode, 
             Guid[] servicesId, Guid[] serviceGroupsId)
        {
            // Seeded with the root ID and any explicitly passed service IDs, so an additional
            // service already among them is not charged again.
            var allServicesId = new List<Guid>() { combinedServiceInfo.ID };
            if (servicesId != null && servicesId.Length != 0)
            {
                allServicesId.AddRange(servicesId);
            }

            var calculationInfos = new List<CalculationInfo>();
            // The root line is built without parent calculation info, so a set surcharge for the
            // root lands on its own line; it is also passed down as the parent of the first level
            // of children.
            var rootServiceCalcInfo = GetCalculationInfo(combinedServiceInfo, currencyCode);
            calculationInfos.Add(rootServiceCalcInfo);
           
            // For InstallationChargeFirst the installation additional service becomes its own
            // line, once, and its ID is recorded so children cannot add it again.
            if (combinedServiceInfo.ChargeType == InstallationCharge.InstallationChargeFirst &&
                combinedServiceInfo.InstallationInfo?.AdditionalService != null &&
                !allServicesId.Contains(combinedServiceInfo.InstallationInfo.AdditionalService.ID))
            {
                allServicesId.Add(combinedServiceInfo.InstallationInfo.AdditionalService.ID);
                var addServiceCalcInfo = GetCalculationInfoForAdditionalService(combinedServiceInfo, currencyCode);
                calculationInfos.Add(addServiceCalcInfo);
            }
            // Required services of the root are added without checking for duplicates, unlike in
            // the child walk.
            if (combinedServiceInfo.RequiredServices != null && combinedServiceInfo.RequiredServices.Length > 0)
            {
                foreach (var requiredService in combinedServiceInfo.RequiredServices)
                {
                    calculationInfos.Add(GetCalculationInfo(new CombinedServiceInfo(requiredService), currencyCode));
                }
            }
            // Children are walked only when service groups are selected; otherwise the total
            // covers only the root, its additional service and required services.
            if (serviceGroupsId != null && serviceGroupsId.Length > 0)
            {
                AddCalculationInfoOfChild(combinedServiceInfo.ChildElements, ref calculationInfos,
                    ref allServicesId, rootServiceCalcInfo, serviceGroupsId.ToList(), currencyCode);
            }
            //Calculate via OrderService, so that we don't have to maintain the CalculationInfo logic
            var orderService = new OrderService();
            return calculationInfos.Count > 0
                ? orderService.CalculateCosts(calculationInfos.ToArray())
                : new OrderCostsInfo();
        }

        /// <summary>
        /// Builds a one-time line for the installation additional service: its price, payment
        /// method and cycle, with AdditionalServiceCount as the quantity.
        /// </summary>
        private static CalculationInfo GetCalculationInfoForAdditionalService(CombinedServiceInfo serviceInfo, string currencyCode)
        {
            var calcInfo = new CalculationInfo();
            if (serviceInfo.InstallationInfo?.AdditionalService != null)
            {
                calcInfo.PaymentAmount = serviceInfo.InstallationInfo.AdditionalService.Price;
                calcInfo.CalculationPaymentMethod = serviceInfo.InstallationInfo.AdditionalService.PaymentMethod;
                calcInfo.CalculationPaymentCycle = serviceInfo.InstallationInfo.AdditionalService.PaymentCycle;
                calcInfo.OrderAmount = serviceInfo.InstallationInfo.AdditionalServiceCount;
            }
          
            calcInfo.IsAdditionalService = true;
            calcInfo.ChargeType = InstallationCharge.InstallationChargeOnce;
          
            // The price is routed through AdditionalServiceAmount on a scratch object so that
            // ApplyCurrencyRates converts it with the installation service's rate rather than the
            // main catalog rate; the converted value is then copied back.
            var rateInfo = new CalculationInfo { AdditionalServiceAmount = calcInfo.PaymentAmount };
            ApplyCurrencyRates(serviceInfo, rateInfo, currencyCode);
            calcInfo.PaymentAmount = rateInfo.AdditionalServiceAmount;

            return calcInfo;
        }

        /// <summary>
        /// Depth-first walk over the child tree that appends lines to the shared list; each child's
        /// line becomes the parent calculation info for its own children.
        /// </summary>
        private static void AddCalculationInfoOfChild(IEnumerable<CombinedServiceInfo> combinedServiceServices,
            ref List<CalculationInfo> childCalcInfos, ref List<Guid> allServicesId, CalculationInfo parentServiceCalcInfo,
            List<Guid> serviceGroupsId, string currencyCode)
        {
            foreach (var childService in combinedServiceServices)
            {
                // A child outside the selected groups is skipped together with its whole subtree,
                // since the recursion happens inside the loop body.
                if (serviceGroupsId != null && serviceGroupsId.Count > 0 && !serviceGroupsId.Contains(childService.ServiceGroupId))
                {
                    continue;
                }
                var childCalcInfo = GetCalculationInfo(childService, parentServiceCalcInfo, currencyCode);
                childCalcInfos.Add(childCalcInfo);

                if (childService.ChargeType == InstallationCharge.InstallationChargeFirst &&
                    childService.InstallationInfo?.AdditionalService != null &&
                    !allServicesId.Contains(childService.InstallationInfo.AdditionalService.ID))
                {
                    // This overrides the default set in GetCalculationInfo: when the child's
                    // additional service gets its own line, installation costs on the child line
                    // count only for the two fixed-set price types.
                    childCalcInfo.ConsiderAdditionalInstallationCosts = (childService.PriceType == ServicePriceType.ServicePriceFixedSetWithText || 
                        childService.PriceType == ServicePriceType.ServicePriceFixedSetWithoutText);
                    // Recording the ID here prevents the same additional service being charged
                    // again deeper in the tree or by a sibling.
                    allServicesId.Add(childService.InstallationInfo.AdditionalService.ID);
                    var addcalcInfo = GetCalculationInfoForAdditionalService(childService, currencyCode);
                    childCalcInfos.Add(addcalcInfo);
                }
                if (childService.RequiredServices != null && childService.RequiredServices.Length > 0)
                {
                    var requiredCalcInfos = childService.RequiredServices
                        .Select(requiredService => GetCalculationInfo(new CombinedServiceInfo(requiredService), currencyCode));

                    foreach (var requiredService in requiredCalcInfos)
                    {
                        // Required services are matched by ServiceId against every line collected
                        // so far, including root-level lines, so a service required by several
                        // children appears once.
                        if (childCalcInfos.Any(c => c?.ServiceId == requiredService.ServiceId))
                        {
                            continue;
                        }
                        childCalcInfos.Add(requiredService);
                    }
                }
                if (childService.ChildElements != null && childService.ChildElements.Count > 0)
                {
                    AddCalculationInfoOfChild(childService.ChildElements, ref childCalcInfos, ref allServicesId, childCalcInfo, serviceGroupsId, currencyCode);
                }
            }
        }

        private static CalculationInfo GetCalculationInfo(CombinedServiceInfo serviceInfo, string currencyCode)
        {
            return GetCalculationInfo(serviceInfo, null, currencyCode);
        }

        /// <summary>
        /// Maps a service to a CalculationInfo with quantity 1, copies any installation charge and
        /// additional service data, then applies set pricing rules and currency conversion.
        /// </summary>
        private static CalculationInfo GetCalculationInfo(CombinedServiceInfo serviceInfo, CalculationInfo parentServiceCalcInfo, string currencyCode)
        {
            var calcInfo = new CalculationInfo
            {
                PaymentAmount = serviceInfo.Price,
                CalculationPaymentMethod = serviceInfo.PaymentMethod,
                CalculationPaymentCycle = serviceInfo.PaymentCycle,
                ServiceId = serviceInfo.ID,
                OrderAmount = 1 // The default
            };

            if (serviceInfo.InstallationInfo != null)
            {
                calcInfo.AdditionalInstallationCharge = serviceInfo.InstallationInfo.AdditionalCharge;

                if (serviceInfo.InstallationInfo.AdditionalService != null)
                {
                    calcInfo.AdditionalServiceAmount = serviceInfo.InstallationInfo.AdditionalService.Price;
                    calcInfo.AdditionalServiceAmountCC = serviceInfo.InstallationInfo.AdditionalService.PriceCC;
                    calcInfo.AdditionaAmount = serviceInfo.InstallationInfo.AdditionalServiceCount;
                    calcInfo.AdditionalServicePaymentCycle = serviceInfo.InstallationInfo.AdditionalService.PaymentCycle;
                    calcInfo.AdditionalServicePaymentMethod = serviceInfo.InstallationInfo.AdditionalService.PaymentMethod;
                }
            }
            // Marks the line as an additional service when this service is its parent's
            // installation additional service.
            calcInfo.IsAdditionalService = serviceInfo.ParentService != null &&
                                           serviceInfo.ParentService.InstallationInfo != null &&
                                           serviceInfo.ParentService.InstallationInfo.AdditionalService != null &&
                                           serviceInfo.ParentService.InstallationInfo.AdditionalService.ID ==
                                           serviceInfo.ID;
            calcInfo.ChargeType = serviceInfo.ChargeType;

            // Defaults to true; the price type rules below and the child walk may turn it off.
            calcInfo.ConsiderAdditionalInstallationCosts = true;

            // Set pricing applies only under a parent that is not a SimpleService; a root or a
            // child of a simple service keeps its own price unchanged.
            if (serviceInfo.ParentService != null && serviceInfo.ParentService.ServiceType != CombinedServiceType.SimpleService)
            {
                switch (serviceInfo.PriceType)
                {
                    case ServicePriceType.ServicePriceFixedSetWithoutText:
                        // The root overload passes no parent calculation info; a root-level
                        // service then carries the surcharge on its own line.
                        (parentServiceCalcInfo ?? calcInfo).Surcharge +=
                            serviceInfo.ChargeInSet;
                        break;
                    // Price stays as loaded, but installation costs are not counted for this line.
                    case ServicePriceType.ServicePriceIncludedInSet:
                        calcInfo.ConsiderAdditionalInstallationCosts = false;
                        break;
                    // Free items are forced to a zero, one-time, per-item charge with no
                    // installation costs.
                    case ServicePriceType.ServicePriceFreeDefined:
                        calcInfo.PaymentAmount = decimal.Zero;
                        calcInfo.CalculationPaymentMethod = PaymentMethod.PaymentMethodPerItem;
                        calcInfo.CalculationPaymentCycle = PaymentCycle.OneTime;
                        calcInfo.ConsiderAdditionalInstallationCosts = false;
                        break;
                }
            }

            ApplyCurrencyRates(serviceInfo, calcInfo, currencyCode);

            return calcInfo;
        }

        /// <summary>
        /// Converts the line's amounts into the target currency. The main rate runs from the
        /// service's catalog currency (only when PriceAdjusted and a catalog is set, else the
        /// default currency); the additional rate is based on the installation service's catalog in
        /// the same way.
        /// </summary>
        public static void ApplyCurrencyRates(ServiceInfo serviceInfo, CalculationInfo calculationInfo, string currencyCode)
        {
            decimal currencyCodeValue = 1;
            string defaultCC = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
            if (string.IsNullOrEmpty(currencyCode))
                currencyCode = defaultCC;
            string catalogCC = serviceInfo.PriceAdjusted && serviceInfo.Catalog != null ? serviceInfo.Catalog.CurrencyCode : defaultCC;


            if (!string.IsNullOrEmpty(currencyCode))
            {
                // A missing rate leaves the factor at 1, so amounts pass through unconverted.
                var exchangeRateInfo = CurrencyHelper.GetCurrencyRate(currencyCode, catalogCC);
                if (exchangeRateInfo != null)
                    currencyCodeValue = exchangeRateInfo.Rate;
            }

            decimal additionalServiceCCValue = 1;
            // The additional service rate is looked up separately because the installation service
            // can belong to a catalog with another currency.
            ServiceInfoDetail additionalService = serviceInfo.InstallationService;
            string additionalServiceCC = additionalService != null && additionalService.Catalog != null && additionalService.PriceAdjusted ? serviceInfo.InstallationService.Catalog.CurrencyCode : defaultCC;

            if (!string.IsNullOrEmpty(currencyCode))
            {
                var additionalServiceCCValueObject = CurrencyHelper.GetCurrencyRate(currencyCode, additionalServiceCC);
                if (additionalServiceCCValueObject != null)
                {
                    additionalServiceCCValue = additionalServiceCCValueObject.Rate;
                }          
            }

            //Change to target currency
            calculationInfo.PaymentAmount = calculationInfo.PaymentAmount * currencyCodeValue;
            // PaymentAmount and AdditionalInstallationCharge use the main rate and
            // AdditionalServiceAmount the installation service rate; Surcharge and
            // AdditionalServiceAmountCC are left as they are. For example, 100 at a rate of 1.1
            // becomes 110.
            calculationInfo.AdditionalServiceAmount = calculationInfo.AdditionalServiceAmount * additionalServiceCCValue;
            calculationInfo.AdditionalInstallationCharge = calculationInfo.AdditionalInstallationCharge * currencyCodeValue;

        }

        /// <summary>
        /// Reads a localized string for this class from the GRM resources by its ID.
        /// </summary>
        private static string GetPageString(string id)
        {
            return GRM.GetString(typeof(CombinedServiceCosts), id);
        }


        #endregion
    }
}
