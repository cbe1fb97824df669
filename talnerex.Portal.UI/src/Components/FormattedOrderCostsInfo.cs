/*
 * Wraps an order's raw cost figures with a currency and exposes each figure as a formatted price
 * string for data-contract serialization. The constructor rejects null costs, stores the currency
 * ID and, for a non-empty ID, looks up the active currency's symbol once. Each formatted property
 * passes its raw amount and that ID to DataHelper.FormatPrice when read. All fields are set only
 * in the constructor; the properties only read them.
 */
using System;
using System.Runtime.Serialization;


using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

using Convert = talnerex.SPS.Utility.ConvertHelper;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// This is serialized for the client. Formatted strings are computed on each read from the
    /// wrapped costs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FormattedOrderCostsInfo
    {
        /// <summary>
        /// Stays null unless a non-empty ID matches an active currency. FormatPrice never receives
        /// it; only CurrencySymbol exposes it.
        /// </summary>
        string _currencySymbol;
        Guid _currencyId;
        /// <summary>
        /// Never null after construction, because the constructor throws first, so the formatting
        /// getters use it without a check.
        /// </summary>
        OrderCostsInfo _orderCostInfo;

        /// <summary>
        /// Delegates with Guid.Empty, so no currency lookup runs and the symbol stays null.
        /// </summary>
        public FormattedOrderCostsInfo(OrderCostsInfo orderCostInfo)
            : this(orderCostInfo, Guid.Empty)
        {
        }

        public FormattedOrderCostsInfo(OrderCostsInfo orderCostInfo, Guid currencyId)
        {
            if (orderCostInfo == null)
            {
                throw new ArgumentNullException("orderCostInfo");
            }

            _orderCostInfo = orderCostInfo;
            // The ID is stored before the lookup and kept even when no active currency matches it,
            // so FormatPrice still receives it while CurrencySymbol is null.
            _currencyId = currencyId;
            if (currencyId != Guid.Empty)
            {
                // An unknown or inactive currency leaves the symbol null. An empty currency ID
                // skips the lookup entirely.
                Currency currency = CurrencyHelper.GetActiveCurrencyById(currencyId, false);
                if (currency != null)
                {
                    _currencySymbol = currency.CurrencySymbol;
                }
            }
        }

        /// <summary>
        /// When no active currency matched, this member is serialized as null while CurrencyId
        /// still carries the non-empty ID.
        /// </summary>
        [DataMember]
        public string CurrencySymbol
        {
            get
            {
                return _currencySymbol;
            }

            // The empty private setters exist so the properties can carry DataMember. Deserialized
            // values are ignored.
            private set { }
        }

        [DataMember]
        public Guid CurrencyId
        {
            get
            {
                return _currencyId;
            }

            private set { }
        }

        /// <summary>
        /// Returns the same instance given to the constructor. If that instance is changed later,
        /// the formatted values read afterwards reflect the change.
        /// </summary>
        [DataMember]
        public OrderCostsInfo OriginalOrderCostsInfo
        {
            get
            {
                return _orderCostInfo;
            }

            private set { }
        }

        [DataMember]
        public string TotalPurchaseAndOneTimeCosts
        {
            get
            {
                // Every amount is formatted with the stored currency ID, which may be empty.
                return DataHelper.FormatPrice(_orderCostInfo.TotalPurchaseAndOneTimeCosts, this.CurrencyId);
            }

            private set { }
        }

        /// <summary>
        /// Each recurring-cost property formats its own field of the wrapped costs. No per-period
        /// value is derived here from another, such as monthly times twelve.
        /// </summary>
        [DataMember]
        public string TotalRecurringCostsInOneYear
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.TotalRecurringCostsInOneYear, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string MonthlyRecurringCosts
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.MonthlyRecurringCosts, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string QuarterlyRecurringCosts
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.QuarterlyRecurringCosts, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string SemiAnnualRecurringCosts
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.SemiAnnualRecurringCosts, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string AnnualRecurringCosts
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.AnnualRecurringCosts, this.CurrencyId);
            }

            private set { }
        }

        /// <summary>
        /// Total is formatted from the wrapped Total as given. It is not summed from the other
        /// amounts here, so it may differ from their sum.
        /// </summary>
        [DataMember]
        public string Total
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.Total, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string TotalPurchase
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.TotalPurchase, this.CurrencyId);
            }

            private set { }
        }

        [DataMember]
        public string TotalHire
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.TotalHire, this.CurrencyId);
            }

            private set { }
        }

        /// <summary>
        /// Installation costs are formatted from their own field, separate from
        /// TotalPurchaseAndOneTimeCosts, which is also read as given.
        /// </summary>
        [DataMember]
        public string TotalInstallationCosts
        {
            get
            {
                return DataHelper.FormatPrice(_orderCostInfo.TotalInstallationCosts, this.CurrencyId);
            }

            private set { }
        }
    }
}
