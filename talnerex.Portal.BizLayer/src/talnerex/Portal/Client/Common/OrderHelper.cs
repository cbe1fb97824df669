using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// Where expressions on service bookings (SVCServiceBookingClassBase) for the portal's booking
    /// lists and order wizards.
    /// </summary>
    public static partial class OrderHelper
    {
        /// <summary>
        /// Bookings the portal lists: without uninstalled bookings unless includeUninstalled.
        /// </summary>
        public static string GetServiceBookingBaseWhereExpression(bool includeUninstalled)
        {
            return GetServiceBookingBaseWhereExpression(includeUninstalled, false, false);
        }

        /// <summary>
        /// Bookings the portal lists: not uninstalled (unless includeUninstalled), no additional
        /// installation services (unless withAdditionalServices), no hidden elements of combined
        /// services (unless includeHidden).
        /// </summary>
        public static string GetServiceBookingBaseWhereExpression(bool includeUninstalled, bool withAdditionalServices, bool includeHidden)
        {
            var where = new List<string>();
            if (!includeUninstalled)
            {
                where.Add("(Uninstalled IS NULL OR Uninstalled = 0)");
            }
            if (!withAdditionalServices)
            {
                where.Add("(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0)");
            }
            if (!includeHidden)
            {
                where.Add("(ServiceElement.Hidden IS NULL OR ServiceElement.Hidden = 0)");
            }
            return where.Count == 0 ? "(1 = 1)" : "(" + string.Join(" AND ", where) + ")";
        }

        /// <summary>
        /// Bookings the portal lists (not uninstalled), of one order type unless it is NotSet.
        /// </summary>
        public static string GetServiceBookingBaseWhereExpression(SelfServiceOrderType orderType, bool withAdditionalServices, bool includeHidden)
        {
            var where = GetServiceBookingBaseWhereExpression(false, withAdditionalServices, includeHidden);
            return orderType == SelfServiceOrderType.NotSet ? where : string.Format("{0} AND OrderType = {1}", where, (int)orderType);
        }

        /// <summary>
        /// The installation bookings the consumers use, as the portal lists them; with onlyInstalled
        /// only those that were provisioned.
        /// </summary>
        public static string GetConsumersBasicServiceBookingWhereExpression(Guid[] consumers, bool onlyInstalled)
        {
            string where = string.Format("Consumer {0} AND OrderType = {1} AND {2}",
                Valnonex.Common.AsqlHelper.BuildInCondition(string.Empty, consumers ?? new Guid[0]) ?? "IN (NULL)",
                (int)SelfServiceOrderType.Installation, GetServiceBookingBaseWhereExpression(false));
            return onlyInstalled ? string.Format("{0} AND ProvisioningStatus = {1}", where, (int)BookingProvisioningStatus.Successfull) : where;
        }

        /// <summary>
        /// What a booking's service must support to be taken into an order of the type: repair or
        /// uninstallation (return, unassign). Other types add nothing (empty string).
        /// </summary>
        public static string GetAdditionalWhereForOrderType(SelfServiceOrderType orderType)
        {
            switch (orderType)
            {
                case SelfServiceOrderType.Repair:
                    return string.Format("Service.RepairMode <> {0}", (int)ServiceProvisioningMode.NotSupported);
                case SelfServiceOrderType.Uninstallation:
                    return string.Format("Service.UninstallationMode <> {0}", (int)ServiceProvisioningMode.NotSupported);
                default:
                    return string.Empty;
            }
        }
    }
}
