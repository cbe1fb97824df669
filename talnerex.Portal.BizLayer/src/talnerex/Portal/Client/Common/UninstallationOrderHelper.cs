using System;
using System.Collections.Generic;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// The bookings an uninstallation (return) order is put together from, as the portal's lists and
    /// the service desk's wizard show them.
    /// </summary>
    public static class UninstallationOrderHelper
    {
        /// <summary>
        /// Where template on the bookings: {0} takes the condition on the chosen bookings; only
        /// bookings still in use can be returned.
        /// </summary>
        public const string BookingClause = "{0} AND Uninstalled = 0";

        /// <summary>
        /// The service desk may also return bookings the portal hides (hidden elements of combined
        /// services), so only the use is checked there too.
        /// </summary>
        public const string BookingClauseForServiceDesk = BookingClause;

        /// <summary>
        /// Booking columns the uninstallation list selects besides the service's own.
        /// </summary>
        public const string Columns = "BookingID, ServiceName, ID, [Expression-ObjectID] as ItemID, ParentBooking as ParentItem, OrderAmount, ServiceID as ServiceArticleID, AdditionalInstallationService, " +
            "AdditionalInstallationCharge as ServiceInstallationCharge, Service.UninstallationChargeType as UninstallationChargeType";

        /// <summary>
        /// Checkout table column -> ServiceBookingInfo property (path) it is filled from.
        /// </summary>
        public static readonly IDictionary<string, string> ColumnDefinitions = OrderHelper.BookingColumnDefinitions(new Dictionary<string, string>
        {
            { "UninstallationChargeType", "Service.UninstallationChargeType" },
            { "AdditionalUninstallationCharge", "Service.AdditionalUninstallationCharge" },
            { "UnInstallationServiceAmount", "Service.UnInstallationService.Price" },
            { "UnInstallationServiceID", "Service.UnInstallationService.ID" },
            { "UnInstallationServiceName", "Service.UnInstallationService.ServiceName" },
            { "AmountUnInstallation", "Service.AmountUnInstallation" },
            { "UnInstallationServiceArticleID", "Service.UnInstallationService.ServiceID" },
            { "AdditionalUnInstallationServicePaymentMethod", "Service.UnInstallationService.PaymentMethod" },
            { "AdditionalUnInstallationServicePaymentMethodString", "Service.UnInstallationService.PaymentMethodDisplayString" },
            { "AdditionalUnInstallationServicePaymentCycle", "Service.UnInstallationService.PaymentCycle" },
            { "AdditionalUnInstallationServicePaymentCycleString", "Service.UnInstallationService.PaymentCycleDisplayString" },
            { "AdditionalServiceCatalogCurrencySymbol", "Service.UnInstallationService.Catalog.CurrencySymbol" }
        });

        /// <summary>
        /// Uninstallation costs of the bookings (in the default currency when currencyCode is empty).
        /// </summary>
        public static OrderCostsInfo GetOrderCosts(Guid[] bookingObjectIds, string currencyCode)
        {
            return OrderHelper.GetBookingsResponse(BookingClause, bookingObjectIds, currencyCode, true).UninstallCosts;
        }
    }
}
