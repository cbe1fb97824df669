using System;
using System.Collections.Generic;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// What the costs of a booking are worked out from: the booked service, amount, price,
    /// payment, charges and approval state, the currency, and the parent and child bookings of a
    /// combined service.
    /// </summary>
    public interface IServiceBookingCostInfo
    {
        Guid ObjectID { get; }

        ServiceInfo Service { get; }

        int OrderType { get; }

        int OrderAmount { get; }

        BookingApprovalStatus ApprovalStatus { get; }

        decimal Price { get; }

        decimal Surcharge { get; }

        string CurrencyCode { get; }

        ServicePriceType PriceType { get; }

        PaymentMethod PaymentMethod { get; }

        PaymentCycle PaymentCycle { get; }

        InstallationCharge ChargeType { get; }

        bool AdditionalInstallationService { get; }

        decimal AdditionalInstallationCharge { get; }

        IServiceBookingCostInfo Parent { get; }

        IEnumerable<IServiceBookingCostInfo> ChildServices { get; }
    }
}
