using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Factor that converts an amount in the source currency into the target currency.
    /// </summary>
    [DataContract]
    public class ExchangeRateInfo
    {
        [DataMember]
        public decimal Rate { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
