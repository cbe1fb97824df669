using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Costs of a set of bookings: one-time costs (purchase, installation) and recurring costs per
    /// payment cycle, in CurrencyCode. The totals are worked out from those amounts.
    /// </summary>
    [DataContract]
    public class OrderCostsInfo
    {
        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// False when some amounts could not be converted into CurrencyCode (no exchange rate).
        /// </summary>
        [DataMember]
        public bool ValuesConverted { get; set; }

        /// <summary>
        /// Sum of all item prices times their amounts, whatever their payment method.
        /// </summary>
        [DataMember]
        public decimal TotalHire { get; set; }

        [DataMember]
        public decimal TotalPurchase { get; set; }

        [DataMember]
        public decimal TotalInstallationCosts { get; set; }

        [DataMember]
        public decimal MonthlyRecurringCosts { get; set; }

        [DataMember]
        public decimal QuarterlyRecurringCosts { get; set; }

        [DataMember]
        public decimal SemiAnnualRecurringCosts { get; set; }

        [DataMember]
        public decimal AnnualRecurringCosts { get; set; }

        public decimal TotalRecurringCostsInOneYear =>
            MonthlyRecurringCosts * 12 + QuarterlyRecurringCosts * 4 + SemiAnnualRecurringCosts * 2 + AnnualRecurringCosts;

        public decimal TotalPurchaseAndOneTimeCosts => TotalPurchase + TotalInstallationCosts;

        /// <summary>
        /// One-time costs plus the recurring costs of one year.
        /// </summary>
        public decimal Total => TotalPurchaseAndOneTimeCosts + TotalRecurringCostsInOneYear;
    }
}
