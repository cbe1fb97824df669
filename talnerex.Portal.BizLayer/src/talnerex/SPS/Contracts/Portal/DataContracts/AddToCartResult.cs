using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Outcome of adding services to the shopping cart: the error code and message, the services
    /// (IDs and display names) that caused it, and the required services still missing (an empty
    /// array when none).
    /// </summary>
    [DataContract]
    public class AddToCartResult
    {
        [DataMember]
        public AddToCartErrorCode ErrorCode { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public Guid[] ServicesId { get; set; }

        [DataMember]
        public string[] NotValidServiceNames { get; set; }

        /// <summary>
        /// The service the error is about, when it is about one service.
        /// </summary>
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public RequiredServiceInfo[] MissingRequiredServices { get; set; }
    }
}
