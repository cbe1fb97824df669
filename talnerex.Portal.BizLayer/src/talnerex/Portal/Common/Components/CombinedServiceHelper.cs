using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.Components
{
    /// <summary>
    /// Helpers on the parts of a combined service (bundle, configuration group, service set).
    /// </summary>
    public static class CombinedServiceHelper
    {
        /// <summary>
        /// The parts that are ordered with the combined service unless the user changes it: the
        /// mandatory and the preselected ones, and of those, their own mandatory and preselected
        /// parts, in tree order. Parts that are neither are left out with their subtree.
        /// </summary>
        public static CombinedServiceElementInfo[] GetCombinedServicesMandatoryServices(IEnumerable<CombinedServiceElementInfo> services)
        {
            var result = new List<CombinedServiceElementInfo>();
            CollectMandatoryServices(services, result);
            return result.ToArray();
        }

        private static void CollectMandatoryServices(IEnumerable<CombinedServiceElementInfo> services, List<CombinedServiceElementInfo> result)
        {
            if (services == null)
            {
                return;
            }
            foreach (CombinedServiceElementInfo service in services)
            {
                if (service != null && (service.IsMandatory || service.IsPreselected))
                {
                    result.Add(service);
                    CollectMandatoryServices(service.ChildServices, result);
                }
            }
        }

        /// <summary>
        /// The service details as a combined service tree (the reverse of
        /// CombinedServiceBuilder.ConvertServiceElements): the service is the top, its ChildServices
        /// become ChildElements with their place in the parent's groups, at any depth. Null gives null.
        /// </summary>
        public static CombinedServiceInfo GetCombinedServiceInfoFromServiceInfoDetail(ServiceInfoDetail serviceInfoDetail)
        {
            if (serviceInfoDetail == null)
            {
                return null;
            }
            var combinedService = new CombinedServiceInfo(serviceInfoDetail)
            {
                ServiceType = serviceInfoDetail.CombinedServiceType,
                ServiceFullName = serviceInfoDetail.ServicePortalName ?? serviceInfoDetail.ServiceName,
                TotalCosts = serviceInfoDetail.TotalCosts
            };
            AddChildElements(combinedService, serviceInfoDetail.ChildServices);
            return combinedService;
        }

        private static void AddChildElements(CombinedServiceInfo parent, IEnumerable<CombinedServiceElementInfo> children)
        {
            if (children == null)
            {
                return;
            }
            foreach (CombinedServiceElementInfo child in children)
            {
                if (child == null)
                {
                    continue;
                }
                var element = new CombinedServiceInfo(child)
                {
                    ServiceType = child.CombinedServiceType,
                    ServiceFullName = child.ServiceName,
                    ParentService = parent,
                    NestingLevel = parent.NestingLevel + 1,
                    ServiceGroupId = child.ServiceGroupId,
                    Group = child.Group,
                    GroupName = child.GroupName,
                    PositionInGroup = child.PositionInGroup,
                    Hidden = child.Hidden,
                    IsAlternativeSet = child.IsAlternativeSet,
                    UseDropdownToSelectOptions = child.UseDropdownToSelectOptions,
                    CollapsedByDefault = child.CollapsedByDefault,
                    IsPreselected = child.IsPreselected,
                    OrderIsMandatory = child.IsMandatory,
                    AllowChangeQuantity = child.AllowChangeQuantity,
                    TotalCosts = child.TotalCosts
                };
                parent.ChildElements.Add(element);
                AddChildElements(element, child.ChildServices);
            }
        }

        /// <summary>
        /// Puts the booked prices (price, price type, payment, charge, catalog and currency) of a
        /// booking and its child bookings on the parts of the tree that stand for them: a part
        /// matches a child booking by BookingObjectId, or, when the tree was built without bookings,
        /// by service id (each part once). A part without a name takes the booked service's name.
        /// </summary>
        public static void InitCombinedServicePricesFromBooking(CombinedServiceInfo combinedService, ServiceBookingInfo booking)
        {
            if (combinedService == null || booking == null)
            {
                return;
            }
            combinedService.Price = booking.Price;
            combinedService.PriceType = booking.PriceType;
            combinedService.PaymentMethod = booking.PaymentMethod;
            combinedService.PaymentMethodDisplayString = booking.PaymentMethodDisplayString;
            combinedService.PaymentCycle = booking.PaymentCycle;
            combinedService.PaymentCycleDisplayString = booking.PaymentCycleDisplayString;
            combinedService.ChargeType = booking.ChargeType;
            combinedService.AdditionalInstallationCharge = booking.AdditionalInstallationCharge;
            combinedService.Catalog = booking.Catalog ?? combinedService.Catalog;
            combinedService.PriceCC = booking.CurrencyCode;
            if (string.IsNullOrEmpty(combinedService.ServiceFullName))
            {
                combinedService.ServiceFullName = booking.ServiceName;
            }
            if (booking.ChildServices == null || combinedService.ChildElements == null)
            {
                return;
            }
            var matched = new HashSet<CombinedServiceInfo>();
            foreach (ServiceBookingInfo childBooking in booking.ChildServices)
            {
                if (childBooking == null)
                {
                    continue;
                }
                CombinedServiceInfo element = combinedService.ChildElements.Find(e => !matched.Contains(e) && e.BookingObjectId != Guid.Empty && e.BookingObjectId == childBooking.ObjectID)
                    ?? combinedService.ChildElements.Find(e => !matched.Contains(e) && e.BookingObjectId == Guid.Empty && e.ID == childBooking.ServiceID);
                if (element != null)
                {
                    matched.Add(element);
                    InitCombinedServicePricesFromBooking(element, childBooking);
                }
            }
        }
    }
}
