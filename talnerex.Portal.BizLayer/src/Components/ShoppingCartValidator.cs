/*
 * Checks a user's shopping cart items before ordering, and throws PandoraException with a
 * localized message as soon as a check fails. First it keeps one item per service, leaving out
 * items added as required. It rejects services whose state is not AvailableForOrdering, then asks
 * Portfolio which of them the user may order and rejects the rest. It then checks every main
 * service that has a target type and required services. Each required service with the same target
 * type must be either in the cart covering all the main item's targets, or already booked for the
 * recipient as an approved new order that is waiting or in progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnerex.Portal.Common.DataContracts;
using Valnonex.Common;
using Valnonex.Resources;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts.Catalog;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Entity;

namespace talnerex.Portal.BizLayer.Components
{
    public class ShoppingCartValidator
    {
        public void ValidateItems(Guid userId, ShoppingCartItemInfoDetails[] items)
        {
            if (items.Length == 0)
            {
                return;
            }

            // Items added as required are skipped here, and only the first item per Service.ID is
            // kept. Three items for two services therefore give two entries.
            ShoppingCartItemInfoDetails[] groupedByServiceItems = items.Where(s => !s.AddedAsRequired).GroupBy(item => item.Service.ID).Select(group => group.First()).ToArray();
            // The message lists Service.ServiceID values joined by "', '", so IDs X and Y become
            // X', 'Y inside the format string.
            var unavailableServiceIDs = groupedByServiceItems.Where(i => i.Service.State != (int)ServiceState.AvailableForOrdering).Select(i => i.Service.ServiceID).ToArray();
            if (unavailableServiceIDs.Length > 0)
            {
                throw new Valnonex.Common.PandoraException(string.Format(GetLocalizationString("ServicesAreNoLongerAvailable"), string.Join("', '", unavailableServiceIDs)));
            }

            var portfolio = new Portfolio();

            // The search is scoped to this user. Services the user may not order are left out of
            // the result, and that absence is what the next check compares against.
            var searchRequest = new ServicesSearchRequest()
            {
                UserIDs = new[] { userId },
                WhereExpression = "ID in ('" + string.Join("', '", groupedByServiceItems.Select(i => i.ServiceId)) + "')"
            };
            var allowedServices = portfolio.GetServices(searchRequest).Services;
            // The missing-service check runs only when fewer services come back than were asked
            // for. Equal counts skip it entirely.
            if ((allowedServices.Length < groupedByServiceItems.Length))
            {
                var allowedIds = new HashSet<Guid>(allowedServices.Select(s => s.Id));
                var removedServiceNames = groupedByServiceItems.Where(i => !allowedIds.Contains(i.ServiceId)).Select(i => i.Service.ServiceID).ToArray();
                if (removedServiceNames.Length > 0)
                {
                    throw new Valnonex.Common.PandoraException(string.Format(GetLocalizationString("ServicesAreNoLongerAvailable"), string.Join("', '", removedServiceNames)));
                }
            }

            // Receives the full item array, so items added as required take part in the target
            // check.
            ValidateRequiredServiceWithTarget(userId, items);
        }

        private void ValidateRequiredServiceWithTarget(Guid orderRecipientId, ShoppingCartItemInfoDetails[] items)
        {
            // An empty recipient or null items skips every required-service check.
            if (orderRecipientId != Guid.Empty && items != null)
            {
                Guid[] orderServices = items.Select(item => item.Service.ID).ToArray();
                // Only when at least one cart service has a nonzero target type and required
                // services is the costlier required-services lookup made.
                Guid[] servicesWithTargetAndRequired = GetServicesWithTargetAndRequired(orderServices);
                if (servicesWithTargetAndRequired.Length != 0)
                {
                    var requiredServices = ServiceHelper.GetRequiredServices(orderServices, new[] { orderRecipientId }, GetRequiredServicesAdditionalWhereClause(orderServices), true, true, true);
                    if (requiredServices.Length != 0)
                    {
                        foreach (var requiredServiceInfo in requiredServices)
                        {
                            // The dictionary key is matched against cart service IDs, so a key
                            // with no cart item is ignored.
                            ShoppingCartItemInfoDetails mainServiceCartItem = items.FirstOrDefault(item => item.Service.ID == requiredServiceInfo.Key);
                            ServiceInfo mainService = mainServiceCartItem?.Service;
                            if (mainService is not null)
                            {
                                // Required services with a different target type than the main
                                // service are not checked here.
                                ServiceInfo[] requiredServicesWithSameTargetType = requiredServiceInfo.Value?.RequiredServices?.Where(service => service.TargetType == mainService.TargetType).ToArray();
                                if (requiredServicesWithSameTargetType != null && requiredServicesWithSameTargetType.Length > 0)
                                {
                                    var requiredServicesId = new List<Guid>();
                                    foreach (ServiceInfo requiredService in requiredServicesWithSameTargetType)
                                    {
                                        // A cart item covers a required service only if all the
                                        // main item's targets are among its targets; for example
                                        // targets {A, B, C} cover main targets {A, B}, but {A}
                                        // does not. The Contains test keeps the list free of
                                        // duplicates.
                                        if (!items.Any(item => item.Service.ID == requiredService.ID && !(mainServiceCartItem.TargetData.Select(t => t.TechnicalTargetID).Except(item.TargetData.Select(t => t.TechnicalTargetID)).Any()) && !requiredServicesId.Contains(requiredService.ID)))
                                        {
                                            requiredServicesId.Add(requiredService.ID);
                                        }
                                    }

                                    // The booking query runs only for required services the cart
                                    // does not already cover.
                                    if (requiredServicesId.Count > 0)
                                    {
                                        // Matches existing bookings for the same recipient that
                                        // are approved, waiting or in progress, new orders, and
                                        // for one of the uncovered services and one of the main
                                        // item's targets.
                                        var filters = new List<string>
                                        {
                                            string.Format("Consumer = '{0}'", orderRecipientId),
                                            string.Format("ApprovalStatus = {0}", (int)ApprovalState.Approved),
                                            string.Format("ProvisioningStatus IN ({0}, {1})", (int)TaskState.Waiting, (int)TaskState.InProgress),
                                            string.Format("OrderType={0}", (int)OrderType.NewOrder),
                                            AsqlHelper.BuildInCondition("Service", requiredServicesId) ?? "",
                                            AsqlHelper.BuildInCondition("Target", mainServiceCartItem.TargetData.Select(t => t.TechnicalTargetID)) ?? ""
                                        };
                                        var orderFragment = new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.SelectedColumns, "Service as ServiceId") { Where = string.Join(" AND ", filters) };
                                        orderFragment.Load();
                                        // Every uncovered service found in a matching booking is
                                        // removed. Whatever remains has neither a covering cart
                                        // item nor a booking.
                                        var missingRequiredServices = new List<Guid>(requiredServicesId);
                                        foreach (DataRow dr in orderFragment.DataSet.Tables[0].Rows)
                                        {
                                            Guid serviceAlreadyInOrder = ConvertHelper.ParseGuid(dr["ServiceId"], Guid.Empty);
                                            if (serviceAlreadyInOrder != Guid.Empty && missingRequiredServices.Contains(serviceAlreadyInOrder))
                                            {
                                                missingRequiredServices.Remove(serviceAlreadyInOrder);
                                            }
                                        }

                                        if (missingRequiredServices.Any())
                                        {
                                            // Only the first remaining service is named in the
                                            // message. If it cannot be found among the
                                            // same-target-type services, the name is empty.
                                            ServiceInfo missingService = requiredServicesWithSameTargetType.FirstOrDefault(s => s.ID == missingRequiredServices[0]);
                                            string missingServiceName = missingService != null ? missingService.ServicePortalName : string.Empty;
                                            throw new Valnonex.Common.PandoraException(string.Format(GRM.GetString(typeof(Order), "RequiresServiceWithSameTarget"), mainService.ServicePortalName, missingServiceName));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private string GetLocalizationString(string key)
         => GRM.GetString(typeof(ShoppingCartValidator), key);

        /// <summary>
        /// Depends on BuildInCondition with an empty field name producing a fragment that reads as
        /// a condition after "ID NOT ", which keeps the cart's own services out of the
        /// required-services lookup.
        /// </summary>
        internal string GetRequiredServicesAdditionalWhereClause(Guid[] servicesId)
            => "RequiredServices.TargetType <> 0 AND ID NOT " + AsqlHelper.BuildInCondition("", servicesId);

        /// <summary>
        /// Returns the distinct IDs, out of those given, of services with a nonzero target type and
        /// at least one required service.
        /// </summary>
        private Guid[] GetServicesWithTargetAndRequired(Guid[] servicesId)
        {
            var servicesRequest = new FragmentRequestBase(PortalConsts.ServiceClassName, ColumnSelectOption.SelectedColumns, "ID")
            {
                Where = $"{AsqlHelper.BuildInCondition("ID", servicesId)} AND TargetType <> 0 AND RequiredServices.ID IS NOT NULL"
            };
            servicesRequest.Load();
            var foundServiceIds = new List<Guid>();
            foreach (DataRow dr in servicesRequest.DataSet.Tables[0].Rows)
            {
                Guid serviceId = ConvertHelper.ParseGuid(dr["ID"], Guid.Empty);
                // Repeated IDs and values that parse to Guid.Empty are dropped, so each service
                // appears at most once in the result.
                if (serviceId != Guid.Empty && !foundServiceIds.Contains(serviceId))
                {
                    foundServiceIds.Add(serviceId);
                }
            }

            return foundServiceIds.ToArray();
        }
    }
}
