using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// One priced item (service or booking) of a cost calculation: its price, amount, payment
    /// method and cycle, surcharge, installation charge and the price of its additional
    /// (installation) service.
    /// </summary>
    [DataContract]
    public class CalculationInfo
    {
        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public int OrderAmount { get; set; }

        [DataMember]
        public decimal PaymentAmount { get; set; }

        [DataMember]
        public PaymentMethod CalculationPaymentMethod { get; set; }

        [DataMember]
        public PaymentCycle CalculationPaymentCycle { get; set; }

        [DataMember]
        public decimal Surcharge { get; set; }

        [DataMember]
        public InstallationCharge ChargeType { get; set; }

        [DataMember]
        public decimal AdditionalInstallationCharge { get; set; }

        [DataMember]
        public bool IsAdditionalService { get; set; }

        /// <summary>
        /// False drops the installation charge and the additional service from the costs.
        /// </summary>
        [DataMember]
        public bool ConsiderAdditionalInstallationCosts { get; set; }

        [DataMember]
        public decimal AdditionaAmount { get; set; }

        [DataMember]
        public decimal AdditionalServiceAmount { get; set; }

        [DataMember]
        public string AdditionalServiceAmountCC { get; set; }

        [DataMember]
        public PaymentMethod AdditionalServicePaymentMethod { get; set; }

        [DataMember]
        public PaymentCycle AdditionalServicePaymentCycle { get; set; }
    }
}
