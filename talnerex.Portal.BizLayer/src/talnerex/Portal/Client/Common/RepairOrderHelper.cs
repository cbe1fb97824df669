using System;
using System.Collections.Generic;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Components;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// The bookings a repair order is put together from, as the repair lists and wizard show them.
    /// </summary>
    public static class RepairOrderHelper
    {
        /// <summary>
        /// Where template on the bookings: {0} takes the condition on the chosen bookings; only
        /// bookings still in use can be repaired.
        /// </summary>
        public const string BookingClause = "{0} AND Uninstalled = 0";

        /// <summary>
        /// Booking columns the repair list selects besides the service's own.
        /// </summary>
        public const string Columns = "BookingID, ServiceName, ID, [Expression-ObjectID] as ItemID, ParentBooking as ParentItem, OrderAmount, ServiceID as ServiceArticleID, AdditionalInstallationService, " +
            "Service.AdditionalRepairCharge as AdditionalRepairChargeType, Service.RepairChargeType as RepairChargeType";

        /// <summary>
        /// Checkout table column -> ServiceBookingInfo property (path) it is filled from.
        /// </summary>
        public static readonly IDictionary<string, string> ColumnDefinitions = OrderHelper.BookingColumnDefinitions(new Dictionary<string, string>
        {
            { "RepairChargeType", "Service.RepairChargeType" },
            { "AdditionalRepairCharge", "Service.AdditionalRepairCharge" },
            { "RepairServiceAmount", "Service.RepairService.Price" },
            { "RepairServiceID", "Service.RepairService.ID" },
            { "RepairServiceName", "Service.RepairService.ServiceName" },
            { "AmountRepair", "OrderAmount" },
            { "RepairServiceArticleID", "Service.RepairService.ServiceID" },
            { "AdditionalRepairServicePaymentMethod", "Service.RepairService.PaymentMethod" },
            { "AdditionalRepairServicePaymentMethodString", "Service.RepairService.PaymentMethodDisplayString" },
            { "AdditionalRepairServicePaymentCycle", "Service.RepairService.PaymentCycle" },
            { "AdditionalRepairServicePaymentCycleString", "Service.RepairService.PaymentCycleDisplayString" },
            { "AdditionalServiceCatalogCurrencySymbol", "Service.RepairService.Catalog.CurrencySymbol" }
        });

        /// <summary>
        /// Repair costs of the bookings (in the default currency when currencyCode is empty).
        /// </summary>
        public static OrderCostsInfo GetOrderCosts(Guid[] bookingObjectIds, string currencyCode)
        {
            return OrderHelper.GetBookingsResponse(BookingClause, bookingObjectIds, currencyCode, false).RepairCosts;
        }
    }
}
