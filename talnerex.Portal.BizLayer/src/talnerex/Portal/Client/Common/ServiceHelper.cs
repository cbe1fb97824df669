using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.Bizlayer.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// Service data the portal pages and wizards need while an order is put together.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Where clause, on the items of combined services (SPSArticleGroupClassArticle) under the
        /// alias, that keeps the items of the combined service parentIdExpression names (e.g.
        /// "base.ID"). The items are the same whichever price the caller evaluates on them.
        /// </summary>
        public static string GetCombinedServiceItemsWhereExpression(string alias, string parentIdExpression, PriceHelper.ExportPriceFields priceField)
        {
            return string.Format("{0}.T(SPSArticleClassBase).ID = {1}", alias, parentIdExpression);
        }

        /// <summary>
        /// The combined service (set, bundle, group) with its elements, from any catalog.
        /// </summary>
        public static CombinedServiceInfo GetCombinedServiceInfo(Guid serviceId, CombinedServiceType combinedType)
        {
            return new CombinedServiceBuilder(string.Empty, string.Empty, string.Empty).GetCombinedServiceInfoById(serviceId, combinedType);
        }

        /// <summary>
        /// For an order item that still needs a technical target, looks through all items of the
        /// order (with their children; the item itself left out, each other item handed to visit):
        /// usedAsTargetIds are the targets other items of the same service already use (none when
        /// the service allows identical instances); usedAsTargetServiceIds are the services of other
        /// items that create an instance of the item's target type (a computer or an account), so
        /// they can be its target service. A null item stands for a new item of
        /// getService(null)'s service.
        /// </summary>
        public static void GetTargetIDsForOrderItem<T>(T itemWithoutTarget, IEnumerable<T> items,
            Func<T, IEnumerable<T>> getChildren, Func<T, ServiceInfo> getService, Func<T, Guid> getTargetId,
            Func<T, Guid> getTargetServiceId, Action<T, Guid, ServiceInfo> visit,
            out Guid[] usedAsTargetIds, out Guid[] usedAsTargetServiceIds) where T : class
        {
            ServiceInfo service = getService(itemWithoutTarget);
            var targetIds = new List<Guid>();
            var targetServiceIds = new List<Guid>();
            var instanceTypes = new List<Guid>();
            if (service != null)
            {
                if (service.TargetType == ServiceTargetType.Computer || service.TargetType == ServiceTargetType.AccountOrComputer)
                    instanceTypes.Add(PortalConsts.ComputerTypeID);
                if (service.TargetType == ServiceTargetType.Account || service.TargetType == ServiceTargetType.AccountOrComputer)
                    instanceTypes.Add(PortalConsts.AccountTypeID);
            }

            var pending = new Stack<T>((items ?? Enumerable.Empty<T>()).Reverse());
            while (pending.Count > 0)
            {
                T item = pending.Pop();
                if (item == null)
                    continue;
                var children = getChildren(item);
                if (children != null)
                {
                    foreach (T child in children.Reverse())
                        pending.Push(child);
                }
                if (ReferenceEquals(item, itemWithoutTarget))
                    continue;
                ServiceInfo itemService = getService(item);
                if (itemService == null)
                    continue;
                visit?.Invoke(item, itemService.ID, itemService);
                if (service == null)
                    continue;

                Guid targetId = getTargetId(item);
                if (itemService.ID == service.ID && targetId != Guid.Empty && !service.AllowIdenticalInstances && !targetIds.Contains(targetId))
                    targetIds.Add(targetId);
                if (itemService.ID != service.ID && instanceTypes.Contains(itemService.InstanceTypeId) && !targetServiceIds.Contains(itemService.ID))
                    targetServiceIds.Add(itemService.ID);
            }

            usedAsTargetIds = targetIds.ToArray();
            usedAsTargetServiceIds = targetServiceIds.ToArray();
        }
    }
}
